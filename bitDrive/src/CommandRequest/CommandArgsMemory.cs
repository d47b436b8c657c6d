/*
 * Arguments for memory commands, each addressed by MemoryRef. They carry either a tag with its
 * byte length, an enabled byte, or a list of source refs.
 */
using System.Collections.Generic;

namespace CommandRequest
{
    public class CommandArgsMemoryTag : CommandArgs
    {
        public byte MemoryRef { get; set; }
        public byte TagLength { get; set; }
        public string Tag { get; set; }
    }

    public class CommandArgsMemoryIsEnabled : CommandArgs
    {
        public byte MemoryRef { get; set; }
        public byte IsEnabled { get; set; }
    }

    public class CommandArgsMemorySource : CommandArgs
    {
        public byte MemoryRef { get; set; }
        public List<byte> SourceRefs { get; set; }
    }
}
