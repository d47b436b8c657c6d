using System.Collections.Generic;

namespace CommandRequest
{
    /// <summary>
    /// Request arguments for a OutputChannel response
    /// </summary>
    public class RequestArgsOutputChannel : RequestArgs
    {
        /// <summary>
        /// Unique identifier of the OutputChannel 
        /// </summary>
        public byte OutputChannelRef { get; set; }

        /// <summary>
        /// Length of the tag in Bytes
        /// </summary>
        public byte TagLength { get; set; }

        /// <summary>
        /// Text representing a name of the OutputChannel
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Representing a uniquely identifies a color for the OutputChannel object
        /// </summary>
        public uint Paint { get; set; }

        /// <summary>
        /// Minimum value of the volume 
        /// </summary>
        public byte MinimumVolume { get; set; }

        /// <summary>
        /// Maximum value of the volume 
        /// </summary>
        public byte MaximumVolume { get; set; }

        /// <summary>
        /// Value describe if the OutputChannel is muted
        /// </summary>
        public byte Mute { get; set; }

        /// <summary>
        /// Value describe if the OutputChannel is solo
        /// </summary>
        public byte Solo { get; set; }

        /// <summary>
        /// Counter that represents the number of clip occured since the last time it has been read
        /// if the value is zero, the OutputChannel did not clip during a period
        /// </summary>
        public byte DigitalClip { get; set; }

        /// <summary>
        /// Value describing the Bridge configuration of the OutputChannel
        /// </summary>
        public byte BridgeConfiguration { get; set; }

        /// <summary>
        /// Value describing if the OutputChannel are on a bridged state
        /// </summary>
        public byte Bridge { get; set; }

        /// <summary>
        /// The OutputChannel MaximumDelayInSamples
        /// </summary>
        public float MaximumDelayInSamples { get; set; }

        /// <summary>
        /// Bitfiled that represents specific device OutputChannel information
        /// </summary>
        public byte Info { get; set; }
    }

    /// <summary>
    /// Request arguments for a DigitalClip response
    /// </summary>
    public class RequestArgsOutputChannelDigitalClip : RequestArgs
    {
        /// <summary>
        /// Unique identifier of the OutputChannel 
        /// </summary>
        public byte OutputChannelRef { get; set; }

        /// <summary>
        /// Representing a counter of digital clipping event
        /// for each OutputChannel
        /// </summary>
        public byte[] DigitalClipValues { get; set; }
    }

    /// <summary>
    /// Output channel commands are addressed by OutputChannelRef alone, with no memory reference,
    /// unlike the Level and crossover arguments.
    /// </summary>
    public class CommandArgsOutputChannelTag : CommandArgs
    {
        public byte OutputChannelRef { get; set; }
        public byte TagLength { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>
    /// Mute is a byte flag, matching the Mute byte reported in RequestArgsOutputChannel.
    /// </summary>
    public class CommandArgsOutputChannelMute : CommandArgs
    {
        public byte OutputChannelRef { get; set; }
        public byte Mute { get; set; }
    }

    /// <summary>
    /// Solo is a byte flag, matching the Solo byte reported in the response.
    /// </summary>
    public class CommandArgsOutputChannelSolo : CommandArgs
    {
        public byte OutputChannelRef { get; set; }
        public byte Solo { get; set; }
    }

    /// <summary>
    /// Bridge sets the bridged state reported as Bridge in the response. BridgeConfiguration there
    /// is a separate value and is not part of this command.
    /// </summary>
    public class CommandArgsOutputChannelBridge : CommandArgs
    {
        public byte OutputChannelRef { get; set; }
        public byte Bridge { get; set; }
    }

    public class CommandArgsOutputChannelInfo : CommandArgs
    {
        public byte OutputChannelRef { get; set; }
        /// <summary>
        /// Info is sent as a list of bytes, while RequestArgsOutputChannel reports it as a single
        /// bitfield byte.
        /// </summary>
        public List<byte> Info { get; set; }
    }

    /// <summary>
    /// Enable state of one output channel, using the same byte flag style as the other IsEnabled
    /// arguments.
    /// </summary>
    public class CommandArgsOutputChannelIsEnabled : CommandArgs
    {
        public byte OutputChannelRef { get; set; }
        public byte IsEnabled { get; set; }
    }
}
