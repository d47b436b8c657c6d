namespace DataProcessInterfaces
{
    /// <summary>
    /// A filter that computes its coefficients from its design parameters at its sampling
    /// frequency (a CDevice.SamplingFrequencies code).
    /// </summary>
    public interface ISynthesizable
    {
        byte SamplingFrequency { get; set; }
        bool Synthesis();
    }
}
