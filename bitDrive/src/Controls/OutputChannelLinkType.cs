namespace Controls
{
    /// <summary>
    /// How a level change on one output moves the others (the values of the link combo box). Off
    /// and Independant are the same state: each output moves alone within its own limits.
    /// LeftRight moves the output's twin, FrontRear the outputs of the same front, BassTreblePlus
    /// the front and each member's twin, Global every output.
    /// </summary>
    public enum OutputChannelLinkType : byte
    {
        Off = 0,
        Independant = Off,
        LeftRight = 1,
        FrontRear = 2,
        BassTreblePlus = 3,
        Global = 9
    }
}
