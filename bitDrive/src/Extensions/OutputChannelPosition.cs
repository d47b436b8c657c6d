namespace Extensions
{
    /// <summary>
    /// The position of an output channel in the car, derived from the groups it belongs to.
    /// </summary>
    public enum OutputChannelPosition : byte
    {
        Unknown = 0x00,
        FrontLeft = 0x01,
        FrontRight = 0x02,
        FrontCenter = 0x03,
        RearLeft = 0x04,
        RearRight = 0x05,
        RearCenter = 0x06,
        SubwooferLeft = 0x07,
        SubwooferRight = 0x08,
        SubwooferCenter = 0x09,
        SurroundFrontLeft = 0x0A,
        SurroundFrontRight = 0x0B,
        SurroundRearLeft = 0x0C,
        SurroundRearRight = 0x0D
    }
}
