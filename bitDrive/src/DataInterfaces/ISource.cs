namespace DataInterfaces
{
    /// <summary>
    /// An audio source with its input channels (CSource).
    /// </summary>
    public interface ISource : IData
    {
        byte TagLength { get; }
        string Tag { get; }
        byte IsEnabled { get; }
        IInputChannel[] InputChannels { get; }
    }
}
