/*
 * Arguments that set a delay in samples on one input channel of a source.
 */
namespace CommandRequest
{
    public class CommandArgsInputDelayInSample : CommandArgs
    {
        public byte SourceRef { get; set; }
        public byte InputChannelRef { get; set; }
        public float InputDelayInSamples { get; set; }
    }
}
