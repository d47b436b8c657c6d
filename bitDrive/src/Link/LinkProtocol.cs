using System;
using System.Collections.Concurrent;

namespace Link
{
	public partial class LinkProtocol : IDisposable
	{
        /// <summary>
        /// Every encoder and decoder uses these offsets. A frame is two opcode bytes, two length
        /// bytes, the payload, then a two-byte checksum. Incoming opcode, length and checksum words
        /// are read high byte first.
        /// </summary>
        public static Int32 OPCODE_POSITION = 0;
        public static Int32 LENGTH_POSITION = 2;
        public static Int32 DATA_POSITION = 4;
        /// <summary>
        /// OVERHEAD_SIZE is HEAD_SIZE plus the two checksum bytes, so a frame with an empty payload
        /// is 6 bytes long.
        /// </summary>
        public static Int32 OVERHEAD_SIZE = 6;
        /// <summary>
        /// The checksum covers these 4 header bytes plus the payload. It never covers its own two
        /// bytes.
        /// </summary>
        public static Int32 HEAD_SIZE = 4;

        internal const UInt16 CMD_MASK = 0x00;
        /// <summary>
        /// An answer carries its request's opcode plus this value. CheckMessage subtracts 1 before
        /// comparing, so DEVICE_REQ 0x8100 is answered with 0x8101.
        /// </summary>
        internal const UInt16 ANS_MASK = 0x01;
        /// <summary>
        /// Every REQ opcode below has this bit set, and so does SYSTEM_BOOT_ACKCMD. All other CMD
        /// and ACKCMD opcodes stay below 0x8000.
        /// </summary>
        internal const UInt16 REQ_MASK = 0x8000;//can be also be a request without answer

        public enum LinkProtocolEventCode : int
        {
            //Network Manager
            ConnectionError = 1,
        }

        /// <summary>
        /// Keep every value even. Answers come back as value + 1, and an even base keeps each
        /// answer code clear of the other entries. In the calls shown, REQ and ACKCMD opcodes wait
        /// for an answer, while plain CMD opcodes are only queued.
        /// </summary>
        public enum Opcode : UInt16
        {
            //!Acknowledge will be sent on behalf of System if no return value available in a CMD.
            //!Command will be followed by an answer on a REQ and System Confirmation Response on CMD if error,
            //!Note that most of the REQ / REQ_ACK Commands to the Device may not be sent by the Device if it is not Synced.

            SYSTEM_QUERY_REQ = 0x8000,
            SYSTEM_BOOT_ACKCMD = 0XEFFE,

            DEVICE_REQ                              = 0x8100, // REQ
            DEVICE_PING_REQ                         = 0x8110, // REQ
            DEVICE_ALARM_REQ                        = 0x81aa, // REQ
            DEVICE_TEMPERATURE_REQ = 0x8192,    // REQ
            DEVICE_VOLTAGE_REQ                      = 0x8194, // REQ
            DEVICE_SAMPLINGFREQUENCY_ACKCMD         = 0x0102, // CMD
            DEVICE_VOLUME_CMD   = 0x0104,    // CMD
            DEVICE_CURRENTSOURCE_ACKCMD             = 0x0106, // CMD
            DEVICE_CURRENTMEMORY_ACKCMD             = 0x0108, // CMD
            DEVICE_MUTE_CMD                         = 0x010a, // CMD
            DEVICE_PING_CMD                         = 0x0110, // CMD
            DEVICE_CLEARSESSIONDATA_ACKCMD          = 0x010c, // CMD
            DEVICE_FINALIZE_ACKCMD                  = 0x01fc, // CMD
            DEVICE_RESETFACTORYDEFAULT_ACKCMD       = 0x01fe, // CMD
            DEVICE_SYNC_START_ACKCMD                = 0x0180, // CMD
            DEVICE_SYNC_END_ACKCMD                  = 0x0182, // CMD
            DEVICE_SETUP_START_ACKCMD = 0x01a0,    // CMD
            DEVICE_SETUP_END_ACKCMD = 0x01a2, // CMD
            DEVICE_UNIQUE_IDENTIFIER_ACKCMD         = 0x01f2, // CMD
            DEVICE_LOAD_SETUP_FROM_MEMORY_CMD       = 0x01fa, // CMD

            INPUTCHANNEL_REQ                        = 0x8200, // REQ
            INPUTCHANNEL_DIGITALCLIP_REQ            = 0x8202, // REQ
            INPUTCHANNEL_AUTOSENSITIVITY_REQ        = 0x8210, // REQ
            INPUTCHANNEL_TAG_CMD                    = 0x0204, // CMD
            INPUTCHANNEL_SENSITIVITY_CMD            = 0x0206, // CMD
            INPUTCHANNEL_ISENABLED_ACKCMD           = 0x0208, // CMD
            INPUTCHANNEL_INFO_CMD                   = 0x020a, // CMD

            OUTPUTCHANNEL_REQ                       = 0x8300, // REQ
            OUTPUTCHANNEL_DIGITALCLIP_REQ           = 0x8302, // REQ
            OUTPUTCHANNEL_TAG_CMD                   = 0x0304, // CMD
            OUTPUTCHANNEL_MUTE_CMD                  = 0x0306, // CMD
            OUTPUTCHANNEL_SOLO_CMD                  = 0x0308, // CMD
            OUTPUTCHANNEL_BRIDGE_ACKCMD             = 0x030a, // CMD
            OUTPUTCHANNEL_INFO_CMD                  = 0x030c, // CMD
            OUTPUTCHANNEL_ISENABLED_ACKCMD          = 0x030e, // CMD

            MIXER_REQ                               = 0x8400, // REQ
            MIXER_SEND_CMD                          = 0x0402, // CMD

            SOURCE_REQ                              = 0x8500, // REQ
            SOURCE_TAG_CMD                          = 0x0502, // CMD
            SOURCE_ISENABLED_ACKCMD                 = 0x0504, // CMD

            GROUP_REQ                               = 0x8600, // REQ
            GROUP_TAG_CMD                           = 0x0602, // CMD
            GROUP_VOLUME_CMD                        = 0x0604, // CMD
            GROUP_OUTPUTCHANNELS_ACKCMD             = 0x0606, // CMD

            ZONE_REQ                                = 0x8700, // REQ
            ZONE_TAG_CMD                            = 0x0702, // CMD
            ZONE_VOLUME_CMD                         = 0x0704, // CMD
            ZONE_OUTPUTCHANNELS_ACKCMD              = 0x0706, // CMD

            MEMORY_REQ                              = 0x8800, // REQ
            MEMORY_TAG_CMD                          = 0x0802, // CMD
            MEMORY_ISENABLED_ACKCMD                 = 0x0804, // CMD
            MEMORY_SOURCES_ACKCMD                   = 0x0806, // CMD
            MEMORY_LISTENING_POINT_CMD              = 0x0808, // CMD

            CROSSOVER_REQ                           = 0x8900, // REQ
            CROSSOVER_CMD                           = 0x0902, // CMD

            EQUALIZER_REQ                           = 0x8a00, // REQ
            EQUALIZER_SECTION_CMD                   = 0x0a02, // CMD
            EQUALIZER_TYPE_CMD                      = 0x0a04, // CMD
            EQUALIZER_BYPASS_RESTORE_ACKCMD         = 0x0a06, // CMD

            DELAY_REQ                               = 0x8b00, // REQ
            DELAY_TIMEFLIGHT_CMD                    = 0x0b02, // CMD
            DELAY_SAMPLES_CMD                       = 0x0b04, // CMD
            DELAY_CORRECTION_CMD    = 0x0b06,    // CMD

            LEVEL_REQ                               = 0x8c00, // REQ
            LEVEL_CMD                               = 0x0c02, // CMD

            USER_TUNING_REQ                         = 0x8d00, // REQ
            USER_TUNING_TAG_CMD                     = 0x0d02, // CMD
            USER_TUNING_SECTION_CMD                 = 0x0d04, // CMD
            USER_TUNING_TYPE_CMD                    = 0x0d06, // CMD
            USER_TUNING_BYPASS_RESTORE_ACKCMD       = 0x0d08, // CMD
            USER_TUNING_ISENABLED_ACKCMD            = 0x0d0a, // CMD

            INPUT_EQUALIZER_REQ                     = 0x9100, // REQ
            INPUT_EQUALIZER_SECTION_CMD             = 0x1102, // CMD
            INPUT_EQUALIZER_TYPE_CMD                = 0x1104, // CMD
            INPUT_EQUALIZER_BYPASS_RESTORE_ACKCMD   = 0x1106, // CMD

            INPUT_DELAY_REQ                         = 0x9200, // REQ
            INPUT_DELAY_SAMPLES_CMD                 = 0x1202, // CMD

            TRIGGER_REQ                             = 0x8e00, // REQ
            TRIGGER_GET_REQ                         = 0x8e02, // REQ
            TRIGGER_SET_CMD                         = 0x0e04, // CMD
            TRIGGER_ISENABLED_ACKCMD                = 0x0e06, // CMD

            FEATURE_REQ                             = 0x8f00, // REQ
            FEATURE_GET_REQ                         = 0x8f02, // REQ
            FEATURE_SET_CMD                         = 0x0f04, // CMD
            FEATURE_SET_FIELD_ACKCMD                = 0x0f06, // CMD

            WIZARD_REQ                              = 0x9f00, // REQ
            WIZARD_GET_REQ                          = 0x9f02, // REQ
            WIZARD_SET_CMD                          = 0x1f04, // CMD
            WIZARD_SET_FIELD_ACKCMD                 = 0x1f06, // CMD

            GENERATOR_REQ                           = 0x9a00, // REQ
            GENERATOR_GET_REQ                       = 0x9a02, // REQ
            GENERATOR_SET_CMD                       = 0x1a04, // CMD
            GENERATOR_ISENABLED_ACKCMD              = 0x1a06, // CMD

            AUDIODEVICE_REQ							= 0xa000, // REQ
            AUDIODEVICE_MONITOR_REQ                 = 0xa100, // REQ
            AUDIODEVICE_MONITOR_PROBE_REQ           = 0xa102, // REQ
            AUDIODEVICE_MONITOR_PROBE_ACKCMD        = 0x2104, // CMD
        }

        /// <summary>
        /// This is the first payload byte of every answer. 0 means success. Any other value is
        /// returned unchanged as a positive Int32, which keeps it apart from the local error codes
        /// -1 to -4.
        /// </summary>
        public enum ResponseCode : byte
        {
            ACKNOWLEDGE = 0x00,
            INVALID_DATA = 0x01,
            OUT_OF_BOUNDS = 0x02,
            BUSY = 0xbb,
            UNKNOWN_ERROR = 0xee,
            NOT_AVAILABLE_FEATURE = 0xff
        }

        /// <summary>
        /// The results of the Get*/Set* calls as DownloadFromDevice reads them: 0 success, the
        /// device's NOT_AVAILABLE_FEATURE answer when it has no such part, -4 when the answer is no
        /// frame of this protocol (wrong opcode, size or checksum).
        /// </summary>
        public enum ERR_CODE : int
        {
            ERROR_OK = 0,
            MISMATCH_PROTOCOL = -4,
            NO_DEVICE = (int)ResponseCode.NOT_AVAILABLE_FEATURE,
        }
        
        /// <summary>
        /// One mixer cell for SetMixerSends. Each instance becomes three payload bytes: input
        /// index, output index, value.
        /// </summary>
        public class MixerSend
        {
            public Byte InputIndex { get; set; }
            public Byte OutputIndex { get; set; }
            /// <summary>
            /// Signed, to match the sbyte values that GetMixer decodes.
            /// </summary>
            public SByte Value { get; set; }
            public MixerSend(Byte inputIndex, Byte outputIndex, SByte value)
            {
                InputIndex = inputIndex;
                OutputIndex = outputIndex;
                Value = value;
            }
        }
    }
}
