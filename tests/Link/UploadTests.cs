/*
 * Checks UploadToDevice against OfflineDevice. Changes made to a downloaded configuration and
 * uploaded must come back in a later download. An upload over a closed connection must end with a
 * non-zero ReturnCode. CheckConfigDeviceMatching must accept a matching configuration with 0 and
 * reject a changed one with 1. Each test gets a fresh OfflineDevice and disposes it.
 */
using DeviceData;
using bitComposer;
using Xunit;

namespace Tests
{
    [Collection(OfflineDevice.Collection)]
    public class UploadTests
    {
        [Fact]
        public void UploadedChangesComeBackInAFreshDownload()
        {
            using (OfflineDevice device = new OfflineDevice())
            {
                DeviceConfiguration configuration = device.Download().Configuration;
                // Each edit touches a different part of the configuration (source, output,
                // crossover, equalizer, delay and level), so that a part the upload skips shows up
                // in the assert for it.
                configuration.Sources[0].Tag = "Head unit";
                configuration.OutputChannels[2].Tag = "Sub";
                configuration.Crossovers[0, 2].Type = 2;
                configuration.Crossovers[0, 2].Name = 2;
                configuration.Crossovers[0, 2].LowPassFrequency = 90;
                configuration.Equalizers[1, 0].Sections[2].Gain = 3;
                configuration.Delays[0, 1].DelayInSamples = 24;
                configuration.Levels[1, 3].Level = 40;

                UploadToDevice upload = new UploadToDevice(device.Protocol, configuration, null);
                Assert.True(upload.RunAndWait(60000));
                Assert.Equal(0, upload.ReturnCode);

                // A second download on the same device reads everything again, so the values
                // checked below come from the device and not from the object edited above.
                DownloadFromDevice download = device.Download();
                Assert.Equal(0, download.ReturnCode);
                DeviceConfiguration read = download.Configuration;
                Assert.Equal("Head unit", read.Sources[0].Tag);
                Assert.Equal("Sub", read.OutputChannels[2].Tag);
                Assert.Equal(2, read.Crossovers[0, 2].Type);
                Assert.Equal(90, read.Crossovers[0, 2].LowPassFrequency);
                Assert.Equal(3, read.Equalizers[1, 0].Sections[2].Gain);
                Assert.Equal(24, read.Delays[0, 1].DelayInSamples);
                Assert.Equal(40, read.Levels[1, 3].Level);
            }
        }

        [Fact]
        public void UploadToADeviceThatNoLongerAnswersFails()
        {
            using (OfflineDevice device = new OfflineDevice())
            {
                DeviceConfiguration configuration = device.Download().Configuration;
                // Only the connection under the protocol is closed, so the upload still starts but
                // its requests fail. RunAndWait still returns true because the task ends, and the
                // failure shows only in ReturnCode.
                device.Protocol.Connection.CloseDevice();

                UploadToDevice upload = new UploadToDevice(device.Protocol, configuration, null);
                Assert.True(upload.RunAndWait(60000));
                Assert.NotEqual(0, upload.ReturnCode);
            }
        }

        [Fact]
        public void ConfigurationMatchesOnlyTheDeviceItWasMadeFor()
        {
            using (OfflineDevice device = new OfflineDevice())
            {
                DeviceConfiguration configuration = device.Download().Configuration;
                // A configuration freshly downloaded from the device must match it, which the
                // check reports as 0.
                Assert.Equal(0, new UploadToDevice(device.Protocol, configuration, null).CheckConfigDeviceMatching());

                DeviceConfiguration other;
                Assert.True(DeviceConfiguration.LoadFromFile(out other, OfflineDevice.ModelPath));
                // Changing one output to always disabled is enough for the check to report a
                // mismatch as 1.
                other.OutputChannels[3].IsEnabled = DataModels.COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED;
                Assert.Equal(1, new UploadToDevice(device.Protocol, other, null).CheckConfigDeviceMatching());
            }
        }
    }
}
