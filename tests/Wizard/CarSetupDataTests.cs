using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Catalogues;
using DeviceData;
using Extensions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The data the wizard's output page works from: the shipped car presets
    /// (Catalogues/Configurations) and loudspeaker catalogue (Catalogues/Loudspeakers), read in the
    /// form the page reads them.
    /// </summary>
    [Collection(OfflineDevice.Collection)]
    public class CarSetupDataTests
    {
        private static readonly string CataloguesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Catalogues");

        /// <summary>
        /// Every role a preset turns on, as (role name, mode, output key), per ProductCode. The
        /// page passes each CarConfig child of a matching Model to CarSetup, whose attributes are
        /// "mode,type,key".
        /// </summary>
        private static List<Tuple<string, string, byte, byte>> ReadPresetRoles()
        {
            var roles = new List<Tuple<string, string, byte, byte>>();
            foreach (string file in Directory.EnumerateFiles(Path.Combine(CataloguesPath, "Configurations"), "*.xml"))
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(File.ReadAllText(file));
                foreach (XmlNode model in document.SelectSingleNode("Models").ChildNodes)
                    foreach (XmlNode carConfig in model.ChildNodes)
                    {
                        Assert.Equal("CarConfig", carConfig.Name);
                        foreach (XmlAttribute role in carConfig.Attributes)
                        {
                            byte[] values = role.Value.Split(',').Select(v => Convert.ToByte(v)).ToArray();
                            if (values[0] != 0)
                                roles.Add(Tuple.Create(model.Attributes["ProductCode"].Value, role.Name, values[0], values[2]));
                        }
                    }
            }
            return roles;
        }

        private static List<LoudspeakerModel> ReadCatalogue()
        {
            var models = new List<LoudspeakerModel>();
            foreach (string file in Directory.EnumerateFiles(Path.Combine(CataloguesPath, "Loudspeakers"), "*.xml"))
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(File.ReadAllText(file));
                foreach (XmlNode node in document.SelectSingleNode("Loudspeakers").ChildNodes)
                    models.Add(new LoudspeakerModel(node, null));
            }
            return models;
        }

        [Fact]
        public void PresetsFitTheShippedDeviceAndTheCatalogueHasAModelForEachRole()
        {
            DeviceConfiguration device;
            Assert.True(DeviceConfiguration.LoadFromFile(out device, OfflineDevice.ModelPath));
            var roles = ReadPresetRoles().Where(r => r.Item1 == device.Device.ProductCode).ToList();
            Assert.NotEmpty(roles);
            List<LoudspeakerModel> catalogue = ReadCatalogue();

            foreach (var role in roles)
            {
                // The page places a role on the output with its Key; a bridged role (mode 2) also
                // takes that output's bridge partner.
                var output = device.OutputChannels.SingleOrDefault(o => o.Key == role.Item4);
                Assert.True(output != null, role.Item2 + " is wired to no output of the device");
                if (role.Item3 == 2)
                    Assert.NotEqual(0, output.BridgeConfiguration);

                // The page names the output after the role (the surround roles are wide ranges)
                // and offers the catalogue models of the role's loudspeaker type.
                OutputChannelName name;
                Assert.True(Enum.TryParse(role.Item2, out name) || Enum.TryParse(role.Item2 + "WideRange", out name), role.Item2);
                OutputLoudspeakerType type = COutputChannelExtension.ChannelNameToLoudspeakerType(name);
                Assert.Contains(catalogue, m => m.Type == type);
            }
        }

        [Fact]
        public void CatalogueEntryReadsItsTypeInHexAndFallsBackOnEachBadField()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<Loudspeakers>"
                + "<Loudspeaker Id='00000007' Name='SW' Type='05' HighPassFrequency='' LowPassFrequency='80' />"
                + "<Loudspeaker Name='X' Type='1G' LowPassFrequency='high' />"
                + "<Other />"
                + "</Loudspeakers>");
            XmlNodeList nodes = document.DocumentElement.ChildNodes;

            LoudspeakerModel subwoofer = new LoudspeakerModel(nodes[0], null);
            Assert.Equal("00000007", subwoofer.Id);
            Assert.Equal(OutputLoudspeakerType.Subwoofer, subwoofer.Type);
            Assert.Equal(0f, subwoofer.HighPassFrequency);
            Assert.Equal(80f, subwoofer.LowPassFrequency);
            Assert.Equal(string.Empty, subwoofer.Brand);

            // A missing Id is the unknown model's; a type that is not hex, or a frequency that is
            // not a number, reads as unknown / none.
            LoudspeakerModel damaged = new LoudspeakerModel(nodes[1], null);
            Assert.Equal(CataloguesHelper.UNKNOWN_MODEL_ID, damaged.Id);
            Assert.Equal(OutputLoudspeakerType.Unknown, damaged.Type);
            Assert.Equal(0f, damaged.LowPassFrequency);

            // Anything but a Loudspeaker element is the placeholder, named by the caller.
            LoudspeakerModel placeholder = new LoudspeakerModel(nodes[2], "None");
            Assert.Equal(CataloguesHelper.UNKNOWN_MODEL_ID, placeholder.Id);
            Assert.Equal("None", placeholder.Name);
            Assert.Equal("Unknown", new LoudspeakerModel(null, null).Name);

            // The catalogue's decimal separator is a point, whatever the user's culture.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                document.LoadXml("<Loudspeaker Id='00000008' Name='TW' Type='01' HighPassFrequency='2500.5' LowPassFrequency='' />");
                Assert.Equal(2500.5f, new LoudspeakerModel(document.DocumentElement, null).HighPassFrequency);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }
    }
}
