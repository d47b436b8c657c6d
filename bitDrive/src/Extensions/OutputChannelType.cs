namespace Extensions
{
    /// <summary>
    /// The kind of output of a channel, kept as a one-byte Info record.
    /// </summary>
    public enum OutputChannelType : byte
    {
        Unknown = 0x00,
        SpeakerOut = 0x01,
        PreOut = 0x02
    }
}
