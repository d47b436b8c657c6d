using System.Linq;
using DataModels;
using DeviceData;
using Extensions;
using Xunit;

namespace Tests
{
    [Collection(OfflineDevice.Collection)]
    public class DownloadTests
    {
        [Fact]
        public void DownloadReadsTheWholeConfigurationOfTheDevice()
        {
            DeviceConfiguration model;
            Assert.True(DeviceConfiguration.LoadFromFile(out model, OfflineDevice.ModelPath));

            using (OfflineDevice device = new OfflineDevice())
            {
                var download = device.Download();

                Assert.Equal(0, download.ReturnCode);
                DeviceConfiguration configuration = download.Configuration;
                Assert.Equal(model.Device.ProductCode, configuration.Device.ProductCode);
                Assert.Equal(model.Device.UniqueDeviceIdentifier, configuration.Device.UniqueDeviceIdentifier);
                Assert.Equal(model.Device.FirmwareVersion, configuration.Device.FirmwareVersion);
                Assert.Equal(model.Sources.Select(s => s.Tag), configuration.Sources.Select(s => s.Tag));
                Assert.Equal(model.Sources.Select(s => s.InputChannels.Length), configuration.Sources.Select(s => s.InputChannels.Length));
                Assert.Equal(model.OutputChannels.Select(o => o.Tag), configuration.OutputChannels.Select(o => o.Tag));
                Assert.Equal(model.Zones[0].ZoneOutputChannelRefs, configuration.Zones[0].ZoneOutputChannelRefs);
                // An output's place in the car comes from the groups that list it and its Info.
                Assert.Equal(model.OutputChannels.Select(o => o.GetOutputChannelNameFromPositionType(model.Groups)), configuration.OutputChannels.Select(o => o.GetOutputChannelNameFromPositionType(configuration.Groups)));
                Assert.Equal(model.Mixers[0, 0].Sends, configuration.Mixers[0, 0].Sends);
                Assert.Equal(model.Crossovers.Length, configuration.Crossovers.Length);
                Assert.Equal(model.Equalizers[1, 3].Sections.Select(s => s.Frequency), configuration.Equalizers[1, 3].Sections.Select(s => s.Frequency));
                Assert.Equal(model.InputEqualizers[0].Count, configuration.InputEqualizers[0].Count);
                Assert.Equal(model.UserTuning.Tag, configuration.UserTuning.Tag);
                Assert.NotNull(download.AudioConfiguration);
                Assert.Equal(new[] { typeof(CFeatureOnOffDelay), typeof(CFeatureVolatileDefault), typeof(CFeatureVOCALlite) }, configuration.Features.Select(f => f.GetType()));
                Assert.Equal(new byte[] { 1, 2, 129 }, configuration.Features.Select(f => f.Key));
                Assert.Equal(new[] { typeof(CTriggerGpHiIn), typeof(CTriggerGpLoIn) }, configuration.Triggers.Select(t => t.GetType()));
                Assert.Equal(((CTriggerGpLoIn)model.Triggers[1]).ActionParameter, ((CTriggerGpLoIn)configuration.Triggers[1]).ActionParameter);
            }
        }
    }
}
