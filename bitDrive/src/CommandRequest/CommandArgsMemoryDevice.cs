/*
 * Arguments for device-wide commands that each carry a single byte: sampling frequency, volume,
 * current source, current memory or mute. None of them names a memory or channel.
 */
namespace CommandRequest
{
    public class CommandArgsSamplingFrequency : CommandArgs
    {
        public byte SamplingFrequency { get; set; }
    }

    public class CommandArgsVolume : CommandArgs
    {
        public byte Volume { get; set; }
    }

    public class CommandArgsCurrentSource : CommandArgs
    {
        public byte CurrentSource { get; set; }
    }

    public class CommandArgsCurrentMemory : CommandArgs
    {
        public byte CurrentMemory { get; set; }
    }

    public class CommandArgsMute : CommandArgs
    {
        public byte Mute { get; set; }
    }
}
