/*
 * Holds the identity of a device reachable at an address, either set bare or decoded from a binary
 * report whose fields sit at fixed offsets. It also exposes static buffer sizes and a fixed query
 * byte sequence for use by link code.
 */
using System;
using System.Text;

namespace Link
{
    public class DeviceInfo
    {
        public static readonly int RX_BUFFER_SIZE = 1024;
        public static readonly int TX_BUFFER_SIZE = 1024;
        public static readonly byte[] Query = { 0x80, 0x00, 0x00, 0x00, 0x00, 0x80 };
        public static readonly int ManifestSize = 84;

        public string Address { get; private set; }
        public string ProductCode { get; set; }
        public string Tag { get; set; }
        public byte HardwareRevision { get; set; }
        public string UniqueDeviceIdentifier { get; set; }
        public Version FirmwareVersion { get; set; }

        public DeviceInfo(String address)
        {
            this.Address = address;
        }

        public DeviceInfo(String address, byte[] reportData)
        {
            // Fields start after a 4-byte prefix. With tagLength 10 the tag spans 20 bytes, so the
            // layout is 8+1+20+1+32+4 bytes and parsing reads up to offset 70. A shorter
            // reportData makes these reads throw.
            int index = 4;

            this.Address = address;
            this.ProductCode = Encoding.UTF8.GetString(reportData, index, 8);

            index += 8;
            byte tagLength = reportData[index];
            index++;
            this.Tag = Encoding.Unicode.GetString(reportData, index, tagLength * 2).TrimEnd('\0');

            index += tagLength * 2;
            this.HardwareRevision = reportData[index];
            index++;

            this.UniqueDeviceIdentifier = Encoding.UTF8.GetString(reportData, index, 32);

            index += 32;
            this.FirmwareVersion = new Version(reportData[index], reportData[index + 1], reportData[index + 2], reportData[index + 3]);
            index += 4;
        }
    }
}
