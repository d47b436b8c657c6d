namespace DataInterfaces
{
    /// <summary>
    /// The delay of one output channel in one memory (CDelay).
    /// </summary>
    public interface IDelay : IData
    {
        float TimeOfFlight { get; set; }
        float DelayInSamples { get; set; }
        float DelayCorrection { get; set; }
    }
}
