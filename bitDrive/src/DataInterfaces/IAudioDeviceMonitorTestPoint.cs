namespace DataInterfaces
{
    /// <summary>
    /// One monitor test point.
    /// </summary>
    public interface IAudioDeviceMonitorTestPoint : IData
    {
        byte ContainerRef { get; }
        byte TestPointRef { get; }
    }
}
