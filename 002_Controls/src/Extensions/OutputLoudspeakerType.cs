namespace Extensions
{
    /// <summary>
    /// The kind of loudspeaker an output channel drives, kept as a one-byte Info record and as the
    /// hexadecimal Type of a catalogue model. Supertweeter to Subwoofer follow the order of
    /// COutputChannelExtension.GetOutputLoudspeakerTypePriorityOrder.
    /// </summary>
    public enum OutputLoudspeakerType : byte
    {
        Unknown = 0x00,
        Supertweeter = 0x01,
        Tweeter = 0x02,
        Midrange = 0x03,
        Passivecx2 = 0x04,
        Passivecx3 = 0x05,
        Woofer = 0x06,
        Widerange = 0x07,
        Fullrange = 0x08,
        Coaxial = 0x09,
        Subwoofer = 0x0A,
        Hornloaded = 0x0B,
        Compressiondriver = 0x0C,
        Passiveradiator = 0x0D
    }
}
