/*
 * Arguments for user tuning commands. None carries a memory, source or channel reference, only the
 * tag with its length, biquad sections, a type, bypass/restore or enabled value.
 */
namespace CommandRequest
{
    using DataInterfaces;

    public class CommandArgsUserTuningTag : CommandArgs
    {
        public byte TagLength { get; set; }
        public string Tag { get; set; }
    }

    public class CommandArgsUserTuningSection : CommandArgs
    {
        public BiquadSection[] Sections { get; set; }
    }

    public class CommandArgsUserTuningType : CommandArgs
    {
        public byte Type { get; set; }
    }

    public class CommandArgsUserTuningBypassRestore : CommandArgs
    {
        public byte BypassRestore { get; set; }
    }

    public class CommandArgsUserTuningIsEnabled : CommandArgs
    {
        public byte IsEnabled { get; set; }
    }
}
