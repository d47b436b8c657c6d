namespace CommandRequest
{
    /// <summary>
    /// Request arguments for a InputChannelDigitalClip response
    /// </summary>
    public class RequestArgsInputChannelDigitalClip : RequestArgs
    {
        /// <summary>
        /// Unique identifier of the associated Source 
        /// </summary>
        public byte SourceRef { get; set; }

        /// <summary>
        /// Unique identifier of the InputChannel 
        /// </summary>
        public byte InputChannelRef { get; set; }

        /// <summary>
        /// Representing a counter of digital clipping event
        /// for each input channels
        /// </summary>
        public byte[] DigitalClipValues { get; set; }
    }
}
