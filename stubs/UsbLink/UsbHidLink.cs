// Stand-in for UsbLink.UsbHidLink of the maker's UsbLink HID library (which can't be had).
// The real library reaches USB HID devices through the operating system; this one keeps the
// HID devices of this machine as a list in the process: a device is attached under a Windows-style
// device path ("\\?\hid#vid_XXXX&pid_YYYY#serial") with the function that answers its output
// reports (null for no answer). Enumeration, open, write and read then work as with real devices.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;

namespace UsbLink
{
    public class UsbHidLink
    {
        private static readonly ConcurrentDictionary<string, Func<byte[], byte[]>> devices = new ConcurrentDictionary<string, Func<byte[], byte[]>>(StringComparer.OrdinalIgnoreCase);

        private Func<byte[], byte[]> device;
        private readonly BlockingCollection<byte[]> inputReports = new BlockingCollection<byte[]>();

        public static void AttachDevice(string deviceAddress, Func<byte[], byte[]> answer)
        {
            devices[deviceAddress] = answer;
        }

        public static void DetachDevice(string deviceAddress)
        {
            devices.TryRemove(deviceAddress, out _);
        }

        /// <summary>
        /// Sends the query to every attached device of this vendor id and returns the devices that answer it.
        /// </summary>
        public static DeviceReport[] GetAvailableDeviceList(ByteArray query, ushort vid)
        {
            List<DeviceReport> reports = new List<DeviceReport>();
            foreach (KeyValuePair<string, Func<byte[], byte[]>> device in devices)
            {
                if (GetVendorId(device.Key) != vid) continue;

                byte[] answer = device.Value(query.GetArray());
                if (answer != null)
                {
                    reports.Add(new DeviceReport() { deviceAddress = device.Key, reportData = new ByteArray(answer) });
                }
            }
            return reports.ToArray();
        }

        private static int GetVendorId(string deviceAddress)
        {
            foreach (string part in deviceAddress.ToLowerInvariant().Split('\\', '&', '#'))
            {
                if (part.StartsWith("vid_") && part.Length >= 8 && int.TryParse(part.Substring(4, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int vid))
                {
                    return vid;
                }
            }
            return -1;
        }

        public bool IsOpen { get { return device != null; } }

        /// <summary>
        /// 0 when the device is attached, -1 otherwise.
        /// </summary>
        public int Open(string deviceAddress)
        {
            Func<byte[], byte[]> found;
            if (!devices.TryGetValue(deviceAddress, out found)) return -1;
            device = found;
            return 0;
        }

        public int Close()
        {
            device = null;
            while (inputReports.TryTake(out _)) { }
            return 0;
        }

        /// <summary>
        /// Writes one output report; the device's answer waits to be read. -1 when not open.
        /// </summary>
        public int Write(ByteArray report)
        {
            Func<byte[], byte[]> current = device;
            if (current == null) return -1;

            byte[] answer = current(report.GetArray());
            if (answer != null) inputReports.Add(answer);
            return 0;
        }

        /// <summary>
        /// Reads the next input report: 0, or -1 when none came within the timeout or the device is not open.
        /// </summary>
        public int Read(out ByteArray report, int timeoutInMs)
        {
            report = null;
            if (device == null) return -1;

            byte[] data;
            if (!inputReports.TryTake(out data, timeoutInMs)) return -1;
            report = new ByteArray(data);
            return 0;
        }
    }
}
