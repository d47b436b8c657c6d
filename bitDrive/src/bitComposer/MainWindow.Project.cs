/*
 * Handles project files, status updates from the link, and several toolbar actions for the main
 * window. Opening reads a configuration file and runs CheckConfigDeviceCompatibility on it. It
 * then copies the file into the shared deviceConfiguration, rebuilds its filter responses, and
 * raises an upload request when a device is connected. Saving resets the live clip fields and
 * writes that same object to fileNameDeviceConfiguration. Before another file is opened,
 * IsConfigurationSaved runs the finalize prompt and then the unsaved-changes prompt, and either
 * one can cancel. Link and update-check handlers move their data onto the dispatcher thread to
 * refresh clip, temperature, voltage and update indicators.
 */
using Controls.Feature;
using Link;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Window = System.Windows.Window;

namespace bitComposer
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, Interfaces.IDestroyer, System.Windows.Markup.IComponentConnector
    {
        #region Private Methods

        /// <summary>
        /// Shows a modal save dialog that starts on the Desktop and filters on
        /// CONFIGURATION_FILE_EXT. It returns the dialog result. fileName is set only when the
        /// result is OK and stays empty otherwise, so callers must check the result before using
        /// the name.
        /// </summary>
        System.Windows.Forms.DialogResult ShowSaveFileDialog(out string fileName, string defaultFileName)
        {
            fileName = string.Empty;

            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "Configuration files (*." + CONFIGURATION_FILE_EXT + ")|*." + CONFIGURATION_FILE_EXT + "|All files (*.*)|*.*",
                InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop),

                AddExtension = true,
                CheckPathExists = true,
                DefaultExt = CONFIGURATION_FILE_EXT,
                FilterIndex = 0,
                OverwritePrompt = true,
                RestoreDirectory = true,
                Title = Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.0.1"),
                ValidateNames = true,
                SupportMultiDottedExtensions = true,
                AutoUpgradeEnabled = true
            };

            // A null, empty or whitespace-only default falls back to DEFAULT_FILENAME. This means
            // Save As on a project that was never named still proposes a name.
            if (string.IsNullOrWhiteSpace(defaultFileName))
                saveFileDialog.FileName = DEFAULT_FILENAME;
            else
                saveFileDialog.FileName = defaultFileName;

            // ShowDialog blocks until the user closes the dialog. OverwritePrompt has already
            // asked about replacing an existing file, so the caller does not need to ask again.
            System.Windows.Forms.DialogResult ret = saveFileDialog.ShowDialog();
            if (ret == System.Windows.Forms.DialogResult.OK)
                fileName = saveFileDialog.FileName;

            return ret;
        }

        /// <summary>
        /// Open-file counterpart of ShowSaveFileDialog, limited to one file. As with the save
        /// dialog, fileName is filled only when the result is OK.
        /// </summary>
        System.Windows.Forms.DialogResult ShowOpenFileDialog(out string fileName)
        {
            fileName = string.Empty;

            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "Configuration files (*." + CONFIGURATION_FILE_EXT + ")|*." + CONFIGURATION_FILE_EXT + "|All files (*.*)|*.*",
                InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop),

                AddExtension = true,
                CheckPathExists = true,
                DefaultExt = CONFIGURATION_FILE_EXT,
                FilterIndex = 0,
                RestoreDirectory = true,
                Title = Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.0.0"),
                ValidateNames = true,
                SupportMultiDottedExtensions = true,
                AutoUpgradeEnabled = true,
                Multiselect = false
            };

            System.Windows.Forms.DialogResult ret = openFileDialog.ShowDialog();
            if (ret == System.Windows.Forms.DialogResult.OK)
                fileName = openFileDialog.FileName;

            return ret;
        }

        /// <summary>
        /// Writes deviceConfiguration to fileNameDeviceConfiguration and clears both modified
        /// flags. If no name is set (null or empty), it does nothing at all, so callers must assign
        /// the name first.
        /// </summary>
        void SaveDeviceConfiguration()
        {
            if (!string.IsNullOrEmpty(fileNameDeviceConfiguration))
            {
                // The layout is disabled and the busy text shown before any data is touched. The
                // same steps are undone in reverse order at the end.
                SetLayout(false);
                SetBusy(Culture.CultureManager.GetString(cultureManager.LanguagePack, "18.6"));
                SetProgress(0);

                // In saving, we don't want that this parameters may be mute
                for (int index_source = 0; index_source < deviceConfiguration.Sources.Length; index_source++)
                {
                    // Every input channel of every source is covered, not only the current source.
                    // The in-memory configuration itself is changed, so the clip fields hold
                    // CLIP_NOT_SUPPORTED until the next clip report writes them again.
                    for (int index_in = 0; index_in < deviceConfiguration.Sources[index_source].InputChannels.Length; index_in++)
                    {
                        deviceConfiguration.Sources[index_source].InputChannels[index_in].DigitalClip = (byte)DeviceData.DeviceClipInterpretation.CLIP_NOT_SUPPORTED;
                    }
                }
                for (int index_out = 0; index_out < deviceConfiguration.OutputChannels.Length; index_out++)
                {
                    deviceConfiguration.OutputChannels[index_out].DigitalClip = (byte)DeviceData.DeviceClipInterpretation.CLIP_NOT_SUPPORTED;
                }

                // Progress is set by hand to 0, 50 and 100 around the channel reset and the write.
                // It reflects steps completed, not bytes written.
                SetProgress(50);

                // Save
                DeviceData.DeviceConfiguration.SaveToFile(deviceConfiguration, fileNameDeviceConfiguration);

                // Both flags are cleared together. CheckChanges_Configuration reads IsModified to
                // decide whether to prompt before leaving the project.
                IsModified = false;
                isCurrentDeviceConfigModified = false;

                SetProgress(100);

                // The bar goes back to 0 right after reaching 100, so the next busy operation
                // starts from an empty bar.
                SetProgress(0);
                SetIdle();
                SetLayout(true);
            }
        }

        /// <summary>
        /// Loads a configuration file and makes it current. Returns 0 on success, -1 for an empty
        /// name, -2 when the file cannot be read, or any nonzero code from
        /// CheckConfigDeviceCompatibility. Only code 1 shows the mismatch message; other codes
        /// return silently. The current configuration is untouched on every failure path, because
        /// the checks run before Destroyer.
        /// </summary>
        int OpenDeviceConfiguration(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return -1;

            if (!DeviceData.DeviceConfiguration.LoadFromFile(out DeviceData.DeviceConfiguration devConfig, fileName))
                return -2;

            // The candidate configuration is checked in its own variable before anything is
            // replaced. A rejected file therefore leaves the open project exactly as it was.
            int ret = CheckConfigDeviceCompatibility(out string message, devConfig, false);
            if (ret != 0)
            {
                if (ret == 1)
                    ConfigurationMismatch(message);

                return ret;
            }

            SetLayout(false);
            SetBusy(Culture.CultureManager.GetString(cultureManager.LanguagePack, "18.7"));
            SetProgress(0);

            // Destroyer runs before the new data is copied in, and LoadStep1 and LoadStep2 run
            // after it. This order lets the copy and the reload work on a cleared window.
            Destroyer();
            LoadNewDeviceConfiguration(devConfig);

            LoadStep1();
            LoadStep2();

            IsModified = false;

            // A freshly opened file counts as not finalized. CheckChanges_Finalize will therefore
            // prompt again before the next open, but only if the device is online and connected.
            IsDeviceFinalized = false;
            isCurrentDeviceConfigModified = false;

            SetProgress(100);

            // Validation and the status bar refresh run after the flags are reset, so they reflect
            // the loaded file in an unmodified state.
            DataValidator();
            UpdateMainStatusBarState();

            // With a connected device, the loaded configuration is pushed through the
            // UploadToDeviceRequested event, using the current link and deviceConfiguration.
            if (IsDeviceConnected)
                UploadToDevice();

            SetProgress(0);
            SetIdle();
            SetLayout(true);

            return 0;
        }

        /// <summary>
        /// Copies a configuration into the existing deviceConfiguration object with
        /// SetDeviceConfiguration, instead of replacing the reference. It then recomputes every
        /// filter's synthesis and frequency response. A null argument leaves everything unchanged.
        /// </summary>
        void LoadNewDeviceConfiguration(DeviceData.DeviceConfiguration newDeviceConfiguration)
        {
            if (newDeviceConfiguration == null)
                return;

            // Copy all informations
            deviceConfiguration.SetDeviceConfiguration(newDeviceConfiguration);

            // Crossover must be synthesized
            // Equalizer must be synthesized
            for (int index1 = 0; index1 < deviceConfiguration.Memories.Length; index1++)
            {
                // Crossovers and Equalizers are indexed [memory, output channel]. Each pair is
                // synthesized before its frequency response is evaluated. For example, 4 memories
                // and 8 outputs give 32 crossovers and 32 equalizers processed.
                for (int index2 = 0; index2 < deviceConfiguration.OutputChannels.Length; index2++)
                {
                    deviceConfiguration.Crossovers[index1, index2].Synthesis();
                    deviceConfiguration.Crossovers[index1, index2].EvaluateFrequencyResponse();

                    deviceConfiguration.Equalizers[index1, index2].Synthesis();
                    deviceConfiguration.Equalizers[index1, index2].EvaluateFrequencyResponse();
                }
            }

            // InputEqualizer must be synthesized
            if (deviceConfiguration.InputEqualizers != null)
            {
                // Each input equalizer set is matched to the first source whose input channel
                // count equals the set's Count. A set with no matching source is skipped.
                for (int index1 = 0; index1 < deviceConfiguration.InputEqualizers.Length; index1++)
                {
                    for (int index2 = 0; index2 < deviceConfiguration.Sources.Length; index2++)
                    {
                        // Example: a set of 4 equalizers with sources of 2, 4 and 4 channels
                        // matches at the second source and is processed once. The break keeps the
                        // third source from processing it again.
                        if (deviceConfiguration.InputEqualizers[index1].Count == deviceConfiguration.Sources[index2].InputChannels.Length)
                        {
                            for (int input = 0; input < deviceConfiguration.InputEqualizers[index1].Count; input++)
                            {
                                // Null entries inside a set are skipped, so a partially filled set
                                // still gets its other entries synthesized.
                                if (deviceConfiguration.InputEqualizers[index1].ElementAt(input) != null)
                                {
                                    deviceConfiguration.InputEqualizers[index1].ElementAt(input).Synthesis();
                                    deviceConfiguration.InputEqualizers[index1].ElementAt(input).EvaluateFrequencyResponse();
                                }
                            }

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only sets isCommandsDisabled. Whatever reads that flag decides how commands are blocked;
        /// EnableCommands clears it.
        /// </summary>
        void DisableCommands()
        {
            isCommandsDisabled = true;
        }

        void EnableCommands()
        {
            isCommandsDisabled = false;
        }

        /// <summary>
        /// Subscribes OnDataChanged to each editing control's change event, but only when the
        /// configuration section that control edits is non-null. Input routing is always
        /// subscribed. The Groups check guards both the group volume and sub volume controls.
        /// </summary>
        void CreateOnDataEvents()
        {
            if (deviceConfiguration.Groups != null)
                GroupVolumeControl.DataChanged += OnDataChanged;

            if (deviceConfiguration.Groups != null)
                SubVolumeControl.DataChanged += OnDataChanged;

            if (deviceConfiguration.Sources != null)
                SourceControl.DataChanged += OnDataChanged;

            if (deviceConfiguration.Zones != null)
                ZoneVolumeControl.DataChanged += OnDataChanged;

            if (deviceConfiguration.Memories != null)
                MemoryControl.DataChanged += OnDataChanged;

            IORoutingControl.InputDataChanged += OnDataChanged;

            if (deviceConfiguration.OutputChannels != null)
                IORoutingControl.OutputDataChanged += OnDataChanged;

            if (deviceConfiguration.Delays != null)
                DelayControl.DataChanged += OnDataChanged;

            if (deviceConfiguration.Mixers != null)
                IORoutingControl.MixerDataChanged += OnDataChanged;

            if (deviceConfiguration.Equalizers != null)
                EqualizerControl.DataChanged += OnDataChanged;

            if (deviceConfiguration.Crossovers != null)
                CrossoverControl.DataChanged += OnDataChanged;

            if (deviceConfiguration.UserTuning != null)
                UserTuningControl.DataChanged += OnDataChanged;
        }

        /// <summary>
        /// Removes OnDataChanged from all twelve events, whether or not CreateOnDataEvents
        /// subscribed each one.
        /// </summary>
        void DestroyOnDataModelEvents()
        {
            GroupVolumeControl.DataChanged -= OnDataChanged;
            SubVolumeControl.DataChanged -= OnDataChanged;
            SourceControl.DataChanged -= OnDataChanged;
            ZoneVolumeControl.DataChanged -= OnDataChanged;
            MemoryControl.DataChanged -= OnDataChanged;
            IORoutingControl.InputDataChanged -= OnDataChanged;
            IORoutingControl.OutputDataChanged -= OnDataChanged;
            DelayControl.DataChanged -= OnDataChanged;
            IORoutingControl.MixerDataChanged -= OnDataChanged;
            EqualizerControl.DataChanged -= OnDataChanged;
            CrossoverControl.DataChanged -= OnDataChanged;
            UserTuningControl.DataChanged -= OnDataChanged;
        }

        /// <summary>
        /// Gatekeeper before replacing the project. The finalize question comes first, then the
        /// unsaved-changes question, and a false from either stops the caller.
        /// </summary>
        bool IsConfigurationSaved()
        {
            if (!CheckChanges_Finalize())
                return false;

            if (!CheckChanges_Configuration())
                return false;

            return true;
        }

        /// <summary>
        /// Asks about finalizing only when the device is not finalized, is online and is connected.
        /// In every other case it returns true without a prompt.
        /// </summary>
        bool CheckChanges_Finalize()
        {
            if (!IsDeviceFinalized && IsOnlineDevice && IsDeviceConnected)
            {
                Controls.DialogBase.DialogBaseResult dialogResult = Controls.DialogBase.DialogBaseResult.Cancel;

                // With an empty validator report, a standard Yes/No/Cancel box is shown. Otherwise
                // a three-button box is shown whose third button opens the validator panel;
                // Custom1 and Custom2 mirror Yes and No.
                if (ValidatorReportEmpty())
                {
                    dialogResult = Controls.DialogMessageBox.Show(Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.2.1"), Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.2.0"), Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack), Controls.DialogBase.DialogBaseVisibleButtons.YesNoCancel, Controls.DialogBase.DialogBaseButtonsPosition.Center, this);
                }
                else
                {
                    string[] buttons = new string[] { Culture.CultureManager.GetString(cultureManager.LanguagePack, "91.0"), Culture.CultureManager.GetString(cultureManager.LanguagePack, "92.0"), Culture.CultureManager.GetString(cultureManager.LanguagePack, "95.0") };
                    dialogResult = Controls.DialogMessageBox.Show(Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.2.1"), Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.2.0"), buttons, Controls.DialogBase.DialogBaseButtonsPosition.Center, this);
                }

                // Yes or Custom1 finalizes and marks the device finalized. No or Custom2 only
                // marks it finalized, so the question is not asked again. Custom3 and Cancel
                // return false. Any other result falls through and returns true.
                switch (dialogResult)
                {
                    case Controls.DialogBase.DialogBaseResult.Yes:
                    case Controls.DialogBase.DialogBaseResult.Custom1:
                        FinalizeDevice();
                        IsDeviceFinalized = true;
                        break;
                    case Controls.DialogBase.DialogBaseResult.No:
                    case Controls.DialogBase.DialogBaseResult.Custom2:
                        IsDeviceFinalized = true;
                        break;
                    case Controls.DialogBase.DialogBaseResult.Custom3:
                        OpenValidatorPanel();
                        return false;                        
                    case Controls.DialogBase.DialogBaseResult.Cancel:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Offers to save when IsModified is set. Returns false if the user cancels the prompt or
        /// cancels the save dialog, which aborts the caller's action.
        /// </summary>
        bool CheckChanges_Configuration()
        {
            if (IsModified)
            {
                Controls.DialogBase.DialogBaseResult dialogResult = Controls.DialogMessageBox.Show(Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.2.2"), Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.2.0"), Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack), Controls.DialogBase.DialogBaseVisibleButtons.YesNoCancel, Controls.DialogBase.DialogBaseButtonsPosition.Center, this);
                switch (dialogResult)
                {
                    case Controls.DialogBase.DialogBaseResult.Yes:
                        {
                            // The current file name is offered as the default.
                            // SaveDeviceConfiguration then writes to whatever name the user
                            // confirms.
                            if (ShowSaveFileDialog(out string fileName, fileNameDeviceConfiguration) == System.Windows.Forms.DialogResult.OK)
                            {
                                fileNameDeviceConfiguration = fileName;
                                SaveDeviceConfiguration();
                            }
                            else
                                return false;

                            IsModified = false;
                            isCurrentDeviceConfigModified = false;
                        }
                        break;
                    // Choosing No discards the changes logically by clearing both flags, so the
                    // caller can go ahead without saving.
                    case Controls.DialogBase.DialogBaseResult.No:
                        IsModified = false;
                        isCurrentDeviceConfigModified = false;
                        break;
                    case Controls.DialogBase.DialogBaseResult.Cancel:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true only for Yes. Closing the box any other way counts as a refusal.
        /// </summary>
        bool LoadSnapshotWarning()
        {
            // I have to load a new snapshot
            Controls.DialogBase.DialogBaseResult dialogResult = Controls.DialogMessageBox.Show(Culture.CultureManager.GetString(cultureManager.LanguagePack, "30.2.1"), Culture.CultureManager.GetString(cultureManager.LanguagePack, "30.2.0"), Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack), Controls.DialogBase.DialogBaseVisibleButtons.YesNo, Controls.DialogBase.DialogBaseButtonsPosition.Center, this);
            if (dialogResult == Controls.DialogBase.DialogBaseResult.Yes)
                return true;

            return false;
        }

        /// <summary>
        /// Does not talk to the device itself. It raises UploadToDeviceRequested with the link
        /// protocol and the shared configuration for a subscriber to handle.
        /// </summary>
        void UploadToDevice()
        {
            UploadToDeviceRequested?.Invoke(this, new UploadToDeviceEventArgs(linkProtocol, deviceConfiguration));
        }

        void DownloadFromDevice()
        {
            // The DeviceInfo is built from the link connection's address and the query that
            // DeviceLink.GetQuery derives from the configured device.
            DownloadFromDeviceRequested?.Invoke(this, new DownloadFromDeviceEventArgs(new DeviceInfo(linkProtocol.Connection.Address, DeviceLink.GetQuery(deviceConfiguration.Device)), linkProtocol));
        }

        /// <summary>
        /// Receives per-channel clip bytes for the current source. It stores them in the channels
        /// and reduces them to one indicator value for the input routing control. Nothing happens
        /// when the configuration or the array is null.
        /// </summary>
        void LinkProtocol_InputsDigitalClipsReceived(object sender, byte[] digitalClips)
        {
            if (deviceConfiguration == null || digitalClips == null)
                return;

            // Dispatcher.Invoke runs the update on the window's dispatcher thread and blocks the
            // caller until it finishes. This lets the handler write to the controls and the
            // configuration.
            Dispatcher.Invoke(() =>
            {
                // Status bar icon INPUT-CLIP
                int clip_active_counter = 0;
                int clip_unsupported_counter = 0;
                int clip_deactive_counter = 0;

                // CurrentSource is 1-based, so source 2 reads Sources[1]. The loop stops at the
                // shorter of the two lengths: 8 clip bytes against 6 channels updates 6 channels.
                for (int index = 0; index < digitalClips.Length && index < deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].InputChannels.Length; index++)
                {
                    // Channels whose mute state is disabled or forced unmute are skipped entirely.
                    // Their stored DigitalClip is not updated and they are not counted.
                    if (deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].InputChannels[index].IsEnabled == (byte)DeviceData.InputChannelMuteInterpretation.INPUT_CHANNEL_MUTE_DISABLED || deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].InputChannels[index].IsEnabled == (byte)DeviceData.InputChannelMuteInterpretation.INPUT_CHANNEL_MUTE_FORCED_UNMUTE)
                        continue;

                    deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].InputChannels[index].DigitalClip = digitalClips[index];
                    // Bytes other than the three known clip states are stored but counted in no
                    // bucket.
                    switch (digitalClips[index])
                    {
                        case (byte)DeviceData.DeviceClipInterpretation.CLIP_ACTIVE:
                            clip_active_counter++;
                            break;
                        case (byte)DeviceData.DeviceClipInterpretation.CLIP_NOT_SUPPORTED:
                            clip_unsupported_counter++;
                            break;
                        case (byte)DeviceData.DeviceClipInterpretation.CLIP_DEACTIVE:
                            clip_deactive_counter++;
                            break;
                        default:
                            break;
                    }
                }
                // DEACTIVE is shown only when every counted channel is deactive. Any active
                // channel shows ACTIVE. Everything else shows NOT_SUPPORTED, including the case
                // where no channel was counted. Example: counts (0, 0, 3) give DEACTIVE, (1, 2, 0)
                // give ACTIVE, and (0, 1, 2) give NOT_SUPPORTED.
                if (clip_active_counter <= 0 && clip_unsupported_counter <= 0 && clip_deactive_counter > 0)
                {
                    IORoutingControl.InputsDigitalClip = (byte)DeviceData.DeviceClipInterpretation.CLIP_DEACTIVE;
                }
                else
                {
                    if (clip_active_counter > 0)
                    {
                        IORoutingControl.InputsDigitalClip = (byte)DeviceData.DeviceClipInterpretation.CLIP_ACTIVE;
                    }
                    else
                    {
                        IORoutingControl.InputsDigitalClip = (byte)DeviceData.DeviceClipInterpretation.CLIP_NOT_SUPPORTED;
                    }
                }
            }, DispatcherPriority.Normal); // Dispatcher
        }

        /// <summary>
        /// Same reduction as the input handler, applied to all OutputChannels rather than one
        /// source. The result goes to OutputsDigitalClip.
        /// </summary>
        void LinkProtocol_OutputsDigitalClipsReceived(object sender, byte[] digitalClips)
        {
            if (deviceConfiguration == null || digitalClips == null)
                return;

            Dispatcher.Invoke(() =>
            {
                // Status bar icon OUTPUT-CLIP
                int clip_active_counter = 0;
                int clip_unsupported_counter = 0;
                int clip_deactive_counter = 0;

                // Clip bytes beyond OutputChannels.Length are ignored, and so are channels beyond
                // the array's length.
                for (int index = 0; index < digitalClips.Length && index < deviceConfiguration.OutputChannels.Length; index++)
                {
                    if (deviceConfiguration.OutputChannels[index].IsEnabled == (byte)DeviceData.OutputChannelMuteInterpretation.OUTPUT_CHANNEL_MUTE_DISABLED || deviceConfiguration.OutputChannels[index].IsEnabled == (byte)DeviceData.OutputChannelMuteInterpretation.OUTPUT_CHANNEL_MUTE_FORCED_UNMUTE)
                        continue;

                    deviceConfiguration.OutputChannels[index].DigitalClip = digitalClips[index];
                    switch (digitalClips[index])
                    {
                        case (byte)DeviceData.DeviceClipInterpretation.CLIP_ACTIVE:
                            clip_active_counter++;
                            break;
                        case (byte)DeviceData.DeviceClipInterpretation.CLIP_NOT_SUPPORTED:
                            clip_unsupported_counter++;
                            break;
                        case (byte)DeviceData.DeviceClipInterpretation.CLIP_DEACTIVE:
                            clip_deactive_counter++;
                            break;
                        default:
                            break;
                    }
                }
                // Same precedence as for inputs: any active output wins, and all-deactive is
                // needed for DEACTIVE. An empty or fully skipped set shows NOT_SUPPORTED.
                if (clip_active_counter <= 0 && clip_unsupported_counter <= 0 && clip_deactive_counter > 0)
                {
                    IORoutingControl.OutputsDigitalClip = (byte)DeviceData.DeviceClipInterpretation.CLIP_DEACTIVE;
                }
                else
                {
                    if (clip_active_counter > 0)
                    {
                        IORoutingControl.OutputsDigitalClip = (byte)DeviceData.DeviceClipInterpretation.CLIP_ACTIVE;
                    }
                    else
                    {
                        IORoutingControl.OutputsDigitalClip = (byte)DeviceData.DeviceClipInterpretation.CLIP_NOT_SUPPORTED;
                    }
                }
            }, DispatcherPriority.Normal); // Dispatcher
        }

        /// <summary>
        /// NaN is the marker for an unavailable reading and is shown as "n/a". Any other value is
        /// shown in both Celsius and Fahrenheit.
        /// </summary>
        void LinkProtocol_DeviceTemperatureReceived(object sender, float deviceTemperature)
        {
            Dispatcher.Invoke(() =>
            {
                if (float.IsNaN(deviceTemperature))
                    StatusBarControl.DeviceTemperature = "n/a";
                else
                {
                    // Example: 25 °C gives 25 × 1.8 + 32 = 77, shown as "25.0 °C / 77.0 °F". The
                    // invariant culture keeps the decimal point the same whatever the user's
                    // locale.
                    float degF = (deviceTemperature * 1.8f) + 32;
                    StatusBarControl.DeviceTemperature = deviceTemperature.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " °C / " + degF.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " °F";
                }
            }, DispatcherPriority.Normal); // Dispatcher
        }

        void LinkProtocol_BatteryVoltageReceived(object sender, float batteryVoltage)
        {
            Dispatcher.Invoke(() =>
            {
                // NaN shows "n/a". Otherwise one decimal with the invariant culture, for example
                // 12.64 shows as "12.6 V".
                if (float.IsNaN(batteryVoltage))
                    StatusBarControl.BatteryVoltage = "n/a";
                else
                    StatusBarControl.BatteryVoltage = batteryVoltage.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " V";
            }, DispatcherPriority.Normal); // Dispatcher
        }

        /// <summary>
        /// Runs only when settings exist and automatic checking is on. The software check needs
        /// App.VERSION to parse as a Version. The firmware checks also need an online, connected
        /// device with a loaded configuration.
        /// </summary>
        void AutoCheckUpdates()
        {
            if (settingsManager != null && settingsManager.AutoCheckUpdates)
            {
                // Current bitDrive software version
                if (Version.TryParse(App.VERSION, out Version bitDriveVersion))
                    WebClient.CheckUpdate(WebClient.UpdateOpcode.BIT_DRIVE_SOFTWARE, bitDriveVersion, App.BIT_DRIVE_WINDOWS_PRODUCT_CODE);

                // Check updates only if device is connected
                if (IsOnlineDevice && IsDeviceConnected && deviceConfiguration != null)
                {
                    // Device firmware
                    Version fwVersion = null;
                    string hwRev = string.Empty;
                    string productCode = string.Empty;

                    // Hardware revision and product code are turned into strings with ToString.
                    // The product code string is what CheckUpdate receives, while the hardware
                    // revision string is not passed on.
                    fwVersion = deviceConfiguration.Device.FirmwareVersion;
                    hwRev = deviceConfiguration.Device.HardwareRevision.ToString();
                    productCode = deviceConfiguration.Device.ProductCode.ToString();

                    WebClient.CheckUpdate(WebClient.UpdateOpcode.FORZA_AF_BIT_FIRMWARE, fwVersion, productCode);

                    // Qualenia DRC AC
                    if (deviceConfiguration.Features != null && deviceConfiguration.Features.Where(o => o.Key == (int)Controls.Feature.FeatureManager.FeatureKey.QUALENIA_DRC_AC).Count() >= 1)
                    {
                        // Get all firmwares (ISP and APP) and check for any updates
                        Controls.Feature.FeatureManager.DRCCsGetFwVersion(linkProtocol, out string[] fwType, out Version[] fwVersions);
                        // Both arrays from DRCCsGetFwVersion must be non-null. Each firmware entry
                        // with a non-empty type and a non-null version is checked on its own, with
                        // a fixed product code.
                        if (fwType != null && fwVersions != null)
                        {
                            for (int index = 0; index < fwType.Length; index++)
                            {
                                if (!string.IsNullOrEmpty(fwType[index]) && fwVersions[index] != null)
                                    WebClient.CheckUpdate(WebClient.UpdateOpcode.QUALENIA_DRC_AC_FIRMWARE, fwVersions[index], "66750626");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callback for an available update. Only a known opcode with a non-null version is added
        /// to updatesList, but the status bar is flagged in every case.
        /// </summary>
        void WebClient_UpdatesAvailable(WebClient.UpdateOpcode opcode, Version updatedVersion)
        {
            if (updatesList == null)
                updatesList = new List<KeyValuePair<WebClient.UpdateOpcode, Version>>();

            if (opcode != WebClient.UpdateOpcode.UNKNOWN && updatedVersion != null)
                updatesList.Add(new KeyValuePair<WebClient.UpdateOpcode, Version>(opcode, updatedVersion));

            // The balloon is created only when none is showing. Further updates while it is open
            // add to updatesList without stacking extra balloons.
            Dispatcher.Invoke(() =>
            {
                if (StatusBarControl != null)
                {
                    StatusBarControl.UpdatesAvailable = true;

                    if (balloon == null)
                    {
                        balloon = new Controls.Balloon(StatusBarControl.GetStatusBar_IconUpdates_Control(), Culture.CultureManager.GetString(cultureManager.LanguagePack, "21.0"), Controls.Balloon.TailPosition.RightBottom);
                        balloon.Closed += BalloonClosed;
                        balloon.Show();
                    }
                }
            });
        }

        /// <summary>
        /// Clearing the field when the balloon closes lets the next update notification show a new
        /// balloon.
        /// </summary>
        void BalloonClosed(object sender, EventArgs e)
        {
            if (sender is Controls.Balloon && balloon != null)
                balloon = null;
        }
        #endregion

        #region Button
        #region Project
        void ProjectOpenButton_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled save or finalize prompt stops the open before any file dialog appears.
            if (!IsConfigurationSaved())
                return;

            if (ShowOpenFileDialog(out string fileName) == System.Windows.Forms.DialogResult.OK)
            {
                // The name is assigned before opening, so the open steps see the new file. A file
                // that fails to open gives the name back, so Save does not write over that file.
                string previousFileName = fileNameDeviceConfiguration;
                fileNameDeviceConfiguration = fileName;

                if (OpenDeviceConfiguration(fileName) != 0)
                {
                    fileNameDeviceConfiguration = previousFileName;
                    return;
                }

                // The title is refreshed only after a successful open, because a failure returns
                // with the previous name restored.
                UpdateTitle();
            }
        }

        void ProjectSaveButton_Click(object sender, RoutedEventArgs e)
        {
            // With no file name yet, the user is asked for one. If that dialog is cancelled and
            // the name is still null or empty, SaveDeviceConfiguration returns without writing.
            if (string.IsNullOrWhiteSpace(fileNameDeviceConfiguration))
            {
                if (ShowSaveFileDialog(out string fileName, fileNameDeviceConfiguration) == System.Windows.Forms.DialogResult.OK)
                {
                    fileNameDeviceConfiguration = fileName;
                    UpdateTitle();
                }
            }

            SaveDeviceConfiguration();
        }

        /// <summary>
        /// Always asks for a name. The new name is set before saving so the write goes to it;
        /// Cancel changes neither the file name nor the title.
        /// </summary>
        void ProjectSaveAsButton_Click(object sender, RoutedEventArgs e)
        {
            if (ShowSaveFileDialog(out string fileName, fileNameDeviceConfiguration) == System.Windows.Forms.DialogResult.OK)
            {
                fileNameDeviceConfiguration = fileName;

                SaveDeviceConfiguration();

                UpdateTitle();
            }
        }


        void TemplateButton_Click(object sender, RoutedEventArgs e)
        {
            ConfigFromTemplate_Click(this);
        }
        #endregion

        #region ZonesGroupsEtc
        void ZonesButton_Click(object sender, RoutedEventArgs e)
        {
            OnZonesSettingsClicked(sender, e);
        }

        void GroupsButton_Click(object sender, RoutedEventArgs e)
        {
            OnGroupsSettingsClicked(sender, e);
        }

        void MemoriesButton_Click(object sender, RoutedEventArgs e)
        {
            OnMemorySettingsClicked(sender, e);
        }

        /// <summary>
        /// The trigger panel receives the configuration's own sections, not copies made here. Its
        /// edits reach OnDataChanged while the dialog is open.
        /// </summary>
        void TriggersButton_Click(object sender, RoutedEventArgs e)
        {
            triggerPanel = new Controls.Trigger.TriggerPanel()
            {
                Triggerss = deviceConfiguration.Triggers,
                Sources = deviceConfiguration.Sources,
                Memories = deviceConfiguration.Memories,
                Features = deviceConfiguration.Features,
                UserTuning = deviceConfiguration.UserTuning,
                Device = deviceConfiguration.Device,
                LanguagePack = cultureManager.LanguagePack,
                IsOnlineDevice = IsOnlineDevice,
                TriggerDataChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsTriggerSetData>(Command_TriggerDataChanged, CommandRequest_CanExecute),
                TriggerIsEnabledChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsTriggerIsEnabled>(Command_TriggerIsEnabledChanged, CommandRequest_CanExecute),
                Style = (Style)FindResource("QualeniaTriggers.TriggerPanelStyle")
            };
            triggerPanel.DataChanged += OnDataChanged;

            dialogBase = new Controls.DialogBase()
            {
                Owner = Window.GetWindow(this),
                Width = 480,
                Height = 400,
                MaxHeight = SystemParameters.FullPrimaryScreenHeight,
                MaxWidth = SystemParameters.FullPrimaryScreenWidth,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Title = Culture.CultureManager.GetString(cultureManager.LanguagePack, "trg.1.0.0"),
                DialogBaseButtonsText = Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = Controls.DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = false,
                DialogContent = triggerPanel
            };
            // Changes are applied only through the OK event. When the dialog is closed any other
            // way, ApplyChanges is never called.
            dialogBase.OkEvent += (okSender, okArgs) =>
            {
                triggerPanel.ApplyChanges();
            };
            // ShowDialog is modal, so the unsubscribe and reset below run only after the dialog
            // has closed.
            dialogBase.ShowDialog();

            triggerPanel.DataChanged -= OnDataChanged;
            triggerPanel = null;
        }
        #endregion

        #region Features
        /// <summary>
        /// Rebuilds the Features menu from scratch, one item per configured feature. Each item's
        /// Tag holds the feature key that FeatureMenuItem_Click looks up. Keys the switch does not
        /// list get a shared fallback name.
        /// </summary>
        void CreateFeatureElements()
        {
            if (deviceConfiguration == null) return;

            if (FeatureMenuItem != null && deviceConfiguration.Features != null)
            {
                // Clearing first stops items from piling up when this runs again for a newly
                // loaded configuration.
                FeatureMenuItem.Items.Clear();
                for(int index = 0; index < deviceConfiguration.Features.Length; index++)
                {
                    string feaName;
                    switch (deviceConfiguration.Features[index].Key)
                    {
                        case (byte)FeatureManager.FeatureKey.CROSSOVER_LINKWITZ:
                            feaName = Culture.CultureManager.GetString(cultureManager.LanguagePack, "fea.2.1.0");
                            break;
                        case (byte)FeatureManager.FeatureKey.EQUALIZER_VEQ:
                            feaName = Culture.CultureManager.GetString(cultureManager.LanguagePack, "fea.2.4.0");
                            break;
                        case (byte)FeatureManager.FeatureKey.DOLBYD:
                            feaName = Culture.CultureManager.GetString(cultureManager.LanguagePack, "fea.2.2.0");
                            break;
                        case (byte)FeatureManager.FeatureKey.QUALENIA_DRC_AC:
                            feaName = Culture.CultureManager.GetString(cultureManager.LanguagePack, "fea.2.3.0");
                            break;
                        case (byte)FeatureManager.FeatureKey.USER_TUNING:
                            feaName = Culture.CultureManager.GetString(cultureManager.LanguagePack, "fea.2.5.0");
                            break;
                        default:
                            feaName = Culture.CultureManager.GetString(cultureManager.LanguagePack, "fea.2.9.9");
                            break;
                    }

                    MenuItem myMenuItem = new MenuItem()
                    {
                        Tag = deviceConfiguration.Features[index].Key,
                        Header = feaName,
                        Style = (Style)TryFindResource("Qualenia.MenuItemTemplateStyle")
                    };
                    myMenuItem.Click += FeatureMenuItem_Click;
                    FeatureMenuItem.Items.Add(myMenuItem);
                }
            }
        }


        /// <summary>
        /// Looks up the feature whose key equals the clicked item's Tag and gives it the
        /// configuration sections and the link. It then runs LoadFeature with OnDataChanged
        /// attached.
        /// </summary>
        void FeatureMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if(sender is MenuItem)
            {
                // Get the relative feature
                feaManager = new FeatureManager() {
                    Feature = deviceConfiguration.Features.First(o => o.Key == System.Convert.ToByte(((MenuItem)sender).Tag)),
                    LanguagePack = cultureManager.LanguagePack,
                    Device = deviceConfiguration.Device,
                    Sources = deviceConfiguration.Sources,
                    Memories = deviceConfiguration.Memories,
                    Zones = deviceConfiguration.Zones,
                    Groups = deviceConfiguration.Groups,
                    UserTuning = deviceConfiguration.UserTuning,
                    FeatureFieldChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsFeatureSetField>(Command_FeatureFieldChanged, CommandRequest_CanExecute),
                    FeatureDataChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsFeatureSetData>(Command_FeatureDataChanged, CommandRequest_CanExecute),
                    LinkProtocol = linkProtocol,

                    Owner = Window.GetWindow(this)
                };
                // The handler is attached only around LoadFeature, so only changes raised before
                // LoadFeature returns reach OnDataChanged. The manager is dropped afterward.
                feaManager.DataChanged += OnDataChanged;
                feaManager.LoadFeature();
                feaManager.DataChanged -= OnDataChanged;

                feaManager = null;
            }
        }
        #endregion

        #region Etc
        /// <summary>
        /// Switches the view to the monitor. The audio settings and RTA buttons are disabled, and
        /// the graph is hidden after its resize toggle is unchecked when the output panel is in
        /// reduced view.
        /// </summary>
        void MonitorToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            AudioSettingsButton.IsEnabled = false;
            RtaToggleButton.IsEnabled = false;

            if (GraphControl != null)
            {
                if (Controls.OutputPanel.IsOutputReducedView == true)
                    GraphControl.PART_GraphResizeToggleButton.IsChecked = false;
                GraphControl.Visibility = Visibility.Collapsed;
            }
            if (MonitorControl != null)
            {
                MonitorControl.LanguagePack = cultureManager.LanguagePack;
                // CurrentZone is 1-based, so zone 1 reads Zones[0]. The monitor gets the shared
                // configuration sections and audio settings before it is made visible.
                MonitorControl.Zone = deviceConfiguration.Zones[ZoneControl.CurrentZone - 1];
                MonitorControl.Sources = deviceConfiguration.Sources;
                MonitorControl.OutputChannels = deviceConfiguration.OutputChannels;
                MonitorControl.Mixers = deviceConfiguration.Mixers;
                MonitorControl.Groups = deviceConfiguration.Groups;
                MonitorControl.AudioDeviceConfiguration = this.audioDeviceConfiguration;
                MonitorControl.AudioAndGraphSettingsManager = this.audioAndGraphSettingsManager;
                MonitorControl.AudioDeviceMonitorProbeChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsAudioDeviceMonitorProbe>(Command_AudioDeviceMonitorProbeChanged, CommandRequest_CanExecute);

                MonitorControl.Visibility = Visibility.Visible;
            }
        }
        #endregion
        #endregion
    }
}
