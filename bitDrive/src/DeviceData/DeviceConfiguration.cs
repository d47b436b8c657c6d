/*
 * Holds the full editable state of one DSP device and moves it between objects, XML and a
 * checksummed file. That state covers device settings, sources with their input channels, output
 * channels, zones, groups and memories, plus per-memory crossover, equalizer, delay and level
 * tables. Loading runs file bytes → checksum test → SecurityManager.DecryptText → XmlDocument →
 * the XML constructor, which reads sections that depend on ones read before them. Saving runs
 * CreateXmlDocument or CreateXmlModel → SecurityManager.EncryptText → ASCII bytes followed by a
 * four-byte byte sum. Clone and the copy constructor build deep copies element by element, while
 * the Set methods copy values into objects already held here, addressing them by 1-based keys.
 * DataValidator checks mixer routing and zone delays, and SetDefault rewrites the held objects in
 * place to a baseline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Text;
using DataModels;
using DataInterfaces;
using Culture;
using Extensions;
using UsbLink;

namespace DeviceData
{
    /// <summary>
    /// Implements the data interfaces so the whole configuration can be validated and cloned as one
    /// unit; every part is readable from outside but only replaced inside this class or a subclass.
    /// </summary>
    public class DeviceConfiguration : IData, IDataValidation, IDataCloneable
    {
        #region Properties

        /// <summary>
        /// Device-wide settings; the validator reads CurrentMemory as a 1-based memory number and
        /// SamplingFrequency for delay conversion, and SetDevice copies only four of its fields.
        /// </summary>
        public CDevice Device { get; protected set; }
        /// <summary>
        /// The position of a source in this array is the row of Mixers, while each source's Key is
        /// used as its 1-based number by SetSource, SetInputEqualizer and SetDeviceConfiguration.
        /// </summary>
        public CSource[] Sources { get; protected set; }
        /// <summary>
        /// An output's position is the column of Mixers and of every per-memory table; the
        /// validator indexes Delays with Key - 1, so output key n is expected at position n - 1.
        /// </summary>
        public COutputChannel[] OutputChannels { get; protected set; }
        /// <summary>
        /// Each zone lists output keys in ZoneOutputChannelRefs; SetDefault and SetOutputChannel
        /// with resetZone move memberships into the first zone.
        /// </summary>
        public CZone[] Zones { get; protected set; }
        /// <summary>
        /// Each group lists output keys in GroupOutputChannelRefs, which SetGroup keeps limited to
        /// keys of existing outputs.
        /// </summary>
        public CGroup[] Groups { get; protected set; }
        /// <summary>
        /// Indexed [source position, output position]; each cell holds one send value per input
        /// channel of that source, and the validator reads Sends by input channel index.
        /// </summary>
        public CMixer[,] Mixers { get; protected set; }
        /// <summary>
        /// The position of a memory is the first axis of the per-memory tables;
        /// Device.CurrentMemory n refers to position n - 1.
        /// </summary>
        public CMemory[] Memories { get; protected set; }
        /// <summary>
        /// Crossovers, Equalizers, Delays and Levels share the layout [memory position, output
        /// position].
        /// </summary>
        public CCrossover[,] Crossovers { get; protected set; }
        public CEqualizer[,] Equalizers { get; protected set; }
        public CDelay[,] Delays { get; protected set; }
        public CLevel[,] Levels { get; protected set; }
        /// <summary>
        /// A single tuning object for the device, not one per memory.
        /// </summary>
        public CUserTuning UserTuning { get; protected set; }
        /// <summary>
        /// A base-typed array holding CTriggerGpHiIn, CTriggerGpLoIn or CTrigger objects; cloning
        /// and saving test for the two derived types before falling back to the base.
        /// </summary>
        public CTrigger[] Triggers { get; protected set; }
        /// <summary>
        /// The derived type of each feature is chosen by Key when cloning or saving and by element
        /// name when loading.
        /// </summary>
        public CFeature[] Features { get; protected set; }
        /// <summary>
        /// Loaded from XML and written by CreateXmlModel; CreateXmlDocument has no Wizards section.
        /// </summary>
        public CWizard[] Wizards { get; protected set; }
        /// <summary>
        /// One list per source that has input equalizers, one entry per input channel in channel
        /// order; lists are paired with sources by matching the list length to a source's channel
        /// count.
        /// </summary>
        public List<CInputEqualizer>[] InputEqualizers { get; protected set; }
        /// <summary>
        /// Same layout as InputEqualizers, holding one input delay per input channel.
        /// </summary>
        public List<CInputDelay>[] InputDelays { get; protected set; }

        #endregion

        #region Validation

        /// <summary>
        /// Rebuilds DataValidationResults from scratch in two passes. The first pass, for each
        /// enabled source, checks that every enabled input channel is sent to at least one enabled
        /// output and that each counted output gets a nonzero total. The second pass, for each
        /// zone, compares the current memory's stored delays with those computed by DelayHelper.
        /// Messages come from language-pack keys formatted with tags, and each carries a
        /// drawing-style name. Sources, OutputChannels, Mixers, Zones, Delays, Memories and Device
        /// must all be set.
        /// </summary>
        public void DataValidator(ILanguagePack languagePack)
        {
            List<DataValidationResult> results = new List<DataValidationResult>();

            // check all sources
            for (int srcIndex = 0; srcIndex < Sources.Length; srcIndex++)
            {
                // Sources in either disabled state are skipped completely, so they raise neither
                // input nor output messages.
                if (Sources[srcIndex].IsEnabled != CSource.SOURCE_DISABLED && Sources[srcIndex].IsEnabled != CSource.SOURCE_ALWAYS_DISABLED)
                {
                    // check all input channels for the current source
                    for (int iptIndex = 0; iptIndex < Sources[srcIndex].InputChannels.Length; iptIndex++)
                    {
                        // Input channels in either disabled state are skipped; any other IsEnabled
                        // value is checked.
                        if (Sources[srcIndex].InputChannels[iptIndex].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED &&
                            Sources[srcIndex].InputChannels[iptIndex].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED)
                        {
                            // check if the current input channel is not attached to any acoustic channels
                            bool isAttached = false;
                            // Outputs in either disabled state are ignored here, so a send to a
                            // disabled output does not count as attachment.
                            for (int outIndex = 0; outIndex < OutputChannels.Length; outIndex++)
                            {
                                if (OutputChannels[outIndex].IsEnabled != COutputChannel.OUTPUTCHANNEL_DISABLED &&
                                    OutputChannels[outIndex].IsEnabled != COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED)
                                {
                                    // A channel counts as attached at the first enabled output
                                    // with a nonzero send from it, and the break ends the search
                                    // there. Negative sends count too: sends of 0 to output 1 and
                                    // -3 to output 2 mark the channel attached.
                                    if (Mixers[srcIndex, outIndex].Sends[iptIndex] != 0)
                                    {
                                        isAttached = true;
                                        break;
                                    }
                                }
                            }
                            // A channel with no nonzero send to any enabled output, including when
                            // no output is enabled at all, yields one WARNING naming the channel
                            // tag and the source tag.
                            if (!isAttached)
                            {
                                results.Add(new DataValidationResult(DataValidationResult.DataValidationResultType.WARNING,
                                    string.Format(CultureManager.GetString(languagePack, "19.2"), Sources[srcIndex].InputChannels[iptIndex].Tag, Sources[srcIndex].Tag),
                                    "Qualenia.SlidersDrawingStyle"));
                            }
                        }
                    }

                    // check all output channels for the current source
                    // read only the unattached channels (from bridges or disabled)
                    List<byte> refOutputChannels = new List<byte>();
                    // Builds the keys excluded from the level check: outputs in either disabled
                    // state by their own key, plus the key held in BridgeConfiguration of each
                    // enabled output whose Bridge is on and whose BridgeConfiguration is nonzero.
                    for (int outIndex = 0; outIndex < OutputChannels.Length; outIndex++)
                    {
                        if (OutputChannels[outIndex].IsEnabled == COutputChannel.OUTPUTCHANNEL_DISABLED || OutputChannels[outIndex].IsEnabled == COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED)
                        {
                            refOutputChannels.Add(OutputChannels[outIndex].Key);
                        }
                        else
                        {
                            // check the bridge configuration of the oc, if bridged
                            if (OutputChannels[outIndex].BridgeConfiguration != 0 && OutputChannels[outIndex].Bridge == COutputChannel.BRIDGE_ON)
                            {
                                // and if enabled, save the bridged channel index
                                refOutputChannels.Add(OutputChannels[outIndex].BridgeConfiguration);
                            }
                        }
                    }

                    // Every output whose key is not in the exclusion list is checked for the total
                    // it receives from this source.
                    for (int outIndex = 0; outIndex < OutputChannels.Length; outIndex++)
                    {
                        COutputChannel oc = OutputChannels[outIndex];
                        if (!refOutputChannels.Contains(oc.Key))
                        {
                            uint levelSum = 0;
                            // Sends are summed by magnitude, so a send of -40 and one of 30 give a
                            // total of 70.
                            for (int sendIndex = 0; sendIndex < Mixers[srcIndex, outIndex].Sends.Length; sendIndex++)
                            {
                                levelSum += (uint)Math.Abs(Mixers[srcIndex, outIndex].Sends[sendIndex]);
                            }
                            // A total of zero gives a WARNING, a total above 100 gives an INFO
                            // message, and totals from 1 to 100 give nothing. Example: sends of 60
                            // and 50 total 110 and raise the INFO message.
                            if (levelSum == 0)
                            {
                                results.Add(new DataValidationResult(DataValidationResult.DataValidationResultType.WARNING,
                                    string.Format(CultureManager.GetString(languagePack, "19.1"), oc.Tag, Sources[srcIndex].Tag),
                                    "Qualenia.SlidersDrawingStyle"));
                            }
                            else if (levelSum > 100)
                            {
                                results.Add(new DataValidationResult(DataValidationResult.DataValidationResultType.INFO,
                                    string.Format(CultureManager.GetString(languagePack, "19.3"), oc.Tag, Sources[srcIndex].Tag),
                                    "Qualenia.SlidersDrawingStyle"));
                            }
                        }
                    }
                }
            }


            // check all zones
            for (int zoneIndex = 0; zoneIndex < Zones.Length; zoneIndex++)
            {
                // Zones with no output references produce no delay check.
                if (Zones[zoneIndex].ZoneOutputChannelRefs.Count > 0)
                {
                    // get all enabled output channels for the current zone
                    // enhance read ability
                    List<int> refOutputChannels = new List<int>();
                    for (int refIndex = 0; refIndex < Zones[zoneIndex].ZoneOutputChannelRefs.Count; refIndex++)
                    {
                        // First throws InvalidOperationException when a referenced key matches no
                        // output channel.
                        COutputChannel oc = OutputChannels.First(x => x.Key == Zones[zoneIndex].ZoneOutputChannelRefs[refIndex]);
                        // Excludes referenced outputs whose IsEnabled is 0 or 254, and adds the
                        // key in BridgeConfiguration when Bridge is 1 and that value is nonzero.
                        // This mirrors the exclusion in the mixer check above, but written with
                        // literal values.
                        if (oc.IsEnabled == 0 || oc.IsEnabled == 254)
                        {
                            refOutputChannels.Add(Zones[zoneIndex].ZoneOutputChannelRefs[refIndex]);
                        }
                        if (oc.BridgeConfiguration != 0 && oc.Bridge == 1)
                        {
                            refOutputChannels.Add(oc.BridgeConfiguration);
                        }
                    }

                    List<COutputChannel> usedOutputChannels = new List<COutputChannel>();
                    // The remaining references, kept in zone order, are the outputs whose delays
                    // are compared; a key listed twice in the zone is added twice.
                    for (int refIndex = 0; refIndex < Zones[zoneIndex].ZoneOutputChannelRefs.Count; refIndex++)
                    {
                        if (!refOutputChannels.Contains(Zones[zoneIndex].ZoneOutputChannelRefs[refIndex]))
                        {
                            usedOutputChannels.Add(OutputChannels.First(x => x.Key == Zones[zoneIndex].ZoneOutputChannelRefs[refIndex]));
                        }
                    }

                    // With at most one zone, the zone tag passed into the messages is an empty
                    // string.
                    if (usedOutputChannels.Count > 0)
                    {
                        // check all delays for the current zone and the selected memory
                        string zoneTag = Zones.Length <= 1 ? "" : Zones[zoneIndex].Tag;
                        // DelayHelper gets the delay table, the used outputs, the 1-based current
                        // memory and the sampling frequency in Hz, and fills delaysInSamples in
                        // the same order as usedOutputChannels. A false result leads instead to
                        // the single message in the else branch.
                        if (DelayHelper.GetDelaysInSamplesFromOutputChannels(Delays, usedOutputChannels.ToArray(), Device.CurrentMemory, CDevice.GetSamplingFrequencyHz(Device.SamplingFrequency), out float[] delaysInSamples))
                        {
                            for (int outIndex = 0; outIndex < usedOutputChannels.Count; outIndex++)
                            {
                                // The memory number and the output key are both 1-based, hence the
                                // - 1 on each axis. Any inequality between the stored and the
                                // computed value raises one INFO entry for that output.
                                if (Delays[Device.CurrentMemory - 1, usedOutputChannels[outIndex].Key - 1].DelayInSamples != delaysInSamples[outIndex])
                                {
                                    results.Add(new DataValidationResult(DataValidationResult.DataValidationResultType.INFO,
                                        string.Format(CultureManager.GetString(languagePack, "19.4"), usedOutputChannels[outIndex].Tag, zoneTag, Memories[Device.CurrentMemory - 1].Tag),
                                        "Qualenia.DelayDrawingStyle"));
                                }
                            }
                        }
                        else
                        {
                            // Raised once per zone when DelayHelper reports failure, naming the
                            // zone and the current memory.
                            results.Add(new DataValidationResult(DataValidationResult.DataValidationResultType.INFO,
                                string.Format(CultureManager.GetString(languagePack, "19.5"), zoneTag, Memories[Device.CurrentMemory - 1].Tag),
                                "Qualenia.DelayDrawingStyle"));

                        }
                    }
                }
            }

            // Replaces any earlier results; a configuration that passes every check ends with an
            // empty array.
            DataValidationResults = results.ToArray();
        }

        #endregion


        #region Clone

        /// <summary>
        /// Returns a new configuration whose arrays, lists and elements are fresh clones, so edits
        /// to the copy do not reach this instance's element objects. Properties that are null here
        /// stay null in the copy. The result matches the copy constructor but is returned through
        /// the IData interface.
        /// </summary>
        public IData Clone()
        {
            CDevice device = null;
            CSource[] sources = null;
            COutputChannel[] outputChannels = null;
            CMixer[,] mixers = null;
            CZone[] zones = null;
            CGroup[] groups = null;
            CMemory[] memories = null;
            CCrossover[,] crossovers = null;
            CEqualizer[,] equalizers = null;
            CDelay[,] delays = null;
            CLevel[,] levels = null;
            CUserTuning userTuning = null;
            CTrigger[] triggers = null;
            CFeature[] features = null;
            CWizard[] wizards = null;
            List<CInputEqualizer>[] inputEqualizers = null;
            List<CInputDelay>[] inputDelays = null;

            // clone all properties
            if (Device != null)
            {
                // The device is cloned only when present.
                device = (CDevice)Device.Clone();
            }

            if (Sources != null)
            {
                sources = new CSource[Sources.Length];
                for (int i = 0; i < Sources.Length; i++)
                {
                    sources[i] = (CSource)Sources[i].Clone();
                }
            }
            if (OutputChannels != null)
            {
                outputChannels = new COutputChannel[OutputChannels.Length];
                for (int i = 0; i < OutputChannels.Length; i++)
                {
                    outputChannels[i] = (COutputChannel)OutputChannels[i].Clone();
                }
            }

            if (Mixers != null)
            {
                // Two-dimensional tables are copied cell by cell with both dimensions taken from
                // this instance, so the clone keeps the exact shape even if it no longer matches
                // the Sources or OutputChannels counts.
                mixers = new CMixer[Mixers.GetLength(0), Mixers.GetLength(1)];
                for (int i = 0; i < Mixers.GetLength(0); i++)
                {
                    for (int j = 0; j < Mixers.GetLength(1); j++)
                    {
                        mixers[i, j] = (CMixer)Mixers[i, j].Clone();
                    }
                }
            }

            if (Zones != null)
            {
                zones = new CZone[Zones.Length];
                for (int i = 0; i < Zones.Length; i++)
                {
                    zones[i] = (CZone)Zones[i].Clone();
                }
            }
            if (Groups != null)
            {
                groups = new CGroup[Groups.Length];
                for (int i = 0; i < Groups.Length; i++)
                {
                    groups[i] = (CGroup)Groups[i].Clone();
                }
            }

            if (Memories != null)
            {
                memories = new CMemory[Memories.Length];
                for (int i = 0; i < Memories.Length; i++)
                {
                    memories[i] = (CMemory)Memories[i].Clone();
                }
            }

            if (Crossovers != null)
            {
                crossovers = new CCrossover[Crossovers.GetLength(0), Crossovers.GetLength(1)];
                for (int i = 0; i < Crossovers.GetLength(0); i++)
                {
                    for (int j = 0; j < Crossovers.GetLength(1); j++)
                    {
                        crossovers[i, j] = (CCrossover)Crossovers[i, j].Clone();
                    }
                }
            }
            if (Equalizers != null)
            {
                equalizers = new CEqualizer[Equalizers.GetLength(0), Equalizers.GetLength(1)];
                for (int i = 0; i < Equalizers.GetLength(0); i++)
                {
                    for (int j = 0; j < Equalizers.GetLength(1); j++)
                    {
                        equalizers[i, j] = (CEqualizer)Equalizers[i, j].Clone();
                    }
                }
            }
            if (Delays != null)
            {
                delays = new CDelay[Delays.GetLength(0), Delays.GetLength(1)];
                for (int i = 0; i < Delays.GetLength(0); i++)
                {
                    for (int j = 0; j < Delays.GetLength(1); j++)
                    {
                        delays[i, j] = (CDelay)Delays[i, j].Clone();
                    }
                }
            }
            if (Levels != null)
            {
                levels = new CLevel[Levels.GetLength(0), Levels.GetLength(1)];
                for (int i = 0; i < Levels.GetLength(0); i++)
                {
                    for (int j = 0; j < Levels.GetLength(1); j++)
                    {
                        levels[i, j] = (CLevel)Levels[i, j].Clone();
                    }
                }
            }

            if (UserTuning != null)
            {
                userTuning = (CUserTuning)UserTuning.Clone();
            }

            if (Triggers != null)
            {
                triggers = new CTrigger[Triggers.Length];
                for (int i = 0; i < Triggers.Length; i++)
                {
                    // The derived trigger types are tested first so their own Clone is called; the
                    // result is stored in the base-typed array either way.
                    if (Triggers[i] is CTriggerGpHiIn)
                    {
                        triggers[i] = (CTriggerGpHiIn)((CTriggerGpHiIn)Triggers[i]).Clone();
                    }
                    else if (Triggers[i] is CTriggerGpLoIn)
                    {
                        triggers[i] = (CTriggerGpLoIn)((CTriggerGpLoIn)Triggers[i]).Clone();
                    }
                    else
                    {
                        triggers[i] = (CTrigger)Triggers[i].Clone();
                    }
                }
            }

            if (Features != null)
            {
                features = new CFeature[Features.Length];
                for (int i = 0; i < Features.Length; i++)
                {
                    // Features are cloned by Key. Keys 1, 2 and 129 go through their derived
                    // types, and 65 and 161 through the base class. Any other key leaves that slot
                    // of the new array null.
                    switch (Features[i].Key)
                    {
                        case 1:
                            features[i] = (CFeatureOnOffDelay)((CFeatureOnOffDelay)Features[i]).Clone();
                            break;
                        case 2:
                            features[i] = (CFeatureVolatileDefault)((CFeatureVolatileDefault)Features[i]).Clone();
                            break;
                        case 161:
                        case 65:
                            features[i] = (CFeature)Features[i].Clone();
                            break;
                        case 129:
                            features[i] = (CFeatureVOCALlite)((CFeatureVOCALlite)Features[i]).Clone();
                            break;
                    }
                }
            }

            if (Wizards != null)
            {
                wizards = new CWizard[Wizards.Length];
                for (int i = 0; i < Wizards.Length; i++)
                {
                    wizards[i] = (CWizard)Wizards[i].Clone();
                }
            }

            if (InputEqualizers != null)
            {
                // The number of lists is kept, and each list is rebuilt from new element clones in
                // the same element order.
                inputEqualizers = new List<CInputEqualizer>[InputEqualizers.GetLength(0)];
                for (int i = 0; i < InputEqualizers.GetLength(0); i++)
                {
                    inputEqualizers[i] = new List<CInputEqualizer>();
                    for (int j = 0; j < InputEqualizers[i].Count; j++)
                    {
                        inputEqualizers[i].Add((CInputEqualizer)InputEqualizers[i][j].Clone());
                    }
                }
            }
            if (InputDelays != null)
            {
                inputDelays = new List<CInputDelay>[InputDelays.GetLength(0)];
                for (int i = 0; i < InputDelays.GetLength(0); i++)
                {
                    inputDelays[i] = new List<CInputDelay>();
                    for (int j = 0; j < InputDelays[i].Count; j++)
                    {
                        inputDelays[i].Add((CInputDelay)InputDelays[i][j].Clone());
                    }
                }
            }

            // The freshly built parts are passed to the assigning constructor, which stores them
            // without copying again.
            return new DeviceConfiguration(device, sources, outputChannels, mixers, zones, groups, memories, crossovers, equalizers, delays, levels, userTuning, triggers, features, wizards, inputEqualizers, inputDelays);
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Starts as an empty array and is written only by DataValidator, so it always holds the
        /// outcome of the latest validation run.
        /// </summary>
        public DataValidationResult[] DataValidationResults { get; private set; } = new DataValidationResult[0];

        // default constructor, create an empty device configuration
        public DeviceConfiguration() { }

        // copy constructor, create an equal but still indepent copy
        public DeviceConfiguration(DeviceConfiguration deviceConfiguration)
        {
            // params are cloned to avoid references
            Device = null;
            // Every part is first cleared so that a part missing in the source stays null here;
            // the blocks below fill only the parts the source has.
            Sources = null;
            OutputChannels = null;
            Mixers = null;
            Zones = null;
            Groups = null;
            Memories = null;
            Crossovers = null;
            Equalizers = null;
            Delays = null;
            Levels = null;
            UserTuning = null;
            Triggers = null;
            Features = null;
            Wizards = null;
            InputEqualizers = null;
            InputDelays = null;

            // Each part below is cloned in the same way as in Clone, with the same type and key
            // dispatch.
            if (deviceConfiguration.Device != null) { Device = (CDevice)deviceConfiguration.Device.Clone(); }

            if (deviceConfiguration.Sources != null)
            {
                Sources = new CSource[deviceConfiguration.Sources.Length];
                for (int i = 0; i < deviceConfiguration.Sources.Length; i++)
                {
                    Sources[i] = (CSource)deviceConfiguration.Sources[i].Clone();
                }
            }
            if (deviceConfiguration.OutputChannels != null)
            {
                OutputChannels = new COutputChannel[deviceConfiguration.OutputChannels.Length];
                for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
                {
                    OutputChannels[i] = (COutputChannel)(deviceConfiguration.OutputChannels[i].Clone());
                }
            }

            if (deviceConfiguration.Mixers != null)
            {
                // The shape comes from the source's own dimensions, cell for cell.
                Mixers = new CMixer[deviceConfiguration.Mixers.GetLength(0), deviceConfiguration.Mixers.GetLength(1)];
                for (int i = 0; i < deviceConfiguration.Mixers.GetLength(0); i++)
                {
                    for (int j = 0; j < deviceConfiguration.Mixers.GetLength(1); j++)
                    {
                        Mixers[i, j] = (CMixer)deviceConfiguration.Mixers[i, j].Clone();
                    }
                }
            }

            if (deviceConfiguration.Zones != null)
            {
                Zones = new CZone[deviceConfiguration.Zones.Length];
                for (int i = 0; i < deviceConfiguration.Zones.Length; i++)
                {
                    Zones[i] = (CZone)deviceConfiguration.Zones[i].Clone();
                }
            }
            if (deviceConfiguration.Groups != null)
            {
                Groups = new CGroup[deviceConfiguration.Groups.Length];
                for (int i = 0; i < deviceConfiguration.Groups.Length; i++)
                {
                    Groups[i] = (CGroup)deviceConfiguration.Groups[i].Clone();
                }
            }
            if (deviceConfiguration.Memories != null)
            {
                Memories = new CMemory[deviceConfiguration.Memories.Length];
                for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
                {
                    Memories[i] = (CMemory)deviceConfiguration.Memories[i].Clone();
                }
            }

            if (deviceConfiguration.Crossovers != null)
            {
                Crossovers = new CCrossover[deviceConfiguration.Crossovers.GetLength(0), deviceConfiguration.Crossovers.GetLength(1)];
                for (int i = 0; i < deviceConfiguration.Crossovers.GetLength(0); i++)
                {
                    for (int j = 0; j < deviceConfiguration.Crossovers.GetLength(1); j++)
                    {
                        Crossovers[i, j] = (CCrossover)deviceConfiguration.Crossovers[i, j].Clone();
                    }
                }
            }
            if (deviceConfiguration.Equalizers != null)
            {
                Equalizers = new CEqualizer[deviceConfiguration.Equalizers.GetLength(0), deviceConfiguration.Equalizers.GetLength(1)];
                for (int i = 0; i < deviceConfiguration.Equalizers.GetLength(0); i++)
                {
                    for (int j = 0; j < deviceConfiguration.Equalizers.GetLength(1); j++)
                    {
                        Equalizers[i, j] = (CEqualizer)deviceConfiguration.Equalizers[i, j].Clone();
                    }
                }
            }
            if (deviceConfiguration.Delays != null)
            {
                Delays = new CDelay[deviceConfiguration.Delays.GetLength(0), deviceConfiguration.Delays.GetLength(1)];
                for (int i = 0; i < deviceConfiguration.Delays.GetLength(0); i++)
                {
                    for (int j = 0; j < deviceConfiguration.Delays.GetLength(1); j++)
                    {
                        Delays[i, j] = (CDelay)deviceConfiguration.Delays[i, j].Clone();
                    }
                }
            }
            if (deviceConfiguration.Levels != null)
            {
                Levels = new CLevel[deviceConfiguration.Levels.GetLength(0), deviceConfiguration.Levels.GetLength(1)];
                for (int i = 0; i < deviceConfiguration.Levels.GetLength(0); i++)
                {
                    for (int j = 0; j < deviceConfiguration.Levels.GetLength(1); j++)
                    {
                        Levels[i, j] = (CLevel)deviceConfiguration.Levels[i, j].Clone();
                    }
                }
            }

            if (deviceConfiguration.UserTuning != null)
            {
                UserTuning = (CUserTuning)deviceConfiguration.UserTuning.Clone();
            }

            if (deviceConfiguration.Triggers != null)
            {
                Triggers = new CTrigger[deviceConfiguration.Triggers.Length];
                for (int i = 0; i < deviceConfiguration.Triggers.Length; i++)
                {
                    // The derived trigger types are checked before the base case so that the
                    // derived Clone is used.
                    if (deviceConfiguration.Triggers[i] is CTriggerGpHiIn)
                    {
                        Triggers[i] = (CTriggerGpHiIn)((CTriggerGpHiIn)deviceConfiguration.Triggers[i]).Clone();
                    }
                    else if (deviceConfiguration.Triggers[i] is CTriggerGpLoIn)
                    {
                        Triggers[i] = (CTriggerGpLoIn)((CTriggerGpLoIn)deviceConfiguration.Triggers[i]).Clone();
                    }
                    else
                    {
                        Triggers[i] = (CTrigger)deviceConfiguration.Triggers[i].Clone();
                    }
                }
            }

            if (deviceConfiguration.Features != null)
            {
                Features = new CFeature[deviceConfiguration.Features.Length];
                for (int i = 0; i < deviceConfiguration.Features.Length; i++)
                {
                    // Same key dispatch as in Clone: a feature with any key other than 1, 2, 65,
                    // 129 or 161 leaves a null slot.
                    switch (deviceConfiguration.Features[i].Key)
                    {
                        case 1:
                            Features[i] = (CFeatureOnOffDelay)((CFeatureOnOffDelay)deviceConfiguration.Features[i]).Clone();
                            break;
                        case 2:
                            Features[i] = (CFeatureVolatileDefault)((CFeatureVolatileDefault)deviceConfiguration.Features[i]).Clone();
                            break;
                        case 161:
                        case 65:
                            Features[i] = (CFeature)deviceConfiguration.Features[i].Clone();
                            break;
                        case 129:
                            Features[i] = (CFeatureVOCALlite)((CFeatureVOCALlite)deviceConfiguration.Features[i]).Clone();
                            break;
                    }
                }
            }

            if (deviceConfiguration.Wizards != null)
            {
                Wizards = new CWizard[deviceConfiguration.Wizards.Length];
                for (int i = 0; i < deviceConfiguration.Wizards.Length; i++)
                {
                    Wizards[i] = (CWizard)deviceConfiguration.Wizards[i].Clone();
                }
            }

            if (deviceConfiguration.InputEqualizers != null)
            {
                // Each list is rebuilt from clones of the source list's elements, keeping their
                // order.
                InputEqualizers = new List<CInputEqualizer>[deviceConfiguration.InputEqualizers.GetLength(0)];
                for (int i = 0; i < deviceConfiguration.InputEqualizers.GetLength(0); i++)
                {
                    InputEqualizers[i] = new List<CInputEqualizer>();
                    for (int j = 0; j < deviceConfiguration.InputEqualizers[i].Count; j++)
                    {
                        InputEqualizers[i].Add((CInputEqualizer)deviceConfiguration.InputEqualizers[i][j].Clone());
                    }
                }
            }
            if (deviceConfiguration.InputDelays != null)
            {
                InputDelays = new List<CInputDelay>[deviceConfiguration.InputDelays.GetLength(0)];
                for (int i = 0; i < deviceConfiguration.InputDelays.GetLength(0); i++)
                {
                    InputDelays[i] = new List<CInputDelay>();
                    for (int j = 0; j < deviceConfiguration.InputDelays[i].Count; j++)
                    {
                        InputDelays[i].Add((CInputDelay)deviceConfiguration.InputDelays[i][j].Clone());
                    }
                }
            }
        }

        // construct the entire Configuration object from loaded items
        public DeviceConfiguration(CDevice device, CSource[] sources, COutputChannel[] outputChannels, CMixer[,] mixers,
                              CZone[] zones, CGroup[] groups, CMemory[] memories, CCrossover[,] crossovers, CEqualizer[,] equalizers,
                              CDelay[,] delays, CLevel[,] levels, CUserTuning userTuning, CTrigger[] triggers, CFeature[] features, CWizard[] wizards,
                              List<CInputEqualizer>[] inputEqualizers, List<CInputDelay>[] inputDelays)
        {
            // Stores the given references directly, so the caller's arrays and objects are shared
            // with this instance; Clone and the file loaders rely on this to hand over parts they
            // just built.
            Device = device;
            Sources = sources;
            OutputChannels = outputChannels;
            Mixers = mixers;
            Zones = zones;
            Groups = groups;
            Memories = memories;
            Crossovers = crossovers;
            Equalizers = equalizers;
            Delays = delays;
            Levels = levels;
            UserTuning = userTuning;
            Triggers = triggers;
            Features = features;
            Wizards = wizards;
            InputEqualizers = inputEqualizers;
            InputDelays = inputDelays;
        }

        // construct from encrypted file
        public DeviceConfiguration(string filePath)
        {
            // Reads the layout written by SaveToFile: every byte but the last four is the encoded
            // text, and the last four hold the checksum.
            XmlDocument doc = new XmlDocument();
            FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // A file shorter than four bytes gives a negative length here, and the array
            // allocation throws.
            byte[] byteArray = new byte[fileStream.Length - 4];
            fileStream.Read(byteArray, 0, (int)fileStream.Length - 4);
            byte[] encodedCheckSum = new byte[4];
            fileStream.Read(encodedCheckSum, 0, 4);
            // BitConverter uses the machine's byte order, the same order SaveToFile writes with.
            int fileCheckSum = BitConverter.ToInt32(encodedCheckSum, 0);
            // The checksum is the plain sum of the byte values as int; bytes 65, 66 and 67 sum to
            // 198.
            int checkSumCalc = byteArray.Sum(x => (int)x);
            fileStream.Close();

            // On a mismatch nothing is assigned, so every configuration part stays null and no
            // exception reports it. LoadFromFile reports the same case through its return value
            // instead.
            if (fileCheckSum == checkSumCalc)
            {
                string decryptedFileContent = SecurityManager.DecryptText(Encoding.ASCII.GetString(byteArray));
                doc.LoadXml(decryptedFileContent);

                // The XML constructor does the parsing, and its parts are then taken over by
                // reference.
                DeviceConfiguration devCfg = new DeviceConfiguration(doc);

                Device = devCfg.Device;
                Sources = devCfg.Sources;
                OutputChannels = devCfg.OutputChannels;
                Mixers = devCfg.Mixers;
                Zones = devCfg.Zones;
                Groups = devCfg.Groups;
                Memories = devCfg.Memories;
                Crossovers = devCfg.Crossovers;
                Equalizers = devCfg.Equalizers;
                Delays = devCfg.Delays;
                Levels = devCfg.Levels;
                UserTuning = devCfg.UserTuning;
                Triggers = devCfg.Triggers;
                Features = devCfg.Features;
                Wizards = devCfg.Wizards;
                InputEqualizers = devCfg.InputEqualizers;
                InputDelays = devCfg.InputDelays;
            }
        }


        // Restores the default configuration for the dsp as designed
        // Note: to be used with caution as it can generate loud outputs
        public void SetDefault()
        {
            // Resets the held objects in place without replacing any arrays or element objects;
            // items marked always disabled keep their state. Every source not always disabled
            // needs a list in InputEqualizers and InputDelays at its own position.
            if (Sources != null)
            {
                for (int i = 0; i < Sources.Length; i++)
                {
                    // Always-disabled sources are left untouched, together with their channels and
                    // input filters.
                    if (Sources[i].IsEnabled != CSource.SOURCE_ALWAYS_DISABLED)
                    {
                        // Sources marked always enabled keep that value; every other source
                        // becomes SOURCE_ENABLED.
                        if (Sources[i].IsEnabled != CSource.SOURCE_ALWAYS_ENABLED)
                        {
                            Sources[i].IsEnabled = CSource.SOURCE_ENABLED;
                        }
                        // enabledIpts counts only channels that are not always disabled and
                        // supplies the number in default tags, so numbering skips them. Example:
                        // four channels with the second always disabled get Input 1, no change,
                        // Input 2 and Input 3.
                        int enabledIpts = 0;

                        for (int j = 0; j < Sources[i].InputChannels.Length; j++)
                        {
                            if (Sources[i].InputChannels[j].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED)
                            {
                                enabledIpts++;
                                if (Sources[i].InputChannels[j].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_ENABLED)
                                {
                                    Sources[i].InputChannels[j].IsEnabled = CInputChannel.INPUTCHANNEL_ENABLED;
                                }

                                // In a source of exactly two channels, a channel with digital clip
                                // off and no sensitivity scale is tagged Opt L or Opt R by its
                                // counted position. Every other channel is tagged Input followed
                                // by its counted number.
                                if (Sources[i].InputChannels[j].DigitalClipEnabled == 0 &&
                                    (Sources[i].InputChannels[j].SensitivityScale?.Length ?? 0) == 0 &&
                                    Sources[i].InputChannels.Length == 2)
                                {
                                    if (enabledIpts == 1)
                                    {
                                        Sources[i].InputChannels[j].Tag = "Opt L";
                                    }
                                    else if (enabledIpts == 2)
                                    {
                                        Sources[i].InputChannels[j].Tag = "Opt R";
                                    }
                                }
                                else
                                {
                                    Sources[i].InputChannels[j].Tag = "Input " + (enabledIpts).ToString();
                                }

                                // Sensitivity becomes 15 when it is not byte.MaxValue and the
                                // scale has more than 15 entries; a missing scale makes the lifted
                                // comparison false, so the value is kept.
                                if (Sources[i].InputChannels[j].Sensitivity != byte.MaxValue &&
                                    Sources[i].InputChannels[j].SensitivityScale?.Length > 15)
                                {
                                    Sources[i].InputChannels[j].Sensitivity = 15;
                                }
                            }
                        }

                        // For a source with input filters, each channel's sections are flattened,
                        // switched to type 1 where the mask allows it, and given defaults. The
                        // equalizer is then bypassed and the channel's input delay set to zero.
                        // Both lists must have at least one entry per input channel, because j
                        // runs over the channel count.
                        if (InputEqualizers[i].Count > 0)
                        {
                            for (int j = 0; j < Sources[i].InputChannels.Length; j++)
                            {
                                for (int k = 0; k < InputEqualizers[i][j].Sections.Length; k++)
                                {
                                    InputEqualizers[i][j].Sections[k].SetFlat();
                                    if (InputEqualizers[i][j].Sections[k].TypeMaskCollection.Contains((byte)1))
                                    {
                                        InputEqualizers[i][j].Sections[k].Type = 1;
                                    }
                                    // SetDefault is called after any type change to the section.
                                    InputEqualizers[i][j].Sections[k].SetDefault();
                                }

                                InputEqualizers[i][j].Bypass = (byte)CEqualizer.EqualizerCtrl.BypassOn;
                                if (InputEqualizers[i][j].Type != 1 &&
                                    InputEqualizers[i][j].TypeMaskCollection.Contains((byte)1))
                                {
                                    InputEqualizers[i][j].Type = 1;
                                }
                                InputDelays[i][j].DelayInSamples = 0;
                            }
                        }
                    }

                }
            }

            if (OutputChannels != null)
            {
                // Output numbering counts only outputs that are not always disabled. Example:
                // three outputs with the first always disabled end as no change, Output 1 and
                // Output 2.
                int enabledOcs = 0;
                for (int i = 0; i < OutputChannels.Length; i++)
                {
                    if (OutputChannels[i].IsEnabled != COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED)
                    {
                        enabledOcs++;
                        if (OutputChannels[i].IsEnabled != COutputChannel.OUTPUTCHANNEL_ALWAYS_ENABLED)
                        {
                            // Unlike sources, outputs are switched to disabled unless marked
                            // always enabled, so after a reset only outputs marked always enabled
                            // stay active.
                            OutputChannels[i].IsEnabled = COutputChannel.OUTPUTCHANNEL_DISABLED;
                        }
                        // Bridging, position, loudspeaker type and model, mute and solo are
                        // cleared for every output that is not always disabled, including the
                        // always-enabled ones.
                        OutputChannels[i].Bridge = COutputChannel.BRIDGE_OFF;
                        OutputChannels[i].Tag = "Output " + (enabledOcs).ToString();
                        OutputChannels[i].SetOutputChannelPosition(OutputChannelPosition.Unknown, Groups);
                        OutputChannels[i].SetOutputLoudspeakerType(OutputLoudspeakerType.Unknown);
                        OutputChannels[i].SetOutputLoudspeakerModel(string.Empty);
                        OutputChannels[i].Mute = 0;
                        OutputChannels[i].Solo = 0;
                    }
                }
            }
            if (Mixers != null)
            {
                for (int i = 0; i < Mixers.GetLength(0); i++)
                {
                    for (int j = 0; j < Mixers.GetLength(1); j++)
                    {
                        // ResetSends is applied to every cell, whether the source and output are
                        // enabled or not.
                        Mixers[i, j].ResetSends();
                    }
                }
            }
            if (Zones != null)
            {
                // All zone memberships are moved into the first zone and the other zones are
                // emptied; the merged list is sorted by key but duplicates are kept. Example: zone
                // one holding 3 and 1 and zone two holding 2 end as 1, 2, 3 and empty.
                if (Zones.Length > 1)
                {
                    for (int i = 1; i < Zones.Length; i++)
                    {
                        for (int j = 0; j < Zones[i].ZoneOutputChannelRefs.Count; j++)
                        {
                            Zones[0].ZoneOutputChannelRefs.Add(Zones[i].ZoneOutputChannelRefs[j]);
                        }
                        Zones[i].ZoneOutputChannelRefs.Clear();
                    }
                    Zones[0].ZoneOutputChannelRefs.Sort();
                }
            }
            if (Crossovers != null)
            {
                for (int i = 0; i < Crossovers.GetLength(0); i++)
                {
                    for (int j = 0; j < Crossovers.GetLength(1); j++)
                    {
                        // Every crossover in every memory is flattened.
                        Crossovers[i, j].SetFlat();
                    }
                }
            }
            if (Equalizers != null)
            {
                for (int i = 0; i < Equalizers.GetLength(0); i++)
                {
                    for (int j = 0; j < Equalizers.GetLength(1); j++)
                    {
                        // Same per-section sequence as for the input equalizers: flatten, switch
                        // to type 1 when the mask contains it and the section has another type,
                        // then apply defaults. Afterwards the equalizer itself is bypassed and
                        // moved to type 1 if allowed.
                        for (int k = 0; k < Equalizers[i, j].Sections.Length; k++)
                        {
                            Equalizers[i, j].Sections[k].SetFlat();
                            if (Equalizers[i, j].Sections[k].Type != 1 &&
                                Equalizers[i, j].Sections[k].TypeMaskCollection.Contains((byte)1))
                            {
                                Equalizers[i, j].Sections[k].Type = 1;
                            }
                            Equalizers[i, j].Sections[k].SetDefault();
                        }

                        Equalizers[i, j].Bypass = (byte)CEqualizer.EqualizerCtrl.BypassOn;
                        if (Equalizers[i, j].Type != 1 &&
                            Equalizers[i, j].TypeMaskCollection.Contains((byte)1))
                        {
                            Equalizers[i, j].Type = 1;
                        }
                    }
                }
            }
            if (Delays != null)
            {
                for (int i = 0; i < Delays.GetLength(0); i++)
                {
                    for (int j = 0; j < Delays.GetLength(1); j++)
                    {
                        // Time of flight, delay and correction are zeroed for every memory and
                        // output.
                        Delays[i, j].TimeOfFlight = 0;
                        Delays[i, j].DelayInSamples = 0;
                        Delays[i, j].DelayCorrection = 0;
                    }
                }
            }
            if (Levels != null)
            {
                for (int i = 0; i < Levels.GetLength(0); i++)
                {
                    for (int j = 0; j < Levels.GetLength(1); j++)
                    {
                        // Every level in every memory is set to the same value, 48.
                        Levels[i, j].Level = 48;
                    }
                }
            }

        }

        // update objects from file
        public void SetDevice(CDevice device)
        {
            // Copies only sampling frequency, volume, current source and current memory into the
            // existing Device object; all other device fields are kept, and Device must already
            // exist.
            Device.SamplingFrequency = device.SamplingFrequency;
            Device.Volume = device.Volume;
            Device.CurrentSource = device.CurrentSource;
            Device.CurrentMemory = device.CurrentMemory;
        }

        // update objects of number 'sourceIndex'
        public void SetSource(CSource source, byte sourceIndex)
        {
            // Source numbers are 1-based, so number n writes Sources[n - 1]; numbers above the
            // source count are ignored.
            if (sourceIndex > Sources.Length)
            {
                return;
            }

            Sources[sourceIndex - 1].Tag = source.Tag;
            Sources[sourceIndex - 1].IsEnabled = source.IsEnabled;
            // Loops over this configuration's channel count, reads the incoming channel at the
            // same position and forwards that channel's own Key as its number, so the incoming
            // source must have at least as many channels.
            for (int i = 0; i < Sources[sourceIndex - 1].InputChannels.Length; i++)
            {
                SetInputChannel((CInputChannel)source.InputChannels[i], sourceIndex, source.InputChannels[i].Key);
            }
        }

        // update objects of number 'inputChannelIndex' for the source 'sourceIndex'
        public void SetInputChannel(CInputChannel inputChannel, byte sourceIndex, byte inputChannelIndex)
        {
            // Copies only tag, paint, enabled state, digital clip, sensitivity and info; source
            // and channel numbers are 1-based and are not range-checked here.
            Sources[sourceIndex - 1].InputChannels[inputChannelIndex - 1].Tag = inputChannel.Tag;
            Sources[sourceIndex - 1].InputChannels[inputChannelIndex - 1].Paint = inputChannel.Paint;
            Sources[sourceIndex - 1].InputChannels[inputChannelIndex - 1].IsEnabled = inputChannel.IsEnabled;
            Sources[sourceIndex - 1].InputChannels[inputChannelIndex - 1].DigitalClip = inputChannel.DigitalClip;
            Sources[sourceIndex - 1].InputChannels[inputChannelIndex - 1].Sensitivity = inputChannel.Sensitivity;
            Sources[sourceIndex - 1].InputChannels[inputChannelIndex - 1].Info = inputChannel.Info;
        }

        // update objects of number 'outputChannelIndex' for the source 'sourceIndex'
        public void SetOutputChannel(COutputChannel outputChannel, byte outputChannelIndex, bool resetZone = false, bool resetGroup = false)
        {
            // Output numbers are 1-based; numbers above the output count are ignored.
            if (outputChannelIndex > OutputChannels.Length)
            {
                return;
            }

            OutputChannels[outputChannelIndex - 1].Tag = outputChannel.Tag;
            OutputChannels[outputChannelIndex - 1].Paint = outputChannel.Paint;
            OutputChannels[outputChannelIndex - 1].Mute = outputChannel.Mute;
            OutputChannels[outputChannelIndex - 1].Solo = outputChannel.Solo;
            OutputChannels[outputChannelIndex - 1].DigitalClip = outputChannel.DigitalClip;
            OutputChannels[outputChannelIndex - 1].Bridge = outputChannel.Bridge;
            OutputChannels[outputChannelIndex - 1].Info = outputChannel.Info;
            OutputChannels[outputChannelIndex - 1].IsEnabled = outputChannel.IsEnabled;

            // With resetZone the output's key is removed from every zone and then appended to the
            // first zone; List.Remove drops only the first occurrence in each zone.
            if (resetZone)
            {
                for (int i = 0; i < Zones.Length; i++)
                {
                    Zones[i].ZoneOutputChannelRefs.Remove(OutputChannels[outputChannelIndex - 1].Key);
                }
                if (Zones.Length > 0)
                {
                    Zones[0].ZoneOutputChannelRefs.Add(OutputChannels[outputChannelIndex - 1].Key);
                }
            }

            // With resetGroup the key is removed from each group and added nowhere, leaving group
            // membership to be rebuilt later, as SetDeviceConfiguration does through SetGroup.
            if (resetGroup)
            {
                for (int i = 0; i < Groups.Length; i++)
                {
                    Groups[i].GroupOutputChannelRefs.Remove(OutputChannels[outputChannelIndex - 1].Key);
                }
            }
        }

        // update objects of number 'sourceIndex' & 'outputChannelIndex'
        public void SetMixer(CMixer mixer, byte sourceIndex, byte outputChannelIndex)
        {
            // Both numbers are 1-based and checked only against their upper bounds.
            if (sourceIndex > Sources.Length || outputChannelIndex > OutputChannels.Length)
            {
                return;
            }

            // Copies sends position by position over the length of the held mixer, so the incoming
            // mixer needs at least that many sends, and any extra incoming sends are dropped.
            for (int i = 0; i < Mixers[sourceIndex - 1, outputChannelIndex - 1].Sends.Length; i++)
            {
                Mixers[sourceIndex - 1, outputChannelIndex - 1].Sends[i] = mixer.Sends[i];
            }
        }

        // update objects of number 'zoneIndex'
        public void SetZone(CZone zone, byte zoneIndex)
        {
            if (zoneIndex > Zones.Length)
            {
                return;
            }

            Zones[zoneIndex - 1].Tag = zone.Tag;
            Zones[zoneIndex - 1].IsEnabled = zone.IsEnabled;
            Zones[zoneIndex - 1].Volume = zone.Volume;
            // Membership is replaced only when both lists exist; otherwise the held list is left
            // as it is.
            if (Zones[zoneIndex - 1].ZoneOutputChannelRefs != null && zone.ZoneOutputChannelRefs != null)
            {
                Zones[zoneIndex - 1].ZoneOutputChannelRefs.Clear(); // clear zone output channels
                // Keeps only incoming keys that name an existing output, in incoming order;
                // unknown keys are dropped and repeated keys kept. Example: incoming keys 2, 9 and
                // 2 with outputs 1 to 4 give 2, 2.
                for (int i = 0; i < zone.ZoneOutputChannelRefs.Count; i++)
                {
                    for (int j = 0; j < OutputChannels.Length; j++)
                    {
                        if (OutputChannels[j].Key == zone.ZoneOutputChannelRefs[i])
                        {
                            Zones[zoneIndex - 1].ZoneOutputChannelRefs.Add(OutputChannels[j].Key);
                            break;
                        }
                    }
                }
            }
        }

        // update objects of number 'groupIndex'
        public void SetGroup(CGroup group, byte groupIndex)
        {
            if (groupIndex > Groups.Length)
            {
                return;
            }

            Groups[groupIndex - 1].Tag = group.Tag;
            Groups[groupIndex - 1].IsEnabled = group.IsEnabled;
            Groups[groupIndex - 1].Volume = group.Volume;
            // Group membership follows the same rules as zones: replaced only when both lists
            // exist, and only keys of existing outputs are kept.
            if (Groups[groupIndex - 1].GroupOutputChannelRefs != null && group.GroupOutputChannelRefs != null)
            {
                Groups[groupIndex - 1].GroupOutputChannelRefs.Clear(); // clear group output channels
                for (int i = 0; i < group.GroupOutputChannelRefs.Count; i++)
                {
                    for (int j = 0; j < OutputChannels.Length; j++)
                    {
                        if (OutputChannels[j].Key == group.GroupOutputChannelRefs[i])
                        {
                            Groups[groupIndex - 1].GroupOutputChannelRefs.Add(OutputChannels[j].Key);
                            break;
                        }
                    }
                }
            }
        }

        // update objects of number 'memoryIndex'
        public void SetMemory(CMemory memory, byte memoryIndex)
        {
            if (memoryIndex > Memories.Length)
            {
                return;
            }

            Memories[memoryIndex - 1].Tag = memory.Tag;
            Memories[memoryIndex - 1].IsEnabled = memory.IsEnabled;
            // Source references are filtered the same way, keeping only keys of existing sources
            // in incoming order.
            if (Memories[memoryIndex - 1].MemorySourceRefs != null && memory.MemorySourceRefs != null)
            {
                Memories[memoryIndex - 1].MemorySourceRefs.Clear(); // clear selected source
                for (int i = 0; i < memory.MemorySourceRefs.Count; i++)
                {
                    for (int j = 0; j < Sources.Length; j++)
                    {
                        if (Sources[j].Key == memory.MemorySourceRefs[i])
                        {
                            Memories[memoryIndex - 1].MemorySourceRefs.Add(Sources[j].Key);
                            break;
                        }
                    }
                }

                // Listening points are copied only inside the branch where both source-reference
                // lists exist, and only when the held array is at least as long as the incoming
                // one; held entries beyond the incoming length keep their values.
                if (Memories[memoryIndex - 1].MemoryZoneListeningPoint != null && memory.MemoryZoneListeningPoint != null)
                {
                    if (Memories[memoryIndex - 1].MemoryZoneListeningPoint.Length >= memory.MemoryZoneListeningPoint.Length)
                    {
                        for (int i = 0; i < memory.MemoryZoneListeningPoint.Length; i++)
                        {
                            Memories[memoryIndex - 1].MemoryZoneListeningPoint[i] = memory.MemoryZoneListeningPoint[i];
                        }
                    }
                }
            }
        }

        // update objects of number 'memoryIndex' & 'outputChannelIndex'
        public void SetCrossover(CCrossover crossover, byte memoryIndex, byte outputChannelIndex)
        {
            // Memory and output numbers are 1-based and select the table cell [memory - 1, output
            // - 1].
            if (memoryIndex > Memories.Length || outputChannelIndex > OutputChannels.Length)
            {
                return;
            }

            Crossovers[memoryIndex - 1, outputChannelIndex - 1].Name = crossover.Name;
            Crossovers[memoryIndex - 1, outputChannelIndex - 1].Type = crossover.Type;
            Crossovers[memoryIndex - 1, outputChannelIndex - 1].HighPassOrder = crossover.HighPassOrder;
            Crossovers[memoryIndex - 1, outputChannelIndex - 1].HighPassFrequency = crossover.HighPassFrequency;
            Crossovers[memoryIndex - 1, outputChannelIndex - 1].LowPassOrder = crossover.LowPassOrder;
            Crossovers[memoryIndex - 1, outputChannelIndex - 1].LowPassFrequency = crossover.LowPassFrequency;
            Crossovers[memoryIndex - 1, outputChannelIndex - 1].InvertPhase = crossover.InvertPhase;

            // Each section array is updated only when the held one has at least as many sections:
            // all held sections are flattened, then the first N are copied. Example: 4 held and 2
            // incoming leave sections 0 and 1 copied and 2 and 3 flat; 2 held and 4 incoming leave
            // the held sections unchanged.
            if (Crossovers[memoryIndex - 1, outputChannelIndex - 1].HighPassSections.Length >= crossover.HighPassSections.Length)
            {
                foreach (Biquad section in Crossovers[memoryIndex - 1, outputChannelIndex - 1].HighPassSections) { section.SetFlat(); }
                for (int i = 0; i < crossover.HighPassSections.Length; i++)
                {
                    Crossovers[memoryIndex - 1, outputChannelIndex - 1].HighPassSections[i].CopyFrom(crossover.HighPassSections[i]);
                }
            }
            if (Crossovers[memoryIndex - 1, outputChannelIndex - 1].LowPassSections.Length >= crossover.LowPassSections.Length)
            {
                foreach (Biquad section in Crossovers[memoryIndex - 1, outputChannelIndex - 1].LowPassSections) { section.SetFlat(); }
                for (int i = 0; i < crossover.LowPassSections.Length; i++)
                {
                    Crossovers[memoryIndex - 1, outputChannelIndex - 1].LowPassSections[i].CopyFrom(crossover.LowPassSections[i]);
                }
            }
        }

        // update objects of number 'memoryIndex' & 'outputChannelIndex'
        public void SetEqualizer(CEqualizer equalizer, byte memoryIndex, byte outputChannelIndex)
        {
            if (memoryIndex > Memories.Length || outputChannelIndex > OutputChannels.Length)
            {
                return;
            }

            // There is no section-count check here: all held sections are flattened and one is
            // copied per incoming section, so the incoming equalizer must not have more sections
            // than the held one.
            Equalizers[memoryIndex - 1, outputChannelIndex - 1].Type = equalizer.Type;
            Equalizers[memoryIndex - 1, outputChannelIndex - 1].Bypass = equalizer.Bypass;
            foreach (BiquadSection section in Equalizers[memoryIndex - 1, outputChannelIndex - 1].Sections) { section.SetFlat(); }
            for (int i = 0; i < equalizer.Sections.Length; i++)
            {
                Equalizers[memoryIndex - 1, outputChannelIndex - 1].Sections[i].CopyFrom(equalizer.Sections[i]);
            }
        }

        // update objects of number 'memoryIndex' & 'outputChannelIndex'
        public void SetDelay(CDelay delay, byte memoryIndex, byte outputChannelIndex)
        {
            if (memoryIndex > Memories.Length || outputChannelIndex > OutputChannels.Length)
            {
                return;
            }

            // check if the delay value is still in the allowed range, after changing sampling rates
            if (delay.DelayInSamples + delay.DelayCorrection <= OutputChannels[outputChannelIndex - 1].MaximumDelayInSamples)
            {
                // Reached only when delay plus correction is within the output's
                // MaximumDelayInSamples; otherwise all three fields keep their previous values and
                // no error is raised. Example: with a maximum of 1000, a delay of 900 and a
                // correction of 150 total 1050 and are skipped.
                Delays[memoryIndex - 1, outputChannelIndex - 1].TimeOfFlight = delay.TimeOfFlight;
                Delays[memoryIndex - 1, outputChannelIndex - 1].DelayInSamples = delay.DelayInSamples;
                Delays[memoryIndex - 1, outputChannelIndex - 1].DelayCorrection = delay.DelayCorrection;
            }
        }

        // update objects of number 'memoryIndex' & 'outputChannelIndex'
        public void SetLevel(CLevel level, byte memoryIndex, byte outputChannelIndex)
        {
            if (memoryIndex > Memories.Length || outputChannelIndex > OutputChannels.Length)
            {
                return;
            }

            // Only the level value is copied.
            Levels[memoryIndex - 1, outputChannelIndex - 1].Level = level.Level;
        }

        // update objects of number 'userTuning'
        public void SetUserTuning(CUserTuning userTuning)
        {
            // A null tuning is ignored; otherwise the held UserTuning must exist and have at least
            // as many sections as the incoming one.
            if (userTuning != null)
            {
                UserTuning.Tag = userTuning.Tag;
                UserTuning.Type = userTuning.Type;
                UserTuning.IsEnabled = userTuning.IsEnabled;
                UserTuning.Bypass = userTuning.Bypass;
                foreach (BiquadSection section in UserTuning.Sections) { section.SetFlat(); }
                for (int i = 0; i < userTuning.Sections.Length; i++)
                {
                    UserTuning.Sections[i].CopyFrom(userTuning.Sections[i]);
                }
            }
        }

        public void SetInputEqualizer(CInputEqualizer inputEqualizer, byte sourceIndex, byte inputChannelIndex)
        {
            // The source number is tested first, so Sources[sourceIndex - 1] is indexed only for
            // numbers within the upper bound.
            if (sourceIndex > Sources.Length || inputChannelIndex > Sources[sourceIndex - 1].InputChannels.Length)
            {
                return;
            }
            // ElementAt picks the channel's equalizer at position number minus one in the source's
            // list.
            InputEqualizers[sourceIndex - 1].ElementAt(inputChannelIndex - 1).Type = inputEqualizer.Type;
            InputEqualizers[sourceIndex - 1].ElementAt(inputChannelIndex - 1).Bypass = inputEqualizer.Bypass;
            foreach (BiquadSection section in InputEqualizers[sourceIndex - 1].ElementAt(inputChannelIndex - 1).Sections) { section.SetFlat(); }
            for (int i = 0; i < inputEqualizer.Sections.Length; i++)
            {
                InputEqualizers[sourceIndex - 1].ElementAt(inputChannelIndex - 1).Sections[i].CopyFrom(inputEqualizer.Sections[i]);
            }
        }

        public void SetInputDelay(CInputDelay inputDelay, byte sourceIndex, byte inputChannelIndex)
        {
            if (sourceIndex > Sources.Length || inputChannelIndex > Sources[sourceIndex - 1].InputChannels.Length)
            {
                return;
            }

            // check if the delay value is still in the allowed range, after changing sampling rates
            if (inputDelay.DelayInSamples <= Sources[sourceIndex - 1].InputChannels[inputChannelIndex - 1].MaximumDelayInSamples)
            {
                // Stored only when within the input channel's MaximumDelayInSamples; a larger
                // value leaves the previous delay in place.
                InputDelays[sourceIndex - 1].ElementAt(inputChannelIndex - 1).DelayInSamples = inputDelay.DelayInSamples;
            }
        }

        /// <summary>
        /// Pushes every part of dc into the objects held here by their keys rather than replacing
        /// arrays, so the shape of this configuration stays fixed. The order matters. Outputs are
        /// applied with zone and group reset before SetZone and SetGroup rebuild membership from
        /// dc. SetZone and SetMemory filter references against outputs and sources already in
        /// place.
        /// </summary>
        public void SetDeviceConfiguration(DeviceConfiguration dc)
        {
            SetDevice(dc.Device);

            for (int i = 0; i < dc.Sources.Length; i++)
            {
                SetSource(dc.Sources[i], dc.Sources[i].Key);
            }

            if (dc.InputEqualizers != null)
            {
                for (int i = 0; i < dc.InputEqualizers.Length; i++)
                {
                    // Each input list is applied to the first source of dc whose channel count
                    // equals the list length, using that source's key and its channels' keys as
                    // numbers.
                    for (int j = 0; j < dc.Sources.Length; j++)
                    {
                        if (dc.InputEqualizers[i].Count == dc.Sources[j].InputChannels.Length)
                        {
                            for (int k = 0; k < dc.Sources[j].InputChannels.Length; k++)
                            {
                                SetInputEqualizer(dc.InputEqualizers[i].ElementAt(k), dc.Sources[j].Key, dc.Sources[j].InputChannels[k].Key);
                            }
                            break;
                        }
                    }

                }
            }

            if (dc.InputDelays != null)
            {
                for (int i = 0; i < dc.InputDelays.Length; i++)
                {
                    for (int j = 0; j < dc.Sources.Length; j++)
                    {
                        if (dc.InputDelays[i].Count == dc.Sources[j].InputChannels.Length)
                        {
                            for (int k = 0; k < dc.Sources[j].InputChannels.Length; k++)
                            {
                                SetInputDelay(dc.InputDelays[i].ElementAt(k), dc.Sources[j].Key, dc.Sources[j].InputChannels[k].Key);
                            }
                            break;
                        }
                    }

                }
            }

            for (int i = 0; i < dc.OutputChannels.Length; i++)
            {
                // Both resets are requested, so every output leaves its zones and groups here and
                // is placed back by the SetZone and SetGroup loops further down.
                SetOutputChannel(dc.OutputChannels[i], (byte)dc.OutputChannels[i].Key, true, true);
            }

            for (int i = 0; i < dc.Sources.Length; i++)
            {
                for (int j = 0; j < dc.OutputChannels.Length; j++)
                {
                    // Each cell is placed by its own SourceRef and OutputChannelRef, so dc's table
                    // may be ordered differently from this one.
                    SetMixer(dc.Mixers[i, j], (byte)dc.Mixers[i, j].SourceRef, (byte)dc.Mixers[i, j].OutputChannelRef);
                }
            }

            for (int i = 0; i < dc.Memories.Length; i++)
            {
                SetMemory(dc.Memories[i], dc.Memories[i].Key);
            }

            for (int i = 0; i < dc.Memories.Length; i++)
            {
                for (int j = 0; j < dc.OutputChannels.Length; j++)
                {
                    // Each per-memory block is placed by its own MemoryRef and OutputChannelRef;
                    // SetDelay skips delays that exceed the held output's maximum.
                    SetCrossover(dc.Crossovers[i, j], dc.Crossovers[i, j].MemoryRef, dc.Crossovers[i, j].OutputChannelRef);
                    SetEqualizer(dc.Equalizers[i, j], dc.Equalizers[i, j].MemoryRef, dc.Equalizers[i, j].OutputChannelRef);
                    SetDelay(dc.Delays[i, j], dc.Delays[i, j].MemoryRef, dc.Delays[i, j].OutputChannelRef);
                    SetLevel(dc.Levels[i, j], dc.Levels[i, j].MemoryRef, dc.Levels[i, j].OutputChannelRef);
                }
            }

            for (int i = 0; i < dc.Zones.Length; i++)
            {
                SetZone(dc.Zones[i], dc.Zones[i].Key);
            }

            for (int i = 0; i < dc.Groups.Length; i++)
            {
                SetGroup(dc.Groups[i], dc.Groups[i].Key);
            }

            SetUserTuning(dc.UserTuning);

            // Triggers, features and wizards are stored by reference at the same positions, so
            // afterwards they are shared with dc; the held arrays must be at least as long as
            // dc's.
            if (dc.Triggers != null)
            {
                for (int i = 0; i < dc.Triggers.Length; i++)
                {
                    if (dc.Triggers[i] is CTriggerGpHiIn)
                    {
                        Triggers[i] = (CTriggerGpHiIn)dc.Triggers[i];
                    }
                    else if (dc.Triggers[i] is CTriggerGpLoIn)
                    {
                        Triggers[i] = (CTriggerGpLoIn)dc.Triggers[i];
                    }
                    else if (dc.Triggers[i] != null)
                    {
                        Triggers[i] = dc.Triggers[i];
                    }
                }
            }

            if (dc.Features != null)
            {
                for (int i = 0; i < dc.Features.Length; i++)
                {
                    if (dc.Features[i] != null)
                    {
                        // A feature whose key is not in the switch is not stored, and the held
                        // slot keeps its previous object.
                        switch (dc.Features[i].Key)
                        {
                            case 1:
                                Features[i] = (CFeatureOnOffDelay)dc.Features[i];
                                break;
                            case 2:
                                Features[i] = (CFeatureVolatileDefault)dc.Features[i];
                                break;
                            case 161:
                            case 65:
                                Features[i] = dc.Features[i];
                                break;
                            case 129:
                                Features[i] = (CFeatureVOCALlite)dc.Features[i];
                                break;
                        }
                    }
                }
            }

            if (dc.Wizards != null)
            {
                for (int i = 0; i < dc.Wizards.Length; i++)
                {
                    if (dc.Wizards[i] != null)
                    {
                        Wizards[i] = dc.Wizards[i];
                    }
                }
            }
        }

        // used to apply all changes to the configuration (device, sources, ...);
        // fill all elements of doc (no setting of attributes / values)

        public void CreateXmlDocument(ref XmlDocument document)
        {
            // Builds the saved layout under a DeviceConfiguration root in a fixed order, from
            // Device through Features. Each section container is written even when its part is
            // null, so it appears empty rather than missing. The XML constructor finds sections by
            // name.
            XmlElement docElement = document.CreateElement("DeviceConfiguration");

            // Device is not null-checked like the other parts, so it must be set before saving.
            XmlElement eltDevice = Device.CreateXmlElement(ref document);
            docElement.AppendChild(eltDevice);

            XmlElement eltSources = document.CreateElement("Sources");
            if (Sources != null)
            {
                for (int i = 0; i < Sources.Length; i++)
                {
                    eltSources.AppendChild(Sources[i].CreateXmlElement(ref document));
                }
            }
            docElement.AppendChild(eltSources);

            XmlElement eltInEqs = document.CreateElement("InputEqualizers");
            if (InputEqualizers != null)
            {
                // Input lists are written in list order, each one in as many entries as the first
                // source whose channel count equals the list length.
                for (int i = 0; i < InputEqualizers.Length; i++)
                {
                    for (int j = 0; j < Sources.Length; j++)
                    {
                        if (InputEqualizers[i].Count == Sources[j].InputChannels.Length)
                        {
                            for (int k = 0; k < Sources[j].InputChannels.Length; k++)
                            {
                                eltInEqs.AppendChild(InputEqualizers[i].ElementAt(k).CreateXmlElement(ref document));
                            }
                            break;
                        }
                    }

                }
            }
            docElement.AppendChild(eltInEqs);

            XmlElement eltInDelays = document.CreateElement("InputDelays");
            if (InputDelays != null)
            {
                for (int i = 0; i < InputDelays.Length; i++)
                {
                    for (int j = 0; j < Sources.Length; j++)
                    {
                        if (InputDelays[i].Count == Sources[j].InputChannels.Length)
                        {
                            for (int k = 0; k < Sources[j].InputChannels.Length; k++)
                            {
                                eltInDelays.AppendChild(InputDelays[i].ElementAt(k).CreateXmlElement(ref document));
                            }
                            break;
                        }
                    }

                }
            }
            docElement.AppendChild(eltInDelays);

            XmlElement eltOutputChannels = document.CreateElement("OutputChannels");
            if (OutputChannels != null)
            {
                for (int i = 0; i < OutputChannels.Length; i++)
                {
                    eltOutputChannels.AppendChild(OutputChannels[i].CreateXmlElement(ref document));
                }
            }
            docElement.AppendChild(eltOutputChannels);

            XmlElement eltMixers = document.CreateElement("Mixers");
            if (Mixers != null)
            {
                // Mixers are written row by row, so all outputs of the first source come before
                // those of the next; the reader regroups them by SourceRef.
                for (int i = 0; i < Mixers.GetLength(0); i++)
                {
                    for (int j = 0; j < Mixers.GetLength(1); j++)
                    {
                        eltMixers.AppendChild(Mixers[i, j].CreateXmlElement(ref document));
                    }
                }
            }
            docElement.AppendChild(eltMixers);

            XmlElement eltZones = document.CreateElement("Zones");
            if (Zones != null)
            {
                for (int i = 0; i < Zones.Length; i++)
                {
                    eltZones.AppendChild(Zones[i].CreateXmlElement(ref document));
                }
            }
            docElement.AppendChild(eltZones);

            XmlElement eltGroups = document.CreateElement("Groups");
            if (Groups != null)
            {
                for (int i = 0; i < Groups.Length; i++)
                {
                    eltGroups.AppendChild(Groups[i].CreateXmlElement(ref document));
                }
            }
            docElement.AppendChild(eltGroups);

            XmlElement eltMemories = document.CreateElement("Memories");
            if (Memories != null)
            {
                for (int i = 0; i < Memories.Length; i++)
                {
                    eltMemories.AppendChild(Memories[i].CreateXmlElement(ref document));
                }
            }
            docElement.AppendChild(eltMemories);

            XmlElement eltCrossovers = document.CreateElement("Crossovers");
            if (Crossovers != null)
            {
                for (int i = 0; i < Crossovers.GetLength(0); i++)
                {
                    for (int j = 0; j < Crossovers.GetLength(1); j++)
                    {
                        eltCrossovers.AppendChild(Crossovers[i, j].CreateXmlElement(ref document));
                    }
                }
            }
            docElement.AppendChild(eltCrossovers);

            XmlElement eltEqualizers = document.CreateElement("Equalizers");
            if (Equalizers != null)
            {
                for (int i = 0; i < Equalizers.GetLength(0); i++)
                {
                    for (int j = 0; j < Equalizers.GetLength(1); j++)
                    {
                        eltEqualizers.AppendChild(Equalizers[i, j].CreateXmlElement(ref document));
                    }
                }
            }
            docElement.AppendChild(eltEqualizers);

            XmlElement eltDelays = document.CreateElement("Delays");
            if (Delays != null)
            {
                for (int i = 0; i < Delays.GetLength(0); i++)
                {
                    for (int j = 0; j < Delays.GetLength(1); j++)
                    {
                        eltDelays.AppendChild(Delays[i, j].CreateXmlElement(ref document));
                    }
                }
            }
            docElement.AppendChild(eltDelays);

            XmlElement eltLevels = document.CreateElement("Levels");
            if (Levels != null)
            {
                for (int i = 0; i < Levels.GetLength(0); i++)
                {
                    for (int j = 0; j < Levels.GetLength(1); j++)
                    {
                        eltLevels.AppendChild(Levels[i, j].CreateXmlElement(ref document));
                    }
                }
            }
            docElement.AppendChild(eltLevels);

            XmlElement eltUserTunings = document.CreateElement("UserTunings");
            // The UserTunings container holds at most one child, which is the one the reader
            // takes.
            if (UserTuning != null)
            {
                eltUserTunings.AppendChild(UserTuning.CreateXmlElement(ref document));
            }
            docElement.AppendChild(eltUserTunings);

            XmlElement eltTriggers = document.CreateElement("Triggers");
            if (Triggers != null)
            {
                for (int i = 0; i < Triggers.Length; i++)
                {
                    // Derived trigger types are tested first so their own serialiser is used.
                    if (Triggers[i] is CTriggerGpHiIn)
                    {
                        eltTriggers.AppendChild(((CTriggerGpHiIn)Triggers[i]).CreateXmlElement(ref document));
                    }
                    else if (Triggers[i] is CTriggerGpLoIn)
                    {
                        eltTriggers.AppendChild(((CTriggerGpLoIn)Triggers[i]).CreateXmlElement(ref document));
                    }
                    else
                    {
                        eltTriggers.AppendChild(Triggers[i].CreateXmlElement(ref document));
                    }
                }
            }
            docElement.AppendChild(eltTriggers);

            XmlElement eltFeatures = document.CreateElement("Features");
            if (Features != null)
            {
                for (int i = 0; i < Features.Length; i++)
                {
                    // Only keys 1, 2 and 129 are written; features with any other key, including
                    // 65 and 161, produce no element.
                    switch (Features[i].Key)
                    {
                        case 1:
                            eltFeatures.AppendChild(((CFeatureOnOffDelay)Features[i]).CreateXmlElement(ref document));
                            break;
                        case 2:
                            eltFeatures.AppendChild(((CFeatureVolatileDefault)Features[i]).CreateXmlElement(ref document));
                            break;
                        case 129:
                            eltFeatures.AppendChild(((CFeatureVOCALlite)Features[i]).CreateXmlElement(ref document));
                            break;
                    }
                }
            }
            docElement.AppendChild(eltFeatures);

            document.AppendChild(docElement);
        }

        /// <summary>
        /// Same layout as CreateXmlDocument, except that Device contributes the element from its
        /// CreateXmlModel and a Wizards section is appended after Features.
        /// </summary>
        public void CreateXmlModel(ref XmlDocument document)
        {
            XmlElement docElement = document.CreateElement("DeviceConfiguration");

            XmlElement eltDevice = Device.CreateXmlModel(ref document);
            docElement.AppendChild(eltDevice);

            XmlElement eltSources = document.CreateElement("Sources");
            if (Sources != null)
            {
                for (int i = 0; i < Sources.Length; i++)
                {
                    eltSources.AppendChild(Sources[i].CreateXmlElement(ref document));
                }
            }
            docElement.AppendChild(eltSources);

            XmlElement eltInEqs = document.CreateElement("InputEqualizers");
            if (InputEqualizers != null)
            {
                for (int i = 0; i < InputEqualizers.Length; i++)
                {
                    for (int j = 0; j < Sources.Length; j++)
                    {
                        if (InputEqualizers[i].Count == Sources[j].InputChannels.Length)
                        {
                            for (int k = 0; k < Sources[j].InputChannels.Length; k++)
                            {
                                eltInEqs.AppendChild(InputEqualizers[i].ElementAt(k).CreateXmlElement(ref document));
                            }
                            break;
                        }
                    }

                }
            }
            docElement.AppendChild(eltInEqs);

            XmlElement eltInDelays = document.CreateElement("InputDelays");
            if (InputDelays != null)
            {
                for (int i = 0; i < InputDelays.Length; i++)
                {
                    for (int j = 0; j < Sources.Length; j++)
                    {
                        if (InputDelays[i].Count == Sources[j].InputChannels.Length)
                        {
                            for (int k = 0; k < Sources[j].InputChannels.Length; k++)
                            {
                                eltInDelays.AppendChild(InputDelays[i].ElementAt(k).CreateXmlElement(ref document));
                            }
                            break;
                        }
                    }

                }
            }
            docElement.AppendChild(eltInDelays);

            XmlElement eltOutputChannels = document.CreateElement("OutputChannels");
            if (OutputChannels != null)
            {
                for (int i = 0; i < OutputChannels.Length; i++)
                {
                    eltOutputChannels.AppendChild(OutputChannels[i].CreateXmlElement(ref document));
                }
            }
            docElement.AppendChild(eltOutputChannels);

            XmlElement eltMixers = document.CreateElement("Mixers");
            if (Mixers != null)
            {
                for (int i = 0; i < Mixers.GetLength(0); i++)
                {
                    for (int j = 0; j < Mixers.GetLength(1); j++)
                    {
                        eltMixers.AppendChild(Mixers[i, j].CreateXmlElement(ref document));
                    }
                }
            }
            docElement.AppendChild(eltMixers);

            XmlElement eltZones = document.CreateElement("Zones");
            if (Zones != null)
            {
                for (int i = 0; i < Zones.Length; i++)
                {
                    eltZones.AppendChild(Zones[i].CreateXmlElement(ref document));
                }
            }
            docElement.AppendChild(eltZones);

            XmlElement eltGroups = document.CreateElement("Groups");
            if (Groups != null)
            {
                for (int i = 0; i < Groups.Length; i++)
                {
                    eltGroups.AppendChild(Groups[i].CreateXmlElement(ref document));
                }
            }
            docElement.AppendChild(eltGroups);

            XmlElement eltMemories = document.CreateElement("Memories");
            if (Memories != null)
            {
                for (int i = 0; i < Memories.Length; i++)
                {
                    eltMemories.AppendChild(Memories[i].CreateXmlElement(ref document));
                }
            }
            docElement.AppendChild(eltMemories);

            XmlElement eltCrossovers = document.CreateElement("Crossovers");
            if (Crossovers != null)
            {
                for (int i = 0; i < Crossovers.GetLength(0); i++)
                {
                    for (int j = 0; j < Crossovers.GetLength(1); j++)
                    {
                        eltCrossovers.AppendChild(Crossovers[i, j].CreateXmlElement(ref document));
                    }
                }
            }
            docElement.AppendChild(eltCrossovers);

            XmlElement eltEqualizers = document.CreateElement("Equalizers");
            if (Equalizers != null)
            {
                for (int i = 0; i < Equalizers.GetLength(0); i++)
                {
                    for (int j = 0; j < Equalizers.GetLength(1); j++)
                    {
                        eltEqualizers.AppendChild(Equalizers[i, j].CreateXmlElement(ref document));
                    }
                }
            }
            docElement.AppendChild(eltEqualizers);

            XmlElement eltDelays = document.CreateElement("Delays");
            if (Delays != null)
            {
                for (int i = 0; i < Delays.GetLength(0); i++)
                {
                    for (int j = 0; j < Delays.GetLength(1); j++)
                    {
                        eltDelays.AppendChild(Delays[i, j].CreateXmlElement(ref document));
                    }
                }
            }
            docElement.AppendChild(eltDelays);

            XmlElement eltLevels = document.CreateElement("Levels");
            if (Levels != null)
            {
                for (int i = 0; i < Levels.GetLength(0); i++)
                {
                    for (int j = 0; j < Levels.GetLength(1); j++)
                    {
                        eltLevels.AppendChild(Levels[i, j].CreateXmlElement(ref document));
                    }
                }
            }
            docElement.AppendChild(eltLevels);

            XmlElement eltUserTunings = document.CreateElement("UserTunings");
            if (UserTuning != null)
            {
                eltUserTunings.AppendChild(UserTuning.CreateXmlElement(ref document));
            }
            docElement.AppendChild(eltUserTunings);

            XmlElement eltTriggers = document.CreateElement("Triggers");
            if (Triggers != null)
            {
                for (int i = 0; i < Triggers.Length; i++)
                {
                    if (Triggers[i] is CTriggerGpHiIn)
                    {
                        eltTriggers.AppendChild(((CTriggerGpHiIn)Triggers[i]).CreateXmlElement(ref document));
                    }
                    else if (Triggers[i] is CTriggerGpLoIn)
                    {
                        eltTriggers.AppendChild(((CTriggerGpLoIn)Triggers[i]).CreateXmlElement(ref document));
                    }
                    else
                    {
                        eltTriggers.AppendChild(Triggers[i].CreateXmlElement(ref document));
                    }
                }
            }
            docElement.AppendChild(eltTriggers);

            XmlElement eltFeatures = document.CreateElement("Features");
            if (Features != null)
            {
                for (int i = 0; i < Features.Length; i++)
                {
                    // Same key dispatch as in CreateXmlDocument: only keys 1, 2 and 129 produce an
                    // element.
                    switch (Features[i].Key)
                    {
                        case 1:
                            eltFeatures.AppendChild(((CFeatureOnOffDelay)Features[i]).CreateXmlElement(ref document));
                            break;
                        case 2:
                            eltFeatures.AppendChild(((CFeatureVolatileDefault)Features[i]).CreateXmlElement(ref document));
                            break;
                        case 129:
                            eltFeatures.AppendChild(((CFeatureVOCALlite)Features[i]).CreateXmlElement(ref document));
                            break;
                    }
                }
            }
            docElement.AppendChild(eltFeatures);

            // Wizards are written here and not by CreateXmlDocument, so only model files carry
            // them.
            XmlElement eltWizards = document.CreateElement("Wizards");
            if (Wizards != null)
            {
                for (int i = 0; i < Wizards.Length; i++)
                {
                    eltWizards.AppendChild(Wizards[i].CreateXmlElement(ref document));
                }
            }
            docElement.AppendChild(eltWizards);


            document.AppendChild(docElement);
        }

        // used to load device and connection (access point) objects from the given file path
        // used for both load and config purposes
        public DeviceConfiguration(XmlDocument document)
        {
            // Reads sections by name; a document without a DeviceConfiguration root leaves every
            // part null. Later sections depend on earlier ones: input filters need Sources, mixers
            // need Sources and OutputChannels, and the per-memory tables need Memories and
            // OutputChannels.
            XmlNode node = document.SelectSingleNode("DeviceConfiguration");
            if (node != null)
            {
                // Device is built from whatever the Device lookup returns, without a null check.
                Device = new CDevice(node.SelectSingleNode("Device"));

                // sources
                XmlNode eltSources = node.SelectSingleNode("Sources");
                if (eltSources != null)
                {
                    // Sources are sized by the number of children and keep document order.
                    Sources = new CSource[eltSources.ChildNodes.Count];
                    for (int i = 0; i < eltSources.ChildNodes.Count; i++)
                    {
                        Sources[i] = new CSource(eltSources.ChildNodes[i]);
                    }
                }

                // input equalizers
                XmlNode eltInEqs = node.SelectSingleNode("InputEqualizers");
                // Works in two passes. The first counts sources that have exactly one
                // InputEqualizer per channel under their key and sizes the array from that count.
                // The second hands out child nodes in document order, filling each list with as
                // many nodes as the matching source has channels before moving on.
                if (eltInEqs != null)
                {
                    int iptIdx = 0;
                    int srcNumbers = 0;

                    for (int i = 0; i < Sources.Length; i++)
                    {
                        // The leading // makes the XPath query match InputEqualizer elements
                        // anywhere in the document, not only under this section.
                        string q = "//InputEqualizer[@SourceRef='" + Sources[i].Key.ToString() + "']";
                        if (q != null)
                        {
                            XmlNodeList eltNodes = eltInEqs.SelectNodes(q);
                            // The match count must equal the channel count exactly; a source with
                            // missing or extra nodes is not counted.
                            if (eltNodes.Count > 0 && eltNodes.Count == Sources[i].InputChannels.Length)
                            {
                                srcNumbers++;
                            }
                        }
                    }

                    InputEqualizers = new List<CInputEqualizer>[srcNumbers];
                    for (int i = 0; i < srcNumbers; i++)
                    {
                        InputEqualizers[i] = new List<CInputEqualizer>();
                    }

                    iptIdx = 0;
                    srcNumbers = 0;
                    // Example: sources with 2 and 4 channels and six nodes fill list 0 with nodes
                    // 0 and 1 and list 1 with nodes 2 to 5. The list index also indexes Sources,
                    // so the counted sources are expected to be the leading ones.
                    for (int i = 0; i < eltInEqs.ChildNodes.Count; i++)
                    {
                        InputEqualizers[srcNumbers].Add(new CInputEqualizer(eltInEqs.ChildNodes[i]));

                        iptIdx++;
                        // Once the current list holds as many entries as the source has channels,
                        // the channel counter resets and the next list begins.
                        if (iptIdx >= Sources[srcNumbers].InputChannels.Length)
                        {
                            iptIdx = 0;
                            srcNumbers++;
                        }
                        // Stops once every source has been passed, ignoring any further nodes.
                        if (srcNumbers >= Sources.Length)
                        {
                            break;
                        }
                    }
                }

                // input delays
                XmlNode eltInDelays = node.SelectSingleNode("InputDelays");
                // Input delays use the same two-pass scheme, with InputDelay elements.
                if (eltInDelays != null)
                {
                    int iptIdx = 0;
                    int srcNumbers = 0;

                    for (int i = 0; i < Sources.Length; i++)
                    {
                        string q = "//InputDelay[@SourceRef='" + Sources[i].Key.ToString() + "']";
                        if (q != null)
                        {
                            XmlNodeList eltNodes = eltInDelays.SelectNodes(q);
                            if (eltNodes.Count > 0 && eltNodes.Count == Sources[i].InputChannels.Length)
                            {
                                srcNumbers++;
                            }
                        }
                    }

                    InputDelays = new List<CInputDelay>[srcNumbers];
                    for (int i = 0; i < srcNumbers; i++)
                    {
                        InputDelays[i] = new List<CInputDelay>();
                    }

                    srcNumbers = 0;
                    iptIdx = 0;
                    for (int i = 0; i < eltInDelays.ChildNodes.Count; i++)
                    {
                        InputDelays[srcNumbers].Add(new CInputDelay(eltInDelays.ChildNodes[i]));

                        iptIdx++;
                        if (iptIdx >= Sources[srcNumbers].InputChannels.Length)
                        {
                            iptIdx = 0;
                            srcNumbers++;
                        }
                        if (srcNumbers >= Sources.Length)
                        {
                            break;
                        }
                    }
                }

                // output channels
                XmlNode eltOutputChannels = node.SelectSingleNode("OutputChannels");
                if (eltOutputChannels != null)
                {
                    // Outputs are sized by the number of children and keep document order, which
                    // fixes the column order of the per-memory tables.
                    OutputChannels = new COutputChannel[eltOutputChannels.ChildNodes.Count];
                    for (int i = 0; i < eltOutputChannels.ChildNodes.Count; i++)
                    {
                        OutputChannels[i] = new COutputChannel(eltOutputChannels.ChildNodes[i]);
                    }
                }

                // mixers
                XmlNode eltMixers = node.SelectSingleNode("Mixers");
                if (eltMixers != null)
                {
                    // Rows follow Sources order. Within a row, mixers are stored in the order
                    // their nodes appear with that source's key, so column j is the j-th matching
                    // node, not the value of OutputChannelRef.
                    Mixers = new CMixer[Sources.Length, OutputChannels.Length];
                    for (int i = 0; i < Sources.Length; i++)
                    {
                        string q = "//Mixer[@SourceRef='" + Sources[i].Key.ToString() + "']";
                        XmlNodeList eltNodes = eltMixers.SelectNodes(q);
                        for (int j = 0; j < eltNodes.Count; j++)
                        {
                            Mixers[i, j] = new CMixer(eltNodes[j]);
                        }
                    }
                }

                // zones
                XmlNode eltZones = node.SelectSingleNode("Zones");
                if (eltZones != null)
                {
                    Zones = new CZone[eltZones.ChildNodes.Count];
                    for (int i = 0; i < eltZones.ChildNodes.Count; i++)
                    {
                        Zones[i] = new CZone(eltZones.ChildNodes[i]);
                    }
                }

                // groups
                XmlNode eltGroups = node.SelectSingleNode("Groups");
                if (eltGroups != null)
                {
                    Groups = new CGroup[eltGroups.ChildNodes.Count];
                    for (int i = 0; i < eltGroups.ChildNodes.Count; i++)
                    {
                        Groups[i] = new CGroup(eltGroups.ChildNodes[i]);
                    }
                }

                // memories
                XmlNode eltMemories = node.SelectSingleNode("Memories");
                if (eltMemories != null)
                {
                    Memories = new CMemory[eltMemories.ChildNodes.Count];
                    for (int i = 0; i < eltMemories.ChildNodes.Count; i++)
                    {
                        Memories[i] = new CMemory(eltMemories.ChildNodes[i]);
                    }
                }

                // crossovers
                XmlNode eltCrossovers = node.SelectSingleNode("Crossovers");
                if (eltCrossovers != null)
                {
                    // Same pattern keyed by MemoryRef: row i holds the nodes for the i-th memory
                    // in document order. Equalizers, delays and levels below are read the same
                    // way.
                    Crossovers = new CCrossover[Memories.Length, OutputChannels.Length];
                    for (int i = 0; i < Memories.Length; i++)
                    {
                        string q = "//Crossover[@MemoryRef='" + Memories[i].Key.ToString() + "']";
                        XmlNodeList eltNodes = eltCrossovers.SelectNodes(q);
                        for (int j = 0; j < eltNodes.Count; j++)
                        {
                            Crossovers[i, j] = new CCrossover(eltNodes[j]);
                        }
                    }
                }

                // equalizers
                XmlNode eltEqualizers = node.SelectSingleNode("Equalizers");
                if (eltEqualizers != null)
                {
                    Equalizers = new CEqualizer[Memories.Length, OutputChannels.Length];
                    for (int i = 0; i < Memories.Length; i++)
                    {
                        string q = "//Equalizer[@MemoryRef='" + Memories[i].Key.ToString() + "']";
                        XmlNodeList eltNodes = eltEqualizers.SelectNodes(q);
                        for (int j = 0; j < eltNodes.Count; j++)
                        {
                            Equalizers[i, j] = new CEqualizer(eltNodes[j]);
                        }
                    }
                }

                // delays
                XmlNode eltDelays = node.SelectSingleNode("Delays");
                if (eltDelays != null)
                {
                    Delays = new CDelay[Memories.Length, OutputChannels.Length];
                    for (int i = 0; i < Memories.Length; i++)
                    {
                        string q = "//Delay[@MemoryRef='" + Memories[i].Key.ToString() + "']";
                        XmlNodeList eltNodes = eltDelays.SelectNodes(q);
                        for (int j = 0; j < eltNodes.Count; j++)
                        {
                            Delays[i, j] = new CDelay(eltNodes[j]);
                        }
                    }
                }

                // levels
                XmlNode eltLevels = node.SelectSingleNode("Levels");
                if (eltLevels != null)
                {
                    Levels = new CLevel[Memories.Length, OutputChannels.Length];
                    for (int i = 0; i < Memories.Length; i++)
                    {
                        string q = "//Level[@MemoryRef='" + Memories[i].Key.ToString() + "']";
                        XmlNodeList eltNodes = eltLevels.SelectNodes(q);
                        for (int j = 0; j < eltNodes.Count; j++)
                        {
                            Levels[i, j] = new CLevel(eltNodes[j]);
                        }
                    }
                }

                // user tunings
                XmlNode eltUserTunings = node.SelectSingleNode("UserTunings");
                if (eltUserTunings != null)
                {
                    // Only the first child of UserTunings is read.
                    UserTuning = new CUserTuning(eltUserTunings.ChildNodes[0]);
                }

                // triggers
                XmlNode eltTriggers = node.SelectSingleNode("Triggers");
                if (eltTriggers != null)
                {
                    // The trigger type comes from the element name with spaces trimmed; an element
                    // with any other name leaves a null slot.
                    Triggers = new CTrigger[eltTriggers.ChildNodes.Count];
                    for (int i = 0; i < eltTriggers.ChildNodes.Count; i++)
                    {
                        string typeName = eltTriggers.ChildNodes[i].Name;
                        if (typeName.Trim(' ').Equals("TriggerGpHiIn"))
                        {
                            Triggers[i] = new CTriggerGpHiIn(eltTriggers.ChildNodes[i]);
                        }
                        else if (typeName.Trim(' ').Equals("TriggerGpLoIn"))
                        {
                            Triggers[i] = new CTriggerGpLoIn(eltTriggers.ChildNodes[i]);
                        }
                        else if (typeName.Trim(' ').Equals("Trigger"))
                        {
                            Triggers[i] = new CTrigger(eltTriggers.ChildNodes[i]);
                        }
                    }
                }

                // features
                XmlNode eltFeatures = node.SelectSingleNode("Features");
                if (eltFeatures != null)
                {
                    Features = new CFeature[eltFeatures.ChildNodes.Count];
                    for (int i = 0; i < eltFeatures.ChildNodes.Count; i++)
                    {
                        string typeName = eltFeatures.ChildNodes[i].Name;
                        // Features are typed by element name; FeatureRVA elements are read as
                        // CFeatureVOCALlite, and any other name leaves a null slot.
                        if (typeName.Trim(' ').Equals("FeatureOnOffDelay"))
                        {
                            Features[i] = new CFeatureOnOffDelay(eltFeatures.ChildNodes[i]);
                        }
                        else if (typeName.Trim(' ').Equals("FeatureVolatileDefault"))
                        {
                            Features[i] = new CFeatureVolatileDefault(eltFeatures.ChildNodes[i]);
                        }
                        else if (typeName.Trim(' ').Equals("FeatureRVA"))
                        {
                            Features[i] = new CFeatureVOCALlite(eltFeatures.ChildNodes[i]);
                        }
                    }
                }

                // wizards
                XmlNode eltWizards = node.SelectSingleNode("Wizards");
                if (eltWizards != null)
                {
                    Wizards = new CWizard[eltWizards.ChildNodes.Count];
                    for (int i = 0; i < eltWizards.ChildNodes.Count; i++)
                    {
                        // Each wizard child becomes a CWizard in document order.
                        Wizards[i] = new CWizard(eltWizards.ChildNodes[i]);
                    }
                }
            }
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Serialises through CreateXmlDocument, passes the XML text to
        /// SecurityManager.EncryptText, then writes its ASCII bytes followed by their int sum as
        /// four bytes. LoadFromFile and the file constructor expect exactly this layout. Any
        /// exception is printed to the console and returned as false.
        /// </summary>
        public static bool SaveToFile(DeviceConfiguration dc, string filepath)
        {
            try
            {
                // convert serialised data to byte and write it in a binary file as a sequence of bytes

                XmlDocument doc = new XmlDocument();

                dc.CreateXmlDocument(ref doc);

                string encryptedString = SecurityManager.EncryptText(doc.OuterXml);

                byte[] outArray = Encoding.ASCII.GetBytes(encryptedString);
                // The sum is the value the loaders recompute and compare against the stored four
                // bytes.
                int outChecksum = outArray.Sum(x => (int)x);

                // File.Create overwrites an existing file at that path.
                FileStream fs = File.Create(filepath);

                fs.Write(outArray, 0, outArray.Length);
                fs.Write(BitConverter.GetBytes(outChecksum), 0, 4);

                fs.Flush();
                fs.Close();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the same file layout as SaveToFile, but the content comes from CreateXmlModel, so
        /// it includes wizards and the device's model element.
        /// </summary>
        public static bool SaveModelToFile(DeviceConfiguration dc, string filepath)
        {
            try
            {
                // convert serialised data to byte and write it in a binary file as a sequence of bytes

                XmlDocument doc = new XmlDocument();

                dc.CreateXmlModel(ref doc);

                string encryptedString = SecurityManager.EncryptText(doc.OuterXml);

                byte[] outArray = Encoding.ASCII.GetBytes(encryptedString);
                int outChecksum = outArray.Sum(x => (int)x);

                FileStream fs = File.Create(filepath);

                fs.Write(outArray, 0, outArray.Length);
                fs.Write(BitConverter.GetBytes(outChecksum), 0, 4);

                fs.Flush();
                fs.Close();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// dc stays null unless the checksum matches and parsing succeeds. A checksum mismatch
        /// returns false without an exception, and any exception is printed to the console and also
        /// gives false.
        /// </summary>
        public static bool LoadFromFile(out DeviceConfiguration dc, string filepath)
        {
            dc = null;

            try
            {
                XmlDocument doc = new XmlDocument();

                FileStream fileStream = File.Open(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                byte[] byteArray = new byte[fileStream.Length - 4];
                fileStream.Read(byteArray, 0, (int)fileStream.Length - 4);

                byte[] encodedCheckSum = new byte[4];
                fileStream.Read(encodedCheckSum, 0, 4);
                int fileCheckSum = BitConverter.ToInt32(encodedCheckSum, 0);

                // Recomputes the sum over the text bytes in the same way SaveToFile wrote it.
                int checkSumCalc = byteArray.Sum(x => (int)x);

                fileStream.Close();

                if (fileCheckSum == checkSumCalc)
                {
                    string decryptedFileContent = SecurityManager.DecryptText(Encoding.ASCII.GetString(byteArray));
                    doc.LoadXml(decryptedFileContent);
                    // Parsing goes through the XML constructor, which fills the new configuration
                    // directly from the document.
                    dc = new DeviceConfiguration(doc);
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
            return false;
        }
        #endregion
    }
}
