using System;
using UsbLink;

namespace Link
{
    /// <summary>
    /// The link to a device on USB HID, through the UsbLink library: a frame goes out as an output
    /// report and its answer comes back as an input report.
    /// </summary>
    public class UsbDeviceLink : DeviceLink
    {
        public const UInt16 TELRETOR_VID = 0x1209;
        /// <summary>
        /// A device is kept when its product id, masked with QUALENIA_AF_BIT_PID_MASK_DONT_CARE_BIT, equals this.
        /// </summary>
        public const UInt16 QUALENIA_AF_BIT_PID_MASK = 0xAF00;
        public const UInt16 QUALENIA_AF_BIT_PID_MASK_DONT_CARE_BIT = 0xFF00;

        private UsbHidLink hidLink;
        private string address;

        public override event DeviceLinkEventHandler DeviceLinkEvent;
        public override bool IsOpen { get { return hidLink != null && hidLink.IsOpen; } }
        public override string Address { get { return address; } }

        public UsbDeviceLink()
        {
            hidLink = null;
            address = "";
        }

        /// <summary>
        /// address is the HID device path. 0, or -1 when the device can't be opened.
        /// </summary>
        public override int OpenDevice(string address)
        {
            if (IsOpen) CloseDevice();

            UsbHidLink link = new UsbHidLink();
            if (link.Open(address) != 0) return -1;

            hidLink = link;
            this.address = address;
            DeviceLinkEvent?.Invoke(this, DeviceLinkEventCode.DeviceOpened);
            return 0;
        }

        /// <summary>
        /// The path alone identifies the device, so deviceUID is not used.
        /// </summary>
        public override int OpenDevice(string address, string deviceUID)
        {
            return OpenDevice(address);
        }

        public override int CloseDevice()
        {
            if (hidLink != null)
            {
                hidLink.Close();
                hidLink = null;
                address = "";
                DeviceLinkEvent?.Invoke(this, DeviceLinkEventCode.DeviceClosed);
            }
            return 0;
        }

        public override int Send(byte[] outData, int timeoutInMs)
        {
            if (!IsOpen) return -1;
            return hidLink.Write(new ByteArray(outData));
        }

        public override int SendAndReceive(byte[] outData, out byte[] inData, int timeoutInMs)
        {
            inData = null;
            if (!IsOpen) return -1;
            if (hidLink.Write(new ByteArray(outData)) != 0) return -1;

            ByteArray report;
            if (hidLink.Read(out report, timeoutInMs) != 0) return -1;
            inData = report.GetArray();
            return 0;
        }
    }
}
