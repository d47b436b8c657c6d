/*
 * Lists the device's wizards and reads or writes each wizard's opaque data block, either whole or
 * one field at a time. Requests wait for the answer and decode it with a running index.
 * SetWizardData returns once queued, while SetWizardField waits for the device's acknowledgment.
 * Lengths and offsets travel as 16-bit values, high byte first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Link
{
	public partial class LinkProtocol : IDisposable
	{
        //##### Wizard Management

        //Get the list of the Ids of the Wizard
        public Int32 GetWizard(out Byte wizardCount, out Byte[] wizardIds)
        {
            // Returns the wizard ids in the order the device lists them; on success wizardCount
            // equals wizardIds.Length.
            wizardCount = 0;
            wizardIds = null;
            //##### VALIDATE PARAMS

            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.WIZARD_REQ, null);
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.WIZARD_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            wizardCount = retData[i];
            i++;
            List<byte> wizardIdList = new List<Byte>();
            for (int j = 0; j < wizardCount; j++)
            {
                wizardIdList.Add(retData[i]);
                i++;
            }
            wizardIds = wizardIdList.ToArray();
            return 0;
        }

        //##### Wizard Get Data

        public Int32 GetWizardData(Byte wizardId, out UInt16 wizardDataLength, out Byte[] wizardData)
        {
            // Returns one wizard's data block; the out values stay at 0 and null after any
            // failure.
            wizardDataLength = 0;
            wizardData = null;
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### ENQUEUE
            byte[] retData;
            var outData = GetOutData(Opcode.WIZARD_GET_REQ, new byte[] { wizardId });
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            retData = queueData.InData;

            int retCheckDataIntegrity = CheckMessage(Opcode.WIZARD_GET_REQ, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            var i = DATA_POSITION;

            if (retData[i] != 0) return retData[i];
            i++;

            // High byte first: 0x02 0x00 means 512 data bytes follow.
            wizardDataLength = (UInt16)((retData[i] << 8) + retData[i + 1]);
            i += 2;
            List<Byte> wizardDataList = new List<Byte>();
            for (int j = 0; j < wizardDataLength; j++)
            {
                wizardDataList.Add(retData[i]);
                i++;
            }

            wizardData = wizardDataList.ToArray();

            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetWizardData(Byte wizardId, UInt16 wizardDataLength, Byte[] wizardData)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            // Payload: id, the length high and low bytes, then all of wizardData. The length is
            // written as given, so the caller keeps it equal to the array length.
            newData.Add(wizardId);
            newData.Add((Byte)(wizardDataLength >> 8));
            newData.Add((Byte)(wizardDataLength & 0xff));
            newData.AddRange(wizardData);

            //##### ENQUEUE
            var outData = GetOutData(Opcode.WIZARD_SET_CMD, newData.ToArray());
            // Not acknowledged; returns 0 once the frame is queued.
            QueueData queueData = new QueueData(outData);
            if (!EnqueueMessage(queueData)) return -2;
            return 0;
        }

        // NOTE GENERICAL ANSWERS ARE SENT ON SUCCESS
        public Int32 SetWizardField(Byte wizardId, UInt16 offset, UInt16 wizardDataLength, Byte[] wizardData)
        {
            //##### VALIDATE PARAMS
            if (Connection == null) return -1;

            //##### BUILD COMMAND PARAMS
            List<Byte> newData = new List<Byte>();
            // Writes part of a wizard block: the id, a 16-bit offset and a 16-bit length, both
            // high byte first, then the data. Offset 0x0010 with 4 bytes gives a 9-byte payload.
            newData.Add(wizardId);
            newData.Add((Byte)(offset >> 8));
            newData.Add((Byte)(offset & 0xff));
            newData.Add((Byte)(wizardDataLength >> 8));
            newData.Add((Byte)(wizardDataLength & 0xff));
            newData.AddRange(wizardData);

            //##### ENQUEUE
            byte[] retData;
            // Unlike SetWizardData, this waits for the acknowledgment and returns the device's
            // result byte if it is non-zero.
            var outData = GetOutData(Opcode.WIZARD_SET_FIELD_ACKCMD, newData.ToArray());
            QueueData queueData = new QueueData(outData, true);
            if (!EnqueueMessage(queueData)) return -2;

            // Wait for answer
            int waitReturn = WaitHandle.WaitAny(new WaitHandle[] { queueData.InDataReady, queueData.InDataError });
            if (waitReturn != 0) return -3;

            //##### CHECK INDATA
            int retCheckDataIntegrity = CheckMessage(Opcode.WIZARD_SET_FIELD_ACKCMD, queueData.InData);
            if (retCheckDataIntegrity != 0) return -4;

            //##### DECODE DATA
            retData = queueData.InData;
            if (retData[DATA_POSITION] != 0) return retData[DATA_POSITION];

            return 0;
        }
    }
}
