/*
 * Reads and writes the input-channel type kept as a one-byte record with id 0x01 inside a
 * channel's Info bytes, using ChunkData's record format; both methods do nothing when Info is not
 * a well-formed stream.
 */
using System;

namespace Extensions
{
    public static class CInputChannelExtension
    {
        // 1 byte -> Byte: Contenido de bloque STREAM con etiqueta 0x01. Indica el tipo de canal de entrada. 
        public const byte INFO_INPUT_CHANNEL_TYPE_ID = 0x01;
        public const byte INFO_INPUT_CHANNEL_TYPE_SIZE = 0x03;

        public static InputChannelType GetInputChannelType(this DataInterfaces.IInputChannel inputChannel)
        {
            if (ChunkData.IsValidStream(inputChannel.Info.ToArray()))
            {
                byte[] itemValue = ChunkData.GetRecord(inputChannel.Info.ToArray(), INFO_INPUT_CHANNEL_TYPE_ID);
                if ((itemValue != null) && (itemValue.Length == 1))
                {
                    // The byte is cast without a range check, so a value outside InputChannelType
                    // comes back as an unnamed enum value.
                    return (InputChannelType)itemValue[0];
                }
            }

            return InputChannelType.Unknown;
        }

        public static bool SetInputChannelType(this DataInterfaces.IInputChannel inputChannel, InputChannelType channelType)
        {
            if (ChunkData.IsValidStream(inputChannel.Info.ToArray()))
            {
                // Returns true whenever the stream is valid, even if no one-byte record with this
                // id was there to overwrite.
                ChunkData.SetRecord(inputChannel.Info, INFO_INPUT_CHANNEL_TYPE_ID, new byte[] { (byte)channelType });
                return true;
            }

            return false;
        }
    }
}
