namespace DataInterfaces
{
    /// <summary>
    /// The delay of one input channel (CInputDelay).
    /// </summary>
    public interface IInputDelay : IData
    {
        float DelayInSamples { get; }
    }
}
