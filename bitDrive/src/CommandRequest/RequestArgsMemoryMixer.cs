namespace CommandRequest
{
    using static Link.LinkProtocol;

    /// <summary>
    /// Request arguments for a Mixer response
    /// </summary>
    public class RequestArgsMixer : RequestArgs
    {
        /// <summary>
        /// Unique identifier of the source
        /// </summary>
        public byte SourceRef { get; set; }

        /// <summary>
        /// Array of level values representing sends for each source on the DSP
        /// </summary>
        public sbyte[] Sends { get; set; }
    }

    /// <summary>
    /// Command arguments for a Sends change of a specific Memory and source
    /// </summary>
    public class CommandArgsMixerSends : CommandArgs
    {
        /// <summary>
        /// Unique identifier of the source
        /// </summary>
        public byte SourceRef { get; set; }

        /// <summary>
        /// Array of MixerSend objects
        /// </summary>
        public Link.LinkProtocol.MixerSend[] Sends { get; set; }
    }
}
