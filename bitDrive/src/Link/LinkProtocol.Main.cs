/*
 * Covers most device settings: crossover, output delay, device state and session commands, output
 * equalizer, features, groups, input and output channels, memories, mixer, sources, triggers and
 * zones. Every method checks Connection, builds a payload, frames it with GetOutData and passes it
 * to EnqueueMessage, which blocks while 100 frames are queued. Requests and acknowledged commands
 * then wait on the QueueData's InDataReady or InDataError signal and validate the answer with
 * CheckMessage. They return the device's result byte if it is non-zero and decode fields with a
 * running index; plain commands return once queued. SetStartSync and SetEndSync keep
 * IsSynchronizing in step with the device's answers.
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

        //##### CROSSOVER

        public Int32 GetCrossover(Byte memoryIndex, Byte outputChannelIndex, out Byte[] typeMaskCollection, out Byte type, out Byte[] nameMaskCollection, out Byte name, out Byte highPassOrder, out Single highPassFrequency, out Byte lowPassOrder, out Single lowPassFrequency, out Byte invertPhase, out DataInterfaces.Biquad[] highPassSections, out DataInterfaces.Biquad[] lowPassSections)
        {
            // Decodes the crossover of one output channel in one memory. The answer holds a type
            // mask list, the type, a name mask list, the name, the high-pass order and frequency,
            // the low-pass order and frequency, and the invert phase byte. High-pass and low-pass
            // section lists follow, each section being five floats (b2, b1, b0, a2, a1), 20 bytes.
            // Every out value gets a default first, so an early return leaves nothing half-set.
            typeMaskCollection = null;
            type = 0;
            nameMaskCollection = null;
            name = 0;
            highPassOrder = 0;
            highPassFrequency = 0;
            lowPassOrder = 0;
            lowPassFrequency = 0;
            invertPhase = 0;
            highPassSections = null;
            lowPassSections = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            // The request payload is the memory index followed by the output channel index.
            var outData = GetOutData(Opcode.CROSSOVER_REQ, new byte[] { memoryIndex, outputChannelIndex });
            QueueData queueData = new QueueData (outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            // Index 1 of the WaitAny array is InDataError, which the worker sets on a send/receive
            // failure or when the queue shuts down with this frame unsent.
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            // An answer to 0x8900 must carry opcode 0x8901 with a matching size and checksum. The
            // counts inside the payload are not checked against the frame length.
            int retCheckDataIntegrity = CheckMessage(Opcode.CROSSOVER_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            // The device's own code, such as 0x02 OUT_OF_BOUNDS, is returned unchanged; it is a
            // byte and so always positive, apart from the local negative codes.
            if (retData[i] != 0) return retData[i];
            i++;

            // Count-prefixed byte list: the count byte at i sizes the array and the mask bytes
            // follow.
            typeMaskCollection = new byte[retData[i]];
            i++;
            for (Int32 j = 0; j < typeMaskCollection.Length; j++)
            {
                typeMaskCollection[j] = retData[i];
                i++;
            }

            type = retData[i];
            i++;

            nameMaskCollection = new byte[retData[i]];
            i++;
            for (Int32 j = 0; j < nameMaskCollection.Length; j++)
            {
                nameMaskCollection[j] = retData[i];
                i++;
            }

            name = retData[i];
            i++;

            highPassOrder = retData[i];
            i++;

            // Frequencies are 4-byte floats decoded by EndianBitConverter, unlike the one-byte
            // orders around them.
            highPassFrequency = DataModels.EndianBitConverter.ToSingle(retData, i);
            i += 4;

            lowPassOrder = retData[i];
            i++;

            lowPassFrequency = DataModels.EndianBitConverter.ToSingle(retData, i);
            i += 4;

            invertPhase = retData[i];
            i++;

            var highPassSectionCount = retData[i];
            i++;

            // A section count of zero yields an empty array rather than null.
            highPassSections = new DataInterfaces.Biquad[highPassSectionCount];
            for (Int32 j = 0; j < highPassSections.Length; j++)
            {
                highPassSections[j] = new DataInterfaces.Biquad();

                highPassSections[j].B2 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                highPassSections[j].B1 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                highPassSections[j].B0 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                highPassSections[j].A2 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                highPassSections[j].A1 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                // A0 is not on the wire, so i stays put; two high-pass sections therefore consume
                // 40 bytes.
                highPassSections[j].A0 = DataModels.EndianBitConverter.ToSingle(DataModels.EndianBitConverter.GetBytes(1f), 0); // fix A0 to 1
            }

            // The low-pass count byte comes directly after the last high-pass section.
            var lowPassSectionCount = retData[i];
            i++;

            lowPassSections = new DataInterfaces.Biquad[lowPassSectionCount];
            for (Int32 j = 0; j < lowPassSections.Length; j++)
            {
                lowPassSections[j] = new DataInterfaces.Biquad();

                lowPassSections[j].B2 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                lowPassSections[j].B1 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                lowPassSections[j].B0 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                lowPassSections[j].A2 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                lowPassSections[j].A1 = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;

                lowPassSections[j].A0 = DataModels.EndianBitConverter.ToSingle(DataModels.EndianBitConverter.GetBytes(1f), 0); // fix A0 to 1
            }

            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetCrossover(Byte memoryIndex, Byte outputChannelIndex, Byte type, Byte name, Byte highPassOrder, Single highPassFrequency, Byte lowPassOrder, Single lowPassFrequency, Byte invertPhase, DataInterfaces.Biquad[] highPassSections, DataInterfaces.Biquad[] lowPassSections)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            // The payload follows the GetCrossover decode without the mask lists. It holds the
            // indexes, type, name, high-pass order and float frequency, low-pass order and float
            // frequency, invert phase, then each section list behind its count byte. With one
            // high-pass and two low-pass sections it is 15 + 1 + 20 + 1 + 40 = 77 bytes.
            newData.Add(memoryIndex);
            newData.Add(outputChannelIndex);
            newData.Add(type);
            newData.Add(name);
            newData.Add(highPassOrder);
            newData.AddRange(DataModels.EndianBitConverter.GetBytes(highPassFrequency));
            newData.Add(lowPassOrder);
            newData.AddRange(DataModels.EndianBitConverter.GetBytes(lowPassFrequency));
            newData.Add(invertPhase);

            //##### PROTECT FIELDS
            Int32 sectionCount = highPassSections.Length;
            // The count travels in one byte, so only the first 255 high-pass sections are sent.
            if (sectionCount > 0xFF) sectionCount = 0xFF;

            //##### BUILD COMMAND PARAMS
            newData.Add((Byte)sectionCount);
            for (Int32 i = 0; i < sectionCount; i++)
            {
                // Five floats per section; A0 is left out, matching the decode that fills it
                // locally.
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(highPassSections[i].B2));
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(highPassSections[i].B1));
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(highPassSections[i].B0));
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(highPassSections[i].A2));
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(highPassSections[i].A1));
            }

            //##### PROTECT FIELDS
            sectionCount = lowPassSections.Length;
            // The same one-byte clamp applies separately to the low-pass list.
            if (sectionCount > 0xFF) sectionCount = 0xFF;

            //##### BUILD COMMAND PARAMS
            newData.Add((Byte)sectionCount);
            for (Int32 i = 0; i < sectionCount; i++)
            {
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(lowPassSections[i].B2));
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(lowPassSections[i].B1));
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(lowPassSections[i].B0));
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(lowPassSections[i].A2));
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(lowPassSections[i].A1));
            }

            //##### ENQUEUE
            var outData = GetOutData(Opcode.CROSSOVER_CMD, newData.ToArray());
            // Queued without waiting for an answer; 0 means only that the frame was enqueued.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        //##### DELAY

        public Int32 GetDelay(Byte memoryIndex, Byte outputChannelIndex, out Single timeOfFlight, out Single delayInSamples, out Single delayCorrection)
        {
            // Reads time of flight, delay in samples and delay correction for one output channel
            // in a memory. They are three consecutive 4-byte floats after the result byte, 13
            // payload bytes in all.
            timeOfFlight = 0;
            delayInSamples = 0;
            delayCorrection = 0;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.DELAY_REQ, new byte[] { memoryIndex, outputChannelIndex });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.DELAY_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            timeOfFlight = DataModels.EndianBitConverter.ToSingle(retData, i);
            i += 4;

            delayInSamples = DataModels.EndianBitConverter.ToSingle(retData, i);
            i += 4;

            delayCorrection = DataModels.EndianBitConverter.ToSingle(retData, i);
            i += 4;

            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetTimeOfFlight(Byte memoryIndex, Byte outputIndex, Single timeOfFlight)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### BUILD COMMAND PARAMS
            Byte[] newData = new Byte[2 + 4];

            // The payload is always 6 bytes: memory index, output index, and the float's four
            // bytes placed at offset 2 by Array.Copy.
            newData[0] = memoryIndex;
            newData[1] = outputIndex;
            Array.Copy(DataModels.EndianBitConverter.GetBytes(timeOfFlight), 0, newData, 2, 4);

            //##### ENQUEUE
            var outData = GetOutData(Opcode.DELAY_TIMEFLIGHT_CMD, newData);
            // Queued without a wait, like the other delay setters.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetDelayInSample(Byte memoryIndex, Byte outputIndex, Single delayInSample)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### BUILD COMMAND PARAMS
            Byte[] newData = new Byte[2 + 4];

            // Same 6-byte layout as the time of flight command; only the opcode differs.
            newData[0] = memoryIndex;
            newData[1] = outputIndex;
            Array.Copy(DataModels.EndianBitConverter.GetBytes(delayInSample), 0, newData, 2, 4);

            //##### ENQUEUE
            var outData = GetOutData(Opcode.DELAY_SAMPLES_CMD, newData);
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetDelayCorrection(Byte memoryIndex, Byte outputIndex, Single delayCorrection)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### BUILD COMMAND PARAMS
            Byte[] newData = new Byte[2 + 4];

            // Same layout again, sent under DELAY_CORRECTION_CMD.
            newData[0] = memoryIndex;
            newData[1] = outputIndex;
            Array.Copy(DataModels.EndianBitConverter.GetBytes(delayCorrection), 0, newData, 2, 4);

            //##### ENQUEUE
            var outData = GetOutData(Opcode.DELAY_CORRECTION_CMD, newData);
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        /// <summary>
        /// Set by SetStartSync and cleared by SetEndSync, each time only after the device answers
        /// with a zero result; failed or rejected calls leave it as it was. The constructor starts
        /// it at false.
        /// </summary>
        public bool IsSynchronizing { get; protected set; }

        //##### DEVICE

        public Int32 GetDevice(out String productCode, out Byte tagLength, out String tag, out Byte hardwareRevision, out String uniqueDeviceIdentifier, out Version firmwareVersion, out Byte deviceLinkDelayInMs, out Byte[] samplingFrequencyMaskCollection, out Byte samplingFrequency, out Byte minimumVolume, out Byte maximumVolume, out Byte volume, out Byte sourcesCount, out Byte currentSource, out Byte outputChannelsCount, out Byte zonesCount, out Byte groupsCount, out Byte memoriesCount, out Byte currentMemory)
        {
            // Decodes the device description in a fixed order. It starts with an 8-byte UTF-8
            // product code, a length-prefixed UTF-16 tag, the hardware revision, a 32-byte UTF-8
            // identifier, four version bytes, the link delay and a sampling frequency mask list.
            // One byte each follows for sampling frequency, minimum, maximum and current volume,
            // the source count and current source, and the output, zone and group counts. It ends
            // with the memory count and the current memory.
            productCode = "";
            tagLength = 0;
            tag = "";
            hardwareRevision = 0;//Hardware Rev
            uniqueDeviceIdentifier = "";
            firmwareVersion = null;
            deviceLinkDelayInMs = 0;
            samplingFrequencyMaskCollection = null;
            samplingFrequency = 0;
            minimumVolume = 0;
            maximumVolume = 0;
            volume = 0;
            sourcesCount = 0;
            currentSource = 0;
            outputChannelsCount = 0;
            zonesCount = 0;
            groupsCount = 0;
            memoriesCount = 0;
            currentMemory = 0;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.DEVICE_REQ, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.DEVICE_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            // Fixed width: exactly 8 bytes are read, and zero padding is trimmed from both ends.
            productCode = Encoding.UTF8.GetString(retData, i, 8).Trim('\0');
            i += 8;

            tagLength = retData[i];
            i++;

            // The tag length counts UTF-16 characters, so a tag length of 12 consumes 24 bytes.
            tag = Encoding.Unicode.GetString(retData, i, tagLength * 2).TrimEnd('\0');
            i += tagLength * 2;

            hardwareRevision = retData[i];
            i++;

            // The identifier always occupies 32 bytes, whatever the length of its text.
            uniqueDeviceIdentifier = Encoding.UTF8.GetString(retData, i, 32).Trim('\0');
            i += 32;

            // Four bytes become major, minor, build and revision, so 2, 1, 0, 7 gives version
            // 2.1.0.7.
            firmwareVersion = new Version(retData[i], retData[i + 1], retData[i + 2], retData[i + 3]);
            i += 4;

            // Only reported to the caller; the DeviceLinkDelayInMs property that the worker sleeps
            // for is not changed here.
            deviceLinkDelayInMs = retData[i];
            i++;

            // Count-prefixed mask list, the same shape as the equalizer type masks.
            samplingFrequencyMaskCollection = new byte[retData[i]];
            i++;
            for (Int32 j = 0; j < samplingFrequencyMaskCollection.Length; j++)
            {
                samplingFrequencyMaskCollection[j] = retData[i];
                i++;
            }

            samplingFrequency = retData[i];
            i++;
            minimumVolume = retData[i];
            i++;
            maximumVolume = retData[i];
            i++;
            volume = retData[i];
            i++;

            sourcesCount = retData[i];
            i++;
            currentSource = retData[i];
            i++;

            outputChannelsCount = retData[i];
            i++;

            zonesCount = retData[i];
            i++;
            groupsCount = retData[i];
            i++;

            memoriesCount = retData[i];
            i++;
            currentMemory = retData[i];
            i++;

            return 0;

        }

        //##### DEVICE ALARM
        public Int32 GetAlarm(out Byte[] retData)
        {
            // Returns the raw alarm event bytes: null after any failure, and an empty array when
            // the device reports no events.
            retData = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            var outData = GetOutData(Opcode.DEVICE_ALARM_REQ, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            arrData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.DEVICE_ALARM_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (arrData[i] != 0) return arrData[i];
            i++;

            // One byte per event follows the count; the bytes are copied without interpretation.
            var eventCount = arrData[i];
            i++;

            retData = new byte[eventCount];
            for(int j=0;j< eventCount; j++)
            {
                retData[j] = arrData[i];
                i++;
            }

            return 0;
        }

        //##### DEVICE PING
        public Int32 GetPing(Int32 queueFillPercentageThreshold, out Byte[] retData)
        {
            // Skips the ping when the queue is busy. GetQueueFillPercentage is count × 100 / 100,
            // so with 35 frames queued and a threshold of 30 it returns 1 without sending
            // anything, and retData stays null.
            retData = null;
            // This check runs before the Connection test, so a busy queue is reported even when no
            // connection is set.
            if (GetQueueFillPercentage() > queueFillPercentageThreshold) return 1;

            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            var outData = GetOutData(Opcode.DEVICE_PING_REQ, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            arrData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.DEVICE_PING_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;


            if (arrData[i] != 0) return arrData[i];
            i++;

            //##### DECODE DATA
            var pingLength = (UInt16)((arrData[LENGTH_POSITION] << 8) + arrData[LENGTH_POSITION + 1] - 1);

            // pingLength is the frame's length field minus the result byte: a length of 9 gives 8
            // bytes, copied from just after the result byte.
            retData = new byte[pingLength];
            for (Int32 j = 0; j < pingLength; j++)
            {
                retData[j] = arrData[i + j];
            }
            return 0;
        }

        //##### DEVICE SAMPLING FREQUENCY

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetSamplingFrequency(Byte samplingFrequency)
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            // Sends the sampling frequency as one byte, as given, and waits for the
            // acknowledgment.
            var outData = GetOutData(Opcode.DEVICE_SAMPLINGFREQUENCY_ACKCMD, new Byte[] { samplingFrequency });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.DEVICE_SAMPLINGFREQUENCY_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            // Only the result byte of the acknowledgment is read.
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 Ping()
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            var outData = GetOutData(Opcode.DEVICE_PING_CMD, null);
            // Fire-and-forget command with an empty payload, unlike GetPing, which waits for an
            // answer and returns its bytes.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        //##### DEVICE VOLUME

        public Int32 SetVolume(Byte volume)
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            var outData = GetOutData(Opcode.DEVICE_VOLUME_CMD, new Byte[] { volume });
            // Single-byte payload, queued without waiting, so a volume the device rejects is not
            // reported here.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        //##### DEVICE CURRENT SOURCE

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetCurrentSource(Byte currentSource)
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            // Waits for the acknowledgment, so a source index the device rejects comes back as its
            // result byte.
            var outData = GetOutData(Opcode.DEVICE_CURRENTSOURCE_ACKCMD, new Byte[] { currentSource });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.DEVICE_CURRENTSOURCE_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }

        //##### DEVICE CURRENT MEMORY

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetCurrentMemory(Byte currentMemory)
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            // Same acknowledged pattern as SetCurrentSource, with the memory index as the only
            // payload byte.
            var outData = GetOutData(Opcode.DEVICE_CURRENTMEMORY_ACKCMD, new Byte[] { currentMemory });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.DEVICE_CURRENTMEMORY_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }

        //##### DEVICE MUTE
        public Int32 SetMute(Byte mute)
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            var outData = GetOutData(Opcode.DEVICE_MUTE_CMD, new Byte[] { mute });
            // Queued without waiting; the mute byte is sent as given.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        /// <summary>
        /// Sends an empty acknowledged command and returns the device's result byte, or 0 when it
        /// is zero.
        /// </summary>
        public Int32 ClearSessionData()
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            var outData = GetOutData(Opcode.DEVICE_CLEARSESSIONDATA_ACKCMD, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.DEVICE_CLEARSESSIONDATA_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }

        //##### DEVICE FINALIZE

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetFinalize()
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            // Empty payload; the call blocks until the worker either stores the answer or signals
            // an error.
            var outData = GetOutData(Opcode.DEVICE_FINALIZE_ACKCMD, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.DEVICE_FINALIZE_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }

        //##### DEVICE RESET FACTORY DEFAULT

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetResetFactoryDefault()
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            // Acknowledged like SetFinalize; local state such as IsSynchronizing is not touched.
            var outData = GetOutData(Opcode.DEVICE_RESETFACTORYDEFAULT_ACKCMD, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.DEVICE_RESETFACTORYDEFAULT_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }

        //##### DEVICE LOAD SETUP TO MEMORY
        public Int32 SetLoadSetupFromMemory()
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            var outData = GetOutData(Opcode.DEVICE_LOAD_SETUP_FROM_MEMORY_CMD, null);
            // Empty command that is not waited on; it returns 0 once queued.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        //##### DEVICE SYNC

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetStartSync()
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            // Empty acknowledged command that drives IsSynchronizing.
            var outData = GetOutData(Opcode.DEVICE_SYNC_START_ACKCMD, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.DEVICE_SYNC_START_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            // Reached only after a valid answer with a zero result, so a failed start leaves the
            // flag as it was.
            IsSynchronizing = true;
            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetEndSync()
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            var outData = GetOutData(Opcode.DEVICE_SYNC_END_ACKCMD, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.DEVICE_SYNC_END_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            // Cleared only on a zero-result answer; a failed end leaves the flag unchanged.
            IsSynchronizing = false;
            return 0;
        }

        //##### DEVICE SETUP START
        public Int32 SetSetupStart()
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            // Acknowledged empty command; unlike the sync commands it keeps no local state.
            var outData = GetOutData(Opcode.DEVICE_SETUP_START_ACKCMD, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.DEVICE_SETUP_START_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];


            return 0;
        }

        //##### DEVICE SETUP END
        public Int32 SetSetupEnd()
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            // Counterpart of SetSetupStart, with the same wait and result handling.
            var outData = GetOutData(Opcode.DEVICE_SETUP_END_ACKCMD, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.DEVICE_SETUP_END_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }

        //##### DEVICE UNIQUE DEVICE IDENTIFIER
        public Int32 SetUniqueDeviceIdentifier(Byte[] uniqueDeviceIdentifier)
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            // The identifier bytes form the whole payload unchanged; a null array gives an empty
            // payload because GetOutData treats null as zero length.
            var outData = GetOutData(Opcode.DEVICE_UNIQUE_IDENTIFIER_ACKCMD, uniqueDeviceIdentifier);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.DEVICE_UNIQUE_IDENTIFIER_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }

        //#### EQUALIZER

        public Int32 GetEqualizer(Byte memoryIndex, Byte outputChannelIndex, out Byte[] typeMaskCollection, out Byte type, out Byte bypass, out DataInterfaces.BiquadSection[] sections)
        {
            // Same decode as the input equalizer, but addressed by memory index and output channel
            // index under EQUALIZER_REQ. It reads type masks, type and bypass, then sections made
            // of a name mask list, a name byte and eleven floats.
            typeMaskCollection = null;
            type = 0;
            bypass = 0;
            sections = null;
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.EQUALIZER_REQ, new byte[] { memoryIndex, outputChannelIndex });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.EQUALIZER_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            // Count byte first; a count of zero gives an empty mask array.
            typeMaskCollection = new byte[retData[i]];
            i++;
            for(Int32 m=0; m<typeMaskCollection.Length; m++)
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
                // Name masks are per section, so i moves by 1 + count before the name byte.
                var nameMaskCollection = new byte[retData[i]];
                i++;
                for (Int32 m = 0; m < nameMaskCollection.Length; m++)
                {
                    nameMaskCollection[m] = retData[i];
                    i++;//name mask
                }

                var name = retData[i];
                i++;

                // The eleven floats follow in wire order; SetEqualizerSection sends back only the
                // first eight.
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

                // Produced locally; consumes no bytes of the answer.
                var a0 = DataModels.EndianBitConverter.ToSingle(DataModels.EndianBitConverter.GetBytes(1f), 0); // fix A0 to 1

                // Keys are 1-based positions, so the third section decoded gets key 3 whatever the
                // device holds.
                sections[j] = new DataInterfaces.BiquadSection((Byte)(j + 1), nameMaskCollection, name, gain, frequency, q, b2, b1, b0, a2, a1, extraParameter1, extraParameter2, extraParameter3, a0);
            }
            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetEqualizerSection(Byte memoryIndex, Byte outputChannelIndex, DataInterfaces.BiquadSection[] sections)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### PROTECT DATA
            Int32 sectionCount = sections.Length;
            // The count fits one byte, so sections beyond the 255th are not sent.
            if (sectionCount > 0xFF) sectionCount = 0xFF;

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            newData.Add(memoryIndex);
            newData.Add(outputChannelIndex);
            newData.Add((Byte)sectionCount);
            for (Int32 i = 0; i < sectionCount; i++)
            {
                // 34 bytes per section: Key, Type and eight floats from Gain to A1. Two sections
                // make 3 + 68 = 71 payload bytes.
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
            var outData = GetOutData(Opcode.EQUALIZER_SECTION_CMD, newData.ToArray());
            // Returns after queueing; no acknowledgment is awaited.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;
            return 0;
        }

        //NOTE: DON'T SEND A CONFIRM ANSWER, This command should not be sent by an app in v_sync!!
        public Int32 SetEqualizerType(Byte memoryIndex, Byte outputChannelIndex, Byte type)
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            var outData = GetOutData(Opcode.EQUALIZER_TYPE_CMD, new byte[] { memoryIndex, outputChannelIndex, type });
            // Queued without waiting for any reply, so only -1 or -2 can signal failure.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        /// <summary>
        /// Sends the bypass/restore byte for one output equalizer and waits for the acknowledgment.
        /// </summary>
        public Int32 SetEqualizerBypassRestore(Byte memoryIndex, Byte outputChannelIndex, Byte bypassRestore)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.EQUALIZER_BYPASS_RESTORE_ACKCMD, new byte[] { memoryIndex, outputChannelIndex, bypassRestore });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.EQUALIZER_BYPASS_RESTORE_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            retData = queueData.InData;
            if (retData[DATA_POSITION] != 0) return retData[DATA_POSITION];

            return 0;
        }

        //##### FEATURE MANAGEMENT

        public Int32 GetFeature(out Byte featureCount, out Byte[] featureIds)
        {
            // Lists feature ids; featureCount is the raw count byte and sizes the id list.
            featureCount = 0;
            featureIds = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.FEATURE_REQ, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.FEATURE_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            featureCount = retData[i];
            i++;
            List<byte> featureIdList = new List<Byte>();
            for (int j = 0; j < featureCount; j++)
            {
                featureIdList.Add(retData[i]);
                i++;
            }

            featureIds = featureIdList.ToArray();
            return 0;
        }
        //##### Feature Get Data

        public Int32 GetFeatureData(Byte featureId, out UInt16 featureDataLength, out Byte[] featureData)
        {
            // Returns one feature's opaque data block, sent behind a 16-bit length.
            featureDataLength = 0;
            featureData = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.FEATURE_GET_REQ, new byte[] { featureId });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.FEATURE_GET_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            // High byte first: 0x00 0x10 means 16 data bytes follow.
            featureDataLength = (UInt16)((retData[i] << 8) + retData[i + 1]);
            i += 2;
            List<Byte> featureDataList = new List<Byte>();
            for (int j = 0; j < featureDataLength; j++)
            {
                featureDataList.Add(retData[i]);
                i++;
            }

            featureData = featureDataList.ToArray();
            return 0;
        }

        // NOTE GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetFeatureData(Byte featureId, UInt16 featureDataLength, Byte[] featureData)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            // Payload: id, the length high and low bytes, then all of featureData. The length is
            // written as given rather than taken from the array, so the caller keeps the two
            // equal.
            newData.Add(featureId);
            newData.Add((Byte)(featureDataLength >> 8));
            newData.Add((Byte)(featureDataLength & 0xff));
            newData.AddRange(featureData);

            //##### ENQUEUE
            var outData = GetOutData(Opcode.FEATURE_SET_CMD, newData.ToArray());
            // Not acknowledged; returns once queued.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;
            return 0;
        }

        // NOTE GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetFeatureField(Byte featureId, UInt16 offset, UInt16 featureDataLength, Byte[] featureData)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            // Writes part of a feature block: the id, a 16-bit offset and a 16-bit length, both
            // high byte first, then the data. An offset of 0x0102 goes out as 0x01 0x02.
            newData.Add(featureId);
            newData.Add((Byte)(offset >> 8));
            newData.Add((Byte)(offset & 0xff));
            newData.Add((Byte)(featureDataLength >> 8));
            newData.Add((Byte)(featureDataLength & 0xff));
            newData.AddRange(featureData);

            //##### ENQUEUE
            byte[] retData;
            // Unlike SetFeatureData, this waits for the device's acknowledgment and reports its
            // result.
            var outData = GetOutData(Opcode.FEATURE_SET_FIELD_ACKCMD, newData.ToArray());
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.FEATURE_SET_FIELD_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            retData = queueData.InData;
            if (retData[DATA_POSITION] != 0) return retData[DATA_POSITION];

            return 0;
        }

        //GROUPS

        public Int32 GetGroup(Byte groupIndex, out Byte tagLength, out String tag, out Byte isEnabled, out Byte minimumVolume, out Byte maximumVolume, out Byte volume, out Byte[] outputChannelsIndexes)
        {
            // Decodes a group: UTF-16 tag, enabled flag, minimum, maximum and current volume, then
            // a count-prefixed list of output channel indexes.
            tagLength = 0;
            tag = "";
            isEnabled = 0;
            minimumVolume = 0;
            maximumVolume = 0;
            volume = 0;
            outputChannelsIndexes = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.GROUP_REQ, new byte[] { groupIndex });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.GROUP_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            tagLength = retData[i];
            i++;

            // The tag length is in characters; trailing zero padding is trimmed.
            tag = Encoding.Unicode.GetString(retData, i, tagLength * 2).TrimEnd('\0');

            i += tagLength * 2;
            isEnabled = retData[i];
            i++;

            minimumVolume = retData[i];
            i++;
            maximumVolume = retData[i];
            i++;
            volume = retData[i];
            i++;

            var outputsChannelIndexesCount = retData[i];
            i++;

            outputChannelsIndexes = new byte[outputsChannelIndexesCount];
            for (Int32 j = 0; j < outputChannelsIndexes.Length; j++)
            {
                outputChannelsIndexes[j] = retData[i];
                i++;
            }

            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetGroupTag(Byte groupIndex, Byte tagLength, String tag)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### PROTECT DATA
            if (tag.Length > tagLength) tag = tag.Substring(0, tagLength);//protect inbound string

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            // The tag field always spans tagLength × 2 bytes: the text is cut to tagLength
            // characters, then zero-padded. tagLength 8 with "Bar" sends 6 text bytes and 10
            // zeros.
            newData.Add(groupIndex);
            newData.Add(tagLength);
            newData.AddRange(Encoding.Unicode.GetBytes(tag));
            for (Int32 i = 0; i < ((tagLength - tag.Length)) * 2; i++)
                newData.Add(0);//pad to be sent

            //##### ENQUEUE
            var outData = GetOutData(Opcode.GROUP_TAG_CMD, newData.ToArray());
            // Queued without waiting for an answer.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetGroupVolume(Byte groupIndex, Byte volume)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            var outData = GetOutData(Opcode.GROUP_VOLUME_CMD, new Byte[] { groupIndex, volume });
            // Group index and volume, queued without waiting.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetGroupOutputChannels(Byte groupIndex, List<byte> outputChannelRefs)
        {
            //##### VALIDATE PARAMS        
            if (Connection == null) return -1;

            //##### PROTECT PARAMETERS        
            Int32 outputChannelCount = outputChannelRefs.Count;
            // The count goes out in one byte, so lists longer than 255 are cut to their first 255
            // entries.
            if (outputChannelCount > 0xFF)
                outputChannelCount = 0xFF;

            Int32 i = 0;
            //##### BUILD COMMAND PARAMS        
            Byte[] newData = new Byte[2 + outputChannelCount];
            // The buffer is 2 + count bytes: group index, count, then one reference per channel.
            newData[i] = groupIndex;
            i++;
            newData[i] = (Byte)outputChannelCount;
            i++;
            for (Int32 j = 0; j < outputChannelCount; j++)
            {
                newData[i] = outputChannelRefs[j];
                i++;
            }

            //##### ENQUEUE
            byte[] arrData;
            // Acknowledged, so the device's verdict on the new membership reaches the caller.
            var outData = GetOutData(Opcode.GROUP_OUTPUTCHANNELS_ACKCMD, newData);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.GROUP_OUTPUTCHANNELS_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }

        //INPUT CHANNELS

        public Int32 GetInputChannel(Byte sourceIndex, Byte inputIndex, out Byte tagLength, out String tag, out UInt32 paint, out Byte isEnabled, out Byte digitalClipEnabled, out Single[] sensitivityScale,  out Single sensitivityFactor, out Byte sensitivity, out Single maximumDelayInSamples, out List<Byte> info)
        {
            // Decodes one input channel: UTF-16 tag, a 4-byte paint value, enabled and digital
            // clip flags, and a count-prefixed list of float sensitivity scale values. The
            // sensitivity factor float, the sensitivity byte, the maximum delay float and a
            // count-prefixed info byte list follow. info starts as an empty list, not null, so
            // failures still hand back a usable list.
            tagLength = 0;
            tag = "";
            paint = 0;
            isEnabled = 0;
            digitalClipEnabled = 0;
            sensitivityScale = null;
            sensitivityFactor = 0f;
            sensitivity = 0;
            maximumDelayInSamples = 0;
            info = new List<byte>();
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.INPUTCHANNEL_REQ, new byte[] { sourceIndex, inputIndex });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.INPUTCHANNEL_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            tagLength = retData[i];
            i++;

            tag = Encoding.Unicode.GetString(retData, i, tagLength * 2).TrimEnd('\0');

            i += tagLength * 2;

            // paint is read as an unsigned 32-bit value through EndianBitConverter.
            paint = DataModels.EndianBitConverter.ToUInt32(retData, i);
            i += 4;

            isEnabled = retData[i];
            i++;
            digitalClipEnabled = retData[i];
            i++;

            // Each scale entry is a 4-byte float, so 3 entries consume 1 + 12 bytes.
            var sensitivityScaleCount = retData[i];
            i++;
            sensitivityScale = new float[sensitivityScaleCount];
            for (Int32 j = 0; j < sensitivityScale.Length; j++)
            {
                sensitivityScale[j] = DataModels.EndianBitConverter.ToSingle(retData, i);
                i += 4;
            }

            sensitivityFactor = DataModels.EndianBitConverter.ToSingle(retData, i);
            i += 4;
            sensitivity = retData[i];
            i++;
            maximumDelayInSamples = DataModels.EndianBitConverter.ToSingle(retData, i);
            i += 4;

            // A fresh list replaces the default before filling.
            info = new List<byte>();
            var infoLength = retData[i];
            i++;
            for (Int32 j = 0; j < infoLength; j++)
            {
                info.Add(retData[i]);
                i++;
            }

            return 0;
        }

        //#### INPUT CHANNEL DIGITAL CLIPS

        public Int32 GetInputChannelDigitalClip(Byte sourceIndex, Byte inputIndex, out Byte[] digitalClipsValues)
        {
            // Returns the clip bytes exactly as sent, behind their count byte.
            digitalClipsValues = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.INPUTCHANNEL_DIGITALCLIP_REQ, new byte[] { sourceIndex, inputIndex });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.INPUTCHANNEL_DIGITALCLIP_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            digitalClipsValues = new byte[retData[i]];
            i++;
            for (int j = 0;j<digitalClipsValues.Length;j++)
            {
                digitalClipsValues[j] = retData[i];
                i++;
            }

            return 0;
        }

        //#### AUTO SENSITIVITY
        public Int32 AutoSensitivity(Byte sourceIndex, Byte inputIndex, UInt16 sineSweepPeriod_ms, Int32 queue_timeout_ms, out Byte[] auto_sensitivities)
        {
            // Runs the device's automatic sensitivity and returns its result bytes. The sweep
            // period goes out as two bytes, high first, so 3000 ms is sent as 0x0B 0xB8.
            auto_sensitivities = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.INPUTCHANNEL_AUTOSENSITIVITY_REQ, new byte[] { sourceIndex, inputIndex, (Byte)(sineSweepPeriod_ms >> 8 & 0xff), (Byte)(sineSweepPeriod_ms & 0xff) });
            // Unlike the other calls, QueueData gets queue_timeout_ms as a third argument; the
            // worker passes each QueueData's TimeoutInMs to SendAndReceive.
            QueueData queueData = new QueueData(outData, true, queue_timeout_ms);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.INPUTCHANNEL_AUTOSENSITIVITY_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            // The values follow the count byte and are read at i + j; i itself is not advanced in
            // the loop.
            auto_sensitivities = new Byte[retData[i]];
            i++;
            for (int j = 0; j < auto_sensitivities.Length; j++)
            {
                auto_sensitivities[j] = retData[i+j];
            }

            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetInputChannelTag(Byte sourceIndex, Byte inputIndex, Byte tagLength, String tag)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### PROTECT DATA
            if (tag.Length > tagLength) tag = tag.Substring(0, tagLength);//protect inbound string

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            // Payload: source, input, tag length, then exactly tagLength × 2 bytes of UTF-16 text
            // and zero padding.
            newData.Add(sourceIndex);
            newData.Add(inputIndex);
            newData.Add(tagLength);
            newData.AddRange(Encoding.Unicode.GetBytes(tag));
            for (Int32 i = 0; i < ((tagLength - tag.Length)) * 2; i++)
                newData.Add(0);//pad to be sent

            //##### ENQUEUE
            var outData = GetOutData(Opcode.INPUTCHANNEL_TAG_CMD, newData.ToArray());
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;
            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetInputChannelSensitivity(Byte sourceIndex, Byte inputIndex, Byte sensitivity)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            var outData = GetOutData(Opcode.INPUTCHANNEL_SENSITIVITY_CMD, new byte[] { sourceIndex, inputIndex, sensitivity });
            // Queued without waiting; the sensitivity byte is sent as given.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;
            return 0;
        }

        /// <summary>
        /// Sets the enabled flag of one input channel and waits for the acknowledgment.
        /// </summary>
        public Int32 SetInputChannelIsEnabled(Byte sourceIndex, Byte inputChannelIndex, Byte isEnabled)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.INPUTCHANNEL_ISENABLED_ACKCMD, new byte[] { sourceIndex, inputChannelIndex, isEnabled });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.INPUTCHANNEL_ISENABLED_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            retData = queueData.InData;
            if (retData[DATA_POSITION] != 0) return retData[DATA_POSITION];

            return 0;
        }

        /// <summary>
        /// Sends the info bytes of one input channel without waiting for a reply. More than 255
        /// entries are cut to 255, because the count is one byte. The buffer is 3 + count bytes:
        /// source, input, count, then the info bytes.
        /// </summary>
        public Int32 SetInputChannelInfo(Byte sourceIndex, Byte inputChannelIndex, List<Byte> info)
        {
            if (Connection == null) return -1;

            Int32 i = 0;
            Int32 infoLength = info.Count;
            if (infoLength > 0xff)
                infoLength = 0xff;//protect inbound string

            Byte[] newData = new Byte[3 + infoLength];
            newData[i] = sourceIndex;
            i++;
            newData[i] = inputChannelIndex;
            i++;
            newData[i] = (Byte)infoLength;
            i++;


            for (Int32 j = 0; j < infoLength; j++)
            {
                newData[i] = info[j];
                i++;
            }

            //##### ENQUEUE
            var outData = GetOutData(Opcode.INPUTCHANNEL_INFO_CMD, newData);
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        //MEMORIES

        public Int32 GetMemory(Byte memoryIndex, out Byte tagLength, out String tag, out Byte isEnabled, out Byte[] memorySourcesRefs, out UInt32[] memoryZoneListeningPoint)
        {
            // Decodes a memory: UTF-16 tag, enabled flag, a count-prefixed list of source
            // references and a count-prefixed list of 4-byte zone listening points.
            tagLength = 0;
            tag = "";
            isEnabled = 0;
            memorySourcesRefs = null;
            memoryZoneListeningPoint = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.MEMORY_REQ, new byte[] { memoryIndex });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.MEMORY_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            tagLength = retData[i];
            i++;

            tag = Encoding.Unicode.GetString(retData, i, tagLength * 2).TrimEnd('\0');

            i += tagLength * 2;

            isEnabled = retData[i];
            i++;

            var sourcesCount = retData[i];
            i++;
            memorySourcesRefs = new byte[sourcesCount];
            for (Int32 j = 0; j < sourcesCount; j++)
            {
                memorySourcesRefs[j] = retData[i];
                i++;
            }

            var memoryZoneListeningPointCount = retData[i];
            i++;
            // Each listening point is an unsigned 32-bit value, so 2 points consume 8 bytes after
            // their count.
            memoryZoneListeningPoint = new uint[memoryZoneListeningPointCount];
            for (Int32 j = 0; j < memoryZoneListeningPointCount; j++)
            {
                memoryZoneListeningPoint[j] = DataModels.EndianBitConverter.ToUInt32(retData, i);
                i += 4;
            }

            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetMemoryTag(Byte memoryIndex, Byte tagLength, String tag)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### PROTECT DATA
            if (tag.Length > tagLength) tag = tag.Substring(0, tagLength);//protect inbound string

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            // Same tag layout as the other tag setters: the text is cut to tagLength characters
            // and zero-padded to tagLength × 2 bytes.
            newData.Add(memoryIndex);
            newData.Add(tagLength);
            newData.AddRange(Encoding.Unicode.GetBytes(tag));
            for (Int32 i = 0; i < ((tagLength - tag.Length)) * 2; i++)
                newData.Add(0);//pad to be sent

            //##### ENQUEUE
            var outData = GetOutData(Opcode.MEMORY_TAG_CMD, newData.ToArray());
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetMemorySources(Byte memoryIndex, List<byte> memorySourcesRefs)
        {
            //##### VALIDATE PARAMS        
            if (Connection == null) return -1;

            //##### PROTECT PARAMETERS        
            Int32 sourcesCount = memorySourcesRefs.Count;
            // One count byte, so only the first 255 source references are sent.
            if (sourcesCount > 0xFF)
                sourcesCount = 0xFF;

            //##### BUILD COMMAND PARAMS        
            Byte[] newData = new Byte[2 + sourcesCount];
            // Layout: memory index, count, then one source reference per entry, 2 + count bytes.
            Int32 i = 0;
            newData[i] = memoryIndex;
            i++;
            newData[i] = (Byte)sourcesCount;
            i++;

            for (Int32 j = 0; j < sourcesCount; j++)
            {
                newData[i] = memorySourcesRefs[j];
                i++;
            }

            //##### ENQUEUE
            byte[] arrData;
            // Acknowledged: the device's result for the new source list is returned.
            var outData = GetOutData(Opcode.MEMORY_SOURCES_ACKCMD, newData);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.MEMORY_SOURCES_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetMemoryZoneListeningPoint(Byte memoryIndex, Byte zoneIndex, UInt32 zoneListeningPoint)
        {

            //##### VALIDATE PARAMS        
            if (Connection == null) return -1;

            //##### BUILD COMMAND PARAMS        
            List<byte> newData = new List<Byte>();
            // Payload: memory index, zone index and the listening point's four bytes from
            // EndianBitConverter, 6 bytes in all; queued without waiting.
            newData.Add(memoryIndex);
            newData.Add(zoneIndex);
            newData.AddRange(DataModels.EndianBitConverter.GetBytes(zoneListeningPoint));

            //##### ENQUEUE
            var outData = GetOutData(Opcode.MEMORY_LISTENING_POINT_CMD, newData.ToArray());
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetMemoryIsEnabled(Byte memoryIndex, Byte isMemoryEnabled)
        {
            //##### VALIDATE PARAMS        
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            // Sends the memory index and enable byte and waits for the acknowledgment.
            var outData = GetOutData(Opcode.MEMORY_ISENABLED_ACKCMD, new Byte[] { memoryIndex, isMemoryEnabled });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.MEMORY_ISENABLED_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }


        //MIXER

        public Int32 GetMixer(Byte sourceIndex, out sbyte[] sends)
        {
            // Returns all mixer sends of one source as a flat array sized inputs × outputs; 4
            // inputs and 2 outputs give 8 bytes.
            sends = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.MIXER_REQ, new byte[] { sourceIndex });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.MIXER_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            Byte mixerInputsCount = retData[i];
            i++;
            Byte mixerOutputsCount = retData[i];
            i++;

            sends = new sbyte[mixerInputsCount * mixerOutputsCount];
            for (Int32 j = 0; j < sends.Length; j++)
            {
                // Each byte is reinterpreted as signed: 0xF6 becomes -10.
                sends[j] = (sbyte)retData[i];
                i++;
            }
            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetMixerSends(Byte sourceIndex, MixerSend[] sends)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### PROTECT DATA
            Int32 sendsCount = sends.Length;
            // The count travels in one byte, so sends beyond the 255th are dropped.
            if (sendsCount > 0xFF) sendsCount = 0xFF;

            //##### BUILD COMMAND PARAMS
            Byte[] newData = new Byte[2 + sendsCount * 3];
            // Three bytes per send: input index, output index and one byte of the 16-bit form of
            // Value. Two sends make a 2 + 6 = 8 byte payload.
            Int32 i = 0;
            newData[i] = sourceIndex;
            i++;
            newData[i] = (Byte)sendsCount;
            i++;
            for (Int32 j = 0; j < sendsCount; j++)
            {
                newData[i] = sends[j].InputIndex;
                newData[i + 1] = sends[j].OutputIndex;
                newData[i + 2] = DataModels.EndianBitConverter.GetBytes((Int16)sends[j].Value)[0];
                i += 3;
            }

            //##### ENQUEUE
            var outData = GetOutData(Opcode.MIXER_SEND_CMD, newData);
            // Queued without waiting for an answer.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }


        //OUTPUT CHANNELS

        public Int32 GetOutputChannel(Byte outputChannelIndex, out Byte tagLength, out String tag, out UInt32 paint, out Byte minimumVolume, out Byte maximumVolume, out Byte mute, out Byte solo, out Byte digitalClipEnabled, out Byte bridgeConfiguration, out Byte bridge, out Single maximumDelayInSamples, out List<Byte> info, out Byte isEnabled)
        {
            // Decodes one output channel: UTF-16 tag, 4-byte paint, minimum and maximum volume,
            // mute, solo, digital clip, bridge configuration and bridge bytes, and the maximum
            // delay float. A count-prefixed info list follows, and the enabled flag comes last.
            tagLength = 0;
            tag = "";
            paint = 0;
            minimumVolume = 0;
            maximumVolume = 0;
            mute = 0;
            solo = 0;
            digitalClipEnabled = 0;
            bridgeConfiguration = 0;
            bridge = 0;
            maximumDelayInSamples = 0;
            info = new List<byte>();
            isEnabled = 0;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.OUTPUTCHANNEL_REQ, new byte[] { outputChannelIndex });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.OUTPUTCHANNEL_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;
            tagLength = retData[i];
            i++;

            // The tag length counts characters; zero padding is trimmed from the end.
            tag = Encoding.Unicode.GetString(retData, i, tagLength * 2).TrimEnd('\0');
            i += tagLength * 2;
            paint = DataModels.EndianBitConverter.ToUInt32(retData, i);
            i += 4;
            minimumVolume = retData[i];
            i++;
            maximumVolume = retData[i];
            i++;
            mute = retData[i];
            i++;
            solo = retData[i];
            i++;
            digitalClipEnabled = retData[i];
            i++;
            bridgeConfiguration = retData[i];
            i++;
            bridge = retData[i];
            i++;
            maximumDelayInSamples = DataModels.EndianBitConverter.ToSingle(retData, i);
            i += 4;

            info = new List<byte>();
            // The info list is count-prefixed; the isEnabled byte follows it and ends this answer.
            int rawCount = retData[i];
            i++;
            for (int j = 0; j < rawCount; j++)
            {
                info.Add(retData[i]);
                i++;
            }

            isEnabled = retData[i];
            i++;


            return 0;
        }

        //#### OutputChannel DIGITAL CLIPS

        public Int32 GetOutputChannelDigitalClip(Byte outputChannelIndex, out Byte[] digitalClipsValues)
        {
            // Returns the clip bytes of one output channel exactly as sent, behind their count
            // byte.
            digitalClipsValues = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.OUTPUTCHANNEL_DIGITALCLIP_REQ, new byte[] { outputChannelIndex });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.OUTPUTCHANNEL_DIGITALCLIP_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            digitalClipsValues = new byte[retData[i]];
            i++;
            for (int j = 0; j < digitalClipsValues.Length; j++)
            {
                digitalClipsValues[j] = retData[i];
                i++;
            }

            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetOutputChannelTag(Byte outputChannelIndex, Byte tagLength, String tag)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### PROTECT DATA
            if (tag.Length > tagLength) tag = tag.Substring(0, tagLength);//protect inbound string

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            // Same fixed-width tag layout: text cut to tagLength characters, zero-padded to
            // tagLength × 2 bytes.
            newData.Add(outputChannelIndex);
            newData.Add(tagLength);
            newData.AddRange(Encoding.Unicode.GetBytes(tag));
            for (Int32 i = 0; i < ((tagLength - tag.Length)) * 2; i++)
                newData.Add(0);//pad to be sent

            //##### ENQUEUE
            var outData = GetOutData(Opcode.OUTPUTCHANNEL_TAG_CMD, newData.ToArray());
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetOutputChannelMute(Byte outputChannelIndex, Byte mute)
        {

            //##### VALIDATE PARAMS     
            if (Connection == null) return -1;

            //##### ENQUEUE
            var outData = GetOutData(Opcode.OUTPUTCHANNEL_MUTE_CMD, new Byte[] { outputChannelIndex, mute });
            // Queued without waiting; the mute byte is sent as given.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetOutputChannelSolo(Byte outputChannelIndex, Byte solo)
        {
            //##### VALIDATE PARAMS     
            if (Connection == null) return -1;

            //##### ENQUEUE
            var outData = GetOutData(Opcode.OUTPUTCHANNEL_SOLO_CMD, new Byte[] { outputChannelIndex, solo });
            // Same shape as the mute command, under OUTPUTCHANNEL_SOLO_CMD.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetOutputChannelBridge(Byte outputChannelIndex, Byte bridge)
        {
            //##### VALIDATE PARAMS              
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            // Acknowledged, so a bridge setting the device refuses comes back as its result byte.
            var outData = GetOutData(Opcode.OUTPUTCHANNEL_BRIDGE_ACKCMD, new Byte[] { outputChannelIndex, bridge });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.OUTPUTCHANNEL_BRIDGE_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetOutputChannelInfo(Byte outputChannelIndex, List<Byte> info)
        {
            // Sends output channel info without waiting. More than 255 entries are cut to 255, and
            // the buffer is 2 + count bytes: channel index, count, info.
            if (Connection == null) return -1;

            Int32 i = 0;
            Int32 rawCount = info.Count;
            if (rawCount > 0xff)
                rawCount = 0xff;//protect inbound string

            Byte[] newData = new Byte[2 + rawCount];
            newData[i] = outputChannelIndex;
            i++;
            newData[i] = (Byte)rawCount;
            i++;


            for (Int32 j = 0; j < rawCount; j++)
            {
                newData[i] = info[j];
                i++;
            }

            //##### ENQUEUE
            var outData = GetOutData(Opcode.OUTPUTCHANNEL_INFO_CMD, newData);
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetOutputChannelIsEnabled(Byte outputChannelIndex, Byte isEnabled)
        {
            //##### VALIDATE PARAMS        
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            // Sends the channel index and enable byte and waits for the acknowledgment.
            var outData = GetOutData(Opcode.OUTPUTCHANNEL_ISENABLED_ACKCMD, new Byte[] { outputChannelIndex, isEnabled });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.OUTPUTCHANNEL_ISENABLED_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }

        //SOURCES

        public Int32 GetSource(Byte sourceIndex, out Byte tagLength, out String tag, out Byte isEnabled, out Byte inputChannelsCount)
        {
            // Decodes a source's UTF-16 tag, enabled flag and input channel count.
            tagLength = 0;
            tag = "";
            isEnabled = 0;
            inputChannelsCount = 0;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.SOURCE_REQ, new byte[] { sourceIndex });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.SOURCE_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            tagLength = retData[i];
            i++;

            tag = Encoding.Unicode.GetString(retData, i, tagLength * 2).TrimEnd('\0');

            i += tagLength * 2;

            isEnabled = retData[i];
            i++;

            inputChannelsCount = retData[i];
            i++;

            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetSourceTag(Byte sourceIndex, Byte tagLength, String tag)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### PROTECT DATA
            if (tag.Length > tagLength) tag = tag.Substring(0, tagLength);//protect inbound string

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            // Fixed-width tag: text cut to tagLength characters, then zero-padded to tagLength × 2
            // bytes.
            newData.Add(sourceIndex);
            newData.Add(tagLength);
            newData.AddRange(Encoding.Unicode.GetBytes(tag));
            for (Int32 i = 0; i < ((tagLength - tag.Length)) * 2; i++)
                newData.Add(0);//pad to be sent

            //##### ENQUEUE
            var outData = GetOutData(Opcode.SOURCE_TAG_CMD, newData.ToArray());
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS   
        public Int32 SetSourceIsEnabled(Byte sourceIndex, Byte isEnabled)
        {
            //##### VALIDATE PARAMS     
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            // Acknowledged enable command; the device's result byte is returned if it is non-zero.
            var outData = GetOutData(Opcode.SOURCE_ISENABLED_ACKCMD, new Byte[] { sourceIndex, isEnabled });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.SOURCE_ISENABLED_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }


        //TRIGGER


        #region Trigger

        public Int32 GetTrigger(out Byte triggerCount, out Byte[] triggerIds)
        {
            // Lists trigger ids; triggerCount is the raw count byte and sizes the id list.
            triggerCount = 0;
            triggerIds = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.TRIGGER_REQ, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.TRIGGER_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            triggerCount = retData[i];
            i++;
            List<byte> triggerIdList = new List<Byte>();
            for (int j = 0; j < triggerCount; j++)
            {
                triggerIdList.Add(retData[i]);
                i++;
            }
            triggerIds = triggerIdList.ToArray();
            return 0;
        }
        //##### Trigger Get Data

        public Int32 GetTriggerData(Byte triggerId, out UInt16 triggerDataLength, out Byte type, out Byte isEnabled, out Byte actionsLength, out Byte[] actions, out Byte currentAction, out Byte actionParamLength, out Byte[] actionParam, out UInt16 releaseTimeInMs, out Byte pinLabelLength, out String pinLabel)
        {
            // Decodes one trigger: a 16-bit data length, type, enabled flag, a count-prefixed
            // action list and the current action. A count-prefixed action parameter list, a 16-bit
            // release time and a UTF-16 pin label follow.
            triggerDataLength = 0;
            type = 0;
            isEnabled = 0;
            actionsLength = 0;
            actions = null;
            currentAction = 0;
            actionParamLength = 0;
            actionParam = null;
            releaseTimeInMs = 0;
            pinLabelLength = 0;
            pinLabel = string.Empty;

            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.TRIGGER_GET_REQ, new byte[] { triggerId });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.TRIGGER_GET_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            int i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            // triggerDataLength is returned to the caller but does not steer the decode; each
            // field below is read by its own count.
            triggerDataLength = (UInt16)((retData[i] << 8) + retData[i + 1]);
            i += 2;

            type = retData[i];
            i++;

            isEnabled = retData[i];
            i++;

            actionsLength = retData[i];
            i++;

            List<Byte> lstActions = new List<byte>();
            for (int j = 0; j < actionsLength; j++)
            {
                lstActions.Add(retData[i]);
                i++;
            }

            actions = lstActions.ToArray();

            currentAction = retData[i];
            i++;

            actionParamLength = retData[i];
            i++;
            List<Byte> actionParamList = new List<Byte>();
            for (int j = 0; j < actionParamLength; j++)
            {
                actionParamList.Add(retData[i]);
                i++;
            }

            actionParam = actionParamList.ToArray();

            // The release time is 16 bits, high byte first: 0x01 0xF4 is 500 ms.
            releaseTimeInMs = (UInt16)((retData[i] << 8) + retData[i + 1]);
            i += 2;

            pinLabelLength = retData[i];
            i++;

            // The pin label length counts characters, so a length of 4 reads 8 bytes.
            pinLabel = Encoding.Unicode.GetString(retData, i, pinLabelLength * 2).TrimEnd('\0');

            i += pinLabelLength * 2;

            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetTriggerData(Byte triggerId, UInt16 triggerDataLength, Byte action, Byte actionParamLen, Byte[] actionParam, UInt16 releaseTimeInMs)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            // Payload: id, the 16-bit data length high byte first, action, parameter length, the
            // parameter bytes, then the 16-bit release time high byte first.
            newData.Add(triggerId);
            newData.Add((Byte)(triggerDataLength >> 8));
            newData.Add((Byte)(triggerDataLength & 0xff));
            newData.Add(action);
            newData.Add(actionParamLen);
            // actionParam is appended whole while actionParamLen is written as given, so the
            // caller keeps the two equal.
            newData.AddRange(actionParam);
            newData.Add((Byte)(releaseTimeInMs >> 8));
            newData.Add((Byte)(releaseTimeInMs & 0xff));

            //##### ENQUEUE
            var outData = GetOutData(Opcode.TRIGGER_SET_CMD, newData.ToArray());
            // Queued without waiting for any answer.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;
            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetTriggerIsEnabled(Byte triggerId, Byte isEnabled)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] arrData;
            // Sends the trigger id and enable byte and waits for the acknowledgment.
            var outData = GetOutData(Opcode.TRIGGER_ISENABLED_ACKCMD, new Byte[] { triggerId, isEnabled });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.TRIGGER_ISENABLED_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }

        #endregion //Trigger



        //ZONES

        public Int32 GetZone(Byte zoneIndex, out Byte tagLength, out String tag, out Byte isEnabled, out Byte minimumVolume, out Byte maximumVolume, out Byte volume, out Byte[] outputChannelsIndexes)
        {
            // Decodes a zone: UTF-16 tag, enabled flag, minimum, maximum and current volume, then
            // a count-prefixed list of output channel indexes.
            tagLength = 0;
            tag = "";
            isEnabled = 0;
            minimumVolume = 0;
            maximumVolume = 0;
            volume = 0;
            outputChannelsIndexes = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.ZONE_REQ, new byte[] { zoneIndex });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.ZONE_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            tagLength = retData[i];
            i++;

            tag = Encoding.Unicode.GetString(retData, i, tagLength * 2).TrimEnd('\0');

            i += tagLength * 2;

            isEnabled = retData[i];
            i++;

            minimumVolume = retData[i];
            i++;
            maximumVolume = retData[i];
            i++;
            volume = retData[i];
            i++;

            var outputsChannelIndexesCount = retData[i];
            i++;

            outputChannelsIndexes = new byte[outputsChannelIndexesCount];
            for (Int32 j = 0; j < outputChannelsIndexes.Length; j++)
            {
                outputChannelsIndexes[j] = retData[i];
                i++;
            }

            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetZoneTag(Byte zoneIndex, Byte tagLength, String tag)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### PROTECT DATA
            if (tag.Length > tagLength) tag = tag.Substring(0, tagLength);//protect inbound string

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            // Fixed-width tag: text cut to tagLength characters, then zero-padded to tagLength × 2
            // bytes.
            newData.Add(zoneIndex);
            newData.Add(tagLength);
            newData.AddRange(Encoding.Unicode.GetBytes(tag));
            for (Int32 i = 0; i < ((tagLength - tag.Length)) * 2; i++)
                newData.Add(0);//pad to be sent

            //##### ENQUEUE
            var outData = GetOutData(Opcode.ZONE_TAG_CMD, newData.ToArray());
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetZoneVolume(Byte zoneIndex, Byte volume)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            var outData = GetOutData(Opcode.ZONE_VOLUME_CMD, new Byte[] { zoneIndex, volume });
            // Zone index and volume, queued without waiting.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }

        //NOTE: GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetZoneOutputChannels(Byte zoneIndex, List<byte> outputChannelRefs)
        {
            //##### VALIDATE PARAMS        
            if (Connection == null) return -1;

            //##### PROTECT PARAMETERS        
            Int32 outputChannelCount = outputChannelRefs.Count;

            // The count goes out in one byte, so lists longer than 255 are cut to their first 255
            // entries.
            if (outputChannelCount > 0xFF)
                outputChannelCount = 0xFF;

            Int32 i = 0;

            //##### BUILD COMMAND PARAMS        
            Byte[] newData = new Byte[2 + (outputChannelCount)];
            newData[i] = zoneIndex;
            i++;
            newData[i] = (Byte)(outputChannelCount);
            i++;

            for (Int32 j = 0; j < outputChannelCount; j++)
            {
                newData[i] = outputChannelRefs[j];
                i++;
            }

            //##### ENQUEUE
            byte[] arrData;
            // Acknowledged, so the device's verdict on the zone membership reaches the caller.
            var outData = GetOutData(Opcode.ZONE_OUTPUTCHANNELS_ACKCMD, newData);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.ZONE_OUTPUTCHANNELS_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            arrData = queueData.InData;
            if (arrData[DATA_POSITION] != 0) return arrData[DATA_POSITION];

            return 0;
        }
    }
}
