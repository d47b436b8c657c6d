namespace DataInterfaces
{
    /// <summary>
    /// The crossover of one output channel in one memory (CCrossover).
    /// </summary>
    public interface ICrossover : IData
    {
        byte[] TypeMaskCollection { get; }
        byte Type { get; set; }
        byte[] NameMaskCollection { get; }
        byte Name { get; set; }
        byte HighPassOrder { get; set; }
        float HighPassFrequency { get; set; }
        byte LowPassOrder { get; set; }
        float LowPassFrequency { get; set; }
        byte InvertPhase { get; set; }
        Biquad[] HighPassSections { get; }
        Biquad[] LowPassSections { get; }
    }
}
