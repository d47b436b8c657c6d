/*
 * Handles the main window's clicks that open modal settings dialogs for output channels,
 * sound-system distances, input channels, advanced input settings and zone tags. Each handler
 * builds a settings panel whose RelayCommands send edits to Command_* handlers, with
 * CommandRequest_CanExecute deciding when they may run. It subscribes OnDataChanged, shows the
 * panel inside a DialogBase with ShowDialog, and after the dialog closes it unsubscribes and
 * clears the panel field. On OK, the output and input handlers mark the window busy, apply the
 * panel's edits, re-read the affected data with the Download*FromDevice methods, refresh the
 * controls, validate and go idle. OutputSettingsChanged reads the settingsOutputChannel,
 * prevZoneIndex and outputSettingsPanel fields, so it only works inside the output dialog's OK
 * handler.
 */
using CommandRequest;
using Controls;
using DataInterfaces;
using DataModels;
using DeviceData;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace bitComposer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Opens the settings dialog for the output channel in e.OutputChannel. That channel
        /// becomes the current one. The zone that held it when the dialog opened is remembered in
        /// prevZoneIndex, so the OK handler can re-read the zone the channel may have left.
        /// </summary>
        private void OnOutputSettingsClicked(Object sender, OutputSettingsClickedEventArgs e)
        {
            // Refuses to open while the monitor toggle is checked and a monitor control exists.
            // IsChecked is a nullable bool, so "== true" treats an indeterminate toggle as
            // unchecked.
            if (MonitorToggleButton.IsChecked == true && MonitorControl != null)
            {
                DialogMessageBox.Show(Culture.CultureManager.GetString(cultureManager.LanguagePack, "32.9"),
                                      Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.2.0"),
                                      Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack),
                                      DialogBase.DialogBaseVisibleButtons.Ok,
                                      DialogBase.DialogBaseButtonsPosition.Center,
                                      this);
                return;
            }

            // Stored in a field because the OK lambda and OutputSettingsChanged both read it while
            // the dialog is open.
            settingsOutputChannel = e.OutputChannel;
            ChangeCurrentOutputChannel(settingsOutputChannel.Key);
            // Stays 0 when there are no zones, when no output channel is selected
            // (CurrentOutputChannel is 0), or when no zone refers to the channel.
            // CurrentOutputChannel is 1-based. For example, with value 2 the key is taken from
            // OutputChannels[1]. If Zones[0] lacks that key and Zones[1] has it, prevZoneIndex
            // becomes Zones[1].Key and the loop stops at the first match.
            prevZoneIndex = 0;

            if (deviceConfiguration.Zones != null && IORoutingControl.CurrentOutputChannel > 0)
            {
                for (int i = 0; i < deviceConfiguration.Zones.Length; i++)
                    if (deviceConfiguration.Zones[i].ZoneOutputChannelRefs.Contains(deviceConfiguration.OutputChannels[IORoutingControl.CurrentOutputChannel - 1].Key))
                    {
                        prevZoneIndex = deviceConfiguration.Zones[i].Key;
                        break;
                    }
            }

            // Each command pairs one Command_* handler with the shared CommandRequest_CanExecute.
            // The panel is given the configuration's zone, group, channel, memory and crossover
            // arrays, plus the device's current memory and sampling frequency. Keeping it in the
            // outputSettingsPanel field lets the OK handler and OutputSettingsChanged read its
            // toggle and Is*Changed flags.
            outputSettingsPanel = new OutputSettingsPanel()
            {
                Style = (Style)FindResource("Qualenia.OutputSettingsPanelStyle"),
                TagChangedCommand = new RelayCommand<CommandArgsOutputChannelTag>(new RelayCommand<CommandArgsOutputChannelTag>.ExecuteHandler(Command_OutputChannelTagChanged), new RelayCommand<CommandArgsOutputChannelTag>.CanExecuteHandler(CommandRequest_CanExecute)),
                BridgeChangedCommand = new RelayCommand<CommandArgsOutputChannelBridge>(new RelayCommand<CommandArgsOutputChannelBridge>.ExecuteHandler(Command_OutputChannelBridgeChanged), new RelayCommand<CommandArgsOutputChannelBridge>.CanExecuteHandler(CommandRequest_CanExecute)),
                GroupsChangedCommand = new RelayCommand<CommandArgsGroupOutputChannels>(new RelayCommand<CommandArgsGroupOutputChannels>.ExecuteHandler(Command_GroupOutputChannelsChanged), new RelayCommand<CommandArgsGroupOutputChannels>.CanExecuteHandler(CommandRequest_CanExecute)),
                ZonesChangedCommand = new RelayCommand<CommandArgsZoneOutputChannels>(new RelayCommand<CommandArgsZoneOutputChannels>.ExecuteHandler(Command_ZoneOutputChannelsChanged), new RelayCommand<CommandArgsZoneOutputChannels>.CanExecuteHandler(CommandRequest_CanExecute)),
                IsEnabledChangedCommand = new RelayCommand<CommandArgsOutputChannelIsEnabled>(new RelayCommand<CommandArgsOutputChannelIsEnabled>.ExecuteHandler(Command_OutputChannelIsEnabledChanged), new RelayCommand<CommandArgsOutputChannelIsEnabled>.CanExecuteHandler(CommandRequest_CanExecute)),
                InfoChangedCommand = new RelayCommand<CommandArgsOutputChannelInfo>(new RelayCommand<CommandArgsOutputChannelInfo>.ExecuteHandler(Command_OutputChannelInfoChanged), new RelayCommand<CommandArgsOutputChannelInfo>.CanExecuteHandler(CommandRequest_CanExecute)),
                CrossoverChangedCommand = new RelayCommand<CommandArgsCrossover>(new RelayCommand<CommandArgsCrossover>.ExecuteHandler(Command_CrossoverChanged), new RelayCommand<CommandArgsCrossover>.CanExecuteHandler(CommandRequest_CanExecute)),
                Zones = deviceConfiguration.Zones,
                Groups = deviceConfiguration.Groups,
                OutputChannel = settingsOutputChannel,
                OutputChannels = deviceConfiguration.OutputChannels,
                CurrentMemory = deviceConfiguration.Device.CurrentMemory,
                Memories = deviceConfiguration.Memories,
                Crossovers = deviceConfiguration.Crossovers,
                SamplingFrequency = deviceConfiguration.Device.SamplingFrequency,
                LanguagePack = cultureManager.LanguagePack,
                Owner = this
            };
            // Removed after ShowDialog returns, so the panel stops raising into the window once
            // the dialog is gone.
            outputSettingsPanel.DataChanged += OnDataChanged;

            // Fixed width of 480 with the height fitted to the content and capped at the primary
            // screen size. The title joins a localized string and the channel's tag with a space.
            dialogBase = new DialogBase()
            {
                Owner = Window.GetWindow(this),
                Width = 480,
                MaxHeight = SystemParameters.FullPrimaryScreenHeight,
                MaxWidth = SystemParameters.FullPrimaryScreenWidth,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Title = Culture.CultureManager.GetString(cultureManager.LanguagePack, "10.2") + " " + e.OutputChannel.Tag,
                DialogBaseButtonsText = Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = false,
                DialogContent = outputSettingsPanel
            };
            // Captures the selected zone and output channel before the layout is rebuilt, so both
            // can be put back at the end of the handler.
            dialogBase.OkEvent += (ls, le) =>
            {
                byte prevZone = ZoneControl.CurrentZone;
                byte prevOut = IORoutingControl.CurrentOutputChannel;

                // The bridge confirmation is asked only when the channel has a nonzero
                // BridgeConfiguration and the toggle state (checked is 1, unchecked or
                // indeterminate is 0) differs from the stored Bridge value. Answering No returns
                // before SetBusy, so none of the panel's edits are applied.
                if (settingsOutputChannel.BridgeConfiguration != 0)
                {
                    byte prevBridge = settingsOutputChannel.Bridge;
                    byte bridge = (outputSettingsPanel.BridgeToggleButton.IsChecked == true) ? (byte)1 : (byte)0;
                    if (prevBridge != bridge)
                    {
                        if (DialogMessageBox.Show(Culture.CultureManager.GetString(cultureManager.LanguagePack, "10.0.1.1"),
                                                  Culture.CultureManager.GetString(cultureManager.LanguagePack, "10.0.1"),
                                                  Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack),
                                                  DialogBase.DialogBaseVisibleButtons.YesNo,
                                                  DialogBase.DialogBaseButtonsPosition.Center,
                                                  this) == DialogBase.DialogBaseResult.No)
                        {
                            return;
                        }
                    }
                }

                // ApplyChanges must come before OutputSettingsChanged, because that method reads
                // settingsOutputChannel.Bridge after the edits have been applied. Destroyer runs
                // before CreateLayout, CreateLayoutEvents, CreateCommands, EnableCommands and
                // CreateOnDataEvents build the layout, its events, its commands and its data
                // events again.
                SetBusy();
                outputSettingsPanel.ApplyChanges();
                IsModified = true;
                isCurrentDeviceConfigModified = true;
                Destroyer();
                OutputSettingsChanged();
                IORoutingControl.OutputRefresh();
                IORoutingControl.MixerRefresh();
                CrossoverControl.Refresh();
                EqualizerControl.Refresh();
                CreateLayout();
                CreateLayoutEvents();
                CreateCommands();
                EnableCommands();
                CreateOnDataEvents();
                UpdateGraph();
                UpdateGraphSettings();
                // Puts back the zone and output selections captured at the start, after the
                // rebuild and refresh calls. The selected-channel display and channel links are
                // then refreshed from the restored value.
                ZoneControl.CurrentZone = prevZone;
                IORoutingControl.CurrentOutputChannel = prevOut;
                RefreshOutputChannelSelected();
                IORoutingControl.RefreshOutputChannelsLink();
                // Validation and the status bar update run after everything is re-read and
                // rebuilt. SetIdle ends the busy state that SetBusy started.
                DataValidator();
                UpdateMainStatusBarState();
                SetIdle();
            };
            // ShowDialog blocks until the dialog closes, so the OK handler has already run by the
            // time the cleanup lines execute.
            dialogBase.ShowDialog();
            outputSettingsPanel.DataChanged -= OnDataChanged;
            outputSettingsPanel = null;
        }

        /// <summary>
        /// Re-reads from the device the data touched by each kind of change the panel reports. It
        /// needs outputSettingsPanel to be non-null and settingsOutputChannel to be set, so it is
        /// only valid inside the output dialog's OK handler, after ApplyChanges. More than one
        /// block can run when several flags are set.
        /// </summary>
        private void OutputSettingsChanged()
        {
            // Bridge removed (Bridge is 0 after ApplyChanges). The channel numbered by
            // BridgeConfiguration is re-read in full: its channel record, its mixer entry for
            // every source, and its crossover, equalizer, delay and level for every memory. Every
            // zone and group is re-read after that.
            if (outputSettingsPanel.IsBridgeChanged && settingsOutputChannel.BridgeConfiguration != 0)
            {
                if (settingsOutputChannel.Bridge == 0) // Remove Bridge
                {
                    DownloadOutputChannelFromDevice(settingsOutputChannel.BridgeConfiguration);
                    for (int i = 0; i < deviceConfiguration.Sources.Length; i++)
                        DownloadMixerFromDevice(deviceConfiguration.Sources[i].Key, settingsOutputChannel.BridgeConfiguration);
                    for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
                    {
                        DownloadCrossoverFromDevice(deviceConfiguration.Memories[i].Key, settingsOutputChannel.BridgeConfiguration);
                        DownloadEqualizerFromDevice(deviceConfiguration.Memories[i].Key, settingsOutputChannel.BridgeConfiguration);
                        DownloadDelayFromDevice(deviceConfiguration.Memories[i].Key, settingsOutputChannel.BridgeConfiguration);
                        DownloadLevelFromDevice(deviceConfiguration.Memories[i].Key, settingsOutputChannel.BridgeConfiguration);
                    }
                    for (int i = 0; i < deviceConfiguration.Zones.Length; i++)
                        DownloadZoneFromDevice(deviceConfiguration.Zones[i].Key);
                    for (int i = 0; i < deviceConfiguration.Groups.Length; i++)
                        DownloadGroupFromDevice(deviceConfiguration.Groups[i].Key);
                }
            }

            // Bridge added (Bridge is 1). Only the zones and groups are re-read, since adding a
            // bridge changes which channels they refer to.
            if (outputSettingsPanel.IsBridgeChanged && settingsOutputChannel.BridgeConfiguration != 0)
            {
                if (settingsOutputChannel.Bridge == 1) // Add Bridge
                {
                    for (int i = 0; i < deviceConfiguration.Zones.Length; i++)
                        DownloadZoneFromDevice(deviceConfiguration.Zones[i].Key);
                    for (int i = 0; i < deviceConfiguration.Groups.Length; i++)
                        DownloadGroupFromDevice(deviceConfiguration.Groups[i].Key);
                }
            }

            // Enable toggled. The same full set as for a removed bridge is re-read, but for the
            // currently selected output channel instead of the bridged one.
            if (outputSettingsPanel.IsEnableChanged)
            {
                DownloadOutputChannelFromDevice(IORoutingControl.CurrentOutputChannel);
                for (int i = 0; i < deviceConfiguration.Sources.Length; i++)
                    DownloadMixerFromDevice(deviceConfiguration.Sources[i].Key, IORoutingControl.CurrentOutputChannel);
                for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
                {
                    DownloadCrossoverFromDevice(deviceConfiguration.Memories[i].Key, IORoutingControl.CurrentOutputChannel);
                    DownloadEqualizerFromDevice(deviceConfiguration.Memories[i].Key, IORoutingControl.CurrentOutputChannel);
                    DownloadDelayFromDevice(deviceConfiguration.Memories[i].Key, IORoutingControl.CurrentOutputChannel);
                    DownloadLevelFromDevice(deviceConfiguration.Memories[i].Key, IORoutingControl.CurrentOutputChannel);
                }
                for (int i = 0; i < deviceConfiguration.Zones.Length; i++)
                    DownloadZoneFromDevice(deviceConfiguration.Zones[i].Key);
                for (int i = 0; i < deviceConfiguration.Groups.Length; i++)
                    DownloadGroupFromDevice(deviceConfiguration.Groups[i].Key);
            }

            // Zones changed. The zone that held the channel when the dialog opened (prevZoneIndex)
            // is re-read first. The search from dialog opening is then repeated to find the zone
            // now holding the channel, and that zone is re-read too. For example, a channel moved
            // from zone key 1 to zone key 3 causes zone 1 and then zone 3 to be re-read.
            if (outputSettingsPanel.IsZonesChanged)
            {
                DownloadZoneFromDevice(prevZoneIndex);
                prevZoneIndex = 0;
                if (deviceConfiguration.Zones != null && IORoutingControl.CurrentOutputChannel > 0)
                {
                    for (int i = 0; i < deviceConfiguration.Zones.Length; i++)
                        if (deviceConfiguration.Zones[i].ZoneOutputChannelRefs.Contains(deviceConfiguration.OutputChannels[IORoutingControl.CurrentOutputChannel - 1].Key))
                        {
                            DownloadZoneFromDevice(deviceConfiguration.Zones[i].Key);
                            break;
                        }
                }

                // Every output channel is re-read along with its delay and level in every memory.
                // For example, with 8 channels and 4 memories that is 8 channel reads plus 64
                // delay and 64 level reads.
                for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
                {
                    DownloadOutputChannelFromDevice(deviceConfiguration.OutputChannels[i].Key);
                    for (int j = 0; j < deviceConfiguration.Memories.Length; j++)
                    {
                        DownloadDelayFromDevice(deviceConfiguration.Memories[j].Key, deviceConfiguration.OutputChannels[i].Key);
                        DownloadLevelFromDevice(deviceConfiguration.Memories[j].Key, deviceConfiguration.OutputChannels[i].Key);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the distance dialog for the current memory and zone. There is no monitor check
        /// here, and OK applies the panel's edits without any device re-read or refresh afterwards.
        /// </summary>
        private void OnSoundSystemDistanceClicked(Object sender, EventArgs e)
        {
            // CurrentMemory and CurrentZone are both 1-based. For example, memory 1 and zone 2
            // give Memories[0].MemoryZoneListeningPoint[1] as the starting pointer position. The
            // panel shares the sound-system control's items, vehicle model and design-mode state.
            distancePanel = new DistancePanel()
            {
                LanguagePack = cultureManager.LanguagePack,
                Style = (Style)FindResource("Qualenia.DistancePanelStyle"),
                TimeOfFlightChangedCommand = new RelayCommand<CommandArgsTimeOfFlight>(new RelayCommand<CommandArgsTimeOfFlight>.ExecuteHandler(Command_TimeOfFlightChanged), new RelayCommand<CommandArgsTimeOfFlight>.CanExecuteHandler(CommandRequest_CanExecute)),
                SamplesChangedCommand = new RelayCommand<CommandArgsDelayInSample>(new RelayCommand<CommandArgsDelayInSample>.ExecuteHandler(Command_DelaySampleChanged), new RelayCommand<CommandArgsDelayInSample>.CanExecuteHandler(CommandRequest_CanExecute)),
                CorrectionChangedCommand = new RelayCommand<CommandArgsDelayCorrection>(new RelayCommand<CommandArgsDelayCorrection>.ExecuteHandler(Command_DelayCorrectionChanged), new RelayCommand<CommandArgsDelayCorrection>.CanExecuteHandler(CommandRequest_CanExecute)),
                Items = SoundSystemControl.Items,
                VehicleModel = SoundSystemControl.VehicleModel,
                IsDesignModeEnabled = SoundSystemControl.IsDesignModeEnabled,
                PointerPosition = deviceConfiguration.Memories[deviceConfiguration.Device.CurrentMemory - 1].MemoryZoneListeningPoint[ZoneControl.CurrentZone - 1],
                IsDistanceInInches = cultureManager.IsUnitOfMeaseureInInch,
                SamplingFrequency = deviceConfiguration.Device.SamplingFrequency,
                OutputChannels = deviceConfiguration.OutputChannels,
                Zones = deviceConfiguration.Zones,
                Delays = deviceConfiguration.Delays,
                CurrentMemory = deviceConfiguration.Device.CurrentMemory,
                CurrentZone = ZoneControl.CurrentZone
            };
            // Both handlers are removed after ShowDialog returns, in the reverse order of
            // subscription.
            distancePanel.HelpClicked += OnHelpClicked;
            distancePanel.DataChanged += OnDataChanged;

            // Fixed 480 by 640 size, with Autosize set to None so the dialog does not resize
            // itself to its content.
            dialogBase = new DialogBase()
            {
                Owner = Window.GetWindow((MainWindow)this),
                Width = 480,
                Height = 640,
                Autosize = DialogBase.AutosizeType.None,
                Title = Culture.CultureManager.GetString(cultureManager.LanguagePack, "33.1"),
                DialogBaseButtonsText = Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = false,
                DialogContent = distancePanel
            };
            // OK calls ApplyChanges and Cancel calls NotApplyChanges, so the panel's pending edits
            // are settled one way or the other whichever button closes the dialog.
            dialogBase.OkEvent += (ls, le) =>
            {
                distancePanel.ApplyChanges();
            };
            dialogBase.CancelEvent += (ls, le) =>
            {
                distancePanel.NotApplyChanges();
            };
            dialogBase.ShowDialog();
            distancePanel.DataChanged -= OnDataChanged;
            distancePanel.HelpClicked -= OnHelpClicked;
            distancePanel = null;
        }

        /// <summary>
        /// Opens the settings dialog for e.InputChannel. It has the same monitor check as the
        /// output dialog. The title joins a localized string with the channel's numeric key.
        /// </summary>
        private void OnInputSettingsClicked(Object sender, InputSettingsClickedEventArgs e)
        {
            if (MonitorToggleButton.IsChecked == true && MonitorControl != null)
            {
                DialogMessageBox.Show(Culture.CultureManager.GetString(cultureManager.LanguagePack, "32.9"),
                                      Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.2.0"),
                                      Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack),
                                      DialogBase.DialogBaseVisibleButtons.Ok,
                                      DialogBase.DialogBaseButtonsPosition.Center,
                                      this);
                return;
            }

            inputSettingsPanel = new InputSettingsPanel()
            {
                LanguagePack = cultureManager.LanguagePack,
                Style = (Style)FindResource("Qualenia.InputSettingsPanelStyle"),
                TagChangedCommand = new RelayCommand<CommandArgsInputChannelTag>(new RelayCommand<CommandArgsInputChannelTag>.ExecuteHandler(Command_InputChannelTagChanged), new RelayCommand<CommandArgsInputChannelTag>.CanExecuteHandler(CommandRequest_CanExecute)),
                IsEnabledChangedCommand = new RelayCommand<CommandArgsInputChannelIsEnabled>(new RelayCommand<CommandArgsInputChannelIsEnabled>.ExecuteHandler(Command_InputChannelIsEnabledChanged), new RelayCommand<CommandArgsInputChannelIsEnabled>.CanExecuteHandler(CommandRequest_CanExecute)),
                InputChannel = e.InputChannel
            };
            inputSettingsPanel.DataChanged += OnDataChanged;

            dialogBase = new DialogBase()
            {
                Owner = Window.GetWindow(this),
                Width = 480,
                MaxHeight = SystemParameters.FullPrimaryScreenHeight,
                MaxWidth = SystemParameters.FullPrimaryScreenWidth,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Title = Culture.CultureManager.GetString(cultureManager.LanguagePack, "6.2") + " " + e.InputChannel.Key.ToString(),
                DialogBaseButtonsText = Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = false,
                DialogContent = inputSettingsPanel
            };
            // All device reads use the device's CurrentSource. The chosen input channel is re-read
            // first, then the current source's mixer entry for every output channel.
            dialogBase.OkEvent += (ls, le) =>
            {
                SetBusy();
                inputSettingsPanel.ApplyChanges();
                DownloadInputFromDevice(deviceConfiguration.Device.CurrentSource, inputSettingsPanel.InputChannel.Key);
                for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
                    DownloadMixerFromDevice(deviceConfiguration.Device.CurrentSource, deviceConfiguration.OutputChannels[i].Key);
                // The input equalizer and delay are re-read only when a list exists for the
                // current source and it holds an entry with this source and channel. CurrentSource
                // is 1-based, so source 2 reads InputEqualizers[1]. Because "&&" short-circuits,
                // the Length check keeps the index from going past the end of the array.
                if (deviceConfiguration.InputEqualizers != null && deviceConfiguration.Device.CurrentSource <= deviceConfiguration.InputEqualizers.Length && deviceConfiguration.InputEqualizers[deviceConfiguration.Device.CurrentSource - 1].Exists(o => o.SourceRef == deviceConfiguration.Device.CurrentSource && o.InputChannelRef == inputSettingsPanel.InputChannel.Key))
                    DownloadInputEqualizerFromDevice(deviceConfiguration.Device.CurrentSource, inputSettingsPanel.InputChannel.Key);
                if (deviceConfiguration.InputDelays != null && deviceConfiguration.Device.CurrentSource <= deviceConfiguration.InputDelays.Length && deviceConfiguration.InputDelays[deviceConfiguration.Device.CurrentSource - 1].Exists(o => o.SourceRef == deviceConfiguration.Device.CurrentSource && o.InputChannelRef == inputSettingsPanel.InputChannel.Key))
                    DownloadInputDelayFromDevice(deviceConfiguration.Device.CurrentSource, inputSettingsPanel.InputChannel.Key);
                // Only the input and mixer views are refreshed; no layout rebuild is needed for
                // input edits.
                IORoutingControl.InputRefresh();
                IORoutingControl.MixerRefresh();
                DataValidator();
                UpdateMainStatusBarState();
                SetIdle();
            };
            dialogBase.ShowDialog();
            inputSettingsPanel.DataChanged -= OnDataChanged;
            inputSettingsPanel = null;
        }

        /// <summary>
        /// Opens the advanced input dialog for the current source. It refuses to open while the
        /// monitor is on or RtaToggleButton is checked. If a panel is already held in the field,
        /// that panel is focused instead of opening a second one.
        /// </summary>
        private void OnInputAdvancedSettingsClicked(Object sender, EventArgs e)
        {
            if (MonitorToggleButton.IsChecked == true && MonitorControl != null)
            {
                DialogMessageBox.Show(Culture.CultureManager.GetString(cultureManager.LanguagePack, "32.9"),
                                      Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.2.0"),
                                      Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack),
                                      DialogBase.DialogBaseVisibleButtons.Ok,
                                      DialogBase.DialogBaseButtonsPosition.Center,
                                      this);
                return;
            }
            if (RtaToggleButton.IsChecked == true)
            {
                DialogMessageBox.Show(Culture.CultureManager.GetString(cultureManager.LanguagePack, "32.10"),
                                      Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.2.0"),
                                      Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack),
                                      DialogBase.DialogBaseVisibleButtons.Ok,
                                      DialogBase.DialogBaseButtonsPosition.Center,
                                      this);
                return;
            }

            if (inputAdvancedSettingsPanel != null)
            {
                inputAdvancedSettingsPanel.Focus();
                return;
            }

            // Each list stays null unless the loop finds an array entry whose count equals the
            // number of input channels of the current source. When a match is found, the list
            // taken is the one at index CurrentSource - 1, and the panel receives null otherwise.
            List<CInputEqualizer> inputEqualizers = null;
            List<CInputDelay> inputDelays = null;
            if (deviceConfiguration.InputEqualizers != null)
                for (int i = 0; i < deviceConfiguration.InputEqualizers.Length; i++)
                    if (deviceConfiguration.InputEqualizers[i].Count == deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].InputChannels.Length)
                    {
                        inputEqualizers = deviceConfiguration.InputEqualizers[deviceConfiguration.Device.CurrentSource - 1];
                        break;
                    }
            if (deviceConfiguration.InputDelays != null)
                for (int i = 0; i < deviceConfiguration.InputDelays.Length; i++)
                    if (deviceConfiguration.InputDelays[i].Count == deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].InputChannels.Length)
                    {
                        inputDelays = deviceConfiguration.InputDelays[deviceConfiguration.Device.CurrentSource - 1];
                        break;
                    }

            // The zone is taken from ZoneControl.CurrentZone - 1 (1-based). The panel also
            // receives the audio device configuration and the settings manager, so audio monitor
            // probe changes can go through their own command.
            inputAdvancedSettingsPanel = new InputAdvancedSettingsPanel()
            {
                LanguagePack = cultureManager.LanguagePack,
                Style = (Style)FindResource("Qualenia.InputAdvancedSettingsPanel"),
                Zone = deviceConfiguration.Zones[ZoneControl.CurrentZone - 1],
                Sources = deviceConfiguration.Sources,
                InputEqualizers = inputEqualizers,
                InputDelays = inputDelays,
                OutputChannels = deviceConfiguration.OutputChannels,
                Mixers = deviceConfiguration.Mixers,
                SamplingFrequency = deviceConfiguration.Device.SamplingFrequency,
                CurrentMemoryKey = deviceConfiguration.Device.CurrentMemory,
                AudioDeviceConfiguration = audioDeviceConfiguration,
                AudioAndGraphSettingsManager = audioAndGraphSettingsManager,
                SectionChangedCommand = new RelayCommand<CommandArgsInputEqualizerSection>(new RelayCommand<CommandArgsInputEqualizerSection>.ExecuteHandler(Command_InputEqualizerSectionChanged), new RelayCommand<CommandArgsInputEqualizerSection>.CanExecuteHandler(CommandRequest_CanExecute)),
                TypeChangedCommand = new RelayCommand<CommandArgsInputEqualizerType>(new RelayCommand<CommandArgsInputEqualizerType>.ExecuteHandler(Command_InputEqualizerTypeChanged), new RelayCommand<CommandArgsInputEqualizerType>.CanExecuteHandler(CommandRequest_CanExecute)),
                BypassRestoreInputChangedCommand = new RelayCommand<CommandArgsInputEqualizerBypassRestore>(new RelayCommand<CommandArgsInputEqualizerBypassRestore>.ExecuteHandler(Command_InputEqualizerBypassRestoreChanged), new RelayCommand<CommandArgsInputEqualizerBypassRestore>.CanExecuteHandler(CommandRequest_CanExecute)),
                BypassRestoreOutputChangedCommand = new RelayCommand<CommandArgsEqualizerBypassRestore>(new RelayCommand<CommandArgsEqualizerBypassRestore>.ExecuteHandler(Command_EqualizerBypassRestoreChanged), new RelayCommand<CommandArgsEqualizerBypassRestore>.CanExecuteHandler(CommandRequest_CanExecute)),
                DelayInSamplesCommand = new RelayCommand<CommandArgsInputDelayInSample>(new RelayCommand<CommandArgsInputDelayInSample>.ExecuteHandler(Command_InputDelayInSample), new RelayCommand<CommandArgsInputDelayInSample>.CanExecuteHandler(CommandRequest_CanExecute)),
                AudioDeviceMonitorProbeChangedCommand = new RelayCommand<CommandArgsAudioDeviceMonitorProbe>(new RelayCommand<CommandArgsAudioDeviceMonitorProbe>.ExecuteHandler(Command_AudioDeviceMonitorProbeChanged), new RelayCommand<CommandArgsAudioDeviceMonitorProbe>.CanExecuteHandler(CommandRequest_CanExecute)),
            };
            inputAdvancedSettingsPanel.HelpClicked += OnHelpClicked;
            inputAdvancedSettingsPanel.DataChanged += OnDataChanged;

            // This local dialogBase hides the field of the same name, so this handler never stores
            // its dialog in the field. It has no buttons, takes the owner's area and places the
            // panel in Content rather than DialogContent.
            DialogBase dialogBase = new DialogBase()
            {
                Owner = Window.GetWindow(this),
                Autosize = DialogBase.AutosizeType.SameOwnerArea,
                Title = Culture.CultureManager.GetString(cultureManager.LanguagePack, "31.3") + " " + deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].Tag,
                DialogBaseButtonsText = Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.None,
                IsToolTip = false,
                Content = inputAdvancedSettingsPanel
            };
            // The Closing handler calls the panel's Destroyer and nulls the data and command
            // references it holds before ShowDialog returns. The panel object itself is released
            // only after the cleanup lines that follow.
            dialogBase.Closing += (ls, le) =>
            {
                inputAdvancedSettingsPanel.Destroyer();
                inputAdvancedSettingsPanel.Sources = null;
                inputAdvancedSettingsPanel.Zone = null;
                inputAdvancedSettingsPanel.InputEqualizers = null;
                inputAdvancedSettingsPanel.InputDelays = null;
                inputAdvancedSettingsPanel.OutputChannels = null;
                inputAdvancedSettingsPanel.Mixers = null;
                inputAdvancedSettingsPanel.AudioDeviceConfiguration = null;
                inputAdvancedSettingsPanel.AudioDeviceMonitorProbeChangedCommand = null;
                inputAdvancedSettingsPanel.AudioAndGraphSettingsManager = null;
            };
            // After the dialog closes, the handlers are unsubscribed and the panel field is
            // cleared, which allows the next click to open a new dialog. The window's dialogBase
            // field is reset through "this" and focus returns to the main window.
            dialogBase.ShowDialog();
            inputAdvancedSettingsPanel.HelpClicked -= OnHelpClicked;
            inputAdvancedSettingsPanel.DataChanged -= OnDataChanged;
            inputAdvancedSettingsPanel = null;
            this.dialogBase = null;
            this.Focus();
        }

        /// <summary>
        /// Opens the zone-tag dialog, which carries only the tag command. OK applies the tags to
        /// the shared Zones array and refreshes ZoneControl, with no busy state and no device
        /// re-read.
        /// </summary>
        private void OnZonesSettingsClicked(Object sender, EventArgs e)
        {
            zonesSettingsPanel = new ZonesSettingsPanel()
            {
                LanguagePack = cultureManager.LanguagePack,
                Style = (Style)FindResource("Qualenia.ZonesSettingsPanelStyle"),
                TagChangedCommand = new RelayCommand<CommandArgsZoneTag>(new RelayCommand<CommandArgsZoneTag>.ExecuteHandler(Command_ZoneTagChanged), new RelayCommand<CommandArgsZoneTag>.CanExecuteHandler(CommandRequest_CanExecute)),
                Zones = deviceConfiguration.Zones,
            };
            zonesSettingsPanel.DataChanged += OnDataChanged;

            dialogBase = new DialogBase()
            {
                Owner = Window.GetWindow(this),
                Width = 480,
                MaxHeight = SystemParameters.FullPrimaryScreenHeight,
                MaxWidth = SystemParameters.FullPrimaryScreenWidth,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Title = Culture.CultureManager.GetString(cultureManager.LanguagePack, "13.2"),
                DialogBaseButtonsText = Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = false,
                DialogContent = zonesSettingsPanel
            };
            dialogBase.OkEvent += (ls, le) =>
            {
                zonesSettingsPanel.ApplyChanges();
                ZoneControl.Refresh();
            };
            dialogBase.ShowDialog();
            zonesSettingsPanel.DataChanged -= OnDataChanged;
            zonesSettingsPanel = null;
        }
    }
}
