/*
 * Arguments for group commands, each addressed by GroupRef. They carry either a tag with its byte
 * length, a volume byte, or a list of output channel indexes.
 */
using System.Collections.Generic;

namespace CommandRequest
{
    public class CommandArgsGroupTag : CommandArgs
    {
        public byte GroupRef { get; set; }
        public byte TagLength { get; set; }
        public string Tag { get; set; }
    }

    public class CommandArgsGroupVolume : CommandArgs
    {
        public byte GroupRef { get; set; }
        public byte Volume { get; set; }
    }

    public class CommandArgsGroupOutputChannels : CommandArgs
    {
        public byte GroupRef { get; set; }
        public List<byte> OutputChannelsIndexes { get; set; }
    }
}
