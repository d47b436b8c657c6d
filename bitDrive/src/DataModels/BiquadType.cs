using DataInterfaces;

namespace DataModels
{
    /// <summary>
    /// Names the panels use for the type of a biquad section, compared directly with the byte
    /// BiquadSection.Type. The values are those of BiquadSection.SectionTypes.
    /// </summary>
    public static class BiquadType
    {
        public const byte Bypass = (byte)BiquadSection.SectionTypes.Flat;
        public const byte Peaking = (byte)BiquadSection.SectionTypes.Peak;
        public const byte Bell = (byte)BiquadSection.SectionTypes.Peak;
        public const byte Parametric = (byte)BiquadSection.SectionTypes.Peak;
        public const byte LowShelv = (byte)BiquadSection.SectionTypes.LowShelf;
        public const byte HighShelv = (byte)BiquadSection.SectionTypes.HighShelf;
        public const byte Notch = (byte)BiquadSection.SectionTypes.Notch;
        public const byte AllPass = (byte)BiquadSection.SectionTypes.AllPass2nd;
        /// <summary>
        /// The first-order section: the only type that runs with Q = 0, which the user tuning
        /// panel sets for it.
        /// </summary>
        public const byte HighPass = (byte)BiquadSection.SectionTypes.AllPass1st;
    }
}
