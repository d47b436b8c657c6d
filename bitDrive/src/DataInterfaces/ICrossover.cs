namespace DataInterfaces
{
    /// <summary>
    /// The crossover of one output channel in one memory (CCrossover).
    /// </summary>
    public interface ICrossover : IData
    {
        byte[] TypeMaskCollection { get; }
        byte Type { get; }
        byte[] NameMaskCollection { get; }
        byte Name { get; }
        byte HighPassOrder { get; }
        float HighPassFrequency { get; }
        byte LowPassOrder { get; }
        float LowPassFrequency { get; }
        byte InvertPhase { get; }
        Biquad[] HighPassSections { get; }
        Biquad[] LowPassSections { get; }
    }
}
