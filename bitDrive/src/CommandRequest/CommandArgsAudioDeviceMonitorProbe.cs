/*
 * Arguments for a monitor probe command: a channel id and send values.
 */
namespace CommandRequest
{
    public class CommandArgsAudioDeviceMonitorProbe : CommandArgs
    {
        public byte MonitorChannelId { get; set; }
        public byte SendCount { get; set; }
        public float[] Sends { get; set; }
    }
}
