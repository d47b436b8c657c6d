/*
 * Exercises NetworkDeviceLink against NetworkDevice.NetworkDevice, a device run in the test
 * process on a loopback address and built from OfflineDevice.ModelPath. It tests discovery of the
 * device and its report, and a download followed by commands over one open link. It also tests a
 * close during a reply hand-off, which runs the ReceiveLoop helper as a separate process and
 * judges only its exit code and error output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using bitComposer;
using Link;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The network link against the stand-in device (stubs/NetworkDevice) on a loopback address.
    /// </summary>
    [Collection(OfflineDevice.Collection)]
    public class NetworkLinkTests
    {
        /// <summary>
        /// This is a loopback address separate from IPAddress.Loopback, which the link itself uses,
        /// so the device's endpoint in reports can be told apart from the local one.
        /// </summary>
        private static readonly IPAddress DeviceAddress = IPAddress.Parse("127.0.0.2");

        [Fact]
        public void DiscoveryFindsTheDeviceWithItsDescription()
        {
            // Before the device exists, a 200 ms discovery must find nothing, so the single hit
            // below can only come from the device started next.
            Assert.Empty(NetworkDeviceLink.GetAvailableDeviceList(new SmartByteArray(DeviceInfo.Query), 200));

            using (new NetworkDevice.NetworkDevice(DeviceAddress, OfflineDevice.ModelPath))
            {
                RemoteDeviceReport[] devices = NetworkDeviceLink.GetAvailableDeviceList(new SmartByteArray(DeviceInfo.Query), 200);

                RemoteDeviceReport report = Assert.Single(devices);
                Assert.Equal(DeviceAddress, report.Device.EndPoint.Address);
                // DeviceInfo parses the report data together with the device's address, and the
                // expected values are those of the model file.
                DeviceInfo info = new DeviceInfo(report.Device.GetAddress(), report.ReportData.GetArray());
                Assert.Equal("66755001", info.ProductCode);
                Assert.Equal("DSP 6x4", info.Tag);
                Assert.Equal("OFFLINE0MODEL0000000000000000001", info.UniqueDeviceIdentifier);
                Assert.Equal(new Version(1, 2, 3, 4), info.FirmwareVersion);
            }
        }

        [Fact]
        public void DownloadAndCommandsRunOverTheNetworkLink()
        {
            NetworkDevice.NetworkDevice standIn = new NetworkDevice.NetworkDevice(DeviceAddress, OfflineDevice.ModelPath);
            // The address string is the local loopback address, a "|", and then the device's
            // endpoint at TCP_UDP_PORT; OpenDevice is given this combined form.
            string address = IPAddress.Loopback + "|" + new IPEndPoint(DeviceAddress, NetworkDeviceLink.TCP_UDP_PORT);
            NetworkDeviceLink link = new NetworkDeviceLink();
            Assert.Equal(0, link.OpenDevice(address));
            LinkProtocol protocol = new LinkProtocol(link);
            try
            {
                DownloadFromDevice download = new DownloadFromDevice(new DeviceInfo(address), protocol, null);
                Assert.True(download.RunAndWait(60000));
                Assert.Equal(0, download.ReturnCode);
                Assert.Equal(new[] { "Analog", "Optical" }, download.Configuration.Sources.Select(s => s.Tag));

                Assert.Equal(0, protocol.SetVolume(21));
                // GetDevice has many out parameters, and only the twelfth, the volume, is kept to
                // confirm that SetVolume reached the device.
                Assert.Equal(0, protocol.GetDevice(out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out byte volume, out _, out _, out _, out _, out _, out _, out _));
                Assert.Equal(21, volume);
                // Each request's reply handler is gone once its reply is in.
                object host = typeof(NetworkDeviceLink).GetField("localHost", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(link);
                Assert.Null(typeof(UdpHandler).GetField("PacketReceived", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host));

                // Once the device is disposed, no reply can come, and GetDevice must return -3.
                standIn.Dispose();
                Assert.Equal(-3, protocol.GetDevice(out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _));
            }
            finally
            {
                // The device is disposed here as well, so it goes away even when an assert throws
                // before the earlier Dispose.
                standIn.Dispose();
                link.CloseDevice();
                protocol.Dispose();
            }
        }

        /// <summary>
        /// Closing while a reply is handed on, in a process of its own (tests/ReceiveLoop): the test
        /// host would swallow an exception escaping the receive loop, the program ends on it.
        /// </summary>
        [Fact]
        public void ClosingWhileAReplyIsHandedOnLeavesTheProcessRunning()
        {
            string helper = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReceiveLoop.exe");
            using (Process process = Process.Start(new ProcessStartInfo(helper) { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Standard error is read to the end before WaitForExit, so the child cannot block
                // on a full pipe. The text read here becomes the message of the exit-code assert.
                string error = process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(30000));
                Assert.True(0 == process.ExitCode, error);
            }
        }
    }
}
