/*
 * Connects the main window's child controls to the device configuration it holds. CreateCommands
 * gives each control relay commands when the matching section of deviceConfiguration is present,
 * and sets them to null when it is absent; DestroyCommands sets every one of them to null.
 * CreateLayout reads deviceConfiguration, audioDeviceConfiguration, IsOnlineDevice and
 * IsDeviceConnected to fill the display panel, pass data arrays to the controls, and show or
 * collapse each control. Every command uses the same CommandRequest_CanExecute guard. Inside
 * CreateLayout the zone chosen on ZoneControl is read later by the zone volume, routing, sound
 * system, delay and graph controls, so it must be set before them.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CommandRequest;
using Controls;
using UsbLink;
using Microsoft.Win32;
using System.Windows.Threading;

namespace bitComposer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, Interfaces.IDestroyer
    {
        #region Internal Functions

        /// <summary>
        /// Handles one configuration section at a time. A non-null section gets new RelayCommand
        /// objects bound to its handler, and a null section sets the control's command properties
        /// to null so the control has nothing to invoke. deviceConfiguration itself is used with no
        /// null check, so it must be assigned before this runs.
        /// </summary>
        private void CreateCommands()
        {
            if (deviceConfiguration.Device != null)
            {
                // Main volume and mute depend only on Device.
                this.MainVolumeControl.VolumeChangedCommand = new RelayCommand<CommandArgsVolume>(Command_VolumeChanged, CommandRequest_CanExecute);
                this.MainVolumeControl.MuteChangedCommand = new RelayCommand<CommandArgsMute>(Command_SetMute, CommandRequest_CanExecute);
            }
            else
            {
                this.MainVolumeControl.VolumeChangedCommand = null;
                this.MainVolumeControl.MuteChangedCommand = null;
            }

            if (deviceConfiguration.Groups != null)
            {
                // The group and sub volume controls use the same handler, and both are built from
                // the Groups section.
                this.GroupVolumeControl.VolumeChangedCommand = new RelayCommand<CommandArgsGroupVolume>(Command_GroupVolumeChanged, CommandRequest_CanExecute);

                this.SubVolumeControl.VolumeChangedCommand = new RelayCommand<CommandArgsGroupVolume>(Command_GroupVolumeChanged, CommandRequest_CanExecute);
            }
            else
            {
                this.GroupVolumeControl.VolumeChangedCommand = null;
                this.SubVolumeControl.VolumeChangedCommand = null;
            }

            if (deviceConfiguration.Sources != null)
            {
                this.SourceControl.CurrentSourceChangedCommand = new RelayCommand<CommandArgsCurrentSource>(Command_CurrentSourceChanged, CommandRequest_CanExecute);
            }
            else
            {
                this.SourceControl.CurrentSourceChangedCommand = null;
            }

            if (deviceConfiguration.Zones != null)
            {
                // Zone mute and solo reuse the output-channel mute and solo handlers, which the
                // routing control also gets below.
                this.ZoneVolumeControl.VolumeChangedCommand = new RelayCommand<CommandArgsZoneVolume>(Command_ZoneVolumeChanged, CommandRequest_CanExecute);
                this.ZoneVolumeControl.MuteChangedCommand = new RelayCommand<CommandArgsOutputChannelMute>(Command_OutputChannelMuteChanged, CommandRequest_CanExecute);
                this.ZoneVolumeControl.SoloChangedCommand = new RelayCommand<CommandArgsOutputChannelSolo>(Command_OutputChannelSoloChanged, CommandRequest_CanExecute);
            }
            else
            {
                this.ZoneVolumeControl.VolumeChangedCommand = null;
                this.ZoneVolumeControl.MuteChangedCommand = null;
                this.ZoneVolumeControl.SoloChangedCommand = null;
            }

            if (deviceConfiguration.Memories != null)
            {
                this.MemoryControl.CurrentMemoryChangedCommand = new RelayCommand<CommandArgsCurrentMemory>(Command_CurrentMemoryChanged, CommandRequest_CanExecute);
            }
            else
            {
                this.MemoryControl.CurrentMemoryChangedCommand = null;
            }

            // CurrentSource is 1-based, so source 1 reads Sources[0]. This check confirms Device
            // and Sources are both set before it indexes into them.
            if ((deviceConfiguration.Device != null) && (deviceConfiguration.Sources != null) &&
                (deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].InputChannels != null))
            {
                // Unlike the other members, this is a RelayRequest whose second type argument is
                // byte[], built from the input-channel digital clip handler.
                this.IORoutingControl.DigitalClipRequest = new RelayRequest<RequestArgsInputChannelDigitalClip, byte[]>(Request_InputChannelDigitalClipChanged, CommandRequest_CanExecute);
                this.IORoutingControl.SensitivityChangedCommand = new RelayCommand<CommandArgsInputChannelSensitivity>(Command_InputChannelSensitivityChanged, CommandRequest_CanExecute);

                this.IORoutingControl.DigitalClipRequest = new RelayRequest<RequestArgsInputChannelDigitalClip, byte[]>(Request_InputChannelDigitalClipChanged, CommandRequest_CanExecute);
            }
            else
            {
                this.IORoutingControl.DigitalClipRequest = null;
                this.IORoutingControl.SensitivityChangedCommand = null;

                this.IORoutingControl.DigitalClipRequest = null;
            }

            // The routing control takes its members from three sections: the current source's
            // input channels above, OutputChannels here, and Mixers below. Each group is set or
            // cleared on its own, so a configuration can enable some routing commands and not
            // others.
            if (deviceConfiguration.OutputChannels != null)
            {
                this.IORoutingControl.VolumeChangedCommand = new RelayCommand<CommandArgsLevel>(Command_LevelChanged, CommandRequest_CanExecute);
                this.IORoutingControl.MuteChangedCommand = new RelayCommand<CommandArgsOutputChannelMute>(Command_OutputChannelMuteChanged, CommandRequest_CanExecute);
                this.IORoutingControl.SoloChangedCommand = new RelayCommand<CommandArgsOutputChannelSolo>(Command_OutputChannelSoloChanged, CommandRequest_CanExecute);
            }
            else
            {
                this.IORoutingControl.VolumeChangedCommand = null;
                this.IORoutingControl.MuteChangedCommand = null;
                this.IORoutingControl.SoloChangedCommand = null;
            }

            if (deviceConfiguration.Mixers != null)
            {
                this.IORoutingControl.ValueChangedCommand = new RelayCommand<CommandArgsMixerSends>(Command_MixerValueChanged, CommandRequest_CanExecute);
            }
            else
            {
                this.IORoutingControl.ValueChangedCommand = null;
            }

            if (deviceConfiguration.Equalizers != null)
            {
                // Section, type and bypass/restore all depend on the single Equalizers section.
                this.EqualizerControl.SectionChangedCommand = new RelayCommand<CommandArgsEqualizerSection>(Command_EqualizerSectionChanged, CommandRequest_CanExecute);
                this.EqualizerControl.TypeChangedCommand = new RelayCommand<CommandArgsEqualizerType>(Command_EqualizerTypeChanged, CommandRequest_CanExecute);
                this.EqualizerControl.BypassRestoreChangedCommand = new RelayCommand<CommandArgsEqualizerBypassRestore>(Command_EqualizerBypassRestoreChanged, CommandRequest_CanExecute);
            }
            else
            {
                this.EqualizerControl.SectionChangedCommand = null;
                this.EqualizerControl.TypeChangedCommand = null;
                this.EqualizerControl.BypassRestoreChangedCommand = null;
            }

            if (deviceConfiguration.Crossovers != null)
            {
                this.CrossoverControl.CrossoverChangedCommand = new RelayCommand<CommandArgsCrossover>(Command_CrossoverChanged, CommandRequest_CanExecute);
            }
            else
            {
                this.CrossoverControl.CrossoverChangedCommand = null;
            }

            if (deviceConfiguration.Delays != null)
            {
                // Sample count and correction are enabled or cleared together, based only on
                // Delays.
                this.DelayControl.SamplesChangedCommand = new RelayCommand<CommandArgsDelayInSample>(Command_DelaySampleChanged, CommandRequest_CanExecute);
                this.DelayControl.CorrectionChangedCommand = new RelayCommand<CommandArgsDelayCorrection>(Command_DelayCorrectionChanged, CommandRequest_CanExecute);
            }
            else
            {
                this.DelayControl.SamplesChangedCommand = null;
                this.DelayControl.CorrectionChangedCommand = null;
            }

            if (deviceConfiguration.UserTuning != null)
            {
                // User tuning has one command, which toggles whether tuning is enabled.
                this.UserTuningControl.UserTuningIsEnabledCommand = new RelayCommand<CommandArgsUserTuningIsEnabled>(Command_UserTuningIsEnabled, CommandRequest_CanExecute);
            }
            else
            {
                this.UserTuningControl.UserTuningIsEnabledCommand = null;
            }
        }

        /// <summary>
        /// Reverses CreateCommands by setting every command and request property to null, whichever
        /// sections exist. It reads no configuration, so it can run even when deviceConfiguration
        /// is null.
        /// </summary>
        private void DestroyCommands()
        {
            this.MainVolumeControl.VolumeChangedCommand = null;
            this.MainVolumeControl.MuteChangedCommand = null;
            
            this.GroupVolumeControl.VolumeChangedCommand = null;
            this.SubVolumeControl.VolumeChangedCommand = null;

            this.SourceControl.CurrentSourceChangedCommand = null;
            
            this.ZoneVolumeControl.VolumeChangedCommand = null;
            this.ZoneVolumeControl.MuteChangedCommand = null;
            this.ZoneVolumeControl.SoloChangedCommand = null;
            
            this.MemoryControl.CurrentMemoryChangedCommand = null;
            
            this.IORoutingControl.DigitalClipRequest = null;
            this.IORoutingControl.SensitivityChangedCommand = null;

            this.IORoutingControl.DigitalClipRequest = null;

            this.IORoutingControl.VolumeChangedCommand = null;
            this.IORoutingControl.MuteChangedCommand = null;
            this.IORoutingControl.SoloChangedCommand = null;
            
            this.IORoutingControl.ValueChangedCommand = null;
            
            this.EqualizerControl.SectionChangedCommand = null;
            this.EqualizerControl.TypeChangedCommand = null;
            this.EqualizerControl.BypassRestoreChangedCommand = null;

            this.CrossoverControl.CrossoverChangedCommand = null;

            this.DelayControl.SamplesChangedCommand = null;
            this.DelayControl.CorrectionChangedCommand = null;

            this.UserTuningControl.UserTuningIsEnabledCommand = null;
        }

        /// <summary>
        /// Fills and shows the controls from the current configuration. It returns before touching
        /// any control if the configuration, Device, Sources or OutputChannels is missing, or if
        /// any source lacks InputChannels. In those cases every control keeps what it showed
        /// before.
        /// </summary>
        private void CreateLayout()
        {
            if (deviceConfiguration == null)
            {
                return;
            }

            if ((deviceConfiguration.Device == null) ||
                (deviceConfiguration.Sources == null) ||
                (deviceConfiguration.OutputChannels == null))
            {
                return;
            }

            // The check covers every source, not only the current one, and one null InputChannels
            // stops the whole layout. An empty Sources array passes this loop.
            foreach (var source in deviceConfiguration.Sources)
            {
                if (source.InputChannels == null)
                {
                    return;
                }
            }

            

            DisplayControl.TopText = deviceConfiguration.Device.Tag;
            // The bottom-right text is built from the firmware version's ToString result.
            DisplayControl.BottomRightText = "FW ver." + deviceConfiguration.Device.FirmwareVersion.ToString();
          

            // The code chosen here selects which language-pack string appears at the bottom left:
            // one code for an online device and another for an offline one.
            // CultureManager.GetString turns it into text using the current language pack.
            if (IsOnlineDevice == true)
            {
                DISPLAY_PANEL_BOTTOM_LEFT_TEXT_CODE = "1.1.1";
            }
            else
            {
                DISPLAY_PANEL_BOTTOM_LEFT_TEXT_CODE = "1.1.0";
            }

            DisplayControl.BottomLeftText = Culture.CultureManager.GetString(this.cultureManager.LanguagePack, DISPLAY_PANEL_BOTTOM_LEFT_TEXT_CODE);


            DisplayControl.MiddleText = "UID: ";
            // A 32-character identifier is split into eight groups of four, joined by seven
            // hyphens, so it shows as 39 characters after the prefix. An identifier of any other
            // length is appended unchanged.
            if (deviceConfiguration.Device.UniqueDeviceIdentifier.Length == 32)
            {
                DisplayControl.MiddleText += deviceConfiguration.Device.UniqueDeviceIdentifier.Substring(0, 4) + '-';
                DisplayControl.MiddleText += deviceConfiguration.Device.UniqueDeviceIdentifier.Substring(4, 4) + '-';
                DisplayControl.MiddleText += deviceConfiguration.Device.UniqueDeviceIdentifier.Substring(8, 4) + '-';
                DisplayControl.MiddleText += deviceConfiguration.Device.UniqueDeviceIdentifier.Substring(12, 4) + '-';
                DisplayControl.MiddleText += deviceConfiguration.Device.UniqueDeviceIdentifier.Substring(16, 4) + '-';
                DisplayControl.MiddleText += deviceConfiguration.Device.UniqueDeviceIdentifier.Substring(20, 4) + '-';
                DisplayControl.MiddleText += deviceConfiguration.Device.UniqueDeviceIdentifier.Substring(24, 4) + '-';
                DisplayControl.MiddleText += deviceConfiguration.Device.UniqueDeviceIdentifier.Substring(28, 4);
            }
            else
            {
                DisplayControl.MiddleText += deviceConfiguration.Device.UniqueDeviceIdentifier;
            }

            // MainVolumeControl always gets the Device, which the early return has already shown
            // to be non-null.
            MainVolumeControl.Device = deviceConfiguration.Device;
            
            // Both group controls are shown only when there is at least one group.
            // GroupVolumeControl starts on the first group.
            if ((deviceConfiguration.Groups != null) && (deviceConfiguration.Groups.Length > 0))
            {
                GroupVolumeControl.Visibility = Visibility.Visible;
                GroupVolumeControl.OutputChannels = deviceConfiguration.OutputChannels;
                GroupVolumeControl.Groups = deviceConfiguration.Groups;
                GroupVolumeControl.Group = deviceConfiguration.Groups[0];
                
                SubVolumeControl.Visibility = Visibility.Visible;
                SubVolumeControl.Groups = deviceConfiguration.Groups;
            }
            else
            {
                GroupVolumeControl.Visibility = Visibility.Collapsed;
                SubVolumeControl.Visibility = Visibility.Collapsed;
            }

            // The early return has already ruled out a null Sources, so this can only collapse the
            // control when the array is empty.
            if ((deviceConfiguration.Sources != null) && (deviceConfiguration.Sources.Length > 0))
            {
                SourceControl.Visibility = Visibility.Visible;
                SourceControl.Sources = deviceConfiguration.Sources;
                SourceControl.Device = deviceConfiguration.Device;
            }
            else
            {
                SourceControl.Visibility = Visibility.Collapsed;
            }

            // The zone selector is shown only with two or more zones. With exactly one zone it is
            // hidden but still gets the list and CurrentZone 1, so the controls below still read
            // Zones[0].
            if ((deviceConfiguration.Zones != null) && (deviceConfiguration.Zones.Length > 0))
            {
                if (deviceConfiguration.Zones.Length > 1)
                {
                    ZoneControl.Visibility = Visibility.Visible;
                }
                else
                {
                    ZoneControl.Visibility = Visibility.Collapsed;
                }
                ZoneControl.Zones = deviceConfiguration.Zones;
                ZoneControl.CurrentZone = 1;
            }
            else
            {
                ZoneControl.Visibility = Visibility.Collapsed;
            }
            if ((deviceConfiguration.Zones != null) && (deviceConfiguration.Zones.Length > 0))
            {
                // The zone volume control is visible only when there is more than one zone and the
                // selected zone has at least one output channel reference. A single zone collapses
                // it even when it has references, but it still receives the channels and the zone.
                if ((deviceConfiguration.Zones.Length > 1) && (deviceConfiguration.Zones[ZoneControl.CurrentZone - 1].ZoneOutputChannelRefs.Count > 0))
                {
                    ZoneVolumeControl.Visibility = Visibility.Visible;
                }
                else
                {
                    ZoneVolumeControl.Visibility = Visibility.Collapsed;
                }
                ZoneVolumeControl.OutputChannels = deviceConfiguration.OutputChannels;
                ZoneVolumeControl.Zone = deviceConfiguration.Zones[ZoneControl.CurrentZone - 1];
            }
            else
            {
                ZoneVolumeControl.Visibility = Visibility.Collapsed;
            }

            // Memory selection needs at least one memory. It also gets Device, which holds
            // CurrentMemory.
            if ((deviceConfiguration.Memories != null) && (deviceConfiguration.Memories.Length > 0))
            {
                MemoryControl.Visibility = Visibility.Visible;
                MemoryControl.Memories = deviceConfiguration.Memories;
                MemoryControl.Device = deviceConfiguration.Device;
            }
            else
            {
                MemoryControl.Visibility = Visibility.Collapsed;
            }

            // The routing control is made visible and filled here, but the Mixers check below
            // makes the final choice on its visibility. The current source's input channels are
            // cast to CInputChannel[].
            IORoutingControl.Visibility = Visibility.Visible;
            IORoutingControl.InputChannels = (DataModels.CInputChannel[])deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].InputChannels;
            // Advanced mode turns on when an input equalizer list or input delay list has exactly
            // one entry per input channel of the current source and is not empty. Example: with 4
            // input channels, InputEqualizers[1].Count == 4 sets true and stops the loop. A count
            // of 0 never qualifies.
            bool advancedMode = false;
            for (int i = 0; i < deviceConfiguration.InputEqualizers.Length; i++)
            {
                if ((deviceConfiguration.InputEqualizers[i].Count == deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].InputChannels.Length) && (deviceConfiguration.InputEqualizers[i].Count > 0))
                {
                    advancedMode = true;
                    break;
                }
            }

            // This scan runs even when the equalizer scan already found a match. It can only set
            // the flag, never clear it.
            for (int i = 0; i < deviceConfiguration.InputDelays.Length; i++)
            {
                if ((deviceConfiguration.InputDelays[i].Count == deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].InputChannels.Length) && (deviceConfiguration.InputDelays[i].Count > 0))
                {
                    advancedMode = true;
                    break;
                }
            }
            IORoutingControl.CurrentInputsAdvancedSettings = advancedMode;
            IORoutingControl.OutputChannels = deviceConfiguration.OutputChannels;
            IORoutingControl.Sources = deviceConfiguration.Sources;
            IORoutingControl.Zones = deviceConfiguration.Zones;
            IORoutingControl.Groups = deviceConfiguration.Groups;
            // CurrentSource and CurrentMemory come from Device. CurrentZone comes from the
            // selector set above, so it is 1 whenever zones exist.
            IORoutingControl.CurrentSource = deviceConfiguration.Device.CurrentSource;
            IORoutingControl.CurrentMemory = deviceConfiguration.Device.CurrentMemory;
            IORoutingControl.Levels = deviceConfiguration.Levels;
            IORoutingControl.CurrentZone = ZoneControl.CurrentZone;

            // Any non-null Mixers keeps the routing control visible. A null Mixers hides it even
            // though its other data was assigned.
            if (deviceConfiguration.Mixers != null)
            {
                IORoutingControl.Visibility = Visibility.Visible;
                IORoutingControl.Mixers = deviceConfiguration.Mixers;
            }
            else
            {
                IORoutingControl.Visibility = Visibility.Collapsed;
            }

            // The sound system control needs OutputChannels, Groups, Zones, Memories and
            // Crossovers all present. UpdateSoundSystemItems is called after its memories, current
            // memory and current zone have been assigned.
            if ((SoundSystemControl != null) &&
                (deviceConfiguration.OutputChannels != null) &&
                (deviceConfiguration.Groups != null) &&
                (deviceConfiguration.Zones != null) &&
                (deviceConfiguration.Memories != null) &&
                (deviceConfiguration.Crossovers != null))
            {
                SoundSystemControl.Memories = deviceConfiguration.Memories;
                SoundSystemControl.CurrentMemory = deviceConfiguration.Device.CurrentMemory;
                SoundSystemControl.CurrentZone = ZoneControl.CurrentZone;
                UpdateSoundSystemItems();
            }
            else
            {
                SoundSystemControl.Visibility = Visibility.Collapsed;
            }

            // Equalizers only decides visibility. The control is given OutputChannels, not the
            // equalizer data.
            if (deviceConfiguration.Equalizers != null)
            {
                EqualizerControl.OutputChannels = deviceConfiguration.OutputChannels;
                EqualizerControl.Visibility = Visibility.Visible;

            }
            else
            {
                EqualizerControl.Visibility = Visibility.Collapsed;

            }

            // Crossovers likewise only decides visibility, and the control receives
            // OutputChannels.
            if (deviceConfiguration.Crossovers != null)
            {
                CrossoverControl.OutputChannels = deviceConfiguration.OutputChannels;
                CrossoverControl.Visibility = Visibility.Visible;
            }
            else
            {
                CrossoverControl.Visibility = Visibility.Collapsed;
            }

            if (deviceConfiguration.Delays != null)
            {
                DelayControl.Visibility = Visibility.Visible;
                DelayControl.SamplingFrequency = deviceConfiguration.Device.SamplingFrequency;
                // Delays is two-dimensional, and its first index is CurrentMemory - 1. This copies
                // the current memory's row into a one-dimensional array of length GetLength(1).
                // Example: a 3 by 8 array with CurrentMemory 2 yields Delays[1,0] through
                // Delays[1,7], 8 values.
                DelayControl.Delays = Enumerable.Range(0, deviceConfiguration.Delays.GetLength(1)).Select((r) => { return deviceConfiguration.Delays[deviceConfiguration.Device.CurrentMemory - 1, r]; }).ToArray();
                DelayControl.OutputChannels = deviceConfiguration.OutputChannels;
                // The delays follow the zone selected above, when a zone list is present.
                if ((deviceConfiguration.Zones != null) && (deviceConfiguration.Zones.Length > 0))
                {
                    DelayControl.Zone = deviceConfiguration.Zones[ZoneControl.CurrentZone - 1];
                }
                DelayControl.Groups = deviceConfiguration.Groups;
            }
            else
            {
                DelayControl.Visibility = Visibility.Collapsed;
            }

            // User tuning is shown whenever the section exists, and the control gets the whole
            // object.
            if (deviceConfiguration.UserTuning != null)
            {
                UserTuningControl.Visibility = Visibility.Visible;
                UserTuningControl.UserTuning = deviceConfiguration.UserTuning;
            }
            else
            {
                UserTuningControl.Visibility = Visibility.Collapsed;
            }

            // The graph always gets OutputChannels, whether or not it ends up visible.
            GraphControl.OutputChannels = deviceConfiguration.OutputChannels;
            // The graph follows the zone selected above, and is given a zone only when a zone
            // list is present.
            if ((deviceConfiguration.Zones != null) && (deviceConfiguration.Zones.Length > 0))
            {
                GraphControl.Zone = deviceConfiguration.Zones[ZoneControl.CurrentZone - 1];
            }

            // The monitor toggle appears only when an audio device configuration exists and has a
            // monitor.
            if (this.audioDeviceConfiguration != null)
            {
                if (this.audioDeviceConfiguration.AudioDeviceMonitor != null)
                {
                    MonitorToggleButton.Visibility = Visibility.Visible;
                }
                else
                {
                    MonitorToggleButton.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                MonitorToggleButton.Visibility = Visibility.Collapsed;
            }

            // The monitor and the graph take turns: exactly one is visible. The monitor shows only
            // when it is available and the toggle is checked, and otherwise the graph shows.
            // IsChecked is a nullable bool, so comparing with true treats an indeterminate state
            // as unchecked.
            if ((MonitorControl != null) && (this.audioDeviceConfiguration != null) && (this.audioDeviceConfiguration.AudioDeviceMonitor != null) && (MonitorToggleButton.IsChecked == true))
            {
                MonitorControl.Visibility = Visibility.Visible;
                GraphControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                MonitorControl.Visibility = Visibility.Collapsed;
                GraphControl.Visibility = Visibility.Visible;
            }


            // The triggers button needs at least one trigger.
            if ((deviceConfiguration.Triggers != null) && (deviceConfiguration.Triggers.Length > 0))
            {
                TriggersButton.Visibility = Visibility.Visible;
            }
            else
            {
                TriggersButton.Visibility = Visibility.Collapsed;
            }


            // The feature menu item needs at least one feature.
            if ((deviceConfiguration.Features != null) && (deviceConfiguration.Features.Length > 0))
            {
                FeatureMenuItem.Visibility = Visibility.Visible;
            }
            else
            {
                FeatureMenuItem.Visibility = Visibility.Collapsed;
            }


            // The wizard menu item needs at least one wizard.
            if ((deviceConfiguration.Wizards != null) && (deviceConfiguration.Wizards.Length > 0))
            {
                WizardMenuItem.Visibility = Visibility.Visible;
            }
            else
            {
                WizardMenuItem.Visibility = Visibility.Collapsed;
            }

            // The template button is shown every time the layout gets past the early returns.
            TemplateButton.Visibility = Visibility.Visible;

            // Programming the device is enabled only when the device is both online and connected.
            ProgramDeviceButton.IsEnabled = (IsOnlineDevice == true) && (IsDeviceConnected == true);

            // Setting ShowOnDisabled lets these buttons show their tooltips while disabled. For
            // example, ProgramDeviceButton still shows its tooltip when the device is offline or
            // disconnected.
            ToolTipService.SetShowOnDisabled(ProjectOpenButton, true);
            ToolTipService.SetShowOnDisabled(ProjectSaveAsButton, true);
            ToolTipService.SetShowOnDisabled(ProgramDeviceButton, true);
            ToolTipService.SetShowOnDisabled(ReportButton, true);
            ToolTipService.SetShowOnDisabled(TriggersButton, true);
            ToolTipService.SetShowOnDisabled(FeatureMenuItem, true);
            ToolTipService.SetShowOnDisabled(WizardMenuItem, true);
            ToolTipService.SetShowOnDisabled(MonitorToggleButton, true);
            ToolTipService.SetShowOnDisabled(SettingsButton, true);
            ToolTipService.SetShowOnDisabled(HelpButton, true);
            ToolTipService.SetShowOnDisabled(InfoButton, true);
        }
        #endregion
    }
}
