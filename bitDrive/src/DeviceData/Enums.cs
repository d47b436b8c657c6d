namespace DeviceData
{
    /// <summary>
    /// The digital clip byte of an input or output channel, as the device reports it.
    /// </summary>
    public enum DeviceClipInterpretation : byte
    {
        CLIP_DEACTIVE = 0x00,
        CLIP_ACTIVE = 0x01,
        CLIP_NOT_SUPPORTED = 0xFF,
    }

    /// <summary>
    /// IsEnabled values of an input channel that leave it out of the clip indication (0 and 254).
    /// </summary>
    public enum InputChannelMuteInterpretation : byte
    {
        INPUT_CHANNEL_MUTE_DISABLED = 0x00,
        INPUT_CHANNEL_MUTE_FORCED_UNMUTE = 0xFE,
    }

    /// <summary>
    /// IsEnabled values of an output channel that leave it out of the clip indication (0 and 254).
    /// </summary>
    public enum OutputChannelMuteInterpretation : byte
    {
        OUTPUT_CHANNEL_MUTE_DISABLED = 0x00,
        OUTPUT_CHANNEL_MUTE_FORCED_UNMUTE = 0xFE,
    }
}
