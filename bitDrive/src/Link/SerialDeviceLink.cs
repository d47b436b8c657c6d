/*
 * Talks to a device over a serial port with fixed settings of 115200 baud, 8 data bits, no parity,
 * one stop bit and no handshake. OpenDevice must succeed before Send or SendAndReceive, which
 * return -1 while the port is closed; the methods report port failures as -1 instead of throwing.
 * Opening and closing raise DeviceLinkEvent.
 */
using System.IO.Ports;
using System.Text;

namespace Link
{
    /// <summary>
    /// The link to a device on a serial port: each frame is written as it is and the answer frame
    /// is read back by its length field.
    /// </summary>
    public class SerialDeviceLink : DeviceLink
    {
        public const int BAUDRATE = 115200;
        public const int DATABITS = 8;
        public const Parity PARITY = Parity.None;
        public const StopBits STOPBITS = StopBits.One;
        public const Handshake HANDSHAKE = Handshake.None;
        public static readonly Encoding ENCODING = Encoding.ASCII;

        private SerialPort port;

        public override event DeviceLinkEventHandler DeviceLinkEvent;
        public override bool IsOpen { get { return port != null && port.IsOpen; } }
        public override string Address { get { return port?.PortName; } }

        public SerialDeviceLink()
        {
            port = null;
        }

        /// <summary>
        /// address is the port name (COM3, /dev/ttyUSB0). 0, or -1 when the port can't be opened.
        /// </summary>
        public override int OpenDevice(string address)
        {
            try
            {
                // Opening again first closes the current port, which raises DeviceClosed before
                // the new DeviceOpened.
                if (IsOpen) CloseDevice();

                port = new SerialPort(address, BAUDRATE, PARITY, DATABITS, STOPBITS);
                port.Handshake = HANDSHAKE;
                port.Encoding = ENCODING;
                port.Open();
                // Bytes the device sent before the port was opened are dropped, so they can't be
                // taken for an answer.
                port.DiscardInBuffer();
            }
            catch
            {
                // Any failure, such as a wrong or busy port name, leaves no port, so IsOpen is
                // false.
                port = null;
                return -1;
            }

            // Raised outside the try, so an exception from a handler reaches the caller instead of
            // becoming -1.
            DeviceLinkEvent?.Invoke(this, DeviceLinkEventCode.DeviceOpened);
            return 0;
        }

        /// <summary>
        /// The port alone identifies the device, so deviceUID is not used.
        /// </summary>
        public override int OpenDevice(string address, string deviceUID)
        {
            return OpenDevice(address);
        }

        public override int CloseDevice()
        {
            try
            {
                // Closing with no port open returns 0 and raises no event.
                if (port != null)
                {
                    port.Close();
                    port.Dispose();
                    port = null;
                    DeviceLinkEvent?.Invoke(this, DeviceLinkEventCode.DeviceClosed);
                }
            }
            catch
            {
                return -1;
            }
            return 0;
        }

        public override int Send(byte[] outData, int timeoutInMs)
        {
            if (!IsOpen) return -1;
            try
            {
                port.WriteTimeout = timeoutInMs;
                port.Write(outData, 0, outData.Length);
            }
            catch
            {
                return -1;
            }
            return 0;
        }

        public override int SendAndReceive(byte[] outData, out byte[] inData, int timeoutInMs)
        {
            inData = null;
            if (!IsOpen) return -1;
            try
            {
                // Leftover input is dropped before writing so the frame read next is the answer to
                // this request.
                port.DiscardInBuffer();
                port.WriteTimeout = timeoutInMs;
                port.Write(outData, 0, outData.Length);
            }
            catch
            {
                return -1;
            }
            return SerialLink.ReadFrame(port, DeviceInfo.RX_BUFFER_SIZE, timeoutInMs, out inData);
        }
    }
}
