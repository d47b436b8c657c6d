namespace CommandRequest
{
    using DataInterfaces;

    /// <summary>
    /// Request arguments for a Level response
    /// </summary>
    public class RequestArgsLevel : RequestArgs
    {
        /// <summary>
        /// Unique identifier of the associated Memory 
        /// </summary>
        public byte MemoryRef { get; set; }

        /// <summary>
        /// Unique identifier of the associated OutputChannel
        /// </summary>
        public byte OutputChannelRef { get; set; }
    }

    /// <summary>
    /// Command arguments for a Level change of a specific Memory and OutputChannel
    /// </summary>
    public class CommandArgsLevel : CommandArgs
    {
        /// <summary>
        /// Unique identifier of the associated Memory 
        /// </summary>
        public byte MemoryRef { get; set; }

        /// <summary>
        /// Unique identifier of the associated OutputChannel
        /// </summary>
        public byte OutputChannelRef { get; set; }

        /// <summary>
        /// Value of the level change 
        /// </summary>
        public byte Level { get; set; }
    }
}
