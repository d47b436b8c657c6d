/*
 * Arguments for zone commands, each addressed by ZoneRef. They carry either a tag with its byte
 * length, a volume byte, or a list of output channel refs.
 */
using System.Collections.Generic;

namespace CommandRequest
{
    public class CommandArgsZoneTag : CommandArgs
    {
        public byte ZoneRef { get; set; }
        public byte TagLength { get; set; }
        public string Tag { get; set; }
    }

    public class CommandArgsZoneVolume : CommandArgs
    {
        public byte ZoneRef { get; set; }
        public byte Volume { get; set; }
    }

    public class CommandArgsZoneOutputChannels : CommandArgs
    {
        public byte ZoneRef { get; set; }
        public List<byte> OutputChannelsRefs { get; set; }
    }
}
