namespace DataInterfaces
{
    /// <summary>
    /// One monitor channel.
    /// </summary>
    public interface IAudioDeviceMonitorChannel : IData
    {
        byte MonitorChannelRef { get; }
    }
}
