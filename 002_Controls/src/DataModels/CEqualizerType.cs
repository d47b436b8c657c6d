using DataInterfaces;

namespace DataModels
{
    /// <summary>
    /// Names the output equalizer panels use for section types. The values are those of
    /// BiquadSection.SectionTypes.
    /// </summary>
    public enum CEqualizerType : byte
    {
        PeakingEQ = BiquadSection.SectionTypes.Peak,
        LowShelf = BiquadSection.SectionTypes.LowShelf,
        HighShelf = BiquadSection.SectionTypes.HighShelf
    }
}
