using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace Link
{
    /// <summary>
    /// Finds devices on the serial ports and reads the link's frames from a port.
    /// </summary>
    public static class SerialLink
    {
        /// <summary>
        /// How long each port is given to answer the query.
        /// </summary>
        public const int QUERY_TIMEOUT_IN_MS = 500;

        /// <summary>
        /// Sends the query on every serial port and keeps the ports that answer with a valid frame of at
        /// most manifestSize bytes. Ports that can't be opened or don't answer are skipped.
        /// </summary>
        public static DeviceManifest[] GetAvailableDeviceList(byte[] query, int manifestSize, int baudRate, int dataBits, Parity parity, StopBits stopBits, Handshake handshake, Encoding encoding)
        {
            List<DeviceManifest> availableDeviceList = new List<DeviceManifest>();

            foreach (string portName in SerialPort.GetPortNames())
            {
                try
                {
                    using (SerialPort port = new SerialPort(portName, baudRate, parity, dataBits, stopBits))
                    {
                        port.Handshake = handshake;
                        port.Encoding = encoding;
                        port.Open();
                        port.DiscardInBuffer();
                        port.Write(query, 0, query.Length);

                        byte[] manifest;
                        if (ReadFrame(port, manifestSize, QUERY_TIMEOUT_IN_MS, out manifest) == 0)
                        {
                            availableDeviceList.Add(new DeviceManifest(portName, manifest));
                        }
                        port.Close();
                    }
                }
                catch
                {
                }
            }

            return availableDeviceList.ToArray();
        }

        /// <summary>
        /// Reads one frame (opcode, length, payload, checksum): 0, -1 on timeout or a closed port, -2 when
        /// the frame is longer than maxSize or its checksum is wrong.
        /// </summary>
        internal static int ReadFrame(SerialPort port, int maxSize, int timeoutInMs, out byte[] frame)
        {
            frame = null;
            try
            {
                port.ReadTimeout = timeoutInMs;

                byte[] head = new byte[LinkProtocol.HEAD_SIZE];
                Read(port, head, 0, head.Length);

                int dataSize = (head[LinkProtocol.LENGTH_POSITION] << 8) + head[LinkProtocol.LENGTH_POSITION + 1];
                if (dataSize + LinkProtocol.OVERHEAD_SIZE > maxSize) return -2;

                byte[] data = new byte[dataSize + LinkProtocol.OVERHEAD_SIZE];
                Array.Copy(head, data, head.Length);
                Read(port, data, head.Length, data.Length - head.Length);

                if (LinkProtocol.CheckDataIntegrity(data) != 0) return -2;

                frame = data;
                return 0;
            }
            catch
            {
                return -1;
            }
        }

        private static void Read(SerialPort port, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int read = port.Read(buffer, offset, count);
                offset += read;
                count -= read;
            }
        }
    }
}
