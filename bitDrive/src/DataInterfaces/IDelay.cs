namespace DataInterfaces
{
    /// <summary>
    /// The delay of one output channel in one memory (CDelay).
    /// </summary>
    public interface IDelay : IData
    {
        float TimeOfFlight { get; }
        float DelayInSamples { get; }
        float DelayCorrection { get; }
    }
}
