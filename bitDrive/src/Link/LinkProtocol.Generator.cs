/*
 * Lists the device's generators, reads and writes each generator's raw data block and toggles
 * generators on and off. It uses the same build-frame, enqueue, wait and check sequence as the
 * other LinkProtocol parts. The data block is opaque here: GetGeneratorData returns it as bytes
 * behind a 16-bit length, and SetGeneratorData sends it in the same shape without waiting for any
 * answer. SetGeneratorIsEnabled is the only setter here whose outcome comes back to the caller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Link
{
	public partial class LinkProtocol : IDisposable
	{
        /// <summary>
        /// Returns the generator ids in the order the device lists them; on success generatorCount
        /// is the answer's count byte and equals generatorIds.Length.
        /// </summary>
        public Int32 GetGenerator(out Byte generatorCount, out Byte[] generatorIds)
        {
            generatorCount = 0;
            generatorIds = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.GENERATOR_REQ, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.GENERATOR_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            // A non-zero device result is returned unchanged, with generatorIds still null and
            // generatorCount 0.
            if (retData[i] != 0) return retData[i];
            i++;


            generatorCount = retData[i];
            i++;
            List<Byte> generatorIdList = new List<Byte>();
            for (Int32 j = 0; j < generatorCount; j++)
            {
                generatorIdList.Add(retData[i]);
                i++;
            }

            generatorIds = generatorIdList.ToArray();

            return 0;
        }

        //##### Generator Get Data

        public Int32 GetGeneratorData(Byte generatorId, out UInt16 generatorDataLength, out Byte[] generatorData)
        {
            generatorDataLength = 0;
            generatorData = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.GENERATOR_GET_REQ, new byte[] { generatorId });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.GENERATOR_GET_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            // The data length is 16 bits, high byte first: 0x01 0x2C means 300 data bytes follow.
            generatorDataLength = (UInt16)((retData[i] << 8) + retData[i + 1]);
            i += 2;
            List<Byte> generatorDataList = new List<Byte>();
            for (Int32 j = 0; j < generatorDataLength; j++)
            {
                generatorDataList.Add(retData[i]);
                i++;
            }

            generatorData = generatorDataList.ToArray();

            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetGeneratorData(Byte generatorId, UInt16 generatorDataLength, Byte[] generatorData)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            // The payload is the id, the length high byte then low byte, then every byte of
            // generatorData. The length field comes from generatorDataLength, not from the array,
            // so the caller keeps the two equal.
            newData.Add(generatorId);
            newData.Add((Byte)(generatorDataLength >> 8));
            newData.Add((Byte)(generatorDataLength & 0xff));
            newData.AddRange(generatorData);

            //##### ENQUEUE
            var outData = GetOutData(Opcode.GENERATOR_SET_CMD, newData.ToArray());
            // Not waited on: the method returns 0 once the frame is queued, and a later send
            // failure only sets an error signal that nobody reads.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;
            return 0;
        }

        /// <summary>
        /// Sends the generator id and enable byte, waits for the acknowledgment and returns the
        /// device's result byte if it is non-zero.
        /// </summary>
        public Int32 SetGeneratorIsEnabled(Byte generatorId, Byte isEnabled)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.GENERATOR_ISENABLED_ACKCMD, new byte[] { generatorId, isEnabled });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.GENERATOR_ISENABLED_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            retData = queueData.InData;
            if (retData[DATA_POSITION] != 0) return retData[DATA_POSITION];

            return 0;
        }
    }
}
