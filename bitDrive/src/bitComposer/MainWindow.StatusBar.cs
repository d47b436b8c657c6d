/*
 * Handles the main window's status bar, the graph-resize toggle, snapshot loading, the update list
 * and the validator dialog, along with the busy/idle, validation and frequency-response helpers
 * they share. Most paths follow one order: mark the UI busy, detach IORoutingControl's handlers
 * and commands, rebind it to the current deviceConfiguration, reattach them, then set idle and
 * refresh the status bar. Data edits arrive through OnDataChanged, which revalidates, redraws
 * graphs for the selected 1-based output channel and flags the configuration as modified.
 * Validation results live on deviceConfiguration and are pushed to the single validator panel
 * while it is open. The dialogBase field holds whichever dialog was opened last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using DataInterfaces;
using DataModels;
using DeviceData;
using static WebClient;
using FormsCursor = System.Windows.Forms.Cursor;
using FormsCursors = System.Windows.Forms.Cursors;
using InputsCursors = System.Windows.Input.Cursors;
using InputsMouse = System.Windows.Input.Mouse;


namespace bitComposer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window,
        Interfaces.IDestroyer
    {
        #region OnGraphResize

        /// <summary>
        /// Switches the output view to reduced mode and rebinds IORoutingControl to the current
        /// configuration. The full detach, reload and reattach sequence runs twice before the
        /// reduced-tab settings are applied. The zone volume control is hidden here regardless of
        /// how many zones exist.
        /// </summary>
        private void OnGraphResizeToggleButtonChecked(object sender, EventArgs e)
        {
            // Zone and output selection are saved first and written back at the end, because the
            // rebind below resets IORoutingControl.CurrentZone to 0 and reassigns its collections.
            byte currentZone            = ZoneControl.CurrentZone;
            byte currentOutputChannel   = IORoutingControl.CurrentOutputChannel;


            // Set through the type rather than an instance, and before the rebind, so it is
            // already in place when IORoutingControl receives its data below.
            Controls.OutputPanel.IsOutputReducedView = true;
            
            // Commands are disabled and the three relay commands are cleared before any data is
            // swapped, so the control holds no volume, mute or solo command while its collections
            // change.
            DisableCommands();
            IORoutingControl.VolumeChangedCommand           = null;
            IORoutingControl.MuteChangedCommand             = null;
            IORoutingControl.SoloChangedCommand             = null;
            // Detaching with -= before the later += leaves each handler subscribed once, and none
            // of them is attached while the properties are cleared and reassigned.
            IORoutingControl.OutputDataChanged              -= OnDataChanged;
            IORoutingControl.Zones                          = null;
            IORoutingControl.Groups                         = null;
            IORoutingControl.CurrentSource                  = 0;
            IORoutingControl.CurrentMemory                  = 0;
            IORoutingControl.CurrentZone                    = 0;
            IORoutingControl.OutputSelectedChanged          -= OnOutputSelectionChanged;
            IORoutingControl.OutputSettingsClicked          -= OnOutputSettingsClicked;

            SetBusy(Culture.CultureManager.GetString(cultureManager.LanguagePack, "18.2"));

            // Reloads the control from deviceConfiguration. CurrentSource and CurrentMemory come
            // from the device record, while CurrentZone is taken from ZoneControl.
            IORoutingControl.OutputChannels                 = deviceConfiguration.OutputChannels;
            IORoutingControl.Sources                        = deviceConfiguration.Sources;
            IORoutingControl.Zones                          = deviceConfiguration.Zones;
            IORoutingControl.Groups                         = deviceConfiguration.Groups;
            IORoutingControl.CurrentSource                  = deviceConfiguration.Device.CurrentSource;
            IORoutingControl.CurrentMemory                  = deviceConfiguration.Device.CurrentMemory;
            IORoutingControl.Levels                         = deviceConfiguration.Levels;
            IORoutingControl.CurrentZone                    = ZoneControl.CurrentZone;
            // Handlers are reattached only after all data is in place.
            IORoutingControl.OutputDataChanged              += OnDataChanged;
            IORoutingControl.OutputSelectedChanged          += OnOutputSelectionChanged;
            IORoutingControl.OutputSettingsClicked          += OnOutputSettingsClicked;

            // Relay commands are created only when the configuration has output channels. Each one
            // pairs its handler with CommandRequest_CanExecute as its guard.
            if (deviceConfiguration.OutputChannels != null)
            {
                IORoutingControl.VolumeChangedCommand       = new CommandRequest.RelayCommand<CommandRequest.CommandArgsLevel>(Command_LevelChanged, CommandRequest_CanExecute);
                IORoutingControl.MuteChangedCommand         = new CommandRequest.RelayCommand<CommandRequest.CommandArgsOutputChannelMute>(Command_OutputChannelMuteChanged, CommandRequest_CanExecute);
                IORoutingControl.SoloChangedCommand         = new CommandRequest.RelayCommand<CommandRequest.CommandArgsOutputChannelSolo>(Command_OutputChannelSoloChanged, CommandRequest_CanExecute);
            }
            else
            {
                IORoutingControl.VolumeChangedCommand       = null;
                IORoutingControl.MuteChangedCommand         = null;
                IORoutingControl.SoloChangedCommand         = null;
            }

            // EnableCommands, SetIdle and UpdateMainStatusBarState close the sequence that
            // DisableCommands and SetBusy opened.
            EnableCommands();

            SetIdle();

            UpdateMainStatusBarState();
            
            // The same detach, reload and reattach sequence runs a second time. This pass does not
            // disable or clear the relay commands first; they are only replaced further down.
            IORoutingControl.OutputDataChanged              -= OnDataChanged;
            IORoutingControl.Zones                          = null;
            IORoutingControl.Groups                         = null;
            IORoutingControl.CurrentSource                  = 0;
            IORoutingControl.CurrentMemory                  = 0;
            IORoutingControl.CurrentZone                    = 0;
            IORoutingControl.OutputSelectedChanged          -= OnOutputSelectionChanged;
            IORoutingControl.OutputSettingsClicked          -= OnOutputSettingsClicked;

            SetBusy(Culture.CultureManager.GetString(cultureManager.LanguagePack, "18.2"));

            IORoutingControl.OutputChannels                 = deviceConfiguration.OutputChannels;
            IORoutingControl.Sources                        = deviceConfiguration.Sources;
            IORoutingControl.Zones                          = deviceConfiguration.Zones;
            IORoutingControl.Groups                         = deviceConfiguration.Groups;
            IORoutingControl.CurrentSource                  = deviceConfiguration.Device.CurrentSource;
            IORoutingControl.CurrentMemory                  = deviceConfiguration.Device.CurrentMemory;
            IORoutingControl.Levels                         = deviceConfiguration.Levels;
            IORoutingControl.CurrentZone                    = ZoneControl.CurrentZone;
            IORoutingControl.OutputDataChanged              += OnDataChanged;
            IORoutingControl.OutputSelectedChanged          += OnOutputSelectionChanged;
            IORoutingControl.OutputSettingsClicked          += OnOutputSettingsClicked;

            if (deviceConfiguration.OutputChannels != null)
            {
                IORoutingControl.VolumeChangedCommand       = new CommandRequest.RelayCommand<CommandRequest.CommandArgsLevel>(Command_LevelChanged, CommandRequest_CanExecute);
                IORoutingControl.MuteChangedCommand         = new CommandRequest.RelayCommand<CommandRequest.CommandArgsOutputChannelMute>(Command_OutputChannelMuteChanged, CommandRequest_CanExecute);
                IORoutingControl.SoloChangedCommand         = new CommandRequest.RelayCommand<CommandRequest.CommandArgsOutputChannelSolo>(Command_OutputChannelSoloChanged, CommandRequest_CanExecute);
            }
            else
            {
                IORoutingControl.VolumeChangedCommand       = null;
                IORoutingControl.MuteChangedCommand         = null;
                IORoutingControl.SoloChangedCommand         = null;
            }

            EnableCommands();

            SetIdle();

            UpdateMainStatusBarState();

            // Reduced-tab settings apply after both rebinds. OutputChannelLink is reset to 0.
            IORoutingControl.IsOutputTabReduced = true;
            IORoutingControl.OutputChannelLink = 0;
            ZoneVolumeControl.Visibility = Visibility.Hidden;

            // Restores the selection captured at entry.
            ZoneControl.CurrentZone             = currentZone;
            IORoutingControl.CurrentOutputChannel = currentOutputChannel;
        }

        /// <summary>
        /// Mirror of the checked handler with a single rebind. Afterwards the zone volume control
        /// may be shown again, depending on the zones.
        /// </summary>
        private void OnGraphResizeToggleButtonUnchecked(object sender, EventArgs e)
        {
            byte currentZone            = ZoneControl.CurrentZone;
            byte currentOutputChannel   = IORoutingControl.CurrentOutputChannel;


            // Cleared before the rebind, so the full view is in effect when the data is
            // reassigned.
            Controls.OutputPanel.IsOutputReducedView = false;
            
            // Same teardown as in the reduced-mode handler: commands are disabled, relay commands
            // are cleared and handlers are detached before the data is swapped.
            DisableCommands();
            IORoutingControl.VolumeChangedCommand           = null;
            IORoutingControl.MuteChangedCommand             = null;
            IORoutingControl.SoloChangedCommand             = null;
            IORoutingControl.OutputDataChanged              -= OnDataChanged;
            IORoutingControl.Zones                          = null;
            IORoutingControl.Groups                         = null;
            IORoutingControl.CurrentSource                  = 0;
            IORoutingControl.CurrentMemory                  = 0;
            IORoutingControl.CurrentZone                    = 0;
            IORoutingControl.OutputSelectedChanged          -= OnOutputSelectionChanged;
            IORoutingControl.OutputSettingsClicked          -= OnOutputSettingsClicked;

            SetBusy(Culture.CultureManager.GetString(cultureManager.LanguagePack, "18.2"));

            IORoutingControl.OutputChannels                 = deviceConfiguration.OutputChannels;
            IORoutingControl.Sources                        = deviceConfiguration.Sources;
            IORoutingControl.Zones                          = deviceConfiguration.Zones;
            IORoutingControl.Groups                         = deviceConfiguration.Groups;
            IORoutingControl.CurrentSource                  = deviceConfiguration.Device.CurrentSource;
            IORoutingControl.CurrentMemory                  = deviceConfiguration.Device.CurrentMemory;
            IORoutingControl.Levels                         = deviceConfiguration.Levels;
            IORoutingControl.CurrentZone                    = ZoneControl.CurrentZone;
            IORoutingControl.OutputDataChanged              += OnDataChanged;
            IORoutingControl.OutputSelectedChanged          += OnOutputSelectionChanged;
            IORoutingControl.OutputSettingsClicked          += OnOutputSettingsClicked;

            // Commands exist only when there are output channels; otherwise the control is left
            // with null commands.
            if (deviceConfiguration.OutputChannels != null)
            {
                IORoutingControl.VolumeChangedCommand       = new CommandRequest.RelayCommand<CommandRequest.CommandArgsLevel>(Command_LevelChanged, CommandRequest_CanExecute);
                IORoutingControl.MuteChangedCommand         = new CommandRequest.RelayCommand<CommandRequest.CommandArgsOutputChannelMute>(Command_OutputChannelMuteChanged, CommandRequest_CanExecute);
                IORoutingControl.SoloChangedCommand         = new CommandRequest.RelayCommand<CommandRequest.CommandArgsOutputChannelSolo>(Command_OutputChannelSoloChanged, CommandRequest_CanExecute);
            }
            else
            {
                IORoutingControl.VolumeChangedCommand       = null;
                IORoutingControl.MuteChangedCommand         = null;
                IORoutingControl.SoloChangedCommand         = null;
            }

            EnableCommands();

            SetIdle();

            UpdateMainStatusBarState();

            IORoutingControl.IsOutputTabReduced = false;
            // The zone volume control is shown only when there is more than one zone and the
            // selected zone has at least one output reference. Otherwise its visibility stays as
            // it was, for example still hidden from reduced mode. ZoneControl.CurrentZone is used
            // as 1-based, so zone 2 reads Zones[1].
            if (deviceConfiguration.Zones.Length > 1)
            {
                if (deviceConfiguration.Zones[ZoneControl.CurrentZone - 1].ZoneOutputChannelRefs.Count > 0)
                {
                    ZoneVolumeControl.Visibility = Visibility.Visible;
                }
            }

            // Restores the selection captured at entry, after the visibility check has read
            // ZoneControl.CurrentZone.
            ZoneControl.CurrentZone             = currentZone;
            IORoutingControl.CurrentOutputChannel = currentOutputChannel;
        }

        #endregion
        
        #region OnStatusBarLabelMaintenanceClicked

        /// <summary>
        /// Adds a snapshot of the live configuration to the work-note list, passing false through
        /// unchanged.
        /// </summary>
        private void OnSnapshotTaken(object sender, EventArgs e)
        {
            WorkNoteControl.AddSnapshot(deviceConfiguration, false);
        }

        /// <summary>
        /// Loads the snapshot whose Key matches snapshotRef, makes it the live configuration and
        /// rebuilds the whole UI around it.
        /// </summary>
        private void OnSnapshotLoaded(object sender, string snapshotRef)
        {
            // There is nothing to look up when the work note holds no snapshots.
            if(WorkNoteControl.Snapshots == null || WorkNoteControl.Snapshots.Length == 0)
            {
                return;
            }

            // Any ArgumentNullException raised inside this block is swallowed and the load simply
            // ends.
            try
            {
                // Single requires exactly one snapshot with this key.
                var snapshot = WorkNoteControl.Snapshots.Single(s => s.Key == snapshotRef);

                // The user can cancel at the warning before anything is changed.
                if (!LoadSnapshotWarning())
                {
                    return;
                }

                // A compatibility result of 0 continues the load. A result of 1 shows the mismatch
                // text from errors. Any other value ends the load without a message.
                var compatibility = CheckConfigDeviceCompatibility(out string errors, snapshot, false);
                if (compatibility != 0)
                {
                    if (compatibility == 1)
                    {
                        ConfigurationMismatch(errors);
                    }
                    return;
                }

                SetBusy();

                // The selection is captured before Destroyer tears down the layout, and it is
                // reapplied once the new layout and events exist.
                var currentZone = ZoneControl.CurrentZone;
                var currentOutputChannel = IORoutingControl.CurrentOutputChannel;

                // The order matters. The old layout and handlers are destroyed, then the snapshot
                // becomes the configuration. Filter responses are evaluated before panels refresh
                // and graphs are drawn. Events and commands are created only after the layout they
                // attach to.
                Destroyer();
                LoadNewDeviceConfiguration(snapshot);
                EvaluateFrequencyResponse();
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

                // The restored selection is applied first, then output highlighting and channel
                // links are refreshed to match it.
                ZoneControl.CurrentZone = currentZone;
                IORoutingControl.CurrentOutputChannel = currentOutputChannel;
                RefreshOutputChannelSelected();
                IORoutingControl.RefreshOutputChannelsLink();

                // The whole loaded configuration is revalidated so the status bar reflects the
                // snapshot.
                DataValidator();

                UpdateMainStatusBarState();

                // A loaded snapshot counts as an unsaved change and clears the finalized state.
                IsModified = true;
                IsDeviceFinalized = false;
                isCurrentDeviceConfigModified = true;

                SetIdle();

                // The configuration is sent to the hardware immediately only when a device is
                // connected; otherwise it stays local.
                if (IsDeviceConnected)
                {
                    UploadToDevice();
                }
            }
            catch(ArgumentNullException) { }
        }

        #endregion

        #region OnStatusBarUpdate

        /// <summary>
        /// The OK label has no action. Only the info, warning and error labels open the validator
        /// panel.
        /// </summary>
        private void OnStatusBarLabelOkClicked(object sender, EventArgs e)
        { }

        /// <summary>
        /// Info, warning and error clicks all open the same panel, which lists every result type
        /// together.
        /// </summary>
        private void OnStatusBarLabelInfoClicked(object sender, EventArgs e)
        {
            OpenValidatorPanel();
        }

        private void OnStatusBarLabelWarningClicked(object sender, EventArgs e)
        {
            OpenValidatorPanel();
        }

        private void OnStatusBarLabelErrorClicked(object sender, EventArgs e)
        {
            OpenValidatorPanel();
        }

        #endregion

        #region OnStatusBarLabelUpdateClicked()

        /// <summary>
        /// Builds and shows a modal dialog listing each available update with its version, followed
        /// by a localized link.
        /// </summary>
        private void OnStatusBarLabelUpdateClicked(object sender, EventArgs e)
        {
            var scrollViewer = new System.Windows.Controls.ScrollViewer
            {
                HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto
            };

            var stackPanel = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                Margin = new System.Windows.Thickness(10.0, 10.0, 10.0, 10.0),
            };


            // When updatesList is null or empty, the dialog shows only the link.
            if (updatesList != null && updatesList.Count > 0)
            {
                foreach (var updateItem in updatesList)
                {
                     var text = string.Empty;
                    // The label is chosen by opcode. NONE and unknown opcodes keep an empty label,
                    // so their line shows just the bullet and the version.
                    switch (updateItem.Key)
                    {
                        case UpdateOpcode.BIT_DRIVE_SOFTWARE:
                            text = App.APP_NAME + " " + Culture.CultureManager.GetString(cultureManager.LanguagePack, "21.2");
                            break;
                        case UpdateOpcode.FORZA_AF_BIT_FIRMWARE:
                            // The product code comes from the device Tag. It stays empty when no
                            // configuration or device is loaded.
                            var productCode = string.Empty;
                            if (deviceConfiguration != null && deviceConfiguration.Device != null)
                            {
                                productCode = deviceConfiguration.Device.Tag;
                            }
                            text = App.BRAND_NAME + " " + productCode + " " + Culture.CultureManager.GetString(cultureManager.LanguagePack, "21.3");
                            break;
                        case UpdateOpcode.QUALENIA_DRC_AC_FIRMWARE:
                            text = App.BRAND_NAME + " " + Culture.CultureManager.GetString(cultureManager.LanguagePack, "fea.2.3.0") + " " + Culture.CultureManager.GetString(cultureManager.LanguagePack, "21.3");
                            break;
                        case UpdateOpcode.NONE:
                        default:
                            break;
                    }

                    // The line is the bullet, the label, then " v." and the value's ToString. For
                    // example, a value that prints as 2.1 ends the line with "v.2.1".
                    var textBlock = new System.Windows.Controls.TextBlock
                    {
                        Margin = new System.Windows.Thickness(8.0, 4.0, 8.0, 4.0),
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        Text = "● " + text + " v." + updateItem.Value.ToString(),
                        FontFamily = FontFamily,
                        FontSize = FontSize,
                        Foreground = (System.Windows.Media.Brush)FindResource("Qualenia.White.Foreground")
                    };
                    stackPanel.Children.Add(textBlock);
                }
            }

            // The link text comes from the language pack. A click hands the URI string to
            // Process.Start.
            var hyperlink = new System.Windows.Documents.Hyperlink
            {
                NavigateUri = new System.Uri("https://qualenia.example/support/software-firmware/"),
                Foreground = (System.Windows.Media.Brush)FindResource("Qualenia.White.Foreground")
            };
            hyperlink.Inlines.Add(Culture.CultureManager.GetString(cultureManager.LanguagePack, "21.1"));
            hyperlink.RequestNavigate += (ls, le) =>
            {
                Process.Start(le.Uri.ToString());
            };

            var textBlock2 = new System.Windows.Controls.TextBlock
            {
                Margin = new System.Windows.Thickness(10.0, 8.0, 8.0, 4.0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                FontFamily = FontFamily,
                FontSize = FontSize,
                Foreground = (System.Windows.Media.Brush)FindResource("Qualenia.White.Foreground")
            };
            textBlock2.Inlines.Add(hyperlink);
            stackPanel.Children.Add(textBlock2);


            scrollViewer.Content = stackPanel;

            // The dialog is stored in the shared dialogBase field, which OpenValidatorPanel also
            // writes. ShowDialog blocks until it is closed.
            dialogBase = new Controls.DialogBase()
            {
                Owner = Window.GetWindow(this),
                Width = 480,
                Height = 520,
                Autosize = Controls.DialogBase.AutosizeType.None,
                Title = Culture.CultureManager.GetString(cultureManager.LanguagePack, "21.0"),
                DialogBaseButtonsText = Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = Controls.DialogBase.DialogBaseVisibleButtons.Close,
                IsToolTip = false,
                DialogContent = scrollViewer
            };

            dialogBase.ShowDialog();
        }

        #endregion

        /// <summary>
        /// Data based operation according to the OnDataChanged event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDataChanged(object sender, DataChangedEventArgs e)
        {
            // Reentrancy guard: a change raised while another is being handled is dropped, not
            // queued.
            if(isDataOnChangedLocked)
            {
                return;
            }
            isDataOnChangedLocked = true;

            int outputIndex;

            /////////////////////////////////////////////////////////////////////
            
            DataValidator(e.NewData);

			// The status bar is refreshed from the results DataValidator just produced for the
			// changed object and the whole configuration.
			UpdateMainStatusBarState();
			
            /////////////////////////////////////////////////////////////////////

            if (sender is Controls.CrossoverPanel)
            {
                //Output Crossover Panel
                outputIndex = IORoutingControl.CurrentOutputChannel;
                // CurrentOutputChannel is 1-based, and 0 means no channel is selected. For
                // example, channel 3 draws output graph index 2.
                if (outputIndex > 0)
                {
                    // Crossover Graph               
                    DrawOutputGraph(outputIndex - 1);
                    // The sum graph is redrawn after the channel graph so it includes the change.
                    DrawSumGraph();

                    // Sound System Control
                    if (SoundSystemControl != null && deviceConfiguration.OutputChannels != null && deviceConfiguration.Crossovers != null && SoundSystemControl.Items != null)
                    {
                        // The sound system item is matched by comparing its Number text with the
                        // output channel Key. The crossover for the current memory and that
                        // channel supplies its frequencies and phase, and any nonzero InvertPhase
                        // counts as inverted. First throws when no item matches, and the empty
                        // catch then leaves every item unchanged.
                        try
                        {
                            var item = SoundSystemControl.Items.First(o => o.Number == deviceConfiguration.OutputChannels[outputIndex - 1].Key.ToString());
                            item.CrossoverFrequencies = Controls.SoundSystemPanel.GetItemCrossoverInfo(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, outputIndex - 1]);
                            item.InvertedPhase = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, outputIndex - 1].InvertPhase == 0 ? false : true;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            else if (sender is Controls.EqualizerPanel)
            {
                //Output Equalizer Panel
                outputIndex = IORoutingControl.CurrentOutputChannel;
                // A single BiquadSection redraws that section's curve and pinpoint. A whole
                // CEqualizer redraws all pinpoints. Other data types redraw nothing.
                if (outputIndex > 0)
                {
                    //Section event
                    if (e.NewData is BiquadSection)
                    {
                        var id = (BiquadSection)e.NewData;
                        // Equalizer Graph
                        DrawOutputGraph(outputIndex - 1);
                        // The section curve and pinpoint are drawn after the channel graph and
                        // before the sum graph.
                        DrawEqSectionGraph(id);
                        DrawSectionPinpoint(id);
                        DrawSumGraph();
                    }
                    //Equalizer event
                    else if(e.NewData is CEqualizer)
                    {
                        // Equalizer Graph
                        DrawOutputGraph(outputIndex - 1);
                        DrawSectionsPinpoints();
                        DrawSumGraph();
                    }
                }
            }
			
            // Every change that passes the guard, from any sender, marks the configuration
            // modified and not finalized.
            IsModified = true;
            IsDeviceFinalized = false;

            isCurrentDeviceConfigModified = true;

            // The lock is released only after all redraws and flags are done.
            isDataOnChangedLocked = false;

        }
		
        /// <summary>
        /// Evaluates Filters Frequency Response on
        /// a mathematical function level.
        /// </summary>
        private void EvaluateFrequencyResponse()
        {
            // Recomputes every crossover and equalizer response for each memory and output channel
            // pair, then the input equalizers. For example, 2 memories and 4 outputs give 8 calls.
            if (deviceConfiguration == null)
                return;

            // Memories and OutputChannels are read without null checks, so both must be set once a
            // configuration exists.
            for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
            {
                for (int j = 0; j < deviceConfiguration.OutputChannels.Length; j++)
                {
                    EvaluateFrequencyResponse(deviceConfiguration.Memories[i].Key, deviceConfiguration.OutputChannels[j].Key);
                }
            }

            EvaluateInputsFrequencyResponse();
        }

        /// <summary>
        /// Keys are 1-based, so memory 1 and output 3 address cell [0, 2] in both Crossovers and
        /// Equalizers.
        /// </summary>
        private void EvaluateFrequencyResponse(byte memoryIndex, byte outputChannelIndex)
        {
            //Crossover - Evaluate frequency response
            deviceConfiguration.Crossovers[memoryIndex - 1, outputChannelIndex - 1].EvaluateFrequencyResponse();
            //Equalizer - Evaluate total frequency response
            deviceConfiguration.Equalizers[memoryIndex - 1, outputChannelIndex - 1].EvaluateTotalFrequencyResponse();
        }
        
        /// <summary>
        /// For each input equalizer set, the first source whose input channel count equals the
        /// set's size is taken as its match. The set's non-null equalizers are then evaluated once
        /// and the source search stops. Sets that match no source are skipped.
        /// </summary>
        private void EvaluateInputsFrequencyResponse()
        {
            if( deviceConfiguration.InputEqualizers != null)
            {
                for (int i = 0; i < deviceConfiguration.InputEqualizers.Length; i++)
                {
                    for (int j = 0; j < deviceConfiguration.Sources.Length; j++)
                    {
                        if(deviceConfiguration.InputEqualizers[i].Count == (deviceConfiguration.Sources[j].InputChannels.Length))
                        {
                            for(int k = 0; k < deviceConfiguration.InputEqualizers[i].Count; k++)
                            {
                                if (deviceConfiguration.InputEqualizers[i].ElementAt(k) != null) { 
                                    deviceConfiguration.InputEqualizers[i].ElementAt(k).EvaluateTotalFrequencyResponse();               
                                }
                            }
                            // Stops after the first matching source, so each set is evaluated at
                            // most once even if several sources share its size.
                            break;
                        }
                    }
                }
            }
        }

        #region Busy and Idle

        /// <summary>
        /// Busy state with the default busy text from the language pack.
        /// </summary>
        private void SetBusy()
        {
            SetBusy(Culture.CultureManager.GetString(cultureManager.LanguagePack, "18.1"));
        }
        
        /// <summary>
        /// Adjusts the UI to signal the User to wait
        /// </summary>
        private void SetBusy(string text)
        {
            // Sets the status text and both cursor APIs: the Windows Forms cursor and WPF
            // Mouse.OverrideCursor, which applies across the WPF application until it is replaced.
            StatusBarControl.Text = text;
            FormsCursor.Current = FormsCursors.WaitCursor;
            var cursor = InputsCursors.Wait;
            InputsMouse.OverrideCursor = cursor;
        }
        
        /// <summary>
        /// Adjusts the UI to signal the User tha the device
        /// is available for input
        /// </summary>
        private void SetIdle()
        {
            // Reuses SetBusy only to write the idle text. The wait cursor it sets is immediately
            // replaced with the arrow on both APIs, and OverrideCursor stays assigned, now to the
            // arrow.
            SetBusy(Culture.CultureManager.GetString(cultureManager.LanguagePack, "18.0"));
            FormsCursor.Current = FormsCursors.Arrow;
            System.Windows.Input.Cursor cursor = InputsCursors.Arrow;
            InputsMouse.OverrideCursor = cursor;
        }

        #endregion

        /// <summary>
        /// Applies the device's current source. It first moves to a memory that lists that source
        /// if the current one does not, then pushes source, memory and input data to the controls
        /// and rebuilds the output graphs.
        /// </summary>
        private void SourceChanged()
        {
            // Validate memorySet from source
            if (!deviceConfiguration.Memories[deviceConfiguration.Device.CurrentMemory - 1].MemorySourceRefs.Contains(deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].Key))
            {
                // Invalid memory

                var currentMemory = deviceConfiguration.Device.CurrentMemory - 1;
                // Circular search that starts at the memory after the current one. With 4 memories
                // and CurrentMemory 2, it checks indexes 2, 3, 0 and finally 1, the current memory
                // itself. The first enabled memory listing the source becomes current; if none
                // qualifies, CurrentMemory is left unchanged.
                for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
                {
                    currentMemory++;
                    if (currentMemory >= deviceConfiguration.Memories.Length)
                        currentMemory = 0;

                    if (deviceConfiguration.Memories[currentMemory].IsEnabled != CMemory.MEMORY_DISABLED && deviceConfiguration.Memories[currentMemory].MemorySourceRefs.Contains(deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].Key))
                    {
                        // The device record is updated before sending. The command goes out only
                        // when CommandRequest_CanExecute allows it, but the memory and zone
                        // controls refresh either way.
                        deviceConfiguration.Device.CurrentMemory = deviceConfiguration.Memories[currentMemory].Key;
                        var arg = new CommandRequest.CommandArgsCurrentMemory() { CurrentMemory = deviceConfiguration.Device.CurrentMemory };
                        if (CommandRequest_CanExecute(null))
                        {
                            Command_CurrentMemoryChanged(arg);
                        }
                        MemoryControl.Refresh();
                        ZoneControl.Refresh();
                        break;
                    }
                }
            }

            // The controls receive the source and the possibly changed memory. Input channels come
            // from the current source, cast to CInputChannel[].
            IORoutingControl.CurrentSource = deviceConfiguration.Device.CurrentSource;
            IORoutingControl.CurrentMemory = deviceConfiguration.Device.CurrentMemory;
            IORoutingControl.InputChannels = (CInputChannel[])deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].InputChannels;
            SoundSystemControl.CurrentMemory = deviceConfiguration.Device.CurrentMemory;

            // id becomes true when any non-empty input equalizer or input delay set has as many
            // entries as the current source has input channels. It drives
            // CurrentInputsAdvancedSettings.
            var id = false;
            for (int j = 0; j < deviceConfiguration.InputEqualizers.Length; j++)
            {
                if (deviceConfiguration.InputEqualizers[j].Count == deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].InputChannels.Length
                    && deviceConfiguration.InputEqualizers[j].Count > 0)
                {
                    id = true;
                    break;
                }
            }
            for (int j = 0; j < deviceConfiguration.InputDelays.Length; j++)
            {
                if (deviceConfiguration.InputDelays[j].Count == deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].InputChannels.Length
                    && deviceConfiguration.InputDelays[j].Count > 0)
                {
                    id = true;
                    break;
                }
            }
            IORoutingControl.CurrentInputsAdvancedSettings = id;

            // Output-side data is refreshed for the new source and memory. Pinpoints are destroyed
            // before being recreated, and the selected output's plot is brought to the top by its
            // 0-based index.
            IORoutingControl.OutputRefresh();
            RefreshOutputChannelSelected();
            IORoutingControl.RefreshOutputChannelsLink();
            UpdateCrossoverData();
            UpdateEqualizerData();
            UpdateDelayData();
            SetWPoints();
            DestroySectionsPinpoints();
            CreateSectionsPinpoints();
            SetPlotOutputOnTop(IORoutingControl.CurrentOutputChannel - 1);
        }

        #region HELP

        /// <summary>
        /// Routes a help request raised by a panel to ShowHelp.
        /// </summary>
        private void OnHelpClicked(object sender, Help.HelpId helpId)
        {
            ShowHelp(helpId);
        }
        
        /// <summary>
        /// Help is looked up by id, the device product code and the culture manager. When
        /// HelpManager.ShowHelp returns false, a localized message box with an OK button is shown,
        /// owned by this window.
        /// </summary>
        private void ShowHelp(Help.HelpId helpId)
        {
            // Check language pack
            if(!Help.HelpManager.ShowHelp(helpId, deviceConfiguration.Device.ProductCode, cultureManager))
                Controls.DialogMessageBox.Show(Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.3.5"), 
                    Culture.CultureManager.GetString(cultureManager.LanguagePack, "1.3.0"), 
                    Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack), 
                    Controls.DialogBase.DialogBaseVisibleButtons.Ok, 
                    Controls.DialogBase.DialogBaseButtonsPosition.Center,
                    this);
        }

        #endregion
            
        
        /// <summary>
        /// Opens the validator dialog without blocking. Only one can be open at a time: a non-null
        /// validatorPanel means one is already shown, and the Closed handler clears it.
        /// </summary>
        private void OpenValidatorPanel()
        {
            if (validatorPanel != null)
                return;

            // Results are ordered errors first, then warnings, then info. Types other than these
            // three are left out.
            List<DataValidationResult> results = new List<DataValidationResult>();

            results.AddRange(Array.FindAll(deviceConfiguration.DataValidationResults, o => o.Type == DataValidationResult.DataValidationResultType.ERROR));
            results.AddRange(Array.FindAll(deviceConfiguration.DataValidationResults, o => o.Type == DataValidationResult.DataValidationResultType.WARNING));
            results.AddRange(Array.FindAll(deviceConfiguration.DataValidationResults, o => o.Type == DataValidationResult.DataValidationResultType.INFO));

            validatorPanel = new Controls.ValidatorPanel()
            {
                LanguagePack = cultureManager.LanguagePack,
                Style = (System.Windows.Style)FindResource("Qualenia.ValidatorPanelStyle"),
                ValidatorResults = results.ToArray()
            };

            // Overwrites the shared dialogBase field. Show is used rather than ShowDialog, so
            // editing continues and UpdateDataValidatorResults can update the open panel.
            dialogBase = new Controls.DialogBase()
            {
                Owner = Window.GetWindow(this),
                Width = 480,
                Height = 640,
                Autosize = Controls.DialogBase.AutosizeType.None,
                Title = Culture.CultureManager.GetString(cultureManager.LanguagePack, "19.0"),
                DialogBaseButtonsText = Culture.CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = Controls.DialogBase.DialogBaseVisibleButtons.Cancel,
                IsToolTip = false,
                DialogContent = validatorPanel,
            };

            // Clearing the field on close lets the next label click open a new panel.
            dialogBase.Closed += (ls, le) =>
            {
                validatorPanel = null;
            };

            // Open dialog
            dialogBase.Show();
        }

        /// <summary>
        /// Validates the whole configuration, then pushes the results to the panel if it is open.
        /// </summary>
        private void DataValidator()
        {
            deviceConfiguration.DataValidator(cultureManager.LanguagePack);
            UpdateDataValidatorResults();
        }

        /// <summary>
        /// When the changed object supports IDataValidation, it is validated first, then the whole
        /// configuration. Both run on every call.
        /// </summary>
        private void DataValidator(IData obj)
        {
            if (obj is IDataValidation)
                ((IDataValidation)obj).DataValidator(cultureManager.LanguagePack);
            deviceConfiguration.DataValidator(cultureManager.LanguagePack);
            UpdateDataValidatorResults();
        }

        /// <summary>
        /// Updates the panel only while it is open. It assigns the results array as stored, without
        /// the error, warning and info ordering used when the panel was opened.
        /// </summary>
        private void UpdateDataValidatorResults()
        {
            if (validatorPanel != null && validatorPanel.ValidatorResults != null && deviceConfiguration.DataValidationResults != null)
            { 
                validatorPanel.ValidatorResults = deviceConfiguration.DataValidationResults;
            }
        }
    }
}
