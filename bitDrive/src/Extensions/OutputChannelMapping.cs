namespace Extensions
{
    /// <summary>
    /// Where an output channel's loudspeaker sits on the sound system drawing.
    /// </summary>
    public enum OutputChannelMapping : byte
    {
        Unknown = 0x00,
        TopLeft = 0x01,
        TopCenter = 0x02,
        TopRight = 0x03,
        LeftUpper = 0x04,
        LeftLower = 0x05,
        RightUpper = 0x06,
        RightLower = 0x07,
        BottomLeft = 0x08,
        BottomCenter = 0x09,
        BottomRight = 0x0A
    }
}
