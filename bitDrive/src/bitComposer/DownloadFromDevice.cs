/*
 * Reads a device's entire configuration over a LinkProtocol on a separate STA thread and publishes
 * it through the Configuration and AudioConfiguration properties, reporting a percentage through
 * the inherited Progress<double>. Run or RunAndWait start DownloadFromDeviceTask, which opens the
 * connection if it is not open yet and then calls the local function _downloadTask. That function
 * starts a sync, reads the device description and then each table in a fixed order, with every key
 * counted from 1, and ends the sync. The counts in the device description size the tables and the
 * planned step total behind the percentages. A missing device mostly turns a section into null or
 * empty data and the download carries on, while any other failing reply stores a negative step
 * code in ReturnCode and leaves the outer method to close the connection and end the sync; results
 * are written from the worker thread and can still change until it has ended.
 */
using DeviceData;
using DataModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Link;

namespace bitComposer
{
    /// <summary>
    /// Reads the whole device configuration over the link on a thread of its own. As a
    /// Progress&lt;double&gt;, reports are posted to the synchronization context that was current
    /// when this object was created. Create it on the UI thread to receive reports there.
    /// </summary>
    public class DownloadFromDevice: Progress<double>
    {
        /// <summary>
        /// Null from the start of each run until the wizard section is done. It is then set with
        /// whatever tables were read. It is also set to an all-null configuration when the device
        /// is missing at sync start or at the device description.
        /// </summary>
        public DeviceConfiguration Configuration { get; private set; }
        /// <summary>
        /// Set only by the missing-device branch at sync start, or after the monitor section just
        /// before the sync is ended. Any failure before that point leaves it null, even when
        /// Configuration has already been set.
        /// </summary>
        public AudioDeviceConfiguration AudioConfiguration { get; private set; }
        public object Sender { get; private set; }
        /// <summary>
        /// Zero means no failure was recorded. Negative values carry the step count shifted above
        /// the low byte, and the low bit is set when an exception ended the download.
        /// </summary>
        public int ReturnCode { get; private set; } = 0;
        /// <summary>
        /// Supplies the address and the unique identifier for OpenDevice. Both are read only when
        /// the connection is not open yet, so they are ignored on a link that is already open.
        /// </summary>
        public DeviceInfo Info { get; private set; }
        /// <summary>
        /// Every request of the download goes through this object, and its DeviceLinkDelayInMs is
        /// overwritten from the device description. When the download does not finish, the worker
        /// also closes its connection and ends its sync.
        /// </summary>
        public LinkProtocol Link { get; private set; }
        /// <summary>
        /// Holds the thread of the latest Run or RunAndWait. Each call builds and starts a new
        /// thread, so calling again before the first one ends runs two downloads at once that write
        /// the same properties.
        /// </summary>
        private Thread downloadTask;

        /// <summary>
        /// Only stores the arguments, so nothing is sent and no thread starts until Run or
        /// RunAndWait is called. The parameter named Link hides the property, which is why the
        /// property is reached as this.Link.
        /// </summary>
        public DownloadFromDevice(DeviceInfo deviceInfo, LinkProtocol Link, object sender)
        {
            Info = deviceInfo;
            this.Link = Link;
            Sender = sender;
        }



        /// <summary>
        /// Starts the same worker as RunAndWait but does not join it. The thread object stays in a
        /// private field, so the reported percentage is the only sign of progress the caller gets.
        /// </summary>
        public void Run()
        {
            // Returns at once, and all results are set later from the worker thread.
            downloadTask = new Thread(DownloadFromDeviceTask);
            // The apartment state has to be set before Start is called, because setting it on a
            // thread that is already running throws.
            downloadTask.SetApartmentState(ApartmentState.STA);
            // The object passed here arrives as the worker's param argument, while the worker
            // reads and writes the instance members directly.
            downloadTask.Start(this);
        }

        /// <summary>
        /// Returns true if the thread ended within the timeout. False means it is still running and
        /// the results may still change.
        /// </summary>
        public bool RunAndWait(int timeout_ms)
        {
            downloadTask = new Thread(DownloadFromDeviceTask);
            downloadTask.SetApartmentState(ApartmentState.STA);
            downloadTask.Start(this);
            // Join blocks the calling thread. With Timeout.Infinite (-1) it returns true only
            // after the worker has ended. With 5000 and a slower download it returns false after
            // five seconds, and the worker keeps running and writing results.
            return downloadTask.Join(timeout_ms);
        }

        /// <summary>
        /// Runs entirely on the worker thread, so each property it sets is written from that thread
        /// while the caller may be reading. The param argument receives this object from Start.
        /// </summary>
        private void DownloadFromDeviceTask (object param)
        {
            // Count of completed steps, starting at 0 on each run. Each step adds one. A section
            // skipped because the device is missing adds a whole count at once, so the percentage
            // still moves on.
            int progress = 0;
            // Raw result of the latest protocol call, shared with _downloadTask. It differs from
            // the ReturnCode property only by case, and each section tests it to decide whether to
            // continue, skip or stop.
            int returnCode;

            DeviceConfiguration configuration = null;
            // Results are cleared first so nothing from an earlier run remains. They stay null if
            // the link is missing or a step fails before they are set.
            Configuration = null;
            AudioConfiguration = null;

            // A thread started this way has no caller to hand an exception to, and an unhandled
            // one would end the process. Catching it here turns it into the exception code
            // instead.
            try
            {
                if (this.Link != null)
                {
                    // ReturnCode is reset only when there is a link. With no link nothing is read
                    // and ReturnCode keeps its previous value.
                    ReturnCode = 0;
                    // Stays false unless _downloadTask returns true, so a failed open or any step
                    // that returns false leads to the cleanup below.
                    bool finished = false;

                    // A connection opened by an earlier download is reused as it is, so a later
                    // download on the same link skips the open step and its possible -1.
                    if (!this.Link.Connection.IsOpen)
                    {
                        returnCode = this.Link.Connection.OpenDevice(this.Info.Address, this.Info.UniqueDeviceIdentifier);
                        // Any nonzero open result becomes -1. finished stays false, so the close
                        // below still runs.
                        if (returnCode != 0) ReturnCode = -1;
                        else finished = _downloadTask();
                    }
                    else finished = _downloadTask();

                    // A finished download leaves the connection open for the caller. The device is
                    // closed and the sync ended only when the download did not finish, and that
                    // includes a failed open.
                    if (!finished)
                    {
                        this.Link.Connection.CloseDevice();
                        this.Link.SetEndSync();
                    }
                }
            }
            catch (Exception e)
            {
                // The message goes only to the console. The caller sees the exception solely
                // through the odd, negative value of ReturnCode.
                Console.WriteLine("DeviceSynch exception " + e.Message);
                // The step count reached so far goes into the bits above the low byte, and the low
                // bit is set to mark an exception. So progress 5 gives -((5 << 8) | 1) = -1281.
                // The local function shares progress with this method, so the count seen here is
                // the one reached inside the download.
                ReturnCode = -((progress << 8) | 1);
                // Cleanup may itself throw. That exception is discarded, so ReturnCode keeps the
                // exception code just set and the thread ends normally.
                try
                {
                    this.Link?.Connection?.CloseDevice();
                    this.Link?.SetEndSync();
                }
                catch (Exception) { }
            }


            // Returns true when the download completes or the device is missing at the start.
            // False makes the caller close the link and end the sync.
            bool _downloadTask()
            {
                // Starts at 1 for the device description, so the percentage has a nonzero divisor
                // even before the counts are known.
                int totalWork = 1;

                // Every read of the download lies between this start and the SetEndSync at the end
                // of the success path.
                returnCode = this.Link.SetStartSync();

                if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                {
                    if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                    {
                        // A missing device at sync start yields empty configurations and counts as
                        // finished, so the link is not closed.
                        Configuration = new DeviceConfiguration(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
                        AudioConfiguration = new AudioDeviceConfiguration(null, null, null);
                        OnReport(100);
                        return true;
                    }
                    else ReturnCode = -(progress << 8);
                }
                else 
                {
                    // devSources, devOutputChannels, devZones, devGroups and devMemories size
                    // every table and loop below. As bytes each is at most 255, and a zero count
                    // simply skips its section.
                    byte devSources;
                    byte devOutputChannels;
                    byte devZones;
                    byte devGroups;
                    byte devMemories;
                    byte devAuxMixerChannel;

                    totalWork = 1;
                    // OnReport from Progress<double> posts the value to the context captured at
                    // construction, so the handler runs there and not on this thread. 0 resets the
                    // bar before the first table.
                    OnReport(0);

                    string    deviceName;
                    byte      deviceConfigurationNumber;
                    string    firmwareName;
                    byte      firmwareVersionNumber;
                    string    releaseDate;
                    Version autProtocolVersion;
                    byte      sha;
                    byte[]    deviceUID;
                    byte      prjCrc8;
                    byte      appLoadAddressPage;
                    byte      appStartAddressPage;
                    byte      appStopAddressPage;
                    byte      ctlCntBanks;

                    byte      itemType;
                    string    itemName;
                    byte      itemState;
                    byte[]    blockData;
                    byte      blockId;
                    byte      actionFlags;
                    DataInterfaces.BiquadSection[] sections;

                    // One request returns both the device identity and the table counts. Of the
                    // counts only devAuxMixerChannel and ctlCntBanks go into CDevice, while the
                    // others size the tables.
                    returnCode = this.Link.GetDevice(out deviceName, out deviceConfigurationNumber, out firmwareName, out firmwareVersionNumber, out releaseDate, out autProtocolVersion, out sha, out deviceUID, out prjCrc8, out appLoadAddressPage, out appStartAddressPage, out appStopAddressPage, out devSources, out devAuxMixerChannel, out devOutputChannels, out devZones, out devGroups, out devMemories, out ctlCntBanks);

                    if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                    {
                        if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                        {
                            // Only Configuration is set here, so AudioConfiguration stays null.
                            configuration = new DeviceConfiguration(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
                            Configuration = configuration;
                            OnReport(100);
                            return true;
                        }
                        else if (returnCode == (int)LinkProtocol.ERR_CODE.MISMATCH_PROTOCOL)
                        {
                            // A protocol mismatch is stored as the protocol's own error code
                            // rather than a shifted step count.
                            ReturnCode = (int)LinkProtocol.ERR_CODE.MISMATCH_PROTOCOL;
                            return false;
                        }

                        // Failures other than a missing device record how far the download got.
                        // The step count is shifted left by 8 and negated, so progress 3 gives
                        // -768. Its low byte is zero, which keeps it apart from the exception
                        // code.
                        ReturnCode = -(progress << 8);
                        return false;
                    }

                    // The device object is built before any table because its DeviceLinkDelayInMs
                    // is copied onto the link before the first table request.
                    CDevice device = new CDevice(deviceName, deviceConfigurationNumber, firmwareName, firmwareVersionNumber, releaseDate, autProtocolVersion, sha, deviceUID, prjCrc8, appLoadAddressPage, appStartAddressPage, appStopAddressPage, devAuxMixerChannel, ctlCntBanks);

                    // The device description counts as the first step, which matches the 1 that
                    // totalWork starts from.
                    progress++;

                    // This pause follows nearly every request below, so it sets a floor on the
                    // download time. With 70 steps and a delay of d milliseconds the download
                    // lasts at least 70 × d milliseconds.
                    System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);

                    // This is the planned step count. It covers sources, output channels, zones,
                    // groups, one mixer row per source, memories, four tables per memory and
                    // output, and seven single steps. With 2 sources, 4 outputs, 2 zones, 1 group
                    // and 3 memories it is 1 + 2 + 4 + 2 + 1 + 2 + 3 + 4 * 12 + 7 = 70, before
                    // input channels are added.
                    totalWork += devSources;
                    totalWork += devOutputChannels;
                    totalWork += devZones;
                    totalWork += devGroups;
                    totalWork += devSources;
                    totalWork += devMemories;
                    totalWork += devMemories * devOutputChannels;
                    totalWork += devMemories * devOutputChannels;
                    totalWork += devMemories * devOutputChannels;
                    totalWork += devMemories * devOutputChannels;
                    totalWork += 1;
                    totalWork += 1;
                    totalWork += 1;
                    totalWork += 1;
                    totalWork += 1;
                    totalWork += 1;
                    totalWork += 1;

                    // The link delay from the device description applies to every request after
                    // this one.
                    Link.DeviceLinkDelayInMs = device.DeviceLinkDelayInMs;

                    // Tables are sized from the counts before any read. A slot stays null until
                    // its reply is stored, and a one-dimensional table is set to null as a whole
                    // when the device goes missing during its section.
                    CSource[] sources = new CSource[devSources];
                    List<CInputEqualizer>[] inputEqzLists;
                    List<CInputDelay>[] inputDelayLists;
                    COutputChannel[] outputChannels = new COutputChannel[devOutputChannels];
                    CZone[] zones = new CZone[devZones];
                    CGroup[] groups = new CGroup[devGroups];
                    // One CMixer per source and output channel, filled row by row from a single
                    // GetMixer reply per source.
                    CMixer[,] mixerConfigurations = new CMixer[devSources, devOutputChannels];
                    CMemory[] memoryConfigurations = new CMemory[devMemories];
                    // The per-memory tables are indexed [memory, output channel] from 0, while the
                    // keys sent to the device start at 1.
                    CCrossover[,] crossovers = new CCrossover[devMemories,devOutputChannels];
                    // Each of these flags records whether its table was read in full. A false flag
                    // makes the table be cleared after its loop.
                    bool filterOk = true;
                    CEqualizer[,] equalizers = new CEqualizer[devMemories, devOutputChannels];
                    bool equalizerOk = true;
                    CDelay[,] delays = new CDelay[devMemories, devOutputChannels];
                    bool delayOk = true;
                    CLevel[,] levels = new CLevel[devMemories, devOutputChannels];
                    bool levelsOk = true;
                    CUserTuning userTuning = null;

                    // These starting values are replaced before use. triggers, features and
                    // wizards are set to null at the head of their sections, and the byte arrays
                    // are overwritten by the out arguments.
                    CTrigger[] triggers = new CTrigger[] {};
                    byte ctlCount = 0;
                    byte[] ctlData = new byte[] {};
                    CFeature[] features = new CFeature[] {};
                    byte ftrCount = 0;
                    byte[] ftrData = new byte[] {};
                    CWizard[] wizards = null;
                    byte wizardCount = 0;
                    byte[] wizardData = new byte[] { };
                    // Number of generators the device lists. Zero leaves the generator table null.
                    byte generatorsDatabase = 0;

                    // Read cursor into one generator's data. It is set back to 1 for each
                    // generator.
                    int deviceWorkPos = 0;
                    byte[] generatorIds;
                    byte generatorId;
                    ushort generatorDataLen;
                    byte[] generatorData;
                    CGenerator[] generators = null;
                    // The byte right after the generator type, read first for every generator type
                    // handled below.
                    byte mixSrcData;

                    #region ReadSources

                    // Sources are read first because the input channel, input equalizer, input
                    // delay, mixer and memory sections all take their sizes or keys from them.
                    for (int srcIndex = 0; srcIndex < devSources; srcIndex++)
                    {
                        // Device keys start at 1, so slot 0 is requested as key 1.
                        byte index = (byte)(srcIndex + 1);

                        // Besides the name and state, the reply gives the number of input channels
                        // of this source, which decides how many requests the three input sections
                        // send for it.
                        returnCode = this.Link.GetSource(index, out itemType, out itemName, out itemState, out byte inputChannelCount);
                        if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                        {
                            if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                            {
                                // With no device, the source table becomes null and the input
                                // channel, input equalizer and input delay sections below are
                                // skipped. Progress jumps by the source count to keep the bar in
                                // step.
                                sources = null;
                                progress += devSources;
                                System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);

                                break;
                            }
                            else ReturnCode = -(progress << 8);
                            return false;
                        }

                        // The later input sections take the channel count from
                        // InputChannels.Length of the source built here.
                        sources[srcIndex] = new CSource(index, itemType, itemName, itemState, inputChannelCount);

                        progress++;
                        // Each input channel is read three times below: as a channel, an input
                        // equalizer and an input delay. So its count is added once for each read.
                        // Two sources of 4 channels add 24 steps.
                        totalWork += inputChannelCount;
                        totalWork += inputChannelCount;
                        totalWork += inputChannelCount;

                        System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    }

                    // The byte cast truncates to a whole percentage, so 35 of 70 steps reports 50.
                    OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                    #endregion

                    #region ReadInputChannels
                    // Input channels are read only when the source table survived, since each
                    // source supplies its own channel count.
                    if (sources != null)
                    {
                        // Set false on the first missing reply. It breaks both loops and starts
                        // the clearing below.
                        bool ok = true;
                        for (int srcIndex = 0; srcIndex < devSources; srcIndex++)
                        {
                            byte index = (byte)(srcIndex + 1);
                            for (int inChIndex = 0; inChIndex < sources[srcIndex].InputChannels.Length; inChIndex++)
                            {
                                byte inChKey = (byte)(inChIndex + 1);
                                // Requested by source key and channel key, both counted from 1.
                                // The reply carries the channel's values, gain, delay unit, delay
                                // and mask.
                                returnCode = this.Link.GetInputChannel(index, inChKey, out itemType, out itemName, out uint paint, out itemState, out byte linkedTo, out float[] chValues, out float gain, out byte delayUnit, out float delay, out List<byte> mask);
                                if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                                {
                                    if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                                    {
                                        ok = false;
                                        break;
                                    }
                                    else ReturnCode = -(progress << 8);

                                    return false;
                                }

                                // A paint of 0 means none is stored, so a default is derived from
                                // the channel key.
                                if (paint == 0) paint = PaintHelper.IndexToPaint(inChKey);

                                sources[srcIndex].InputChannels[inChIndex] = new CInputChannel(index, inChKey, itemType, itemName, paint, itemState, 0x0ff, linkedTo, chValues, gain, delayUnit, delay, mask);
                                
                                progress++;
                                OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                                System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                            }

                            // Leaves the source loop as well, so no further channel of any source
                            // is requested after a missing reply.
                            if (!ok) break;
                        }

                        // A missing device part way through drops every input channel read so far,
                        // so no source keeps a partial set. Progress still moves one step per
                        // slot.
                        if (!ok)
                        {
                            // The clearing pass walks every source, including those after the
                            // failing one whose slots were never filled, and adds one step per
                            // slot.
                            for (int srcIndex = 0; srcIndex < devSources; srcIndex++)
                            {
                                for (int inChIndex = 0; inChIndex < sources[srcIndex].InputChannels.Length; inChIndex++)
                                {
                                    sources[srcIndex].InputChannels[inChIndex] = null;
                                    progress++;
                                }
                            }
                            OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                        }
                    }

                    #endregion


                    #region ReadInputEqualizers
                    // There is always one list slot per source. Slots stay null when the sources
                    // were not read.
                    inputEqzLists = new List<CInputEqualizer>[devSources];
                    // With sources null every list slot stays null. That differs from the empty
                    // list a source gets when all of its replies were missing.
                    if (sources != null)
                    {
                        for (int srcIndex = 0; srcIndex < devSources; srcIndex++)
                        {
                            // A fresh list per source, filled in channel order.
                            inputEqzLists[srcIndex] = new List<CInputEqualizer>();

                            byte index = (byte)(srcIndex + 1);
                            for (int inChIndex = 0; inChIndex < sources[srcIndex].InputChannels.Length; inChIndex++)
                            {
                                byte inChKey = (byte)(inChIndex + 1);
                                // The reply gives the block data, its id, the action flags and the
                                // biquad sections of one input channel.
                                returnCode = this.Link.GetInputEqualizer(index, inChKey, out blockData, out blockId, out actionFlags, out sections);
                                if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                                {
                                    if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                                    {
                                        // Unlike the input channel section, a missing reply here
                                        // only leaves a null placeholder and the loop moves on to
                                        // the next channel. The placeholder keeps the list
                                        // position equal to the channel index.
                                        inputEqzLists[srcIndex].Add(null);
                                    }
                                    else
                                    {
                                        ReturnCode = -(progress << 8);
                                        return false;
                                    }
                                }
                                else inputEqzLists[srcIndex].Add(new CInputEqualizer(index, inChKey, blockData, blockId, actionFlags, sections));

                                progress++;
                                OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                                System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                            }

                            // If every equalizer reply for this source was a missing device, the
                            // list ends up empty. Otherwise it keeps one entry per input channel
                            // in channel order, with null where a reply was missing.
                            bool ok = false;
                            for (int inChIndex = 0; inChIndex < sources[srcIndex].InputChannels.Length; inChIndex++)
                            {
                                // This check indexes the list by channel, which works because
                                // exactly one entry was added per channel above.
                                if (inputEqzLists[srcIndex][inChIndex] != null)
                                {
                                    ok = true;
                                    break;
                                }
                            }

                            if (!ok) inputEqzLists[srcIndex].Clear();
                        }
                    }
                    #endregion

                    #region ReadInputDelays
                    // Sized like the equalizer lists, one slot per source, each slot null when the
                    // sources were not read.
                    inputDelayLists = new List<CInputDelay>[devSources];
                    if (sources != null)
                    {
                        for (int srcIndex = 0; srcIndex < devSources; srcIndex++)
                        {
                            inputDelayLists[srcIndex] = new List<CInputDelay>();

                            byte index = (byte)(srcIndex + 1);
                            for (int inChIndex = 0; inChIndex < sources[srcIndex].InputChannels.Length; inChIndex++)
                            {
                                byte inChKey = (byte)(inChIndex + 1);
                                // One float per input channel, requested with the same 1-based
                                // source and channel keys as above.
                                returnCode = this.Link.GetInputDelay(index, inChKey, out float delay);
                                if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                                {
                                    if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                                    {
                                        // Same placeholder rule as for the input equalizers: a
                                        // null for a missing reply, and the loop carries on.
                                        inputDelayLists[srcIndex].Add(null);
                                    }
                                    else
                                    {
                                        ReturnCode = -(progress << 8);
                                        return false;
                                    }
                                }
                                else inputDelayLists[srcIndex].Add(new CInputDelay(index, inChKey, delay));

                                progress++;
                                OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                                System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                            }

                            // The delay lists follow the same rule as the equalizer lists: empty
                            // when nothing was read, otherwise one entry per channel with null
                            // gaps.
                            bool ok = false;
                            for (int inChIndex = 0; inChIndex < sources[srcIndex].InputChannels.Length; inChIndex++)
                            {
                                if (inputDelayLists[srcIndex][inChIndex] != null)
                                {
                                    ok = true;
                                    break;
                                }
                            }

                            if (!ok) inputDelayLists[srcIndex].Clear();
                        }
                    }
                    #endregion

                    #region ReadOutputChannels
                    // Output channels are read before zones and groups, whose masks are matched
                    // against the output keys read here.
                    for (int outChIndex = 0; outChIndex < devOutputChannels; outChIndex++)
                    {
                        byte index = (byte)(outChIndex + 1);

                        byte nInstance;
                        byte aLinkedTo;
                        byte aDelayUnit;

                        uint paint;

                        byte aLocation;
                        byte aType;
                        float aDelay;
                        List<byte> aMask;

                        // The out values declared in the loop body are fresh for each channel and
                        // go straight into its constructor.
                        returnCode = this.Link.GetOutputChannel(index, out itemType, out itemName, out paint, out byte aPrio, out byte aVol, out nInstance, out aLinkedTo, out aLocation, out aType, out aDelayUnit, out aDelay, out aMask, out itemState);

                        if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                        {
                            if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                            {
                                outputChannels = null;
                                progress += devOutputChannels;
                                OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                                System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);

                                break;
                            }
                            else ReturnCode = -(progress << 8);
                            return false;
                        }

                        // Output channels get the same default paint from their key when none is
                        // stored.
                        if (paint == 0) paint = PaintHelper.IndexToPaint(index);

                        // Stored at the slot index while its key is the index plus 1, so slot 0
                        // holds key 1.
                        outputChannels[outChIndex] = new COutputChannel(index, itemType, itemName, paint, aPrio, aVol, nInstance, aLinkedTo, 0x0ff, aLocation, aType, aDelayUnit, aDelay, aMask, itemState);

                        progress++;
                        OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                        System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    }
                    #endregion

                    #region ReadZones
                    // Each zone's mask is matched against the keys of the output channels stored
                    // above.
                    for (int zoneIndex = 0; zoneIndex < devZones; zoneIndex++)
                    {
                        byte index = (byte)(zoneIndex + 1);

                        // The mask arrives as a byte array of output channel keys, together with
                        // the volume, balance and flags.
                        returnCode = this.Link.GetZone(index, out itemType, out itemName, out itemState, out byte aVolume, out byte aBalance, out byte aFlags, out byte[] aMask);
                        if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                        {
                            if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                            {
                                zones = null;
                                progress += devZones;
                                OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                                System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);

                                break;
                            }
                            else ReturnCode = -(progress << 8);

                            return false;
                        }

                        // Only mask keys that match an output channel read above are kept, in mask
                        // order. Unknown keys are dropped, and each mask entry adds at most one
                        // key.
                        List<byte> castedArray = new List<byte>();
                        // Example: with output keys 1 to 4 and a mask {2, 7, 4}, the result is {2,
                        // 4}. The order of the mask is kept, not the order of the channels.
                        for (int i = 0; i < aMask.Length; i++)
                        {
                            for (int j = 0; j < outputChannels.Length; j++)
                            {
                                if (outputChannels[j].Key == aMask[i])
                                {
                                    castedArray.Add(outputChannels[j].Key);

                                    break;
                                }
                            }
                        }

                        // The zone gets the filtered key list, never the raw mask from the device.
                        zones[zoneIndex] = new CZone(index, itemType, itemName, itemState, aVolume, aBalance, aFlags, castedArray);
                        
                        progress++;
                        OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                        System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    }
                    #endregion

                    #region ReadGroups
                    for (int groupIndex = 0; groupIndex < devGroups; groupIndex++)
                    {
                        byte index = (byte)(groupIndex + 1);

                        // Groups carry the same fields as zones: volume, balance, flags and an
                        // output channel mask.
                        returnCode = this.Link.GetGroup(index, out itemType, out itemName, out itemState, out byte aVolume, out byte aBalance, out byte aFlags, out byte[] aMask);
                        if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                        {
                            if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                            {
                                groups = null;
                                progress += devGroups;
                                OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                                System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);

                                break;
                            }
                            else ReturnCode = -(progress << 8);
                            return false;
                        }

                        // Group masks are filtered against the output channel keys in the same
                        // way.
                        List<byte> castedList = new List<byte>();
                        // Duplicates survive. A mask {3, 3} gives {3, 3}, because each mask entry
                        // is matched on its own and adds one key.
                        for (int i = 0; i < aMask.Length; i++)
                        {
                            for (int j = 0; j < outputChannels.Length; j++)
                            {
                                if (outputChannels[j].Key == aMask[i])
                                {
                                    castedList.Add(outputChannels[j].Key);

                                    break;
                                }
                            }
                        }

                        groups[groupIndex] = new CGroup(index, itemType, itemName, itemState, aVolume, aBalance, aFlags, castedList);
                        
                        progress++;
                        OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                        System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    }
                    #endregion

                    #region ReadMixerConfigurations
                    // One request per source returns the gains for every output of that source.
                    for (int srcIndex = 0; srcIndex < devSources; srcIndex++)
                    {
                        byte index = (byte)(srcIndex + 1);
                        // Gains arrive as signed bytes, so each one lies between -128 and 127.
                        returnCode = this.Link.GetMixer(index, out sbyte[] gains);
                        if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                        {
                            if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                            {
                                // A missing reply drops the whole mixer grid, including the rows
                                // already read for earlier sources.
                                mixerConfigurations = null;
                                progress += devSources;
                                OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                                System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);

                                break;
                            }
                            else ReturnCode = -(progress << 8);
                            return false;
                        }

                        // count is the read position in gains across all outputs of this source,
                        // and it ends at outputs times channels. When sources is null the channel
                        // count comes from the reply, so 6 gains over 3 outputs give 2, and with
                        // no outputs the count is 0 without any division.
                        int count = 0;
                        // The mixer reply for one source is a flat list ordered by output channel,
                        // then by input channel. With 2 input channels and 3 outputs there are 6
                        // gains, and output 2, input 1 sits at index 1 * 2 + 0 = 2.
                        int inChCount = sources != null ? sources[srcIndex].InputChannels.Length : (devOutputChannels > 0 ? gains.Length / devOutputChannels : 0);
                        sbyte[] gainSet = new sbyte[inChCount];
                        for (int mixerConfiguration = 0; mixerConfiguration < devOutputChannels; mixerConfiguration++)
                        {
                            // Mixer ids are the 1-based output channel keys.
                            byte mixerId = (byte)(mixerConfiguration + 1);
                            for (int gainIndex = 0; gainIndex < inChCount; gainIndex++)
                            {
                                gainSet[gainIndex] = gains[count++];
                            }
                            // Each cell receives this source's key, the 1-based output id and the
                            // gains read for that output.
                            mixerConfigurations[srcIndex, mixerConfiguration] = new CMixer(index, mixerId, gainSet);
                        }

                        progress++;
                        OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                        System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    }
                    #endregion

                    #region ReadMemories
                    // Memory masks are matched against source keys, so memories are read after the
                    // sources.
                    for (int memIndex = 0; memIndex < devMemories; memIndex++)
                    {
                        byte index = (byte)(memIndex + 1);

                        // The reply holds the memory's source mask and one balance value per zone,
                        // as unsigned integers.
                        returnCode = this.Link.GetMemory(index, out itemType, out itemName, out itemState, out byte[] aMask, out uint[] balances);
                        if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                        {
                            if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                            {
                                memoryConfigurations = null;
                                progress += devMemories;
                                OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                                System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);

                                break;
                            }
                            else ReturnCode = -(progress << 8);
                            return false;
                        }

                        // Memory masks are filtered against the source keys, and keys with no
                        // matching source are dropped.
                        List<byte> castedList = new List<byte>();
                        for (int i = 0; i < aMask.Length; i++)
                        {
                            // With sources null this loop runs zero times, so every key is dropped
                            // and the memory gets an empty list.
                            for (int j = 0; j < (sources?.Length ?? 0); j++)
                            {
                                if (sources[j].Key == aMask[i])
                                {
                                    castedList.Add(sources[j].Key);

                                    break;
                                }
                            }
                        }

                        // Exactly one balance per zone is kept. A reply of any other length is
                        // replaced by zeros, so 3 zones with a 2-value reply gives {0, 0, 0}.
                        if (balances.Length != devZones) balances = new uint[devZones];

                        memoryConfigurations[memIndex] = new CMemory(index, itemType, itemName, itemState, castedList, balances);
                        
                        progress++;
                        OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                        System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    }
                    #endregion

                    #region ReadCrossovers
                    // The four per-memory tables share this shape: memory in the outer loop,
                    // output channel in the inner loop, one request per cell keyed by the 1-based
                    // memory and output.
                    for (int memIndex = 0; memIndex < devMemories; memIndex++)
                    {
                        for (int chIndex = 0; chIndex < devOutputChannels; chIndex++)
                        {
                            byte mIndex = (byte)(memIndex + 1);
                            byte oIndex = (byte)(chIndex + 1);
                            // The reply holds the block data, the filter mask, the high-pass and
                            // low-pass type, slope and frequency, and the biquads of both filters.
                            returnCode = this.Link.GetCrossover(mIndex, oIndex, out blockData, out blockId, out byte[] filtMask, out byte aHPType, out byte aHPSlope, out float aHPFrequency, out byte aLPType, out float aLPFrequency, out byte aLPSlope, out DataInterfaces.Biquad[] hpfBiquads, out DataInterfaces.Biquad[] lpfBiquads);

                            if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                            {
                                if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                                {
                                    // Ends the inner loop, and the check after that loop ends the
                                    // outer one, so no later cell is requested.
                                    filterOk = false;

                                    break;
                                }
                                else ReturnCode = -(progress << 8);
                                return false;
                            }

                            crossovers[memIndex, chIndex] = new CCrossover(mIndex, oIndex, blockData, blockId, filtMask, aHPType, aHPSlope, aHPFrequency, aLPType, aLPFrequency, aLPSlope, hpfBiquads, lpfBiquads);
                            
                            progress++;
                            OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                        }

                        if (!filterOk) break;
                    }

                    // Crossovers are kept for all memories and outputs or for none. One missing
                    // reply clears the whole table, and progress moves one step per cleared slot.
                    if (!filterOk)
                    {
                        // Clearing walks the full grid, so cells read before the missing reply are
                        // dropped too. One step is added per cell, whether it had been read or
                        // not.
                        for (int i = 0; i < devMemories; i++)
                        {
                            for (int ii = 0; ii < devOutputChannels; ii++)
                            {
                                crossovers[i, ii] = null;
                                progress++;
                            }
                        }
                        OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                        System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    }
                    #endregion

                    #region ReadEqualizers
                    // Same shape and same all-or-none rule as the crossovers, with block data and
                    // biquad sections per memory and output.
                    for (int memIndex = 0; memIndex < devMemories; memIndex++)
                    {
                        for (int chIndex = 0; chIndex < devOutputChannels; chIndex++)
                        {
                            byte mIndex = (byte)(memIndex + 1);
                            byte oIndex = (byte)(chIndex + 1);
                            returnCode = this.Link.GetEqualizer(mIndex, oIndex, out blockData, out blockId, out actionFlags, out sections);
                            if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                            {
                                if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                                {
                                    equalizerOk = false;
                                    break;
                                }
                                else ReturnCode = -(progress << 8);
                                return false;
                            }

                            equalizers[memIndex, chIndex] = new CEqualizer(mIndex, oIndex, blockData, blockId, actionFlags, sections);
                            
                            progress++;
                            OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                        }

                        if (!equalizerOk) break;
                    }

                    // Equalizers are likewise kept whole or cleared whole.
                    if (!equalizerOk)
                    {
                        for (int i = 0; i < devMemories; i++)
                        {
                            for (int ii = 0; ii < devOutputChannels; ii++)
                            {
                                equalizers[i, ii] = null;
                                progress++;
                            }
                        }
                        OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                        System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    }
                    #endregion

                    #region ReadDelays
                    for (int memIndex = 0; memIndex < devMemories; memIndex++)
                    {
                        for (int chIndex = 0; chIndex < devOutputChannels; chIndex++)
                        {
                            byte mIndex = (byte)(memIndex + 1);
                            byte oIndex = (byte)(chIndex + 1);
                            // Each cell gives a delay, the sound speed and a gain as floats.
                            returnCode = this.Link.GetDelay(mIndex, oIndex, out float delay, out float soundSpeed, out float gain);
                            if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                            {
                                if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                                {
                                    delayOk = false;
                                    break;
                                }
                                else ReturnCode = -(progress << 8);
                                return false;
                            }

                            delays[memIndex, chIndex] = new CDelay(mIndex, oIndex, delay, soundSpeed, gain);

                            progress++;
                            OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                        }

                        if (!delayOk) break;
                    }

                    // Delays are likewise kept whole or cleared whole.
                    if (!delayOk)
                    {
                        for (int i = 0; i < devMemories; i++)
                        {
                            for (int ii = 0; ii < devOutputChannels; ii++)
                            {
                                delays[i, ii] = null;
                                progress++;
                            }
                        }
                        OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                        System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    }
                    #endregion

                    #region ReadLevels
                    for (int memIndex = 0; memIndex < devMemories; memIndex++)
                    {
                        for (int chIndex = 0; chIndex < devOutputChannels; chIndex++)
                        {
                            byte mIndex = (byte)(memIndex + 1);
                            byte oIndex = (byte)(chIndex + 1);
                            // A single reference level byte per memory and output.
                            returnCode = this.Link.GetLevel(mIndex, oIndex, out byte refLevel);
                            if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                            {
                                if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                                {
                                    levelsOk = false;
                                    break;
                                }
                                else ReturnCode = -(progress << 8);
                                return false;
                            }

                            levels[memIndex, chIndex] = new CLevel(mIndex, oIndex, refLevel);

                            progress++;
                            OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                        }

                        if (!levelsOk) break;
                    }

                    // Levels are likewise kept whole or cleared whole.
                    if (!levelsOk)
                    {
                        for (int i = 0; i < devMemories; i++)
                        {
                            for (int ii = 0; ii < devOutputChannels; ii++)
                            {
                                levels[i, ii] = null;
                                progress++;
                            }
                        }
                        OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                        System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    }
                    #endregion

                    #region ReadUserTuning
                    // User tuning is one record for the whole device, not one per memory or
                    // output.
                    userTuning = null;

                    returnCode = this.Link.GetUserTuning(out itemType, out itemName, out blockData, out blockId, out actionFlags, out itemState, out sections);
                    if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                    {
                        if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                        {
                            userTuning = null; 
                            progress += devMemories;
                            OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                            // Jumps past the store and the step of the success path, straight to
                            // the trigger section.
                            goto _labelGetLightTuning;
                        }
                        else ReturnCode = -(progress << 8);
                        return false;
                    }

                    userTuning = new CUserTuning(itemType, itemName, itemState, actionFlags, blockData, blockId, sections);

                    progress++;
                    OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                    System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    #endregion

                    // Reached on both paths, with userTuning either set or null.
                    _labelGetLightTuning:

                    #region ReadLightTuning
                    triggers = null;
                    // The reply gives the trigger count and a list of trigger ids, one byte each,
                    // which the loop below reads by position.
                    returnCode = this.Link.GetTrigger(out ctlCount, out ctlData);
                    if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                    {
                        if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                        {
                            // This step stands for the whole trigger section. The jump skips the
                            // success path's own step, so one step is counted either way.
                            progress++;
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);

                            goto _labelGetFeatures;
                        }
                        else ReturnCode = -(progress << 8);
                        return false;
                    }

                    // A zero count leaves triggers null rather than an empty array.
                    if (ctlCount > 0)
                    {
                        // Sized from the reported count, and each slot is filled by the switch
                        // below.
                        triggers = new CTrigger[ctlCount];
                        for (int i = 0; i < ctlCount; i++)
                        {
                            // Each trigger is requested by the id the device listed at the same
                            // position.
                            returnCode = this.Link.GetTriggerData(ctlData[i], out ushort ctlDataLen, out byte ctlId, out byte ctlKey, out byte ctlDataRead, out byte[] ctlWBuffer, out byte ctlStatus, out byte ctlNOptions, out byte[] ctlOptions, out ushort ctlTimers, out byte ctlNTargets, out string ctlName);
                            if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                            {
                                if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                                {
                                    triggers[i] = null;

                                    System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                                }
                                else
                                {
                                    ReturnCode = -(progress << 8);
                                    return false;
                                }
                            }

                            // ctlId selects the trigger class, and types other than HiIn and LoIn
                            // get a plain CTrigger. The constructors receive the id from the
                            // device's trigger list, not ctlKey.
                            switch (ctlId)
                            {
                                case (byte)CTrigger.TriggerType.TRIGGER_GP_HI_IN:
                                    // Both trigger kinds handled here take the same values from
                                    // the reply: key, write buffer, status, options, timers,
                                    // target count and name.
                                    triggers[i] = new CTriggerGpHiIn(ctlData[i], ctlKey, ctlWBuffer, ctlStatus, ctlOptions, ctlTimers, ctlNTargets, ctlName);
                                    break;

                                case (byte)CTrigger.TriggerType.TRIGGER_GP_LO_IN:
                                    triggers[i] = new CTriggerGpLoIn(ctlData[i], ctlKey, ctlWBuffer, ctlStatus, ctlOptions, ctlTimers, ctlNTargets, ctlName);
                                    break;

                                default:
                                    // The default slot keeps none of the values from the reply.
                                    triggers[i] = new CTrigger();
                                    break;
                            }

                            // One pause per trigger, after its data request.
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                        }
                    }
                    
                    // The whole trigger section counts as one step, however many triggers were
                    // read.
                    progress++;
                    #endregion

                    // The report runs on both paths into this label, whether the trigger list was
                    // read or missing.
                    _labelGetFeatures:
                    OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                    System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);

                    #region ReadFeatures
                    features = null;
                    // Same scheme as for triggers: a count and one type byte per feature, used in
                    // order below.
                    returnCode = this.Link.GetFeature(out ftrCount, out ftrData);
                    if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                    {
                        if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                        {
                            // One step for the whole feature section, as with triggers.
                            progress++;
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);

                            goto _labelGetWizards;
                        }
                        else ReturnCode = -(progress << 8);
                        return false;
                    }

                    if (ftrCount > 0)
                    {
                        // Slots left null by missing replies are removed after the loop, so the
                        // final array can be shorter than the count.
                        features = new CFeature[ftrCount];
                        for (int i = 0; i < ftrCount; i++)
                        {
                            byte[] featureData;

                            // These feature types are built from their type alone, without a data
                            // request.
                            if (ftrData[i] == (byte)DataInterfaces.FeatureType.Pair ||
                                ftrData[i] == (byte)DataInterfaces.FeatureType.Linker ||
                                ftrData[i] == (byte)DataInterfaces.FeatureType.Generator)
                            {
                                // Built without a request, so these types get no pause either.
                                features[i] = new CFeature(ftrData[i]);
                            }
                            else
                            {
                                // The data of one feature. Its first byte decides the class below.
                                returnCode = this.Link.GetFeatureData(ftrData[i], out ushort ftrDataLen, out featureData);
                                if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                                {
                                    if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                                    {
                                        features[i] = null;
                                    
                                        System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                                        // continue skips the pause at the end of the loop, which
                                        // the line above has already taken, so each fetched
                                        // feature gets one pause.
                                        continue;
                                    }
                                    else
                                    {
                                        ReturnCode = -(progress << 8);
                                        return false;
                                    }
                                }

                                // Byte 0 of the feature data selects the feature class. Classes
                                // not listed get a plain CFeature with that key.
                                switch (featureData[0])
                                {
                                    case (byte)CFeature.FeatureType.ON_OFF_DELAY:
                                        // Three bytes: the type byte and the next two, passed in
                                        // order.
                                        features[i] = new CFeatureOnOffDelay(featureData[0], featureData[1], featureData[2]);
                                        break;

                                    case (byte)CFeature.FeatureType.VOLATILE_DEFAULT:
                                        // The VolatileDefault layout runs as follows. Five bytes
                                        // from offset 0, the fifth being the group pair count.
                                        // Then that many (group key, value) pairs, then a zone
                                        // pair count, then that many (zone key, value) pairs, then
                                        // one final byte. With 2 group pairs and 1 zone pair, the
                                        // final byte is at 5 + 4 + 1 + 2 = 12.
                                        int index = 0;
                                        byte vdDefaultMemory = featureData[index++];
                                        byte vdDefaultMode = featureData[index++];
                                        byte vdDefaultGrp = featureData[index++];
                                        byte vdGenSrc = featureData[index++];
                                        byte vdGenCnt = featureData[index++];
                                        List<KeyValuePair<byte, byte>> genGrp = new List<KeyValuePair<byte, byte>>();
                                        // Each pair takes two bytes, a group key followed by its
                                        // value.
                                        for (int j = 0; j < vdGenCnt; j++)
                                        {
                                            // A pair is kept only when groups were read and one of
                                            // them has that key. With groups null the list stays
                                            // empty.
                                            if (groups != null)
                                            {
                                                // Matched against the Key of each group read above.
                                                if (Array.Exists(groups, o => o.Key == featureData[index]))
                                                {
                                                    genGrp.Add(
                                                        new KeyValuePair<byte, byte>(
                                                            featureData[index],
                                                            featureData[index + 1]));
                                                }
                                            }
                                            // The index moves past every pair, kept or not, so the
                                            // fields after the list stay aligned.
                                            index += 2;
                                        }
                                        // Pairs are sorted by key and only the values are passed
                                        // on. So (3, 10) followed by (1, 20) becomes {20, 10}.
                                        genGrp.Sort((x, y) => x.Key.CompareTo(y.Key));

                                        // Read right after the group pairs, at offset 5 plus two
                                        // per pair, so offset 9 with two pairs.
                                        byte vdZonCnt = featureData[index++];
                                        List<KeyValuePair<byte, byte>> genZon = new List<KeyValuePair<byte, byte>>();
                                        for (int j = 0; j < vdZonCnt; j++)
                                        {
                                            // Zone pairs follow the same rule against the zones
                                            // read above.
                                            if (zones != null)
                                            {
                                                if (Array.Exists(zones, o => o.Key == featureData[index]))
                                                {
                                                    genZon.Add(
                                                        new KeyValuePair<byte, byte>(
                                                            featureData[index],
                                                            featureData[index + 1]));
                                                }
                                            }
                                            // Advances past every zone pair as well, kept or not,
                                            // so the final byte is found at the right place.
                                            index += 2;
                                        }
                                        genZon.Sort((x, y) => x.Key.CompareTo(y.Key));

                                        // The last field; the layout ends here.
                                        byte vdLvlBump = featureData[index++];

                                        // Only the values go on, in key order, so a position in
                                        // each array stands for a rank among the kept keys. Kept
                                        // group keys 1 and 3 land at positions 0 and 1.
                                        features[i] = new CFeatureVolatileDefault(vdDefaultMemory, vdDefaultMode, vdDefaultGrp, vdGenSrc, genGrp.Select(o => o.Value).ToArray(), genZon.Select(o => o.Value).ToArray(), vdLvlBump);
                                        break;

                                    case (byte)CFeature.FeatureType.VOCAL_LITE:
                                        // Same three-byte form as the on-off delay feature.
                                        features[i] = new CFeatureVOCALlite(featureData[0], featureData[1], featureData[2]);
                                        break;

                                    default:
                                        // Types not handled keep only their type byte.
                                        features[i] = new CFeature(featureData[0]);
                                        break;
                                }
                                
                                // One pause per feature that needed a data request.
                                System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                            }
                        }
                    }

                    // A feature the device reports missing leaves no slot behind.
                    features = features?.Where(f => f != null).ToArray();

                    // The whole feature section counts as one step.
                    progress++;
                    #endregion

                    // As after triggers, the report covers both a read and a missing feature list.
                    _labelGetWizards:
                    OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                    System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);

                    #region ReadWizards
                    wizards = null;
                    // The reply gives a count and one data byte per wizard.
                    returnCode = this.Link.GetWizard(out wizardCount, out wizardData);
                    if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                    {
                        if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                        {
                            // One step for the section, matching the single step of the success
                            // path.
                            progress++;
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);

                            goto _labelGetGenerators;
                        }
                        else ReturnCode = -(progress << 8);
                        return false;
                    }

                    // A zero count leaves wizards null.
                    if (wizardCount > 0)
                    {
                        wizards = new CWizard[wizardCount];
                        for (int i = 0; i < wizardCount; i++)
                        {
                            // Wizard keys are 1-based positions, and each wizard takes one byte
                            // from the list.
                            wizards[i] = new CWizard((byte)(i+1), wizardData[i]);
                        }
                    }

                    progress++;
                    #endregion

                    _labelGetGenerators:
                    OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                    System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);


                    #region Configuration
                    // The device configuration is published before generators, audio device and
                    // monitor are read. It therefore stays set even if a later step fails and
                    // false is returned. AudioConfiguration is set only after those steps.
                    Configuration = new DeviceConfiguration(device, sources, outputChannels, mixerConfigurations, zones, groups, memoryConfigurations, crossovers, equalizers, delays, levels, userTuning, triggers, features, wizards, inputEqzLists, inputDelayLists);
                    #endregion

                    #region ReadGenerators

                    // The reply gives the generator count and the list of ids to request one by
                    // one.
                    returnCode = this.Link.GetGenerator(out generatorsDatabase, out generatorIds);
                    if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                    {
                        if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                        {
                            progress++;
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);

                            goto _labelGetAudioDevice;
                        }
                        else ReturnCode = -(progress << 8);
                        return false;
                    }

                    // A zero count leaves generators null. Otherwise one request is sent per
                    // listed id.
                    if (generatorsDatabase > 0)
                    {
                        // Sized from the count and filled in the order of the id list.
                        generators = new CGenerator[generatorsDatabase];
                        for (int i = 0; i < generatorsDatabase; i++)
                        {
                            // Ids are taken from the list by position.
                            generatorId = generatorIds[i];
                            // The data starts with the type byte, which selects the layout below.
                            returnCode = this.Link.GetGeneratorData(generatorId, out generatorDataLen, out generatorData);
                            if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                            {
                                if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                                {
                                    // One missing generator reply drops the whole generator table.
                                    generators = null;
                                    System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);

                                    // The loop stops at the first missing reply. The section's
                                    // step is still counted after the loop.
                                    break;
                                }
                                else ReturnCode = -(progress << 8);
                                return false;
                            }

                            // Byte 0 holds the generator type and byte 1 the mixer source, so
                            // reading continues from offset 1.
                            deviceWorkPos = 1;
                            // The gain array always has one entry per output channel read above.
                            float[] gains = new float[outputChannels.Length];
                            // Types not listed here leave this slot null.
                            switch (generatorData[0])
                            {
                                case (byte)CGenerator.GeneratorType.WHITE_NOISE:
                                    mixSrcData = generatorData[deviceWorkPos]; deviceWorkPos++;
                                    // There is one 4-byte float per output channel, then one more
                                    // float. With 4 outputs the gains take bytes 2 to 17 and the
                                    // last float starts at 18.
                                    for (int j = 0; j < outputChannels.Length; j++)
                                    {
                                        // Each gain is a 4-byte float read at the cursor, which
                                        // then moves four bytes on.
                                        gains[j] = EndianBitConverter.ToSingle(generatorData, deviceWorkPos);
                                        deviceWorkPos += sizeof(float);
                                    }
                                    // The float after the gains is the last constructor argument.
                                    generators[i] = new CGeneratorWhiteNoise(generatorId, mixSrcData, gains, EndianBitConverter.ToSingle(generatorData, deviceWorkPos));
                                    break;

                                case (byte)CGenerator.GeneratorType.PINK_NOISE:
                                    mixSrcData = generatorData[deviceWorkPos]; deviceWorkPos++;
                                    for (int j = 0; j < outputChannels.Length; j++)
                                    {
                                        gains[j] = EndianBitConverter.ToSingle(generatorData, deviceWorkPos);
                                        deviceWorkPos += sizeof(float);
                                    }
                                    // Same layout as white noise. With 2 outputs the gains take
                                    // bytes 2 to 9 and the last float starts at 10, for 14 bytes
                                    // in all.
                                    generators[i] = new CGeneratorPinkNoise(generatorId, mixSrcData, gains, EndianBitConverter.ToSingle(generatorData, deviceWorkPos));
                                    break;

                                case (byte)CGenerator.GeneratorType.LOG_SWEEP:
                                    mixSrcData = generatorData[deviceWorkPos]; deviceWorkPos++;
                                    for (int j = 0; j < outputChannels.Length; j++)
                                    {
                                        gains[j] = EndianBitConverter.ToSingle(generatorData, deviceWorkPos);
                                        deviceWorkPos += sizeof(float);
                                    }
                                    // Four floats follow the gains. With 4 outputs they start at
                                    // 18, 22, 26 and 30, for 34 bytes in all.
                                    float start = EndianBitConverter.ToSingle(generatorData, deviceWorkPos);
                                    deviceWorkPos += sizeof(float);
                                    float end = EndianBitConverter.ToSingle(generatorData, deviceWorkPos);
                                    deviceWorkPos += sizeof(float);
                                    float length = EndianBitConverter.ToSingle(generatorData, deviceWorkPos);
                                    deviceWorkPos += sizeof(float);
                                    float backoff = EndianBitConverter.ToSingle(generatorData, deviceWorkPos);
                                    deviceWorkPos += sizeof(float);
                                    generators[i] = new CGeneratorLogSweep(generatorId, mixSrcData, gains, start, end, length, backoff);
                                    break;

                                case (byte)CGenerator.GeneratorType.TONES:
                                    mixSrcData = generatorData[deviceWorkPos]; deviceWorkPos++;
                                    // Three tone slots, each a byte and three floats, fixed in
                                    // number whatever the output count.
                                    byte[] tones = new byte[3];
                                    float[] frequencies = new float[3];
                                    float[] offsets = new float[3];
                                    float[] toneLevels = new float[3];
                                    // Three tone records of 13 bytes each (one byte, then three
                                    // floats) come before the gains. With 4 outputs the gains
                                    // therefore start at 2 + 39 = 41.
                                    for (int j = 0; j < 3; j++)
                                    {
                                        tones[j] = generatorData[deviceWorkPos]; deviceWorkPos++;
                                        frequencies[j] = EndianBitConverter.ToSingle(generatorData, deviceWorkPos); deviceWorkPos += sizeof(float);
                                        offsets[j] = EndianBitConverter.ToSingle(generatorData, deviceWorkPos); deviceWorkPos += sizeof(float);
                                        toneLevels[j] = EndianBitConverter.ToSingle(generatorData, deviceWorkPos); deviceWorkPos += sizeof(float);
                                    }
                                    for (int j = 0; j < outputChannels.Length; j++)
                                    {
                                        gains[j] = EndianBitConverter.ToSingle(generatorData, deviceWorkPos);
                                        deviceWorkPos += sizeof(float);
                                    }
                                    // Built from the three tone arrays and the gains; no float is
                                    // read after the gains for this type.
                                    generators[i] = new CGeneratorTones(generatorId, mixSrcData, gains, tones, frequencies, offsets, toneLevels);
                                    break;
                            }

                            // One pause per generator request, after its slot is stored.
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                        }
                    }
                    
                    // The generator section counts as one step however many generators there were.
                    progress++;
                    #endregion 

                    _labelGetAudioDevice:
                    OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                    System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);

                    #region AudioDevice
                    // Declared without a value; both paths into the monitor section assign it,
                    // either null or the device read.
                    CAudioDevice audioDevice;

                    // One request for the model name, a functions word and the counts of analog
                    // inputs, PCM inputs and outputs.
                    returnCode = this.Link.GetAudioDevice(
                        out string model,
                        out uint functions,
                        out byte analogInputs,
                        out byte pcmInputs,
                        out byte outputs);
                    if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                    {
                        if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                        {
                            // With no audio device reply, AudioConfiguration is still built, with
                            // the device null.
                            audioDevice = null;
                            progress++;
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                            goto _labelGetAudioMonitor;
                        }
                        else ReturnCode = -(progress << 8);
                        return false;
                    }

                    audioDevice = new CAudioDevice(model, functions, analogInputs, pcmInputs, outputs);
                    #endregion

                    // The audio device step is counted here whether or not it was read.
                    _labelGetAudioMonitor:
                    progress++;
                    System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    OnReport((byte)(((double)progress / (double)totalWork) * 100.0));

                    #region AudioDeviceMonitor
                    CAudioDeviceMonitor audioDeviceMonitor;

                    // Test points and monitor channels come from one request. The probes need the
                    // channels and are requested after them.
                    returnCode = this.Link.GetAudioDeviceMonitor(
                        out CAudioDeviceMonitorTestPoint[] testPoints,
                        out CAudioDeviceMonitorChannel[] monitorChannels);
                    if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                    {
                        if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                        {
                            // With no monitor reply, AudioConfiguration is still built, with the
                            // monitor null.
                            audioDeviceMonitor = null;
                            progress++;
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                            goto _labelEndSync;
                        }
                        else ReturnCode = -(progress << 8);
                        return false;
                    }

                    // The channels just read are passed in, so the probes are requested for those
                    // channels.
                    returnCode = this.Link.GetAudioDeviceMonitorProbe(
                        monitorChannels,
                        out CAudioDeviceMonitorProbe[] probes);
                    if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                    {
                        if (returnCode == (int)LinkProtocol.ERR_CODE.NO_DEVICE)
                        {
                            // A missing probe reply costs a step here but does not stop the
                            // monitor from being built.
                            probes = null;
                            progress++;
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                        }
                        else
                        {
                            ReturnCode = -(progress << 8);
                            return false;
                        }
                    }

                    // A missing probe reply still builds the monitor, with probes null.
                    audioDeviceMonitor = new CAudioDeviceMonitor(testPoints, monitorChannels, probes);
                    #endregion
                    
                    // Reached after a built monitor or after a missing monitor reply, which leaves
                    // audioDeviceMonitor null.
                    _labelEndSync:
                    progress++;
                    System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    OnReport((byte)(((double)progress / (double)totalWork) * 100.0));

                    
                    #region AudioConfiguration
                    // Built from the audio device, the monitor and the generator table, any of
                    // which can be null.
                    AudioConfiguration = new AudioDeviceConfiguration(audioDevice, audioDeviceMonitor, generators);
                    #endregion

                    // If ending the sync fails, false is returned even though both configurations
                    // are already set, and the caller then closes the link.
                    returnCode = this.Link.SetEndSync();
                    if (returnCode != (int)LinkProtocol.ERR_CODE.ERROR_OK)
                    {
                        ReturnCode = -(progress << 8);
                        return false;
                    }

                    // The last step, counted after the sync has ended.
                    progress++;
                    OnReport((byte)(((double)progress / (double)totalWork) * 100.0));
                    // True here leaves the connection open for the caller, with the sync already
                    // ended.
                    return true;
                }

                // This is reached only when starting the sync fails with a code other than
                // NO_DEVICE.
                return false;
            }
        }      
    }
}
