using System;
using System.IO;
using bitComposer;
using DeviceData;
using Link;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The shipped device model opened in the program's simulated device (OfflineDeviceLink), behind a LinkProtocol.
    /// </summary>
    sealed class OfflineDevice : IDisposable
    {
        /// <summary>
        /// The tests that open the shipped model run one after another.
        /// </summary>
        public const string Collection = "Offline device";

        public static readonly string ModelPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Models", "DSP-6x4.od");

        public LinkProtocol Protocol { get; }

        public OfflineDevice()
        {
            OfflineDeviceLink link = new OfflineDeviceLink();
            Assert.Equal(0, link.OpenDevice(ModelPath));
            Assert.True(link.IsOpen);
            Protocol = new LinkProtocol(link);
        }

        public DownloadFromDevice Download()
        {
            DownloadFromDevice download = new DownloadFromDevice(new DeviceInfo(ModelPath), Protocol, null);
            Assert.True(download.RunAndWait(60000));
            return download;
        }

        public void Dispose()
        {
            Protocol.Connection.CloseDevice();
            Protocol.Dispose();
        }
    }
}
