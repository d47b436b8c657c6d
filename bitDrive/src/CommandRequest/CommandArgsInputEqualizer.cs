/*
 * Arguments for three input-channel equalizer commands, each addressed by SourceRef and
 * InputChannelRef. One carries biquad sections, one a type byte and one a bypass/restore byte.
 */
namespace CommandRequest
{
    using DataInterfaces;

    public class CommandArgsInputEqualizerSection : CommandArgs
    {
        public byte SourceRef { get; set; }
        public byte InputChannelRef { get; set; }
        public BiquadSection[] Sections { get; set; }
    }

    public class CommandArgsInputEqualizerType : CommandArgs
    {
        public byte SourceRef { get; set; }
        public byte InputChannelRef { get; set; }
        public byte Type { get; set; }
    }

    public class CommandArgsInputEqualizerBypassRestore : CommandArgs
    {
        public byte SourceRef { get; set; }
        public byte InputChannelRef { get; set; }
        public byte BypassRestore { get; set; }
    }
}
