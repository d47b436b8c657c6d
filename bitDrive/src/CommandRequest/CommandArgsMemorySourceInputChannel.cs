namespace CommandRequest
{
    /// <summary>
    /// Command arguments for a Tag change of a specific Source and InputChannel
    /// </summary>
    public class CommandArgsInputChannelTag : CommandArgs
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
        /// Length of the tag in Bytes
        /// </summary>
        public byte TagLength { get; set; }

        /// <summary>
        /// Text representing a name of the InputChannel
        /// </summary>
        public string Tag { get; set; }
    }

    /// <summary>
    /// Command arguments for a Sensitivity change of a specific Source and InputChannel
    /// </summary>
    public class CommandArgsInputChannelSensitivity : CommandArgs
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
        /// Value of the Sensitivity, 0 = +4dBu, 1 = - 10dBV
        /// </summary>
        public byte Sensitivity { get; set; }
    }

    /// <summary>
    /// Enable state of one input channel, addressed by source and input channel like the tag and
    /// sensitivity arguments above.
    /// </summary>
    public class CommandArgsInputChannelIsEnabled : CommandArgs
    {
        public byte SourceRef { get; set; }
        public byte InputChannelRef { get; set; }
        /// <summary>
        /// A byte flag rather than a bool, like every other IsEnabled field in these arguments.
        /// </summary>
        public byte IsEnabled { get; set; }
    }
}
