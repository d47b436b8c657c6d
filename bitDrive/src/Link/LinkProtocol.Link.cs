using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Link
{
	public partial class LinkProtocol : IDisposable
	{
        /// <summary>
        /// Every public call returns -1 while this is null. The worker thread uses it without a
        /// null check.
        /// </summary>
        public DeviceLink Connection { get; private set; } = null;

        /// <summary>
        /// The pause after each message. The worker reads it for every message, so a change applies
        /// from the next message on.
        /// </summary>
        public Byte DeviceLinkDelayInMs { get; set; } = DataModels.CDevice.DEFAULT_DEVICELINKDELAYINMS;

        #region Instantiation

        public LinkProtocol(DeviceLink connection)
        {
            // Starts the worker thread immediately. It is a foreground thread, so the process
            // keeps running until Dispose stops it.
            Connection = connection;

            disposedValue = false; //to detect redundant calls

            //Queue initialization
            IsSynchronizing = false;

            queue = new ConcurrentQueue<QueueData>();

            queueManagerClose = new AutoResetEvent(false);
            // The queue starts empty: queueNotEmpty is unsignalled and queueNotFull is signalled.
            queueNotEmpty = new ManualResetEvent(false);
            queueNotFull = new ManualResetEvent(true);

            queueManager = new Thread(QueueManagerWorker);
            queueManager.Start();
        }

        #endregion //Instantiation


        #region Queue Manager
        //QUEUE MANAGER   
        private Thread queueManager;
        private ConcurrentQueue<QueueData> queue;
        private AutoResetEvent queueManagerClose;
        private ManualResetEvent queueNotEmpty;
        private ManualResetEvent queueNotFull;

        /// <summary>
        /// At this count EnqueueMessage blocks callers until the worker has taken an item.
        /// </summary>
        private const Int32 QUEUE_COUNT_MAX = 100;

        /// <summary>
        /// WaitAny reports the lowest signalled index, so a close request (index 0) wins over
        /// pending messages, which stay unsent. Their error signal is set, so no caller of a
        /// request waits for an answer that will not come.
        /// </summary>
        private void QueueManagerWorker(object obj)
        {
            //Leave this loop when "queueManagerClose" is signaled.
            //The "queueNotEmpty" exists only to be waited on, it doesn't need to be signaled.
            while(WaitHandle.WaitAny(new WaitHandle[] {queueManagerClose, queueNotEmpty }) >0)
            {
                //The queueNotEmpty event has, signaled at least one time and we don't care how many times.
                //We drain the queue until it empty.
                QueueData queueData = null;
                if (queue.TryDequeue(out queueData))
                {
                    // Requests signal ready or error depending on the answer. Commands signal only
                    // on a send error, never ready.
                    if (queueData.IsRequest)
                    {
                        if (Connection.SendAndReceive(queueData.OutData, out queueData.InData, queueData.TimeoutInMs) == 0)
                            queueData.InDataReady.Set();
                        else
                            queueData.InDataError.Set();
                    }
                    else
                    {
                        if (Connection.Send(queueData.OutData, queueData.TimeoutInMs) != 0)
                            queueData.InDataError.Set();
                    }

                    //introduce a delay to be sure the Device has processed the command
                    Thread.Sleep(DeviceLinkDelayInMs);

                    //Update the queueNotEmpty and queueNotFull event
                    System.Threading.Monitor.Enter(queue);

                    // Checked under the lock EnqueueMessage also holds. A message added
                    // concurrently therefore cannot be left in the queue with queueNotEmpty reset.
                    if (queue.IsEmpty)
                    {
                        queueNotEmpty.Reset();
                    }

                    if (queue.Count < QUEUE_COUNT_MAX)
                    {
                        queueNotFull.Set();
                    }

                    System.Threading.Monitor.Exit(queue);

                }
            }
            while (queue.TryDequeue(out QueueData unsent))
            {
                unsent.InDataError.Set();
            }
            System.Console.WriteLine("QueueManagerWorker finished");
        }

        /// <summary>
        /// Blocks with no timeout while the queue holds QUEUE_COUNT_MAX items. queueNotEmpty is set
        /// under the lock, so the worker sees the new item.
        /// </summary>
        public bool EnqueueMessage(QueueData queueData)
        {
            //Wait until the queue not full.
            if (WaitHandle.WaitAny(new WaitHandle[] { queueNotFull }) == 0)
            {
                //Prevent queue manipulation by other thread until it is safe to continue.
                System.Threading.Monitor.Enter(queue);

                //The queue is ready to receive another message - Enqueue it.
                queue.Enqueue(queueData);

                //Since we have something in the queue, we can now signal the queueNotEmpty.
                queueNotEmpty.Set();

                //reset the queueNotFull and signal the queueManager event if needed
                if (queue.Count>=QUEUE_COUNT_MAX)
                {
                    // Once full, only the worker sets this again after it dequeues.
                    queueNotFull.Reset();
                }

                System.Threading.Monitor.Exit(queue);

                return true;
            }
            return false;
        }
        /// <summary>
        /// An integer percentage, truncated: 37 queued items give 37, and 100 give 100.
        /// </summary>
        public int GetQueueFillPercentage()
        {
            System.Threading.Monitor.Enter(queue);
            int q_count = queue.Count;
            System.Threading.Monitor.Exit(queue);
            return (q_count * 100) / QUEUE_COUNT_MAX;
        }

        #endregion //Queue Manager


        #region Check Data and Make Out Data
        //##### CHECK DATA AND MAKE OUT DATA

        public static Int32 CheckDataIntegrity(Byte[] data)
        {
            //check packet size
            UInt16 dataSize = (UInt16)((data[LENGTH_POSITION] << 8) + data[LENGTH_POSITION + 1]);
            // The length field counts only the payload. A length of 3 needs a 9-byte frame.
            if (data.Length != dataSize + OVERHEAD_SIZE) return -1;

            // A 16-bit sum of the header and payload bytes. It wraps past 0xFFFF.
            UInt16 checkSum = 0;
            for (Int32 i = 0; i < dataSize + HEAD_SIZE; i++)
            {
                checkSum += (UInt16)data[i];
            }

            UInt16 checkSumReceived = (UInt16)((data[DATA_POSITION + dataSize] << 8) + data[DATA_POSITION + dataSize + 1]);

            if (checkSumReceived != checkSum) return -2;
            else return 0;
        }

        /// <summary>
        /// Returns -1 for null, -2 for a frame shorter than an empty-payload frame, -3 when it is
        /// not the answer to this opcode, and -4 for a size or checksum mismatch.
        /// </summary>
        public Int32 CheckMessage(Opcode opcode, Byte[] data)
        {
            if (data == null) return -1;
            if (data.Length < OVERHEAD_SIZE) return -2;

            // The answer opcode is the request opcode plus 1, so 1 is subtracted before comparing.
            Opcode opCodeReceived = (Opcode)((data[OPCODE_POSITION] << 8) + data[OPCODE_POSITION + 1] - 1);
            if (opcode != opCodeReceived) return -3;

            int ret = CheckDataIntegrity(data);
            if (ret != 0) return -4;

            return 0;
        }

        /// <summary>
        /// Null data gives an empty payload. For DEVICE_REQ the checksum is then 0x81 + 0x00 + 0x00
        /// + 0x00 = 0x0081.
        /// </summary>
        public Byte[] GetOutData(Opcode opcode, Byte[] data)
        {

            //check out data length
            int i = 0;

            int dataSize = 0;
            if (data != null) dataSize = data.Length;

            Byte[] outData = new Byte[dataSize + OVERHEAD_SIZE];

            UInt16 checkSum = 0;
            //add opcode word
            outData[i] = DataModels.EndianBitConverter.GetBytes((UInt16)opcode)[1];
            checkSum += outData[i];
            i++;

            // Index 1 is written before index 0. Incoming words are read high byte first by
            // CheckDataIntegrity.
            outData[i] = DataModels.EndianBitConverter.GetBytes((UInt16)opcode)[0];
            checkSum += outData[i];
            i++;

            //add length word
            outData[i] = DataModels.EndianBitConverter.GetBytes(dataSize)[1];
            checkSum += outData[i];
            i++;

            outData[i] = DataModels.EndianBitConverter.GetBytes(dataSize)[0];
            checkSum += outData[i];
            i++;

            //add data
            for (int j = 0; j < dataSize; j++)
            {
                outData[i] = data[j];
                checkSum += outData[i];
                i++;
            }

            // The checksum is added after the loop, so its own bytes are not summed.
            outData[i] = DataModels.EndianBitConverter.GetBytes(checkSum)[1];
            i++;

            outData[i] = DataModels.EndianBitConverter.GetBytes(checkSum)[0];
            i++;

            return outData;
        }
        #endregion //Check Data and Make Out Data

        #region IDisposable Support

        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // DISPOSE MANAGED STATE (MANAGED OBJECTS).
                    queueManagerClose.Set();

                    // Blocks until the worker finishes its current transfer and the delay that
                    // follows it.
                    queueManager.Join();

                    // After disposal the queue and events are null.
                    queue = null;

                    queueManagerClose = null;
                    queueNotEmpty = null;
                    queueNotFull = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion //IDisposable Support
    }
}
