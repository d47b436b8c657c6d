namespace Controls.Wizard.CompleteSetup
{
    /// <summary>
    /// How a car preset uses one loudspeaker role. The value is a count of output channels: a
    /// plain speaker (1) takes one output, a bridged one takes two, so CarSetup.GetLoudspeakerCount
    /// adds the modes up.
    /// </summary>
    public enum Mode : byte
    {
        Disabled = 0,
        Bridge = 2
    }

    public partial class CarSetup
    {
        /// <summary>
        /// One loudspeaker role of a car preset, read from a configuration attribute of the form
        /// "mode,type,key": Mode (see the Mode enum), the kind of output it needs, and the Key of
        /// the output channel it is wired to.
        /// </summary>
        public class Attributes
        {
            public byte Mode { get; private set; }
            public Extensions.OutputChannelType Type { get; private set; }
            public byte Key { get; private set; }

            public Attributes(byte mode, Extensions.OutputChannelType type, byte key)
            {
                this.Mode = mode;
                this.Type = type;
                this.Key = key;
            }
        }
    }
}
