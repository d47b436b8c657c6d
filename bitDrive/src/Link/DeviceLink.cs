/*
 * Defines the contract for a transport that opens a device by address, sends bytes, optionally
 * waits for a reply within a timeout, and raises link events. GetQuery serializes a CDevice into
 * the same field layout that DeviceInfo decodes, without its 4-byte prefix. QueueData carries one
 * outgoing buffer, a slot for the reply, a timeout and two signals for waiting on the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using DataModels;

namespace Link
{
    public abstract class DeviceLink
    {
        public abstract int OpenDevice(String address);
        public abstract int OpenDevice(String address, String deviceUID);
        public abstract int CloseDevice();
        public abstract bool IsOpen { get; }

        public abstract int Send(byte[] outData, int timeoutInMs);
        public abstract int SendAndReceive(byte[] outData, out byte[] inData, int timeoutInMs);

        public abstract String Address { get; }

        public abstract event DeviceLinkEventHandler DeviceLinkEvent;

        public static byte[] GetQuery(CDevice device)
        {
            List<byte> queryBytes = new List<byte>();
            queryBytes.AddRange(Encoding.UTF8.GetBytes(device.ProductCode));
            queryBytes.Add(device.TagLength);
            queryBytes.AddRange(Encoding.Unicode.GetBytes(device.Tag));

            // Pads the tag to TagLength characters with two zero bytes per missing character,
            // matching the UTF-16 width. For example, TagLength 10 with a 6-character tag adds 8
            // zero bytes.
            for (int i = 0; i < device.TagLength - device.Tag.Length; i++)
            {
                queryBytes.Add(0x00);
                queryBytes.Add(0x00);
            }

            queryBytes.Add(device.HardwareRevision);
            queryBytes.AddRange(Encoding.UTF8.GetBytes(device.UniqueDeviceIdentifier));

            // Adds one zero byte per character short of 32. The count uses character length, so it
            // equals the byte count only when every character encodes to a single UTF-8 byte.
            for (int i = 0; i < 32 - device.UniqueDeviceIdentifier.Length; i++)
            {
                queryBytes.Add(0x00);
            }

            // Convert.ToByte throws OverflowException for any part outside 0 to 255. That includes
            // the -1 that a Version reports for an unset Build or Revision.
            queryBytes.Add(Convert.ToByte(device.FirmwareVersion.Major));
            queryBytes.Add(Convert.ToByte(device.FirmwareVersion.Minor));
            queryBytes.Add(Convert.ToByte(device.FirmwareVersion.Build));
            queryBytes.Add(Convert.ToByte(device.FirmwareVersion.Revision));

            return queryBytes.ToArray();
        }
    }

    public class QueueData
    {
        private const int DEFAULT_TIMEOUT_IN_MS = 20000;

        public byte[] OutData;
        public byte[] InData;
        public int TimeoutInMs;

        public bool IsRequest { get; private set; }
        /// <summary>
        /// Both events start unsignaled. Each Set releases one waiting thread and then resets
        /// automatically.
        /// </summary>
        public AutoResetEvent InDataReady = new AutoResetEvent(false);
        public AutoResetEvent InDataError = new AutoResetEvent(false);

        public QueueData(byte[] outData)
        {
            this.OutData = outData;
            this.InData = null;
            this.IsRequest = false;
            this.TimeoutInMs = DEFAULT_TIMEOUT_IN_MS;
        }

        public QueueData(byte[] outData, bool isRequest)
        {
            this.OutData = outData;
            this.InData = null;
            this.IsRequest = isRequest;
            this.TimeoutInMs = DEFAULT_TIMEOUT_IN_MS;
        }

        public QueueData(byte[] outData, bool isRequest, int timeoutInMs)
        {
            this.OutData = outData;
            this.InData = null;
            this.IsRequest = isRequest;
            this.TimeoutInMs = timeoutInMs;
        }
    }
}
