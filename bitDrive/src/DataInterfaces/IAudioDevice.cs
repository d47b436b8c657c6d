namespace DataInterfaces
{
    /// <summary>
    /// The PC audio device used for measurements (CAudioDevice).
    /// </summary>
    public interface IAudioDevice : IData
    {
    }
}
