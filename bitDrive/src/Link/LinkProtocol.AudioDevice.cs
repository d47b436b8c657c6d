/*
 * Queries and sets the audio device and its monitor probes over the link. Each method builds a
 * payload, frames it with GetOutData and passes it to EnqueueMessage for the queue worker. It then
 * blocks on the QueueData's ready or error signal, checks the answer with CheckMessage and walks
 * the payload with a running index. Negative results are local failures, a positive result is the
 * device's own result byte, and 0 is success. GetAudioDeviceMonitorProbe takes a monitor channel
 * array, such as the one GetAudioDeviceMonitor returns, and pairs its entries with the probe rows
 * by position.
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

        /// <summary>
        /// Reads the device identifier string, the sampling frequency, the sample size and the
        /// recording and playing channel counts. It returns -1 without a Connection and -2 if
        /// EnqueueMessage reports the frame was not queued. It returns -3 when the worker sets
        /// InDataError instead of delivering an answer, and -4 when CheckMessage rejects the
        /// answer. A non-zero device result byte is returned as is, and 0 is returned after a full
        /// decode.
        /// </summary>
        public Int32 GetAudioDevice(out String audioDeviceId, out UInt32 samplingFrequency, out Byte sampleSize, out Byte recordingChannelsCount, out Byte playingChannelsCount)
        {
            // The out values are set before any check, so every early return leaves them at these
            // defaults.
            audioDeviceId = "";
            samplingFrequency = 0;
            sampleSize = 0;
            recordingChannelsCount = 0;
            playingChannelsCount = 0;

            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            // A request with no payload: GetOutData treats null as zero length and builds only the
            // 4-byte head and 2-byte checksum.
            var outData = GetOutData(Opcode.AUDIODEVICE_REQ, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            // WaitAny reports index 0 only for InDataReady; index 1 means the worker set
            // InDataError after a failed send/receive or on shutdown with the frame still unsent.
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            // CheckMessage expects the answer opcode to be the request opcode plus one, so 0xa000
            // must come back as 0xa001, and it also checks total size and checksum.
            int retCheckDataIntegrity = CheckMessage(Opcode.AUDIODEVICE_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            // The first payload byte is the device's result; a non-zero value becomes the return
            // code and the out values keep their defaults.
            if (retData[i] != 0) return retData[i];
            i++;

            // The identifier length counts UTF-16 characters, so the text spans twice as many
            // bytes.
            var audioDeviceIdLength = retData[i];
            i++;
            // A length of 5 reads 10 bytes; trailing zero padding is trimmed off.
            audioDeviceId = Encoding.Unicode.GetString(retData, i, audioDeviceIdLength * 2).TrimEnd('\0');

            i += audioDeviceIdLength * 2;

            // The frequency is a 24-bit value sent high byte first: bytes 0x00 0xBB 0x80 give
            // 48000.
            samplingFrequency = ((UInt32)retData[i] << 16) + ((UInt32)retData[i + 1] << 8) + retData[i + 2];

            i += 3;

            sampleSize = retData[i];

            i += 1;

            recordingChannelsCount = retData[i];

            i += 1;

            playingChannelsCount = retData[i];

            i += 1;

            return 0;
        }

        /// <summary>
        /// Returns a flat list of monitor test points and the monitor channels. Test points come
        /// first from per-memory groups, each expanded to one entry per channel carrying that
        /// group's memory reference. Source inputs follow and get a memory reference of 0. Example:
        /// one group with reference 2 and channels 5 and 6, then one source input 3, gives (2,5),
        /// (2,6), (0,3).
        /// </summary>
        public Int32 GetAudioDeviceMonitor(out DataModels.CAudioDeviceMonitorTestPoint[] testPoints, out DataModels.CAudioDeviceMonitorChannel[] monitorChannels)
        {
            testPoints = null;
            monitorChannels = null;

            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.AUDIODEVICE_MONITOR_REQ, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.AUDIODEVICE_MONITOR_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            List<DataModels.CAudioDeviceMonitorTestPoint> testPointList = new List<DataModels.CAudioDeviceMonitorTestPoint>();

            // Number of memory groups; each group carries its own reference byte and channel count
            // byte before its channel bytes.
            var memoryCount = retData[i];
            i++;
            for (Int32 j = 0; j < memoryCount; j++)
            {
                var memoryRef = retData[i];
                i++;
                var channelCount = retData[i];
                i++;
                for (Int32 k = 0; k < channelCount; k++)
                {
                    testPointList.Add(new DataModels.CAudioDeviceMonitorTestPoint(memoryRef, retData[i]));
                    i++;
                }
            }

            // Source inputs follow the last memory group and have no reference byte of their own.
            var sourceInputCount = retData[i];
            i++;
            for (Int32 j = 0; j < sourceInputCount; j++)
            {
                testPointList.Add(new DataModels.CAudioDeviceMonitorTestPoint(0, retData[i])); //sourceref = 0
                i++;
            }

            var monitorChannelCount = retData[i];
            i++;

            List<DataModels.CAudioDeviceMonitorChannel> monitorChannelList = new List<DataModels.CAudioDeviceMonitorChannel>();
            for (Int32 k = 0; k < monitorChannelCount; k++)
            {
                monitorChannelList.Add(new DataModels.CAudioDeviceMonitorChannel(retData[i]));
                i++;
            }
            // Both arrays are published only here, so any earlier return leaves both outputs null.
            testPoints = testPointList.ToArray();
            monitorChannels = monitorChannelList.ToArray();

            return 0;
        }

        /// <summary>
        /// Reads one row of float samples per monitor channel. The header gives a sample count and
        /// a channel count, and each row holds sampleCount 4-byte floats, so 2 channels of 4
        /// samples take 32 bytes. Row j is labelled with monitorChannels[j].MonitorChannelRef. The
        /// caller's array must therefore hold at least as many entries as the device reports, in
        /// the device's order.
        /// </summary>
        public Int32 GetAudioDeviceMonitorProbe(DataModels.CAudioDeviceMonitorChannel[] monitorChannels, out DataModels.CAudioDeviceMonitorProbe[] probes)
        {
            probes = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            // The request itself has no payload; the monitorChannels argument is used only to
            // label the decoded rows.
            var outData = GetOutData(Opcode.AUDIODEVICE_MONITOR_PROBE_REQ, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.AUDIODEVICE_MONITOR_PROBE_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            var sampleCount = retData[i];
            i++;

            var monitorChannelCount = retData[i];
            i++;

            probes = new DataModels.CAudioDeviceMonitorProbe[monitorChannelCount];
            for (Int32 j = 0; j < monitorChannelCount; j++)
            {
                float[] probeValues = new float[sampleCount];
                for (Int32 k = 0; k < sampleCount; k++)
                {
                    probeValues[k] = DataModels.EndianBitConverter.ToSingle(retData, i);
                    i += 4;
                }
                probes[j] = new DataModels.CAudioDeviceMonitorProbe(monitorChannels[j].MonitorChannelRef, probeValues);
            }

            return 0;
        }

        /// <summary>
        /// Sends send values for one monitor channel and waits for the device's acknowledgment. The
        /// payload is the channel id, sendCount, then sendCount 4-byte floats taken from sends, so
        /// sends must hold at least sendCount values. Three sends make a 2 + 12 = 14 byte payload.
        /// </summary>
        public Int32 SetAudioDeviceMonitorProbe(byte monitorChannelId, byte sendCount, float[] sends)
        {
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            newData.Add(monitorChannelId);
            newData.Add(sendCount);
            for (Int32 i = 0; i < sendCount; i++)
                newData.AddRange(DataModels.EndianBitConverter.GetBytes(sends[i]));

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.AUDIODEVICE_MONITOR_PROBE_ACKCMD, newData.ToArray());
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.AUDIODEVICE_MONITOR_PROBE_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            retData = queueData.InData;
            // Only the result byte of the acknowledgment is read; nothing else is decoded.
            if (retData[DATA_POSITION] != 0) return retData[DATA_POSITION];

            return 0;
        }
    }
}
