/*
 * Arguments for three output-channel equalizer commands, each addressed by MemoryRef and
 * OutputChannelRef. One carries biquad sections, one a type byte and one a bypass/restore byte.
 */
namespace CommandRequest
{
    using DataInterfaces;

    public class CommandArgsEqualizerSection : CommandArgs
    {
        public byte MemoryRef { get; set; }
        public byte OutputChannelRef { get; set; }
        public BiquadSection[] Sections { get; set; }
    }

    public class CommandArgsEqualizerType : CommandArgs
    {
        public byte MemoryRef { get; set; }
        public byte OutputChannelRef { get; set; }
        public byte Type { get; set; }
    }

    public class CommandArgsEqualizerBypassRestore : CommandArgs
    {
        public byte MemoryRef { get; set; }
        public byte OutputChannelRef { get; set; }
        public byte BypassRestore { get; set; }
    }
}
