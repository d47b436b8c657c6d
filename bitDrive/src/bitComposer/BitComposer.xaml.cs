/*
 * Runs the RTA view of the main window. Checking the RTA toggle initializes and starts the audio
 * engine. It also fills the graph template's parameter expander with controls built in code, and
 * adds a right-hand dB scale with a bar plot and a dashed line plot, only one of which is visible
 * at a time. Unchecking the toggle undoes this in a fixed order: the engine is stopped first, then
 * the plots and controls are removed, and last the engine is finalized for the current source. The
 * reference-curve toggle in the panel loads x/y pairs from a text file into referenceCurvePlot,
 * and its level slider reloads the same file with an offset added to every y value. ShowRtaPlot
 * reads the limit controls that InitAlgorithmParametersWindow creates, so the panel must be built
 * before the plots are shown.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media.Media3D;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;

using System.Globalization;
using System.IO;
using GraphTools;
using Controls;
using Interfaces;
using DravoNix;
using Mouse = System.Windows.Input.Mouse;
using Settings;
using Culture;
using Link;
using DataModels;
using DeviceData;
using System.Windows.Controls.Primitives;
using Path = System.IO.Path;
using Cursors = System.Windows.Input.Cursors;
using File = System.IO.File;
using NumericUpDown = Controls.NumericUpDown;
using DataInterfaces;
using static WebClient;

namespace bitComposer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDestroyer
    {

        /// <summary>
        /// Looked up by name in GraphControl's template each time the RTA starts, and set back to
        /// null by ClearAlgorithmParams.
        /// </summary>
        private System.Windows.Controls.Expander PART_Expander;
        private System.Windows.Controls.StackPanel PART_AlgorithmParametersWindow;
        /// <summary>
        /// When checked, rtaPlotLines is shown; when unchecked, rtaPlotBars is shown.
        /// ClearAlgorithmParams does not null it, so it keeps the last instance built.
        /// </summary>
        private SwitchToggleButton BarsLineSwitch;
        /// <summary>
        /// These exist only between InitAlgorithmParametersWindow and ClearAlgorithmParams. When
        /// they are null, ShowRtaPlot uses MIN_DB_RTA_A and MAX_DB_RTA_A instead.
        /// </summary>
        private NumericUpDown GraphVerticalScaleUppLim;
        private NumericUpDown GraphVerticalScaleLowLim;
        private System.Windows.Controls.Primitives.ToggleButton ReferenceCurveToggleButton;
        private LevelSlider ReferenceCurveLevelSlider;
        private System.Windows.Controls.StackPanel ReferenceLevelStackPanel;
        /// <summary>
        /// Set only after a successful load, so a failed or cancelled pick keeps the previous name.
        /// The level slider reloads from this path.
        /// </summary>
        private string currentReferenceCurveFileName;
        private DialogBase dialogBase;

        #region #### Private graph controls ####

        /// <summary>
        /// LoadPlotLinesFromFile converts the first and last entries to Hz as w / π · fs / 2, so
        /// the values are read as radians per sample. The first entry gives the left edge and the
        /// last gives the right edge; for example, w = π at fs = 48000 gives 24000 Hz.
        /// </summary>
        private double[] wpoints;

        private ScaleHorizontalRuler scaleHorizontal;
        private ScaleVerticalRuler scaleVertical;

        /// <summary>
        /// Only its Length is used here, to place the RTA plots in z-order.
        /// </summary>
        private PlotLines[] plots;
        private PlotLines sumPlot;
        private PlotLines eqSectionPlot;
        private PinpointMarker[] eqSectionsPinpoints;
        private PinpointMarker eqPrevSectionPinpoint;

        private GraphGrid graphGrid;

        /// <summary>
        /// Its points are replaced on each successful load. They are cleared when either the
        /// reference toggle or the RTA toggle is unchecked.
        /// </summary>
        private PlotLines referenceCurvePlot;

        #endregion

        private bool isCommandsDisabled;



        private bool isDataOnChangedLocked = false;

        private const int PING_TIMEOUT_DEFAULT_INMS = 1000;
        private const int PING_FAILED_MAX_COUNT = 2;

        //@110.2.R00
        private const int AUTOSNAPSHOT_TIMEOUT_DEFAULT_INMS = 60000;

        private List<KeyValuePair<UpdateOpcode, Version>> updatesList = null;


        /// <summary>
        /// EnableMenuItem flags: MF_GRAYED greys and disables an item, MF_ENABLED re-enables it,
        /// and SC_CLOSE is the command ID of the window menu's Close item.
        /// </summary>
        private const uint MF_GRAYED = 0x00000001;
        private const uint MF_ENABLED = 0x00000000;
        private const uint SC_CLOSE = 0xF060;

        private ValidatorPanel validatorPanel;
        private OutputSettingsPanel outputSettingsPanel;
        private IOutputChannel settingsOutputChannel;
        private byte prevZoneIndex;

        private DistancePanel distancePanel;
        private InputSettingsPanel inputSettingsPanel;
        private InputAdvancedSettingsPanel inputAdvancedSettingsPanel;
        private ZonesSettingsPanel zonesSettingsPanel;
        private GroupsSettingsPanel groupsSettingsPanel;
        private SourcesSettingsPanel sourcesSettingsPanel;
        private MemoriesSettingsPanel memoriesSettingsPanel;
        private UserTuningSettingsPanel userTuningSettingsPanel;
        private SettingsPanel settingsPanel;
        private AudioSettingsPanel audioSettingsPanel;
        private InfoPanel infoPanel;
        private ConfigFromTemplatePanel configFromTemplatePanel;

        private Controls.Wizard.WizardWindow wizardWindow;

        private Controls.Trigger.TriggerPanel triggerPanel;

        private Controls.Feature.FeatureManager feaManager;

#region #### Statics ####

        #region #### Disable/Enable close button and menu item ####

        /// <summary>
        /// Passing false for bRevert returns the window menu's handle so it can be changed.
        /// EnableMenuItem then switches one item; SC_CLOSE with MF_GRAYED also disables the
        /// title-bar close button.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        #endregion

#endregion

#region #### Algorithm states events ####

        private void OnRtaToggleButtonChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // InitializeAudioEngine runs only when no engine is selected (BLANK), and a return of 0
                // means it succeeded. An engine in any other state, or a failed init, takes the
                // else branch.
                if (dravoNixHelper.FrameworkState == FrameworkStates.BLANK && InitializeAudioEngine(audioAndGraphSettingsManager.AudioSettings.Source, audioAndGraphSettingsManager.AcousticGraphSettings.RtaBands, audioAndGraphSettingsManager.AcousticGraphSettings.RtaAverage) == 0)
                {
                    // These stay disabled while the RTA runs. They are re-enabled only in the
                    // Unchecked handler's teardown.
                    AudioSettingsButton.IsEnabled = false;
                    MonitorToggleButton.IsEnabled = false;

                    // The panel is built first because ShowRtaPlot reads its limit controls.
                    // SetRtaPlotOnBottom must follow ShowRtaPlot because it sets the z-index of
                    // the plots that ShowRtaPlot creates.
                    InitAlgorithmParametersWindow();

                    ShowRtaPlot();
                    SetRtaPlotOnBottom();

                    // Start is called only when init left the engine READY. In any other state the
                    // panel and plots stay in place and nothing is started.
                    if (dravoNixHelper.FrameworkState == FrameworkStates.READY)
                    {
                        dravoNixHelper.Start();
                    }
                }
                else
                {
                    // @-110.3.R01 TK16
                    DialogMessageBox.Show(CultureManager.GetString(cultureManager.LanguagePack, "11.0.2.2"), CultureManager.GetString(cultureManager.LanguagePack, "11.0.2.1"), CultureManager.GetButtonsString(cultureManager.LanguagePack), DialogBase.DialogBaseVisibleButtons.Ok, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this));
                    e.Handled = false;
                    // Unchecking raises the Unchecked handler. It clears the reference curve and
                    // tears down an engine an earlier run left READY or PLAYING. After a failed
                    // init the engine is BLANK, and nothing else changes.
                    RtaToggleButton.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are written to the console and otherwise swallowed. Steps already
                // done before the throw are not undone.
                System.Console.WriteLine(ex.Message);
            }
        }

        private void OnRtaToggleButtonUnchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The reference curve is cleared and hidden whatever the engine state, even when
                // the check below skips teardown. Its toggle is not unchecked here;
                // ClearAlgorithmParams drops it from the panel instead.
                referenceCurvePlot.DataCollection.Clear();
                referenceCurvePlot.Visibility = System.Windows.Visibility.Hidden;
                // Teardown runs in this order: stop the engine, remove the plots and null their
                // fields, drop the parameter controls, then release the engine for the current
                // source. An engine left READY, because it did not start, is torn down the same
                // way; Stop refuses it and changes nothing.
                if (dravoNixHelper.FrameworkState >= FrameworkStates.READY)
                {
                    dravoNixHelper.Stop();

                    // HideRtaPlot nulls rtaPlotBars and rtaPlotLines. After that,
                    // BarsLineSwitch_CheckedUnchecked finds them null and does nothing.
                    HideRtaPlot();

                    ClearAlgorithmParams();

                    FinalizeAudioEngine(audioAndGraphSettingsManager.AudioSettings.Source);

                    // These buttons are re-enabled only on this branch. If the engine state is
                    // below READY, they stay as they were.
                    AudioSettingsButton.IsEnabled = true;
                    MonitorToggleButton.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

#endregion

#region #### Algorithm parameters ####

        /// <summary>
        /// Builds the parameter panel in code: a title, a bars/line switch, upper and lower Y-limit
        /// spinners, the reference-curve toggle, and a hidden level slider with its scale. Nothing
        /// is built if GraphControl is null or either template part is missing; in that case the
        /// limit fields stay null and ShowRtaPlot uses default limits.
        /// </summary>
        private void InitAlgorithmParametersWindow()
        {
            if (this.GraphControl != null)
            {
                PART_Expander = this.GraphControl.Template.FindName("PART_Expander", this.GraphControl) as System.Windows.Controls.Expander;
                PART_AlgorithmParametersWindow = this.GraphControl.Template.FindName("PART_AlgorithmParams", this.GraphControl) as System.Windows.Controls.StackPanel;
                if (PART_Expander != null && PART_AlgorithmParametersWindow != null)
                {
                    PART_Expander.Visibility = System.Windows.Visibility.Visible;
                    PART_Expander.IsExpanded = true;

                    // Cleared first so that a second start does not stack a duplicate set of
                    // controls.
                    PART_AlgorithmParametersWindow.Children.Clear();

                    TextBlock title = new TextBlock
                    {
                        Width = 100,
                        Margin = new Thickness(0, 0, 0, 0),
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        TextAlignment = System.Windows.TextAlignment.Center,
                        Text = CultureManager.GetString(cultureManager.LanguagePack, "32.2"),
                        FontFamily = this.FontFamily,
                        FontSize = this.FontSize,
                        FontWeight = FontWeights.Bold,
                        Foreground = (System.Windows.Media.Brush)this.FindResource("Qualenia.LightGray.Foreground"),
                        TextWrapping = System.Windows.TextWrapping.Wrap,
                        TextTrimming = System.Windows.TextTrimming.CharacterEllipsis
                    };
                    PART_AlgorithmParametersWindow.Children.Add(title);

                    // The bars image goes left of the switch and the line image right of it. This
                    // matches the handler: unchecked shows rtaPlotBars, checked shows
                    // rtaPlotLines.
                    StackPanel barsLinePanel = new StackPanel()
                    {
                        Orientation = System.Windows.Controls.Orientation.Horizontal,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Margin = new Thickness(0, 8, 0, 4)
                    };

                    System.Windows.Controls.Label barsImage = new System.Windows.Controls.Label
                    {
                        Width = 20,
                        Height = 20,
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Opacity = 0.5,
                        Foreground = (System.Windows.Media.Brush)this.FindResource("Qualenia.LightGray.Foreground"),
                        Style = (System.Windows.Style)this.TryFindResource("Qualenia.BarsPlotDrawingStyle")
                    };

                    // Each new switch starts unchecked, so every RTA start opens in bar mode. Both
                    // events go to one handler, which reads IsChecked.
                    BarsLineSwitch = new SwitchToggleButton
                    {
                        IsChecked = false,
                        Width = 48,
                        Height = 24,
                        Style = (System.Windows.Style)this.TryFindResource("Qualenia.SwitchToggleButtonStyle")
                    };
                    BarsLineSwitch.Checked += BarsLineSwitch_CheckedUnchecked;
                    BarsLineSwitch.Unchecked += BarsLineSwitch_CheckedUnchecked;

                    System.Windows.Controls.Label lineImage = new System.Windows.Controls.Label
                    {
                        Width = 20,
                        Height = 20,
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Opacity = 0.5,
                        Foreground = (System.Windows.Media.Brush)this.FindResource("Qualenia.LightGray.Foreground"),
                        Style = (System.Windows.Style)this.TryFindResource("Qualenia.BrokenLinePlotDrawingStyle")
                    };

                    barsLinePanel.Children.Add(barsImage);
                    barsLinePanel.Children.Add(BarsLineSwitch);
                    barsLinePanel.Children.Add(lineImage);
                    PART_AlgorithmParametersWindow.Children.Add(barsLinePanel);

                    TextBlock yAxisScale = new TextBlock
                    {
                        Margin = new Thickness(0, 8, 0, 4),
                        Width = 80,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        TextAlignment = System.Windows.TextAlignment.Center,
                        Text = CultureManager.GetString(cultureManager.LanguagePack, "32.6"),
                        FontFamily = this.FontFamily,
                        FontSize = this.FontSize,
                        Foreground = (System.Windows.Media.Brush)this.FindResource("Qualenia.LightGray.Foreground"),
                        TextWrapping = System.Windows.TextWrapping.Wrap,
                        TextTrimming = System.Windows.TextTrimming.CharacterEllipsis
                    };
                    PART_AlgorithmParametersWindow.Children.Add(yAxisScale);

                    // The stored upper value is used only if it is at most VERTICAL_SCALE_SUP_LIM;
                    // otherwise MAX_DB_RTA_A is used. The range runs from VERTICAL_SCALE_INF_LIM +
                    // VERTICAL_SCALE_STEP_DB to SUP_LIM, so the upper limit can never reach the
                    // lowest allowed lower limit.
                    GraphVerticalScaleUppLim = new NumericUpDown
                    {
                        Name = "YUppLim",
                        Width = 80,
                        Margin = new Thickness(4),
                        FontFamily = this.FontFamily,
                        FontSize = this.FontSize,
                        FontWeight = this.FontWeight,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                        Step = VERTICAL_SCALE_STEP_DB,
                        DecimalPlaces = 0,
                        Value = audioAndGraphSettingsManager != null && (audioAndGraphSettingsManager.AcousticGraphSettings.VerticalScaleUpperValue <= VERTICAL_SCALE_SUP_LIM) ? audioAndGraphSettingsManager.AcousticGraphSettings.VerticalScaleUpperValue : MAX_DB_RTA_A,
                        Maximum = VERTICAL_SCALE_SUP_LIM,
                        Minimum = VERTICAL_SCALE_INF_LIM + VERTICAL_SCALE_STEP_DB,
                        Foreground = (System.Windows.Media.Brush)this.FindResource("Qualenia.LightGray.Foreground"),
                        Background = (System.Windows.Media.Brush)this.FindResource("Qualenia.Main.Background"),
                        Style = (System.Windows.Style)this.FindResource("Qualenia.NumericUpDownStyle")
                    };
                    // The upper and lower spinners share GraphVerticalScaleLim_ValueChanged.
                    GraphVerticalScaleUppLim.ValueChanged += GraphVerticalScaleLim_ValueChanged;
                    PART_AlgorithmParametersWindow.Children.Add(GraphVerticalScaleUppLim);

                    // The stored lower value is used only if it is at least VERTICAL_SCALE_INF_LIM
                    // and at least one step below the stored upper value; otherwise MIN_DB_RTA_A
                    // is used. The gap is checked against the stored upper value, not against the
                    // upper spinner's value. For example, with a step of 5, a stored upper of 10
                    // and a stored lower of 8 differ by 2, so MIN_DB_RTA_A is chosen.
                    GraphVerticalScaleLowLim = new NumericUpDown
                    {
                        Name = "YLowLim",
                        Width = 80,
                        Margin = new Thickness(4),
                        FontFamily = this.FontFamily,
                        FontSize = this.FontSize,
                        FontWeight = this.FontWeight,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                        Step = VERTICAL_SCALE_STEP_DB,
                        DecimalPlaces = 0,
                        Value = audioAndGraphSettingsManager != null && (audioAndGraphSettingsManager.AcousticGraphSettings.VerticalScaleLowerValue >= VERTICAL_SCALE_INF_LIM) && ((double)audioAndGraphSettingsManager.AcousticGraphSettings.VerticalScaleUpperValue - (double)audioAndGraphSettingsManager.AcousticGraphSettings.VerticalScaleLowerValue >= VERTICAL_SCALE_STEP_DB) ? audioAndGraphSettingsManager.AcousticGraphSettings.VerticalScaleLowerValue : MIN_DB_RTA_A,
                        Minimum = VERTICAL_SCALE_INF_LIM,
                        Maximum = VERTICAL_SCALE_SUP_LIM - VERTICAL_SCALE_STEP_DB,
                        Foreground = (System.Windows.Media.Brush)this.FindResource("Qualenia.LightGray.Foreground"),
                        Background = (System.Windows.Media.Brush)this.FindResource("Qualenia.Main.Background"),
                        Style = (System.Windows.Style)this.FindResource("Qualenia.NumericUpDownStyle")
                    };
                    GraphVerticalScaleLowLim.ValueChanged += GraphVerticalScaleLim_ValueChanged;
                    PART_AlgorithmParametersWindow.Children.Add(GraphVerticalScaleLowLim);
                    
                    TextBlock referenceCurve = new TextBlock
                    {
                        Width = 100,
                        Margin = new Thickness(0, 8, 0, 4),
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        TextAlignment = System.Windows.TextAlignment.Center,
                        Text = CultureManager.GetString(cultureManager.LanguagePack, "32.11"),
                        FontFamily = this.FontFamily,
                        FontSize = this.FontSize,
                        Foreground = (System.Windows.Media.Brush)this.FindResource("Qualenia.LightGray.Foreground"),
                        TextWrapping = System.Windows.TextWrapping.Wrap,
                        TextTrimming = System.Windows.TextTrimming.CharacterEllipsis
                    };
                    PART_AlgorithmParametersWindow.Children.Add(referenceCurve);

                    // Checking it opens a file dialog and loads a curve; unchecking it clears the
                    // curve. Both handlers keep its tooltip in step with that state.
                    ReferenceCurveToggleButton = new System.Windows.Controls.Primitives.ToggleButton()
                    {
                        Width = 24,
                        Height = 24,
                        Margin = new Thickness(0, 4, 0, 4),
                        Padding = new Thickness(0),
                        BorderThickness = new Thickness(0),
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        Foreground = (System.Windows.Media.Brush)this.FindResource("Qualenia.LightGray.Foreground"),
                        Background = (System.Windows.Media.Brush)this.FindResource("Qualenia.PanelsIcon.Background"),
                        ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "32.13"),
                        Style = (System.Windows.Style)this.FindResource("Qualenia.ReferenceCurveToggleButtonStyle")
                    };
                    ReferenceCurveToggleButton.Checked += ReferenceCurveToggleButton_Checked;
                    ReferenceCurveToggleButton.Unchecked += ReferenceCurveToggleButton_Unchecked;
                    PART_AlgorithmParametersWindow.Children.Add(ReferenceCurveToggleButton);

                    // Starts hidden and is shown only after a curve loads. So the slider cannot be
                    // moved before currentReferenceCurveFileName is set.
                    ReferenceLevelStackPanel = new System.Windows.Controls.StackPanel()
                    {
                        Orientation = System.Windows.Controls.Orientation.Horizontal,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        Visibility = System.Windows.Visibility.Hidden
                    };
                    // Gives an offset from -24 to +24 in snapped 0.5 steps. The offset is added to
                    // every y value of the reference curve, and the y axis is in dB.
                    ReferenceCurveLevelSlider = new LevelSlider
                    {
                        Height = 120,
                        Minimum = -24,
                        Maximum = 24,
                        SmallChange = 0.5,
                        TickFrequency = 0.5,
                        IsSnapToTickEnabled = true,
                        Value = 0,
                        Style = (System.Windows.Style)this.FindResource("Qualenia.LevelSliderStyle")
                    };
                    ReferenceCurveLevelSlider.ValueChanged += ReferenceCurveLevelSlider_ValueChanged;
                    ReferenceLevelStackPanel.Children.Add(ReferenceCurveLevelSlider);

                    VolumeScale scaleVolume = new VolumeScale
                    {
                        Width = 18,
                        Margin = new Thickness(0),
                        TopLeftMargin = 10,
                        BottomRightMargin = 10,
                        ShowTicks = true,
                        FontSize = 10,
                        Minimum = 96,
                        Maximum = 0,
                        Foreground = (System.Windows.Media.Brush)this.FindResource("Qualenia.MediumGray.Foreground"),
                        Style = (System.Windows.Style)this.FindResource("Qualenia.ScaleStyle")
                    };
                    ReferenceLevelStackPanel.Children.Add(scaleVolume);

                    PART_AlgorithmParametersWindow.Children.Add(ReferenceLevelStackPanel);

                }
            }
        }

        /// <summary>
        /// Rereads the file on every change, so the offset always applies to the file's own values
        /// and does not accumulate. For example, a file y of -10 shows as -7.5 at 2.5 and as -11 at
        /// -1. The result code is ignored; on failure the plot keeps its previous points.
        /// </summary>
        private void ReferenceCurveLevelSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LoadPlotLinesFromFile(ref referenceCurvePlot, currentReferenceCurveFileName, ReferenceCurveLevelSlider.Value);
        }

        /// <summary>
        /// Returns 0 when the curve was loaded, -2 when a line does not split into exactly two
        /// fields, and -1 when any exception is thrown. plotLines is changed only on the 0 path,
        /// after the whole file has parsed.
        /// </summary>
        private int LoadPlotLinesFromFile(ref PlotLines plotLines, string fileName, double gain)
        {
            try
            {
                ObservableCollection<Point> plotPoints = new ObservableCollection<Point>();
                foreach (var fileLine in File.ReadLines(fileName))
                {
                    string line = fileLine.Trim();
                    // The line is trimmed before this test, so indented '*' lines are skipped too.
                    // A blank line is not skipped: it splits into zero fields and returns -2.
                    if (line.StartsWith("*")) continue;
                    // "100, -3.5", "100;-3.5" and "100 -3.5" each give two fields, because runs of
                    // separators leave only empty entries, which are removed. "1 2 3" gives three
                    // fields and returns -2.
                    string[] splittedLine = line.Split(new string[] { " ", ",", ";" }, StringSplitOptions.RemoveEmptyEntries);
                    if (splittedLine.Length == 2)
                    {
                        // Numbers are parsed with the invariant culture, so '.' is the decimal
                        // mark. Input like "1,5" is split at the comma instead of read as a
                        // decimal.
                        double x = double.Parse(splittedLine[0], System.Globalization.CultureInfo.InvariantCulture);
                        double y = double.Parse(splittedLine[1], System.Globalization.CultureInfo.InvariantCulture) + gain;
                        plotPoints.Add(new System.Windows.Point(x, y));
                    }
                    else
                    {
                        // Returns before plotLines is touched, so the curve already on screen
                        // stays.
                        return -2;
                    }
                }
                // The x range comes from the first and last wpoints, converted to Hz with the
                // device's sampling frequency. It does not come from the file's own x values.
                double minFreqX = wpoints[0] / Math.PI * CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2;
                double maxFreqX = wpoints[wpoints.Length - 1] / Math.PI * CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2;
                // The y range is fixed to MIN_DB..MAX_DB and does not follow the RTA limit
                // spinners. DataRect takes a corner and then a width and height, hence the
                // differences.
                double minAmplitYdB = MIN_DB;
                double maxAmplitYdB = MAX_DB;
                GraphTools.DataRect dataView = new DataRect(minFreqX, minAmplitYdB, maxFreqX - minFreqX, maxAmplitYdB - minAmplitYdB);
                plotLines.DataView = dataView;
                // Clearing and refilling happen only here, after every line has parsed. Points are
                // added in file order.
                plotLines.DataCollection.Clear();
                foreach (var plotPoint in plotPoints)
                {
                    plotLines.DataCollection.Add(plotPoint);
                }
                return 0;
            }
            catch
            { 
                // Any exception maps to -1: a missing file, a null name, a bad number, or a null
                // wpoints. Every such case thrown before the clear leaves the plot unchanged.
                return -1;
            }
        }

        private void ReferenceCurveToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // The dialog starts in a ReferenceCurves folder under App.DOCUMENTS_PATH. The path is
            // joined by string concatenation before Path.Combine, which gets a single argument.
            // Only one file can be picked.
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "Plot data files (*." + PLOTDATA_FILE_EXT + ")|*." + PLOTDATA_FILE_EXT + "|All files (*.*)|*.*",
                InitialDirectory = (Path.Combine(App.DOCUMENTS_PATH + "\\ReferenceCurves")),
                AddExtension = true,
                CheckPathExists = true,
                DefaultExt = PLOTDATA_FILE_EXT,
                FilterIndex = 0,
                RestoreDirectory = false,
                Title = CultureManager.GetString(cultureManager.LanguagePack, "32.11"),
                ValidateNames = true,
                SupportMultiDottedExtensions = true,
                AutoUpgradeEnabled = true,
                Multiselect = false
            };
            // On cancel or on any nonzero load result, the sender is unchecked. That raises
            // ReferenceCurveToggleButton_Unchecked, which clears and hides the curve and resets
            // the slider.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The first load uses the slider's current value. That value is 0 unless the
                // slider was moved, because both a new panel and the Unchecked handler leave it at
                // 0.
                if (LoadPlotLinesFromFile(ref referenceCurvePlot, openFileDialog.FileName, ReferenceCurveLevelSlider.Value) == 0)
                {
                    referenceCurvePlot.Visibility = System.Windows.Visibility.Visible;
                    ReferenceLevelStackPanel.Visibility = System.Windows.Visibility.Visible;
                    // Stored only on success, so the slider always reloads a file that has parsed
                    // once.
                    currentReferenceCurveFileName = openFileDialog.FileName;
                    ReferenceCurveToggleButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "32.14");
                }
                else
                {
                    ((ToggleButton)sender).IsChecked = false;
                }
            }
            else
            {
                ((ToggleButton)sender).IsChecked = false;
            }
        }

        /// <summary>
        /// Resetting the slider last raises ValueChanged when its value was not 0. That reloads the
        /// last file into the plot, which has just been hidden, so the points are filled again but
        /// stay out of view.
        /// </summary>
        private void ReferenceCurveToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            ReferenceCurveToggleButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "32.13");
            referenceCurvePlot.DataCollection.Clear();
            referenceCurvePlot.Visibility = System.Windows.Visibility.Hidden;
            ReferenceLevelStackPanel.Visibility = System.Windows.Visibility.Hidden;
            ReferenceCurveLevelSlider.Value = 0;
        }

        /// <summary>
        /// Drops the parameter panel and nulls the template-part and limit fields. The next
        /// InitAlgorithmParametersWindow looks the parts up again. BarsLineSwitch and the
        /// reference-curve controls are not nulled.
        /// </summary>
        private void ClearAlgorithmParams()
        {
            if (PART_Expander != null)
            {
                PART_Expander.IsExpanded = false;
            }
            if (GraphVerticalScaleUppLim != null)
            {
                GraphVerticalScaleUppLim = null;
            }
            if (GraphVerticalScaleLowLim != null)
            {
                GraphVerticalScaleLowLim = null;
            }
            if (PART_AlgorithmParametersWindow != null)
            {
                // Clearing the children detaches every control InitAlgorithmParametersWindow
                // built, including the reference toggle and level slider.
                PART_AlgorithmParametersWindow.Children.Clear();
                PART_AlgorithmParametersWindow = null;
            }
            if (PART_Expander != null)
            {
                PART_Expander.Visibility = System.Windows.Visibility.Collapsed;
                PART_Expander = null;
            }
        }

#endregion

#region #### Algorithm treatment ####
        /// <summary>
        /// Adds a linear vertical scale on the right and two RTA plots to the graph. It returns
        /// early, leaving the RTA fields as they were, when the graph is null.
        /// </summary>
        private void ShowRtaPlot()
        {
            if (GraphControl.Graph == null) return;

            // The limits come from the spinners when the panel exists, otherwise from MIN_DB_RTA_A
            // and MAX_DB_RTA_A.
            this.scaleVertical = new ScaleVerticalRuler
            {
                IsLogarithmic = false,
                Minimum = this.GraphVerticalScaleLowLim != null ? this.GraphVerticalScaleLowLim.Value : MIN_DB_RTA_A,
                Maximum = this.GraphVerticalScaleUppLim != null ? this.GraphVerticalScaleUppLim.Value : MAX_DB_RTA_A,
                Foreground = (Brush)this.FindResource("Qualenia.Graph.Foreground"),
                Background = Brushes.Transparent,
                FontSize = 12,
                FontWeight = FontWeights.DemiBold
            };
            GraphControl.Graph.AddRightScaleVertical(this.scaleVertical);

            // The bar plot has no border and a half-opacity black fill.
            this.rtaPlotBars = new PlotBars()
            {
                BorderBrush = Brushes.Black,
                BorderThickness = 0,
                FillBrush = new SolidColorBrush()
                {
                    Color = Colors.Black,
                    Opacity = 0.5
                }
            };

            // The line plot is a dashed half-opacity black line, width 4, with a transparent fill.
            this.rtaPlotLines = new PlotLines()
            {
                BorderBrush = new SolidColorBrush()
                {
                    Color = Colors.Black,
                    Opacity = 0.5
                },
                BorderThickness = 4,
                FillBrush = new SolidColorBrush()
                {
                    Color = Colors.Transparent
                },
                Visibility = System.Windows.Visibility.Visible,
                PlotDashStyle = DashStyles.Dash

            };

            // Both plots are always added; the switch only decides which one is visible.
            GraphControl.Graph.AddPlot(this.rtaPlotBars);
            GraphControl.Graph.AddPlot(this.rtaPlotLines);

            // A null switch counts as unchecked, so bars are shown.
            if (this.BarsLineSwitch != null && this.BarsLineSwitch.IsChecked == true)
            {
                rtaPlotBars.Visibility = System.Windows.Visibility.Hidden;
                rtaPlotLines.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                rtaPlotBars.Visibility = System.Windows.Visibility.Visible;
                rtaPlotLines.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Removes the scale and both plots and nulls their fields. It returns early, leaving the
        /// fields set, when the graph is null.
        /// </summary>
        private void HideRtaPlot()
        {
            if (this.GraphControl.Graph == null) return;

            GraphControl.Graph.RemoveRightScaleVertical(this.scaleVertical);
            this.scaleVertical = null;

            GraphControl.Graph.RemovePlot(this.rtaPlotBars);
            GraphControl.Graph.RemovePlot(this.rtaPlotLines);
            this.rtaPlotBars = null;
            this.rtaPlotLines = null;
        }



        /// <summary>
        /// Both RTA plots get the same z-index, int.MaxValue − (plots.Length + 3). For example, 3
        /// plots give int.MaxValue − 6. Both plots and the plots array must exist.
        /// </summary>
        private void SetRtaPlotOnBottom()
        {
            System.Windows.Controls.Panel.SetZIndex(this.rtaPlotBars, int.MaxValue - (this.plots.Length + 3));
            System.Windows.Controls.Panel.SetZIndex(this.rtaPlotLines, int.MaxValue - (this.plots.Length + 3));
        }

        /// <summary>
        /// Empties both plots and resets their DataView before switching visibility, so the newly
        /// shown plot starts blank until new data arrives. It does nothing once HideRtaPlot has
        /// nulled the plots.
        /// </summary>
        private void BarsLineSwitch_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (rtaPlotBars != null && rtaPlotLines != null)
            {
                rtaPlotBars.DataView = new DataRect();
                rtaPlotBars.DataCollection.Clear();
                rtaPlotLines.DataView = new DataRect();
                rtaPlotLines.DataCollection.Clear();
                if (this.BarsLineSwitch != null && this.BarsLineSwitch.IsChecked == true)
                {
                    rtaPlotBars.Visibility = System.Windows.Visibility.Hidden;
                    rtaPlotLines.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    rtaPlotBars.Visibility = System.Windows.Visibility.Visible;
                    rtaPlotLines.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }
#endregion
    }
}
