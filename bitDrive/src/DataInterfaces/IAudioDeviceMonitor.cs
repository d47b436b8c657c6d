namespace DataInterfaces
{
    /// <summary>
    /// The monitor set-up of the audio device: test points, channels and probes.
    /// </summary>
    public interface IAudioDeviceMonitor : IData
    {
    }
}
