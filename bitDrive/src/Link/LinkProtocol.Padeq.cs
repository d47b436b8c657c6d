/*
 * Reads and sets the user tuning equalizer, a single device-wide equalizer whose frames carry no
 * memory, source or channel index. GetUserTuning decodes the tag, type masks, type, bypass and
 * enabled flags and the biquad sections. The tag, section and type setters return once their frame
 * is queued, while bypass/restore and enable wait for the device's acknowledgment.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Link
{
    public partial class LinkProtocol : IDisposable
    {
        //##### USER TUNING
        public Int32 GetUserTuning(out Byte tagLength, out String tag, out Byte[] typeMaskCollection, out Byte type, out Byte bypass, out Byte isEnabled, out DataInterfaces.BiquadSection[] sections)
        {
            // The layout matches the output equalizer answer, with a UTF-16 tag in front and an
            // enabled byte after the bypass byte.
            tagLength = 0;
            tag = "";
            typeMaskCollection = null;
            type = 0;
            bypass = 0;
            isEnabled = 0;
            sections = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            // An empty array frames the same as null in GetOutData: only the 4-byte head and
            // 2-byte checksum.
            var outData = GetOutData(Opcode.USER_TUNING_REQ, new byte[] { });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.USER_TUNING_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            tagLength = retData[i];
            i++;

            // The tag length counts characters, so tagLength 6 consumes 12 bytes; trailing zeros
            // are trimmed.
            tag = Encoding.Unicode.GetString(retData, i, tagLength * 2).TrimEnd('\0');

            i += tagLength * 2;

            typeMaskCollection = new byte[retData[i]];
            i++;
            for (Int32 m = 0; m < typeMaskCollection.Length; m++)
            {
                typeMaskCollection[m] = retData[i];
                i++;//type mask
            }

            type = retData[i];
            i++;
            bypass = retData[i];
            i++;
            // isEnabled sits between bypass and the section count, a byte the other equalizer
            // answers do not have.
            isEnabled = retData[i];
            i++;

            var sectionCount = retData[i];
            i++;

            sections = new DataInterfaces.BiquadSection[sectionCount];
            for (Int32 j = 0; j < sections.Length; j++)
            {
                // Each section starts with its own count-prefixed name mask list.
                var nameMaskCollection = new byte[retData[i]];
                i++;
                for (Int32 m = 0; m < nameMaskCollection.Length; m++)
                {
                    nameMaskCollection[m] = retData[i];
                    i++;//name mask
                }

                var name = retData[i];
                i++;

                var gain = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                var frequency = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                var q = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                var b2 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                var b1 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                var b0 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                var a2 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                var a1 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                var extraParameter1 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                var extraParameter2 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                var extraParameter3 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                // A0 is produced locally, so i does not advance.
                var a0 = DataModels.EndianBitConverter.ToSingle(DataModels.EndianBitConverter.GetBytes(1f), 0); // fix A0 to 1

                // Keys are 1-based positions assigned here, not values read from the answer.
                sections[j] = new DataInterfaces.BiquadSection((Byte)(j + 1), nameMaskCollection, name, gain, frequency, q, b2, b1, b0, a2, a1, extraParameter1, extraParameter2, extraParameter3, a0);
            }
            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetUserTuningTag(Byte tagLength, String tag)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### PROTECT DATA
            if (tag.Length > tagLength) tag = tag.Substring(0, tagLength);//protect inbound string

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            // Payload: tagLength, then exactly tagLength × 2 bytes made of the text cut to
            // tagLength characters and zero padding.
            newData.Add(tagLength);
            newData.AddRange(Encoding.Unicode.GetBytes(tag));
            for (Int32 i = 0; i < ((tagLength - tag.Length)) * 2; i++)
                newData.Add(0);//pad to be sent

            //##### ENQUEUE
            var outData = GetOutData(Opcode.USER_TUNING_TAG_CMD, newData.ToArray());
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetUserTuningSection(DataInterfaces.BiquadSection[] sections)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### PROTECT DATA
            Int32 sectionCount = sections.Length;
            // The count is one byte, so sections beyond the 255th are not sent.
            if (sectionCount > 0xFF) sectionCount = 0xFF;

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            newData.Add((Byte)sectionCount);
            for (Int32 i = 0; i < sectionCount; i++)
            {
                // 34 bytes per section: Key, Type and eight floats from Gain to A1. Two sections
                // make 1 + 68 = 69 payload bytes.
                newData.Add(sections[i].Key);
                newData.Add(sections[i].Type);
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(sections[i].Gain));
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(sections[i].Frequency));
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(sections[i].Q));
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(sections[i].B2));
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(sections[i].B1));
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(sections[i].B0));
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(sections[i].A2));
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(sections[i].A1));
            }

            //##### ENQUEUE
            var outData = GetOutData(Opcode.USER_TUNING_SECTION_CMD, newData.ToArray());
            // Returns once queued; no acknowledgment is awaited.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;
            return 0;
        }

        //NOTE: DON'T SEND A CONFIRM ANSWER, This command should not be sent by an app in v_sync!!
        public Int32 SetUserTuningType(Byte type)
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            var outData = GetOutData(Opcode.USER_TUNING_TYPE_CMD, new byte[] { type });
            // Queued without waiting, so only the local failures -1 and -2 can be reported.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        /// <summary>
        /// Sends the bypass/restore byte and waits for the acknowledgment, returning the device's
        /// result byte if it is non-zero.
        /// </summary>
        public Int32 SetUserTuningBypassRestore(Byte bypassRestore)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.USER_TUNING_BYPASS_RESTORE_ACKCMD, new byte[] { bypassRestore });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.USER_TUNING_BYPASS_RESTORE_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            retData = queueData.InData;
            if (retData[DATA_POSITION] != 0) return retData[DATA_POSITION];

            return 0;
        }

        /// <summary>
        /// Sends the enabled byte and waits for the acknowledgment, returning the device's result
        /// byte if it is non-zero.
        /// </summary>
        public Int32 SetUserTuningEnabled(Byte isEnabled)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.USER_TUNING_ISENABLED_ACKCMD, new byte[] { isEnabled });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.USER_TUNING_ISENABLED_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            retData = queueData.InData;
            if (retData[DATA_POSITION] != 0) return retData[DATA_POSITION];

            return 0;
        }
    }
}
