namespace Extensions
{
    /// <summary>
    /// The kind of loudspeaker an output channel drives, kept as a one-byte Info record and as the
    /// hexadecimal Type of a catalogue model. Fullrange to Passivecx3 are the low nibble of the
    /// OutputChannelName values and the bytes OutputSettingsPanel.LoudspeakerTypeItem draws;
    /// Unknown is 255, which it draws as nothing.
    /// </summary>
    public enum OutputLoudspeakerType : byte
    {
        Fullrange = 0x00,
        Supertweeter = 0x01,
        Tweeter = 0x02,
        Midrange = 0x03,
        Woofer = 0x04,
        Subwoofer = 0x05,
        Widerange = 0x06,
        Coaxial = 0x07,
        Passivecx2 = 0x08,
        Passivecx3 = 0x09,
        Hornloaded = 0x0A,
        Compressiondriver = 0x0B,
        Passiveradiator = 0x0C,
        Unknown = 0xFF
    }
}
