/*
 * Runs the main window's display layer: it wires and unwires the child controls' events, clears
 * their data, applies language and units, fills the status bar counters and title, and computes
 * the shared frequency axis for the response plots. EvaluateWPoints builds the wpoints array of
 * normalized angular frequencies and resets the plots to flat 0 dB traces. SetWPoints then hands
 * that array to the current memory's equalizers and crossovers and redraws all graphs, so it has
 * to follow EvaluateWPoints. Most methods read the shared deviceConfiguration and return early, or
 * skip a group of controls, when it or one of its sections is null.
 */
using System;
using System.Numerics;
using System.ServiceModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using System.Windows.Threading;
using Microsoft.Win32;
using System.IO.Ports;
using DataInterfaces;
using GraphTools;
using Interfaces;
using DataModels;
using DeviceData;
using System.Windows.Forms;
using System.Media;
using Controls;
using Culture;
using System.Xml.Schema;
using System.Resources;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Windows.Markup;
using System.Drawing.Printing;


namespace bitComposer
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    /// 

    public partial class MainWindow : Window, IDestroyer
    {
        // PRIVATE METHODS
        /// \brief This method is used to subscribe all event handlers for the application "main window" layout
        private void CreateLayoutEvents()
        {
            // With no device configuration nothing is subscribed at all, not even the graph,
            // status bar or update handlers further down.
            if (deviceConfiguration == null)
            {
                return;
            }
            // Handlers for optional features (groups, zones, memories, equalizers, crossovers,
            // delays, user tuning) are attached only when the configuration has that section. Each
            // += adds another subscription, so calling this twice without DestroyLayoutEvents in
            // between makes every handler run twice.
            if (deviceConfiguration.Groups != null)
            {
                GroupVolumeControl.ModifyButtonClicked += OnGroupsSettingsClicked;
            }
            SourceControl.SourceSelectedChanged += OnSourceSelectionChanged;
            SourceControl.ModifyButtonClicked += OnSourceSettingsClicked;
            SourceControl.HelpClicked += OnHelpClicked;
            if (deviceConfiguration.Groups != null)
            {
                GroupVolumeControl.HelpClicked += OnHelpClicked;
            }
            if (deviceConfiguration.Zones != null)
            {
                ZoneControl.ZoneSelectedChanged += OnZoneSelectionChanged;
                ZoneControl.ModifyButtonClicked += OnZonesSettingsClicked;
                ZoneControl.HelpClicked += OnHelpClicked;
            }
            if (deviceConfiguration.Memories != null)
            {
                MemoryControl.MemorySelectedChanged += OnMemorySelectionChanged;
                MemoryControl.ExportClicked += OnMemoryExportClicked;
                MemoryControl.ModifyClicked += OnMemorySettingsClicked;
                MemoryControl.HelpClicked += OnHelpClicked;
            }
            IORoutingControl.HelpClicked += OnHelpClicked;
            IORoutingControl.InputOutputSelectionChanged += OnIORoutingControlSelectionChanged;
            IORoutingControl.InputSettingsClicked += OnInputSettingsClicked;
            // Advanced input settings are wired when either input equalizers or input delays
            // exist; one of the two is enough.
            if (deviceConfiguration.InputEqualizers != null || deviceConfiguration.InputDelays != null)
            {
                IORoutingControl.InputAdvancedSettingsClicked += OnInputAdvancedSettingsClicked;
            }
            IORoutingControl.OutputSelectedChanged += OnOutputSelectionChanged;
            IORoutingControl.OutputSettingsClicked += OnOutputSettingsClicked;
            IORoutingControl.OutputChannelLinkLevelChanged += OnLevelChangedOutputChannelLink;
            if (deviceConfiguration.Equalizers != null)
            {
                EqualizerControl.ExportClicked += OnEqualizerExportClicked;
                EqualizerControl.CurrentSectionChanged += OnCurrentSectionChanged;
                EqualizerControl.EqualizerTypeChanged += OnEqualizerTypeChanged;
                EqualizerControl.OutputChannelLinkEqualizerChanged += OnEqualizerChangedOutputChannelLink;
                // OnEqualizerLostFocus is attached to both LostFocus and LostKeyboardFocus, so it
                // runs for either kind of focus loss and can run twice when both happen.
                EqualizerControl.LostFocus += OnEqualizerLostFocus;
                EqualizerControl.LostKeyboardFocus += OnEqualizerLostFocus;
                EqualizerControl.HelpClicked += OnHelpClicked;
            }
            if (deviceConfiguration.Crossovers != null)
            {
                CrossoverControl.ExportClicked += OnCrossoverExportClicked;
                // TaskStarting and TaskEnding are wired and removed together, so one is never
                // active without the other.
                CrossoverControl.TaskStarting += OnCrossoverBusy;
                CrossoverControl.TaskEnding += OnCrossoverIdle;
                CrossoverControl.OutputChannelLinkCrossoverChanged += OnCrossoverChangedOutputChannelLink;
                CrossoverControl.HelpClicked += OnHelpClicked;
            }
            if (deviceConfiguration.Delays != null)
            {
                DelayControl.DistanceSettingsClicked += OnSoundSystemDistanceClicked;
                DelayControl.OutputChannelLinkDelayChanged += OnDelayChangedOutputChannelLink;
                DelayControl.HelpClicked += OnHelpClicked;
            }
            if (deviceConfiguration.UserTuning != null)
            {
                UserTuningControl.AdvancedSettingsClicked += OnUserTuningSettingsClicked;
                UserTuningControl.HelpClicked += OnHelpClicked;
            }
            // From here on the subscriptions do not depend on the configuration's optional
            // sections.
            GraphControl.SelectedOutputChanged += OnGraphSelectedOutputChanged;
            GraphControl.SelectedSumChanged += OnGraphSelectedSumChanged;
            GraphControl.SelectedSectionChanged += OnGraphSelectedSectionChanged;
            GraphControl.GraphResizeToggleButtonChecked += OnGraphResizeToggleButtonChecked;
            GraphControl.GraphResizeToggleButtonUnchecked += OnGraphResizeToggleButtonUnchecked;
            GraphControl.HelpClicked += OnHelpClicked;
            // GraphControl and MonitorControl feed the same resize handlers, so those handlers can
            // receive either control as sender.
            MonitorControl.GraphResizeToggleButtonChecked += OnGraphResizeToggleButtonChecked;
            MonitorControl.GraphResizeToggleButtonUnchecked += OnGraphResizeToggleButtonUnchecked;
            MonitorControl.HelpClicked += OnHelpClicked;
            WorkNoteControl.TakeSnapshotEvent += OnSnapshotTaken;
            WorkNoteControl.LoadSnapshotEvent += OnSnapshotLoaded;
            WorkNoteControl.HelpClicked += OnHelpClicked;
            SoundSystemControl.HelpClicked += OnHelpClicked;
            StatusBarControl.LabelOkClicked += OnStatusBarLabelOkClicked;
            StatusBarControl.LabelInfoClicked += OnStatusBarLabelInfoClicked;
            StatusBarControl.LabelWarningClicked += OnStatusBarLabelWarningClicked;
            StatusBarControl.LabelErrorClicked += OnStatusBarLabelErrorClicked;
            StatusBarControl.LabelUpdateClicked += OnStatusBarLabelUpdateClicked;
            WebClient.UpdatesAvailable += WebClient_UpdatesAvailable;
        }

        /// <summary>
        /// Removes every subscription that CreateLayoutEvents can make, without repeating its null
        /// checks. Removing a handler that was never attached leaves a C# event unchanged, so this
        /// also works when CreateLayoutEvents skipped a section or returned early. Every control
        /// field referenced here must be non-null.
        /// </summary>
        private void DestroyLayoutEvents()
        {
            GroupVolumeControl.ModifyButtonClicked -= OnGroupsSettingsClicked;
            SourceControl.SourceSelectedChanged -= OnSourceSelectionChanged;
            SourceControl.ModifyButtonClicked -= OnSourceSettingsClicked;
            SourceControl.HelpClicked -= OnHelpClicked;
            GroupVolumeControl.HelpClicked -= OnHelpClicked;
            ZoneControl.ZoneSelectedChanged -= OnZoneSelectionChanged;
            ZoneControl.ModifyButtonClicked -= OnZonesSettingsClicked;
            ZoneControl.HelpClicked -= OnHelpClicked;
            MemoryControl.MemorySelectedChanged -= OnMemorySelectionChanged;
            MemoryControl.ExportClicked -= OnMemoryExportClicked;
            MemoryControl.ModifyClicked -= OnMemorySettingsClicked;
            MemoryControl.HelpClicked -= OnHelpClicked;
            IORoutingControl.HelpClicked -= OnHelpClicked;
            IORoutingControl.InputOutputSelectionChanged -= OnIORoutingControlSelectionChanged;
            IORoutingControl.InputSettingsClicked -= OnInputSettingsClicked;
            IORoutingControl.InputAdvancedSettingsClicked -= OnInputAdvancedSettingsClicked;
            IORoutingControl.OutputSelectedChanged -= OnOutputSelectionChanged;
            IORoutingControl.OutputSettingsClicked -= OnOutputSettingsClicked;
            IORoutingControl.OutputChannelLinkLevelChanged -= OnLevelChangedOutputChannelLink;
            EqualizerControl.ExportClicked -= OnEqualizerExportClicked;
            EqualizerControl.CurrentSectionChanged -= OnCurrentSectionChanged;
            EqualizerControl.EqualizerTypeChanged -= OnEqualizerTypeChanged;
            EqualizerControl.OutputChannelLinkEqualizerChanged -= OnEqualizerChangedOutputChannelLink;
            EqualizerControl.LostFocus -= OnEqualizerLostFocus;
            EqualizerControl.LostKeyboardFocus -= OnEqualizerLostFocus;
            EqualizerControl.HelpClicked -= OnHelpClicked;
            CrossoverControl.ExportClicked -= OnCrossoverExportClicked;
            CrossoverControl.TaskStarting -= OnCrossoverBusy;
            CrossoverControl.TaskEnding -= OnCrossoverIdle;
            CrossoverControl.OutputChannelLinkCrossoverChanged -= OnCrossoverChangedOutputChannelLink;
            CrossoverControl.HelpClicked -= OnHelpClicked;
            DelayControl.DistanceSettingsClicked -= OnSoundSystemDistanceClicked;
            DelayControl.OutputChannelLinkDelayChanged -= OnDelayChangedOutputChannelLink;
            DelayControl.HelpClicked -= OnHelpClicked;
            UserTuningControl.AdvancedSettingsClicked -= OnUserTuningSettingsClicked;
            UserTuningControl.HelpClicked -= OnHelpClicked;
            GraphControl.SelectedOutputChanged -= OnGraphSelectedOutputChanged;
            GraphControl.SelectedSumChanged -= OnGraphSelectedSumChanged;
            GraphControl.SelectedSectionChanged -= OnGraphSelectedSectionChanged;
            GraphControl.GraphResizeToggleButtonChecked -= OnGraphResizeToggleButtonChecked;
            GraphControl.GraphResizeToggleButtonUnchecked -= OnGraphResizeToggleButtonUnchecked;
            GraphControl.HelpClicked -= OnHelpClicked;
            MonitorControl.GraphResizeToggleButtonChecked -= OnGraphResizeToggleButtonChecked;
            MonitorControl.GraphResizeToggleButtonUnchecked -= OnGraphResizeToggleButtonUnchecked;
            MonitorControl.HelpClicked -= OnHelpClicked;
            WorkNoteControl.TakeSnapshotEvent -= OnSnapshotTaken;
            WorkNoteControl.LoadSnapshotEvent -= OnSnapshotLoaded;
            WorkNoteControl.HelpClicked -= OnHelpClicked;
            SoundSystemControl.HelpClicked -= OnHelpClicked;
            StatusBarControl.LabelOkClicked -= OnStatusBarLabelOkClicked;
            StatusBarControl.LabelInfoClicked -= OnStatusBarLabelInfoClicked;
            StatusBarControl.LabelWarningClicked -= OnStatusBarLabelWarningClicked;
            StatusBarControl.LabelErrorClicked -= OnStatusBarLabelErrorClicked;
            StatusBarControl.LabelUpdateClicked -= OnStatusBarLabelUpdateClicked;
            WebClient.UpdatesAvailable -= WebClient_UpdatesAvailable;
        }

        /// <summary>
        /// Blanks the display texts, detaches every data source from the child controls by setting
        /// it to null or 0, and empties the sound system items. Event subscriptions stay in place;
        /// DestroyLayoutEvents removes those separately.
        /// </summary>
        private void ResetLayout()
        {
            DisplayControl.TopText = "";
            DisplayControl.MiddleText = "";
            DisplayControl.BottomLeftText = "";
            DisplayControl.BottomRightText = "";
            MainVolumeControl.Device = null;
            GroupVolumeControl.OutputChannels = null;
            GroupVolumeControl.Groups = null;
            GroupVolumeControl.Group = null;
            SubVolumeControl.Groups = null;
            SubVolumeControl.SubGroup = null;
            SourceControl.Sources = null;
            SourceControl.Device = null;
            ZoneControl.Zones = null;
            ZoneVolumeControl.Zone = null;
            MemoryControl.Memories = null;
            MemoryControl.Device = null;
            IORoutingControl.InputChannels = null;
            IORoutingControl.Zones = null;
            IORoutingControl.Groups = null;
            IORoutingControl.CurrentSource = 0;
            IORoutingControl.CurrentMemory = 0;
            IORoutingControl.Levels = null;
            IORoutingControl.CurrentZone = 0;
            IORoutingControl.OutputChannels = null;
            IORoutingControl.Mixers = null;
            SoundSystemControl.Memories = null;
            SoundSystemControl.CurrentMemory = 0;
            SoundSystemControl.CurrentZone = 0;
            SoundSystemControl.Items.Clear();
            EqualizerControl.Equalizer = null;
            EqualizerControl.OutputChannels = null;
            CrossoverControl.Crossover = null;
            CrossoverControl.OutputChannels = null;
            DelayControl.SamplingFrequency = 0;
            DelayControl.Delay = null;
            DelayControl.Delays = null;
            DelayControl.OutputChannel = null;
            DelayControl.OutputChannels = null;
            DelayControl.Groups = null;
            DelayControl.Zone = null;
            UserTuningControl.UserTuning = null;
            GraphControl.OutputChannels = null;
            GraphControl.Zone = null;
            GraphControl.ResetSelections();
        }

        /// <summary>
        /// The language is applied before the unit of measure.
        /// </summary>
        private void SetCulture()
        {
            SetLanguage();
            SetUnitOfMeasure();
        }

        /// <summary>
        /// Copies the culture manager's current language pack to each child control. Each control
        /// is checked for null first, so a control that does not exist yet is skipped instead of
        /// throwing.
        /// </summary>
        private void SetLanguage()
        {
            if (MainVolumeControl != null)
            {
                MainVolumeControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (SourceControl != null)
            {
                SourceControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (ZoneControl != null)
            {
                ZoneControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (ZoneVolumeControl != null)
            {
                ZoneVolumeControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (GroupVolumeControl != null)
            {
                GroupVolumeControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (SubVolumeControl != null)
            {
                SubVolumeControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (MemoryControl != null)
            {
                MemoryControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (DisplayControl != null)
            {
                // DisplayControl gets no language pack. Only its bottom-left text is looked up by
                // code in the pack, so its other three texts are not localized here.
                DisplayControl.BottomLeftText = CultureManager.GetString(cultureManager.LanguagePack, DISPLAY_PANEL_BOTTOM_LEFT_TEXT_CODE);
            }
            if (IORoutingControl != null)
            {
                IORoutingControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (SoundSystemControl != null)
            {
                SoundSystemControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (EqualizerControl != null)
            {
                EqualizerControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (CrossoverControl != null)
            {
                CrossoverControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (DelayControl != null)
            {
                DelayControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (UserTuningControl != null)
            {
                UserTuningControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (GraphControl != null)
            {
                GraphControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (MonitorControl != null)
            {
                MonitorControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (WorkNoteControl != null)
            {
                WorkNoteControl.LanguagePack = cultureManager.LanguagePack;
            }
            if (FeatureMenuItem != null)
            {
                // The feature and wizard menu elements are rebuilt by CreateFeatureElements and
                // CreateWizardElements instead of receiving the pack.
                CreateFeatureElements();
            }
            if (WizardMenuItem != null)
            {
                CreateWizardElements();
            }
            if (StatusBarControl != null)
            {
                // SetIdle is called only once the status bar exists.
                SetIdle();
            }
        }

        /// <summary>
        /// Tallies the configuration's validation results by type into the status bar's info,
        /// warning and error counters, and ignores any other type. For example, results INFO,
        /// ERROR, ERROR give 1 info, 0 warnings and 2 errors. DataValidationResults must be
        /// non-null, since its Length is read directly.
        /// </summary>
        private void UpdateMainStatusBarState()
        {
            uint num_infos = 0;
            uint num_warnings = 0;
            uint num_errors = 0;
            for (int i = 0; i < deviceConfiguration.DataValidationResults.Length; ++i)
            {
                switch (deviceConfiguration.DataValidationResults[i].Type)
                {
                    case DataValidationResult.DataValidationResultType.INFO:
                        ++num_infos; break;
                    case DataValidationResult.DataValidationResultType.WARNING:
                        ++num_warnings; break;
                    case DataValidationResult.DataValidationResultType.ERROR:
                        ++num_errors; break;
                    default:
                        break;
                }
            }
            StatusBarControl.NumberInfo = num_infos;
            StatusBarControl.NumberWarnings = num_warnings;
            StatusBarControl.NumberErrors = num_errors;
        }

        /// <summary>
        /// Each tooltip is looked up by a string code in the current language pack. SetLanguage
        /// does not call this directly, so after a language change it has to run again before the
        /// tooltips follow. Every button and menu item referenced here must already exist.
        /// </summary>
        private void SetToolTips()
        {
            ProjectOpenButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "100.0");
            ProjectSaveAsButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "100.2");
            TemplateButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "100.43");
            ProgramDeviceButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "100.3");
            ReportButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "100.50");
            TriggersButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "100.5");
            FeatureMenuItem.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "100.6");
            WizardMenuItem.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "100.7");
            RtaToggleButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "100.38");
            MonitorToggleButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "100.30");
            AudioSettingsButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "100.39");
            SettingsButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "100.8");
            HelpButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "100.12");
            InfoButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "100.9");
        }

        /// <summary>
        /// Only IORoutingControl receives the unit flag. Unlike SetLanguage there is no null check
        /// here, so the control must exist.
        /// </summary>
        private void SetUnitOfMeasure()
        {
            IORoutingControl.IsDistanceInInches = cultureManager.IsUnitOfMeaseureInInch;
        }

        /// <summary>
        /// Builds wpoints as frequency_response_length samples spaced evenly on a log scale from
        /// MIN_FREQUENCY to MAX_FREQUENCY. Each sample is stored as a normalized angular frequency
        /// 2πf/fs, with fs in Hz taken from CDevice.GetSamplingFrequencyHz. It then points every
        /// plot's view at that frequency span and the MIN_DB to MAX_DB range, and redraws flat 0 dB
        /// traces.
        /// </summary>
        private void EvaluateWPoints()
        {
            // A zero length or a missing configuration leaves wpoints and all plots untouched.
            if ((frequency_response_length == 0) || (deviceConfiguration == null)) { return; }
            
            wpoints = new double[frequency_response_length];
            
            // ratio is the log10 step between neighbouring points, so point i sits at
            // MIN_FREQUENCY·10^(ratio·i) and the last point lands exactly on MAX_FREQUENCY. For
            // example, a 20 to 20000 span with 4 points gives a step of 1 and frequencies of 20,
            // 200, 2000 and 20000. At least two points are needed, because the divisor is the
            // length minus one.
            double ratio = ((Math.Log10((double)MAX_FREQUENCY) - Math.Log10((double)MIN_FREQUENCY))) / (frequency_response_length - 1);
            
            for (int i = 0; i < frequency_response_length; i++)
            {
                wpoints[i] = ((2 * Math.PI * ((double)MIN_FREQUENCY * Math.Pow(10, ratio * i))) /
                    (CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency)));
            }
            // Dividing by π and multiplying by fs/2 undoes the normalization (2πf/fs/π·fs/2 = f),
            // so the axis limits are the first and last frequencies in Hz.
            var xMin = wpoints[0] / Math.PI * CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2.0;
            var xMax = wpoints[wpoints.Length - 1] / Math.PI * CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2.0;
            var yMin = MIN_DB;
            var yMax = MAX_DB;
            DataRect dataRect = new DataRect(xMin, yMin, xMax - xMin, yMax - yMin);
            for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
            {
                // plots is indexed like OutputChannels and must hold at least that many entries.
                plots[i].DataView = dataRect;
            }
            sumPlot.DataView = dataRect;
            eqSectionPlot.DataView = dataRect;
            // Clear and erase the 0dB lines
            for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
            {
                plots[i].DataCollection.Clear();
            }
            sumPlot.DataCollection.Clear();
            eqSectionPlot.DataCollection.Clear();
            // Re-draw the 0dB lines
            var x = wpoints[0] / Math.PI * CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2.0;
            // Only the sum trace gets points at MIN_DB before the first frequency and after the
            // last one. It therefore starts and ends at the bottom of the view and has two more
            // points than the other traces.
            sumPlot.DataCollection.Add(new System.Windows.Point(x, MIN_DB));
            for (int i = 0; i < wpoints.Length; i++)
            {
                x = wpoints[i] / Math.PI * CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2.0;
                for (int j = 0; j < deviceConfiguration.OutputChannels.Length; j++)
                {
                    plots[j].DataCollection.Add(new System.Windows.Point(x, 0));
                }
                sumPlot.DataCollection.Add(new System.Windows.Point(x, 0));
                eqSectionPlot.DataCollection.Add(new System.Windows.Point(x, 0));
            }
            x = wpoints[wpoints.Length - 1] / Math.PI * CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2.0;
            sumPlot.DataCollection.Add(new System.Windows.Point(x, MIN_DB));
        }

        /// <summary>
        /// Hands the current wpoints to each output's equalizer and crossover in the current
        /// memory, recomputes their responses and redraws every graph. It reads wpoints as
        /// EvaluateWPoints left it, so it must run after that method. Filters in other memories
        /// keep their previous WPoints.
        /// </summary>
        private void SetWPoints()
        {
            if (deviceConfiguration == null) { return; }

            for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
            {
                if (deviceConfiguration.Equalizers != null)
                {
                    // Device.CurrentMemory is 1-based: memory 1 is row 0 of the [memory, output]
                    // arrays, so CurrentMemory must be at least 1.
                    deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, i].WPoints = wpoints;
                    // Each section's response is evaluated before the equalizer's total response
                    // is computed.
                    for (int j = 0; j < deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, i].Sections.Length; j++)
                    {
                        deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, i].Sections[j].EvaluateFrequencyResponse();
                    }
                    deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, i].EvaluateTotalFrequencyResponse();
                }
                if (deviceConfiguration.Crossovers != null)
                {
                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, i].WPoints = wpoints;
                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, i].EvaluateFrequencyResponse();
                }
                // Each output is redrawn only after its equalizer and crossover have been
                // refreshed.
                DrawOutputGraph(i);
            }
            DrawEqSectionGraph(EqualizerControl.SelectedSection);
            DrawSectionsPinpoints();
            // CurrentOutputChannel is also 1-based, so output 1 brings plot 0 to the front. The
            // sum is drawn last, after every output is up to date.
            SetPlotOutputOnTop(IORoutingControl.CurrentOutputChannel - 1);
            DrawSumGraph();
        }

        /// <summary>
        /// Copies the device's SamplingFrequency value (not the Hz figure) to the equalizer and
        /// crossover of every memory and output, to matching input equalizers, and to the delay,
        /// routing and user tuning controls. Memories and OutputChannels are read without a null
        /// check, so both must exist.
        /// </summary>
        private void SetSamplingFrequency()
        {
            if (deviceConfiguration == null) { return; }
            
            for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
            {
                for (int j = 0; j < deviceConfiguration.OutputChannels.Length; j++)
                {
                    if (deviceConfiguration.Equalizers != null)
                    {
                        deviceConfiguration.Equalizers[i, j].SamplingFrequency = deviceConfiguration.Device.SamplingFrequency;
                    }
                    if (deviceConfiguration.Crossovers != null)
                    {
                        deviceConfiguration.Crossovers[i, j].SamplingFrequency = deviceConfiguration.Device.SamplingFrequency;
                    }
                }
            }
            if ((deviceConfiguration.Sources != null) && (deviceConfiguration.InputEqualizers != null))
            {
                for (int i = 0; i < deviceConfiguration.InputEqualizers.Length; i++)
                {
                    for (int j = 0; j < deviceConfiguration.Sources.Length; j++)
                    {
                        // An input equalizer collection is updated only if some source has as many
                        // input channels as the collection has entries. The first such source ends
                        // the search through break, so each collection is updated at most once,
                        // and a collection with no size match is left as it is. For example, a
                        // collection of 2 with sources of 4 and 2 channels matches the second
                        // source.
                        if (deviceConfiguration.InputEqualizers[i].Count == deviceConfiguration.Sources[j].InputChannels.Length)
                        {
                            for (int k = 0; k < deviceConfiguration.InputEqualizers[i].Count; k++)
                            {
                                // Null entries in the collection are skipped.
                                if (deviceConfiguration.InputEqualizers[i].ElementAt(k) != null)
                                {
                                    deviceConfiguration.InputEqualizers[i].ElementAt(k).SamplingFrequency = deviceConfiguration.Device.SamplingFrequency;
                                }
                            }
                            break;
                        }
                    }
                }
            }
            DelayControl.SamplingFrequency = deviceConfiguration.Device.SamplingFrequency;
            IORoutingControl.SamplingFrequency = deviceConfiguration.Device.SamplingFrequency;
            UserTuningControl.SamplingFrequency = deviceConfiguration.Device.SamplingFrequency;
        }

        /// \brief This method is used to update the application main title
        private void UpdateTitle()
        {
            // With no file name and no changes the title reads TITLE (vVERSION) -
            // DEFAULT_FILENAME. A set file name replaces DEFAULT_FILENAME, and unsaved changes add
            // a trailing asterisk.
            string title = App.TITLE + " (v" + App.VERSION + ") - ";
            // A name made only of whitespace counts as empty.
            if (string.IsNullOrWhiteSpace(fileNameDeviceConfiguration))
            {
                title += DEFAULT_FILENAME;
            }
            else
            {
                title += fileNameDeviceConfiguration;
            }
            if (IsModified)
            {
                title += "*";
            }
            this.Title = title;
        }
        
        /// <summary>
        /// Finds the output whose Key equals the event's OutputChannelIndex. Its plot is shown if
        /// it is ticked in the graph control or is the output selected in the routing control, and
        /// collapsed otherwise; then the sum is redrawn. SelectedOutputs is indexed by array
        /// position i while the match is made by Key. Only the first match is handled, and no match
        /// changes nothing.
        /// </summary>
        private void OnGraphSelectedOutputChanged(object sender, SelectedOutputEventArgs e)
        {
            if (plots != null)
            {
                for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
                {
                    if (deviceConfiguration.OutputChannels[i].Key == e.OutputChannelIndex)
                    {
                        // The routing control's current output stays visible even when it is
                        // unticked in the graph control.
                        if ((GraphControl.SelectedOutputs[i]) || (IORoutingControl.CurrentOutputChannel == deviceConfiguration.OutputChannels[i].Key))
                        {
                            plots[i].Visibility = Visibility.Visible;
                            SetPlotOutputOnTop(i);
                            DrawOutputGraph(i);
                        }
                        else
                        {
                            plots[i].Visibility = Visibility.Collapsed;
                        }
                        // The sum is redrawn whether the plot was shown or collapsed.
                        DrawSumGraph();
                        return;
                    }
                }
            }
        }
        private void OnGraphSelectedSumChanged(object sender, EventArgs e)
        {
            if (GraphControl.SelectedSum)
            {
                sumPlot.Visibility = Visibility.Visible;
            }
            else
            {
                // The sum and section plots use Hidden, which keeps their layout space, while
                // output plots use Collapsed, which gives it up. The sum is redrawn in both
                // branches.
                sumPlot.Visibility = Visibility.Hidden;
            }
            DrawSumGraph();
        }
        private void OnGraphSelectedSectionChanged(object sender, EventArgs e)
        {
            if (GraphControl.SelectedSection)
            {
                eqSectionPlot.Visibility = Visibility.Visible;
            }
            else
            {
                eqSectionPlot.Visibility = Visibility.Hidden;
            }
            // The section graph is redrawn for the equalizer control's selected section in both
            // branches.
            DrawEqSectionGraph(EqualizerControl.SelectedSection);
        }
    }
}
