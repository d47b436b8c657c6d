/*
 * Reads and sets the equalizer and the delay of one input channel, addressed by a source index and
 * an input channel index. Getters enqueue a request, block until the worker delivers the answer,
 * check it and decode it. The section, type and delay setters return as soon as their frame is
 * queued, while the bypass/restore setter waits for the device's acknowledgment. Sections read by
 * GetInputEqualizer carry more fields than SetInputEqualizerSection writes back.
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
        //##### EQUALIZER

        public Int32 GetInputEqualizer(Byte sourceIndex, Byte inputChannelIndex, out Byte[] typeMaskCollection, out Byte type, out Byte bypass, out DataInterfaces.BiquadSection[] sections)
        {
            // Decodes the type mask list, the active type, the bypass byte and the biquad
            // sections. On the wire each section is a name mask list, a name byte and eleven
            // 4-byte floats: gain, frequency, Q, b2, b1, b0, a2, a1 and three extra parameters. A
            // section with a 2-byte mask therefore takes 1 + 2 + 1 + 44 = 48 bytes.
            typeMaskCollection = null;
            type = 0;
            bypass = 0;
            sections = null;
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.INPUT_EQUALIZER_REQ, new byte[] { sourceIndex, inputChannelIndex });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.INPUT_EQUALIZER_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            // The byte at i is a count that sizes the array; the mask bytes follow right after it.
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

            var sectionCount = retData[i];
            i++;

            sections = new DataInterfaces.BiquadSection[sectionCount];
            for (Int32 j = 0; j < sections.Length; j++)
            {
                // Each section has its own name mask list, sized by its own leading count byte.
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

                // A0 is not part of the answer, so i does not move here; the value is produced
                // locally through the converter.
                var a0 = DataModels.EndianBitConverter.ToSingle(DataModels.EndianBitConverter.GetBytes(1f), 0); // fix A0 to 1

                // Section keys are 1-based positions assigned here, not values read from the
                // device.
                sections[j] = new DataInterfaces.BiquadSection((Byte)(j + 1), nameMaskCollection, name, gain, frequency, q, b2, b1, b0, a2, a1, extraParameter1, extraParameter2, extraParameter3, a0);
            }
            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetInputEqualizerSection(Byte sourceIndex, Byte inputChannelIndex, DataInterfaces.BiquadSection[] sections)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### PROTECT DATA
            Int32 sectionCount = sections.Length;
            // The count goes out in one byte, so sections beyond the 255th are dropped rather than
            // sent.
            if (sectionCount > 0xFF) sectionCount = 0xFF;

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            newData.Add(sourceIndex);
            newData.Add(inputChannelIndex);
            newData.Add((Byte)sectionCount);
            for (Int32 i = 0; i < sectionCount; i++)
            {
                // Each section is written as Key, Type and eight floats, 34 bytes, without the
                // name mask or the extra parameters that GetInputEqualizer reads. Three sections
                // give 3 + 3 × 34 = 105 payload bytes.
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
            var outData = GetOutData(Opcode.INPUT_EQUALIZER_SECTION_CMD, newData.ToArray());
            // Not waited on: 0 means only that the frame entered the queue.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;
            return 0;
        }

        //NOTE: DON'T SEND A CONFIRM ANSWER, This command should not be sent by an app in v_sync!!
        public Int32 SetInputEqualizerType(Byte sourceIndex, Byte inputChannelIndex, Byte type)
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            var outData = GetOutData(Opcode.INPUT_EQUALIZER_TYPE_CMD, new byte[] { sourceIndex, inputChannelIndex, type });
            // Queued without waiting, so only the local failures -1 and -2 can be reported.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        /// <summary>
        /// Sends the bypass/restore byte for one input channel's equalizer and waits for the
        /// acknowledgment, returning the device's result byte if it is non-zero.
        /// </summary>
        public Int32 SetInputEqualizerBypassRestore(Byte sourceIndex, Byte inputChannelIndex, Byte bypassRestore)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.INPUT_EQUALIZER_BYPASS_RESTORE_ACKCMD, new byte[] { sourceIndex, inputChannelIndex, bypassRestore });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.INPUT_EQUALIZER_BYPASS_RESTORE_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            retData = queueData.InData;
            if (retData[DATA_POSITION] != 0) return retData[DATA_POSITION];

            return 0;
        }

        //##### DELAY

        public Int32 GetInputDelay(Byte sourceIndex, Byte inputIndex, out Single delayInSamples)
        {
            delayInSamples = 0;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.INPUT_DELAY_REQ, new byte[] { sourceIndex, inputIndex });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.INPUT_DELAY_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            // The delay is one 4-byte float right after the result byte.
            delayInSamples = DataModels.EndianBitConverter.ToSingle(retData, i);
            i += 4;

            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetInputDelayInSample(Byte sourceIndex, Byte inputIndex, Single delayInSample)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### BUILD COMMAND PARAMS
            Byte[] newData = new Byte[2 + 4];

            // The payload is always 6 bytes: the two index bytes, then the float's four bytes
            // copied to offset 2.
            newData[0] = sourceIndex;
            newData[1] = inputIndex;
            Array.Copy(DataModels.EndianBitConverter.GetBytes(delayInSample), 0, newData, 2, 4);

            //##### ENQUEUE
            var outData = GetOutData(Opcode.INPUT_DELAY_SAMPLES_CMD, newData);
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }
    }
}
