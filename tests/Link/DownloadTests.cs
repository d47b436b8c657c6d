/*
 * Checks that DownloadFromDevice reads a device's whole configuration, and that it carries on when
 * the device answers one request with NOT_AVAILABLE_FEATURE. The first test downloads through
 * OfflineDevice and compares chosen fields, field by field, with the configuration loaded from
 * OfflineDevice.ModelPath. The second test builds its own LinkProtocol over PartMissing.
 * PartMissing forwards every request to an OfflineDeviceLink except the one opcode it was given,
 * and answers that one with a refusal. PartMissing.Protocol must be set before the download runs,
 * because the refusal is framed through it.
 */
using System.Linq;
using bitComposer;
using DataModels;
using DeviceData;
using Extensions;
using Link;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The collection attribute puts these tests in OfflineDevice.Collection, so xUnit runs them
    /// one after another with the other classes in that collection rather than in parallel.
    /// </summary>
    [Collection(OfflineDevice.Collection)]
    public class DownloadTests
    {
        [Fact]
        public void DownloadReadsTheWholeConfigurationOfTheDevice()
        {
            DeviceConfiguration model;
            // The expected values all come from the file at OfflineDevice.ModelPath, and the
            // download must agree with it on every field compared below.
            Assert.True(DeviceConfiguration.LoadFromFile(out model, OfflineDevice.ModelPath));

            using (OfflineDevice device = new OfflineDevice())
            {
                var download = device.Download();

                // A ReturnCode of 0 is the success value these tests require; the upload tests
                // treat non-zero as failure.
                Assert.Equal(0, download.ReturnCode);
                DeviceConfiguration configuration = download.Configuration;
                Assert.Equal(model.Device.ProductCode, configuration.Device.ProductCode);
                Assert.Equal(model.Device.UniqueDeviceIdentifier, configuration.Device.UniqueDeviceIdentifier);
                Assert.Equal(model.Device.FirmwareVersion, configuration.Device.FirmwareVersion);
                Assert.Equal(model.Sources.Select(s => s.Tag), configuration.Sources.Select(s => s.Tag));
                Assert.Equal(model.Sources.Select(s => s.InputChannels.Length), configuration.Sources.Select(s => s.InputChannels.Length));
                Assert.Equal(model.OutputChannels.Select(o => o.Tag), configuration.OutputChannels.Select(o => o.Tag));
                // Only sample entries of the two-dimensional tables are compared, such as zone 0,
                // mixer [0, 0] and equalizer [1, 3].
                Assert.Equal(model.Zones[0].ZoneOutputChannelRefs, configuration.Zones[0].ZoneOutputChannelRefs);
                // An output's place in the car comes from the groups that list it and its Info.
                Assert.Equal(model.OutputChannels.Select(o => o.GetOutputChannelNameFromPositionType(model.Groups)), configuration.OutputChannels.Select(o => o.GetOutputChannelNameFromPositionType(configuration.Groups)));
                Assert.Equal(model.Mixers[0, 0].Sends, configuration.Mixers[0, 0].Sends);
                Assert.Equal(model.Crossovers.Length, configuration.Crossovers.Length);
                Assert.Equal(model.Equalizers[1, 3].Sections.Select(s => s.Frequency), configuration.Equalizers[1, 3].Sections.Select(s => s.Frequency));
                Assert.Equal(model.InputEqualizers[0].Count, configuration.InputEqualizers[0].Count);
                Assert.Equal(model.UserTuning.Tag, configuration.UserTuning.Tag);
                Assert.NotNull(download.AudioConfiguration);
                // The features must come back as exactly these three types in this order, not just
                // as three features.
                Assert.Equal(new[] { typeof(CFeatureOnOffDelay), typeof(CFeatureVolatileDefault), typeof(CFeatureVOCALlite) }, configuration.Features.Select(f => f.GetType()));
                // Each feature's Key byte is checked in the same order as the types above, so a
                // feature read under the wrong key fails here.
                Assert.Equal(new byte[] { 1, 2, 129 }, configuration.Features.Select(f => f.Key));
                Assert.Equal(new[] { typeof(CTriggerGpHiIn), typeof(CTriggerGpLoIn) }, configuration.Triggers.Select(t => t.GetType()));
                // The cast to CTriggerGpLoIn on both sides holds only because the type list just
                // above has already been checked.
                Assert.Equal(((CTriggerGpLoIn)model.Triggers[1]).ActionParameter, ((CTriggerGpLoIn)configuration.Triggers[1]).ActionParameter);
            }
        }

        /// <summary>
        /// A device without sources, and one without the data of the features it lists: the download
        /// goes on past the missing part.
        /// </summary>
        [Theory]
        [InlineData((int)LinkProtocol.Opcode.SOURCE_REQ)]
        [InlineData((int)LinkProtocol.Opcode.FEATURE_GET_REQ)]
        public void DownloadGoesOnPastAPartTheDeviceReportsMissing(int opcode)
        {
            // The theory data carries the opcode as an int, which is cast back to the enum here.
            LinkProtocol.Opcode missing = (LinkProtocol.Opcode)opcode;
            PartMissing link = new PartMissing(missing);
            // The order matters: the link is opened first, then wrapped in a LinkProtocol, and
            // then handed that protocol, so that PartMissing can frame its refusal before the
            // download starts.
            Assert.Equal(0, link.OpenDevice(OfflineDevice.ModelPath));
            using (LinkProtocol protocol = new LinkProtocol(link))
            {
                link.Protocol = protocol;
                DownloadFromDevice download = new DownloadFromDevice(new DeviceInfo(OfflineDevice.ModelPath), protocol, null);
                // RunAndWait returns true when the download ends within the 60000 ms given; the
                // outcome itself is read from ReturnCode.
                Assert.True(download.RunAndWait(60000));
                link.CloseDevice();

                Assert.Equal(0, download.ReturnCode);
                DeviceConfiguration configuration = download.Configuration;
                // Sources is null exactly when the source request was refused; the rest of the
                // configuration, such as the mixers, is still read.
                Assert.Equal(missing == LinkProtocol.Opcode.SOURCE_REQ, configuration.Sources == null);
                Assert.NotNull(configuration.Mixers);
                // Refused feature data leaves an empty Features array rather than null; otherwise
                // the model's three features are read.
                Assert.Equal(missing == LinkProtocol.Opcode.FEATURE_GET_REQ ? 0 : 3, configuration.Features.Length);
            }
        }

        /// <summary>
        /// The simulated device, answering one request as a device that lacks that part.
        /// </summary>
        sealed class PartMissing : DeviceLink
        {
            /// <summary>
            /// Every member below delegates to this OfflineDeviceLink, so apart from the refused
            /// opcode the link behaves exactly like the offline device.
            /// </summary>
            private readonly OfflineDeviceLink device = new OfflineDeviceLink();
            private readonly LinkProtocol.Opcode missing;

            public PartMissing(LinkProtocol.Opcode missing) { this.missing = missing; }

            /// <summary>
            /// The protocol on this link, which frames the answer.
            /// </summary>
            public LinkProtocol Protocol { get; set; }

            public override event DeviceLinkEventHandler DeviceLinkEvent { add { device.DeviceLinkEvent += value; } remove { device.DeviceLinkEvent -= value; } }
            public override bool IsOpen => device.IsOpen;
            public override string Address => device.Address;
            public override int OpenDevice(string address) => device.OpenDevice(address);
            public override int OpenDevice(string address, string deviceUID) => device.OpenDevice(address, deviceUID);
            public override int CloseDevice() => device.CloseDevice();
            public override int Send(byte[] outData, int timeoutInMs) => device.Send(outData, timeoutInMs);

            public override int SendAndReceive(byte[] outData, out byte[] inData, int timeoutInMs)
            {
                // The opcode is read from the first two request bytes, high byte first: bytes 1
                // and 2 give (1 << 8) + 2 = 258.
                if ((LinkProtocol.Opcode)((outData[0] << 8) + outData[1]) != missing)
                    return device.SendAndReceive(outData, out inData, timeoutInMs);
                // The refusal uses the opcode after the request's one (missing + 1) and a single
                // NOT_AVAILABLE_FEATURE byte. Returning 0 reports a successful exchange, so the
                // download sees a refusal in the data rather than a link failure.
                inData = Protocol.GetOutData(missing + 1, new[] { (byte)LinkProtocol.ResponseCode.NOT_AVAILABLE_FEATURE });
                return 0;
            }
        }
    }
}
