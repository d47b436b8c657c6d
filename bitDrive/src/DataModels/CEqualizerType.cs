using DataInterfaces;

namespace DataModels
{
    /// <summary>
    /// Names the output equalizer panels use for section types. The values are those of
    /// BiquadSection.SectionTypes.
    /// </summary>
    public enum CEqualizerType : byte
    {
        PeakingEQ = (byte)BiquadSection.SectionTypes.Peak,
        LowShelf = (byte)BiquadSection.SectionTypes.LowShelf,
        HighShelf = (byte)BiquadSection.SectionTypes.HighShelf
    }
}
