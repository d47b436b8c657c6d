/*
 * Converts an output channel between three descriptions: a combined channel name, a position, and
 * a loudspeaker type. The position is expressed as membership in fixed CGroupExtension groups
 * (front, rear, left, right, center, subwoofer, surround), and the type is held as a one-byte
 * record in the channel's Info chunk stream. Getters read Info through ChunkData and derive the
 * position from the caller's group array; setters write Info records and edit the groups'
 * output-channel reference lists in place, and SetOutputChannelPosition always strips the channel
 * from every group before adding it back. Twin, per-position and per-type lookups filter a channel
 * array by zone membership and by these derived positions. Crossover helpers take default filter
 * frequencies from a catalogue model or from type and way count, then fit them into a CCrossover
 * within hardware cut frequencies read from Info.
 */
using Catalogues;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Extensions
{
    public static class COutputChannelExtension
    {
        #region Constant Values

        /// <summary>
        /// Record id of the one-byte output channel type inside Info; GetOutputChannelType and
        /// SetOutputChannelType read and write it.
        /// </summary>
        public const Byte INFO_OUTPUT_CHANNEL_TYPE_ID = 0x01;
        /// <summary>
        /// For the type and frequency records, each size constant is two more than the payload
        /// length the readers accept: 1 byte for the type records and 4 bytes for the frequency
        /// records.
        /// </summary>
        public const Byte INFO_OUTPUT_CHANNEL_TYPE_SIZE = 0x03;
        
        /// <summary>
        /// Record ids holding the hardware low and high cut frequencies as 4-byte Single values,
        /// decoded by GetInfoOutputChannelCutFrequency with EndianBitConverter.
        /// </summary>
        public const Byte INFO_OUTPUT_LOW_FREQUENCY_ID = 0x02;
        public const Byte INFO_OUTPUT_LOW_FREQUENCY_SIZE = 0x06;

        public const Byte INFO_OUTPUT_HIGH_FREQUENCY_ID = 0x03;
        public const Byte INFO_OUTPUT_HIGH_FREQUENCY_SIZE = 0x06;
        
        /// <summary>
        /// Record id of the one-byte loudspeaker type, cast to and from OutputLoudspeakerType by
        /// GetOutputLoudspeakerType and SetOutputLoudspeakerType.
        /// </summary>
        public const Byte INFO_OUTPUT_LOUDSPEAKER_TYPE_ID = 0x04;
        public const Byte INFO_OUTPUT_LOUDSPEAKER_TYPE_SIZE = 0x03;
        
        /// <summary>
        /// Record id of the loudspeaker model id, stored as UTF-8 text by SetOutputLoudspeakerModel
        /// and matched against catalogue Ids by GetOutputChannelLoudspeakerModel.
        /// </summary>
        public const Byte INFO_OUTPUT_LOUDSPEAKER_MODEL_ID = 0x05;
        public const Byte INFO_OUTPUT_LOUDSPEAKER_MODEL_SIZE = 0x0A;

        #endregion

		#region Checked Extension Methods

		/// <summary>
		/// Applies a combined channel name to a channel in two independent steps: the first switch
		/// picks a position and rewrites group membership through SetOutputChannelPosition, and the
		/// second writes the loudspeaker type record. It returns true only if both steps succeed,
		/// but neither step is undone when the other fails, so a false result can still leave the
		/// groups or the type changed. Example: FrontRightTweeter moves the channel into the RIGHT
		/// and FRONT groups and stores Tweeter.
		/// </summary>
		public static Boolean SetOutputChannelGroupsLoudTypeFromName(this DataModels.COutputChannel outputChannel, Extensions.OutputChannelName outputChannelName, DataModels.CGroup[] groups)
        {
            // Both flags start false, so a name that matches no case in the first switch never
            // sets a position, and the method returns false even when the type write succeeds.
            Boolean positionResult = false;
            Boolean typeResult = false;

            // Every front or rear name on a given side shares one position whatever its driver
            // kind; the driver kind only matters in the second switch.
            switch (outputChannelName)
            {
                case Extensions.OutputChannelName.FrontLeftFullRange:
                case Extensions.OutputChannelName.FrontLeftSuperTweeter:
                case Extensions.OutputChannelName.FrontLeftTweeter:
                case Extensions.OutputChannelName.FrontLeftMidRange:
                case Extensions.OutputChannelName.FrontLeftWoofer:
                case Extensions.OutputChannelName.FrontLeftWideRange:
                case OutputChannelName.FrontLeftCoaxial:
                case OutputChannelName.FrontLeftPassivecx2:
                case OutputChannelName.FrontLeftPassivecx3:
                    // Example: FrontLeftWoofer, FrontLeftCoaxial and FrontLeftPassivecx3 all end
                    // here and produce the same LEFT plus FRONT membership.
                    positionResult = outputChannel.SetOutputChannelPosition(Extensions.OutputChannelPosition.FrontLeft, groups);
                    break;

                case Extensions.OutputChannelName.FrontRightFullRange:
                case Extensions.OutputChannelName.FrontRightSuperTweeter:
                case Extensions.OutputChannelName.FrontRightTweeter:
                case Extensions.OutputChannelName.FrontRightMidRange:
                case Extensions.OutputChannelName.FrontRightWoofer:
                case Extensions.OutputChannelName.FrontRightWideRange:
                case OutputChannelName.FrontRightCoaxial:
                case OutputChannelName.FrontRightPassivecx2:
                case OutputChannelName.FrontRightPassivecx3:
                    positionResult = outputChannel.SetOutputChannelPosition(Extensions.OutputChannelPosition.FrontRight, groups);
                    break;

                case Extensions.OutputChannelName.FrontCenterFullRange:
                case Extensions.OutputChannelName.FrontCenterTweeter:
                case Extensions.OutputChannelName.FrontCenterMidRange:
                case Extensions.OutputChannelName.FrontCenterWoofer:
                case Extensions.OutputChannelName.FrontCenterWideRange:
                case OutputChannelName.FrontCenterCoaxial:
                case OutputChannelName.FrontCenterPassivecx2:
                case OutputChannelName.FrontCenterPassivecx3:
                    positionResult = outputChannel.SetOutputChannelPosition(Extensions.OutputChannelPosition.FrontCenter, groups);
                    break;

                case Extensions.OutputChannelName.RearLeftFullRange:
                case Extensions.OutputChannelName.RearLeftTweeter:
                case Extensions.OutputChannelName.RearLeftMidRange:
                case Extensions.OutputChannelName.RearLeftWoofer:
                case Extensions.OutputChannelName.RearLeftWideRange:
                case OutputChannelName.RearLeftCoaxial:
                case OutputChannelName.RearLeftPassivecx2:
                case OutputChannelName.RearLeftPassivecx3:
                    positionResult = outputChannel.SetOutputChannelPosition(Extensions.OutputChannelPosition.RearLeft, groups);
                    break;

                case Extensions.OutputChannelName.RearRightFullRange:
                case Extensions.OutputChannelName.RearRightTweeter:
                case Extensions.OutputChannelName.RearRightMidRange:
                case Extensions.OutputChannelName.RearRightWoofer:
                case Extensions.OutputChannelName.RearRightWideRange:
                case OutputChannelName.RearRightCoaxial:
                case OutputChannelName.RearRightPassivecx2:
                case OutputChannelName.RearRightPassivecx3:
                    positionResult = outputChannel.SetOutputChannelPosition(Extensions.OutputChannelPosition.RearRight, groups);
                    break;

                case Extensions.OutputChannelName.RearCenterFullRange:
                case Extensions.OutputChannelName.RearCenterTweeter:
                case Extensions.OutputChannelName.RearCenterMidRange:
                case Extensions.OutputChannelName.RearCenterWoofer:
                case Extensions.OutputChannelName.RearCenterWideRange:
                case OutputChannelName.RearCenterCoaxial:
                case OutputChannelName.RearCenterPassivecx2:
                case OutputChannelName.RearCenterPassivecx3:
                    positionResult = outputChannel.SetOutputChannelPosition(Extensions.OutputChannelPosition.RearCenter, groups);
                    break;

                // Subwoofer and surround names each map to a position of their own; their type
                // comes from the second switch as Subwoofer or Widerange.
                case Extensions.OutputChannelName.SubwooferLeft:
                    positionResult = outputChannel.SetOutputChannelPosition(Extensions.OutputChannelPosition.SubwooferLeft, groups);
                    break;

                case Extensions.OutputChannelName.SubwooferRight:
                    positionResult = outputChannel.SetOutputChannelPosition(Extensions.OutputChannelPosition.SubwooferRight, groups);
                    break;

                case Extensions.OutputChannelName.SubwooferCenter:
                    positionResult = outputChannel.SetOutputChannelPosition(Extensions.OutputChannelPosition.SubwooferCenter, groups);
                    break;

                case Extensions.OutputChannelName.SurroundFrontLeftWideRange:
                    positionResult = outputChannel.SetOutputChannelPosition(Extensions.OutputChannelPosition.SurroundFrontLeft, groups);
                    break;

                case Extensions.OutputChannelName.SurroundFrontRightWideRange:
                    positionResult = outputChannel.SetOutputChannelPosition(Extensions.OutputChannelPosition.SurroundFrontRight, groups);
                    break;

                case Extensions.OutputChannelName.SurroundRearLeftWideRange:
                    positionResult = outputChannel.SetOutputChannelPosition(Extensions.OutputChannelPosition.SurroundRearLeft, groups);
                    break;

                case Extensions.OutputChannelName.SurroundRearRightWideRange:
                    positionResult = outputChannel.SetOutputChannelPosition(Extensions.OutputChannelPosition.SurroundRearRight, groups);
                    break;

                // NotConnected resets both position and type to Unknown and returns at once, so
                // the second switch never runs for it. With Unknown, SetOutputChannelPosition only
                // removes the channel from its groups, and it reports success only when the array
                // holds a GROUP_KEY_NONE group.
                case Extensions.OutputChannelName.NotConnected:
                    positionResult = outputChannel.SetOutputChannelPosition(Extensions.OutputChannelPosition.Unknown, groups); typeResult = outputChannel.SetOutputLoudspeakerType(Extensions.OutputLoudspeakerType.Unknown); return (positionResult && typeResult);
                    
            }
            // This type mapping matches GetOutputLoudspeakerTypeFromName and
            // ChannelNameToLoudspeakerType case for case; an edit to one of the three should be
            // repeated in the other two to keep them in step.
            switch (outputChannelName)
            {
                case Extensions.OutputChannelName.FrontLeftFullRange:
                case Extensions.OutputChannelName.FrontRightFullRange:
                case Extensions.OutputChannelName.FrontCenterFullRange:
                case Extensions.OutputChannelName.RearLeftFullRange:
                case Extensions.OutputChannelName.RearRightFullRange:
                case Extensions.OutputChannelName.RearCenterFullRange:
                    typeResult = outputChannel.SetOutputLoudspeakerType(Extensions.OutputLoudspeakerType.Fullrange);
                    break;

                // Supertweeter names exist only for front left and right, which are also the only
                // positions where GetOutputChannelNameFromPositionType accepts that type.
                case Extensions.OutputChannelName.FrontLeftSuperTweeter:
                case Extensions.OutputChannelName.FrontRightSuperTweeter:
                    typeResult = outputChannel.SetOutputLoudspeakerType(Extensions.OutputLoudspeakerType.Supertweeter);
                    break;

                case Extensions.OutputChannelName.FrontLeftTweeter:
                case Extensions.OutputChannelName.FrontRightTweeter:
                case Extensions.OutputChannelName.FrontCenterTweeter:
                case Extensions.OutputChannelName.RearLeftTweeter:
                case Extensions.OutputChannelName.RearRightTweeter:
                case Extensions.OutputChannelName.RearCenterTweeter:
                    typeResult = outputChannel.SetOutputLoudspeakerType(Extensions.OutputLoudspeakerType.Tweeter);
                    break;

                case Extensions.OutputChannelName.FrontLeftMidRange:
                case Extensions.OutputChannelName.FrontRightMidRange:
                case Extensions.OutputChannelName.FrontCenterMidRange:
                case Extensions.OutputChannelName.RearLeftMidRange:
                case Extensions.OutputChannelName.RearRightMidRange:
                case Extensions.OutputChannelName.RearCenterMidRange:
                    typeResult = outputChannel.SetOutputLoudspeakerType(Extensions.OutputLoudspeakerType.Midrange);
                    break;

                case Extensions.OutputChannelName.FrontLeftWoofer:
                case Extensions.OutputChannelName.FrontRightWoofer:
                case Extensions.OutputChannelName.FrontCenterWoofer:
                case Extensions.OutputChannelName.RearLeftWoofer:
                case Extensions.OutputChannelName.RearRightWoofer:
                case Extensions.OutputChannelName.RearCenterWoofer:
                    typeResult = outputChannel.SetOutputLoudspeakerType(Extensions.OutputLoudspeakerType.Woofer);
                    break;

                case Extensions.OutputChannelName.SubwooferLeft:
                case Extensions.OutputChannelName.SubwooferRight:
                case Extensions.OutputChannelName.SubwooferCenter:
                    typeResult = outputChannel.SetOutputLoudspeakerType(Extensions.OutputLoudspeakerType.Subwoofer);
                    break;

                case Extensions.OutputChannelName.FrontLeftWideRange:
                case Extensions.OutputChannelName.FrontRightWideRange:
                case Extensions.OutputChannelName.FrontCenterWideRange:
                case Extensions.OutputChannelName.RearLeftWideRange:
                case Extensions.OutputChannelName.RearRightWideRange:
                case Extensions.OutputChannelName.RearCenterWideRange:
                // All four surround names store Widerange; when reading back,
                // GetOutputChannelNameFromPositionType ignores the type for surround positions.
                case Extensions.OutputChannelName.SurroundFrontLeftWideRange:
                case Extensions.OutputChannelName.SurroundFrontRightWideRange:
                case Extensions.OutputChannelName.SurroundRearLeftWideRange:
                case Extensions.OutputChannelName.SurroundRearRightWideRange:
                    typeResult = outputChannel.SetOutputLoudspeakerType(Extensions.OutputLoudspeakerType.Widerange);
                    break;

                case OutputChannelName.FrontLeftCoaxial:
                case OutputChannelName.FrontRightCoaxial:
                case OutputChannelName.FrontCenterCoaxial:                
                case OutputChannelName.RearLeftCoaxial:
                case OutputChannelName.RearRightCoaxial:
                case OutputChannelName.RearCenterCoaxial:
                    typeResult = outputChannel.SetOutputLoudspeakerType(Extensions.OutputLoudspeakerType.Coaxial);
                    break;

                case OutputChannelName.FrontLeftPassivecx2:
                case OutputChannelName.FrontRightPassivecx2:
                case OutputChannelName.FrontCenterPassivecx2:
                case OutputChannelName.RearLeftPassivecx2:
                case OutputChannelName.RearRightPassivecx2:
                case OutputChannelName.RearCenterPassivecx2:
                    typeResult = outputChannel.SetOutputLoudspeakerType(Extensions.OutputLoudspeakerType.Passivecx2);
                    break;

                case OutputChannelName.FrontLeftPassivecx3:
                case OutputChannelName.FrontRightPassivecx3:
                case OutputChannelName.FrontCenterPassivecx3:
                case OutputChannelName.RearLeftPassivecx3:
                case OutputChannelName.RearRightPassivecx3:
                case OutputChannelName.RearCenterPassivecx3:
                    typeResult = outputChannel.SetOutputLoudspeakerType(Extensions.OutputLoudspeakerType.Passivecx3);
                    break;

                // Reached only by names outside every listed case; NotConnected never gets here
                // because of its early return.
                default:
                    typeResult = outputChannel.SetOutputLoudspeakerType(Extensions.OutputLoudspeakerType.Unknown);
                    break;
            }
            // Both calls have already run by this point, so the && only combines their results and
            // cannot skip either write.
            return (positionResult && typeResult);
        }

        /// <summary>
        /// Pure lookup from channel name to loudspeaker type that touches no channel state.
        /// NotConnected and any unlisted name give Unknown, and all surround names count as
        /// Widerange.
        /// </summary>
        public static Extensions.OutputLoudspeakerType GetOutputLoudspeakerTypeFromName(Extensions.OutputChannelName outputChannelName)
        {
            Extensions.OutputLoudspeakerType outputLoudspeakerType = Extensions.OutputLoudspeakerType.Unknown;

            switch (outputChannelName)
            {
                case Extensions.OutputChannelName.FrontLeftFullRange:
                case Extensions.OutputChannelName.FrontRightFullRange:
                case Extensions.OutputChannelName.FrontCenterFullRange:
                case Extensions.OutputChannelName.RearLeftFullRange:
                case Extensions.OutputChannelName.RearRightFullRange:
                case Extensions.OutputChannelName.RearCenterFullRange:
                    outputLoudspeakerType = Extensions.OutputLoudspeakerType.Fullrange;
                    break;

                case Extensions.OutputChannelName.FrontLeftSuperTweeter:
                case Extensions.OutputChannelName.FrontRightSuperTweeter:
                    outputLoudspeakerType = Extensions.OutputLoudspeakerType.Supertweeter;
                    break;

                case Extensions.OutputChannelName.FrontLeftTweeter:
                case Extensions.OutputChannelName.FrontRightTweeter:
                case Extensions.OutputChannelName.FrontCenterTweeter:
                case Extensions.OutputChannelName.RearLeftTweeter:
                case Extensions.OutputChannelName.RearRightTweeter:
                case Extensions.OutputChannelName.RearCenterTweeter:
                    outputLoudspeakerType = Extensions.OutputLoudspeakerType.Tweeter;
                    break;

                case Extensions.OutputChannelName.FrontLeftMidRange:
                case Extensions.OutputChannelName.FrontRightMidRange:
                case Extensions.OutputChannelName.FrontCenterMidRange:
                case Extensions.OutputChannelName.RearLeftMidRange:
                case Extensions.OutputChannelName.RearRightMidRange:
                case Extensions.OutputChannelName.RearCenterMidRange:
                    outputLoudspeakerType = Extensions.OutputLoudspeakerType.Midrange;
                    break;

                case Extensions.OutputChannelName.FrontLeftWoofer:
                case Extensions.OutputChannelName.FrontRightWoofer:
                case Extensions.OutputChannelName.FrontCenterWoofer:
                case Extensions.OutputChannelName.RearLeftWoofer:
                case Extensions.OutputChannelName.RearRightWoofer:
                case Extensions.OutputChannelName.RearCenterWoofer:
                    outputLoudspeakerType = Extensions.OutputLoudspeakerType.Woofer;
                    break;

                case Extensions.OutputChannelName.SubwooferLeft:
                case Extensions.OutputChannelName.SubwooferRight:
                case Extensions.OutputChannelName.SubwooferCenter:
                    outputLoudspeakerType = Extensions.OutputLoudspeakerType.Subwoofer;
                    break;

                case Extensions.OutputChannelName.FrontLeftWideRange:
                case Extensions.OutputChannelName.FrontRightWideRange:
                case Extensions.OutputChannelName.FrontCenterWideRange:
                case Extensions.OutputChannelName.RearLeftWideRange:
                case Extensions.OutputChannelName.RearRightWideRange:
                case Extensions.OutputChannelName.RearCenterWideRange:
                case Extensions.OutputChannelName.SurroundFrontLeftWideRange:
                case Extensions.OutputChannelName.SurroundFrontRightWideRange:
                case Extensions.OutputChannelName.SurroundRearLeftWideRange:
                case Extensions.OutputChannelName.SurroundRearRightWideRange:
                    outputLoudspeakerType = Extensions.OutputLoudspeakerType.Widerange;
                    break;

                case OutputChannelName.FrontLeftCoaxial:
                case OutputChannelName.FrontRightCoaxial:
                case OutputChannelName.FrontCenterCoaxial:
                case OutputChannelName.RearLeftCoaxial:
                case OutputChannelName.RearRightCoaxial:
                case OutputChannelName.RearCenterCoaxial:
                    outputLoudspeakerType = OutputLoudspeakerType.Coaxial;
                    break;

                case OutputChannelName.FrontLeftPassivecx2:
                case OutputChannelName.FrontRightPassivecx2:
                case OutputChannelName.FrontCenterPassivecx2:
                case OutputChannelName.RearLeftPassivecx2:
                case OutputChannelName.RearRightPassivecx2:
                case OutputChannelName.RearCenterPassivecx2:
                    outputLoudspeakerType = OutputLoudspeakerType.Passivecx2;
                    break;

                case OutputChannelName.FrontLeftPassivecx3:
                case OutputChannelName.FrontRightPassivecx3:
                case OutputChannelName.FrontCenterPassivecx3:
                case OutputChannelName.RearLeftPassivecx3:
                case OutputChannelName.RearRightPassivecx3:
                case OutputChannelName.RearCenterPassivecx3:
                    outputLoudspeakerType = OutputLoudspeakerType.Passivecx3;
                    break;

                default:
                    outputLoudspeakerType = Extensions.OutputLoudspeakerType.Unknown;
                    break;
            }

            return outputLoudspeakerType;
        }

        /// <summary>
        /// Ranks loudspeaker types from 1 for Supertweeter up to 10 for Subwoofer. The passive
        /// types (4 and 5) sit between Midrange and Woofer, and Coaxial (9) comes after Fullrange.
        /// Example: sorting Woofer, Tweeter and Subwoofer by this value gives Tweeter (2), Woofer
        /// (6), Subwoofer (10).
        /// </summary>
        public static Byte GetOutputLoudspeakerTypePriorityOrder(OutputLoudspeakerType outputLoudspeakerType)
        {
            switch (outputLoudspeakerType)
            {
                case Extensions.OutputLoudspeakerType.Supertweeter:
                    return 0x01;
                case Extensions.OutputLoudspeakerType.Tweeter:
                    return 0x02;
                case Extensions.OutputLoudspeakerType.Midrange:
                    return 0x03;
                case Extensions.OutputLoudspeakerType.Passivecx2:
                    return 0x04;
                case Extensions.OutputLoudspeakerType.Passivecx3:
                    return 0x05;
                case Extensions.OutputLoudspeakerType.Woofer:
                    return 0x06;
                case Extensions.OutputLoudspeakerType.Widerange:
                    return 0x07;
                case Extensions.OutputLoudspeakerType.Fullrange:
                    return 0x08;
                case Extensions.OutputLoudspeakerType.Coaxial:
                    return 0x09;
                case Extensions.OutputLoudspeakerType.Subwoofer:
                    return 0x0A;
                // Unknown ranks 0, ahead of every named type in an ascending sort.
                case Extensions.OutputLoudspeakerType.Unknown:
                    return 0x00;
                // A value that names no listed member ranks 255, after everything else. Such
                // values can arrive because GetOutputLoudspeakerType casts the stored byte without
                // checking it.
                default:
                    return 0xFF;
            }
        }

        /// <summary>
        /// Reverses SetOutputChannelGroupsLoudTypeFromName: it derives the position from the
        /// channel's groups and the type from its Info record, then picks the name that combines
        /// them. Combinations with no such name fall back to NotConnected, for example a Subwoofer
        /// type at FrontLeft, or a Supertweeter at FrontCenter or at any rear position.
        /// </summary>
        public static Extensions.OutputChannelName GetOutputChannelNameFromPositionType(this DataModels.COutputChannel outputChannel, DataModels.CGroup[] groups)
        {
            // Both reads return Unknown on missing or malformed data rather than throwing, so a
            // channel with no groups or a rejected Info stream yields NotConnected.
            Extensions.OutputChannelPosition outputChannelPosition = outputChannel.GetOutputChannelPosition(groups);
            Extensions.OutputLoudspeakerType outputLoudspeakerType = outputChannel.GetOutputLoudspeakerType();
            switch (outputChannelPosition)
            {
                case Extensions.OutputChannelPosition.FrontLeft:
                    switch (outputLoudspeakerType)
                    {
                        case Extensions.OutputLoudspeakerType.Fullrange:
                            return Extensions.OutputChannelName.FrontLeftFullRange;
                        // Only the front left and right blocks accept Supertweeter; the center and
                        // rear blocks have no such case.
                        case Extensions.OutputLoudspeakerType.Supertweeter:
                            return Extensions.OutputChannelName.FrontLeftSuperTweeter;
                        case Extensions.OutputLoudspeakerType.Tweeter:
                            return Extensions.OutputChannelName.FrontLeftTweeter;
                        case Extensions.OutputLoudspeakerType.Midrange:
                            return Extensions.OutputChannelName.FrontLeftMidRange;
                        case Extensions.OutputLoudspeakerType.Woofer:
                            return Extensions.OutputChannelName.FrontLeftWoofer;
                        case Extensions.OutputLoudspeakerType.Widerange:
                            return Extensions.OutputChannelName.FrontLeftWideRange;
                        case OutputLoudspeakerType.Coaxial:
                            return OutputChannelName.FrontLeftCoaxial;
                        case OutputLoudspeakerType.Passivecx2:
                            return OutputChannelName.FrontLeftPassivecx2;
                        case OutputLoudspeakerType.Passivecx3:
                            return OutputChannelName.FrontLeftPassivecx3;
                    }
                    // An unmatched type breaks out of the outer switch to the final NotConnected
                    // return.
                    break;

                case Extensions.OutputChannelPosition.FrontRight:
                    switch (outputLoudspeakerType)
                    {
                        case Extensions.OutputLoudspeakerType.Fullrange:
                            return Extensions.OutputChannelName.FrontRightFullRange;
                        case Extensions.OutputLoudspeakerType.Supertweeter:
                            return Extensions.OutputChannelName.FrontRightSuperTweeter;
                        case Extensions.OutputLoudspeakerType.Tweeter:
                            return Extensions.OutputChannelName.FrontRightTweeter;
                        case Extensions.OutputLoudspeakerType.Midrange:
                            return Extensions.OutputChannelName.FrontRightMidRange;
                        case Extensions.OutputLoudspeakerType.Woofer:
                            return Extensions.OutputChannelName.FrontRightWoofer;
                        case Extensions.OutputLoudspeakerType.Widerange:
                            return Extensions.OutputChannelName.FrontRightWideRange;
                        case OutputLoudspeakerType.Coaxial:
                            return OutputChannelName.FrontRightCoaxial;
                        case OutputLoudspeakerType.Passivecx2:
                            return OutputChannelName.FrontRightPassivecx2;
                        case OutputLoudspeakerType.Passivecx3:
                            return OutputChannelName.FrontRightPassivecx3;
                    }                    
                    break;

                case Extensions.OutputChannelPosition.FrontCenter:
                    switch (outputLoudspeakerType)
                    {
                        case Extensions.OutputLoudspeakerType.Fullrange:
                            return Extensions.OutputChannelName.FrontCenterFullRange;
                        case Extensions.OutputLoudspeakerType.Tweeter:
                            return Extensions.OutputChannelName.FrontCenterTweeter;
                        case Extensions.OutputLoudspeakerType.Midrange:
                            return Extensions.OutputChannelName.FrontCenterMidRange;
                        case Extensions.OutputLoudspeakerType.Woofer:
                            return Extensions.OutputChannelName.FrontCenterWoofer;
                        case Extensions.OutputLoudspeakerType.Widerange:
                            return Extensions.OutputChannelName.FrontCenterWideRange;
                        case OutputLoudspeakerType.Coaxial:
                            return OutputChannelName.FrontCenterCoaxial;
                        case OutputLoudspeakerType.Passivecx2:
                            return OutputChannelName.FrontCenterPassivecx2;
                        case OutputLoudspeakerType.Passivecx3:
                            return OutputChannelName.FrontCenterPassivecx3;
                    }
                    break;

                case Extensions.OutputChannelPosition.RearLeft:
                    switch (outputLoudspeakerType)
                    {
                        case Extensions.OutputLoudspeakerType.Fullrange:
                            return Extensions.OutputChannelName.RearLeftFullRange;
                        case Extensions.OutputLoudspeakerType.Tweeter:
                            return Extensions.OutputChannelName.RearLeftTweeter;
                        case Extensions.OutputLoudspeakerType.Midrange:
                            return Extensions.OutputChannelName.RearLeftMidRange;
                        case Extensions.OutputLoudspeakerType.Woofer:
                            return Extensions.OutputChannelName.RearLeftWoofer;
                        case Extensions.OutputLoudspeakerType.Widerange:
                            return Extensions.OutputChannelName.RearLeftWideRange;
                        case OutputLoudspeakerType.Coaxial:
                            return OutputChannelName.RearLeftCoaxial;
                        case OutputLoudspeakerType.Passivecx2:
                            return OutputChannelName.RearLeftPassivecx2;
                        case OutputLoudspeakerType.Passivecx3:
                            return OutputChannelName.RearLeftPassivecx3;
                    }
                    break;

                case Extensions.OutputChannelPosition.RearRight:
                    switch (outputLoudspeakerType)
                    {
                        case Extensions.OutputLoudspeakerType.Fullrange:
                            return Extensions.OutputChannelName.RearRightFullRange;
                        case Extensions.OutputLoudspeakerType.Tweeter:
                            return Extensions.OutputChannelName.RearRightTweeter;
                        case Extensions.OutputLoudspeakerType.Midrange:
                            return Extensions.OutputChannelName.RearRightMidRange;
                        case Extensions.OutputLoudspeakerType.Woofer:
                            return Extensions.OutputChannelName.RearRightWoofer;
                        case Extensions.OutputLoudspeakerType.Widerange:
                            return Extensions.OutputChannelName.RearRightWideRange;
                        case OutputLoudspeakerType.Coaxial:
                            return OutputChannelName.RearRightCoaxial;
                        case OutputLoudspeakerType.Passivecx2:
                            return OutputChannelName.RearRightPassivecx2;
                        case OutputLoudspeakerType.Passivecx3:
                            return OutputChannelName.RearRightPassivecx3;
                    }
                    break;

                case Extensions.OutputChannelPosition.RearCenter:
                    switch (outputLoudspeakerType)
                    {
                        case Extensions.OutputLoudspeakerType.Fullrange:
                            return Extensions.OutputChannelName.RearCenterFullRange;
                        case Extensions.OutputLoudspeakerType.Tweeter:
                            return Extensions.OutputChannelName.RearCenterTweeter;
                        case Extensions.OutputLoudspeakerType.Midrange:
                            return Extensions.OutputChannelName.RearCenterMidRange;
                        case Extensions.OutputLoudspeakerType.Woofer:
                            return Extensions.OutputChannelName.RearCenterWoofer;
                        case Extensions.OutputLoudspeakerType.Widerange:
                            return Extensions.OutputChannelName.RearCenterWideRange;
                        case OutputLoudspeakerType.Coaxial:
							return OutputChannelName.RearCenterCoaxial;
						case OutputLoudspeakerType.Passivecx2:
							return OutputChannelName.RearCenterPassivecx2;
						case OutputLoudspeakerType.Passivecx3:
							return OutputChannelName.RearCenterPassivecx3;
					}
                    break;

                // Subwoofer and surround positions return their single name without looking at the
                // stored type. A surround channel holding a Tweeter type therefore still reads as
                // its WideRange name.
                case Extensions.OutputChannelPosition.SubwooferLeft:
                    return Extensions.OutputChannelName.SubwooferLeft;

                case Extensions.OutputChannelPosition.SubwooferRight:
                    return Extensions.OutputChannelName.SubwooferRight;

                case Extensions.OutputChannelPosition.SubwooferCenter:
                    return Extensions.OutputChannelName.SubwooferCenter;

                case Extensions.OutputChannelPosition.SurroundFrontLeft:
                    return Extensions.OutputChannelName.SurroundFrontLeftWideRange;

                case Extensions.OutputChannelPosition.SurroundFrontRight:
                    return Extensions.OutputChannelName.SurroundFrontRightWideRange;

                case Extensions.OutputChannelPosition.SurroundRearLeft:
                    return Extensions.OutputChannelName.SurroundRearLeftWideRange;

                case Extensions.OutputChannelPosition.SurroundRearRight:
                    return Extensions.OutputChannelName.SurroundRearRightWideRange;

                case Extensions.OutputChannelPosition.Unknown:
                    return Extensions.OutputChannelName.NotConnected;
            }
            // Reached after any inner-switch break and for position values not listed above.
            return Extensions.OutputChannelName.NotConnected;            
        }

        /// <summary>
        /// Same name-to-type table as GetOutputLoudspeakerTypeFromName, written with direct
        /// returns; unlisted names, including NotConnected, give Unknown.
        /// </summary>
        public static Extensions.OutputLoudspeakerType ChannelNameToLoudspeakerType(Extensions.OutputChannelName name)
        {
            switch (name)
            {
                case Extensions.OutputChannelName.FrontLeftFullRange:
                case Extensions.OutputChannelName.FrontRightFullRange:
                case Extensions.OutputChannelName.FrontCenterFullRange:
                case Extensions.OutputChannelName.RearLeftFullRange:
                case Extensions.OutputChannelName.RearRightFullRange:
                case Extensions.OutputChannelName.RearCenterFullRange:
                    return Extensions.OutputLoudspeakerType.Fullrange;

                case Extensions.OutputChannelName.FrontLeftSuperTweeter:
                case Extensions.OutputChannelName.FrontRightSuperTweeter:
                    return Extensions.OutputLoudspeakerType.Supertweeter;

                case Extensions.OutputChannelName.FrontLeftTweeter:
                case Extensions.OutputChannelName.FrontRightTweeter:
                case Extensions.OutputChannelName.FrontCenterTweeter:
                case Extensions.OutputChannelName.RearLeftTweeter:
                case Extensions.OutputChannelName.RearRightTweeter:
                case Extensions.OutputChannelName.RearCenterTweeter:
                    return Extensions.OutputLoudspeakerType.Tweeter;

                case Extensions.OutputChannelName.FrontLeftMidRange:
                case Extensions.OutputChannelName.FrontRightMidRange:
                case Extensions.OutputChannelName.FrontCenterMidRange:
                case Extensions.OutputChannelName.RearLeftMidRange:
                case Extensions.OutputChannelName.RearRightMidRange:
                case Extensions.OutputChannelName.RearCenterMidRange:
                    return Extensions.OutputLoudspeakerType.Midrange;

                case Extensions.OutputChannelName.FrontLeftWoofer:
                case Extensions.OutputChannelName.FrontRightWoofer:
                case Extensions.OutputChannelName.FrontCenterWoofer:
                case Extensions.OutputChannelName.RearLeftWoofer:
                case Extensions.OutputChannelName.RearRightWoofer:
                case Extensions.OutputChannelName.RearCenterWoofer:
                    return Extensions.OutputLoudspeakerType.Woofer;

                case Extensions.OutputChannelName.SubwooferLeft:
                case Extensions.OutputChannelName.SubwooferRight:
                case Extensions.OutputChannelName.SubwooferCenter:
                    return Extensions.OutputLoudspeakerType.Subwoofer;

                case Extensions.OutputChannelName.FrontLeftWideRange:
                case Extensions.OutputChannelName.FrontRightWideRange:
                case Extensions.OutputChannelName.FrontCenterWideRange:
                case Extensions.OutputChannelName.RearLeftWideRange:
                case Extensions.OutputChannelName.RearRightWideRange:
                case Extensions.OutputChannelName.RearCenterWideRange:
                case Extensions.OutputChannelName.SurroundFrontLeftWideRange:
                case Extensions.OutputChannelName.SurroundFrontRightWideRange:
                case Extensions.OutputChannelName.SurroundRearLeftWideRange:
                case Extensions.OutputChannelName.SurroundRearRightWideRange:
                    return Extensions.OutputLoudspeakerType.Widerange;

                case OutputChannelName.FrontLeftCoaxial:
                case OutputChannelName.FrontRightCoaxial:
                case OutputChannelName.FrontCenterCoaxial:
                case OutputChannelName.RearLeftCoaxial:
                case OutputChannelName.RearRightCoaxial:
                case OutputChannelName.RearCenterCoaxial:
                    return OutputLoudspeakerType.Coaxial;

                case OutputChannelName.FrontLeftPassivecx2:
                case OutputChannelName.FrontRightPassivecx2:
                case OutputChannelName.FrontCenterPassivecx2:
                case OutputChannelName.RearLeftPassivecx2:
                case OutputChannelName.RearRightPassivecx2:
                case OutputChannelName.RearCenterPassivecx2:
                    return OutputLoudspeakerType.Passivecx2;

                case OutputChannelName.FrontLeftPassivecx3:
                case OutputChannelName.FrontRightPassivecx3:
                case OutputChannelName.FrontCenterPassivecx3:
                case OutputChannelName.RearLeftPassivecx3:
                case OutputChannelName.RearRightPassivecx3:
                case OutputChannelName.RearCenterPassivecx3:
                    return OutputLoudspeakerType.Passivecx3;

                default:
                    return Extensions.OutputLoudspeakerType.Unknown;
            }
        }

        #endregion

        #region Unchecked Extension Methods

        /// <summary>
        /// Reads the loudspeaker type from the INFO_OUTPUT_LOUDSPEAKER_TYPE_ID record. Any failure
        /// gives Unknown instead of an exception: a stream rejected by ChunkData.IsValidStream, a
        /// missing record, or a payload that is not exactly one byte.
        /// </summary>
        public static Extensions.OutputLoudspeakerType GetOutputLoudspeakerType(this DataModels.COutputChannel outputChannel)
        {
            Extensions.OutputLoudspeakerType outputLoudspeakerType;

            // Info is copied with ToArray for the validity check and again for the record lookup;
            // this read never writes to the channel.
            if (ChunkData.IsValidStream(outputChannel.Info.ToArray()))
            {
                Byte[] loudspeakerType = ChunkData.GetRecord(outputChannel.Info.ToArray(), Extensions.COutputChannelExtension.INFO_OUTPUT_LOUDSPEAKER_TYPE_ID);

                if (loudspeakerType != null && loudspeakerType.Length == 1)
                {
                    // The byte is cast straight to the enum, and C# does not check that the value
                    // names a defined member, so an unexpected byte passes through as an unnamed
                    // OutputLoudspeakerType value.
                    outputLoudspeakerType = (Extensions.OutputLoudspeakerType)loudspeakerType[0];
                }
                else { outputLoudspeakerType = Extensions.OutputLoudspeakerType.Unknown; }
            }
            else { outputLoudspeakerType = Extensions.OutputLoudspeakerType.Unknown; }

            return outputLoudspeakerType;
        }

        /// <summary>
        /// Follows the same read pattern as GetOutputLoudspeakerType for the one-byte channel type
        /// record, returning OutputChannelType.Unknown on any failure; the cast likewise keeps
        /// undefined byte values.
        /// </summary>
        public static Extensions.OutputChannelType GetOutputChannelType(this DataModels.COutputChannel outputChannel)
        {
            Extensions.OutputChannelType outputChannelType;

            if (ChunkData.IsValidStream(outputChannel.Info.ToArray()))
            {
                Byte[] channelType = ChunkData.GetRecord(outputChannel.Info.ToArray(), Extensions.COutputChannelExtension.INFO_OUTPUT_CHANNEL_TYPE_ID);

                if (channelType != null && channelType.Length == 1) { outputChannelType = (Extensions.OutputChannelType)channelType[0]; }
                else { outputChannelType = Extensions.OutputChannelType.Unknown; }
            }
            else { outputChannelType = Extensions.OutputChannelType.Unknown; }

            return outputChannelType;
        }        

        /// <summary>
        /// Derives a position purely from which groups list the channel's key; the Info stream is
        /// not consulted. The branches are tried in order, and each requires some groups and
        /// forbids others. Contradictory memberships, such as front plus rear, or left plus right
        /// outside the subwoofer branch, fall through to Unknown. Membership in groups that no test
        /// names, such as GROUP_KEY_NONE, is ignored.
        /// </summary>
        public static Extensions.OutputChannelPosition GetOutputChannelPosition(this DataModels.COutputChannel outputChannel, DataModels.CGroup[] groups)
        {
            // Keeps only the groups whose reference list contains this channel's key; with none,
            // the method returns Unknown directly.
            DataModels.CGroup[] outputChannelGroups = groups.Where(x => (x.GroupOutputChannelRefs.Contains(outputChannel.Key))).ToArray();

            if (outputChannelGroups.Length > 0)
            {
                // Reduces the matching groups to their keys so that each branch can test
                // membership with Contains.
                Byte[] channelGroups = new Byte[outputChannelGroups.Length];

                for (Int32 i = 0; i < outputChannelGroups.Length; i++) { channelGroups[i] = outputChannelGroups[i].Key; }

                // Front left needs FRONT and LEFT and none of REAR, RIGHT, CENTER or SUBWOOFER.
                // The single & operators evaluate every Contains call, which gives the same result
                // as &&. Example: groups {FRONT, LEFT} give FrontLeft, while {FRONT, LEFT, CENTER}
                // fails here and in every later branch, giving Unknown.
                if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR) &
                    channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_CENTER) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                {
                    // SURROUND only refines a left or right position that has already matched; on
                    // its own it selects nothing.
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SURROUND)) { return OutputChannelPosition.SurroundFrontLeft; }
                    else { return OutputChannelPosition.FrontLeft; }
                }
                else if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR) &
                    channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_CENTER) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                {
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SURROUND)) { return OutputChannelPosition.SurroundFrontRight; }
                    else { return OutputChannelPosition.FrontRight; }
                }
                else if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) &
                    channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_CENTER) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                {
                    // The center branches do not test SURROUND, so a front center channel that is
                    // also in the surround group still reads as FrontCenter.
                    return OutputChannelPosition.FrontCenter;
                }
                else if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT) &
                    channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_CENTER) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                {
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SURROUND)) { return OutputChannelPosition.SurroundRearLeft; }
                    else { return OutputChannelPosition.RearLeft; }
                }
                else if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT) &
                    channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_CENTER) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                {
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SURROUND)) { return OutputChannelPosition.SurroundRearRight; }
                    else { return OutputChannelPosition.RearRight; }
                }
                else if (!channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT) & channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) &
                    channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_CENTER) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                {
                    // Rear center mirrors front center: REAR and CENTER, with no FRONT, LEFT,
                    // RIGHT or SUBWOOFER.
                    return OutputChannelPosition.RearCenter;
                }
                else if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_CENTER) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SURROUND))
                {
                    // The subwoofer branch forbids CENTER, FRONT, REAR and SURROUND, then uses the
                    // side groups only to pick the variant: LEFT wins, then RIGHT, otherwise
                    // center. Example: {SUBWOOFER, LEFT, RIGHT} gives SubwooferLeft, and
                    // {SUBWOOFER} alone gives SubwooferCenter.
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT)) { return OutputChannelPosition.SubwooferLeft; }
                    else if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT)) { return OutputChannelPosition.SubwooferRight; }
                    else { return OutputChannelPosition.SubwooferCenter; }
                }
            }
            // Also returned when the channel belongs to no group at all.
            return OutputChannelPosition.Unknown;
        }

        /// <summary>
        /// Finds a channel's mirror partner inside a zone: a different channel in the zone with the
        /// opposite-side position and the same loudspeaker type. Returns null when the channel has
        /// no known position or type, is excluded by its IsEnabled value, sits at a center
        /// position, or has no matching candidate. The first match in array order wins.
        /// </summary>
        public static DataModels.COutputChannel GetOutputChannelTwin(this DataModels.COutputChannel[] outputChannels, Byte currentOutputChannelKey, DataModels.CZone currentZone, DataModels.CGroup[] groups)
        {
            // First throws InvalidOperationException when no channel has currentOutputChannelKey,
            // so callers must pass a key present in the array.
            DataModels.COutputChannel outputChannel = outputChannels.First<DataModels.COutputChannel>(o => (o.Key == currentOutputChannelKey));

            OutputChannelPosition outputChannelPosition = outputChannel.GetOutputChannelPosition(groups);
            OutputLoudspeakerType outputLoudspeakerType = outputChannel.GetOutputLoudspeakerType();

            if (outputChannelPosition != OutputChannelPosition.Unknown)
            {
                if (outputLoudspeakerType != OutputLoudspeakerType.Unknown)
                {
                    // IsEnabled values 0x00 and 0xFE both rule the channel out; any other value
                    // lets the search go on.
                    if (outputChannel.IsEnabled != 0x00 && outputChannel.IsEnabled != 0xFE)
                    {
                        // Center positions map to Unknown here, which ends the search with null.
                        OutputChannelPosition outputTwinChannelPosition = GetOutputChannelTwinPosition(outputChannelPosition);

                        if (outputTwinChannelPosition != OutputChannelPosition.Unknown)
                        {
                            foreach (DataModels.COutputChannel item in outputChannels)
                            {
                                // The channel itself is skipped, and candidates must appear in the
                                // zone's output reference list. The current channel's own zone
                                // membership is not checked.
                                if ((item.Key != currentOutputChannelKey) && (currentZone.ZoneOutputChannelRefs.Contains(item.Key)))
                                {
                                    // When this channel has Bridge 0x01, the channel named by its
                                    // BridgeConfiguration is never returned as its twin, even if
                                    // position and type match.
                                    if (!((outputChannel.Bridge == 0x01) && (outputChannel.BridgeConfiguration == item.Key)))
                                    {
                                        // Candidate position and type are recomputed for each item
                                        // from groups and Info, so every candidate costs a scan of
                                        // the group array.
                                        if ((outputTwinChannelPosition == GetOutputChannelPosition(item, groups)) &&
                                            (outputLoudspeakerType == GetOutputLoudspeakerType(item)) )
                                        {
                                            return item;
                                        } 
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects, in input order, every channel in the zone whose derived position equals the
        /// given position. Channels whose Bridge is 0x02 and whose BridgeConfiguration is 0 are
        /// skipped. Any position can be passed, and an empty array comes back when nothing matches.
        /// </summary>
        public static DataModels.COutputChannel[] GetOutputChannelFront(this DataModels.COutputChannel[] outputChannels, DataModels.CZone currentZone, DataModels.CGroup[] groups, OutputChannelPosition position)
        {
            List<DataModels.COutputChannel> frontOutputChannels = new List<DataModels.COutputChannel>();

            for (Int32 i = 0; i < outputChannels.Length; i++)
            {
                // Written as an OR of two inequalities, so a channel is dropped only when Bridge
                // == 0x02 and BridgeConfiguration == 0 both hold. Example: Bridge 0x02 with
                // BridgeConfiguration 3 is kept.
                if ((outputChannels[i].BridgeConfiguration != 0) || (outputChannels[i].Bridge != 0x02))
                {
                    if ((outputChannels[i].GetOutputChannelPosition(groups) == position) && (currentZone.ZoneOutputChannelRefs.Contains(outputChannels[i].Key)))
                    {
                        frontOutputChannels.Add(outputChannels[i]);
                    }
                }
            }
            return frontOutputChannels.ToArray();
        }

        /// <summary>
        /// Applies the same filters as GetOutputChannelFront but keeps at most one channel per
        /// driver type, in a fixed slot order: Supertweeter, Tweeter, Midrange, Passivecx2,
        /// Passivecx3, Woofer. That order matches ranks 1 to 6 of
        /// GetOutputLoudspeakerTypePriorityOrder.
        /// </summary>
        public static DataModels.COutputChannel[] GetOutputChannelLoudspeakerTypeFront(this DataModels.COutputChannel[] outputChannels, DataModels.CZone currentZone, DataModels.CGroup[] groups, OutputChannelPosition position)
        {
            // supertetweeter, tweeter, midrange, pasive cx2, pasive cx3, woofer
            DataModels.COutputChannel[] outputLoudspeakerChannels = new DataModels.COutputChannel[6];

            for (Int32 i = 0; i < outputChannels.Length; i++)
            {
                if ((outputChannels[i].BridgeConfiguration != 0) || (outputChannels[i].Bridge != 0x02))
                {
                    if ((outputChannels[i].GetOutputChannelPosition(groups) == position) && (currentZone.ZoneOutputChannelRefs.Contains(outputChannels[i].Key)))
                    {
                        // A later channel of an already filled type overwrites the earlier one, so
                        // the last match in array order wins. Subwoofer, Fullrange, Widerange,
                        // Coaxial and Unknown channels are ignored. Example: tweeter A, woofer B
                        // and tweeter C at the position give [C, B].
                        switch (outputChannels[i].GetOutputLoudspeakerType())
                        {
                            case OutputLoudspeakerType.Supertweeter:
                                outputLoudspeakerChannels[0] = outputChannels[i];
                                break;
                            case OutputLoudspeakerType.Tweeter:
                                outputLoudspeakerChannels[1] = outputChannels[i];
                                break;
                            case OutputLoudspeakerType.Midrange:
                                outputLoudspeakerChannels[2] = outputChannels[i];
                                break;
                            case OutputLoudspeakerType.Passivecx2:
                                outputLoudspeakerChannels[3] = outputChannels[i];
                                break;
                            case OutputLoudspeakerType.Passivecx3:
                                outputLoudspeakerChannels[4] = outputChannels[i];
                                break;
                            case OutputLoudspeakerType.Woofer:
                                outputLoudspeakerChannels[5] = outputChannels[i];
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            // Dropping the empty slots keeps the slot order, so the result holds between 0 and 6
            // channels.
            return outputLoudspeakerChannels.Where(x => x != null).ToArray();
        }

        /// <summary>
        /// Swaps left and right while keeping front, rear and surround, so applying it twice to any
        /// side position returns that position. FrontCenter, RearCenter, SubwooferCenter and
        /// Unknown have no twin and return Unknown.
        /// </summary>
        public static Extensions.OutputChannelPosition GetOutputChannelTwinPosition(this Extensions.OutputChannelPosition mainChannelPosition)
        {
            switch (mainChannelPosition)
            {
                case Extensions.OutputChannelPosition.FrontLeft:
                    return Extensions.OutputChannelPosition.FrontRight;
                case Extensions.OutputChannelPosition.FrontRight:
                    return Extensions.OutputChannelPosition.FrontLeft;
                case Extensions.OutputChannelPosition.FrontCenter:
                    return Extensions.OutputChannelPosition.Unknown;
                case Extensions.OutputChannelPosition.RearLeft:
                    return Extensions.OutputChannelPosition.RearRight;
                case Extensions.OutputChannelPosition.RearRight:
                    return Extensions.OutputChannelPosition.RearLeft;
                case Extensions.OutputChannelPosition.RearCenter:
                    return Extensions.OutputChannelPosition.Unknown;
                case Extensions.OutputChannelPosition.SubwooferLeft:
                    return Extensions.OutputChannelPosition.SubwooferRight;
                case Extensions.OutputChannelPosition.SubwooferRight:
                    return Extensions.OutputChannelPosition.SubwooferLeft;
                case Extensions.OutputChannelPosition.SubwooferCenter:
                    return Extensions.OutputChannelPosition.Unknown;
                case Extensions.OutputChannelPosition.SurroundFrontLeft:
                    return Extensions.OutputChannelPosition.SurroundFrontRight;
                case Extensions.OutputChannelPosition.SurroundFrontRight:
                    return Extensions.OutputChannelPosition.SurroundFrontLeft;
                case Extensions.OutputChannelPosition.SurroundRearLeft:
                    return Extensions.OutputChannelPosition.SurroundRearRight;
                case Extensions.OutputChannelPosition.SurroundRearRight:
                    return Extensions.OutputChannelPosition.SurroundRearLeft;

                default: return Extensions.OutputChannelPosition.Unknown;
            }
        }

        /// <summary>
        /// Maps a channel to an OutputChannelMapping value from its groups, using tests like those
        /// in GetOutputChannelPosition but with different results. Surround side channels get the
        /// Top or Bottom corner values, plain side channels get Left or Right Upper or Lower, and
        /// front and rear center get TopCenter and BottomCenter. Any subwoofer-group channel that
        /// no earlier branch took also maps to BottomCenter, even with FRONT or REAR membership
        /// that makes GetOutputChannelPosition return Unknown.
        /// </summary>
        public static OutputChannelMapping GetOutputChannelMapping(this DataModels.COutputChannel outputChannel, DataModels.CGroup[] groups)
        {
            DataModels.CGroup[] outputChannelGroups = groups.Where(x => (x.GroupOutputChannelRefs.Contains(outputChannel.Key))).ToArray();

            if (outputChannelGroups.Length > 0)
            {
                Byte[] channelGroups = new Byte[outputChannelGroups.Length];

                for (Int32 i = 0; i < outputChannelGroups.Length; i++) { channelGroups[i] = outputChannelGroups[i].Key; }

                if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR) &
                    channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_CENTER) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                {
                    // Front left with SURROUND gives TopLeft, and without it LeftUpper; the right
                    // side and the rear follow the same pattern.
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SURROUND)) { return OutputChannelMapping.TopLeft; }
                    else { return OutputChannelMapping.LeftUpper; }
                }
                else if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR) &
                    channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_CENTER) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                {
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SURROUND)) { return OutputChannelMapping.TopRight; }
                    else { return OutputChannelMapping.RightUpper; }
                }
                else if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT) &
                    channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_CENTER) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                {
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SURROUND)) { return OutputChannelMapping.BottomLeft; }
                    else { return OutputChannelMapping.LeftLower; }
                }
                else if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT) &
                    channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_CENTER) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                {
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SURROUND)) { return OutputChannelMapping.BottomRight; }
                    else { return OutputChannelMapping.RightLower; }
                }
                else if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_CENTER) & channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                {
                    // The center tests come after all four side tests here, but the conditions
                    // exclude each other (sides need LEFT or RIGHT, centers forbid both), so the
                    // order does not change the result.
                    return OutputChannelMapping.TopCenter;
                }
                else if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_CENTER) & channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) &
                    !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) & !channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                {
                    return OutputChannelMapping.BottomCenter;
                }
                else if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                {
                    // Catch-all for subwoofer membership with no exclusions. {SUBWOOFER, FRONT,
                    // LEFT} also lands here because the front-left test forbids SUBWOOFER.
                    return OutputChannelMapping.BottomCenter;
                }
            }
            // Returned when the channel is in no group and for combinations that no branch
            // accepts, such as FRONT with REAR and no SUBWOOFER.
            return OutputChannelMapping.Unknown;
        }

        /// <summary>
        /// Looks up the catalogue model whose Id equals the UTF-8 text of the model record. It
        /// returns null when Info is rejected or has no model record, and the matching catalogue
        /// entry on success. When the lookup throws for any reason, including no matching Id, it
        /// returns a new LoudspeakerModel built from null and unknown_model_name.
        /// </summary>
        public static Catalogues.LoudspeakerModel GetOutputChannelLoudspeakerModel(this DataModels.COutputChannel outputChannel, String unknown_model_name)
        {
            if (ChunkData.IsValidStream(outputChannel.Info.ToArray()))
            {
                Byte[] loudspeakerModel = ChunkData.GetRecord(outputChannel.Info.ToArray(), Extensions.COutputChannelExtension.INFO_OUTPUT_LOUDSPEAKER_MODEL_ID);

                if (loudspeakerModel != null)
                {
                    // The whole record payload is decoded, so any extra bytes become part of the
                    // id and stop it matching a catalogue Id.
                    String loudSpeakerModelId = Encoding.UTF8.GetString(loudspeakerModel, 0, loudspeakerModel.Length);
                    // unknown_model_name goes both to the catalogue builder and to the fallback
                    // model; GetOutputChannelCrossoverFrequencies passes null.
                    var catalog = Catalogues.CataloguesHelper.GetLoudspeakerModelCatalog(unknown_model_name);

                    // The bare catch covers First finding no match as well as an exception from
                    // the predicate or a null catalog, so every failure here ends in the fallback
                    // model rather than an exception.
                    try { return catalog.First<LoudspeakerModel>(i => ( i.Id == loudSpeakerModelId )); }
                    catch { return new Catalogues.LoudspeakerModel(null, unknown_model_name); }
                }
            }
            return null;
        }

        #endregion

        #region Set Unchecked Extension Methods

        /// <summary>
        /// Writes the type as a single-byte record, the shape GetOutputLoudspeakerType requires.
        /// Returns false without writing when the current Info fails IsValidStream, and true once
        /// SetRecord has been called.
        /// </summary>
        public static Boolean SetOutputLoudspeakerType(this DataModels.COutputChannel outputChannel, OutputLoudspeakerType loudspeakerType)
        {
            // The check runs on a ToArray copy, but SetRecord receives outputChannel.Info itself,
            // so any change it makes lands in the channel's own data.
            if (ChunkData.IsValidStream(outputChannel.Info.ToArray()))
            {
                ChunkData.SetRecord(outputChannel.Info, INFO_OUTPUT_LOUDSPEAKER_TYPE_ID, new Byte[] { (Byte)loudspeakerType });

                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Moves a channel to a position by rewriting group membership. It first removes the
        /// channel from every group; then, if every group the position needs exists in the array,
        /// it adds the key to each of them and returns true. If a needed group is missing it
        /// returns false with the channel in no group, since the removal is not undone. Example:
        /// FrontLeft adds the key to the LEFT and FRONT groups, which GetOutputChannelPosition then
        /// reads as FrontLeft.
        /// </summary>
        public static Boolean SetOutputChannelPosition(this DataModels.COutputChannel outputChannel, OutputChannelPosition channelPosition, DataModels.CGroup[] groups)
        {
            // Runs before any validation, including for Unknown and for values the switch does not
            // list.
            outputChannel.RemoveOutputChannelFromAllGroups(groups);

            // These are the keys of all groups passed in, not of the channel's groups; they only
            // show which target groups exist.
            Byte[] channelGroups = new Byte[groups.Length];
            for (Int32 i = 0; i < groups.Length; i++) { channelGroups[i] = groups[i].Key; }

            switch (channelPosition)
            {
                case OutputChannelPosition.Unknown:
                    // Unknown adds no membership. It reports success only when the array contains
                    // a group keyed GROUP_KEY_NONE, and even then the channel is not added to that
                    // group.
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_NONE)) { return true; }
                    else { return false; }

                case OutputChannelPosition.FrontLeft:
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) & channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT))
                    {
                        Byte[] groupKeys = { Extensions.CGroupExtension.GROUP_KEY_LEFT, Extensions.CGroupExtension.GROUP_KEY_FRONT };

                        // The existence check above ensures First finds a group for each key and
                        // does not throw. If the array holds duplicate keys, only the first such
                        // group receives the channel.
                        foreach (Byte groupKey in groupKeys) { groups.First<DataModels.CGroup>(x => (x.Key == groupKey)).GroupOutputChannelRefs.Add(outputChannel.Key); }
                        return true;
                    }
                    else { return false; }

                case OutputChannelPosition.FrontRight:
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) & channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT))
                    {
                        Byte[] groupKeys = { Extensions.CGroupExtension.GROUP_KEY_RIGHT, Extensions.CGroupExtension.GROUP_KEY_FRONT };

                        foreach (Byte groupKey in groupKeys) { groups.First<DataModels.CGroup>(x => (x.Key == groupKey)).GroupOutputChannelRefs.Add(outputChannel.Key); }
                        return true;
                    }
                    else { return false; }

                case OutputChannelPosition.FrontCenter:
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_CENTER) & channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT))
                    {
                        Byte[] groupKeys = { Extensions.CGroupExtension.GROUP_KEY_CENTER, Extensions.CGroupExtension.GROUP_KEY_FRONT };

                        foreach (Byte groupKey in groupKeys) { groups.First<DataModels.CGroup>(x => (x.Key == groupKey)).GroupOutputChannelRefs.Add(outputChannel.Key); }
                        return true;
                    }
                    else { return false; }

                case OutputChannelPosition.RearLeft:
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) & channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR))
                    {
                        Byte[] groupKeys = { Extensions.CGroupExtension.GROUP_KEY_LEFT, Extensions.CGroupExtension.GROUP_KEY_REAR };

                        foreach (Byte groupKey in groupKeys) { groups.First<DataModels.CGroup>(x => (x.Key == groupKey)).GroupOutputChannelRefs.Add(outputChannel.Key); }
                        return true;
                    }
                    else { return false; }

                case OutputChannelPosition.RearRight:
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) & channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR))
                    {
                        Byte[] groupKeys = { Extensions.CGroupExtension.GROUP_KEY_RIGHT, Extensions.CGroupExtension.GROUP_KEY_REAR };

                        foreach (Byte groupKey in groupKeys) { groups.First<DataModels.CGroup>(x => (x.Key == groupKey)).GroupOutputChannelRefs.Add(outputChannel.Key); }
                        return true;
                    }
                    else { return false; }

                case OutputChannelPosition.RearCenter:
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_CENTER) & channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR))
                    {
                        Byte[] groupKeys = { Extensions.CGroupExtension.GROUP_KEY_CENTER, Extensions.CGroupExtension.GROUP_KEY_REAR };

                        foreach (Byte groupKey in groupKeys) { groups.First<DataModels.CGroup>(x => (x.Key == groupKey)).GroupOutputChannelRefs.Add(outputChannel.Key); }
                        return true;
                    }
                    else { return false; }

                case OutputChannelPosition.SubwooferLeft:
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) & channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                    {
                        Byte[] groupKeys = { Extensions.CGroupExtension.GROUP_KEY_LEFT, Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER };

                        foreach (Byte groupKey in groupKeys) { groups.First<DataModels.CGroup>(x => (x.Key == groupKey)).GroupOutputChannelRefs.Add(outputChannel.Key); }
                        return true;
                    }
                    else { return false; }

                case OutputChannelPosition.SubwooferRight:
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) & channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                    {
                        Byte[] groupKeys = { Extensions.CGroupExtension.GROUP_KEY_RIGHT, Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER };

                        foreach (Byte groupKey in groupKeys) { groups.First<DataModels.CGroup>(x => (x.Key == groupKey)).GroupOutputChannelRefs.Add(outputChannel.Key); }
                        return true;
                    }
                    else { return false; }

                case OutputChannelPosition.SubwooferCenter:
                    // Subwoofer center needs only the subwoofer group; the resulting membership
                    // {SUBWOOFER} reads back through GetOutputChannelPosition as SubwooferCenter.
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER))
                    {
                        groups.First<DataModels.CGroup>(x => (x.Key == Extensions.CGroupExtension.GROUP_KEY_SUBWOOFER)).GroupOutputChannelRefs.Add(outputChannel.Key);
                        return true;
                    }
                    else { return false; }

                case OutputChannelPosition.SurroundFrontLeft:
                    // Surround positions add a third group, SURROUND, on top of the side group and
                    // the front or rear group; all three must exist or nothing is added.
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) & channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT) &
                        channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SURROUND))
                    {
                        Byte[] groupKeys = { Extensions.CGroupExtension.GROUP_KEY_LEFT, Extensions.CGroupExtension.GROUP_KEY_FRONT, Extensions.CGroupExtension.GROUP_KEY_SURROUND };

                        foreach (Byte groupKey in groupKeys)
                        { groups.First<DataModels.CGroup>(x => (x.Key == groupKey)).GroupOutputChannelRefs.Add(outputChannel.Key); }
                        return true;
                    }
                    else { return false; }

                case OutputChannelPosition.SurroundFrontRight:
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) & channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_FRONT) &
                        channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SURROUND))
                    {
                        Byte[] groupKeys = { Extensions.CGroupExtension.GROUP_KEY_RIGHT, Extensions.CGroupExtension.GROUP_KEY_FRONT, Extensions.CGroupExtension.GROUP_KEY_SURROUND };

                        foreach (Byte groupKey in groupKeys)
                        { groups.First<DataModels.CGroup>(x => (x.Key == groupKey)).GroupOutputChannelRefs.Add(outputChannel.Key); }
                        return true;
                    }
                    else { return false; }

                case OutputChannelPosition.SurroundRearLeft:
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_LEFT) & channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR) &
                        channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SURROUND))
                    {
                        Byte[] groupKeys = { Extensions.CGroupExtension.GROUP_KEY_LEFT, Extensions.CGroupExtension.GROUP_KEY_REAR, Extensions.CGroupExtension.GROUP_KEY_SURROUND };

                        foreach (Byte groupKey in groupKeys)
                        { groups.First<DataModels.CGroup>(x => (x.Key == groupKey)).GroupOutputChannelRefs.Add(outputChannel.Key); }
                        return true;
                    }
                    else { return false; }

                case OutputChannelPosition.SurroundRearRight:
                    if (channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_RIGHT) & channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_REAR) &
                        channelGroups.Contains<Byte>(Extensions.CGroupExtension.GROUP_KEY_SURROUND))
                    {
                        Byte[] groupKeys = { Extensions.CGroupExtension.GROUP_KEY_RIGHT, Extensions.CGroupExtension.GROUP_KEY_REAR, Extensions.CGroupExtension.GROUP_KEY_SURROUND };

                        foreach (Byte groupKey in groupKeys)
                        { groups.First<DataModels.CGroup>(x => (x.Key == groupKey)).GroupOutputChannelRefs.Add(outputChannel.Key); }
                        return true;
                    }
                    else { return false; }
            }
            // Reached only for position values the switch does not list; by then the channel has
            // still been removed from all groups.
            return false;
        }

        /// <summary>
        /// Removes the channel's key from every group that lists it. Returns true if the channel
        /// was in at least one group, and false, with nothing changed, when no group listed it.
        /// </summary>
        public static Boolean RemoveOutputChannelFromAllGroups(this DataModels.COutputChannel outputChannel, DataModels.CGroup[] groups)
        {
            DataModels.CGroup[] outputChannelGroups = groups.Where(x => (x.GroupOutputChannelRefs.Contains(outputChannel.Key))).ToArray();

            if ((outputChannel != null) && (outputChannelGroups.Length > 0))
            {
                // The matching groups were collected into an array beforehand, so editing their
                // reference lists does not disturb the loop's enumeration.
                foreach (DataModels.CGroup outputChannelGroup in outputChannelGroups) { outputChannelGroup.GroupOutputChannelRefs.Remove(outputChannel.Key); }

                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Stores the channel type as a one-byte record under INFO_OUTPUT_CHANNEL_TYPE_ID. Like
        /// SetOutputLoudspeakerType, it returns false without writing when IsValidStream rejects
        /// Info.
        /// </summary>
        public static Boolean SetOutputChannelType(this DataModels.COutputChannel outputChannel, OutputChannelType channelType)
        {
            if (ChunkData.IsValidStream(outputChannel.Info.ToArray()))
            {
                ChunkData.SetRecord(outputChannel.Info, INFO_OUTPUT_CHANNEL_TYPE_ID, new Byte[] { (Byte)channelType });

                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Stores the model id as UTF-8 bytes, the encoding GetOutputChannelLoudspeakerModel
        /// decodes before matching catalogue Ids.
        /// </summary>
        public static Boolean SetOutputLoudspeakerModel(this DataModels.COutputChannel outputChannel, String loudspeakerModelId)
        {
            if (ChunkData.IsValidStream(outputChannel.Info.ToArray()))
            {
                // A null id writes nothing and returns false, leaving any earlier model record in
                // place.
                if (loudspeakerModelId != null)
                {
                    ChunkData.SetRecord(outputChannel.Info, INFO_OUTPUT_LOUDSPEAKER_MODEL_ID, Encoding.UTF8.GetBytes(loudspeakerModelId));

                    return true;
                }
                else { return false; }
            }
            else { return false; }
        }

        #endregion

        #region Unchecked Crossover Extension Methods

        /// <summary>
        /// Produces default crossover frequencies for a channel. When
        /// GetOutputChannelLoudspeakerModel returns a model whose Id is not UNKNOWN_MODEL_ID, that
        /// model's high-pass and low-pass values are copied; with readOnlyFromModel set, that is
        /// final, leaving 0 and 0 when no such model exists. Otherwise, a channel without a usable
        /// model gets values from a table keyed by loudspeaker type and numberOfWays. A value of 0
        /// means no filter on that side, the meaning SetCrossoverDefaultFromFrequencies gives to
        /// values at or below zero. The method always returns true.
        /// </summary>
        public static Boolean GetOutputChannelCrossoverFrequencies(this DataModels.COutputChannel outputChannel, Int32 numberOfWays, Boolean readOnlyFromModel, out Single highPassFrequency, out Single lowPassFrequency)
        {
            highPassFrequency = 0;
            lowPassFrequency = 0;

            LoudspeakerModel outputChannelLoudspeakerModel = outputChannel.GetOutputChannelLoudspeakerModel(null);
            if ((outputChannelLoudspeakerModel != null) && (outputChannelLoudspeakerModel.Id != Catalogues.CataloguesHelper.UNKNOWN_MODEL_ID))
            {
                highPassFrequency = outputChannelLoudspeakerModel.HighPassFrequency;
                lowPassFrequency = outputChannelLoudspeakerModel.LowPassFrequency;
            }
            if (readOnlyFromModel) { return true; }

            // The table applies when there is no model, or its Id is null, empty or
            // UNKNOWN_MODEL_ID. In those cases the table values replace anything copied above,
            // except on the undefined-type path of the default case.
            if ((outputChannelLoudspeakerModel == null) || (String.IsNullOrEmpty(outputChannelLoudspeakerModel.Id)) || (outputChannelLoudspeakerModel.Id == Catalogues.CataloguesHelper.UNKNOWN_MODEL_ID))
            {
                switch (outputChannel.GetOutputLoudspeakerType())
                {
                    // Default runs for Unknown and for undefined byte values; placing the label
                    // first in the switch has no effect on matching. Unknown is reset to 0 and 0,
                    // while an undefined value keeps whatever values are already set.
                    default:
                        if (outputChannel.GetOutputLoudspeakerType() != OutputLoudspeakerType.Unknown) { break; }
                        else
                        {
                            highPassFrequency = 0;
                            lowPassFrequency = 0;
                            break;
                        }
                    // Subwoofer gets no high-pass and a low-pass at 80, whatever numberOfWays is.
                    case OutputLoudspeakerType.Subwoofer:
                        highPassFrequency = 0;
                        lowPassFrequency = 80;
                        break;
                    case OutputLoudspeakerType.Woofer:
                        // Woofer high-pass is always 80. Its low-pass is 5000 for 1 or 2 ways, 500
                        // for 3 or 4 ways, and 350 for any other count, including 0, negative
                        // counts and counts above 4. Example: numberOfWays 3 gives 80 and 500.
                        switch (numberOfWays)
                        {
                            case 1:
                                highPassFrequency = 80;
                                lowPassFrequency = 5000;
                                break;
                            case 2:
                                highPassFrequency = 80;
                                lowPassFrequency = 5000;
                                break;
                            case 3:
                                highPassFrequency = 80;
                                lowPassFrequency = 500;
                                break;
                            case 4:
                                highPassFrequency = 80;
                                lowPassFrequency = 500;
                                break;
                            default:
                                highPassFrequency = 80;
                                lowPassFrequency = 350;
                                break;
                        }
                        break;
                    // Midrange spans 80 to 5000 for 1 or 2 ways, 500 to 5000 for 3, 500 to 3000
                    // for 4, and 350 to 5000 for any other count.
                    case OutputLoudspeakerType.Midrange:
                        switch (numberOfWays)
                        {
                            case 1:
                                highPassFrequency = 80;
                                lowPassFrequency = 5000;
                                break;
                            case 2:
                                highPassFrequency = 80;
                                lowPassFrequency = 5000;
                                break;
                            case 3:
                                highPassFrequency = 500;
                                lowPassFrequency = 5000;
                                break;
                            case 4:
                                highPassFrequency = 500;
                                lowPassFrequency = 3000;
                                break;
                            default:
                                highPassFrequency = 350;
                                lowPassFrequency = 5000;
                                break;
                        }
                        break;
                    // Tweeter is high-pass only at 5000, except with 4 ways, where it becomes 3000
                    // to 16000.
                    case OutputLoudspeakerType.Tweeter:
                        switch (numberOfWays)
                        {
                            case 1:
                                highPassFrequency = 5000;
                                lowPassFrequency = 0;
                                break;
                            case 2:
                                highPassFrequency = 5000;
                                lowPassFrequency = 0;
                                break;
                            case 3:
                                highPassFrequency = 5000;
                                lowPassFrequency = 0;
                                break;
                            case 4:
                                highPassFrequency = 3000;
                                lowPassFrequency = 16000;
                                break;
                            default:
                                highPassFrequency = 5000;
                                lowPassFrequency = 0;
                                break;
                        }
                        break;
                    // Supertweeter is high-pass only, at 12000, or at 16000 with 4 ways, which
                    // equals the tweeter's upper limit for that way count.
                    case OutputLoudspeakerType.Supertweeter:
                        switch (numberOfWays)
                        {
                            case 1:
                                highPassFrequency = 12000;
                                lowPassFrequency = 0;
                                break;
                            case 2:
                                highPassFrequency = 12000;
                                lowPassFrequency = 0;
                                break;
                            case 3:
                                highPassFrequency = 12000;
                                lowPassFrequency = 0;
                                break;
                            case 4:
                                highPassFrequency = 16000;
                                lowPassFrequency = 0;
                                break;
                            default:
                                highPassFrequency = 12000;
                                lowPassFrequency = 0;
                                break;
                        }
                        break;

                    // These three types get a fixed 80 high-pass and no low-pass, whatever the way
                    // count.
                    case OutputLoudspeakerType.Fullrange:
                    case OutputLoudspeakerType.Widerange:
                    case OutputLoudspeakerType.Coaxial:
                        highPassFrequency = 80;
                        lowPassFrequency = 0;
                        break;

                    // Both passive types share one table: high-pass 5000 for 2 ways, 500 for 3,
                    // and 80 for any other count, with no low-pass in any case.
                    case OutputLoudspeakerType.Passivecx2:
                    case OutputLoudspeakerType.Passivecx3:
                        switch (numberOfWays)
                        {
                            case 2:
                                highPassFrequency = 5000;
                                lowPassFrequency = 0;
                                break;
                            case 3:
                                highPassFrequency = 500;
                                lowPassFrequency = 0;
                                break;
                            default:
                                highPassFrequency = 80;
                                lowPassFrequency = 0;
                                break;
                        }
                        break;
                }
            }
            // Also reached when a model supplied the values, since the table runs only for
            // channels without a usable model.
            return true;
        }

        /// <summary>
        /// Configures a CCrossover from target filter frequencies, checked against hardware cut
        /// frequencies such as those from GetInfoOutputChannelCutFrequency, where 0 means absent.
        /// It classifies the hardware range, then the requested filter, checks the filter against
        /// the range, and then writes Type, Name, slope orders and frequencies. It returns false at
        /// the first failed check, and Type and Name may already have changed by then, so a false
        /// result does not mean the crossover is untouched.
        /// </summary>
        public static Boolean SetCrossoverDefaultFromFrequencies(this DataModels.CCrossover crossover, Single highPassFrequency, Single lowPassFrequency, Single lowHWCutFrequency, Single highHWCutFrequency)
        {
            DataModels.CCrossover.CrossoverTypes type = DataModels.CCrossover.CrossoverTypes.Flat;

            // Hardware classification: a cut at or below zero counts as no limit and is widened to
            // MIN_FREQUENCY or MAX_FREQUENCY. Example: low 0 and high 0 give Flat over the full
            // range; low 100 and high 0 give HighPass from 100 up to MAX_FREQUENCY.
            if ((lowHWCutFrequency <= 0) && (highHWCutFrequency <= 0))
            {
                type = DataModels.CCrossover.CrossoverTypes.Flat;
                lowHWCutFrequency = bitComposer.MainWindow.MIN_FREQUENCY;
                highHWCutFrequency = bitComposer.MainWindow.MAX_FREQUENCY;
            }
            else if ((lowHWCutFrequency > 0) && (highHWCutFrequency <= 0))
            {
                type = DataModels.CCrossover.CrossoverTypes.HighPass;
                highHWCutFrequency = bitComposer.MainWindow.MAX_FREQUENCY;
            }
            else if ((lowHWCutFrequency <= 0) && (highHWCutFrequency > 0))
            {
                type = DataModels.CCrossover.CrossoverTypes.LowPass;
                lowHWCutFrequency = bitComposer.MainWindow.MIN_FREQUENCY;
            }
            else if ((lowHWCutFrequency > 0) && (highHWCutFrequency > 0))
            {
                type = DataModels.CCrossover.CrossoverTypes.BandPass;
            }

            Byte crossoverType = 0;
            Byte name = 0;
            Single slopeHighPassOrder = 0;
            Single slopeLowPassOrder = 0;

            // Filter classification is tried in order. The first branch takes every case where
            // both values are at or below zero, so the >= 0 tests below act as > 0 for the
            // frequency that must be active. Example: 5000 and 0 give type 0x01 with slopes of 24,
            // and the low-pass becomes MAX_FREQUENCY.
            if ((highPassFrequency <= 0) && (lowPassFrequency <= 0))
            {
                // With neither filter active, type and name are 0x00 and the 6 slopes are
                // placeholders, since name 0x00 ends the method before slopes are applied; the
                // frequencies span the whole range.
                crossoverType = 0x00;
                name = 0x00;
                slopeHighPassOrder = 6;
                slopeLowPassOrder = 6;

                highPassFrequency = bitComposer.MainWindow.MIN_FREQUENCY;
                lowPassFrequency = bitComposer.MainWindow.MAX_FREQUENCY;
            }
            else if ((highPassFrequency >= 0) && (lowPassFrequency <= 0))
            {
                // High-pass only: the low-pass frequency is widened to MAX_FREQUENCY, so the range
                // check below tests two real values.
                crossoverType = 0x01;
                name = 0x02;
                slopeHighPassOrder = 24;
                slopeLowPassOrder = 24;

                lowPassFrequency = bitComposer.MainWindow.MAX_FREQUENCY;
            }
            else if ((highPassFrequency <= 0) && (lowPassFrequency >= 0))
            {
                // Low-pass only: the high-pass frequency is widened down to MIN_FREQUENCY for the
                // same reason.
                crossoverType = 0x02;
                name = 0x02;
                slopeHighPassOrder = 24;
                slopeLowPassOrder = 24;

                highPassFrequency = bitComposer.MainWindow.MIN_FREQUENCY;
            }
            else if ((highPassFrequency >= 0) && (lowPassFrequency >= 0))
            {
                // Both filters active: type 0x03, with both frequencies kept as given. Every
                // branch that leaves a filter active uses name 0x02 and 24 for both slopes.
                crossoverType = 0x03;
                name = 0x02;
                slopeHighPassOrder = 24;
                slopeLowPassOrder = 24;
            }

            // A Flat hardware range skips the checks. HighPass requires both frequencies at or
            // above the low cut, LowPass requires both at or below the high cut, and BandPass
            // requires both within the range. Example: a woofer at 80 and 500 with a low cut of
            // 100 fails, since 80 < 100, and returns false with the crossover unchanged. A tweeter
            // at 5000 and 0 with the same cut passes as long as MAX_FREQUENCY is at least 100.
            if (type == DataModels.CCrossover.CrossoverTypes.HighPass)
            {
                if ((highPassFrequency >= lowHWCutFrequency) && (lowPassFrequency >= lowHWCutFrequency)) { }
                else { return false; }
            }
            else if (type == DataModels.CCrossover.CrossoverTypes.LowPass)
            {
                if ((highPassFrequency <= highHWCutFrequency) && (lowPassFrequency <= highHWCutFrequency)) { }
                else { return false; }
            }
            else if (type == DataModels.CCrossover.CrossoverTypes.BandPass)
            {
                if ((highPassFrequency >= lowHWCutFrequency) && (highPassFrequency <= highHWCutFrequency) &&
                    (lowPassFrequency >= lowHWCutFrequency) && (lowPassFrequency <= highHWCutFrequency))
                { }
                else { return false; }
            }
            
            // The chosen type must appear in the crossover's TypeMaskCollection; otherwise the
            // method returns false with nothing written.
            if (crossover.TypeMaskCollection.Contains(crossoverType)) { crossover.Type = crossoverType; }
            else { return false; }

            // Type has already been written when this name check fails.
            if (crossover.NameMaskCollection.Contains(name)) 
            { 
                crossover.Name = name;
                // Name 0x00 returns here, leaving the slope orders and frequencies as they were.
                if (name == 0x00) { return true; }
            }
            else { return false; }

            // The slope lists depend on the name and on the number of high-pass or low-pass
            // sections; each section count is cast to Byte.
            Single[] availableHighPassSlope = crossover.GetAvailableSlopeListByName(name, (Byte)crossover.HighPassSections.Length);
            Single[] availableLowPassSlope = crossover.GetAvailableSlopeListByName(name, (Byte)crossover.LowPassSections.Length);

            // HighPassOrder stores the index of the wanted slope in the list, not the slope
            // itself. Example: if the list were {6, 12, 18, 24}, slope 24 would give order 3.
            if (availableHighPassSlope.Contains<Single>(slopeHighPassOrder)) { crossover.HighPassOrder = (Byte)Array.IndexOf<Single>(availableHighPassSlope, slopeHighPassOrder); }
            else { return false; }

            if (availableLowPassSlope.Contains<Single>(slopeLowPassOrder)) { crossover.LowPassOrder = (Byte)Array.IndexOf<Single>(availableLowPassSlope, slopeLowPassOrder); }
            else { return false; }

            // Frequencies are written only after both slope orders succeed, and the values stored
            // are the ones widened during classification.
            crossover.HighPassFrequency = highPassFrequency;
            crossover.LowPassFrequency = lowPassFrequency;
            // Phase inversion is cleared on every successful run that gets past the name 0x00
            // return.
            crossover.InvertPhase = 0;
            return true;
        }

        /// <summary>
        /// Reads the hardware low and high cut frequencies from Info; each comes out as 0 when its
        /// record is missing or is not exactly four bytes long. Returns false when Info fails
        /// IsValidStream or both records are missing, and true otherwise, even if a present record
        /// had the wrong length.
        /// </summary>
        public static Boolean GetInfoOutputChannelCutFrequency(this DataModels.COutputChannel outputChannel, out Single lowCutFrequency, out Single highCutFrequency)
        {
            lowCutFrequency = 0;
            highCutFrequency = 0;

            if (ChunkData.IsValidStream(outputChannel.Info.ToArray()))
            {
                Byte[] lowFrequency = ChunkData.GetRecord(outputChannel.Info.ToArray(), INFO_OUTPUT_LOW_FREQUENCY_ID);
                if (lowFrequency != null)
                {
                    // Only a payload of sizeof(Single), four bytes, is decoded, through
                    // EndianBitConverter.ToSingle from offset 0.
                    if (lowFrequency.Length == sizeof(Single)) { lowCutFrequency = DataModels.EndianBitConverter.ToSingle(lowFrequency, 0); }
                }

                Byte[] highFrequency = ChunkData.GetRecord(outputChannel.Info.ToArray(), INFO_OUTPUT_HIGH_FREQUENCY_ID);
                if (highFrequency != null)
                {
                    if (highFrequency.Length == sizeof(Single)) { highCutFrequency = DataModels.EndianBitConverter.ToSingle(highFrequency, 0); }
                }

                // Presence decides the result, not validity: a single wrongly sized record still
                // gives true, with its value left at 0.
                if ((lowFrequency == null) && (highFrequency == null)) { return false; }
                return true;
            }
            else { return false; }
        }
         
        #endregion
        
        #region Zone Assist Methods

        /// <summary>
        /// Returns the Key of the first zone, in array order, that lists the channel, widened to
        /// Int32. It returns 0 when no zone lists the channel, a result that looks the same as a
        /// match on a zone whose Key is 0.
        /// </summary>
        public static Int32 GetOutputChannelZoneKey(this DataModels.COutputChannel outputChannel, DataModels.CZone[] zones)
        {
            for (Int32 i = 0; i < zones.Length; i++)
            {
                if (zones[i].ZoneOutputChannelRefs.Contains(outputChannel.Key)) { return zones[i].Key; }
            }
            return 0;
        }

        /// <summary>
        /// Runs the same first-match search as GetOutputChannelZoneKey but returns that zone's Tag,
        /// or String.Empty when no zone lists the channel.
        /// </summary>
        public static String GetOutputChannelZoneTag(this DataModels.COutputChannel outputChannel, DataModels.CZone[] zones)
        {
            for (Int32 i = 0; i < zones.Length; i++)
            {
                if (zones[i].ZoneOutputChannelRefs.Contains(outputChannel.Key)) { return zones[i].Tag; }
            }
            return String.Empty;
        }

        #endregion
    }
}
