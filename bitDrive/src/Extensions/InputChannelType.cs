namespace Extensions
{
    /// <summary>
    /// The kind of input of a channel, kept as a one-byte Info record. The names are shown in the
    /// input settings.
    /// </summary>
    public enum InputChannelType : byte
    {
        Unknown = 0x00,
        SpeakerIn = 0x01
    }
}
