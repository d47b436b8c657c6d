namespace CommandRequest
{
    /// <summary>
    /// Request arguments for a Feature response
    /// </summary>
    public class RequestArgsFeature : RequestArgs
    {
        /// <summary>
        /// Unique identifier of the Feature
        /// </summary>
        public byte FeatureKey { get; set; }

        /// <summary>
        /// Length of the tag in Bytes
        /// </summary>
        public byte TagLength { get; set; }

        /// <summary>
        /// Text representing a name of the Feature
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Boolean representing if the feature is enabled or not
        /// </summary>
        public byte IsEnabled { get; set; }
    }

    /// <summary>
    /// Command arguments help ton change the tag of a specific Feature
    /// </summary>
    public class CommandArgsFeatureTag : CommandArgs
    {
        /// <summary>
        /// Unique identifier of the Feature
        /// </summary>
        public byte FeatureKey { get; set; }

        /// <summary>
        /// Length of the tag in Bytes
        /// </summary>
        public byte TagLength { get; set; }

        /// <summary>
        /// Text representing a name of the Feature
        /// </summary>
        public string Tag { get; set; }
    }

    /// <summary>
    /// Command arguments help to change a value on a field in the Feature register
    /// </summary>
    public class CommandArgsFeatureSetField : CommandArgs
    {
        /// <summary>
        /// Unique identifier of the Feature
        /// </summary>
        public byte FeatureKey { get; set; }

        /// <summary>
        /// Offset of the first field
        /// </summary>
        public ushort Offset { get; set; }

        /// <summary>
        /// Length of the data to set
        /// </summary>
        public ushort DataLength { get; set; }

        /// <summary>
        /// Value of the data to set
        /// </summary>
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// This command argument help change all field of the Feature
    /// and are the fastest way to change the Feature
    /// </summary>
    public class CommandArgsFeatureSetData : CommandArgs
    {
        /// <summary>
        /// Unique identifier of the Feature
        /// </summary>
        public byte FeatureKey { get; set; }

        /// <summary>
        /// Length of the data to set
        /// </summary>
        public ushort DataLength { get; set; }

        /// <summary>
        /// Value of the data to set
        /// </summary>
        public byte[] Data { get; set; }
    }
}
