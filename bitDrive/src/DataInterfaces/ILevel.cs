namespace DataInterfaces
{
    /// <summary>
    /// The level of one output channel in one memory (CLevel).
    /// </summary>
    public interface ILevel : IData
    {
        byte MemoryRef { get; }
        byte OutputChannelRef { get; }
        byte Level { get; }
    }
}
