/*
 * Reads and writes one level byte per memory and output channel. GetLevel sends a two-index
 * request and decodes a single byte from the answer, while SetLevel queues a three-byte command
 * and returns without waiting for any reply.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Link
{
	public partial class LinkProtocol : IDisposable
	{
        public Int32 GetLevel(Byte memoryIndex, Byte outputChannelIndex, out Byte level)
        {
            level = 0;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.LEVEL_REQ, new byte[] { memoryIndex, outputChannelIndex });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.LEVEL_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            // The level is the single byte after the result byte.
            level = retData[i];
            i++;

            return 0;
        }

        // NOTE GENERAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetLevel(Byte memoryIndex, Byte outputChannelIndex, Byte level)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            var outData = GetOutData(Opcode.LEVEL_CMD, new byte[] { memoryIndex, outputChannelIndex, level });
            // Queued without a wait, so 0 means only that the frame entered the queue.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;

            return 0;
        }
    }
}
