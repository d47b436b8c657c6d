/*
 * Checks that a device configuration survives being written as XML and read back, and how reading
 * copes with edited files. Each test loads the shipped DSP-6x4 model and turns it into XML through
 * Xml. It then builds a new DeviceConfiguration from an XmlDocument and compares the two.
 * SavedModel gives the two edit tests a parsed document to alter before loading it.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using DataModels;
using DeviceData;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xunit runs the tests of one collection one at a time, so these never run alongside the other
    /// OfflineDevice tests.
    /// </summary>
    [Collection(OfflineDevice.Collection)]
    public class XmlRoundTripTests
    {
        /// <summary>
        /// The path is taken from the test run's base directory, so data/Models has to sit beside
        /// the test assembly.
        /// </summary>
        static readonly string ModelPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Models", "DSP-6x4.od");

        static string Xml(DeviceConfiguration configuration)
        {
            XmlDocument document = new XmlDocument();
            // The document is passed by ref, so CreateXmlModel may fill it or replace it; OuterXml
            // reads whatever it leaves.
            configuration.CreateXmlModel(ref document);
            return document.OuterXml;
        }

        /// <summary>
        /// The shipped model, and its XML as a saved file holds it.
        /// </summary>
        static XmlDocument SavedModel(out DeviceConfiguration model)
        {
            Assert.True(DeviceConfiguration.LoadFromFile(out model, ModelPath));
            XmlDocument document = new XmlDocument();
            // Parsing the text anew gives the caller a document it can edit without any link to
            // model.
            document.LoadXml(Xml(model));
            return document;
        }

        [Fact]
        public void DeviceModelsReadBackFromTheirXmlAsTheyWere()
        {
            DeviceConfiguration model;
            Assert.True(DeviceConfiguration.LoadFromFile(out model, ModelPath));
            // The shipped model has no triggers or features: give it one of each kind.
            model = new DeviceConfiguration(model.Device, model.Sources, model.OutputChannels, model.Mixers, model.Zones, model.Groups, model.Memories,
                model.Crossovers, model.Equalizers, model.Delays, model.Levels, model.UserTuning,
                new CTrigger[]
                {
                    new CTriggerGpHiIn(1, 1, new byte[] { 0, 1, 2 }, 1, new byte[] { 2 }, 1500, 5, "Pin 1"),
                    new CTriggerGpLoIn(2, 0, new byte[] { 0, 4 }, 4, new byte[] { 30 }, 0, 5, "Pin 2"),
                },
                new CFeature[]
                {
                    new CFeatureOnOffDelay(1, 3, 4),
                    new CFeatureVolatileDefault(2, 40, 1, 1, new byte[] { 48 }, new byte[] { 48 }, 0),
                    new CFeatureVOCALlite(129, 1, 2),
                },
                model.Wizards, model.InputEqualizers, model.InputDelays);
            string xml = Xml(model);

            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            // Reading goes only through the XmlDocument constructor, not LoadFromFile, so only the
            // XML mapping is exercised.
            DeviceConfiguration loaded = new DeviceConfiguration(document);

            // Index 1 is the GpLo trigger given above, and the check shows the exact subclass is
            // rebuilt from the XML.
            Assert.IsType<CTriggerGpLoIn>(loaded.Triggers[1]);
            Assert.Equal(new byte[] { 30 }, ((CTriggerGpLoIn)loaded.Triggers[1]).ActionParameter);
            // The feature types must come back in the order they were given.
            Assert.Equal(new[] { typeof(CFeatureOnOffDelay), typeof(CFeatureVolatileDefault), typeof(CFeatureVOCALlite) }, loaded.Features.Select(f => f.GetType()));
            Assert.Equal(2, ((CFeatureVOCALlite)loaded.Features[2]).ChannelId);
            Assert.Equal(model.Zones[0].ZoneOutputChannelRefs, loaded.Zones[0].ZoneOutputChannelRefs);
            // Writing the loaded configuration again must give the very same text, so nothing that
            // was written is lost or changed on reading.
            Assert.Equal(xml, Xml(loaded));
        }

        /// <summary>
        /// A saved input without a sensitivity scale (written as "") reads back as none, and the wizard's
        /// default set names the inputs of a two-input source as optical ones.
        /// </summary>
        [Fact]
        public void InputsWithoutSensitivityScaleSetToDefault()
        {
            XmlDocument document = SavedModel(out _);
            foreach (XmlElement input in document.GetElementsByTagName("InputChannel"))
            {
                // Every InputChannel element is edited, so no input keeps its saved scale.
                input.SetAttribute("SensitivityScale", "");
                input.SetAttribute("DigitalClipEnabled", "0");
            }
            DeviceConfiguration loaded = new DeviceConfiguration(document);

            loaded.SetDefault();

            // First throws if no source has exactly two inputs, which fails the test before the
            // tags are compared.
            CSource twoInputs = loaded.Sources.First(s => s.InputChannels.Length == 2);
            Assert.Equal(new[] { "Opt L", "Opt R" }, twoInputs.InputChannels.Select(c => c.Tag));
        }

        /// <summary>
        /// A saved crossover that lacks an attribute reads back flat, and the rest of the file still loads.
        /// </summary>
        [Fact]
        public void CrossoverWithAMissingAttributeReadsBackFlat()
        {
            XmlDocument document = SavedModel(out DeviceConfiguration model);
            ((XmlElement)document.GetElementsByTagName("Crossover")[0]).RemoveAttribute("Type");

            DeviceConfiguration loaded = new DeviceConfiguration(document);

            // The test takes the first Crossover element in document order to be Crossovers[0, 0].
            // Crossovers[0, 1] keeping its saved high-pass frequency shows that later crossovers
            // still load.
            Assert.Equal((byte)CCrossover.CrossoverTypes.Flat, loaded.Crossovers[0, 0].Type);
            Assert.Equal(model.Crossovers[0, 1].HighPassFrequency, loaded.Crossovers[0, 1].HighPassFrequency);
        }
    }
}
