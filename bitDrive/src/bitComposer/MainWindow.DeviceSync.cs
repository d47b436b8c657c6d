/*
 * Checks whether a loaded DeviceConfiguration matches the device open on linkProtocol, pulls
 * single parts of the device state into this.deviceConfiguration, and pushes edited parts back as
 * command-argument objects through the Command_* methods. The protocol and the Set* methods take
 * 1-based source, input, output, memory, zone and group numbers, while the configuration arrays
 * are 0-based, which is why stored entries are read back at [n - 1]. Each Download method does
 * nothing when its linkProtocol get call returns non-zero, so a failed read leaves the earlier
 * value in place. The Update methods bind the crossover, equalizer and delay of the selected
 * output channel in the current memory to their controls.
 */
using DataModels;
using Controls;
using Culture;
using DataInterfaces;
using DeviceData;
using Interfaces;
using Link;
using Microsoft.Win32;
using CommandRequest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using UsbLink;
using static DataInterfaces.Biquad;
using static DataInterfaces.DataValidationResult;
using System.Numerics;

namespace bitComposer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDestroyer
    {
        #region Public Properties
        #endregion
        #region Static Methods
        #endregion

        #region Private Methods
        #region Device Management








        /// <summary>
        /// Compares the file configuration with the device step by step and returns at the first
        /// difference: device fields first, then the optional UID and firmware check, then each
        /// source with its input channels, then the output channels. Results are -1 if the link is
        /// closed, -2 to -5 if GetDevice, GetSource, GetInputChannel or GetOutputChannel fails, 1
        /// on a mismatch (with deviceConfigMismatch set), and ExecutionStatus.Success otherwise.
        /// When the device is not online, some mismatches bring up a Yes/No dialog, so this method
        /// can block on user input.
        /// </summary>
        private int CheckConfigDeviceCompatibility(out string deviceConfigMismatch, DeviceConfiguration deviceConfig, bool check_Uid_FwVersion = false)
        {
            // Only the mismatch paths overwrite this, so callers get an empty string for every
            // negative code and for success.
            deviceConfigMismatch = string.Empty;
            if (!this.linkProtocol.Connection.IsOpen)
            {
                return -1;
            }
            // Later GetSource, GetInputChannel and GetOutputChannel calls also write their tags
            // into deviceTagDevice; the device tag is compared before any of those calls.
            byte deviceTagLenghtDevice, sourceEnabledDevice, deviceMinimumVolume, deviceMaximumVolume, inputChannelEnabledDevice, outputChannelEnabledDevice;
            string deviceProducCodeDevice, deviceTagDevice, deviceUidFirmwareDevice;
            byte deviceHardwareRevisionDevice, deviceSamplingFrequencyMaskLengthDevice, deviceSamplingFrequencyDevice, deviceVolumeDevice, sourcesCountDevice, inputChannelsTotalCountDevice, ouputChannelsCountDevice, inputChannelsCountDevice, zonesCountDevice, groupsCountDevice, memoriesCountDevice, currentMemoryDevice;
            System.Version deviceFirmwareVersionDevice;
            // The mask read from the device; the file's mask collection is compared against it below.
            byte[] deviceSamplingFrequencyMaskDevice;
            // Gets all device data.
            if (this.linkProtocol.GetDevice(out deviceProducCodeDevice, out deviceTagLenghtDevice, out deviceTagDevice, out deviceHardwareRevisionDevice, out deviceUidFirmwareDevice, out deviceFirmwareVersionDevice, out deviceSamplingFrequencyMaskLengthDevice, out deviceSamplingFrequencyMaskDevice, out deviceSamplingFrequencyDevice, out deviceMinimumVolume, out deviceMaximumVolume, out deviceVolumeDevice, out sourcesCountDevice, out inputChannelsTotalCountDevice, out ouputChannelsCountDevice, out zonesCountDevice, out groupsCountDevice, out memoriesCountDevice, out currentMemoryDevice) != 0)
                return -2;
            // Device.
            if (deviceConfig.Device.ProductCode != deviceProducCodeDevice ||
                deviceConfig.Device.TagLength != deviceTagLenghtDevice ||
                deviceConfig.Device.Tag != deviceTagDevice ||
                deviceConfig.Device.HardwareRevision != deviceHardwareRevisionDevice ||
                !deviceConfig.Device.SamplingFrequencyMaskCollection.SequenceEqual(deviceSamplingFrequencyMaskDevice) ||
                deviceConfig.Device.SamplingFrequency != deviceSamplingFrequencyDevice ||
                deviceConfig.Device.MinimumVolume != deviceMinimumVolume ||
                deviceConfig.Device.MaximumVolume != deviceMaximumVolume ||
                deviceConfig.Sources.Length != sourcesCountDevice ||
                deviceConfig.OutputChannels.Length != ouputChannelsCountDevice ||
                deviceConfig.Zones.Length != zonesCountDevice ||
                deviceConfig.Groups.Length != groupsCountDevice ||
                deviceConfig.Memories.Length != memoriesCountDevice)
            {
                deviceConfigMismatch = "(" + deviceConfig.Device.Tag + " file).";
                // For example, a file whose Device.Tag is "A" produces the fragment "(A file).".
                // Every plain mismatch below uses this same form.
                return 1;
            }

            // With the default false, a file from another unit of the same model still passes when
            // only the unique identifier or firmware version differs.
            if (check_Uid_FwVersion){
                if (deviceConfig.Device.UniqueDeviceIdentifier != deviceUidFirmwareDevice ||
                    deviceConfig.Device.FirmwareVersion != deviceFirmwareVersionDevice)
                {
                    deviceConfigMismatch = "(" + deviceConfig.Device.Tag + " file).";
                    return 1;
                }
            }
            // Set when the device reports the tolerated source as enabled or always enabled; it
            // only decides whether the message names the device or the file.
            bool isOnDeviceF2oSource = false;
            // Loops over the device's source count. The Sources.Length check above has already
            // made it equal to the file's count, so deviceConfig.Sources[sourceIndex] is always in
            // range here.
            for (int sourceIndex = 0; sourceIndex < sourcesCountDevice; sourceIndex++)
            {
                byte sourceKeyDevice;
                // Gets source data.
                if (this.linkProtocol.GetSource((byte)(sourceIndex + 1), out sourceKeyDevice, out deviceTagDevice, out sourceEnabledDevice, out inputChannelsCountDevice) != 0)
                    return -3;
                // A different number of input channels on any source counts as a mismatch,
                // whatever the enable states are.
                if (deviceConfig.Sources[sourceIndex].InputChannels.Length != inputChannelsCountDevice)
                {
                    deviceConfigMismatch = "(" + deviceConfig.Device.Tag + " file).";
                    return 1;
                }
                else
                {
                    // IsEnabledMatch treats Enabled and Disabled as equal, so only a difference
                    // that involves an always-on or always-off state, or an unknown value, gets
                    // this far.
                    if (!this.IsEnabledMatch(deviceConfig.Sources[sourceIndex].IsEnabled, sourceEnabledDevice))
                    {
                        // The only tolerated source-level difference is on the source with Key 3
                        // and exactly two input channels, which the messages call F2O; any other
                        // source goes to the plain mismatch at the else branch.
                        if (deviceConfig.Sources[sourceIndex].Key == 3 && deviceConfig.Sources[sourceIndex].InputChannels.Length == 2)
                        {
                            isOnDeviceF2oSource = (sourceEnabledDevice == CSource.SOURCE_ENABLED || sourceEnabledDevice == CSource.SOURCE_ALWAYS_ENABLED);
                            // When the device is online, the F2O difference is always reported,
                            // and the message says which side has it enabled.
                            if (this.IsOnlineDevice)
                            {
                                deviceConfigMismatch = "(" + deviceConfig.Device.Tag + " + F2O " + (isOnDeviceF2oSource ? "device" : "file") + ").";
                                return 1;
                            }
                            else
                            {
                                // When offline, the user is asked only if the file enables the
                                // source and the device disables it; answering No is a mismatch.
                                // If the device enables it and the file disables it, checking goes
                                // on with no prompt, and so does a Yes answer.
                                if ((deviceConfig.Sources[sourceIndex].IsEnabled == CSource.SOURCE_ENABLED ||
                                     deviceConfig.Sources[sourceIndex].IsEnabled == CSource.SOURCE_ALWAYS_ENABLED) &&
                                    (sourceEnabledDevice == CSource.SOURCE_DISABLED ||
                                     sourceEnabledDevice == CSource.SOURCE_ALWAYS_DISABLED) &&
                                    Controls.DialogMessageBox.Show(string.Format(Culture.CultureManager.GetString(this.cultureManager.LanguagePack, "1.3.9"), "F2O"), Culture.CultureManager.GetString(this.cultureManager.LanguagePack, "1.2.0"), Culture.CultureManager.GetButtonsString(this.cultureManager.LanguagePack), Controls.DialogBase.DialogBaseVisibleButtons.YesNo, Controls.DialogBase.DialogBaseButtonsPosition.Center, this) == Controls.DialogBase.DialogBaseResult.No)
                                {
                                    deviceConfigMismatch = "(" + deviceConfig.Device.Tag + " + F2O file).";
                                    return 1;
                                }
                            }
                        }
                        else
                        {
                            deviceConfigMismatch = "(" + deviceConfig.Device.Tag + " file).";
                            return 1;
                        }
                    }
                }
                // These F4IN trackers are created again for each source, so the four-channel rule
                // below counts tolerated channels within a single source. Channel keys 9 to 12 are
                // the candidates.
                bool isOnDeviceF4inSource = false;
                byte[] sourceKeyF4in = new byte[] { 9, 10, 11, 12 };
                List<bool> isF4InCheck = new List<bool>();

                for (int inputChannelIndex = 0; inputChannelIndex < inputChannelsCountDevice; inputChannelIndex++)
                {
                    byte inputChannelKeyDevice;
                    uint inputChannelPaintDevice;
                    float[] inputChannelGainDevice;
                    float inputChannelTrimDevice;
                    float inputChannelInputDelayDevice;
                    byte inputChannelPhaseDevice, inputChannelModeDevice;
                    List<byte> sendsDevice;
                    // Gets input channel data.
                    if (this.linkProtocol.GetInputChannel((byte)(sourceIndex + 1), (byte)(inputChannelIndex + 1), out inputChannelKeyDevice, out deviceTagDevice, out inputChannelPaintDevice, out inputChannelEnabledDevice, out inputChannelPhaseDevice, out inputChannelGainDevice, out inputChannelTrimDevice, out inputChannelModeDevice, out inputChannelInputDelayDevice, out sendsDevice) != 0)
                        return -4;
                    if (!this.IsEnabledMatch(deviceConfig.Sources[sourceIndex].InputChannels[inputChannelIndex].IsEnabled, inputChannelEnabledDevice))
                    {
                        // A channel enable difference is tolerated only on the source with Key 1
                        // and only for input channel keys 9 to 12. Any other channel with a
                        // different state is a plain mismatch.
                        if (deviceConfig.Sources[sourceIndex].Key == 1 &&
                            sourceKeyF4in.Contains(deviceConfig.Sources[sourceIndex].InputChannels[inputChannelIndex].Key))
                        {
                            isF4InCheck.Add(true);
                            // Each tolerated channel overwrites this value, so the message uses
                            // the device state of the last tolerated channel.
                            isOnDeviceF4inSource = (inputChannelEnabledDevice == CInputChannel.INPUTCHANNEL_ENABLED || inputChannelEnabledDevice == CInputChannel.INPUTCHANNEL_ALWAYS_ENABLED);
                        }
                        else
                        {
                            deviceConfigMismatch = "(" + deviceConfig.Device.Tag + " file).";
                            return 1;
                        }
                    }
                }
                // Only true is ever added to the list, so this fires when exactly four channels of
                // this source were tolerated. With one to three tolerated channels the source
                // passes and nothing is reported.
                if (isF4InCheck.Count == 4 && !isF4InCheck.Contains(false))
                {
                    // When online, the F4IN difference is reported as a mismatch, with the side
                    // taken from the last tolerated channel.
                    if (this.IsOnlineDevice)
                    {
                        deviceConfigMismatch = "(" + deviceConfig.Device.Tag + " + F4IN " + (isOnDeviceF4inSource ? "device" : "file") + ").";
                        return 1;
                    }
                    else
                    {
                        // Unlike the F2O case, the offline prompt is shown whatever direction the
                        // difference has; only No ends the check.
                        if (Controls.DialogMessageBox.Show(string.Format(Culture.CultureManager.GetString(this.cultureManager.LanguagePack, "1.3.9"), "F4IN"), Culture.CultureManager.GetString(this.cultureManager.LanguagePack, "1.2.0"), Culture.CultureManager.GetButtonsString(this.cultureManager.LanguagePack), Controls.DialogBase.DialogBaseVisibleButtons.YesNo, Controls.DialogBase.DialogBaseButtonsPosition.Center, this) == Controls.DialogBase.DialogBaseResult.No)
                        {
                            deviceConfigMismatch = "(" + deviceConfig.Device.Tag + " + F4IN file).";
                            return 1;
                        }
                    }
                }
            }
            // Output channels get no tolerance. Any enable-state difference, as judged by
            // IsEnabledMatch, ends the check with 1.
            for (int outputChannelIndex = 0; outputChannelIndex < ouputChannelsCountDevice; outputChannelIndex++)
            {
                byte outputChannelKeyDevice, outputChannelZoneGroupsDevice, outputChannelVolumeDevice, outputChannelHighPassSlopeDevice, outputChannelLowPassSlopeDevice, outputChannelPhaseDevice, outputChannelMuteDevice, outputChannelSoloDevice;
                uint outputChannelPaintDevice;
                float outputChannelTofDevice;
                List<byte> outputChannelZoneOrGroupDevice;
                // Gets output channel data.
                if (this.linkProtocol.GetOutputChannel((byte)(outputChannelIndex + 1), out outputChannelKeyDevice, out deviceTagDevice, out outputChannelPaintDevice, out outputChannelZoneGroupsDevice, out outputChannelVolumeDevice, out outputChannelHighPassSlopeDevice, out outputChannelLowPassSlopeDevice, out outputChannelPhaseDevice, out outputChannelMuteDevice, out outputChannelSoloDevice, out outputChannelTofDevice, out outputChannelZoneOrGroupDevice, out outputChannelEnabledDevice) != 0)
                    return -5;
                if (!this.IsEnabledMatch(deviceConfig.OutputChannels[outputChannelIndex].IsEnabled, outputChannelEnabledDevice))
                {
                    // The message names the device side when the device's output is enabled or
                    // always enabled, and the file side otherwise.
                    deviceConfigMismatch = "(" + deviceConfig.Device.Tag +
                        " " + ((outputChannelEnabledDevice == COutputChannel.OUTPUTCHANNEL_ENABLED || outputChannelEnabledDevice == COutputChannel.OUTPUTCHANNEL_ALWAYS_ENABLED) ? "device" : "file") + ").";
                    return 1;
                }
            }
            // Reached only after every source, input channel and output channel has passed.
            return (int)ExecutionStatus.Success;
        }

        /// <summary>
        /// Symmetric match of two enable states. Always enabled and always disabled each match only
        /// themselves, while Enabled and Disabled count as equal to each other. Any other value
        /// matches nothing. The CSource values are used for source, input and output channel
        /// states alike.
        /// </summary>
        private bool IsEnabledMatch(byte isEnabled1, byte isEnabled2)
        {
            // For example, ALWAYS_ENABLED against ENABLED fails every test and returns false.
            if (isEnabled1 == CSource.SOURCE_ALWAYS_ENABLED && isEnabled2 == CSource.SOURCE_ALWAYS_ENABLED)
                return true;
            if (isEnabled1 == CSource.SOURCE_ALWAYS_DISABLED && isEnabled2 == CSource.SOURCE_ALWAYS_DISABLED)
                return true;
            // For example, DISABLED against ENABLED returns true, so an ordinary on/off difference
            // never stops CheckConfigDeviceCompatibility.
            if ((isEnabled1 == CSource.SOURCE_ENABLED || isEnabled1 == CSource.SOURCE_DISABLED) &&
                (isEnabled2 == CSource.SOURCE_ENABLED || isEnabled2 == CSource.SOURCE_DISABLED))
                return true;
            return false;
        }

















        #region Download



        /// <summary>
        /// Rebuilds one source (1-based sourceIndex) from the device together with its input
        /// channels, stores it with SetSource, and then downloads the mixer of this source for
        /// every output channel in the configuration.
        /// </summary>
        private void DownloadSourceFromDevice(byte sourceIndex)
        {
            byte sourceKey, sourceEnabled, inputChannelsCount;
            string sourceTag;
            // If GetSource fails, no source is stored, but the mixer loop below still runs.
            if (this.linkProtocol.GetSource(sourceIndex, out sourceKey, out sourceTag, out sourceEnabled, out inputChannelsCount) == 0)
            {
                var source = new CSource(sourceIndex, sourceKey, sourceTag, sourceEnabled, inputChannelsCount);
                // An input channel whose GetInputChannel call fails is left unassigned in the new
                // CSource, and the source is still stored.
                for (int inputChannelIndex = 0; inputChannelIndex < inputChannelsCount; inputChannelIndex++)
                {
                    byte inputChannelIndex_ = (byte)(inputChannelIndex + 1);

                    byte inputChannelKey, inputChannelEnabled, inputChannelPhase, inputChannelMode;
                    uint inputChannelPaint;
                    float[] inputChannelGain;
                    float inputChannelTrim;
                    float inputChannelInputDelay;
                    string inputChannelTag;
                    List<byte> inputChannelSends;
                    if (this.linkProtocol.GetInputChannel(sourceIndex, inputChannelIndex_, out inputChannelKey, out inputChannelTag, out inputChannelPaint, out inputChannelEnabled, out inputChannelPhase, out inputChannelGain, out inputChannelTrim, out inputChannelMode, out inputChannelInputDelay, out inputChannelSends) == 0)
                    {
                        // A paint of 0 from the device is replaced with the default paint for the
                        // 1-based channel number from PaintHelper.
                        if (inputChannelPaint == 0U)
                        {
                            inputChannelPaint = PaintHelper.IndexToPaint(inputChannelIndex_);
                        }

                        source.InputChannels[inputChannelIndex] = new CInputChannel(sourceIndex, inputChannelIndex_, inputChannelKey, inputChannelTag, inputChannelPaint, inputChannelEnabled, 0, inputChannelPhase, inputChannelGain, inputChannelTrim, inputChannelMode, inputChannelInputDelay, inputChannelSends);
                    }
                }
                this.deviceConfiguration.SetSource(source, sourceIndex);
            }

            // Each output channel's Key is passed as the output channel number to
            // DownloadMixerFromDevice.
            for (int outputChannelIndex = 0; outputChannelIndex < this.deviceConfiguration.OutputChannels.Length; outputChannelIndex++)
            {
                this.DownloadMixerFromDevice(sourceIndex, this.deviceConfiguration.OutputChannels[outputChannelIndex].Key);
            }
        }

        /// <summary>
        /// Refreshes a single input channel in place. Unlike DownloadSourceFromDevice, a paint of 0
        /// is kept as the device reports it.
        /// </summary>
        private void DownloadInputFromDevice(byte sourceIndex, byte inputChannelIndex)
        {
            byte inputChannelKey, inputChannelEnabled, inputChannelPhase, inputChannelMode;
            uint inputChannelPaint;
            float[] inputChannelGain;
            float inputChannelTrim;
            float inputChannelInputDelay;
            string inputChannelTag;
            List<byte> inputChannelSends;
            if (this.linkProtocol.GetInputChannel(sourceIndex, inputChannelIndex, out inputChannelKey, out inputChannelTag, out inputChannelPaint, out inputChannelEnabled, out inputChannelPhase, out inputChannelGain, out inputChannelTrim, out inputChannelMode, out inputChannelInputDelay, out inputChannelSends) == 0)
            {
                this.deviceConfiguration.SetInputChannel(new CInputChannel(sourceIndex, inputChannelIndex, inputChannelKey, inputChannelTag, inputChannelPaint, inputChannelEnabled, 255, inputChannelPhase, inputChannelGain, inputChannelTrim, inputChannelMode, inputChannelInputDelay, inputChannelSends), sourceIndex, inputChannelIndex);
            }
        }

        /// <summary>
        /// Downloads one input equalizer, stores it, and then prepares the stored instance for
        /// display with the device sampling frequency and this.wpoints.
        /// </summary>
        private void DownloadInputEqualizerFromDevice(byte sourceIndex, byte inputChannelIndex)
        {
            byte[] id;
            byte bypass, type;
            BiquadSection[] sections;
            if (this.linkProtocol.GetInputEqualizer(sourceIndex, inputChannelIndex, out id, out bypass, out type, out sections) == 0)
            {
                this.deviceConfiguration.SetInputEqualizer(new CInputEqualizer(sourceIndex, inputChannelIndex, id, bypass, type, sections), sourceIndex, inputChannelIndex);

                // The stored entry is read back through ElementAt with 0-based positions and may
                // be null, in which case the frequency-response steps are skipped.
                if (this.deviceConfiguration.InputEqualizers[sourceIndex - 1].ElementAt(inputChannelIndex - 1) != null)
                {
                    this.deviceConfiguration.InputEqualizers[sourceIndex - 1].ElementAt(inputChannelIndex - 1).SamplingFrequency = this.deviceConfiguration.Device.SamplingFrequency;
                    this.deviceConfiguration.InputEqualizers[sourceIndex - 1].ElementAt(inputChannelIndex - 1).WPoints = this.wpoints;

                    // Each section's response is evaluated first and the total response after
                    // that, all on the stored instance.
                    for (int i = 0; i < this.deviceConfiguration.InputEqualizers[sourceIndex - 1].ElementAt(inputChannelIndex - 1).Sections.Length; i++)
                    {
                        this.deviceConfiguration.InputEqualizers[sourceIndex - 1].ElementAt(inputChannelIndex - 1).Sections[i].EvaluateFrequencyResponse();
                    }
                    this.deviceConfiguration.InputEqualizers[sourceIndex - 1].ElementAt(inputChannelIndex - 1).EvaluateTotalFrequencyResponse();
                }
            }
        }

        /// <summary>
        /// Stores the input delay value reported for one input channel.
        /// </summary>
        private void DownloadInputDelayFromDevice(byte sourceIndex, byte inputChannelIndex)
        {
            float inputDelay;
            if (this.linkProtocol.GetInputDelay(sourceIndex, inputChannelIndex, out inputDelay) == 0)
            {
                this.deviceConfiguration.SetInputDelay(new CInputDelay(sourceIndex, inputChannelIndex, inputDelay), sourceIndex, inputChannelIndex);
            }
        }

        /// <summary>
        /// Refreshes everything that belongs to one output channel. It reads the channel itself and
        /// its mixer for the given source, then re-reads every zone and group, since their member
        /// lists hold output channel keys, and finally the memory-dependent crossover, equalizer,
        /// delay and level for memoryIndex.
        /// </summary>
        private void DownloadFullOutputChannelFromDevice(byte sourceIndex, byte memoryIndex, byte outputChannelIndex)
        {
            DownloadOutputChannelFromDevice(outputChannelIndex);
            DownloadMixerFromDevice(sourceIndex, outputChannelIndex);
            // All zones and groups are downloaded again, not only the ones that contain this
            // channel; their Key values are used as the 1-based numbers.
            for (int i = 0; i < this.deviceConfiguration.Zones.Length; i++)
            {
                this.DownloadZoneFromDevice(this.deviceConfiguration.Zones[i].Key);
            }
            for (int i = 0; i < this.deviceConfiguration.Groups.Length; i++)
            {
                this.DownloadGroupFromDevice(this.deviceConfiguration.Groups[i].Key);
            }
            DownloadCrossoverFromDevice(memoryIndex, outputChannelIndex);
            DownloadEqualizerFromDevice(memoryIndex, outputChannelIndex);
            DownloadDelayFromDevice(memoryIndex, outputChannelIndex);
            DownloadLevelFromDevice(memoryIndex, outputChannelIndex);
        }

        /// <summary>
        /// Stores the output channel with the same paint fallback as input channels, here based on
        /// the 1-based output channel number.
        /// </summary>
        private void DownloadOutputChannelFromDevice(byte outputChannelIndex)
        {
            byte outputChannelKey, outputChannelZoneGroups, outputChannelVolume, outputChannelHighPassSlope, outputChannelLowPassSlope, outputChannelPhase, outputChannelMute, outputChannelSolo, outputChannelEnabled;
            uint outputChannelPaint;
            float outputChannelTof;
            string outputChannelTag;
            List<byte> outputChannelZoneOrGroup;
            if (this.linkProtocol.GetOutputChannel(outputChannelIndex, out outputChannelKey, out outputChannelTag, out outputChannelPaint, out outputChannelZoneGroups, out outputChannelVolume, out outputChannelHighPassSlope, out outputChannelLowPassSlope, out outputChannelPhase, out outputChannelMute, out outputChannelSolo, out outputChannelTof, out outputChannelZoneOrGroup, out outputChannelEnabled) == 0)
            {
                if (outputChannelPaint == 0U)
                {
                    outputChannelPaint = PaintHelper.IndexToPaint(outputChannelIndex);
                }

                this.deviceConfiguration.SetOutputChannel(new COutputChannel(outputChannelIndex, outputChannelKey, outputChannelTag, outputChannelPaint, outputChannelZoneGroups, outputChannelVolume, outputChannelHighPassSlope, outputChannelLowPassSlope, 255, outputChannelPhase, outputChannelMute, outputChannelSolo, outputChannelTof, outputChannelZoneOrGroup, outputChannelEnabled), outputChannelIndex, false, false);
            }
        }

        /// <summary>
        /// GetMixer returns all sends of the source for all output channels in one flat array, and
        /// this method takes the slice for one output.
        /// </summary>
        private void DownloadMixerFromDevice(byte sourceIndex, byte outputChannelIndex)
        {
            sbyte[] sends;
            if (this.linkProtocol.GetMixer(sourceIndex, out sends) == 0)
            {
                // Uses the stored source's input count, so the source must already be in the
                // configuration with its real channel count.
                byte inputChannelsCount = (byte)this.deviceConfiguration.Sources[sourceIndex - 1].InputChannels.Length;

                sbyte[] sendsOfCurrentOutputChannel = new sbyte[inputChannelsCount];
                // The slice starts at inputCount * (output - 1). For example, with 8 inputs and
                // output 3 it copies sends[16..23]. If the array is shorter than that, Array.Copy
                // throws an ArgumentException.
                Array.Copy(sends, (inputChannelsCount * (outputChannelIndex - 1)), sendsOfCurrentOutputChannel, 0, inputChannelsCount);
                this.deviceConfiguration.SetMixer(new CMixer(sourceIndex, outputChannelIndex, sendsOfCurrentOutputChannel), sourceIndex, outputChannelIndex);
                // Copies the same slice a second time, straight into the Sends array of the stored
                // mixer at [source - 1, output - 1].
                Array.Copy(sends, (inputChannelsCount * (outputChannelIndex - 1)), this.deviceConfiguration.Mixers[sourceIndex - 1, outputChannelIndex - 1].Sends, 0, inputChannelsCount);
            }
        }

        /// <summary>
        /// Stores one zone after filtering its output channel references down to keys that exist in
        /// this.deviceConfiguration.OutputChannels.
        /// </summary>
        private void DownloadZoneFromDevice(byte zoneIndex)
        {
            byte zoneKey, zoneGroups, fade, delay, outputChannelCount;
            byte[] outputChannelRef;
            string zoneTag;
            if (this.linkProtocol.GetZone(zoneIndex, out zoneKey, out zoneTag, out zoneGroups, out fade, out delay, out outputChannelCount, out outputChannelRef) == 0)
            {
                List<byte> outputChannelRefZones = new List<byte>();
                // Keeps the device order. Unknown keys are dropped, and a key that repeats is
                // added each time. outputChannelCount is passed on as reported and is not
                // recomputed from the filtered list.
                for (int i = 0; i < outputChannelRef.Length; i++)
                {
                    for (int j = 0; j < this.deviceConfiguration.OutputChannels.Length; j++)
                    {
                        if (this.deviceConfiguration.OutputChannels[j].Key == outputChannelRef[i])
                        {
                            outputChannelRefZones.Add(this.deviceConfiguration.OutputChannels[j].Key);
                            break;
                        }
                    }
                }
                this.deviceConfiguration.SetZone(new CZone(zoneIndex, zoneKey, zoneTag, zoneGroups, fade, delay, outputChannelCount, outputChannelRefZones), zoneIndex);
            }
        }

        /// <summary>
        /// Same as DownloadZoneFromDevice, but for groups: references to unknown output channel
        /// keys are dropped and the reported count is stored unchanged.
        /// </summary>
        private void DownloadGroupFromDevice(byte groupIndex)
        {
            byte groupKey, groupZoneS, fade, delay, outputChannelCount;
            byte[] outputChannelRefGroup;
            string groupTag;
            if (this.linkProtocol.GetGroup(groupIndex, out groupKey, out groupTag, out groupZoneS, out fade, out delay, out outputChannelCount, out outputChannelRefGroup) == 0)
            {
                List<byte> outputChannelRefGroups = new List<byte>();
                for (int i = 0; i < outputChannelRefGroup.Length; i++)
                {
                    for (int j = 0; j < this.deviceConfiguration.OutputChannels.Length; j++)
                    {
                        if (this.deviceConfiguration.OutputChannels[j].Key == outputChannelRefGroup[i])
                        {
                            outputChannelRefGroups.Add(this.deviceConfiguration.OutputChannels[j].Key);
                            break;
                        }
                    }
                }
                this.deviceConfiguration.SetGroup(new CGroup(groupIndex, groupKey, groupTag, groupZoneS, fade, delay, outputChannelCount, outputChannelRefGroups), groupIndex);
            }
        }

        /// <summary>
        /// Stores the crossover for one memory and output channel. It then sets the sampling
        /// frequency and WPoints on the stored instance [memory - 1, output - 1] before evaluating
        /// its frequency response.
        /// </summary>
        private void DownloadCrossoverFromDevice(byte memoryIndex, byte outputChannelIndex)
        {
            byte[] id;
            byte bypass;
            byte[] types;
            byte highPassOrder, lowPassOrder;
            float highPassFrequency;
            byte legacy;
            float lowPassFrequency;
            byte invertPhase;
            Biquad[] highPassSections, lowPassSections;
            if (this.linkProtocol.GetCrossover(memoryIndex, outputChannelIndex, out id, out bypass, out types, out highPassOrder, out lowPassOrder, out highPassFrequency, out legacy, out lowPassFrequency, out invertPhase, out highPassSections, out lowPassSections) == 0)
            {
                this.deviceConfiguration.SetCrossover(new CCrossover(memoryIndex, outputChannelIndex, id, bypass, types, highPassOrder, lowPassOrder, highPassFrequency, legacy, lowPassFrequency, invertPhase, highPassSections, lowPassSections), memoryIndex, outputChannelIndex);

                this.deviceConfiguration.Crossovers[memoryIndex - 1, outputChannelIndex - 1].SamplingFrequency = this.deviceConfiguration.Device.SamplingFrequency;
                this.deviceConfiguration.Crossovers[memoryIndex - 1, outputChannelIndex - 1].WPoints = this.wpoints;
                this.deviceConfiguration.Crossovers[memoryIndex - 1, outputChannelIndex - 1].EvaluateFrequencyResponse();
            }
        }

        /// <summary>
        /// Stores the equalizer for one memory and output channel, then evaluates the response of
        /// every section and after that the total response on the stored instance.
        /// </summary>
        private void DownloadEqualizerFromDevice(byte memoryIndex, byte outputChannelIndex)
        {
            byte[] id;
            byte bypass;
            byte type;
            BiquadSection[] sections;
            if (this.linkProtocol.GetEqualizer(memoryIndex, outputChannelIndex, out id, out bypass, out type, out sections) == 0)
            {
                this.deviceConfiguration.SetEqualizer(new CEqualizer(memoryIndex, outputChannelIndex, id, bypass, type, sections), memoryIndex, outputChannelIndex);

                this.deviceConfiguration.Equalizers[memoryIndex - 1, outputChannelIndex - 1].SamplingFrequency = this.deviceConfiguration.Device.SamplingFrequency;
                this.deviceConfiguration.Equalizers[memoryIndex - 1, outputChannelIndex - 1].WPoints = this.wpoints;
                for (int i = 0; i < this.deviceConfiguration.Equalizers[memoryIndex - 1, outputChannelIndex - 1].Sections.Length; i++)
                {
                    this.deviceConfiguration.Equalizers[memoryIndex - 1, outputChannelIndex - 1].Sections[i].EvaluateFrequencyResponse();
                }
                this.deviceConfiguration.Equalizers[memoryIndex - 1, outputChannelIndex - 1].EvaluateTotalFrequencyResponse();
            }
        }

        /// <summary>
        /// Stores time of flight, delay in samples and delay correction together as one CDelay.
        /// </summary>
        private void DownloadDelayFromDevice(byte memoryIndex, byte outputChannelIndex)
        {
            float timeOfFlight, delayInSamples, delayCorrection;
            if (this.linkProtocol.GetDelay(memoryIndex, outputChannelIndex, out timeOfFlight, out delayInSamples, out delayCorrection) == 0)
            {
                this.deviceConfiguration.SetDelay(new CDelay(memoryIndex, outputChannelIndex, timeOfFlight, delayInSamples, delayCorrection), memoryIndex, outputChannelIndex);
            }
        }

        /// <summary>
        /// Stores the level reported for one memory and output channel.
        /// </summary>
        private void DownloadLevelFromDevice(byte memoryIndex, byte outputChannelIndex)
        {
            byte level;
            if (this.linkProtocol.GetLevel(memoryIndex, outputChannelIndex, out level) == 0)
            {
                this.deviceConfiguration.SetLevel(new CLevel(memoryIndex, outputChannelIndex, level), memoryIndex, outputChannelIndex);
            }
        }

        /// <summary>
        /// Stores one memory with its routing list filtered down to entries that match a source Key
        /// in the configuration. Entries with no match are dropped, the order is kept, and the
        /// paint array is passed on unfiltered.
        /// </summary>
        private void DownloadMemoryFromDevice(byte memoryIndex)
        {
            byte memoryKey, memoryRef;
            byte[] inputChannel;
            uint[] paint;
            string memoryTag;
            if (this.linkProtocol.GetMemory(memoryIndex, out memoryKey, out memoryTag, out memoryRef, out inputChannel, out paint) == 0)
            {
                List<byte> inputRouting = new List<byte>();
                for (int i = 0; i < inputChannel.Length; i++)
                {
                    for (int j = 0; j < this.deviceConfiguration.Sources.Length; j++)
                    {
                        if (this.deviceConfiguration.Sources[j].Key == inputChannel[i])
                        {
                            inputRouting.Add(this.deviceConfiguration.Sources[j].Key);
                            break;
                        }
                    }
                }

                this.deviceConfiguration.SetMemory(new CMemory(memoryIndex, memoryKey, memoryTag, memoryRef, inputRouting, paint), memoryIndex);
            }
        }

        /// <summary>
        /// Stores the device user tuning as a single CUserTuning that replaces the previous one.
        /// </summary>
        private void DownloadUserTuningFromDevice()
        {
            byte userTuningCount, synchMute, muteUngroupOut, id;
            byte[] speakerInputRef;
            string userTuningTag;
            BiquadSection[] sections;
            if (this.linkProtocol.GetUserTuning(out userTuningCount, out userTuningTag, out speakerInputRef, out synchMute, out muteUngroupOut, out id, out sections) == 0)
            {
                this.deviceConfiguration.SetUserTuning(new CUserTuning(userTuningCount, userTuningTag, synchMute, id, speakerInputRef, muteUngroupOut, sections));
            }
        }
        #endregion
        #region Layout





        /// <summary>
        /// Passing false enters a busy state: the progress bar and the opacity overlay are shown,
        /// and the toolbar and content are disabled. Passing true hides both and enables the
        /// toolbar and content again.
        /// </summary>
        private void SetLayout(bool enable)
        {
            this.StatusBarControl.ProgressBarVisibility = enable == false ? Visibility.Visible : Visibility.Collapsed;

            this.OpacityRectangle.Visibility = enable == false ? Visibility.Visible : Visibility.Collapsed;
            this.ContentToolBar.IsEnabled = enable;
            this.ContentLayout.IsEnabled = enable;
        }

        /// <summary>
        /// Shows or hides only the overlay, without touching the progress bar or the enabled state.
        /// </summary>
        private void SetOpacityRectangle(bool show)
        {
            this.OpacityRectangle.Visibility = show == true ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion
        #region Data Validator
        /// <summary>
        /// Runs DataValidator first, which refreshes DataValidationResults. The result is true only
        /// when there are no INFO, WARNING or ERROR entries, so even an informational entry makes
        /// the report count as non-empty.
        /// </summary>
        private bool ValidatorReportEmpty()
        {
            this.DataValidator();
            DataValidationResult[] validationResults = this.deviceConfiguration.DataValidationResults;
            if (validationResults.Where(o => o.Type == DataValidationResultType.INFO).Count() > 0
                || validationResults.Where(o => o.Type == DataValidationResultType.WARNING).Count() > 0
                || validationResults.Where(o => o.Type == DataValidationResultType.ERROR).Count() > 0)
                return false;
            else
                return true;
        }
        #endregion

















        #region Finalize
        /// <summary>
        /// Finalizes only when CommandRequest_CanExecute allows it; otherwise it returns Forbidden
        /// without a dialog. A zero result from Command_FinalizeDevice shows the success dialog and
        /// sets IsDeviceFinalized. Any other result shows the error dialog and returns Error, with
        /// the flag left unchanged.
        /// </summary>
        private int FinalizeDevice()
        {
            if (this.CommandRequest_CanExecute(null))
            {
                if (this.Command_FinalizeDevice() == 0)
                {
                    Controls.DialogMessageBox.Show(Culture.CultureManager.GetString(this.cultureManager.LanguagePack, "1.2.3.1"), Culture.CultureManager.GetString(this.cultureManager.LanguagePack, "1.2.0"), Culture.CultureManager.GetButtonsString(this.cultureManager.LanguagePack), Controls.DialogBase.DialogBaseVisibleButtons.Ok, Controls.DialogBase.DialogBaseButtonsPosition.Center, this);
                    this.IsDeviceFinalized = true;
                    return (int)ExecutionStatus.Success;
                }
                else
                {
                    Controls.DialogMessageBox.Show(Culture.CultureManager.GetString(this.cultureManager.LanguagePack, "1.2.3.2"), Culture.CultureManager.GetString(this.cultureManager.LanguagePack, "1.3.0"), Culture.CultureManager.GetButtonsString(this.cultureManager.LanguagePack), Controls.DialogBase.DialogBaseVisibleButtons.Ok, Controls.DialogBase.DialogBaseButtonsPosition.Center, this);
                    return (int)ExecutionStatus.Error;
                }
            }
            else
            {
                return (int)ExecutionStatus.Forbidden;
            }
        }
        #endregion
        #region Load
        /// <summary>
        /// Uses the same CanExecute gate and result mapping as FinalizeDevice (Forbidden, Success
        /// for 0, Error for anything else), but shows no dialogs and sets no flag.
        /// </summary>
        private int LoadSetupFromMemoryDevice()
        {
            if (this.CommandRequest_CanExecute(null))
            {
                if (this.Command_LoadSetupFromMemoryDevice() == 0)
                {
                    return (int)ExecutionStatus.Success;
                }
                else
                {
                    return (int)ExecutionStatus.Error;
                }
            }
            else
            {
                return (int)ExecutionStatus.Forbidden;
            }
        }
        #endregion
        #region Sync Packet
        /// <summary>
        /// Returns the status of Command_SetStartSyncDevice unchanged.
        /// </summary>
        private int SendStartSyncCommands()
        {
            return this.Command_SetStartSyncDevice();
        }

        /// <summary>
        /// Returns the status of Command_SetEndSyncDevice unchanged.
        /// </summary>
        private int SendEndSyncCommands()
        {
            return this.Command_SetEndSyncDevice();
        }
        #endregion






        #region Send FireLive Commands
        /// <summary>
        /// Sends the whole crossover as one command, with high- and low-pass order, frequency and
        /// sections together, and returns that command's status.
        /// </summary>
        private int SendCrossoverCommands(CCrossover crossover)
        {
            CommandRequest.CommandArgsCrossover args = new CommandRequest.CommandArgsCrossover();
            args.MemoryRef = crossover.MemoryRef;
            args.OutputChannelRef = crossover.OutputChannelRef;
            args.Type = crossover.Type;
            args.Name = crossover.Name;
            args.HighPassOrder = crossover.HighPassOrder;
            args.HighPassFrequency = crossover.HighPassFrequency;
            args.LowPassOrder = crossover.LowPassOrder;
            args.LowPassFrequency = crossover.LowPassFrequency;
            args.InvertPhase = crossover.InvertPhase;
            args.HighPassSections = crossover.HighPassSections;
            args.LowPassSections = crossover.LowPassSections;
            return this.Command_CrossoverChanged(args);
        }

        /// <summary>
        /// Sends the equalizer as three commands in a fixed order: type, then bypass, then
        /// sections. The first one that does not return Success ends the method with its code, so
        /// later parts are not sent.
        /// </summary>
        private int SendEqualizerCommands(CEqualizer equalizer)
        {
            int ret = 0;

            // Eq type
            CommandRequest.CommandArgsEqualizerType args_1 = new CommandRequest.CommandArgsEqualizerType();
            args_1.MemoryRef = equalizer.MemoryRef;
            args_1.OutputChannelRef = equalizer.OutputChannelRef;
            args_1.Type = equalizer.Type;
            ret = this.Command_EqualizerTypeChanged(args_1);
            if (ret != (int)ExecutionStatus.Success)
                return ret;
            // Bypass
            CommandRequest.CommandArgsEqualizerBypassRestore args_2 = new CommandRequest.CommandArgsEqualizerBypassRestore();
            args_2.MemoryRef = equalizer.MemoryRef;
            args_2.OutputChannelRef = equalizer.OutputChannelRef;
            args_2.BypassRestore = equalizer.Bypass;
            ret = this.Command_EqualizerBypassRestoreChanged(args_2);
            if (ret != (int)ExecutionStatus.Success)
                return ret;
            // Section
            CommandRequest.CommandArgsEqualizerSection args_3 = new CommandRequest.CommandArgsEqualizerSection();
            args_3.MemoryRef = equalizer.MemoryRef;
            args_3.OutputChannelRef = equalizer.OutputChannelRef;
            args_3.Sections = equalizer.Sections;
            return this.Command_EqualizerSectionChanged(args_3);
        }

        /// <summary>
        /// Follows the same three-step order and early return as SendEqualizerCommands, but
        /// addressed by source and input channel instead of memory and output channel.
        /// </summary>
        private int SendInputEqualizerCommands(CInputEqualizer inputEqualizer)
        {
            int ret = 0;
            // InputEq type
            CommandRequest.CommandArgsInputEqualizerType args_1 = new CommandRequest.CommandArgsInputEqualizerType();
            args_1.SourceRef = inputEqualizer.SourceRef;
            args_1.InputChannelRef = inputEqualizer.InputChannelRef;
            args_1.Type = inputEqualizer.Type;
            ret = this.Command_InputEqualizerTypeChanged(args_1);
            if (ret != (int)ExecutionStatus.Success)
                return ret;
            // Bypass
            CommandRequest.CommandArgsInputEqualizerBypassRestore args_2 = new CommandRequest.CommandArgsInputEqualizerBypassRestore();
            args_2.SourceRef = inputEqualizer.SourceRef;
            args_2.InputChannelRef = inputEqualizer.InputChannelRef;
            args_2.BypassRestore = inputEqualizer.Bypass;
            ret = this.Command_InputEqualizerBypassRestoreChanged(args_2);
            if (ret != (int)ExecutionStatus.Success)
                return ret;
            // Section
            CommandRequest.CommandArgsInputEqualizerSection args_3 = new CommandRequest.CommandArgsInputEqualizerSection();
            args_3.SourceRef = inputEqualizer.SourceRef;
            args_3.InputChannelRef = inputEqualizer.InputChannelRef;
            args_3.Sections = inputEqualizer.Sections;
            return this.Command_InputEqualizerSectionChanged(args_3);
        }

        /// <summary>
        /// Only the delay in samples is sent for an input channel.
        /// </summary>
        private int SendInputDelayCommands(CInputDelay inputDelay)
        {
            CommandRequest.CommandArgsInputDelayInSample args = new CommandRequest.CommandArgsInputDelayInSample();
            args.SourceRef = inputDelay.SourceRef;
            args.InputChannelRef = inputDelay.InputChannelRef;
            args.InputDelayInSamples = inputDelay.DelayInSamples;
            return this.Command_InputDelayInSample(args);
        }

        /// <summary>
        /// Addresses the memory by its Key and sends only the tag and tag length.
        /// </summary>
        private int SendMemoryCommands(CMemory memory)
        {
            CommandRequest.CommandArgsMemoryTag args = new CommandRequest.CommandArgsMemoryTag();
            args.MemoryRef = memory.Key;
            args.TagLength = memory.TagLength;
            args.Tag = memory.Tag;
            return this.Command_MemoryTagChanged(args);
        }

        /// <summary>
        /// Each of the three delay fields has its own command; this one sends only the time of
        /// flight.
        /// </summary>
        private int SendTimeOfFlightCommands(CDelay delay)
        {
            CommandRequest.CommandArgsTimeOfFlight args = new CommandRequest.CommandArgsTimeOfFlight();
            args.MemoryRef = delay.MemoryRef;
            args.OutputChannelRef = delay.OutputChannelRef;
            args.TimeOfFlight = delay.TimeOfFlight;
            return this.Command_TimeOfFlightChanged(args);
        }

        /// <summary>
        /// Sends only the delay in samples, separately from time of flight and correction.
        /// </summary>
        private int SendDelayInSampleCommands(CDelay delay)
        {
            CommandRequest.CommandArgsDelayInSample args = new CommandRequest.CommandArgsDelayInSample();
            args.MemoryRef = delay.MemoryRef;
            args.OutputChannelRef = delay.OutputChannelRef;
            args.DelayInSamples = delay.DelayInSamples;
            return this.Command_DelaySampleChanged(args);
        }

        /// <summary>
        /// Sends only the delay correction value.
        /// </summary>
        private int SendDelayCorrectionCommands(CDelay delay)
        {
            CommandRequest.CommandArgsDelayCorrection args = new CommandRequest.CommandArgsDelayCorrection();
            args.MemoryRef = delay.MemoryRef;
            args.OutputChannelRef = delay.OutputChannelRef;
            args.DelayCorrection = delay.DelayCorrection;
            return this.Command_DelayCorrectionChanged(args);
        }

        /// <summary>
        /// Sends the level of one memory and output channel and returns the command's status.
        /// </summary>
        private int SendLevelCommands(CLevel level)
        {
            CommandRequest.CommandArgsLevel args = new CommandRequest.CommandArgsLevel();
            args.MemoryRef = level.MemoryRef;
            args.OutputChannelRef = level.OutputChannelRef;
            args.Level = level.Level;
            return this.Command_LevelChanged(args);
        }
        #endregion
        #region Update
        /// <summary>
        /// A current output channel of 0 means no channel is selected, so the control gets the
        /// light-gray resource brush and no crossover.
        /// </summary>
        private void UpdateCrossoverData()
        {
            byte currentOutputChannel = this.IORoutingControl.CurrentOutputChannel;
            if (currentOutputChannel == 0)
            {
                this.CrossoverControl.Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground");
                this.CrossoverControl.Crossover = null;
            }
            else
            {
                // Otherwise the channel number is 1-based. For example, with CurrentMemory 2 and
                // channel 3 the control shows Crossovers[1, 2], drawn in channel 3's paint colour.
                this.CrossoverControl.Foreground = PaintHelper.PaintToSolidBrush(this.deviceConfiguration.OutputChannels[currentOutputChannel - 1].Paint);
                this.CrossoverControl.Crossover = this.deviceConfiguration.Crossovers[this.deviceConfiguration.Device.CurrentMemory - 1, currentOutputChannel - 1];
            }
        }

        /// <summary>
        /// Same selection rule as UpdateCrossoverData, reading from the Equalizers matrix.
        /// </summary>
        private void UpdateEqualizerData()
        {
            byte currentOutputChannel = this.IORoutingControl.CurrentOutputChannel;
            if (currentOutputChannel == 0)
            {
                this.EqualizerControl.Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground");
                this.EqualizerControl.Equalizer = null;
            }
            else
            {
                this.EqualizerControl.Foreground = PaintHelper.PaintToSolidBrush(this.deviceConfiguration.OutputChannels[currentOutputChannel - 1].Paint);
                this.EqualizerControl.Equalizer = this.deviceConfiguration.Equalizers[this.deviceConfiguration.Device.CurrentMemory - 1, currentOutputChannel - 1];
            }
        }

        /// <summary>
        /// Same selection rule, but the delay control also receives the output channel object
        /// itself, and both are cleared when no channel is selected.
        /// </summary>
        private void UpdateDelayData()
        {
            byte currentOutputChannel = this.IORoutingControl.CurrentOutputChannel;
            if (currentOutputChannel == 0)
            {
                this.DelayControl.Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground");
                this.DelayControl.Delay = null;
                this.DelayControl.OutputChannel = null;
            }
            else
            {
                this.DelayControl.Foreground = PaintHelper.PaintToSolidBrush(this.deviceConfiguration.OutputChannels[currentOutputChannel - 1].Paint);
                // Reads CurrentOutputChannel again from the routing control instead of using the
                // local copy, so both indices come from the same 1-based selection.
                this.DelayControl.Delay = this.deviceConfiguration.Delays[this.deviceConfiguration.Device.CurrentMemory - 1, this.IORoutingControl.CurrentOutputChannel - 1];
                this.DelayControl.OutputChannel = this.deviceConfiguration.OutputChannels[this.IORoutingControl.CurrentOutputChannel - 1];


            }
        }
        #endregion
        #endregion
        #endregion
    }
}
