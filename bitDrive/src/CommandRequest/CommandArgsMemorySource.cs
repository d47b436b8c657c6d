namespace CommandRequest
{
    /// <summary>
    /// Request arguments for a Source response
    /// </summary>
    public class RequestArgsSource : RequestArgs
    {
        /// <summary>
        /// Unique identifier of the source
        /// </summary>
        public byte SourceRef { get; set; }

        /// <summary>
        /// Length of the tag in Bytes
        /// </summary>
        public byte TagLength { get; set; }

        /// <summary>
        /// Text representing a name of the source
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Value describe if the source is enabled
        /// </summary>
        public byte IsEnabled { get; set; }

        /// <summary>
        /// Value to know if the Source is delayed by position
        /// </summary>
        public byte IsDelayedByPosition { get; set; }

        /// <summary>
        /// Value representing the number of input channels created on the source by the user
        /// </summary>
        public byte InputChannelsCount { get; set; }
    }

    /// <summary>
    /// Command arguments for a Tag change of a specific Source
    /// </summary>
    public class CommandArgsSourceTag : CommandArgs
    {
        /// <summary>
        /// Unique identifier of the source
        /// </summary>
        public byte SourceRef { get; set; }

        /// <summary>
        /// Length of the tag in Bytes
        /// </summary>
        public byte TagLength { get; set; }

        /// <summary>
        /// Text representing a name of the source
        /// </summary>
        public string Tag { get; set; }
    }

    /// <summary>
    /// Sets the enable state of one source, using the same byte flag that RequestArgsSource reports
    /// as IsEnabled. No other response field of the source is carried here.
    /// </summary>
    public class CommandArgsSourceIsEnabled : CommandArgs
    {
        public byte SourceRef { get; set; }
        public byte IsEnabled { get; set; }
    }
}
