/*
 * Handles the main window's side of device work: it forwards edit commands to the device link,
 * reloads the whole editor from a template or from the configuration wizard, builds the wizard
 * menu, and reacts to callbacks from the device layer. The Command_* handlers each pass one
 * command's arguments to linkProtocol and return its integer status code. Both configuration
 * loaders follow the same order: check compatibility, tear down with Destroyer, load the new
 * model, rebuild layout, commands and events, restore the selected zone and output channel, then
 * upload if a device is connected. The device-callback methods wrap their work in
 * Dispatcher.Invoke so that callers on other threads can update the UI. linkProtocol,
 * deviceConfiguration, dialogBase, wizardWindow and IsDeviceConnected are shared across these
 * paths, and CommunicationError replaces linkProtocol entirely when it reconnects.
 */
using Controls;
using DataModels;
using DeviceData;
using Interfaces;
using Link;
using Microsoft.Win32;
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UsbLink;
using Culture;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Timers;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.ServiceProcess;
using static DataModels.VolumeHelper;
using System.Windows.Threading;
using System.ServiceModel.Discovery;
using Controls.Wizard;
using System.Windows.Forms;
using System.Text;

namespace bitComposer
{
    public partial class MainWindow : Window, IDestroyer
    {
        #region ICommandRequest methods

        /* GLOBAL */

        int Command_MemoryIsEnabledChanged(CommandRequest.CommandArgsMemoryIsEnabled parameters)
        {
            // Passes the memory reference and enabled flag straight to linkProtocol and returns
            // its status code unchanged; callers compare it with ReturnValue.RETURN_OK.
            // linkProtocol is dereferenced without a check, and CommunicationError sets it to null
            // while it reconnects.
            return linkProtocol.SetMemoryIsEnabled(parameters.MemoryRef, parameters.IsEnabled);
        }

        int Command_MemorySourceChanged(CommandRequest.CommandArgsMemorySource parameters)
        {
            // Sends the whole SourceRefs collection for one memory in a single call, rather than
            // one call per source.
            return linkProtocol.SetMemorySources(parameters.MemoryRef, parameters.SourceRefs);
        }

        int Command_UserTuningTagChanged(CommandRequest.CommandArgsUserTuningTag parameters)
        {
            // The tag length travels as its own argument next to the tag, so the two must agree
            // when the arguments are built.
            return linkProtocol.SetUserTuningTag(parameters.TagLength, parameters.Tag);
        }

        int Command_UserTuningSectionChanged(CommandRequest.CommandArgsUserTuningSection parameters)
        {
            // The sections object is passed as built by the caller; this handler does no
            // validation of its own.
            return linkProtocol.SetUserTuningSection(parameters.Sections);
        }

        int Command_UserTuningTypeChanged(CommandRequest.CommandArgsUserTuningType parameters)
        {
            return linkProtocol.SetUserTuningType(parameters.Type);
        }

        int Command_UserTuningBypassRestoreChanged(CommandRequest.CommandArgsUserTuningBypassRestore parameters)
        {
            return linkProtocol.SetUserTuningBypassRestore(parameters.BypassRestore);
        }

        int Command_UserTuningIsEnabled(CommandRequest.CommandArgsUserTuningIsEnabled parameters)
        {
            return linkProtocol.SetUserTuningEnabled(parameters.IsEnabled);
        }

        /* AUDIO DEVICE CONFIGURATION */

        int Command_AudioDeviceMonitorProbeChanged(CommandRequest.CommandArgsAudioDeviceMonitorProbe parameters)
        {
            // One call carries the monitor channel id, the send count and the sends together, so
            // the count should match the sends it describes.
            return linkProtocol.SetAudioDeviceMonitorProbe(parameters.MonitorChannelId, parameters.SendCount, parameters.Sends);
        }

        /* DYNAMIC PROCESSORS */

        int Command_FeatureFieldChanged(CommandRequest.CommandArgsFeatureSetField parameters)
        {
            // Writes DataLength bytes of Data at Offset inside the feature's block, where
            // Command_FeatureDataChanged instead sends the feature's data as a whole.
            return linkProtocol.SetFeatureField(parameters.FeatureKey, parameters.Offset, parameters.DataLength, parameters.Data);
        }

        int Command_FeatureDataChanged(CommandRequest.CommandArgsFeatureSetData parameters)
        {
            return linkProtocol.SetFeatureData(parameters.FeatureKey, parameters.DataLength, parameters.Data);
        }

        int Command_TriggerDataChanged(CommandRequest.CommandArgsTriggerSetData parameters)
        {
            // All trigger settings, including the action parameter and its length and the release
            // time in milliseconds, go out in one call.
            return linkProtocol.SetTriggerData(parameters.TriggerKey, parameters.DataLength, parameters.Action, parameters.ActionParameterLength, parameters.ActionParameter, parameters.ReleaseTimeInMs);
        }

        int Command_TriggerIsEnabledChanged(CommandRequest.CommandArgsTriggerIsEnabled parameters)
        {
            // Only the enabled flag for the keyed trigger is changed; its data is left as set by
            // Command_TriggerDataChanged.
            return linkProtocol.SetTriggerIsEnabled(parameters.TriggerKey, parameters.IsEnabled);
        }

        #endregion

        #region Menù

        void ConfigFromTemplate_Click(Window owner)
        {
            // The panel is stored in a field because ConfigFromTemplateMenuItem_LoadConfig later
            // reads its DeviceConfigurationSelected. It is given the current device's ProductCode
            // and the active language pack.
            configFromTemplatePanel = new ConfigFromTemplatePanel
            {
                Style = (Style)FindResource("Qualenia.ConfigFromTemplatePanelStyle"),
                ProductCode = this.deviceConfiguration.Device.ProductCode,
                LanguagePack = cultureManager.LanguagePack
            };
            // While the panel runs a task, the window is marked busy through SetBusy and SetIdle,
            // driven by the panel's own TaskStarting and TaskEnding events.
            configFromTemplatePanel.TaskStarting += (ls, le) =>
            {
                SetBusy();
            };
            configFromTemplatePanel.TaskEnding += (ls, le) =>
            {
                SetIdle();
            };
            // Choosing a template loads it at once and closes the dialog. The OK button reaches
            // the same loader through OkEvent, so both routes share one code path.
            configFromTemplatePanel.TemplateSelected += (ls, le) =>
            {
                ConfigFromTemplateMenuItem_LoadConfig();
                this.dialogBase.Close();
            };
            // Also stored in a field. SetDownloadFromDeviceLayout enables and disables this dialog
            // while a download runs, and the TemplateSelected handler closes it.
            dialogBase = new DialogBase
            {
                Owner = owner,
                Width = 480,
                Height = 640,
                Autosize = DialogBase.AutosizeType.None,
                Title = Culture.CultureManager.GetString(cultureManager.LanguagePack, "35.0"),
                DialogBaseButtonsText = Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = false,
                DialogContent = this.configFromTemplatePanel
            };
            dialogBase.OkEvent += (ls, le) =>
            {
                ConfigFromTemplateMenuItem_LoadConfig();
            };
            // Modal, so this method returns only after the dialog closes.
            dialogBase.ShowDialog();
        }

        void ConfigFromTemplateMenuItem_LoadConfig()
        {
            int rValue;
            string sValue;

            // Returns quietly when no template is selected, for example when OK is pressed with
            // nothing picked.
            if (configFromTemplatePanel.DeviceConfigurationSelected == null) return;
            // When IsConfigurationSaved returns false, the load is dropped before anything is torn
            // down.
            if (!IsConfigurationSaved()) return;           

            // Only a SYSTEM_ERROR result shows the mismatch text to the user. Any other result
            // that is not RETURN_OK returns without a message and leaves the current configuration
            // in place.
            rValue = CheckConfigDeviceCompatibility(out sValue, configFromTemplatePanel.DeviceConfigurationSelected, false);
            if (rValue != (int)ReturnValue.RETURN_OK)
            {
                if (rValue == (int)ReturnValue.SYSTEM_ERROR)
                {
                    ConfigurationMismatch(sValue);
                }
                return;
            }
            SetBusy();

            // The zone index and output channel index are read before Destroyer runs, so the
            // user's selection survives the rebuild.
            byte savedIndex = ZoneControl.CurrentZone;
            byte savedOutputChannelIndex = IORoutingControl.CurrentOutputChannel;

            // Unchecking the graph resize toggle leaves the output reduced view before the layout
            // is torn down and rebuilt.
            if (OutputPanel.IsOutputReducedView)
            {
                GraphControl.PART_GraphResizeToggleButton.IsChecked = false;
            }

            // Destroyer must run before LoadNewDeviceConfiguration, so the old layout and events
            // are released before the new model replaces them.
            Destroyer();
            LoadNewDeviceConfiguration(configFromTemplatePanel.DeviceConfigurationSelected);

            // These refreshes run against the newly loaded model before the layout is recreated.
            EvaluateFrequencyResponse();
            IORoutingControl.OutputRefresh();
            IORoutingControl.MixerRefresh();

            // The rebuild order is fixed: layout, then layout events, then commands, then enabling
            // commands, then data events, then the graph. Later steps use what earlier ones
            // create.
            CreateLayout();
            CreateLayoutEvents();
            CreateCommands();
            EnableCommands();
            CreateOnDataEvents();
            UpdateGraph();
            UpdateGraphSettings();

            // Restores the saved indices. If the new configuration has fewer zones or output
            // channels, how the controls handle an index past the end is up to ZoneControl and
            // IORoutingControl.
            ZoneControl.CurrentZone = savedIndex;
            IORoutingControl.CurrentOutputChannel = savedOutputChannelIndex;
            RefreshOutputChannelSelected();
            IORoutingControl.RefreshOutputChannelsLink();

            // Validation runs on the fully rebuilt model, before the status bar is updated.
            DataValidator();

            UpdateMainStatusBarState();

            // The loaded template counts as an unsaved change and as not finalized.
            // IsConfigurationSaved will then ask the user before the next load.
            IsModified = true;
            IsDeviceFinalized = false;
            isCurrentDeviceConfigModified = true;
            SetIdle();
            // With a live device, the new configuration is pushed at once, so the device matches
            // the editor.
            if (IsDeviceConnected)
            {
                UploadToDevice();
            }
        }

        void ConfigurationWizard_Selected(Window owner)
        {
            // The monitor toggle is switched off first, so it stays off even when the
            // unsaved-configuration check below cancels the wizard.
            if (MonitorToggleButton.IsChecked.Value)
            {
                MonitorToggleButton.IsChecked = false;
            }

            if (!IsConfigurationSaved()) return;

            // The wizard gets the live linkProtocol and both configuration objects, so it can talk
            // to the device while it runs. Language and unit settings come from cultureManager.
            wizardWindow = new WizardWindow(linkProtocol, deviceConfiguration, audioDeviceConfiguration)
            {
                Owner = Window.GetWindow(this),
                LanguagePack = this.cultureManager.LanguagePack,
                LanguageCode = this.cultureManager.LanguageCode,
                IsUnitOfMeaseureInInch = this.cultureManager.IsUnitOfMeaseureInInch
            };
            // The result is handled in WizardWindow_Closed. That handler runs before ShowDialog
            // returns, because Closed is raised while the modal window shuts.
            wizardWindow.Closed += WizardWindow_Closed;
            wizardWindow.ShowDialog();
        }

        private void WizardWindow_Closed(object sender, EventArgs e)
        {
            // Re-enables and refocuses the main window whatever the wizard's outcome.
            IsEnabled = true;
            Focus();
            if (wizardWindow != null)
            {
                // WizardCompleted loads the wizard's configuration. Every other result takes the
                // else branch and resends the existing input settings to the device.
                if (wizardWindow.TheWizardResult == WizardResult.WizardCompleted)
                {
                    ConfigFromConfigurationWizard_LoadConfig();
                    // The master volume is set to the byte for -24 dB in the model and then sent
                    // to the device. FromdBToByte maps the decibel value to the device's byte
                    // scale.
                    deviceConfiguration.Device.Volume = DataModels.VolumeHelper.FromdBToByte(-24.0f);
                    // Reset Master Volume in Control Panel
                    CommandRequest.CommandArgsVolume parameters = new CommandRequest.CommandArgsVolume
                    {
                        Volume = DataModels.VolumeHelper.FromdBToByte(-24.0f),
                    };
                    // The volume command is sent only when CommandRequest_CanExecute allows it.
                    // Otherwise only the model value changes.
                    if (CommandRequest_CanExecute(null))
                    {
                        if (Command_VolumeChanged(parameters) != (int)ReturnValue.RETURN_OK)
                        {
                        }
                    }
                }
                else // WizardResult.WizardCanceled
                {
                    // per tutti i source abilitati ed input channels abilitati
                    // metti il valore della sensibilita' in tutti gli input channels
                    for (int z = 0; z < deviceConfiguration.Sources.Length; z++)
                    {
                        // se source e' abilitato...
                        if (deviceConfiguration.Sources[z].IsEnabled != CSource.SOURCE_DISABLED && deviceConfiguration.Sources[z].IsEnabled != CSource.SOURCE_ALWAYS_DISABLED)
                        {
                            // Only input channels that are neither disabled nor always disabled,
                            // on sources that pass the same test, get their sensitivity resent.
                            for (int j = 0; j < deviceConfiguration.Sources[z].InputChannels.Length; j++)
                            {
                                if (deviceConfiguration.Sources[z].InputChannels[j].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED && deviceConfiguration.Sources[z].InputChannels[j].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED)
                                {
                                    // Channels with a null or empty SensitivityScale are skipped,
                                    // and so are channels whose Sensitivity equals 255. The ?? 0
                                    // treats a missing scale the same as an empty one.
                                    if ((deviceConfiguration.Sources[z].InputChannels[j].SensitivityScale?.Length ?? 0) == 0 || deviceConfiguration.Sources[z].InputChannels[j].Sensitivity == 255)
                                    {
                                        continue;
                                    }

                                    // The source and channel keys come from the model entries, not
                                    // from the loop indices z and j.
                                    CommandRequest.CommandArgsInputChannelSensitivity parameters = new CommandRequest.CommandArgsInputChannelSensitivity
                                    {
                                        SourceRef = deviceConfiguration.Sources[z].Key,
                                        InputChannelRef = deviceConfiguration.Sources[z].InputChannels[j].Key,
                                        Sensitivity = deviceConfiguration.Sources[z].InputChannels[j].Sensitivity
                                    };
                                    if (CommandRequest_CanExecute(null))
                                    {
                                        Command_InputChannelSensitivityChanged(parameters);
                                        // Blocks the UI thread for WAIT_DELAY_COMMAND_INMS after
                                        // each command, so commands go out spaced by that
                                        // interval. The total pause grows with the number of
                                        // channels; for example, 6 qualifying channels wait six
                                        // times that delay.
                                        System.Threading.Thread.Sleep((int)WAIT_DELAY_COMMAND_INMS);
                                    }
                                }
                            }
                        }
                    }

                    // per tutti i source abilitati e input channels abilitati
                    // metti il valore del delay di tutti gli input channels
                    for (int z = 0; z < deviceConfiguration.Sources.Length; z++)
                    {
                        // se source e' abilitato...
                        if (deviceConfiguration.Sources[z].IsEnabled != CSource.SOURCE_DISABLED && deviceConfiguration.Sources[z].IsEnabled != CSource.SOURCE_ALWAYS_DISABLED)
                        {
                            // Sync input delays
                            if (z < deviceConfiguration.InputDelays.Length)
                            {
                                // The bound check on InputDelays above, and the one on
                                // InputEqualizers below, keep a source index past the end of those
                                // arrays from throwing. Each entry carries its own SourceRef and
                                // InputChannelRef, which are sent as stored.
                                for (int k = 0; k < deviceConfiguration.InputDelays[z].Count; k++)
                                {
                                    CommandRequest.CommandArgsInputDelayInSample parameters = new CommandRequest.CommandArgsInputDelayInSample
                                    {
                                        SourceRef = deviceConfiguration.InputDelays[z][k].SourceRef,
                                        InputChannelRef = deviceConfiguration.InputDelays[z][k].InputChannelRef,
                                        InputDelayInSamples = deviceConfiguration.InputDelays[z][k].DelayInSamples
                                    };
                                    if (CommandRequest_CanExecute(null))
                                    {
                                        // Delays are sent in samples, one command per stored
                                        // entry, each followed by the same fixed pause.
                                        Command_InputDelayInSample(parameters);
                                        System.Threading.Thread.Sleep((int)WAIT_DELAY_COMMAND_INMS);
                                    }
                                }
                            }

                            // Sync input equalizers
                            if (z < deviceConfiguration.InputEqualizers.Length)
                            {
                                for (int k = 0; k < deviceConfiguration.InputEqualizers[z].Count; k++)
                                {
                                    // The equalizer sections for each entry are sent whole, after
                                    // that source's delays.
                                    CommandRequest.CommandArgsInputEqualizerSection parameters = new CommandRequest.CommandArgsInputEqualizerSection
                                    {
                                        SourceRef = deviceConfiguration.InputEqualizers[z][k].SourceRef,
                                        InputChannelRef = deviceConfiguration.InputEqualizers[z][k].InputChannelRef,
                                        Sections = deviceConfiguration.InputEqualizers[z][k].Sections
                                    };
                                    if (CommandRequest_CanExecute(null))
                                    {
                                        Command_InputEqualizerSectionChanged(parameters);
                                        System.Threading.Thread.Sleep((int)WAIT_DELAY_COMMAND_INMS);
                                    }
                                }
                            }
                        }
                    }

                    // mute 0 in uscita
                    CommandRequest.CommandArgsMute argsMute = new CommandRequest.CommandArgsMute
                    {
                        Mute = 0
                    };
                    // The unmute command goes out last, after all sensitivity, delay and equalizer
                    // values have been resent.
                    if (CommandRequest_CanExecute(null))
                    {
                        Command_SetMute(argsMute);
                    }
                }
                if (MainVolumeControl != null)
                {
                    // For both wizard outcomes, the volume panel's mute indicator is reset to not
                    // muted, even if no command reached the device.
                    MainVolumeControl.MuteDevice = (int)MainVolumePanel.MuteStates.MUTESTATE_FALSE;
                }
            }
        }

        void ConfigFromConfigurationWizard_LoadConfig()
        {
            int rValue;
            string sValue;

            // Returns quietly when the wizard produced no configuration.
            if (wizardWindow.DeviceConfiguration == null) return;

            // Same compatibility handling as the template loader. There is no IsConfigurationSaved
            // check here, because ConfigurationWizard_Selected already asked before opening the
            // wizard.
            rValue = CheckConfigDeviceCompatibility(out sValue, wizardWindow.DeviceConfiguration, false);
            if (rValue != (int)ReturnValue.RETURN_OK)
            {
                if (rValue == (int)ReturnValue.SYSTEM_ERROR)
                {
                    ConfigurationMismatch(sValue);
                }
                return;
            }
            // From here on the steps match the template loader.
            SetBusy();

            byte savedIndex = ZoneControl.CurrentZone;
            byte savedOutputChannelIndex = IORoutingControl.CurrentOutputChannel;

            if (OutputPanel.IsOutputReducedView)
            {
                GraphControl.PART_GraphResizeToggleButton.IsChecked = false;
            }

            Destroyer();
            LoadNewDeviceConfiguration(wizardWindow.DeviceConfiguration);

            EvaluateFrequencyResponse();
            // Unlike the template path, this one also refreshes the source control, the input
            // routing and the delay control, since a wizard configuration can change sources and
            // inputs.
            SourceControl.Refresh();
            IORoutingControl.InputRefresh();
            IORoutingControl.OutputRefresh();
            IORoutingControl.MixerRefresh();
            DelayControl.Refresh();

            CreateLayout();
            CreateLayoutEvents();
            CreateCommands();
            EnableCommands();
            CreateOnDataEvents();
            UpdateGraph();
            UpdateGraphSettings();

            ZoneControl.CurrentZone = savedIndex;
            IORoutingControl.CurrentOutputChannel = savedOutputChannelIndex;
            RefreshOutputChannelSelected();
            IORoutingControl.RefreshOutputChannelsLink();

            DataValidator();

            UpdateMainStatusBarState();

            // The wizard result is marked unsaved and not finalized, and it is uploaded when a
            // device is connected.
            IsModified = true;
            IsDeviceFinalized = false;
            isCurrentDeviceConfigModified = true;
            SetIdle();
            if (IsDeviceConnected)
            {
                UploadToDevice();
            }
        }

        void CreateWizardElements()
        {
            // Without a loaded configuration the wizard menu is left as it was.
            if (deviceConfiguration == null) return;
            if (WizardMenuItem != null)
            {
                if (deviceConfiguration.Wizards != null)
                {
                    // The menu is cleared and rebuilt from deviceConfiguration.Wizards on every
                    // call, so calling this again after loading a new configuration replaces the
                    // old items.
                    WizardMenuItem.Items.Clear();
                    string headerText;
                    string subHeaderText;
                    System.Windows.Controls.Image iconImage = new System.Windows.Controls.Image();
                    for (int i = 0; i < deviceConfiguration.Wizards.Length; i++)
                    {
                        // Only the SETUP_01 wizard gets localized header text and an icon. Any
                        // other id gets an item whose header is just a line break.
                        if (deviceConfiguration.Wizards[i].Id == (int)CWizard.WizardIds.SETUP_01)
                        {
                            headerText = Culture.CultureManager.GetString(cultureManager.LanguagePack, $"wiz.2.{(int)CWizard.WizardIds.SETUP_01}.0");
                            subHeaderText = Culture.CultureManager.GetString(cultureManager.LanguagePack, $"wiz.2.{(int)CWizard.WizardIds.SETUP_01}.1");
                            // get the icon
                            iconImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Wizards/ConfigurationWizard.png"));
                        }
                        else
                        {
                            headerText = String.Empty;
                            subHeaderText = String.Empty;
                        }
                        System.Windows.Controls.MenuItem menu = new System.Windows.Controls.MenuItem
                        {
                            Tag = deviceConfiguration.Wizards[i].Id,
                            Header = $"{headerText}\n{subHeaderText}",
                            Icon = iconImage,
                            Style = (Style)this.TryFindResource("Qualenia.MenuItemTemplateStyle")
                        };
                        menu.Click += WizardMenuItem_Click;
                        WizardMenuItem.Items.Add(menu);
                    }
                }
            }
        }

        private void WizardMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Tag is converted to a byte and compared with SETUP_01. Clicks on items with any
            // other id do nothing.
            if (sender is System.Windows.Controls.MenuItem && Convert.ToByte(((System.Windows.Controls.MenuItem)sender).Tag) == (int)CWizard.WizardIds.SETUP_01)
            {
                ConfigurationWizard_Selected(this);
            }
        }
        #endregion

        #region Events from device

        public void CommunicationError()
        {
            // Invoke runs the body on the UI thread and waits for it to finish, so a device thread
            // that calls this blocks until the user has dealt with the error dialog. Called from
            // the UI thread itself, as the retries below do, the body runs inline and nests.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Close every owned DialogBase window.
                foreach (DialogBase dialogBase in OwnedWindows.OfType<DialogBase>().ToList())
                {
                    // Close the current DialogBase
                    dialogBase.Close();
                }

                #region Reset local Audio Device Configuration               

                // The connection flag is cleared first. The retry branches below set it back to
                // true only after a device opens and passes the compatibility check.
                IsDeviceConnected = false;
                string deviceConnection = string.Empty;
                bool isUsbDeviceConnected = false;
                bool isSerialDeviceConnected = false;
                bool isNetworkDeviceConnected = false;

                #endregion

                // Stops the ping and auto-snapshot timers so that neither runs against the broken
                // link while the user chooses what to do.
                StopPingTimer();
                StopAutoSnapshotTimer();

                #region Reset linkProtocol and its DeviceLink

                // The transport type is captured as text before the old protocol is closed,
                // disposed and dropped, because that text is all that is left to pick the new link
                // type.
                if (linkProtocol != null)
                {
                    deviceConnection = linkProtocol.Connection.ToString();
                    linkProtocol.Connection.CloseDevice();
                    linkProtocol.Dispose();
                    linkProtocol = null;
                }

                // Detects the transport by substring, testing in the order Usb, Serial, Network.
                // If linkProtocol was already null, deviceConnection stays empty and all three
                // flags stay false.
                if (deviceConnection.Contains("Usb")) isUsbDeviceConnected = true;
                else if (deviceConnection.Contains("Serial")) isSerialDeviceConnected = true;
                else if (deviceConnection.Contains("Network")) isNetworkDeviceConnected = true;

                DeviceLink dl = null;

                #endregion

                if (MainVolumeControl != null)
                {
                    MainVolumeControl.MuteDevice = (int)MainVolumePanel.MuteStates.MUTESTATE_FALSE;
                }

                // Show LinkErrorDialog
                LinkErrorDialog LinkError = new LinkErrorDialog
                {
                    LanguagePack = cultureManager.LanguagePack,
                    Owner = this,
                };
                // Modal. LinkError.ReturnValue records the user's choice: 1 saves and restarts, 2
                // reconnects and downloads, 3 reconnects and uploads, 4 restarts without saving.
                // Any other value skips the switch.
                LinkError.ShowDialog();

                // The close button stays disabled until the chosen recovery has finished, and is
                // re-enabled near the end of this method.
                DisableMainWindowCloseButton();

                SetBusy();
                // Holds the UI thread for three seconds between SetBusy and SetIdle, before any
                // recovery starts.
                System.Threading.Thread.Sleep(3000);
                SetIdle();

                switch (LinkError.ReturnValue)
                {
                    case 1: // Save
                        {
                            Console.WriteLine("Save");
                            string fileNameDeviceConfiguration;
                            // The save dialog opens on the current file name. Cancelling it shows
                            // the error dialog again through a nested call instead of leaving the
                            // window with no link.
                            if (ShowSaveFileDialog(out fileNameDeviceConfiguration, this.fileNameDeviceConfiguration) == System.Windows.Forms.DialogResult.OK)
                            {
                                // The chosen name is stored first, so SaveDeviceConfiguration and
                                // UpdateTitle use it before the application restarts.
                                this.fileNameDeviceConfiguration = fileNameDeviceConfiguration;
                                SaveDeviceConfiguration();
                                UpdateTitle();
                                ((App)System.Windows.Application.Current).RestartApplication();
                            }
                            else
                            {
                                // Ripeti la finestra 
                                CommunicationError();
                            }
                            break;
                        }
                    case 2:
                        {
                            Console.WriteLine("Download");
                            // IsOnlineDevice chooses between reopening a real transport and using
                            // the offline link. The transport flags from before decide which real
                            // link is created.
                            if (IsOnlineDevice)
                            {
                                if (isUsbDeviceConnected)
                                {
                                    dl = new UsbDeviceLink();
                                }
                                else if (isSerialDeviceConnected)
                                {
                                    dl = new SerialDeviceLink();
                                }
                                else if (isNetworkDeviceConnected)
                                {
                                    dl = new NetworkDeviceLink();
                                }

                                linkProtocol = new LinkProtocol(dl);
                                try
                                {
                                    DeviceReport[] devices = null;
                                    DeviceManifest[] availableDevices = null;
                                    RemoteDeviceReport[] remoteDevices = null;
                                    if (isUsbDeviceConnected)
                                    {
                                        // USB discovery returns reports that are turned into
                                        // DeviceInfo objects. Only a device whose
                                        // UniqueDeviceIdentifier, with trailing NUL characters
                                        // trimmed, equals the one in the configuration is opened.
                                        devices = UsbLink.UsbHidLink.GetAvailableDeviceList(new ByteArray(DeviceInfo.Query), UsbDeviceLink.TELRETOR_VID);
                                    }
                                    else if (isSerialDeviceConnected)
                                    {
                                        // Serial discovery takes the fixed port settings from
                                        // SerialDeviceLink. Unlike USB, the serial and network
                                        // lists are not filtered by identifier; the first device
                                        // that opens and passes the compatibility check is used.
                                        availableDevices = SerialLink.GetAvailableDeviceList(DeviceInfo.Query, DeviceInfo.ManifestSize, SerialDeviceLink.BAUDRATE, SerialDeviceLink.DATABITS, SerialDeviceLink.PARITY, SerialDeviceLink.STOPBITS, SerialDeviceLink.HANDSHAKE, SerialDeviceLink.ENCODING);
                                    }
                                    else if (isNetworkDeviceConnected)
                                    {
                                        // Network discovery takes the query and a second argument
                                        // of 50, and returns remote reports that are opened below
                                        // by a combined address.
                                        remoteDevices = NetworkDeviceLink.GetAvailableDeviceList(new SmartByteArray(DeviceInfo.Query), 50);
                                    }

                                    // At most one of the three lists is filled, because only one
                                    // transport flag can be true. The empty-list case falls to the
                                    // final else, which retries.
                                    if (devices != null && devices.Length >= 1)
                                    {
                                        foreach (DeviceReport device in devices)
                                        {
                                            DeviceInfo deviceInfo = new DeviceInfo(device.deviceAddress, device.reportData.GetArray());
                                            string sValue;
                                            if (deviceInfo.UniqueDeviceIdentifier.Trim('\0').Equals(this.deviceConfiguration.Device.UniqueDeviceIdentifier))
                                            {
                                                // Opens with both the address and the identifier. A
                                                // failure here moves on to the next report.
                                                if (linkProtocol.Connection.OpenDevice(deviceInfo.Address, deviceInfo.UniqueDeviceIdentifier) == (int)ReturnValue.RETURN_OK)
                                                {
                                                    // The compatibility check runs against the
                                                    // configuration already in the editor, with true as
                                                    // the third argument. The template and wizard
                                                    // loaders pass false.
                                                    if (CheckConfigDeviceCompatibility(out sValue, this.deviceConfiguration, true) == (int)ReturnValue.RETURN_OK)
                                                    {
                                                        // Downloads the device's state into the editor, then
                                                        // restarts pinging, then marks the link as up. The
                                                        // break keeps the first matching device.
                                                        DownloadFromDevice();
                                                        StartPingTimer();
                                                        IsDeviceConnected = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        // When no device matched, the error dialog is shown again
                                        // by a nested call on the UI thread. Once that call
                                        // returns, this outer call still runs its own closing
                                        // steps.
                                        if (!IsDeviceConnected)
                                        {
                                            // Ripeti la finestra 
                                            CommunicationError();
                                        }
                                    }
                                    else if (availableDevices != null && availableDevices.Length >= 1)
                                    {
                                        foreach (DeviceManifest availableDevice in availableDevices)
                                        {
                                            string sValue;
                                            if (linkProtocol.Connection.OpenDevice(availableDevice.DeviceAddress) == (int)ReturnValue.RETURN_OK)
                                            {
                                                if (CheckConfigDeviceCompatibility(out sValue, this.deviceConfiguration, true) == (int)ReturnValue.RETURN_OK)
                                                {
                                                    DownloadFromDevice();
                                                    StartPingTimer();
                                                    IsDeviceConnected = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!IsDeviceConnected)
                                        {
                                            // Ripeti la finestra 
                                            CommunicationError();
                                        }
                                    }
                                    else if (remoteDevices != null && remoteDevices.Length >= 1)
                                    {
                                        foreach (RemoteDeviceReport device in remoteDevices)
                                        {
                                            string sValue;
                                            // The network address is the local address and the
                                            // device address joined with "|". A null LocalAddress
                                            // gives an empty part before the separator.
                                            if (linkProtocol.Connection.OpenDevice(device.LocalAddress?.ToString() + "|" + device.Device.GetAddress()) == (int)ReturnValue.RETURN_OK)
                                            {
                                                if (CheckConfigDeviceCompatibility(out sValue, this.deviceConfiguration, true) == (int)ReturnValue.RETURN_OK)
                                                {
                                                    DownloadFromDevice();
                                                    StartPingTimer();
                                                    IsDeviceConnected = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!IsDeviceConnected)
                                        {
                                            // Ripeti la finestra 
                                            CommunicationError();
                                        }
                                    }
                                    else
                                    {
                                        // Ripeti la finestra 
                                        CommunicationError();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Ripeti la finestra 
                                    Console.WriteLine(ex.Message);
                                    CommunicationError();
                                }
                            }
                            else
                            {
                                // Offline mode reconnects through OfflineDeviceLink. Its device
                                // list is walked with the same open, check, download sequence as
                                // the online paths.
                                dl = new OfflineDeviceLink();
                                linkProtocol = new LinkProtocol(dl);
                                try
                                {
                                    DeviceReport[] devices;
                                    devices = OfflineDeviceLink.GetAvailableDeviceList();
                                    if (devices != null && devices.Length >= 1)
                                    {
                                        foreach (DeviceReport device in devices)
                                        {
                                            string sValue;
                                            if (linkProtocol.Connection.OpenDevice(device.deviceAddress) == (int)ReturnValue.RETURN_OK)
                                            {
                                                if (CheckConfigDeviceCompatibility(out sValue, this.deviceConfiguration, true) == (int)ReturnValue.RETURN_OK)
                                                {
                                                    DownloadFromDevice();
                                                    StartPingTimer();
                                                    IsDeviceConnected = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!IsDeviceConnected)
                                        {
                                            // Ripeti la finestra 
                                            CommunicationError();
                                        }
                                    }
                                    else
                                    {
                                        // Ripeti la finestra 
                                        CommunicationError();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Ripeti la finestra 
                                    Console.WriteLine(ex.Message);
                                    CommunicationError();
                                }
                            }
                            break;
                        }
                    case 3:
                        {
                            // The upload branch mirrors the download branch. The differences are
                            // that the link delay is taken from the configuration, and the
                            // editor's data is pushed to the device instead of read from it.
                            Console.WriteLine("Upload");
                            if (IsOnlineDevice)
                            {
                                if (isUsbDeviceConnected)
                                {
                                    dl = new UsbDeviceLink();
                                }
                                else if (isSerialDeviceConnected)
                                {
                                    dl = new SerialDeviceLink();
                                }
                                else if (isNetworkDeviceConnected)
                                {
                                    dl = new NetworkDeviceLink();
                                }

                                linkProtocol = new LinkProtocol(dl);
                                try
                                {
                                    DeviceReport[] devices = null;
                                    DeviceManifest[] availableDevices = null;
                                    RemoteDeviceReport[] remoteDevices = null;
                                    if (isUsbDeviceConnected)
                                    {
                                        devices = UsbLink.UsbHidLink.GetAvailableDeviceList(new ByteArray(DeviceInfo.Query), UsbDeviceLink.TELRETOR_VID);
                                    }
                                    else if (isSerialDeviceConnected)
                                    {
                                        availableDevices = SerialLink.GetAvailableDeviceList(DeviceInfo.Query, DeviceInfo.ManifestSize, SerialDeviceLink.BAUDRATE, SerialDeviceLink.DATABITS, SerialDeviceLink.PARITY, SerialDeviceLink.STOPBITS, SerialDeviceLink.HANDSHAKE, SerialDeviceLink.ENCODING);
                                    }
                                    else if (isNetworkDeviceConnected)
                                    {
                                        remoteDevices = NetworkDeviceLink.GetAvailableDeviceList(new SmartByteArray(DeviceInfo.Query), 50);
                                    }
                                    if (devices != null && devices.Length >= 1)
                                    {
                                        foreach (DeviceReport device in devices)
                                        {
                                            DeviceInfo deviceInfo = new DeviceInfo(device.deviceAddress, device.reportData.GetArray());
                                            string sValue;
                                            if (deviceInfo.UniqueDeviceIdentifier.Trim('\0').Equals(this.deviceConfiguration.Device.UniqueDeviceIdentifier))
                                            {
                                                if (linkProtocol.Connection.OpenDevice(deviceInfo.Address, deviceInfo.UniqueDeviceIdentifier) == (int)ReturnValue.RETURN_OK)
                                                {
                                                    if (CheckConfigDeviceCompatibility(out sValue, this.deviceConfiguration, true) == (int)ReturnValue.RETURN_OK)
                                                    {
                                                        // DeviceLinkDelayInMs is copied from the device
                                                        // configuration onto the new protocol before
                                                        // UploadToDevice, because the new LinkProtocol
                                                        // object is fresh and does not carry the old one's
                                                        // setting.
                                                        linkProtocol.DeviceLinkDelayInMs = deviceConfiguration.Device.DeviceLinkDelayInMs;
                                                        UploadToDevice();
                                                        StartPingTimer();
                                                        IsDeviceConnected = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        if (!IsDeviceConnected)
                                        {
                                            // Ripeti la finestra 
                                            CommunicationError();
                                        }
                                    }
                                    else if (availableDevices != null && availableDevices.Length >= 1)
                                    {
                                        foreach (DeviceManifest availableDevice in availableDevices)
                                        {
                                            string sValue;
                                            if (linkProtocol.Connection.OpenDevice(availableDevice.DeviceAddress) == (int)ReturnValue.RETURN_OK)
                                            {
                                                if (CheckConfigDeviceCompatibility(out sValue, this.deviceConfiguration, true) == (int)ReturnValue.RETURN_OK)
                                                {
                                                    linkProtocol.DeviceLinkDelayInMs = deviceConfiguration.Device.DeviceLinkDelayInMs;
                                                    UploadToDevice();
                                                    StartPingTimer();
                                                    IsDeviceConnected = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!IsDeviceConnected)
                                        {
                                            // Ripeti la finestra 
                                            CommunicationError();
                                        }
                                    }
                                    else if (remoteDevices != null && remoteDevices.Length >= 1)
                                    {
                                        foreach (RemoteDeviceReport remoteDevice in remoteDevices)
                                        {
                                            string sValue;
                                            // Same combined local|device address form as in the
                                            // download branch.
                                            if (linkProtocol.Connection.OpenDevice(remoteDevice.LocalAddress?.ToString() + "|" + remoteDevice.Device.GetAddress()) == (int)ReturnValue.RETURN_OK)
                                            {
                                                if (CheckConfigDeviceCompatibility(out sValue, this.deviceConfiguration, true) == (int)ReturnValue.RETURN_OK)
                                                {
                                                    linkProtocol.DeviceLinkDelayInMs = deviceConfiguration.Device.DeviceLinkDelayInMs;
                                                    UploadToDevice();
                                                    StartPingTimer();
                                                    IsDeviceConnected = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!IsDeviceConnected)
                                        {
                                            // Ripeti la finestra 
                                            CommunicationError();
                                        }
                                    }
                                    else
                                    {
                                        // Ripeti la finestra 
                                        CommunicationError();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Ripeti la finestra 
                                    Console.WriteLine(ex.Message);
                                    CommunicationError();
                                }
                            }
                            else
                            {
                                dl = new OfflineDeviceLink();
                                linkProtocol = new LinkProtocol(dl);
                                try
                                {
                                    DeviceReport[] devices;
                                    devices = OfflineDeviceLink.GetAvailableDeviceList();
                                    if (devices != null && devices.Length >= 1)
                                    {
                                        foreach (DeviceReport device in devices)
                                        {
                                            string sValue;
                                            if (linkProtocol.Connection.OpenDevice(device.deviceAddress) == (int)ReturnValue.RETURN_OK)
                                            {
                                                if (CheckConfigDeviceCompatibility(out sValue, this.deviceConfiguration, true) == (int)ReturnValue.RETURN_OK)
                                                {
                                                    // The offline upload also applies the configured
                                                    // link delay before uploading.
                                                    linkProtocol.DeviceLinkDelayInMs = deviceConfiguration.Device.DeviceLinkDelayInMs;
                                                    UploadToDevice();
                                                    StartPingTimer();
                                                    IsDeviceConnected = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!IsDeviceConnected)
                                        {
                                            // Ripeti la finestra 
                                            CommunicationError();
                                        }
                                    }
                                    else
                                    {
                                        // Ripeti la finestra 
                                        CommunicationError();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Ripeti la finestra 
                                    Console.WriteLine(ex.Message);
                                    CommunicationError();
                                }
                            }
                            break;
                        }
                    case 4: // Restart Application
                        {
                            Console.WriteLine("Restart");
                            // The flag is set before the restart is requested, marking that the
                            // application is closing after a link error without saving.
                            isLinkErrorOccurredCloseWoSave = true;
                            ((App)System.Windows.Application.Current).RestartApplication();
                            break;
                        }
                }

                // Reached after every choice, including after nested retries have returned.
                EnableMainWindowCloseButton();
                // After a successful reconnect with a monitor configured, the monitor toggle is
                // switched off, so monitoring is not left on after the new link is opened.
                if (IsDeviceConnected && audioDeviceConfiguration?.AudioDeviceMonitor != null)
                {
                    if (MonitorToggleButton.IsChecked.Value)
                    {
                        MonitorToggleButton.IsChecked = false;
                    }
                }
                // Restarts the auto-snapshot timer stopped at the start of the method. The method
                // name indicates a check is made before starting, but that check is not in this
                // method.
                StartWithCheckAutoSnapshotTimer();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        public void ConfigurationMismatch(string mismatchMessage)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The message is the localized prefix, a space, and the caller's mismatch text,
                // shown with an OK button only. Invoke lets the callers in this file and on device
                // threads use it alike.
                DialogMessageBox.Show(Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.3.2") + " " + mismatchMessage,
                                                            Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.3.0"),
                                                            Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack),
                                                            DialogBase.DialogBaseVisibleButtons.Ok,
                                                            DialogBase.DialogBaseButtonsPosition.Center, this);
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        public void SetProgress(double percentage)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Invoke marshals the value onto the UI thread so the status bar can be updated
                // from the thread running the transfer. The value is passed through unchanged.
                StatusBarControl.ProgressBarPercentage = percentage;
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        public void SetDownloadFromDeviceLayout(bool enable)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Passing true disables the main layout through SetLayout(!enable), and false
                // re-enables it.
                SetLayout(!enable);
                if (settingsPanel != null)
                {
                    // The settings panel and the shared dialogBase follow the same enabled state.
                    // dialogBase is touched only when settingsPanel exists.
                    settingsPanel.IsEnabled = !enable;
                    if (dialogBase != null)
                    {
                        dialogBase.IsEnabled = !enable;
                    }
                }
                if (enable)
                {
                    // Entering the download state shows a localized busy message and disables the
                    // close button. Leaving it restores idle and re-enables the close button.
                    SetBusy(Culture.CultureManager.GetString(cultureManager.LanguagePack, "18.4"));
                    DisableMainWindowCloseButton();
                }
                else
                {
                    SetIdle();
                    EnableMainWindowCloseButton();
                }
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        public void SetUploadToDeviceLayout(bool enable)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Same as the download variant, except that the settings panel and dialogBase are
                // left as they are and a different busy message is shown.
                SetLayout(!enable);
                if (enable)
                {
                    SetBusy(Culture.CultureManager.GetString(cultureManager.LanguagePack, "18.5"));
                    DisableMainWindowCloseButton();
                }
                else
                {
                    SetIdle();
                    EnableMainWindowCloseButton();
                }
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        #endregion
    }
}
