/*
 * Uploads a whole device configuration over a link protocol, one command at a time, on a dedicated
 * STA thread, and can also compare the configuration's shape with what the connected device
 * reports. Run or RunAndWait start UploadToDeviceTask. That task opens a sync session and writes,
 * in order, the device settings, sources, input channels, outputs, zones, groups, mixers,
 * per-memory processing, user tuning, triggers and features. It then sets the current source and
 * memory and ends the sync. Progress is reported as a whole percentage through the inherited
 * Progress<double>, and a failure is recorded in ReturnCode. CheckConfigDeviceMatching is not
 * called by the upload path and issues only Get commands.
 */
using DeviceData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace bitComposer
{
    /// <summary>
    /// Inheriting Progress&lt;double&gt; lets the worker thread call OnReport. That call raises
    /// ProgressChanged through the SynchronizationContext captured when the instance was
    /// constructed, so build the object on the thread whose handlers should receive progress. Every
    /// report is first truncated to a byte, so the values handlers see are whole numbers from 0 to
    /// 100 even though the type is double.
    /// </summary>
    public class UploadToDevice : System.Progress<double>
    {
        public object Sender { get; private set; }

        /// <summary>
        /// Written only by the worker thread, and only on failure. It is therefore meaningful after
        /// the thread has ended, for example when RunAndWait returned true; while an upload is
        /// still running it reads 0.
        /// </summary>
        public int ReturnCode { get; private set; }

        /// <summary>
        /// Holds the configuration that both public operations read. Its arrays are walked by
        /// position, while device commands are addressed by each element's Key or Ref fields.
        /// </summary>
        DeviceConfiguration deviceConfiguration;

        /// <summary>
        /// Holds the worker thread of the latest Run or RunAndWait call. Each call replaces it with
        /// a new thread, so an earlier upload that is still running is no longer referenced here.
        /// </summary>
        Thread uploadTask;

        /// <summary>
        /// Every device command goes through this protocol object, and each Set or Get call returns
        /// 0 on success. When an upload fails, the device is closed through its Connection.
        /// </summary>
        public Link.LinkProtocol Link { get; private set; }

        /// <summary>
        /// Only stores the arguments; no device traffic happens until Run, RunAndWait or
        /// CheckConfigDeviceMatching is called.
        /// </summary>
        public UploadToDevice(Link.LinkProtocol link, DeviceConfiguration deviceConfiguration, Object sender)
        {
            this.Sender = sender;
            this.Link = link;
            this.deviceConfiguration = deviceConfiguration;
        }

        /// <summary>
        /// Starts the upload and returns at once, without signalling completion. The apartment
        /// state is set before Start because a thread's apartment cannot be changed once it is
        /// running.
        /// </summary>
        public void Run()
        {
            uploadTask = new Thread(new ParameterizedThreadStart(UploadToDeviceTask));
            uploadTask.SetApartmentState(ApartmentState.STA);
            uploadTask.Start(this as object);
        }

        /// <summary>
        /// Starts the upload the same way as Run, then blocks the calling thread for up to
        /// timeout_ms.
        /// </summary>
        public bool RunAndWait(int timeout_ms)
        {
            uploadTask = new Thread(new ParameterizedThreadStart(UploadToDeviceTask));
            uploadTask.SetApartmentState(ApartmentState.STA);
            uploadTask.Start(this as object);
            // Join returns true when the thread ended in time, whether the upload succeeded or
            // failed, so check ReturnCode. It returns false on timeout, and the upload then
            // carries on in the background. Timeout.Infinite (-1) waits without limit.
            return uploadTask.Join(timeout_ms);
        }

        /// <summary>
        /// Queries the device and compares it with the configuration without writing anything.
        /// Returns 0 when everything checked agrees and 1 at the first mismatch. Returns 0xFF when
        /// a link call returned 0xFF, and 0xEE when it returned any other non-zero value. Checking
        /// stops at the first non-zero outcome. The device header is read first, then every source
        /// with its input channels, then every output channel, each addressed by a 1-based index.
        /// </summary>
        public byte CheckConfigDeviceMatching()
        {
            int linkRetVal;
            byte lnkTagLength;
            string lnkTag;
            byte lnkIsEnabled;
            byte lnkNbMemory;
            byte lnkNbSourcesChannel;
            byte lnkNbInputChannel;
            byte lnkNbGroup;
            byte lnkNbZone;
            byte lnkNbOutputChannel;
            byte lnkRadiatoSelectedCEMChannels;
            byte lnkModeEnum;
            byte lnkVolatileDefaultEnum;

            // Reads the whole device header in one call. The comparison below covers the identity
            // fields, firmware version, sampling frequency list and value, volume limits, and the
            // five element counts.
            linkRetVal = Link.GetDevice(
                out string lnkProductCode,
                out lnkTagLength,
                out lnkTag,
                out byte lnkHardwareRevision,
                out string lnkFirmwareVersionText,
                out Version lnkFirmwareVersion,
                out byte lnkSamplingFrequencyMask,
                out byte[] lnkSamplingFrequencyMaskCollection,
                out byte lnkSamplingFrequency,
                out byte lnkMinimumVolume,
                out byte lnkMaximumVolume,
                out lnkModeEnum,
                out lnkNbSourcesChannel,
                out lnkVolatileDefaultEnum,
                out lnkNbOutputChannel,
                out lnkNbZone,
                out lnkNbGroup,
                out lnkNbMemory,
                out lnkRadiatoSelectedCEMChannels);
            // A failed read collapses link errors into two codes: 0xFF passes through and every
            // other value becomes 0xEE, so the exact link value is not returned. The same mapping
            // follows every later Get call.
            if (linkRetVal != 0)
            {
                if (linkRetVal == 0xFF)
                    return 0xFF;
                else
                    return 0xEE;
            }

            //Check Device
            if (deviceConfiguration.Device.ProductCode != lnkProductCode ||
                deviceConfiguration.Device.TagLength != lnkTagLength ||
                deviceConfiguration.Device.Tag != lnkTag ||
                deviceConfiguration.Device.HardwareRevision != lnkHardwareRevision ||
                deviceConfiguration.Device.FirmwareVersion != lnkFirmwareVersion ||
                !deviceConfiguration.Device.SamplingFrequencyMaskCollection.SequenceEqual(lnkSamplingFrequencyMaskCollection) ||
                deviceConfiguration.Device.SamplingFrequency != lnkSamplingFrequency ||
                deviceConfiguration.Device.MinimumVolume != lnkMinimumVolume ||
                deviceConfiguration.Device.MaximumVolume != lnkMaximumVolume ||
                deviceConfiguration.Sources.Length != lnkNbSourcesChannel ||
                deviceConfiguration.OutputChannels.Length != lnkNbOutputChannel ||
                deviceConfiguration.Zones.Length != lnkNbZone ||
                deviceConfiguration.Groups.Length != lnkNbGroup ||
                deviceConfiguration.Memories.Length != lnkNbMemory)
                return 1;


            // Looping up to the device's counts stays within the configuration's arrays only
            // because those counts were just checked equal to the array lengths. Source position i
            // maps to device source i + 1; with 3 sources, GetSource is called with 1, 2 and 3.
            for (int i = 0; i < lnkNbSourcesChannel; i++)
            {
                //Check Matrix
                linkRetVal = Link.GetSource(
                    (byte)(i + 1),
                    out lnkTagLength,
                    out lnkTag,
                    out lnkIsEnabled,
                    out lnkNbInputChannel);
                if (linkRetVal != 0)
                {
                    if (linkRetVal == 0xFF)
                        return 0xFF;
                    else
                        return 0xEE;
                }

                // The input-channel count is compared before the channel loop, which also
                // guarantees that InputChannels[j] exists for every j the loop reaches.
                if (deviceConfiguration.Sources[i].InputChannels.Length != lnkNbInputChannel)
                    return 1;
                // An enabled state in a different category from the device's is a mismatch, with
                // one exception. A configuration source with Key 3 and exactly two input channels
                // is accepted whatever the device reports. Example: config 255 against device 1
                // returns 1 for a source with Key 2, but passes for a Key 3 source with two
                // channels.
                if(IsEnabledMatch(deviceConfiguration.Sources[i].IsEnabled, lnkIsEnabled) == false)
                    if (deviceConfiguration.Sources[i].Key != 3 || deviceConfiguration.Sources[i].InputChannels.Length != 2)
                        return 1;

                // Input-channel keys 9 to 12 make up the exception set used below; the array is
                // rebuilt for every source.
                byte[] radioTag = new byte[] { 9, 10, 11, 12 };
                for (int j = 0; j < lnkNbInputChannel; j++)
                {
                    // Channel j of source i is read with both indexes 1-based; the comparison
                    // below looks at the enabled state alone.
                    linkRetVal = Link.GetInputChannel(
                        (byte)(i + 1),
                        (byte)(j + 1),
                        out lnkTagLength,
                        out lnkTag,
                        out uint lnkSensitivityRef,
                        out lnkIsEnabled,
                        out byte lnkInfoRef,
                        out float[] lnkGain,
                        out float lnkDelay,
                        out byte lnkDelayAutorized,
                        out float lnkDelayMax,
                        out List<byte> lnkInputToAdvMixing);
                    if (linkRetVal != 0)
                    {
                        if (linkRetVal == 0xFF)
                            return 0xFF;
                        else
                            return 0xEE;
                    }

                    // A channel whose enabled state disagrees with the device is tolerated only
                    // when the source Key is 1 and the channel Key is 9, 10, 11 or 12; any other
                    // disagreement returns 1.
                    if (IsEnabledMatch(deviceConfiguration.Sources[i].InputChannels[j].IsEnabled, lnkIsEnabled) == false)
                        if (deviceConfiguration.Sources[i].Key != 1 ||
                            radioTag.Contains((byte)deviceConfiguration.Sources[i].InputChannels[j].Key) == false)
                            return 1;
                }
            }

            // Output channels are compared on their enabled state alone; the tag, gain and routing
            // values read back do not affect the result.
            for (int i = 0; i < lnkNbOutputChannel; i++)
            {
                //Check Channel
                linkRetVal = Link.GetOutputChannel(
                    (byte)(i + 1),
                    out lnkTagLength,
                    out lnkTag,
                    out uint lnkSensitivityRef,
                    out byte lnkMute,
                    out byte lnkSolo,
                    out byte lnkStackNumber,
                    out byte lnkBus,
                    out byte lnkInfo,
                    out byte lnkDelayCorrection,
                    out byte lnkBridge,
                    out float lnkGain,
                    out List<byte> lnkSourceRef,
                    out lnkIsEnabled);
                if (linkRetVal != 0)
                {
                    if (linkRetVal == 0xFF)
                        return 0xFF;
                    else
                        return 0xEE;
                }

                if (IsEnabledMatch(deviceConfiguration.OutputChannels[i].IsEnabled, lnkIsEnabled) == false)
                    return 1;
            }

            // Reached only when every header field, count and enabled state checked above agreed.
            return 0;
        }

        /// <summary>
        /// Compares two enabled-state bytes by category rather than by value. 255 matches only 255,
        /// 254 matches only 254, and 0 and 1 match each other in either order. Any other value
        /// matches nothing, not even itself. Examples: (1, 0) gives true, (255, 1) gives false, (2,
        /// 2) gives false.
        /// </summary>
        private bool IsEnabledMatch(byte isEnabled1, byte isEnabled2)
        {
            if (isEnabled1 == 255 && isEnabled2 == 255)
                return true;
            if (isEnabled1 == 254 && isEnabled2 == 254)
                return true;
            if (isEnabled1 == 1 || isEnabled1 == 0)
                if (isEnabled2 == 1 || isEnabled2 == 0)
                    return true;

            return false;
        }

        /// <summary>
        /// Worker body started by Run and RunAndWait. Every command is followed by the same fixed
        /// pause from MainWindow. The first non-zero result aborts the whole upload through a
        /// repeated failure path: set ReturnCode, end the sync, close the device, pause and return.
        /// On success the device connection is left open.
        /// </summary>
        private void UploadToDeviceTask(object param)
        {
            int retVal;
            // Counts completed steps. It advances by exactly the amounts that make up totalSteps,
            // including items skipped by the 254 marker, so a complete run ends with cptStep equal
            // to totalSteps and a final report of 100.
            int cptStep = 0;
            // Computed before any command is sent. Example: 2 sources with 2 and 4 input channels,
            // 4 outputs, 1 zone, 1 group, 2 memories and no triggers or features give 1 + 2 + 3×6
            // + 4 + 1 + 1 + 2×4 + 2 + 4×2×4 + 1 = 70 steps.
            int totalSteps = 0;

            totalSteps += 1; //Start SYNC
            totalSteps += deviceConfiguration.Sources.Length;
            for (int i = 0; i < deviceConfiguration.Sources.Length; i++)
            {
                // Each source's channel count is added three times because input channels are
                // walked in three passes: channel settings, input equalizers and input delays.
                totalSteps += deviceConfiguration.Sources[i].InputChannels.Length;
                totalSteps += deviceConfiguration.Sources[i].InputChannels.Length;
                totalSteps += deviceConfiguration.Sources[i].InputChannels.Length;
            }
            totalSteps += deviceConfiguration.OutputChannels.Length;
            totalSteps += deviceConfiguration.Zones.Length;
            totalSteps += deviceConfiguration.Groups.Length;
            // One step for each source and output pair, for the mixer sends.
            totalSteps += deviceConfiguration.Sources.Length * deviceConfiguration.OutputChannels.Length;
            totalSteps += deviceConfiguration.Memories.Length;
            // Four passes over every memory and output pair: crossovers, equalizers, delays and
            // levels.
            totalSteps += deviceConfiguration.Memories.Length * deviceConfiguration.OutputChannels.Length;
            totalSteps += deviceConfiguration.Memories.Length * deviceConfiguration.OutputChannels.Length;
            totalSteps += deviceConfiguration.Memories.Length * deviceConfiguration.OutputChannels.Length;
            totalSteps += deviceConfiguration.Memories.Length * deviceConfiguration.OutputChannels.Length;
            // This step is counted even when UserTuning is null, matching the unconditional
            // advance after the user-tuning block.
            totalSteps += 1; //UserTuning Filter
            // Triggers and Features may be null and then add nothing; the upload checks the same
            // nulls before their loops.
            if (deviceConfiguration.Triggers != null)
                totalSteps += deviceConfiguration.Triggers.Length;
            if (deviceConfiguration.Features != null)
                totalSteps += deviceConfiguration.Features.Length;

            // Reports 0 before any traffic. totalSteps is at least 2 here, so the progress
            // divisions below never divide by zero.
            OnReport(0);

            // Opens the sync session that all later commands run inside. Both the success path and
            // every failure path end with SetEndSync.
            retVal = Link.SetStartSync();
            // The pause after each command has a length defined in MainWindow, so an upload
            // sending N commands takes at least N times that delay.
            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
            if (retVal != 0)
            {
                // Every failure path sets the same code: the number of completed steps, shifted
                // left 8 bits and negated, so the low byte is always 0. For example, a failure
                // while cptStep is 5 gives -(5 << 8) = -1280, and -ReturnCode >> 8 gives back 5.
                // A failure before the first step completes gives -1 instead, since -(0 << 8)
                // would be 0, the code of success. The link's own error value is not kept. A run
                // that completes never assigns ReturnCode.
                ReturnCode = -1;
                // On failure the sync is ended first, then the device is closed, then one more
                // pause runs before returning.
                Link.SetEndSync();
                Link.Connection.CloseDevice();
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                return;
            }

            /**
             * Device
             */
            retVal = Link.SetSamplingFrequency(deviceConfiguration.Device.SamplingFrequency);
            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
            if (retVal != 0)
            {
                ReturnCode = -1;
                Link.SetEndSync();
                Link.Connection.CloseDevice();
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                return;
            }

            // Sync start, sampling frequency and global volume together form the first counted
            // step, so a failure in any of the three reports -1.
            retVal = Link.SetVolume(deviceConfiguration.Device.Volume);
            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
            if (retVal != 0)
            {
                ReturnCode = -1;
                Link.SetEndSync();
                Link.Connection.CloseDevice();
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                return;
            }

            // First step complete. With totalSteps 70, 1 / 70 × 100 = 1.43, which the byte cast
            // truncates to 1.
            cptStep++;
            OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));

            //Configure Sources
            for (int i = 0; i < deviceConfiguration.Sources.Length; i++)
            {
                // Marker 254 skips every command for this source here. It also skips the source's
                // input channels, input equalizers, input delays and mixer sends in later passes,
                // yet each of those steps is still counted.
                if (deviceConfiguration.Sources[i].IsEnabled != 0xFE) // == 254 == Pas de changement
                {
                    // Marker 255 suppresses only the enable command; the tag below is still
                    // written.
                    if (deviceConfiguration.Sources[i].IsEnabled != 0xFF) //255 == Default
                    {
                        retVal = Link.SetSourceIsEnabled(
                            deviceConfiguration.Sources[i].Key,
                            deviceConfiguration.Sources[i].IsEnabled);
                        Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                        if (retVal != 0)
                        {
                            ReturnCode = (-(cptStep << 8));
                            Link.SetEndSync();
                            Link.Connection.CloseDevice();
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            return;
                        }
                    }

                    // Sources are addressed by their Key, not by their position in the array.
                    retVal = Link.SetSourceTag(
                        deviceConfiguration.Sources[i].Key,
                        deviceConfiguration.Sources[i].TagLength,
                        deviceConfiguration.Sources[i].Tag);
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    if (retVal != 0)
                    {
                        ReturnCode = (-(cptStep << 8));
                        Link.SetEndSync();
                        Link.Connection.CloseDevice();
                        Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                        return;
                    }
                }

                cptStep++;
                OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));
            }

            //Configure Input channels
            for (int i = 0; i < deviceConfiguration.Sources.Length; i++)
            {
                if (deviceConfiguration.Sources[i].IsEnabled != 0xFE) // == 254 == Pas de changement
                {
                    // Channel settings address the source by Key but the channel by its 1-based
                    // position j + 1, while the equalizer and delay passes below address the
                    // channel by its Key.
                    for (int j = 0; j < deviceConfiguration.Sources[i].InputChannels.Length; j++)
                    {
                        // A channel marked 254 is skipped even inside an enabled source. As with
                        // sources, 255 skips only the enable command.
                        if (deviceConfiguration.Sources[i].InputChannels[j].IsEnabled != 0xFE) // == 254 == Pas de changement
                        {
                            if (deviceConfiguration.Sources[i].InputChannels[j].IsEnabled != 0xFF) //255 == Default
                            {
                                retVal = Link.SetInputChannelIsEnabled(
                                    deviceConfiguration.Sources[i].Key,
                                    (byte)(j + 1),
                                    deviceConfiguration.Sources[i].InputChannels[j].IsEnabled);
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                if (retVal != 0)
                                {
                                    ReturnCode = (-(cptStep << 8));
                                    Link.SetEndSync();
                                    Link.Connection.CloseDevice();
                                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                    return;
                                }
                            }

                            retVal = Link.SetInputChannelTag(
                                deviceConfiguration.Sources[i].Key,
                                (byte)(j + 1),
                                deviceConfiguration.Sources[i].InputChannels[j].TagLength,
                                deviceConfiguration.Sources[i].InputChannels[j].Tag);
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            if (retVal != 0)
                            {
                                ReturnCode = (-(cptStep << 8));
                                Link.SetEndSync();
                                Link.Connection.CloseDevice();
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                return;
                            }

                            retVal = Link.SetInputChannelSensitivity(
                                deviceConfiguration.Sources[i].Key,
                                (byte)(j + 1),
                                deviceConfiguration.Sources[i].InputChannels[j].Sensitivity);
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            if (retVal != 0)
                            {
                                ReturnCode = (-(cptStep << 8));
                                Link.SetEndSync();
                                Link.Connection.CloseDevice();
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                return;
                            }

                            retVal = Link.SetInputChannelInfo(
                                deviceConfiguration.Sources[i].Key,
                                (byte)(j + 1),
                                deviceConfiguration.Sources[i].InputChannels[j].Info);
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            if (retVal != 0)
                            {
                                ReturnCode = (-(cptStep << 8));
                                Link.SetEndSync();
                                Link.Connection.CloseDevice();
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                return;
                            }
                        }
                    }
                }

                // Advances by the source's channel count whether or not any channel was written,
                // keeping progress in line with totalSteps.
                cptStep += deviceConfiguration.Sources[i].InputChannels.Length;
                OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));
            }

            //Configure InputEq
            for (int i = 0; i < deviceConfiguration.Sources.Length; i++)
            {
                if (deviceConfiguration.Sources[i].IsEnabled != 0xFE) // == 254 == Pas de changement
                {
                    // Equalizer lists are paired with sources by position. A source with no list
                    // at that position, or with an empty list, sends nothing.
                    if (i < deviceConfiguration.InputEqualizers.Length &&
                        deviceConfiguration.InputEqualizers[i].Count > 0)
                    {
                        for (int j = 0; j < deviceConfiguration.Sources[i].InputChannels.Length; j++)
                        {
                            // An entry is sent for channel j only if j is below the list's Count
                            // and some entry has InputChannelRef equal to j + 1. Example: a list
                            // holding only an entry for channel 2 has Count 1, so at j = 1 the
                            // first test fails and that entry is not sent.
                            if (j < deviceConfiguration.InputEqualizers[i].Count &&
                                deviceConfiguration.InputEqualizers[i].Exists(x => x.InputChannelRef.Equals((byte)(j + 1))))
                            {

                                // Find runs again for each of the three commands and returns the
                                // first entry whose InputChannelRef matches, so a later duplicate
                                // for the same channel is never sent.
                                retVal = Link.SetInputEqualizerSection(
                                    deviceConfiguration.Sources[i].Key,
                                    deviceConfiguration.Sources[i].InputChannels[j].Key,
                                    deviceConfiguration.InputEqualizers[i].Find(x => x.InputChannelRef.Equals((byte)(j + 1))).Sections);
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                if (retVal != 0)
                                {
                                    ReturnCode = (-(cptStep << 8));
                                    Link.SetEndSync();
                                    Link.Connection.CloseDevice();
                                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                    return;
                                }

                                retVal = Link.SetInputEqualizerType(
                                    deviceConfiguration.Sources[i].Key,
                                    deviceConfiguration.Sources[i].InputChannels[j].Key,
                                    deviceConfiguration.InputEqualizers[i].Find(x => x.InputChannelRef.Equals((byte)(j + 1))).Type);
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                if (retVal != 0)
                                {
                                    ReturnCode = (-(cptStep << 8));
                                    Link.SetEndSync();
                                    Link.Connection.CloseDevice();
                                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                    return;
                                }

                                retVal = Link.SetInputEqualizerBypassRestore(
                                    deviceConfiguration.Sources[i].Key,
                                    deviceConfiguration.Sources[i].InputChannels[j].Key,
                                    deviceConfiguration.InputEqualizers[i].Find(x => x.InputChannelRef.Equals((byte)(j + 1))).Bypass);
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                if (retVal != 0)
                                {
                                    ReturnCode = (-(cptStep << 8));
                                    Link.SetEndSync();
                                    Link.Connection.CloseDevice();
                                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                    return;
                                }
                            }
                        }
                    }
                }

                cptStep += deviceConfiguration.Sources[i].InputChannels.Length;
                OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));
            }

            //Configure InputDelaysInSample
            for (int i = 0; i < deviceConfiguration.Sources.Length; i++)
            {
                if (deviceConfiguration.Sources[i].IsEnabled != 0xFE) // == 254 == Pas de changement
                {
                    // Input delays follow the same matching as input equalizers: the list is
                    // chosen by source position and the entry by InputChannelRef equal to j + 1,
                    // with the same Count guard.
                    if (i < deviceConfiguration.InputDelays.Length &&
                        deviceConfiguration.InputDelays[i].Count > 0)
                    {
                        for (int j = 0; j < deviceConfiguration.Sources[i].InputChannels.Length; j++)
                        {
                            if (j < deviceConfiguration.InputDelays[i].Count &&
                                deviceConfiguration.InputDelays[i].Exists(x => x.InputChannelRef.Equals((byte)(j + 1))))
                            {

                                retVal = Link.SetInputDelayInSample(
                                    deviceConfiguration.Sources[i].Key,
                                    deviceConfiguration.Sources[i].InputChannels[j].Key,
                                    deviceConfiguration.InputDelays[i].Find(x => x.InputChannelRef.Equals((byte)(j + 1))).DelayInSamples);
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                if (retVal != 0)
                                {
                                    ReturnCode = (-(cptStep << 8));
                                    Link.SetEndSync();
                                    Link.Connection.CloseDevice();
                                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                    return;
                                }
                            }
                        }
                    }
                }

                // Advances by the source's channel count, as in the two earlier channel passes.
                cptStep += deviceConfiguration.Sources[i].InputChannels.Length;
                OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));
            }

            //Configure Output channels
            for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
            {
                // An output marked 254 is skipped here and is also left out of mixer sends,
                // crossovers, equalizers, delays and levels. Marker 255 again skips only the
                // enable command.
                if (deviceConfiguration.OutputChannels[i].IsEnabled != 0xFE) // == 254 == Pas de changement
                {
                    if (deviceConfiguration.OutputChannels[i].IsEnabled != 0xFF) //255 == Default
                    {
                        retVal = Link.SetOutputChannelIsEnabled(
                            deviceConfiguration.OutputChannels[i].Key,
                            deviceConfiguration.OutputChannels[i].IsEnabled);
                        Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                        if (retVal != 0)
                        {
                            ReturnCode = (-(cptStep << 8));
                            Link.SetEndSync();
                            Link.Connection.CloseDevice();
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            return;
                        }
                    }

                    // If any of the following commands fails, this output's step is not counted,
                    // so ReturnCode reflects only the outputs completed before it.
                    retVal = Link.SetOutputChannelTag(
                        deviceConfiguration.OutputChannels[i].Key,
                        deviceConfiguration.OutputChannels[i].TagLength,
                        deviceConfiguration.OutputChannels[i].Tag);
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    if (retVal != 0)
                    {
                        ReturnCode = (-(cptStep << 8));
                        Link.SetEndSync();
                        Link.Connection.CloseDevice();
                        Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                        return;
                    }

                    retVal = Link.SetOutputChannelMute(
                        deviceConfiguration.OutputChannels[i].Key,
                        deviceConfiguration.OutputChannels[i].Mute);
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    if (retVal != 0)
                    {
                        ReturnCode = (-(cptStep << 8));
                        Link.SetEndSync();
                        Link.Connection.CloseDevice();
                        Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                        return;
                    }

                    retVal = Link.SetOutputChannelSolo(
                        deviceConfiguration.OutputChannels[i].Key,
                        deviceConfiguration.OutputChannels[i].Solo);
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    if (retVal != 0)
                    {
                        ReturnCode = (-(cptStep << 8));
                        Link.SetEndSync();
                        Link.Connection.CloseDevice();
                        Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                        return;
                    }

                    retVal = Link.SetOutputChannelInfo(
                        deviceConfiguration.OutputChannels[i].Key,
                        deviceConfiguration.OutputChannels[i].Info);
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    if (retVal != 0)
                    {
                        ReturnCode = (-(cptStep << 8));
                        Link.SetEndSync();
                        Link.Connection.CloseDevice();
                        Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                        return;
                    }

                    retVal = Link.SetOutputChannelBridge(
                        deviceConfiguration.OutputChannels[i].Key,
                        deviceConfiguration.OutputChannels[i].Bridge);
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    if (retVal != 0)
                    {
                        ReturnCode = (-(cptStep << 8));
                        Link.SetEndSync();
                        Link.Connection.CloseDevice();
                        Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                        return;
                    }
                }

                cptStep++;
                OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));
            }

            //Configure Zones
            for (int i = 0; i < deviceConfiguration.Zones.Length; i++)
            {
                // Zones and groups have no skip marker: each one always gets its tag, volume and
                // output-channel references.
                retVal = Link.SetZoneTag(
                    deviceConfiguration.Zones[i].Key,
                    deviceConfiguration.Zones[i].TagLength,
                    deviceConfiguration.Zones[i].Tag);
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                if (retVal != 0)
                {
                    ReturnCode = (-(cptStep << 8));
                    Link.SetEndSync();
                    Link.Connection.CloseDevice();
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    return;
                }

                retVal = Link.SetZoneVolume(
                    deviceConfiguration.Zones[i].Key,
                    deviceConfiguration.Zones[i].Volume);
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                if (retVal != 0)
                {
                    ReturnCode = (-(cptStep << 8));
                    Link.SetEndSync();
                    Link.Connection.CloseDevice();
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    return;
                }

                // The whole list of output-channel references goes out in a single command.
                retVal = Link.SetZoneOutputChannels(
                    deviceConfiguration.Zones[i].Key,
                    deviceConfiguration.Zones[i].ZoneOutputChannelRefs);
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                if (retVal != 0)
                {
                    ReturnCode = (-(cptStep << 8));
                    Link.SetEndSync();
                    Link.Connection.CloseDevice();
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    return;
                }

                cptStep++;
                OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));
            }

            //Configure Groups
            for (int i = 0; i < deviceConfiguration.Groups.Length; i++)
            {
                // Groups are written like zones: tag, volume, then the output-channel references,
                // all unconditionally.
                retVal = Link.SetGroupTag(
                    deviceConfiguration.Groups[i].Key,
                    deviceConfiguration.Groups[i].TagLength,
                    deviceConfiguration.Groups[i].Tag);
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                if (retVal != 0)
                {
                    ReturnCode = (-(cptStep << 8));
                    Link.SetEndSync();
                    Link.Connection.CloseDevice();
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    return;
                }

                retVal = Link.SetGroupVolume(
                    deviceConfiguration.Groups[i].Key,
                    deviceConfiguration.Groups[i].Volume);
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                if (retVal != 0)
                {
                    ReturnCode = (-(cptStep << 8));
                    Link.SetEndSync();
                    Link.Connection.CloseDevice();
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    return;
                }

                retVal = Link.SetGroupOutputChannels(
                    deviceConfiguration.Groups[i].Key,
                    deviceConfiguration.Groups[i].GroupOutputChannelRefs);
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                if (retVal != 0)
                {
                    ReturnCode = (-(cptStep << 8));
                    Link.SetEndSync();
                    Link.Connection.CloseDevice();
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    return;
                }

                cptStep++;
                OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));
            }

            //Configure Mixers
            for (int i = 0; i < deviceConfiguration.Sources.Length; i++)
            {
                if (deviceConfiguration.Sources[i].IsEnabled != 0xFE) // == 254 == Pas de changement
                {
                    // For each enabled source and output pair, one command carries the sends for
                    // all of the source's input channels.
                    for (int j = 0; j < deviceConfiguration.OutputChannels.Length; j++)
                    {
                        if (deviceConfiguration.OutputChannels[j].IsEnabled != 0xFE) // == 254 == Pas de changement
                        {
                            // Builds one MixerSend per input channel from the channel Key, the
                            // mixer's OutputChannelRef and the send at the same position, so Sends
                            // needs at least as many entries as the source has channels. Example:
                            // a source with 2 channels yields 2 sends for each output.
                            Link.LinkProtocol.MixerSend[] mixerSends = new Link.LinkProtocol.MixerSend[deviceConfiguration.Sources[i].InputChannels.Length];
                            for (int z = 0; z < deviceConfiguration.Sources[i].InputChannels.Length; z++)
                            {
                                mixerSends[z] = new Link.LinkProtocol.MixerSend(
                                    deviceConfiguration.Sources[i].InputChannels[z].Key,
                                    deviceConfiguration.Mixers[i, j].OutputChannelRef,
                                    deviceConfiguration.Mixers[i, j].Sends[z]);
                            }

                            // Addressed by the mixer entry's SourceRef rather than by the source
                            // Key used in the loop.
                            retVal = Link.SetMixerSends(
                                deviceConfiguration.Mixers[i, j].SourceRef,
                                mixerSends);
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            if (retVal != 0)
                            {
                                ReturnCode = (-(cptStep << 8));
                                Link.SetEndSync();
                                Link.Connection.CloseDevice();
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                return;
                            }
                        }
                    }
                }

                // Advances by the number of outputs for each source whether or not any sends were
                // written, matching the Sources × OutputChannels term in totalSteps.
                cptStep += deviceConfiguration.OutputChannels.Length;
                OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));
            }

            //Configure Memories
            for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
            {

                // A memory marked 254 skips its own commands and, later, its crossovers,
                // equalizers, delays and levels. Marker 255 skips only the enable command.
                if (deviceConfiguration.Memories[i].IsEnabled != 0xFE) // == 254 == Pas de changement
                {
                    if (deviceConfiguration.Memories[i].IsEnabled != 0xFF) //255 == Default
                    {
                        retVal = Link.SetMemoryIsEnabled(
                            deviceConfiguration.Memories[i].Key,
                            deviceConfiguration.Memories[i].IsEnabled);
                        Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                        if (retVal != 0)
                        {
                            ReturnCode = (-(cptStep << 8));
                            Link.SetEndSync();
                            Link.Connection.CloseDevice();
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            return;
                        }
                    }

                    retVal = Link.SetMemoryTag(
                        deviceConfiguration.Memories[i].Key,
                        deviceConfiguration.Memories[i].TagLength,
                        deviceConfiguration.Memories[i].Tag);
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    if (retVal != 0)
                    {
                        ReturnCode = (-(cptStep << 8));
                        Link.SetEndSync();
                        Link.Connection.CloseDevice();
                        Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                        return;
                    }

                    retVal = Link.SetMemorySources(
                        deviceConfiguration.Memories[i].Key,
                        deviceConfiguration.Memories[i].MemorySourceRefs);
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    if (retVal != 0)
                    {
                        ReturnCode = (-(cptStep << 8));
                        Link.SetEndSync();
                        Link.Connection.CloseDevice();
                        Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                        return;
                    }

                    // Sends one listening point per zone, taken from MemoryZoneListeningPoint by
                    // zone position and addressed by the zone's Key, so that array needs an entry
                    // for every zone.
                    for (int zi = 0; zi < deviceConfiguration.Zones.Length; zi++)
                    {
                        retVal = Link.SetMemoryZoneListeningPoint(
                            deviceConfiguration.Memories[i].Key,
                            deviceConfiguration.Zones[zi].Key,
                            deviceConfiguration.Memories[i].MemoryZoneListeningPoint[zi]);
                        Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                        if (retVal != 0)
                        {
                            ReturnCode = (-(cptStep << 8));
                            Link.SetEndSync();
                            Link.Connection.CloseDevice();
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            return;
                        }
                    }
                }

                cptStep++;
                OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));
            }

            //Configure Crossovers
            for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
            {
                if (deviceConfiguration.Memories[i].IsEnabled != 0xFE) // == 254 == Pas de changement
                {
                    // Crossovers are stored by memory and output position, but each command is
                    // addressed by the entry's own MemoryRef and OutputChannelRef.
                    for (int j = 0; j < deviceConfiguration.OutputChannels.Length; j++)
                    {
                        if (deviceConfiguration.OutputChannels[j].IsEnabled != 0xFE) // == 254 == Pas de changement
                        {
                            retVal = Link.SetCrossover(
                                deviceConfiguration.Crossovers[i, j].MemoryRef,
                                deviceConfiguration.Crossovers[i, j].OutputChannelRef,
                                deviceConfiguration.Crossovers[i, j].Type,
                                deviceConfiguration.Crossovers[i, j].Name,
                                deviceConfiguration.Crossovers[i, j].HighPassOrder,
                                deviceConfiguration.Crossovers[i, j].HighPassFrequency,
                                deviceConfiguration.Crossovers[i, j].LowPassOrder,
                                deviceConfiguration.Crossovers[i, j].LowPassFrequency,
                                deviceConfiguration.Crossovers[i, j].InvertPhase,
                                deviceConfiguration.Crossovers[i, j].HighPassSections,
                                deviceConfiguration.Crossovers[i, j].LowPassSections);
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            if (retVal != 0)
                            {
                                ReturnCode = (-(cptStep << 8));
                                Link.SetEndSync();
                                Link.Connection.CloseDevice();
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                return;
                            }
                        }
                    }
                }

                // Each of the four memory × output passes advances by OutputChannels.Length per
                // memory, matching the four Memories × OutputChannels terms in totalSteps.
                cptStep += deviceConfiguration.OutputChannels.Length;
                OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));
            }

            //Configure Equalizer
            for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
            {
                // Equalizers use the same walk and skip rules as crossovers, sending sections,
                // type and bypass as three separate commands.
                if (deviceConfiguration.Memories[i].IsEnabled != 0xFE) // == 254 == Pas de changement
                {
                    for (int j = 0; j < deviceConfiguration.OutputChannels.Length; j++)
                    {
                        if (deviceConfiguration.OutputChannels[j].IsEnabled != 0xFE) // == 254 == Pas de changement
                        {
                            retVal = Link.SetEqualizerSection(
                                deviceConfiguration.Equalizers[i, j].MemoryRef,
                                deviceConfiguration.Equalizers[i, j].OutputChannelRef,
                                deviceConfiguration.Equalizers[i, j].Sections);
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            if (retVal != 0)
                            {
                                ReturnCode = (-(cptStep << 8));
                                Link.SetEndSync();
                                Link.Connection.CloseDevice();
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                return;
                            }

                            retVal = Link.SetEqualizerType(
                                deviceConfiguration.Equalizers[i, j].MemoryRef,
                                deviceConfiguration.Equalizers[i, j].OutputChannelRef,
                                deviceConfiguration.Equalizers[i, j].Type);
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            if (retVal != 0)
                            {
                                ReturnCode = (-(cptStep << 8));
                                Link.SetEndSync();
                                Link.Connection.CloseDevice();
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                return;
                            }

                            retVal = Link.SetEqualizerBypassRestore(
                                deviceConfiguration.Equalizers[i, j].MemoryRef,
                                deviceConfiguration.Equalizers[i, j].OutputChannelRef,
                                deviceConfiguration.Equalizers[i, j].Bypass);
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            if (retVal != 0)
                            {
                                ReturnCode = (-(cptStep << 8));
                                Link.SetEndSync();
                                Link.Connection.CloseDevice();
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                return;
                            }
                        }
                    }
                }

                cptStep += deviceConfiguration.OutputChannels.Length;
                OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));
            }

            //Configure Delay
            for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
            {
                // Delays send time of flight, delay in samples and delay correction as three
                // commands per memory and output pair.
                if (deviceConfiguration.Memories[i].IsEnabled != 0xFE) // == 254 == Pas de changement
                {
                    for (int j = 0; j < deviceConfiguration.OutputChannels.Length; j++)
                    {
                        if (deviceConfiguration.OutputChannels[j].IsEnabled != 0xFE) // == 254 == Pas de changement
                        {
                            retVal = Link.SetTimeOfFlight(
                                deviceConfiguration.Delays[i, j].MemoryRef,
                                deviceConfiguration.Delays[i, j].OutputChannelRef,
                                deviceConfiguration.Delays[i, j].TimeOfFlight);
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            if (retVal != 0)
                            {
                                ReturnCode = (-(cptStep << 8));
                                Link.SetEndSync();
                                Link.Connection.CloseDevice();
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                return;
                            }

                            retVal = Link.SetDelayInSample(
                                deviceConfiguration.Delays[i, j].MemoryRef,
                                deviceConfiguration.Delays[i, j].OutputChannelRef,
                                deviceConfiguration.Delays[i, j].DelayInSamples);
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            if (retVal != 0)
                            {
                                ReturnCode = (-(cptStep << 8));
                                Link.SetEndSync();
                                Link.Connection.CloseDevice();
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                return;
                            }

                            retVal = Link.SetDelayCorrection(
                                deviceConfiguration.Delays[i, j].MemoryRef,
                                deviceConfiguration.Delays[i, j].OutputChannelRef,
                                deviceConfiguration.Delays[i, j].DelayCorrection);
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            if (retVal != 0)
                            {
                                ReturnCode = (-(cptStep << 8));
                                Link.SetEndSync();
                                Link.Connection.CloseDevice();
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                return;
                            }
                        }
                    }
                }

                cptStep += deviceConfiguration.OutputChannels.Length;
                OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));
            }

            //Configure level
            for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
            {
                // Levels complete the four memory × output passes with one command per pair.
                if (deviceConfiguration.Memories[i].IsEnabled != 0xFE) // == 254 == Pas de changement
                {
                    for (int j = 0; j < deviceConfiguration.OutputChannels.Length; j++)
                    {
                        if (deviceConfiguration.OutputChannels[j].IsEnabled != 0xFE) // == 254 == Pas de changement
                        {
                            retVal = Link.SetLevel(
                                deviceConfiguration.Levels[i, j].MemoryRef,
                                deviceConfiguration.Levels[i, j].OutputChannelRef,
                                deviceConfiguration.Levels[i, j].Level);
                            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                            if (retVal != 0)
                            {
                                ReturnCode = (-(cptStep << 8));
                                Link.SetEndSync();
                                Link.Connection.CloseDevice();
                                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                                return;
                            }
                        }
                    }
                }
                cptStep += deviceConfiguration.OutputChannels.Length;
                OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));
            }

            //Configure UserTuning (GEQ)
            if (deviceConfiguration.UserTuning != null)
            {
                // When UserTuning is null, none of these five commands is sent, but the step after
                // this block is still counted.
                retVal = Link.SetUserTuningEnabled(
                    deviceConfiguration.UserTuning.IsEnabled);
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                if (retVal != 0)
                {
                    ReturnCode = (-(cptStep << 8));
                    Link.SetEndSync();
                    Link.Connection.CloseDevice();
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    return;
                }

                retVal = Link.SetUserTuningTag(
                    deviceConfiguration.UserTuning.TagLength,
                    deviceConfiguration.UserTuning.Tag);
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                if (retVal != 0)
                {
                    ReturnCode = (-(cptStep << 8));
                    Link.SetEndSync();
                    Link.Connection.CloseDevice();
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    return;
                }

                retVal = Link.SetUserTuningSection(
                    deviceConfiguration.UserTuning.Sections);
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                if (retVal != 0)
                {
                    ReturnCode = (-(cptStep << 8));
                    Link.SetEndSync();
                    Link.Connection.CloseDevice();
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    return;
                }

                retVal = Link.SetUserTuningType(
                    deviceConfiguration.UserTuning.Type);
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                if (retVal != 0)
                {
                    ReturnCode = (-(cptStep << 8));
                    Link.SetEndSync();
                    Link.Connection.CloseDevice();
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    return;
                }

                retVal = Link.SetUserTuningBypassRestore(
                    deviceConfiguration.UserTuning.Bypass);
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                if (retVal != 0)
                {
                    ReturnCode = (-(cptStep << 8));
                    Link.SetEndSync();
                    Link.Connection.CloseDevice();
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    return;
                }
            }
            cptStep++;
            OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));

            //Configuration des Triggers
            if (deviceConfiguration.Triggers != null)
            {
                for (int i = 0; i < deviceConfiguration.Triggers.Length; i++)
                {
                    // Each trigger is first enabled or disabled, then its data is sent according
                    // to its runtime type.
                    retVal = Link.SetTriggerIsEnabled(
                        deviceConfiguration.Triggers[i].Key,
                        deviceConfiguration.Triggers[i].IsEnabled);
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    if (retVal != 0)
                    {
                        ReturnCode = (-(cptStep << 8));
                        Link.SetEndSync();
                        Link.Connection.CloseDevice();
                        Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                        return;
                    }

                    // triggerData is used to compute the length passed to SetTriggerData, while
                    // the fields themselves are passed separately. Its layout is action, parameter
                    // count, parameters, then ReleaseTimeInMs as high byte and low byte. Example:
                    // 3 parameter bytes give a length of 1 + 1 + 3 + 2 = 7.
                    List<byte> triggerData = new List<byte>();
                    // The high-input and low-input trigger types are encoded identically. A
                    // trigger of any other type gets no data command; retVal then still holds the
                    // 0 from the enable command, so the trigger passes the check and is counted.
                    if (deviceConfiguration.Triggers[i] is DataModels.CTriggerGpHiIn)
                    {
                        triggerData.Add(((DataModels.CTriggerGpHiIn)deviceConfiguration.Triggers[i]).Action);
                        triggerData.Add((byte)((DataModels.CTriggerGpHiIn)deviceConfiguration.Triggers[i]).ActionParameter.Length);
                        triggerData.AddRange(((DataModels.CTriggerGpHiIn)deviceConfiguration.Triggers[i]).ActionParameter);
                        // Shifting right by 8 and masking with 0xFF split the value into two
                        // bytes, most significant first. Example: 1500 gives 0x05 then 0xDC.
                        triggerData.Add((byte)(((DataModels.CTriggerGpHiIn)deviceConfiguration.Triggers[i]).ReleaseTimeInMs >> 8));
                        triggerData.Add((byte)(((DataModels.CTriggerGpHiIn)deviceConfiguration.Triggers[i]).ReleaseTimeInMs & 0xFF));

                        retVal = Link.SetTriggerData(
                            deviceConfiguration.Triggers[i].Key,
                            (ushort)triggerData.Count,
                            ((DataModels.CTriggerGpHiIn)deviceConfiguration.Triggers[i]).Action,
                            (byte)((DataModels.CTriggerGpHiIn)deviceConfiguration.Triggers[i]).ActionParameter.Length,
                            ((DataModels.CTriggerGpHiIn)deviceConfiguration.Triggers[i]).ActionParameter,
                            ((DataModels.CTriggerGpHiIn)deviceConfiguration.Triggers[i]).ReleaseTimeInMs);
                    }
                    else if (deviceConfiguration.Triggers[i] is DataModels.CTriggerGpLoIn)
                    {
                        triggerData.Add(((DataModels.CTriggerGpLoIn)deviceConfiguration.Triggers[i]).Action);
                        triggerData.Add((byte)((DataModels.CTriggerGpLoIn)deviceConfiguration.Triggers[i]).ActionParameter.Length);
                        triggerData.AddRange(((DataModels.CTriggerGpLoIn)deviceConfiguration.Triggers[i]).ActionParameter);
                        triggerData.Add((byte)(((DataModels.CTriggerGpLoIn)deviceConfiguration.Triggers[i]).ReleaseTimeInMs >> 8));
                        triggerData.Add((byte)(((DataModels.CTriggerGpLoIn)deviceConfiguration.Triggers[i]).ReleaseTimeInMs & 0xFF));

                        retVal = Link.SetTriggerData(
                            deviceConfiguration.Triggers[i].Key,
                            (ushort)triggerData.Count,
                            ((DataModels.CTriggerGpLoIn)deviceConfiguration.Triggers[i]).Action,
                            (byte)((DataModels.CTriggerGpLoIn)deviceConfiguration.Triggers[i]).ActionParameter.Length,
                            ((DataModels.CTriggerGpLoIn)deviceConfiguration.Triggers[i]).ActionParameter,
                            ((DataModels.CTriggerGpLoIn)deviceConfiguration.Triggers[i]).ReleaseTimeInMs);
                    }

                    // One pause and one check cover whichever data command ran, or the enable
                    // result when none did.
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    if (retVal != 0)
                    {
                        ReturnCode = (-(cptStep << 8));
                        Link.SetEndSync();
                        Link.Connection.CloseDevice();
                        Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                        return;
                    }
                    // A trigger's step is counted only after both its commands have succeeded.
                    cptStep++;
                    OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));
                }
            }

            //Configuration des Features
            if (deviceConfiguration.Features != null)
            {
                for (int i = 0; i < deviceConfiguration.Features.Length; i++)
                {
                    // featureData is rebuilt for every feature, and its byte count is sent as the
                    // length together with the bytes.
                    List<byte> featureData = new List<byte>();
                    // The case is chosen by Key and each case casts to a matching type, so a Key
                    // that does not fit the runtime type throws InvalidCastException on the worker
                    // thread. Keys 65 and 161, and any key without a case, send nothing. retVal is
                    // then still 0 from the last successful command, so the feature is counted as
                    // done.
                    switch (deviceConfiguration.Features[i].Key)
                    {
                        //Feature OnOff
                        case 1:
                            // Two bytes: the turn-on delay followed by the turn-off delay.
                            featureData.Add(((DataModels.CFeatureOnOffDelay)deviceConfiguration.Features[i]).TurnOnDelay);
                            featureData.Add(((DataModels.CFeatureOnOffDelay)deviceConfiguration.Features[i]).TurnOffDelay);
                            retVal = Link.SetFeatureData(
                                deviceConfiguration.Features[i].Key,
                                (ushort)featureData.Count,
                                featureData.ToArray());
                            break;

                        //Feature VolatileDefault
                        case 2:
                            // Layout: main volume, current source, current memory, then a group
                            // block, a zone block and the user-tuning flag.
                            featureData.Add(((DataModels.CFeatureVolatileDefault)deviceConfiguration.Features[i]).MainVolume);
                            featureData.Add(((DataModels.CFeatureVolatileDefault)deviceConfiguration.Features[i]).CurrentSource);
                            featureData.Add(((DataModels.CFeatureVolatileDefault)deviceConfiguration.Features[i]).CurrentMemory);
                            // The group block is written only when the configuration's group count
                            // equals GroupsVolume.Length: a count byte, then key and volume pairs,
                            // with keys taken from Groups by position. Otherwise a single 0 is
                            // written as the block. Example: 2 groups and 1 zone give 3 + (1 + 4)
                            // + (1 + 2) + 1 = 12 bytes.
                            if (deviceConfiguration.Groups != null &&
                                deviceConfiguration.Groups.Length == ((DataModels.CFeatureVolatileDefault)deviceConfiguration.Features[i]).GroupsVolume.Length)
                            {
                                featureData.Add((byte)((DataModels.CFeatureVolatileDefault)deviceConfiguration.Features[i]).GroupsVolume.Length);
                                for (int iv = 0; iv < ((DataModels.CFeatureVolatileDefault)deviceConfiguration.Features[i]).GroupsVolume.Length; iv++)
                                {
                                    featureData.Add(deviceConfiguration.Groups[iv].Key);
                                    featureData.Add(((DataModels.CFeatureVolatileDefault)deviceConfiguration.Features[i]).GroupsVolume[iv]);
                                }
                            }
                            else
                            {
                                featureData.Add(0);
                            }
                            // Zones follow the same rule as groups, pairing Zones[iv].Key with
                            // ZonesVolume[iv].
                            if (deviceConfiguration.Zones != null &&
                                deviceConfiguration.Zones.Length == ((DataModels.CFeatureVolatileDefault)deviceConfiguration.Features[i]).ZonesVolume.Length)
                            {
                                featureData.Add((byte)((DataModels.CFeatureVolatileDefault)deviceConfiguration.Features[i]).ZonesVolume.Length);
                                for (int iv = 0; iv < ((DataModels.CFeatureVolatileDefault)deviceConfiguration.Features[i]).ZonesVolume.Length; iv++)
                                {
                                    featureData.Add(deviceConfiguration.Zones[iv].Key);
                                    featureData.Add(((DataModels.CFeatureVolatileDefault)deviceConfiguration.Features[i]).ZonesVolume[iv]);
                                }
                            }
                            else
                            {
                                featureData.Add(0);
                            }
                            featureData.Add(((DataModels.CFeatureVolatileDefault)deviceConfiguration.Features[i]).UserTuningEnable);

                            retVal = Link.SetFeatureData(
                                deviceConfiguration.Features[i].Key,
                                (ushort)featureData.Count,
                                featureData.ToArray());

                            break;

                        //Feature VOCALlite
                        case 129:
                            // Two bytes: the enabled flag followed by the channel id.
                            featureData.Add(((DataModels.CFeatureVOCALlite)deviceConfiguration.Features[i]).IsEnabled);
                            featureData.Add(((DataModels.CFeatureVOCALlite)deviceConfiguration.Features[i]).ChannelId);

                            retVal = Link.SetFeatureData(
                                deviceConfiguration.Features[i].Key,
                                (ushort)featureData.Count,
                                featureData.ToArray());
                            break;

                        //Feature LiveControl
                        case 65:
                            break;

                        //Feature Command
                        case 161:
                            break;
                    }

                    // One shared pause and check after the switch; a feature that sent nothing
                    // still costs one pause.
                    Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                    if (retVal != 0)
                    {
                        ReturnCode = (-(cptStep << 8));
                        Link.SetEndSync();
                        Link.Connection.CloseDevice();
                        Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                        return;
                    }

                    cptStep++;
                    OnReport((byte)(((double)cptStep / (double)totalSteps) * 100));
                }
            }

            // Current source and memory are set only after every source and memory has been
            // written.
            retVal = Link.SetCurrentSource(deviceConfiguration.Device.CurrentSource);
            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
            if (retVal != 0)
            {
                ReturnCode = (-(cptStep << 8));
                Link.SetEndSync();
                Link.Connection.CloseDevice();
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                return;
            }

            retVal = Link.SetCurrentMemory(deviceConfiguration.Device.CurrentMemory);
            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
            if (retVal != 0)
            {
                ReturnCode = (-(cptStep << 8));
                Link.SetEndSync();
                Link.Connection.CloseDevice();
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                return;
            }

            // Ends the sync session on success. If this call itself fails, the failure path calls
            // SetEndSync a second time before closing the device.
            retVal = Link.SetEndSync();
            Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
            if (retVal != 0)
            {
                ReturnCode = (-(cptStep << 8));
                Link.SetEndSync();
                Link.Connection.CloseDevice();
                Thread.Sleep(MainWindow.WAIT_DELAY_COMMAND_INMS);
                return;
            }
        }
    }
}
