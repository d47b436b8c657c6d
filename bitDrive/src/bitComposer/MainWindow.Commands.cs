/*
 * Implements the main window's settings dialogs and the command methods that forward edits to the
 * connected device. Each settings handler builds a panel bound to parts of deviceConfiguration and
 * wires its relay commands to the Command_ methods below, with CommandRequest_CanExecute as their
 * guard. It then wraps the panel in a modal DialogBase kept in the shared dialogBase field and
 * applies the panel's changes from the OK handler, or from Closed for user tuning. The handler
 * then refreshes the main-window controls affected by the change. The Command_ methods pass
 * argument fields to linkProtocol and return its integer result. Most panel fields are set just
 * before ShowDialog and cleared once it returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Controls;
using Culture;
using DataInterfaces;
using DeviceData;
using Interfaces;
using Link;
using DravoNix;
using UsbLink;

namespace bitComposer
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDestroyer
    {
        # region GroupsSettings_Methods

        /// <summary>
        /// Shows the group settings dialog modally. The panel is given deviceConfiguration.Groups
        /// and the group tag command. On OK the panel's edits are applied and the group volume
        /// control is redrawn. On cancel nothing is applied here.
        /// </summary>
        private void OnGroupsSettingsClicked(object sender, System.EventArgs e)
        {
            groupsSettingsPanel = new Controls.GroupsSettingsPanel()
            {
                LanguagePack = cultureManager.LanguagePack,
                Style = (Style)FindResource("Qualenia.GroupsSettingsPanelStyle"),
                TagChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsGroupTag>(Command_GroupTagChanged, CommandRequest_CanExecute),
                Groups = this.deviceConfiguration.Groups
            };
            // OnDataChanged is attached only for the life of the dialog. It is detached after
            // ShowDialog returns, so the discarded panel no longer calls back into the window.
            groupsSettingsPanel.DataChanged += OnDataChanged;

            dialogBase = new Controls.DialogBase()
            {
                Owner = Window.GetWindow(this),
                Width = 480,
                MaxHeight = SystemParameters.FullPrimaryScreenHeight,
                MaxWidth = SystemParameters.FullPrimaryScreenWidth,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Title = CultureManager.GetString(cultureManager.LanguagePack, "16.1"),
                DialogBaseButtonsText = CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = Controls.DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = false,
                DialogContent = groupsSettingsPanel
            };

            // The handler reads the groupsSettingsPanel field. It therefore depends on OK being
            // raised while ShowDialog is still running, before the field is set to null below.
            dialogBase.OkEvent += delegate
            {
                groupsSettingsPanel.ApplyChanges();

                GroupVolumeControl.Refresh();
            };
            dialogBase.ShowDialog();

            groupsSettingsPanel.DataChanged -= OnDataChanged;
            
            groupsSettingsPanel = null;
        }

        #endregion GroupsSettings_Methods

        # region SourcesSettings_Methods

        /// <summary>
        /// Shows the source settings dialog with commands for tag, enable state and the two delay
        /// values. On OK it applies the edits and reconciles the device with them: it reads back
        /// sources that were just disabled and moves the current source away from a disabled one.
        /// It then revalidates the data and updates the status bar.
        /// </summary>
        private void OnSourceSettingsClicked(object sender, System.EventArgs e)
        {
            sourcesSettingsPanel = new Controls.SourcesSettingsPanel()
            {
                LanguagePack = cultureManager.LanguagePack,
                Style = (Style)FindResource("Qualenia.SourcesSettingsPanelStyle"),
                TagChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsSourceTag>(Command_SourceTagChanged, CommandRequest_CanExecute),
                IsEnabledChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsSourceIsEnabled>(Command_SourceIsEnabledChanged, CommandRequest_CanExecute),
                SamplesChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsDelayInSample>(Command_DelaySampleChanged, CommandRequest_CanExecute),
                CorrectionChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsDelayCorrection>(Command_DelayCorrectionChanged, CommandRequest_CanExecute),
                Sources = this.deviceConfiguration.Sources
            };
            sourcesSettingsPanel.DataChanged += OnDataChanged;

            dialogBase = new Controls.DialogBase()
            {
                Owner = Window.GetWindow(this),
                Width = 480,
                MaxHeight = SystemParameters.FullPrimaryScreenHeight,
                MaxWidth = SystemParameters.FullPrimaryScreenWidth,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Title = CultureManager.GetString(cultureManager.LanguagePack, "12.2"),
                DialogBaseButtonsText = CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = Controls.DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = false,
                DialogContent = sourcesSettingsPanel
            };

            dialogBase.OkEvent += delegate
            {
                // The busy state is set before any device traffic and cleared by SetIdle at the
                // end of this handler.
                SetBusy();
                sourcesSettingsPanel.ApplyChanges();

                #region SetSourceConfigurationOnDevice

                // Each source whose enabled flag was toggled in this dialog and is now disabled is
                // downloaded again from the device by its key. IsEnableChanged is indexed in step
                // with Sources, so it must have at least as many entries.
                for (int i = 0; i < deviceConfiguration.Sources.Length; i++)
                {
                    if (sourcesSettingsPanel.IsEnableChanged[i] && deviceConfiguration.Sources[i].IsEnabled == DataModels.CSource.SOURCE_DISABLED)
                    {
                        DownloadSourceFromDevice(deviceConfiguration.Sources[i].Key);
                    }
                }

                // CurrentSource is a 1-based key and is turned into an index by subtracting one,
                // so CurrentSource 3 reads Sources[2]. If that source is now disabled, the first
                // enabled source in array order takes over.
                if (deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].IsEnabled == DataModels.CSource.SOURCE_DISABLED)
                {
                    for (int i = 0; i < deviceConfiguration.Sources.Length; i++)
                    {
                        if (deviceConfiguration.Sources[i].IsEnabled != DataModels.CSource.SOURCE_DISABLED)
                        {
                            // The new current source is stored in the model before the device is
                            // told. The local change therefore holds even when
                            // CommandRequest_CanExecute is false and no command is sent.
                            deviceConfiguration.Device.CurrentSource = deviceConfiguration.Sources[i].Key;

                            CommandRequest.CommandArgsCurrentSource parameters = new CommandRequest.CommandArgsCurrentSource()
                            {
                                CurrentSource = deviceConfiguration.Device.CurrentSource
                            };

                            if (CommandRequest_CanExecute())
                            {

                                if (Command_CurrentSourceChanged(parameters) == 0) { }
                            }
                            // Only the first enabled source is used. If no source is enabled, the
                            // loop ends with no change and CurrentSource still refers to the
                            // disabled source.
                            break;
                        }
                    }
                    // SourceChanged runs whenever the current source was found disabled, whether
                    // or not a replacement was chosen.
                    SourceChanged();
                }

                #endregion SetSourceConfigurationOnDevice

                // These refreshes run after every OK, including when nothing on the device had to
                // be changed.
                SourceControl.Refresh();
                DataValidator();
                UpdateMainStatusBarState();
                SetIdle();
            };

            dialogBase.ShowDialog();

            sourcesSettingsPanel.DataChanged -= OnDataChanged;
            sourcesSettingsPanel = null;
        }

        #endregion SourcesSettings_Methods

        # region MemorySettings_Methods

        /// <summary>
        /// Shows the memory settings dialog. Its panel receives both Sources and Memories, because
        /// each memory refers to sources. On OK it applies the edits and reads back memories that
        /// were just disabled. It also picks a new current memory when the current one is no longer
        /// usable with the current source.
        /// </summary>
        private void OnMemorySettingsClicked(object sender, System.EventArgs e)
        {
            memoriesSettingsPanel = new Controls.MemoriesSettingsPanel()
            {
                LanguagePack = cultureManager.LanguagePack,
                Style = (Style)FindResource("Qualenia.MemoriesSettingsPanelStyle"),
                TagChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsMemoryTag>(Command_MemoryTagChanged, CommandRequest_CanExecute),
                IsEnabledChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsMemoryIsEnabled>(Command_MemoryIsEnabledChanged, CommandRequest_CanExecute),
                SourceChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsMemorySource>(Command_MemorySourceChanged, CommandRequest_CanExecute),
                Sources = this.deviceConfiguration.Sources,
                Memories = this.deviceConfiguration.Memories
            };
            memoriesSettingsPanel.DataChanged += OnDataChanged;

            // Unlike the group and source dialogs, this one is centred on its owner. Its size is
            // bounded by the main window's current ActualWidth and ActualHeight rather than by the
            // primary screen.
            dialogBase = new Controls.DialogBase()
            {
                Owner = Window.GetWindow(this),
                Width = 480,
                MaxWidth = ActualWidth,
                MaxHeight = ActualHeight,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Title = CultureManager.GetString(cultureManager.LanguagePack, "8.2"),
                DialogBaseButtonsText = CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = Controls.DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = false,
                DialogContent = memoriesSettingsPanel
            };
            dialogBase.OkEvent += delegate
            {
                SetBusy();
                memoriesSettingsPanel.ApplyChanges();

                #region SetMemoryConfigurationOnDevice

                // Same rule as for sources: a memory that was toggled in this dialog and is now
                // disabled is downloaded again by its key. IsEnableChanged runs in step with
                // Memories.
                for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
                {
                    if (memoriesSettingsPanel.IsEnableChanged[i] && deviceConfiguration.Memories[i].IsEnabled == DataModels.CMemory.MEMORY_DISABLED)
                    {
                        DownloadMemoryFromDevice(deviceConfiguration.Memories[i].Key);
                    }
                }

                // A new current memory is needed when the current one is disabled or its
                // MemorySourceRefs lacks the current source's key. Both keys are 1-based, so
                // CurrentMemory 2 with CurrentSource 1 checks Memories[1] against Sources[0].Key.
                if (deviceConfiguration.Memories[deviceConfiguration.Device.CurrentMemory - 1].IsEnabled == DataModels.CMemory.MEMORY_DISABLED || !deviceConfiguration.Memories[deviceConfiguration.Device.CurrentMemory - 1].MemorySourceRefs.Contains(deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].Key))
                {
                    for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
                    {
                        // The replacement is the first enabled memory that references the current
                        // source. If none matches, CurrentMemory keeps its value and none of the
                        // dependent views below are updated.
                        if (deviceConfiguration.Memories[i].IsEnabled != DataModels.CMemory.MEMORY_DISABLED && deviceConfiguration.Memories[i].MemorySourceRefs.Contains(deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].Key))
                        {
                            // As with sources, the model takes the new key first and the device
                            // command is sent only when CommandRequest_CanExecute allows it.
                            deviceConfiguration.Device.CurrentMemory = deviceConfiguration.Memories[i].Key;

                            CommandRequest.CommandArgsCurrentMemory parameters = new CommandRequest.CommandArgsCurrentMemory()
                            {
                                CurrentMemory = deviceConfiguration.Device.CurrentMemory
                            };

                            if (CommandRequest_CanExecute())
                            {
                                Command_CurrentMemoryChanged(parameters);
                            }

                            // After a switch, the routing and sound system controls learn the new
                            // memory before the output selection, channel links, crossover,
                            // equalizer and delay data are refreshed. Section pinpoints are
                            // destroyed and then rebuilt for it.
                            IORoutingControl.CurrentMemory = deviceConfiguration.Device.CurrentMemory;
                            IORoutingControl.OutputRefresh();
                            SoundSystemControl.CurrentMemory = deviceConfiguration.Device.CurrentMemory;

                            RefreshOutputChannelSelected();
                            IORoutingControl.RefreshOutputChannelsLink();

                            UpdateCrossoverData();
                            UpdateEqualizerData();
                            UpdateDelayData();

                            SetWPoints();
                            DestroySectionsPinpoints();
                            CreateSectionsPinpoints();
                            break;
                        }
                    }
                }
                #endregion SetMemoryConfigurationOnDevice

                // The memory and zone controls are refreshed after every OK, even when the current
                // memory stayed the same.
                MemoryControl.Refresh();
                ZoneControl.Refresh();
                SetIdle();
            };
            dialogBase.ShowDialog();

            memoriesSettingsPanel.DataChanged -= OnDataChanged;
            memoriesSettingsPanel = null;
        }

        #endregion MemorySettings_Methods

        # region User_Tuning_Settings_Methods

        /// <summary>
        /// Shows the user tuning panel in a dialog that takes the owner's area and has no buttons.
        /// The confirming work is hung on Closed instead of OK. DataChanged and HelpClicked are
        /// routed to the window while the dialog is open.
        /// </summary>
        private void OnUserTuningSettingsClicked(object sender, System.EventArgs e)
        {
            userTuningSettingsPanel = new Controls.UserTuningSettingsPanel()
            {
                LanguagePack = cultureManager.LanguagePack,
                Style = (Style)FindResource("Qualenia.UserTuningSettingsPanel"),
                UserTuning = this.deviceConfiguration.UserTuning,
                TagChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsUserTuningTag>(Command_UserTuningTagChanged, CommandRequest_CanExecute),
                SectionChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsUserTuningSection>(Command_UserTuningSectionChanged, CommandRequest_CanExecute),
                TypeChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsUserTuningType>(Command_UserTuningTypeChanged, CommandRequest_CanExecute),
                BypassRestoreChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsUserTuningBypassRestore>(Command_UserTuningBypassRestoreChanged, CommandRequest_CanExecute),
                SamplingFrequency = deviceConfiguration.Device.SamplingFrequency
            };
            userTuningSettingsPanel.DataChanged += OnDataChanged;
            userTuningSettingsPanel.HelpClicked += OnHelpClicked;

            dialogBase = new Controls.DialogBase()
            {
                Owner = Window.GetWindow(this),
                Autosize = DialogBase.AutosizeType.SameOwnerArea,
                Title = CultureManager.GetString(cultureManager.LanguagePack, "34.0"),
                DialogBaseButtonsText = CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = Controls.DialogBase.DialogBaseVisibleButtons.None,
                IsToolTip = false,
                DialogContent = userTuningSettingsPanel
            };
            // The panel is handed the dialog that hosts it. This can only happen once dialogBase
            // has been created.
            userTuningSettingsPanel.Owner = dialogBase;

            // Closed is raised however the dialog ends, so the tuning name is set and the tuning
            // control refreshed on every close.
            dialogBase.Closed += delegate
            {
                userTuningSettingsPanel.UserTuningSetName();
                UserTuningControl.Refresh();
            };

            dialogBase.ShowDialog();

            // Both handlers attached above are removed before the field is cleared.
            userTuningSettingsPanel.DataChanged -= OnDataChanged;
            userTuningSettingsPanel.HelpClicked -= OnHelpClicked;
            userTuningSettingsPanel = null;
        }

        #endregion User_Tuning_Settings_Methods

        # region Settings_Methods

        /// <summary>
        /// Shows the general settings dialog. The panel is given the device, culture and settings
        /// managers, the current connection state and the sampling frequency command. A factory
        /// reset button on the panel is routed to ResetFactoryDefaultButton_Click while the dialog
        /// is open. On OK, only the aspects whose values changed are refreshed, and the settings
        /// are saved.
        /// </summary>
        private void OnSettingsClicked(object sender, System.EventArgs e)
        {
            settingsPanel = new Controls.SettingsPanel()
            {
                LanguagePack = cultureManager.LanguagePack,
                Style = (Style)FindResource("Qualenia.SettingsPanelStyle"),
                SamplingFrequencyChangedCommand = new CommandRequest.RelayCommand<CommandRequest.CommandArgsSamplingFrequency>(Command_SamplingFrequencyChanged, CommandRequest_CanExecute),
                Device = this.deviceConfiguration.Device,
                CultureManager = this.cultureManager,
                SettingsManager = this.settingsManager,
                IsDeviceConnected = isDeviceConnected
            };

            settingsPanel.ResetFactoryDefaultButtonClicked += ResetFactoryDefaultButton_Click;

            dialogBase = new Controls.DialogBase()
            {
                Owner = Window.GetWindow(this),
                Width = 450,
                Height = 500,
                Autosize = DialogBase.AutosizeType.None,
                Title = CultureManager.GetString(cultureManager.LanguagePack, "11.1"),
                DialogBaseButtonsText = CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = Controls.DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = false,
                DialogContent = settingsPanel
            };

            dialogBase.OkEvent += delegate
            {
                // These snapshots are taken before ApplyChanges. Afterwards, each comparison
                // triggers its refresh only when the matching value really changed.
                byte beforeSamplingFrequency = deviceConfiguration.Device.SamplingFrequency;
                string beforeLanguageCode = cultureManager.LanguageCode;
                bool beforeIsUnitOfMeaseureInInch = cultureManager.IsUnitOfMeaseureInInch;
                bool beforeAutoSnapshot = settingsManager.AutoSnapshot;

                // The frequency chosen in the panel is compared, since ApplyChanges has not yet
                // written it to the device.
                if (settingsPanel.PART_SamplingFrequencySelection.SelectedItem is Controls.SamplingFrequencyItem selected && selected.ItemValue != beforeSamplingFrequency)
                {
                    if (DialogMessageBox.Show(CultureManager.GetString(cultureManager.LanguagePack, "1.2.5"), CultureManager.GetString(cultureManager.LanguagePack, "1.2.0"), CultureManager.GetButtonsString(cultureManager.LanguagePack), DialogBase.DialogBaseVisibleButtons.YesNo, DialogBase.DialogBaseButtonsPosition.Center, this) == DialogBase.DialogBaseResult.No)
                    {
                        // Answering No leaves the handler before ApplyChanges. None of the panel's
                        // settings are applied, not only the frequency.
                        return;
                    }
                }

                settingsPanel.ApplyChanges();

                // Language and unit are copied from settingsManager into cultureManager, so the
                // comparisons below see the values as they stand after ApplyChanges.
                cultureManager.LanguageCode = settingsManager.LanguageCode;
                cultureManager.IsUnitOfMeaseureInInch = settingsManager.IsUnitOfMeaseureInInch;

                // A new language reloads texts and tool tips, then runs DataValidator again.
                if (cultureManager.LanguageCode != beforeLanguageCode)
                {
                    SetLanguage();
                    SetToolTips();
                    DataValidator();
                }
                if (cultureManager.IsUnitOfMeaseureInInch != beforeIsUnitOfMeaseureInInch)
                {
                    SetUnitOfMeasure();
                }
                // Turning auto snapshot on starts its timer through
                // StartWithCheckAutoSnapshotTimer. Turning it off stops the timer and toggles the
                // work note control's auto snapshot state, which is skipped when WorkNoteControl
                // is null.
                if (settingsManager.AutoSnapshot != beforeAutoSnapshot)
                {
                    if (settingsManager.AutoSnapshot)
                    {
                        StartWithCheckAutoSnapshotTimer();
                    }
                    else
                    {
                        StopAutoSnapshotTimer();
                        if (this.WorkNoteControl != null)
                        {
                            // Dispatcher.Invoke waits until the toggle has run on the window's
                            // dispatcher thread, so SaveSettings below follows it.
                            this.Dispatcher.Invoke(new System.Action(() =>
                            {
                                this.WorkNoteControl.ToggleAutoSnapshot();
                            }), System.Windows.Threading.DispatcherPriority.Normal);
                        }
                    }
                }
                // Settings are saved on every OK that gets past the frequency question, whether or
                // not anything changed.
                settingsManager.SaveSettings();

                // This compares the device's stored frequency with the snapshot, not the panel
                // selection. After the notice, configuration changes are checked, and then the
                // configuration is downloaded from the device.
                if (deviceConfiguration.Device.SamplingFrequency != beforeSamplingFrequency)
                {
                    DialogMessageBox.Show(
                    CultureManager.GetString(cultureManager.LanguagePack, "1.2.6"),
                    CultureManager.GetString(cultureManager.LanguagePack, "1.2.0"),
                    CultureManager.GetButtonsString(cultureManager.LanguagePack),
                    DialogBase.DialogBaseVisibleButtons.Ok,
                    DialogBase.DialogBaseButtonsPosition.Center,
                    this);

                    CheckChanges_Configuration();
                    this.DownloadFromDevice();
                }
            };
            dialogBase.ShowDialog();

            settingsPanel.ResetFactoryDefaultButtonClicked -= ResetFactoryDefaultButton_Click;
            settingsPanel = null;
        }


        /// <summary>
        /// Shows the audio settings dialog. The panel gets the shared audio and graph settings
        /// manager and the DravoNix helper. OK calls its ApplyChanges. No panel events are attached
        /// here.
        /// </summary>
        private void OnAudioSettingsClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            audioSettingsPanel = new Controls.AudioSettingsPanel()
            {
                LanguagePack = cultureManager.LanguagePack,
                Style = (Style)FindResource("Qualenia.AudioSettingsPanelStyle"),
                AudioAndGraphSettingsManager = audioAndGraphSettingsManager,
                DravoNixHelper = dravoNixHelper
            };

            dialogBase = new Controls.DialogBase()
            {
                Owner = Window.GetWindow(this),
                Width = 320,
                MaxHeight = 340,
                Autosize = DialogBase.AutosizeType.AutosizeHeight,
                Title = CultureManager.GetString(cultureManager.LanguagePack, "11.2"),
                DialogBaseButtonsText = CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = Controls.DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = false,
                DialogContent = audioSettingsPanel
            };

            dialogBase.OkEvent += delegate
            {
                audioSettingsPanel.ApplyChanges();
            };

            dialogBase.ShowDialog();
        }

        #endregion Settings_Methods

        # region Info_Methods

        /// <summary>
        /// Shows the info panel. Equal minimum and maximum sizes fix the dialog at 320 by 300, and
        /// Close is its only button.
        /// </summary>
        private void OnInfoClicked(object sender, System.EventArgs e)
        {
            infoPanel = new Controls.InfoPanel()
            {
                LanguagePack = cultureManager.LanguagePack,
                Style = (Style)FindResource("Qualenia.InfoPanelStyle")
            };

            dialogBase = new Controls.DialogBase()
            {
                Owner = Window.GetWindow(this),
                MinWidth = 320,
                MaxWidth = 320,
                MinHeight= 300,
                MaxHeight = 300,
                Title = CultureManager.GetString(cultureManager.LanguagePack, "20.0"),
                DialogBaseButtonsText = CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = Controls.DialogBase.DialogBaseVisibleButtons.Close,
                IsToolTip = false,
                DialogContent = infoPanel
            };
            dialogBase.ShowDialog();

            infoPanel = null;
        }


        #endregion Info_Methods

        # region CommandRequest_Methods
        # region Common_CanExecute_Commands

        /// <summary>
        /// Can-execute guard for every relay command created in this file, also called directly
        /// before the current source or memory is sent. It returns false when there is no link
        /// protocol or commands are disabled. The argument is not read, and its null default allows
        /// calls with no arguments.
        /// </summary>
        private bool CommandRequest_CanExecute(object parameters = null)
        {
            if (linkProtocol == null || isCommandsDisabled)
                return false;

            return true;
        }

        #endregion  Common_CanExecute_Commands
        #endregion CommandRequest_Methods

        # region Command_Methods

        # region Device_Command_Methods

        /// <summary>
        /// From here on, the Command_ and Request_ methods pass their argument fields to
        /// linkProtocol unchanged and return its integer result. None of them checks linkProtocol
        /// for null, so they rely on CommandRequest_CanExecute having passed.
        /// </summary>
        private int Command_SamplingFrequencyChanged(CommandRequest.CommandArgsSamplingFrequency parameters)
        {
            return linkProtocol.SetSamplingFrequency(parameters.SamplingFrequency);
        }

        private int Command_VolumeChanged(CommandRequest.CommandArgsVolume parameters)
        {
            return linkProtocol.SetVolume(parameters.Volume);
        }

        /// <summary>
        /// The first Invoke uses Send priority to disable the layout and show the busy state
        /// without the progress bar. The link call is then queued at ContextIdle, below Render, so
        /// pending rendering runs first and the busy state can be drawn before the call blocks. res
        /// is captured by the closure; Invoke is synchronous, so it holds the link result on
        /// return.
        /// </summary>
        private int Command_CurrentSourceChanged(CommandRequest.CommandArgsCurrentSource parameters)
        {
            int res = 0;
            this.Dispatcher.Invoke(new Action(() =>
            {
                SetLayout(false);
                SetBusy();
                StatusBarControl.ProgressBarVisibility = Visibility.Collapsed;
            }), DispatcherPriority.Send);

            this.Dispatcher.Invoke(new Action(() =>
            {
                res = linkProtocol.SetCurrentSource(parameters.CurrentSource);
            }), DispatcherPriority.ContextIdle);

            // These run directly on the calling thread after both dispatcher calls have returned.
            // The layout is re-enabled and the window made idle only once the link call has
            // finished.
            SetLayout(true);
            SetIdle();
            return res;
        }

        /// <summary>
        /// Same sequence as Command_CurrentSourceChanged, applied to the current memory.
        /// </summary>
        private int Command_CurrentMemoryChanged(CommandRequest.CommandArgsCurrentMemory parameters)
        {
            int res = 0;
            this.Dispatcher.Invoke(new Action(() =>
            {
                SetLayout(false);
                SetBusy();
                StatusBarControl.ProgressBarVisibility = Visibility.Collapsed;
            }), DispatcherPriority.Send);

            this.Dispatcher.Invoke(new Action(() =>
            {
                res = linkProtocol.SetCurrentMemory(parameters.CurrentMemory);
            }), DispatcherPriority.ContextIdle);

            SetLayout(true);
            SetIdle();
            return res;
        }

        private int Command_SetMute(CommandRequest.CommandArgsMute parameters)
        {
            return linkProtocol.SetMute(parameters.Mute);
        }

        /// <summary>
        /// Device-level commands that carry no data: the link call alone decides the returned
        /// result.
        /// </summary>
        private int Command_ClearSessionData()
        {
            return linkProtocol.ClearSessionData();
        }

        private int Command_FinalizeDevice()
        {
            return linkProtocol.SetFinalize();
        }

        private int Command_LoadSetupFromMemoryDevice()
        {
            return linkProtocol.SetLoadSetupFromMemory();
        }

        private int Command_ResetFactoryDefaultDevice(CommandRequest.CommandArgs parameters)
        {
            return linkProtocol.SetResetFactoryDefault();
        }

        private int Command_SetStartSyncDevice()
        {
            return linkProtocol.SetStartSync();
        }

        private int Command_SetEndSyncDevice()
        {
            return linkProtocol.SetEndSync();
        }

        #endregion Device_Command_Methods

        # region InputChannels_Command_Methods

        // Read diagnostic
        private int Request_InputChannelDigitalClipChanged(CommandRequest.RequestArgsInputChannelDigitalClip parameters, out byte[] response)
        {
            // Reads the digital clip state of one input channel of a source. The device's bytes
            // come back through response, and the return value is the link's result.
            return linkProtocol.GetInputChannelDigitalClip(parameters.SourceRef, parameters.InputChannelRef, out response);
        }

        private int Command_InputChannelTagChanged(CommandRequest.CommandArgsInputChannelTag parameters)
        {
            // Tags are sent with an explicit TagLength beside the Tag value, as in every tag
            // command here.
            return linkProtocol.SetInputChannelTag(parameters.SourceRef, parameters.InputChannelRef, parameters.TagLength, parameters.Tag);
        }

        private int Command_InputChannelSensitivityChanged(CommandRequest.CommandArgsInputChannelSensitivity parameters)
        {
            return linkProtocol.SetInputChannelSensitivity(parameters.SourceRef, parameters.InputChannelRef, parameters.Sensitivity);
        }

        private int Command_InputChannelIsEnabledChanged(CommandRequest.CommandArgsInputChannelIsEnabled parameters)
        {
            return linkProtocol.SetInputChannelIsEnabled(parameters.SourceRef, parameters.InputChannelRef, parameters.IsEnabled);
        }

        #endregion InputChannels_Command_Methods

        # region OutputChannel_Command_Methods

        private int Request_OutputChannelDigitalClipChanged(CommandRequest.RequestArgsOutputChannelDigitalClip parameters, out byte[] response)
        {
            // Reads the digital clip state of an output channel. Unlike the input version, it is
            // addressed by the output channel alone, with no source.
            return linkProtocol.GetOutputChannelDigitalClip(parameters.OutputChannelRef, out response);
        }

        private int Command_OutputChannelTagChanged(CommandRequest.CommandArgsOutputChannelTag parameters)
        {
            return linkProtocol.SetOutputChannelTag(parameters.OutputChannelRef, parameters.TagLength, parameters.Tag);
        }

        private int Command_LevelChanged(CommandRequest.CommandArgsLevel parameters)
        {
            // Level is kept per memory and output channel. Tag, mute, solo, bridge, info and
            // enable state are addressed by output channel only.
            return linkProtocol.SetLevel(parameters.MemoryRef, parameters.OutputChannelRef, parameters.Level);
        }

        private int Command_OutputChannelMuteChanged(CommandRequest.CommandArgsOutputChannelMute parameters)
        {
            return linkProtocol.SetOutputChannelMute(parameters.OutputChannelRef, parameters.Mute);
        }

        private int Command_OutputChannelSoloChanged(CommandRequest.CommandArgsOutputChannelSolo parameters)
        {
            return linkProtocol.SetOutputChannelSolo(parameters.OutputChannelRef, parameters.Solo);
        }

        private int Command_OutputChannelBridgeChanged(CommandRequest.CommandArgsOutputChannelBridge parameters)
        {
            return linkProtocol.SetOutputChannelBridge(parameters.OutputChannelRef, parameters.Bridge);
        }

        private int Command_OutputChannelInfoChanged(CommandRequest.CommandArgsOutputChannelInfo parameters)
        {
            return linkProtocol.SetOutputChannelInfo(parameters.OutputChannelRef, parameters.Info);
        }

        private int Command_OutputChannelIsEnabledChanged(CommandRequest.CommandArgsOutputChannelIsEnabled parameters)
        {
            return linkProtocol.SetOutputChannelIsEnabled(parameters.OutputChannelRef, parameters.IsEnabled);
        }

        #endregion OutputChannel_Command_Methods

        # region Mixer_Command_Methods

        private int Command_MixerValueChanged(CommandRequest.CommandArgsMixerSends parameters)
        {
            // All mixer sends of one source are set together in a single call.
            return linkProtocol.SetMixerSends(parameters.SourceRef, parameters.Sends);
        }

        #endregion Mixer_Command_Methods

        # region Source_Command_Methods

        private int Command_SourceTagChanged(CommandRequest.CommandArgsSourceTag parameters)
        {
            return linkProtocol.SetSourceTag(parameters.SourceRef, parameters.TagLength, parameters.Tag);
        }

        private int Command_SourceIsEnabledChanged(CommandRequest.CommandArgsSourceIsEnabled parameters)
        {
            return linkProtocol.SetSourceIsEnabled(parameters.SourceRef, parameters.IsEnabled);
        }

        #endregion Source_Command_Methods

        # region Group_Command_Methods

        private int Command_GroupTagChanged(CommandRequest.CommandArgsGroupTag parameters)
        {
            return linkProtocol.SetGroupTag(parameters.GroupRef, parameters.TagLength, parameters.Tag);
        }

        private int Command_GroupVolumeChanged(CommandRequest.CommandArgsGroupVolume parameters)
        {
            return linkProtocol.SetGroupVolume(parameters.GroupRef, parameters.Volume);
        }

        private int Command_GroupOutputChannelsChanged(CommandRequest.CommandArgsGroupOutputChannels parameters)
        {
            // Group output channels are given as indexes, while zone output channels are given as
            // refs; each list is passed on as received.
            return linkProtocol.SetGroupOutputChannels(parameters.GroupRef, parameters.OutputChannelsIndexes);
        }

        #endregion Group_Command_Methods

        # region Zone_Command_Methods

        private int Command_ZoneTagChanged(CommandRequest.CommandArgsZoneTag parameters)
        {
            return linkProtocol.SetZoneTag(parameters.ZoneRef, parameters.TagLength, parameters.Tag);
        }

        private int Command_ZoneVolumeChanged(CommandRequest.CommandArgsZoneVolume parameters)
        {
            return linkProtocol.SetZoneVolume(parameters.ZoneRef, parameters.Volume);
        }

        private int Command_ZoneOutputChannelsChanged(CommandRequest.CommandArgsZoneOutputChannels parameters)
        {
            return linkProtocol.SetZoneOutputChannels(parameters.ZoneRef, parameters.OutputChannelsRefs);
        }

        #endregion Zone_Command_Methods

        # region Delay_Command_Methods

        private int Command_TimeOfFlightChanged(CommandRequest.CommandArgsTimeOfFlight parameters)
        {
            // Time of flight, delay in samples and delay correction are all addressed per memory
            // and output channel.
            return linkProtocol.SetTimeOfFlight(parameters.MemoryRef, parameters.OutputChannelRef, parameters.TimeOfFlight);
        }

        private int Command_DelaySampleChanged(CommandRequest.CommandArgsDelayInSample parameters)
        {
            return linkProtocol.SetDelayInSample(parameters.MemoryRef, parameters.OutputChannelRef, parameters.DelayInSamples);
        }

        private int Command_DelayCorrectionChanged(CommandRequest.CommandArgsDelayCorrection parameters)
        {
            return linkProtocol.SetDelayCorrection(parameters.MemoryRef, parameters.OutputChannelRef, parameters.DelayCorrection);
        }

        #endregion Delay_Command_Methods

        #region Crossover_Command_Methods

        private int Command_CrossoverChanged(CommandRequest.CommandArgsCrossover parameters)
        {
            // Type, name, both filter orders and frequencies, phase inversion and both section
            // lists go to the device in one crossover call.
            return linkProtocol.SetCrossover(parameters.MemoryRef, parameters.OutputChannelRef, parameters.Type, parameters.Name, parameters.HighPassOrder, parameters.HighPassFrequency, parameters.LowPassOrder, parameters.LowPassFrequency, parameters.InvertPhase, parameters.HighPassSections, parameters.LowPassSections);
        }

        # endregion Crossover_Command_Methods

        # region Equalizer_Command_Methods

        private int Command_EqualizerSectionChanged(CommandRequest.CommandArgsEqualizerSection parameters)
        {
            // Output equalizer settings are addressed per memory and output channel.
            return linkProtocol.SetEqualizerSection(parameters.MemoryRef, parameters.OutputChannelRef, parameters.Sections);
        }

        private int Command_EqualizerTypeChanged(CommandRequest.CommandArgsEqualizerType parameters)
        {
            return linkProtocol.SetEqualizerType(parameters.MemoryRef, parameters.OutputChannelRef, parameters.Type);
        }

        private int Command_EqualizerBypassRestoreChanged(CommandRequest.CommandArgsEqualizerBypassRestore parameters)
        {
            return linkProtocol.SetEqualizerBypassRestore(parameters.MemoryRef, parameters.OutputChannelRef, parameters.BypassRestore);
        }

        #endregion Equalizer_Command_Methods

        # region InputEqualizer_Command_Methods

        private int Command_InputEqualizerSectionChanged(CommandRequest.CommandArgsInputEqualizerSection parameters)
        {
            // Input equalizer settings are addressed per source and input channel, not per memory.
            return linkProtocol.SetInputEqualizerSection(parameters.SourceRef, parameters.InputChannelRef, parameters.Sections);
        }

        private int Command_InputEqualizerTypeChanged(CommandRequest.CommandArgsInputEqualizerType parameters)
        {
            return linkProtocol.SetInputEqualizerType(parameters.SourceRef, parameters.InputChannelRef, parameters.Type);
        }

        private int Command_InputEqualizerBypassRestoreChanged(CommandRequest.CommandArgsInputEqualizerBypassRestore parameters)
        {
            return linkProtocol.SetInputEqualizerBypassRestore(parameters.SourceRef, parameters.InputChannelRef, parameters.BypassRestore);
        }

        #endregion InputEqualizer_Command_Methods

        # region InputDelay_Command_Methods

        private int Command_InputDelayInSample(CommandRequest.CommandArgsInputDelayInSample parameters)
        {
            // The input delay is given in samples for one input channel of a source.
            return linkProtocol.SetInputDelayInSample(parameters.SourceRef, parameters.InputChannelRef, parameters.InputDelayInSamples);
        }
        
        # endregion  InputDelay_Command_Methods

        #region Memory_Command_Methods

        private int Command_MemoryTagChanged(CommandRequest.CommandArgsMemoryTag parameters)
        {
            // Memory tag change, sent with its length like the other tag commands.
            return linkProtocol.SetMemoryTag(parameters.MemoryRef, parameters.TagLength, parameters.Tag);
        }

        #endregion Memory_Command_Methods

        # endregion Command_Methods 
    }
}
