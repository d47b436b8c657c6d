/*
 * Runs the serial and USB links end to end without hardware. The serial test has socat create a
 * pseudo-terminal bridged over UDP to NetworkDevice.NetworkDevice, then scans the serial ports and
 * downloads through the port it finds. The USB test attaches a simulated HID device to UsbHidLink,
 * whose reports are answered by an OfflineDeviceLink, then discovers it, opens it and round-trips
 * a volume. Each test tears down its setup in finally blocks, in the reverse order of setup.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using bitComposer;
using Link;
using UsbLink;
using Xunit;

namespace Tests
{
    [Collection(OfflineDevice.Collection)]
    public class SerialAndUsbLinkTests
    {
        /// <summary>
        /// A pseudo-terminal named like a USB serial adapter (so that the serial port list holds it),
        /// bridged by socat to the network stand-in device.
        /// </summary>
        [Fact]
        public void SerialScanFindsTheDeviceAndDownloadsItsConfiguration()
        {
            const string port = "/dev/ttyUSB77";
            IPAddress deviceAddress = IPAddress.Parse("127.0.0.2");
            using (new NetworkDevice.NetworkDevice(deviceAddress, OfflineDevice.ModelPath))
            using (Process socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + port + " udp:" + deviceAddress + ":" + NetworkDeviceLink.TCP_UDP_PORT) { UseShellExecute = false }))
            {
                try
                {
                    // socat creates the link file on its own schedule, so the test waits up to 50
                    // polls of 100 ms, about 5 s, and scans anyway once that time is up.
                    for (int i = 0; i < 50 && !File.Exists(port); i++) Thread.Sleep(100);

                    // The scan uses the link's fixed serial settings and the manifest size that
                    // DeviceInfo expects.
                    DeviceManifest[] devices = SerialLink.GetAvailableDeviceList(DeviceInfo.Query, DeviceInfo.ManifestSize, SerialDeviceLink.BAUDRATE, SerialDeviceLink.DATABITS, SerialDeviceLink.PARITY, SerialDeviceLink.STOPBITS, SerialDeviceLink.HANDSHAKE, SerialDeviceLink.ENCODING);

                    // Other serial ports may exist on the machine, so exactly one found device
                    // must sit at this port, and the others are ignored.
                    DeviceManifest device = Assert.Single(devices, d => d.DeviceAddress == port);
                    DeviceInfo info = new DeviceInfo(device.DeviceAddress, device.Manifest);
                    Assert.Equal("66755001", info.ProductCode);

                    // The SerialDeviceLink is created here without being opened; it is closed
                    // through protocol.Connection in the finally block.
                    LinkProtocol protocol = new LinkProtocol(new SerialDeviceLink());
                    try
                    {
                        DownloadFromDevice download = new DownloadFromDevice(info, protocol, null);
                        Assert.True(download.RunAndWait(60000));
                        Assert.Equal(0, download.ReturnCode);
                        Assert.Equal(4, download.Configuration.OutputChannels.Length);
                    }
                    finally
                    {
                        protocol.Connection.CloseDevice();
                        protocol.Dispose();
                    }
                }
                finally
                {
                    // socat is killed and waited for before the link file is deleted, so it cannot
                    // recreate or hold the file.
                    socat.Kill();
                    socat.WaitForExit();
                    File.Delete(port);
                }
            }
        }

        [Fact]
        public void UsbLinkOpensAHidDeviceAndARequestRoundTrips()
        {
            // AttachDevice and DetachDevice both take this path string as the device's key.
            const string path = @"\\?\hid#vid_1209&pid_af01#7&1a2b3c4d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
            OfflineDeviceLink model = new OfflineDeviceLink();
            Assert.Equal(0, model.OpenDevice(OfflineDevice.ModelPath));
            // Each report sent to the attached device is passed to the model link with a timeout
            // of 0, and the model's answer is returned as the device's reply.
            UsbHidLink.AttachDevice(path, report => { model.SendAndReceive(report, out byte[] answer, 0); return answer; });
            LinkProtocol protocol = new LinkProtocol(new UsbDeviceLink());
            try
            {
                // Discovery filters by TELRETOR_VID and must find exactly one device, the one
                // attached above.
                DeviceReport device = Assert.Single(UsbHidLink.GetAvailableDeviceList(new ByteArray(DeviceInfo.Query), UsbDeviceLink.TELRETOR_VID));
                DeviceInfo info = new DeviceInfo(device.deviceAddress, device.reportData.GetArray());
                // The link is opened with both the address and the unique identifier taken from
                // the discovery report.
                Assert.Equal(0, protocol.Connection.OpenDevice(info.Address, info.UniqueDeviceIdentifier));

                Assert.Equal(0, protocol.SetVolume(30));
                Assert.Equal(0, protocol.GetDevice(out string productCode, out _, out _, out _, out string uid, out _, out _, out _, out _, out _, out _, out byte volume, out _, out _, out _, out _, out _, out _, out _));
                Assert.Equal(info.ProductCode, productCode);
                Assert.Equal(info.UniqueDeviceIdentifier, uid);
                Assert.Equal(30, volume);
            }
            finally
            {
                protocol.Connection.CloseDevice();
                protocol.Dispose();
                UsbHidLink.DetachDevice(path);
                model.CloseDevice();
            }
        }
    }
}
