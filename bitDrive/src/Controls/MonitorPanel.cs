using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using CommandRequest;
using Culture;
using DataModels;
using DeviceData;
using DravoNix;
using GraphTools;
using Help;
using Settings;

namespace Controls
{
    /// <summary>
    /// The audio device monitor: each monitor channel of the device is fed by a probe, a set of
    /// sends over the device's test points, and is recorded through the device's own audio
    /// capture. The panel lets each monitor channel probe one test point (an input channel in
    /// Input mode, an output channel in Output mode), sends the probe to the device, and draws the
    /// spectrum of every monitor channel in its colour while it is shown.
    /// </summary>
    public class MonitorPanel : Control, ILanguage
    {
        #region Constants

        /// <summary>
        /// The default vertical range of the monitor's spectrum, in dBFS.
        /// </summary>
        public const double MAX_DB_RTA_E = 0d;

        public const double MIN_DB_RTA_E = -120d;

        /// <summary>
        /// The send given to the probed test point; every other send is 0.
        /// </summary>
        private const float PROBE_SEND_ON = 100f;

        public enum Mode : byte
        {
            Output = 0,
            Input = 1
        }

        #endregion

        #region Dependency Properties Declaration

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(MonitorPanel), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty ZoneProperty = DependencyProperty.Register("Zone", typeof(CZone), typeof(MonitorPanel), new FrameworkPropertyMetadata(OnTestPointsDataChanged));

        public static readonly DependencyProperty SourcesProperty = DependencyProperty.Register("Sources", typeof(CSource[]), typeof(MonitorPanel), new FrameworkPropertyMetadata(OnTestPointsDataChanged));

        public static readonly DependencyProperty OutputChannelsProperty = DependencyProperty.Register("OutputChannels", typeof(COutputChannel[]), typeof(MonitorPanel), new FrameworkPropertyMetadata(OnTestPointsDataChanged));

        public static readonly DependencyProperty MixersProperty = DependencyProperty.Register("Mixers", typeof(CMixer[,]), typeof(MonitorPanel), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty GroupsProperty = DependencyProperty.Register("Groups", typeof(CGroup[]), typeof(MonitorPanel), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty CurrentMemoryKeyProperty = DependencyProperty.Register("CurrentMemoryKey", typeof(byte), typeof(MonitorPanel), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty AudioDeviceConfigurationProperty = DependencyProperty.Register("AudioDeviceConfiguration", typeof(AudioDeviceConfiguration), typeof(MonitorPanel), new FrameworkPropertyMetadata(OnAudioDeviceConfigurationChanged));

        public static readonly DependencyProperty AudioAndGraphSettingsManagerProperty = DependencyProperty.Register("AudioAndGraphSettingsManager", typeof(AudioAndGraphSettingsManager), typeof(MonitorPanel), new FrameworkPropertyMetadata(OnAudioAndGraphSettingsManagerChanged));

        public static readonly DependencyProperty ModeToSelectProperty = DependencyProperty.Register("ModeToSelect", typeof(byte), typeof(MonitorPanel), new FrameworkPropertyMetadata((byte)Mode.Output, OnModeToSelectChanged));

        public static readonly DependencyProperty ModeVisibilityProperty = DependencyProperty.Register("ModeVisibility", typeof(Visibility), typeof(MonitorPanel), new FrameworkPropertyMetadata(Visibility.Visible, OnPartsVisibilityChanged));

        public static readonly DependencyProperty MonitorProbesVisibilityProperty = DependencyProperty.Register("MonitorProbesVisibility", typeof(Visibility), typeof(MonitorPanel), new FrameworkPropertyMetadata(Visibility.Visible, OnPartsVisibilityChanged));

        public static readonly DependencyProperty GraphResizeButtonVisibilityProperty = DependencyProperty.Register("GraphResizeButtonVisibility", typeof(Visibility), typeof(MonitorPanel), new FrameworkPropertyMetadata(Visibility.Visible, OnPartsVisibilityChanged));

        #endregion

        #region Private Members Declaration

        private ILanguagePack languagePack;

        // The panel's own audio engine, built when the monitor starts and released by
        // ResetDravoNixHelper.
        private DravoNixHelper dravoNixHelper;
        private CaptureItem captureItem;
        private FilterLibraryItem rtaFilterLibrary;
        private readonly List<FilterItem> rtaFilters = new List<FilterItem>();
        private readonly List<ParameterItem.ParameterValueChangedEventHandler> rtaHandlers = new List<ParameterItem.ParameterValueChangedEventHandler>();
        private readonly List<ParameterItem> rtaParameters = new List<ParameterItem>();

        // One spectrum line per monitor channel.
        private PlotLines[] plots;

        // The probe choices of the current mode; key 0 is "no test point".
        private ObservableCollection<TestPointItem> testPointCollection;

        // Template Parts
        private Graph PART_Graph;
        private ComboBox PART_ModeComboBox;
        private StackPanel PART_ProbesPanel;
        private Button PART_HelpButton;

        #endregion

        #region Public Properties

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// The zone whose outputs Output mode offers.
        /// </summary>
        public CZone Zone
        {
            get { return (CZone)GetValue(ZoneProperty); }
            set { SetValue(ZoneProperty, value); }
        }

        /// <summary>
        /// The sources whose input channels Input mode offers.
        /// </summary>
        public CSource[] Sources
        {
            get { return (CSource[])GetValue(SourcesProperty); }
            set { SetValue(SourcesProperty, value); }
        }

        public COutputChannel[] OutputChannels
        {
            get { return (COutputChannel[])GetValue(OutputChannelsProperty); }
            set { SetValue(OutputChannelsProperty, value); }
        }

        public CMixer[,] Mixers
        {
            get { return (CMixer[,])GetValue(MixersProperty); }
            set { SetValue(MixersProperty, value); }
        }

        public CGroup[] Groups
        {
            get { return (CGroup[])GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }

        public byte CurrentMemoryKey
        {
            get { return (byte)GetValue(CurrentMemoryKeyProperty); }
            set { SetValue(CurrentMemoryKeyProperty, value); }
        }

        /// <summary>
        /// Its AudioDevice is the capture the monitor records, its AudioDeviceMonitor the test
        /// points, monitor channels and probes.
        /// </summary>
        public AudioDeviceConfiguration AudioDeviceConfiguration
        {
            get { return (AudioDeviceConfiguration)GetValue(AudioDeviceConfigurationProperty); }
            set { SetValue(AudioDeviceConfigurationProperty, value); }
        }

        /// <summary>
        /// The electric graph settings give the spectrum's bands, averaging and vertical range.
        /// </summary>
        public AudioAndGraphSettingsManager AudioAndGraphSettingsManager
        {
            get { return (AudioAndGraphSettingsManager)GetValue(AudioAndGraphSettingsManagerProperty); }
            set { SetValue(AudioAndGraphSettingsManagerProperty, value); }
        }

        /// <summary>
        /// A Mode value, as a byte.
        /// </summary>
        public byte ModeToSelect
        {
            get { return (byte)GetValue(ModeToSelectProperty); }
            set { SetValue(ModeToSelectProperty, value); }
        }

        public Visibility ModeVisibility
        {
            get { return (Visibility)GetValue(ModeVisibilityProperty); }
            set { SetValue(ModeVisibilityProperty, value); }
        }

        public Visibility MonitorProbesVisibility
        {
            get { return (Visibility)GetValue(MonitorProbesVisibilityProperty); }
            set { SetValue(MonitorProbesVisibilityProperty, value); }
        }

        public Visibility GraphResizeButtonVisibility
        {
            get { return (Visibility)GetValue(GraphResizeButtonVisibilityProperty); }
            set { SetValue(GraphResizeButtonVisibilityProperty, value); }
        }

        public ILanguagePack LanguagePack
        {
            get { return languagePack; }
            set
            {
                languagePack = value;
                SetStrings();
            }
        }

        public HelpId HelpId { get; set; }

        /// <summary>
        /// Sends a monitor channel's probe to the device.
        /// </summary>
        public RelayCommand<CommandArgsAudioDeviceMonitorProbe> AudioDeviceMonitorProbeChangedCommand { get; set; }

        public RelayCommand<CommandArgsEqualizerBypassRestore> BypassRestoreOutputChangedCommand { get; set; }

        public ToggleButton PART_GraphResizeToggleButton;

        #endregion

        #region Events

        public event EventHandler GraphResizeToggleButtonChecked;

        public event EventHandler GraphResizeToggleButtonUnchecked;

        public event HelpRequestEventHandler HelpClicked;

        #endregion

        static MonitorPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MonitorPanel), new FrameworkPropertyMetadata(typeof(MonitorPanel)));
        }

        public MonitorPanel()
        {
            // The monitor records only while it is shown: hiding it (the main window's monitor
            // toggle, another tab of the input settings) stops the engine and clears the probes.
            IsVisibleChanged += OnIsVisibleChanged;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_Graph = Template.FindName("PART_Graph", this) as Graph;

            PART_ModeComboBox = Template.FindName("PART_ModeComboBox", this) as ComboBox;
            if (PART_ModeComboBox != null)
            {
                PART_ModeComboBox.SelectionChanged += OnModeComboBoxSelectionChanged;
            }

            PART_ProbesPanel = Template.FindName("PART_ProbesPanel", this) as StackPanel;

            PART_GraphResizeToggleButton = Template.FindName("PART_GraphResizeToggleButton", this) as ToggleButton;
            if (PART_GraphResizeToggleButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_GraphResizeToggleButton, true);
                PART_GraphResizeToggleButton.Checked += (ls, le) => GraphResizeToggleButtonChecked?.Invoke(ls, le);
                PART_GraphResizeToggleButton.Unchecked += (ls, le) => GraphResizeToggleButtonUnchecked?.Invoke(ls, le);
            }

            PART_HelpButton = Template.FindName("PART_HelpButton", this) as Button;
            if (PART_HelpButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_HelpButton, true);
                // HelpId is read at click time.
                PART_HelpButton.Click += (ls, le) => HelpClicked?.Invoke(ls, HelpId);
            }

            SetPartsVisibility();
            SetStrings();
            DrawControl();
        }

        #region Property callbacks

        private static void OnTestPointsDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MonitorPanel).DrawProbes();
        }

        private static void OnAudioDeviceConfigurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MonitorPanel panel = d as MonitorPanel;
            panel.DrawControl();
            panel.StartMonitor();
        }

        private static void OnAudioAndGraphSettingsManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MonitorPanel).DrawGraph();
        }

        private static void OnModeToSelectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MonitorPanel panel = d as MonitorPanel;
            if (panel.PART_ModeComboBox != null)
            {
                panel.PART_ModeComboBox.SelectedIndex = panel.ModeToSelect;
            }
            panel.DrawProbes();
        }

        private static void OnPartsVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MonitorPanel).SetPartsVisibility();
        }

        private void OnModeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting ModeToSelect redraws the probes when the mode changes.
            if (PART_ModeComboBox.SelectedIndex >= 0)
            {
                ModeToSelect = (byte)PART_ModeComboBox.SelectedIndex;
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // The probes are drawn again, which sends them: the commands may have been given
                // only after the data.
                DrawProbes();
                StartMonitor();
            }
            else
            {
                ResetDravoNixHelper();
            }
        }

        #endregion

        #region Draw control

        private void SetStrings()
        {
            if (LanguagePack == null)
            {
                return;
            }

            Title = CultureManager.GetString(LanguagePack, "32.1");

            if (PART_ModeComboBox != null)
            {
                int selectedIndex = ModeToSelect;
                PART_ModeComboBox.Items.Clear();
                // The items follow the Mode values: Output is 0, Input is 1.
                PART_ModeComboBox.Items.Add(CultureManager.GetString(LanguagePack, "32.8"));
                PART_ModeComboBox.Items.Add(CultureManager.GetString(LanguagePack, "32.7"));
                PART_ModeComboBox.SelectedIndex = selectedIndex;
            }

            if (PART_GraphResizeToggleButton != null)
            {
                PART_GraphResizeToggleButton.ToolTip = CultureManager.GetString(LanguagePack, "100.40");
            }

            if (PART_HelpButton != null)
            {
                PART_HelpButton.ToolTip = CultureManager.GetString(LanguagePack, "100.12");
            }

            DrawProbes();
        }

        private void SetPartsVisibility()
        {
            if (PART_ModeComboBox != null)
            {
                PART_ModeComboBox.Visibility = ModeVisibility;
            }

            if (PART_ProbesPanel != null)
            {
                PART_ProbesPanel.Visibility = MonitorProbesVisibility;
            }

            if (PART_GraphResizeToggleButton != null)
            {
                PART_GraphResizeToggleButton.Visibility = GraphResizeButtonVisibility;
            }
        }

        private void DrawControl()
        {
            DrawGraph();
            DrawProbes();
        }

        /// <summary>
        /// One spectrum line per monitor channel, in the channel's monitor colour, over the
        /// electric graph's vertical range (MIN_DB_RTA_E..MAX_DB_RTA_E by default).
        /// </summary>
        private void DrawGraph()
        {
            if (PART_Graph == null)
            {
                return;
            }

            PART_Graph.ClearPlots();
            PART_Graph.ClearBottomScalesHorizontal();
            PART_Graph.ClearLeftScalesVertical();
            plots = null;

            GetVerticalRange(out double minimum, out double maximum);

            PART_Graph.AddBottomScaleHorizontal(new ScaleHorizontalRuler
            {
                IsLogarithmic = true,
                Minimum = bitComposer.MainWindow.MIN_FREQUENCY,
                Maximum = bitComposer.MainWindow.MAX_FREQUENCY,
                Foreground = Foreground,
                Background = Brushes.Transparent
            });
            PART_Graph.AddLeftScaleVertical(new ScaleVerticalRuler
            {
                IsLogarithmic = false,
                Minimum = minimum,
                Maximum = maximum,
                Foreground = Foreground,
                Background = Brushes.Transparent
            });

            if (AudioDeviceConfiguration?.AudioDeviceMonitor?.MonitorChannels == null)
            {
                return;
            }

            DataModels.CAudioDeviceMonitorChannel[] monitorChannels = AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels.Cast<DataModels.CAudioDeviceMonitorChannel>().ToArray();
            plots = new PlotLines[monitorChannels.Length];
            for (int i = 0; i < monitorChannels.Length; i++)
            {
                plots[i] = new PlotLines
                {
                    BorderBrush = PaintHelper.PaintToSolidBrush(PaintHelper.MonitorProbeIndexToPaint(monitorChannels[i].MonitorChannelRef)),
                    BorderThickness = 1.5
                };
                PART_Graph.AddPlot(plots[i]);
            }
        }

        private void GetVerticalRange(out double minimum, out double maximum)
        {
            minimum = MIN_DB_RTA_E;
            maximum = MAX_DB_RTA_E;
            if (AudioAndGraphSettingsManager?.ElectricGraphSettings != null
                && AudioAndGraphSettingsManager.ElectricGraphSettings.VerticalScaleUpperValue > AudioAndGraphSettingsManager.ElectricGraphSettings.VerticalScaleLowerValue)
            {
                minimum = AudioAndGraphSettingsManager.ElectricGraphSettings.VerticalScaleLowerValue;
                maximum = AudioAndGraphSettingsManager.ElectricGraphSettings.VerticalScaleUpperValue;
            }
        }

        /// <summary>
        /// Lists the test points of the mode and gives each monitor channel a combo box over them.
        /// A test point's key is its position in the device's list plus one, which is the send it
        /// drives; key 0 switches the probe off. In Input mode the test points are the enabled
        /// input channels of the enabled sources (ContainerRef the source, TestPointRef the input
        /// channel), in Output mode the enabled outputs of the zone (ContainerRef 0, TestPointRef
        /// the output channel). Each monitor channel starts on the test point of its own rank, so
        /// the probes are set even while their choice is hidden.
        /// </summary>
        private void DrawProbes()
        {
            if (PART_ProbesPanel != null)
            {
                PART_ProbesPanel.Children.Clear();
            }

            if (AudioDeviceConfiguration?.AudioDeviceMonitor?.TestPoints == null
                || AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels == null
                || AudioDeviceConfiguration.AudioDeviceMonitor.Probes == null)
            {
                return;
            }

            testPointCollection = new ObservableCollection<TestPointItem>
            {
                new TestPointItem(0, 0, 0, CultureManager.GetString(LanguagePack, "32.12"), (byte)TestPointItem.IconType.None)
            };

            byte key = 0;
            foreach (DataModels.CAudioDeviceMonitorTestPoint testPoint in AudioDeviceConfiguration.AudioDeviceMonitor.TestPoints)
            {
                key++;
                if (ModeToSelect == (byte)Mode.Input)
                {
                    CSource source = Sources?.FirstOrDefault(o => o.Key == testPoint.ContainerRef);
                    if (testPoint.ContainerRef == 0 || source == null || source.IsEnabled == 0 || source.IsEnabled == 254)
                    {
                        continue;
                    }
                    CInputChannel inputChannel = source.InputChannels.Cast<CInputChannel>().FirstOrDefault(o => o.Key == testPoint.TestPointRef);
                    if (inputChannel != null && inputChannel.IsEnabled != 0 && inputChannel.IsEnabled != 254)
                    {
                        testPointCollection.Add(new TestPointItem(key, source.Key, inputChannel.Key, source.Tag + " " + inputChannel.Tag, (byte)TestPointItem.IconType.InputChannelProbe));
                    }
                }
                else
                {
                    if (testPoint.ContainerRef != 0 || Zone == null || !Zone.ZoneOutputChannelRefs.Contains(testPoint.TestPointRef))
                    {
                        continue;
                    }
                    COutputChannel outputChannel = OutputChannels?.FirstOrDefault(o => o.Key == testPoint.TestPointRef);
                    if (outputChannel != null && outputChannel.IsEnabled != 0 && outputChannel.IsEnabled != 254)
                    {
                        testPointCollection.Add(new TestPointItem(key, 0, outputChannel.Key, outputChannel.Tag, (byte)TestPointItem.IconType.OutputChannelProbe));
                    }
                }
            }

            DataModels.CAudioDeviceMonitorChannel[] monitorChannels = AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels.Cast<DataModels.CAudioDeviceMonitorChannel>().ToArray();
            for (int i = 0; i < monitorChannels.Length; i++)
            {
                TestPointItem selected = (i + 1 < testPointCollection.Count) ? testPointCollection[i + 1] : testPointCollection[0];
                SetProbe(i, selected);

                if (PART_ProbesPanel != null)
                {
                    ComboBox probeComboBox = new ComboBox
                    {
                        Tag = i,
                        Margin = new Thickness(4),
                        MinWidth = 120,
                        BorderBrush = PaintHelper.PaintToSolidBrush(PaintHelper.MonitorProbeIndexToPaint(monitorChannels[i].MonitorChannelRef)),
                        BorderThickness = new Thickness(2),
                        Style = (Style)TryFindResource("Qualenia.ComboBoxStyle"),
                        ItemsSource = testPointCollection,
                        DisplayMemberPath = "Name",
                        SelectedItem = selected
                    };
                    probeComboBox.SelectionChanged += OnProbeComboBoxSelectionChanged;
                    PART_ProbesPanel.Children.Add(probeComboBox);
                }
            }
        }

        private void OnProbeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox && comboBox.SelectedItem is TestPointItem testPoint)
            {
                SetProbe((int)comboBox.Tag, testPoint);
                if (plots != null && (int)comboBox.Tag < plots.Length)
                {
                    plots[(int)comboBox.Tag].DataCollection.Clear();
                }
            }
        }

        #endregion

        #region Probes

        /// <summary>
        /// Points the probe of a monitor channel (by index) at a test point: the send of the
        /// test point's key is PROBE_SEND_ON, every other send 0, and key 0 sets them all to 0.
        /// The probe is kept in the configuration and sent to the device.
        /// </summary>
        private void SetProbe(int monitorChannelIndex, TestPointItem testPoint)
        {
            DataModels.CAudioDeviceMonitorProbe probe = AudioDeviceConfiguration?.AudioDeviceMonitor?.Probes?[monitorChannelIndex] as DataModels.CAudioDeviceMonitorProbe;
            if (probe == null || probe.Sends == null)
            {
                return;
            }

            for (int m = 0; m < probe.Sends.Length; m++)
            {
                probe.Sends[m] = (testPoint != null && testPoint.Key - 1 == m) ? PROBE_SEND_ON : 0f;
            }

            SendProbe(AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels[monitorChannelIndex].MonitorChannelRef, probe);
        }

        private void SendProbe(byte monitorChannelRef, DataModels.CAudioDeviceMonitorProbe probe)
        {
            if (AudioDeviceMonitorProbeChangedCommand == null)
            {
                return;
            }

            CommandArgsAudioDeviceMonitorProbe arguments = new CommandArgsAudioDeviceMonitorProbe
            {
                MonitorChannelId = monitorChannelRef,
                SendCount = (byte)probe.Sends.Length,
                Sends = probe.Sends
            };

            if (AudioDeviceMonitorProbeChangedCommand.CanExecute(null))
            {
                AudioDeviceMonitorProbeChangedCommand.Execute(arguments);
            }
        }

        /// <summary>
        /// Switches every probe off on the device.
        /// </summary>
        private void ResetProbes()
        {
            if (AudioDeviceConfiguration?.AudioDeviceMonitor?.Probes == null || AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels == null)
            {
                return;
            }

            for (int i = 0; i < AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels.Length && i < AudioDeviceConfiguration.AudioDeviceMonitor.Probes.Length; i++)
            {
                SetProbe(i, null);
            }
        }

        #endregion

        #region Audio engine

        /// <summary>
        /// Records the device's audio capture while the panel is shown: one RTA filter per monitor
        /// channel, each wired from the capture channel of the same rank, each spectrum drawn on
        /// that channel's line. Does nothing if the monitor already runs, the panel is hidden or
        /// the device has no audio capture; an engine that cannot be set up is released again.
        /// </summary>
        private void StartMonitor()
        {
            if (dravoNixHelper != null || !IsVisible
                || AudioDeviceConfiguration?.AudioDevice == null
                || AudioDeviceConfiguration.AudioDeviceMonitor?.MonitorChannels == null)
            {
                return;
            }

            try
            {
                dravoNixHelper = new DravoNixHelper(bitComposer.App.AUDIO_PATH);
                if (InitializeAudioEngine() == 0 && dravoNixHelper.Start() == 0)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            ResetDravoNixHelper();
        }

        private int InitializeAudioEngine()
        {
            CAudioDevice audioDevice = AudioDeviceConfiguration.AudioDevice;
            int monitorChannelCount = AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels.Length;

            // The settings' audio source names the engine; without one, the wizard's engine is
            // used, as the wizard records the same device.
            SourceItem source = new SourceItem(AudioAndGraphSettingsManager?.AudioSettings?.Source ?? string.Empty);
            string engineId = string.IsNullOrEmpty(source.EngineId) ? "aw.driver.wasapi" : source.EngineId;
            if (dravoNixHelper.SelectEngine(Path.Combine(bitComposer.App.AUDIO_PATH, "drivers", engineId + ".dll")) != 0)
            {
                return -1;
            }
            if (dravoNixHelper.GetDriverList(out DriverItem[] drivers) != 0 || drivers == null || drivers.Length == 0)
            {
                return -2;
            }
            DriverItem driver = drivers.FirstOrDefault(o => o.Id == source.DriverId) ?? drivers[0];
            if (dravoNixHelper.OpenDriver(driver.Id) != 0)
            {
                return -3;
            }

            // The format id is the rate in six digits followed by the sample size in two: 48000
            // and 24 give "04800024".
            string sampleFormatId = audioDevice.SamplingFrequency.ToString("D6", CultureInfo.InvariantCulture) + audioDevice.SampleSize.ToString("D2", CultureInfo.InvariantCulture);
            if (dravoNixHelper.SelectSampleFormat(sampleFormatId) != 0)
            {
                return -4;
            }

            if (dravoNixHelper.GetInputDeviceCount(out int inputDeviceCount) != 0)
            {
                return -5;
            }
            for (int i = 0; i < inputDeviceCount && captureItem == null; i++)
            {
                if (dravoNixHelper.GetInputDevice(i, out CaptureItem item) == 0 && item.Name != null && item.Name.Contains(audioDevice.AudioDeviceId))
                {
                    captureItem = item;
                }
            }
            if (captureItem == null || dravoNixHelper.SelectInputDevice(captureItem.Id) != 0)
            {
                captureItem = null;
                return -6;
            }
            if (captureItem.GetOutputChannelCount(out int captureChannelCount) != 0)
            {
                return -7;
            }

            if (dravoNixHelper.AddFilterLibrary(Path.Combine(bitComposer.App.AUDIO_PATH, "filters", "rta.dll")) != 0
                || dravoNixHelper.GetFilterLibrary(0, out rtaFilterLibrary) != 0)
            {
                return -8;
            }

            for (int i = 0; i < monitorChannelCount && i < captureChannelCount; i++)
            {
                if (dravoNixHelper.QueryFilter(rtaFilterLibrary.Id, out FilterItem rtaFilter) != 0)
                {
                    return -9;
                }
                rtaFilters.Add(rtaFilter);

                if (rtaFilter.GetInputChannelCount(out int rtaChannelCount) != 0)
                {
                    return -10;
                }
                while (rtaChannelCount < 1)
                {
                    if (rtaFilter.AddInputChannel() != 0 || rtaFilter.GetInputChannelCount(out rtaChannelCount) != 0)
                    {
                        return -10;
                    }
                }

                if (captureItem.GetOutputChannel(i, out ChannelItem captureChannel) != 0
                    || rtaFilter.GetInputChannel(0, out ChannelItem rtaChannel) != 0
                    || dravoNixHelper.CreateWire(captureItem, captureChannel, rtaFilter, rtaChannel, out WireItem wire) != 0)
                {
                    return -11;
                }

                if (SetRtaParameters(rtaFilter, i) != 0)
                {
                    return -12;
                }
            }

            return 0;
        }

        /// <summary>
        /// Parameters by position, as the main window's RTA: 0 the bands, 1 the averaging, 2 the
        /// spectrum. Empty settings leave the filter's own bands and averaging.
        /// </summary>
        private int SetRtaParameters(FilterItem rtaFilter, int monitorChannelIndex)
        {
            if (rtaFilter.GetParameterCount(out int parameterCount) != 0 || parameterCount < 3)
            {
                return -1;
            }

            ParameterItem[] parameters = new ParameterItem[parameterCount];
            for (int i = 0; i < parameterCount; i++)
            {
                if (rtaFilter.GetParameter(i, out parameters[i]) != 0)
                {
                    return -1;
                }
            }

            string bands = AudioAndGraphSettingsManager?.ElectricGraphSettings?.RtaBands;
            string average = AudioAndGraphSettingsManager?.ElectricGraphSettings?.RtaAverage;
            if (!string.IsNullOrEmpty(bands) && parameters[0].SetValues(Convert.ToInt32(bands, CultureInfo.InvariantCulture)) != 0)
            {
                return -1;
            }
            if (!string.IsNullOrEmpty(average) && parameters[1].SetValues(Convert.ToInt32(average, CultureInfo.InvariantCulture)) != 0)
            {
                return -1;
            }

            ParameterItem.ParameterValueChangedEventHandler handler = (id, values) => OnRtaValues(monitorChannelIndex, id, values);
            parameters[2].ParameterValueChangedEvent += handler;
            rtaParameters.Add(parameters[2]);
            rtaHandlers.Add(handler);
            return 0;
        }

        /// <summary>
        /// Called on the engine's thread; the line of the monitor channel is redrawn on the
        /// dispatcher, one point per band across the frequency scale.
        /// </summary>
        private void OnRtaValues(int monitorChannelIndex, string id, object[] values)
        {
            if (id != "p.rta1" || values == null)
            {
                return;
            }

            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (plots == null || monitorChannelIndex >= plots.Length)
                {
                    return;
                }

                GetVerticalRange(out double minimum, out double maximum);
                PlotLines plot = plots[monitorChannelIndex];
                plot.DataCollection.Clear();
                plot.DataView = new DataRect(0, minimum, values.Length, maximum - minimum);
                for (int i = 0; i < values.Length; i++)
                {
                    plot.DataCollection.Add(new Point(i, (double)values[i]));
                }
            }));
        }

        /// <summary>
        /// Stops the monitor: the probes are switched off on the device, the engine is stopped and
        /// everything it was given is released, and the lines are cleared. The next time the
        /// panel is shown it starts again.
        /// </summary>
        public void ResetDravoNixHelper()
        {
            ResetProbes();

            if (dravoNixHelper == null)
            {
                return;
            }

            try
            {
                for (int i = 0; i < rtaParameters.Count; i++)
                {
                    rtaParameters[i].ParameterValueChangedEvent -= rtaHandlers[i];
                }

                if (dravoNixHelper.FrameworkState == FrameworkStates.PLAYING)
                {
                    dravoNixHelper.Stop();
                }

                if (dravoNixHelper.GetWireCount(out int wireCount) == 0)
                {
                    // Destroying a wire shifts the others down, so the first one is taken each
                    // time.
                    for (int i = 0; i < wireCount; i++)
                    {
                        if (dravoNixHelper.GetWire(0, out WireItem wire) == 0)
                        {
                            dravoNixHelper.DestroyWire(wire.Id);
                        }
                    }
                }

                foreach (FilterItem rtaFilter in rtaFilters)
                {
                    dravoNixHelper.ReleaseFilter(rtaFilter.Id);
                }

                if (rtaFilterLibrary != null)
                {
                    dravoNixHelper.RemoveFilterLibrary(rtaFilterLibrary.Id);
                }

                if (captureItem != null)
                {
                    dravoNixHelper.ReleaseInputDevice(captureItem.Id);
                }

                dravoNixHelper.CloseDriver();
                dravoNixHelper.ReleaseEngine();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            rtaParameters.Clear();
            rtaHandlers.Clear();
            rtaFilters.Clear();
            rtaFilterLibrary = null;
            captureItem = null;
            dravoNixHelper = null;

            if (plots != null)
            {
                foreach (PlotLines plot in plots)
                {
                    plot.DataCollection.Clear();
                }
            }
        }

        #endregion
    }
}
