namespace DataInterfaces
{
    /// <summary>
    /// One monitor probe with its sends.
    /// </summary>
    public interface IAudioDeviceMonitorProbe : IData
    {
        byte MonitorChannelRef { get; }
        float[] Sends { get; }
    }
}
