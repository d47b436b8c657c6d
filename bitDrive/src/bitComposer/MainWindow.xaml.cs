/*
 * Runs the main editing window for a device configuration and ties together the device link, the
 * audio engine that feeds a real-time analyzer (RTA), and two background timers. The constructor
 * stores the link and configurations, creates disabled timers only when a link is given, and
 * queues LoadStep2 at ContextIdle priority; the Loaded handler clears old state, runs LoadStep0
 * and LoadStep1, then starts the timers. A one-shot ping timer polls the device, splits each reply
 * into clip, temperature and voltage events, and calls CommunicationError after three negative
 * results in a row. pingLock guards linkProtocol between the timer thread and closing, where the
 * link is disposed and set to null. The RTA path selects an engine, driver, sample format and
 * input, wires capture channel 0 into filter input 0, and plots each value update as bars or
 * lines.
 */
#region "Libraries"

using Controls;
using Culture;
using DeviceData;
using Help;
using Interfaces;
using Link;
using Settings;
using DataModels;
using GraphTools;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using static DravoNix.ParameterItem;
using Forms = System.Windows.Forms;
using Path = System.IO.Path;
using Point = System.Windows.Point;

#endregion "Libraries"

namespace bitComposer
{
    public partial class MainWindow : Window, IDestroyer
	{
        /// <summary>
        /// Culture key passed to CultureManager.GetString for the display panel's bottom-left text;
        /// the IsOnlineDevice setter switches it between "1.1.1" and "1.1.0".
        /// </summary>
        public string DISPLAY_PANEL_BOTTOM_LEFT_TEXT_CODE { get; set; } = "1.1.0.";

        /// <summary>
        /// Win32 message ids (WM_SIZING is 0x214, WM_EXITSIZEMOVE is 0x232) that WndProc watches so
        /// the graph is recomputed once, when a drag resize ends, and not on every intermediate
        /// size.
        /// </summary>
        private const int WM_SIZING = 532;
        private const int WM_EXITSIZEMOVE = 562;
        /// <summary>
        /// Set by the first WM_SIZING of a drag and cleared after the recomputation, so
        /// WM_EXITSIZEMOVE from a plain window move does nothing.
        /// </summary>
        private bool WindowIsResizing = false;
        private HelpId helpId = HelpId.MAIN_WINDOW;
        public HelpId HelpId { get { return helpId; } set { helpId = value; } }

        /// <summary>
        /// The constructor subscribes this window's own LinkProtocol_* handlers to the four data
        /// events, and PingTimerExpired raises them from the timer thread while it parses each ping
        /// reply.
        /// </summary>
        public event UploadToDeviceRequestedEventHandler UploadToDeviceRequested;
        public event DownloadFromDeviceRequestedEventHandler DownloadFromDeviceRequested;
        public event InputsDigitalClipsEventHandler InputsDigitalClipsReceived;
        public event OutputsDigitalClipsEventHandler OutputsDigitalClipsReceived;
        public event BatteryVoltageEventHandler BatteryVoltageReceived;
        public event DeviceTemperatureEventHandler DeviceTemperatureReceived;
        /// <summary>
        /// Raised only at the end of OnMainWindowClosing, after the timers are stopped and the link
        /// is disposed.
        /// </summary>
        public event EventHandler OnMainWindowClose;

        private bool isModified;
        /// <summary>
        /// UpdateTitle runs only when the flag actually changes, so setting the same value twice
        /// does not refresh the title.
        /// </summary>
        private bool IsModified { get { return isModified; } 
            set { if (isModified != value) { isModified = value; UpdateTitle(); } } }
        /// <summary>
        /// RTA engine objects set by InitializeAudioEngine and ConnectRtaFilter and released, then
        /// set to null, by FinalizeAudioEngine or by the failure path of InitializeAudioEngine.
        /// </summary>
        private DravoNix.CaptureItem selectedCaptureItem;
        private DravoNix.FilterLibraryItem rtaFilterLibrary;
        private DravoNix.FilterItem rtaFilter;
        /// <summary>
        /// Targets filled by AudioEngine_RtaValuesRefreshEvent; BarsLineSwitch picks which one
        /// receives the data.
        /// </summary>
        private PlotBars rtaPlotBars;
        private PlotLines rtaPlotLines;

        /// <summary>
        /// Becomes true only at the end of LoadStep2, after commands, events and graph are in
        /// place.
        /// </summary>
        private bool IsDeviceFinalized { get; set; } = false;
        private bool isOnlineDevice = false;
        /// <summary>
        /// The program button is enabled only when the link is online and connected, so both
        /// setters recompute it. The culture text is updated only once cultureManager and its
        /// language pack exist. In the constructor this setter runs before cultureManager is
        /// assigned, so only the button state changes there. An offline link sets false, which
        /// equals the default, so the body does not run at all.
        /// </summary>
        private bool IsOnlineDevice { get { return isOnlineDevice; } 
            set { if (isOnlineDevice != value) { isOnlineDevice = value;
                ProgramDeviceButton.IsEnabled = (isOnlineDevice && IsDeviceConnected);
                if (cultureManager != null && cultureManager.LanguagePack != null)
                {
                    if (IsOnlineDevice)
                    {
                        DISPLAY_PANEL_BOTTOM_LEFT_TEXT_CODE = "1.1.1";
                    }
                    else
                    {
                        DISPLAY_PANEL_BOTTOM_LEFT_TEXT_CODE = "1.1.0";
                    }
                    DisplayControl.BottomLeftText = CultureManager.GetString(cultureManager.LanguagePack, DISPLAY_PANEL_BOTTOM_LEFT_TEXT_CODE);
                }            
            } } }
        private bool isDeviceConnected = false;
        /// <summary>
        /// Mirrors the IsOnlineDevice setter: either flag changing recomputes
        /// ProgramDeviceButton.IsEnabled from both.
        /// </summary>
        private bool IsDeviceConnected
        {
            get { return isDeviceConnected; }
            set
            {
                if (isDeviceConnected != value)
                {
                    isDeviceConnected = value;
                    ProgramDeviceButton.IsEnabled = (IsOnlineDevice && isDeviceConnected);                    
                }
            }
        }

        private SettingsManager settingsManager;
        private CultureManager cultureManager;
        private AudioAndGraphSettingsManager audioAndGraphSettingsManager;
        private DravoNix.DravoNixHelper dravoNixHelper;
        private LinkProtocol linkProtocol;
        private DeviceConfiguration deviceConfiguration;
        private AudioDeviceConfiguration audioDeviceConfiguration;
        private HwndSource WinSource;
        /// <summary>
        /// Number of frequency response points, recomputed as half the graph's pixel width after a
        /// resize; a 1024 px graph gives 512.
        /// </summary>
        private uint frequency_response_length = 512;
        private string fileNameDeviceConfiguration = "";
        
        /// <summary>
        /// Delay before the next ping. Each successful reply overwrites it with the device's two
        /// leading bytes, and 0 makes StartPingTimer stop polling.
        /// </summary>
        private ushort pingTimeoutInMs = 1000;
        /// <summary>
        /// When true, closing skips the IsConfigurationSaved check and proceeds straight to
        /// teardown.
        /// </summary>
        private bool isLinkErrorOccurredCloseWoSave = false;       
        /// <summary>
        /// Counts consecutive pings with a negative error code; reset by a successful ping and by
        /// StopPingTimer.
        /// </summary>
        private int pingFailedCount = 0;
        /// <summary>
        /// One-shot timer, re-armed after each expiry so that two pings never run at once.
        /// </summary>
        private Timer pingTimer;
        /// <summary>
        /// Serializes access to linkProtocol between the ping callback, StartPingTimer and the
        /// teardown in OnMainWindowClosing.
        /// </summary>
        private readonly object pingLock = new object();

        /// <summary>
        /// Auto-snapshot period; 60000 ms is one minute.
        /// </summary>
        private uint autoSnapshotTimeoutInMs = 60000;
        /// <summary>
        /// Cleared by LoadStep2 and after each auto-snapshot; a snapshot is taken only while it is
        /// true.
        /// </summary>
        private bool isCurrentDeviceConfigModified = false;
        private Timer autoSnapshotTimer;

        /// <summary>
        /// Closed when the window closes and repositioned on every size or location change so it
        /// stays attached to the window.
        /// </summary>
        Balloon balloon = null;

        #region "ACCESS"

        /// <summary>
        /// A null linkProtocol leaves both timers null. All later timer calls use ?. or a null
        /// check on linkProtocol, so the window then works without polling or auto-snapshots.
        /// </summary>
        public MainWindow(LinkProtocol linkProtocol, DeviceConfiguration deviceConfiguration, AudioDeviceConfiguration audioDeviceConfiguration,
            SettingsManager settingsManager, DravoNix.DravoNixHelper dravoNixHelper, CultureManager cultureManager)
        {
            InitializeComponent();

            this.linkProtocol = linkProtocol;
            if (this.linkProtocol != null)
            {
                if (this.linkProtocol.Connection is OfflineDeviceLink)
                {
                    IsOnlineDevice = false;
                }
                else
                {
                    IsOnlineDevice = true;
                }
                IsDeviceConnected = true;

                // Both timers start with due time and period set to Timeout.Infinite, so they stay
                // inactive until StartPingTimer or StartWithCheckAutoSnapshotTimer arms them in
                // OnMainWindowLoaded.
                pingTimer = new Timer(PingTimerExpired, this, Timeout.Infinite, Timeout.Infinite);
                autoSnapshotTimer = new Timer(AutoSnapshotTimerExpired, this, Timeout.Infinite, Timeout.Infinite);
                InputsDigitalClipsReceived += LinkProtocol_InputsDigitalClipsReceived;
                OutputsDigitalClipsReceived += LinkProtocol_OutputsDigitalClipsReceived;
                BatteryVoltageReceived += LinkProtocol_BatteryVoltageReceived;
                DeviceTemperatureReceived += LinkProtocol_DeviceTemperatureReceived;
            }

            this.deviceConfiguration = deviceConfiguration;
            this.audioDeviceConfiguration = audioDeviceConfiguration;
            this.settingsManager = settingsManager;
            this.cultureManager = cultureManager;
            this.dravoNixHelper = dravoNixHelper;

            audioAndGraphSettingsManager = new AudioAndGraphSettingsManager();
            // Writes the settings back whenever loading them reports a non-zero result.
            if (audioAndGraphSettingsManager.LoadAudioAndGraphSettings() != 0)
            {
                audioAndGraphSettingsManager.SaveAudioAndGraphSettings();
            }

            // ContextIdle is below the Loaded priority in the WPF dispatcher, so LoadStep2
            // normally runs after OnMainWindowLoaded has completed LoadStep0 and LoadStep1.
            this.Dispatcher.BeginInvoke(new Action(() => 
            { 
                ContextLoadingCompleted(); 
            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
        }

        /// <summary>
        /// Undoes commands, data-model events, layout and layout events. It runs before every
        /// (re)load so handlers and layout elements are not attached twice when the load steps run
        /// again.
        /// </summary>
        public void Destroyer()
        {
            DisableCommands();
            DestroyCommands();
            DestroyOnDataModelEvents();
            ResetLayout();
            DestroyLayoutEvents();
        }

        private void OnMainWindowLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // WPF exposes no event for WM_SIZING or WM_EXITSIZEMOVE, so the window handle, which
            // exists by Loaded, is hooked to receive them.
            WinSource = HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            WinSource.AddHook(WndProc);
            Destroyer();
            LoadStep0();
            LoadStep1();
            UpdateTitle();
            // Polling and auto-snapshots start only after the layout and graph exist.
            StartPingTimer();
            StartWithCheckAutoSnapshotTimer();
            AutoCheckUpdates();
        }

        /// <summary>
        /// e.Cancel stays true, so this handler never lets the current close go through. When it
        /// does not return early, it shuts down RTA and monitoring, disposes the link, raises
        /// OnMainWindowClose and unhooks itself, so a later Close is no longer cancelled here.
        /// </summary>
        private void OnMainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            // Turning the toggles off runs their unchecked handlers before settings are saved and
            // the link is closed.
            if (MonitorToggleButton.IsChecked == true)
            {
                MonitorToggleButton.IsChecked = false;
            }
            if (RtaToggleButton.IsChecked == true)
            {
                RtaToggleButton.IsChecked = false;
            }
            if (audioAndGraphSettingsManager != null)
            {
                audioAndGraphSettingsManager.SaveAudioAndGraphSettings();
            }
            // When the configuration is not saved and no link error forced the close, the method
            // returns with the close cancelled and the window stays open.
            if (isLinkErrorOccurredCloseWoSave == false && IsConfigurationSaved() == false)
            {
                return;
            }
            if (balloon != null)
            {
                balloon.Close();
            }
            if ((IsOnlineDevice == true) && (IsDeviceConnected == true))
            {
                // Runs only while the link is still open, before the device is closed below.
                LoadSetupFromMemoryDevice();
            }
            if (linkProtocol != null)
            {
                // Under the lock, a concurrently running PingTimerExpired either finishes with the
                // old link first or later sees linkProtocol as null and returns.
                lock (pingLock)
                {
                    StopPingTimer();
                    StopAutoSnapshotTimer();
                    linkProtocol.Connection.CloseDevice();
                    linkProtocol.Dispose();
                    linkProtocol = null;
                }
            }
            OnMainWindowClose?.Invoke(this, new EventArgs());
            Closing -= OnMainWindowClosing;
        }

        /// <summary>
        /// Always returns IntPtr.Zero and never sets handled, so WPF still processes every message
        /// normally.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_SIZING:
                    if (WindowIsResizing == false)
                    {
                        WindowIsResizing = true;
                    }
                    break;

                case WM_EXITSIZEMOVE:
                    if (WindowIsResizing == true)
                    {
                        // Math.Round uses banker's rounding: a 901 px graph gives 450.5, which
                        // rounds to 450.
                        frequency_response_length = (uint)Math.Round(GraphControl.Graph.ActualWidth / 2);
                        EvaluateWPoints();
                        SetWPoints();
                        UpdateSectionsPinpoints();
                        UserTuningControl.Refresh();
                        WindowIsResizing = false;
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// A maximize does not go through a sizing drag, so WndProc never sees it; the same
        /// recomputation is repeated here when the new state is Maximized.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                frequency_response_length = (uint)Math.Round(GraphControl.Graph.ActualWidth / 2);
                EvaluateWPoints();
                SetWPoints();
                UpdateSectionsPinpoints();
                UserTuningControl.Refresh();
                WindowIsResizing = false;
            }
            if (balloon != null)
            {
                balloon.RefreshLocation();
            }
        }

        /// <summary>
        /// Keeps the balloon positioned relative to the window while the window is moved.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            if (balloon != null)
            {
                balloon.RefreshLocation();
            }
        }

        /// <summary>
        /// Shows the busy indicator with culture text "18.2" and applies the culture before any
        /// layout is built.
        /// </summary>
        private void LoadStep0()
        {
            SetBusy(CultureManager.GetString(cultureManager.LanguagePack, "18.2"));
            SetCulture();
        }

        /// <summary>
        /// Also runs after a device download. It builds the graph and layout first, then computes
        /// the points and the frequency response, which use the frequency_response_length current
        /// at that moment.
        /// </summary>
        private void LoadStep1()
        {
            SetBusy((CultureManager.GetString(cultureManager.LanguagePack, "18.3")));
            InitGraph();
            CreateLayout();
            CreateLayoutEvents();
            SetToolTips();
            EvaluateWPoints();
            SetSamplingFrequency();
            SetWPoints();
            EvaluateFrequencyResponse();
        }

        /// <summary>
        /// Completes a load. It creates and enables commands, selects output channel 1 and the
        /// first sound system item, builds graph and pinpoints, marks the configuration unmodified,
        /// then calls SetIdle to end the busy state begun in LoadStep0 and LoadStep1.
        /// </summary>
        private void LoadStep2()
        {
            CreateCommands();
            EnableCommands();
            IORoutingControl.CurrentOutputChannel = 1;
            // Skips the selection when the sound system list is missing or empty.
            if (SoundSystemControl.Items != null && SoundSystemControl.Items.Count > 0)
            {
                SoundSystemControl.Items.First().IsSelected = true;
            }
            RefreshOutputChannelSelected();
            IORoutingControl.RefreshOutputChannelsLink();
            CreateOnDataEvents();
            UpdateGraph();
            UpdateGraphSettings();
            DestroySectionsPinpoints();
            CreateSectionsPinpoints();
            // Output channels are 1-based and plot indices are 0-based: channel 1 maps to plot 0.
            SetPlotOutputOnTop((int)IORoutingControl.CurrentOutputChannel - 1);
            IsDeviceFinalized = true;
            // The freshly loaded configuration matches its source, so both the title flag and the
            // auto-snapshot flag are reset.
            IsModified = false;
            isCurrentDeviceConfigModified = false;
            CreateFeatureElements();
            CreateWizardElements();
            DataValidator();
            SetIdle();
            UpdateMainStatusBarState();
        }

        private void ContextLoadingCompleted()
        {
            LoadStep2();
        }
        /// <summary>
        /// Can be called from any thread. The reload is queued on the UI dispatcher, so 0 is
        /// returned before the new configuration is shown. The reload runs Destroyer first so
        /// LoadStep1 and LoadStep2 start from a cleared layout.
        /// </summary>
        public int DownloadFromDeviceCompleted(DeviceConfiguration dc, AudioDeviceConfiguration adc)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Destroyer();
                deviceConfiguration = dc;
                audioDeviceConfiguration = adc;
                LoadStep1();
                LoadStep2();
            }));
            return 0;
        }

        /// <summary>
        /// Only the stored configuration is replaced and the layout is not reloaded; 0 is returned
        /// before the queued assignment has run.
        /// </summary>
        public int UploadToDeviceCompleted(DeviceConfiguration dc)
        {
            // The configuration uploaded is the one the device now holds.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                deviceConfiguration = dc;
            }));
            return 0;
        }

        #endregion "ACCESS"

        #region "DRAVONIX"

        /// <summary>
        /// Return codes: -1 for an empty argument, a failed engine selection, or a failed open with
        /// an empty DriverId; -2 for a failure after the engine is selected, with the acquired
        /// resources released in reverse order; 0 on success, leaving everything open for
        /// FinalizeAudioEngine; an exception's HResult otherwise.
        /// </summary>
        private int InitializeAudioEngine(string sourceId, string bands, string average)
        {
            if ((string.IsNullOrEmpty(sourceId) == true) || (string.IsNullOrEmpty(bands) == true) || (string.IsNullOrEmpty(average) == true))
            {
                return -1;
            }

            try
            {
                SourceItem source = new SourceItem(sourceId);

                // Engine library path is AUDIO_PATH/drivers/<EngineId>.dll.
                if (dravoNixHelper.SelectEngine(Path.Combine(App.AUDIO_PATH, "drivers", source.EngineId + ".dll")) != 0)
                {
                    return -1;
                }
                // An empty DriverId gives -1; any other failed open releases the engine and gives
                // -2.
                if (dravoNixHelper.OpenDriver(source.DriverId) != 0)
                {
                    if (string.IsNullOrEmpty(source.DriverId) == true)
                    {
                        return -1;
                    }
                    dravoNixHelper.ReleaseEngine();
                    return -2;
                }

                // Sample formats whose index query fails are skipped, so the list can be shorter
                // than sampleFormatCount.
                List<DravoNix.SampleFormatItem> sampleFormats = new List<DravoNix.SampleFormatItem>();
                if (dravoNixHelper.GetSampleFormatCount(out int sampleFormatCount) == 0)
                {
                    for (int i = 0; i < sampleFormatCount; ++i)
                    {
                        if (dravoNixHelper.GetSampleFormat(i, out DravoNix.SampleFormatItem sampleFormat) == 0)
                        {
                            sampleFormats.Add(sampleFormat);
                        }
                    }
                }

                // The requested format must appear among the enumerated ones before it is
                // selected. Short-circuit evaluation means the input device is selected only after
                // the format succeeds.
                if ((sampleFormats.Exists(o => o.Id.Equals(source.SampleFormatId)) == true)
                    && (dravoNixHelper.SelectSampleFormat(source.SampleFormatId) == 0)
                    && (dravoNixHelper.SelectInputDevice(source.DeviceId) == 0))
                {
                    // The RTA filter library is loaded only when the framework reports READY. The
                    // library at index 0 is then the one queried for the filter.
                    if ((dravoNixHelper.FrameworkState == DravoNix.FrameworkStates.READY)
                        && (dravoNixHelper.AddFilterLibrary(Path.Combine(App.AUDIO_PATH, "filters", "rta.dll")) == 0))
                    {
                        if ((dravoNixHelper.GetFilterLibrary(0, out rtaFilterLibrary) == 0)
                            && (dravoNixHelper.QueryFilter(rtaFilterLibrary.Id, out rtaFilter) == 0))
                        {
                            if (ConnectRtaFilter(source, bands, average) == true)
                            {
                                return 0;
                            }
                            // From here the failure path unwinds: filter, library, input device,
                            // driver and engine are released in reverse order of acquisition.
                            if ((rtaFilter != null) && (rtaFilter.Id != null))
                            {
                                dravoNixHelper.ReleaseFilter(rtaFilter.Id);
                                rtaFilter = null;
                            }
                        }
                        if ((rtaFilterLibrary != null) && (rtaFilterLibrary.Id != null))
                        {
                            dravoNixHelper.RemoveFilterLibrary(rtaFilterLibrary.Id);
                            rtaFilterLibrary = null;
                        }
                    }
                    dravoNixHelper.ReleaseInputDevice(source.DeviceId);
                }
                dravoNixHelper.CloseDriver();
                dravoNixHelper.ReleaseEngine();
                return -2;
            }
            catch (Exception e)
            {
                // Any exception, including a FormatException from converting bands or average, is
                // printed to the console and its HResult is returned.
                Console.WriteLine(e.Message);
                return e.HResult;
            }
        }

        /// <summary>
        /// Returns true only when the filter has an input channel, the capture device is found with
        /// at least one output, capture output 0 is wired to filter input 0, and the parameters are
        /// set. A failure in SetRtaParameters destroys every wire the helper reports, not only the
        /// new one.
        /// </summary>
        private bool ConnectRtaFilter(SourceItem source, string bands, string average)
        {
            if (rtaFilter.GetInputChannelCount(out int rtaChannelInCount) != 0)
            {
                return false;
            }
            // The count is re-read after each add, so a filter that already has an input channel
            // gets none added.
            while (rtaChannelInCount < 1)
            {
                if (rtaFilter.AddInputChannel() != 0)
                {
                    return false;
                }
                if (rtaFilter.GetInputChannelCount(out rtaChannelInCount) != 0)
                {
                    return false;
                }
            }

            List<DravoNix.ChannelItem> rtaInChannels = new List<DravoNix.ChannelItem>();
            for (int i = 0; i < rtaChannelInCount; ++i)
            {
                if (rtaFilter.GetInputChannel(i, out DravoNix.ChannelItem rtaInChannel) != 0)
                {
                    return false;
                }
                rtaInChannels.Add(rtaInChannel);
            }

            if (dravoNixHelper.GetInputDeviceCount(out int inputCount) == 0)
            {
                for (int i = 0; i < inputCount; ++i)
                {
                    if (dravoNixHelper.GetInputDevice(i, out DravoNix.CaptureItem captureItem) == 0)
                    {
                        // Matches the capture device by id against the DeviceId from the source
                        // string and stops at the first match.
                        if (captureItem.Id == source.DeviceId)
                        {
                            selectedCaptureItem = captureItem;
                            break;
                        }
                    }
                }
            }

            if ((selectedCaptureItem == null) || (selectedCaptureItem.GetOutputChannelCount(out int captureOutCount) != 0))
            {
                return false;
            }
            // A device reporting zero outputs has nothing to wire, so channel 0 below would not
            // exist.
            if (captureOutCount <= 0)
            {
                return false;
            }

            List<DravoNix.ChannelItem> captureOutChannels = new List<DravoNix.ChannelItem>();
            for (int i = 0; i < captureOutCount; ++i)
            {
                if (selectedCaptureItem.GetOutputChannel(i, out DravoNix.ChannelItem captureOutChannel) != 0)
                {
                    return false;
                }
                captureOutChannels.Add(captureOutChannel);
            }

            DravoNix.WireItem[] wire = new DravoNix.WireItem[1];
            if (dravoNixHelper.CreateWire(selectedCaptureItem, captureOutChannels[0], rtaFilter, rtaInChannels[0], out wire[0]) != 0)
            {
                return false;
            }

            if (SetRtaParameters(bands, average) == true)
            {
                return true;
            }

            if (dravoNixHelper.GetWireCount(out int countAudioWires) == 0)
            {
                for (int i = 0; i < countAudioWires; ++i)
                {
                    if (dravoNixHelper.GetWire(i, out DravoNix.WireItem audioWire) == 0)
                    {
                        dravoNixHelper.DestroyWire(audioWire.Id);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Needs at least three parameters: index 0 takes the band count, index 1 the averaging
        /// value, and index 2 carries the RTA values. For example bands "31" sets parameter 0 to
        /// 31. Subscribing to parameter 2 last means updates arrive only after both settings
        /// succeeded.
        /// </summary>
        private bool SetRtaParameters(string bands, string average)
        {
            if (rtaFilter.GetParameterCount(out int countParameters) != 0)
            {
                return false;
            }
            if (countParameters < 3)
            {
                return false;
            }

            List<DravoNix.ParameterItem> parameters = new List<DravoNix.ParameterItem>();
            for (int i = 0; i < countParameters; ++i)
            {
                if (rtaFilter.GetParameter(i, out DravoNix.ParameterItem parameter) != 0)
                {
                    return false;
                }
                parameters.Add(parameter);
            }

            if ((bands != null) && (parameters[0].SetValues(System.Convert.ToInt32(bands)) != 0))
            {
                return false;
            }
            if ((average != null) && (parameters[1].SetValues(System.Convert.ToInt32(average)) != 0))
            {
                return false;
            }
            parameters[2].ParameterValueChangedEvent += AudioEngine_RtaValuesRefreshEvent;

            return true;
        }

        /// <summary>
        /// Reverses InitializeAudioEngine: it unsubscribes the RTA value event, destroys the wires,
        /// releases the filter and library, then the input device, driver and engine. Returns 0, or
        /// the HResult of any exception.
        /// </summary>
        private int FinalizeAudioEngine(string sourceId)
        {
            SourceItem source = new SourceItem(sourceId);
            try
            {
                if (rtaFilter.GetParameterCount(out int countParameters) == 0)
                {
                    List<DravoNix.ParameterItem> parameters = new List<DravoNix.ParameterItem>();
                    for (int i = 0; i < countParameters; ++i)
                    {
                        if (rtaFilter.GetParameter(i, out DravoNix.ParameterItem parameter) == 0)
                        {
                            parameters.Add(parameter);
                        }
                    }
                    // Unsubscribes only when parameter 2 was retrieved, the same index
                    // SetRtaParameters subscribed to.
                    if (parameters.Count >= 3)
                    {
                        parameters[2].ParameterValueChangedEvent -= AudioEngine_RtaValuesRefreshEvent;
                    }
                }

                dravoNixHelper.GetWireCount(out int countAudioWires);
                for (int i = 0; i < countAudioWires; ++i)
                {
                    dravoNixHelper.GetWire(i, out DravoNix.WireItem audioWire);
                    dravoNixHelper.DestroyWire(audioWire.Id);
                }

                if ((rtaFilter != null) && (rtaFilter.Id!=null))
                {
                    dravoNixHelper.ReleaseFilter(rtaFilter.Id);
                    rtaFilter = null;
                }
                if ((rtaFilterLibrary != null) && (rtaFilterLibrary.Id != null))
                {
                    dravoNixHelper.RemoveFilterLibrary(rtaFilterLibrary.Id);
                    rtaFilterLibrary = null;
                }

                dravoNixHelper.ReleaseInputDevice(source.DeviceId);
                dravoNixHelper.CloseDriver();
                dravoNixHelper.ReleaseEngine();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return e.HResult;
            }            
            return 0;
        }

        /// <summary>
        /// Only updates for parameter id "p.rta1" are plotted; the drawing is queued on the UI
        /// thread at Background priority. Each element must be a boxed double, since the (double)
        /// cast unboxes.
        /// </summary>
        private void AudioEngine_RtaValuesRefreshEvent(string id, Object[] rtaValues)
        {
            if (id != "p.rta1")
            {
                return;
            }

            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (BarsLineSwitch != null && BarsLineSwitch.IsChecked == true)
                {
                    if (rtaPlotLines != null)
                    {
                        // A length change rebuilds the collection with a new DataView. For
                        // example, with limits -60 and 0 and 31 values, the view is DataRect(0,
                        // -60, 31, 60).
                        if (rtaPlotLines.DataCollection.Count != rtaValues.Length)
                        {
                            DataRect dataView;
                            if (GraphVerticalScaleUppLim != null && GraphVerticalScaleLowLim != null)
                            {
                                dataView = new DataRect(0, GraphVerticalScaleLowLim.Value, rtaValues.Length,
                                     (GraphVerticalScaleUppLim.Value - GraphVerticalScaleLowLim.Value));
                            }
                            else
                            {
                                // Falls back to the MIN_DB_RTA_A to MAX_DB_RTA_A range when the
                                // limit controls do not exist.
                                dataView = new DataRect(0, MIN_DB_RTA_A, rtaValues.Length, (MAX_DB_RTA_A - MIN_DB_RTA_A));
                            }                                                      
                            rtaPlotLines.DataCollection.Clear();
                            rtaPlotLines.DataView = dataView;
                            for (int i = 0; i < rtaValues.Length; ++i)
                            {
                                rtaPlotLines.DataCollection.Add(new Point(i, (double)rtaValues[i]));
                            }
                        }
                        else
                        {
                            // Same length: each point is replaced in place, so the count and the
                            // DataView stay as they are.
                            for (int i = 0; i < rtaValues.Length; ++i)
                            {
                                rtaPlotLines.DataCollection.RemoveAt(i);
                                rtaPlotLines.DataCollection.Insert(i, new Point(i, (double)rtaValues[i]));
                            }
                        }
                    }
                    return;
                }
                if (rtaPlotBars != null)
                {
                    if (rtaPlotBars.DataCollection.Count != rtaValues.Length)
                    {
                        DataRect dataView;
                        if (GraphVerticalScaleUppLim != null && GraphVerticalScaleLowLim != null)
                        {
                            dataView = new DataRect(0, GraphVerticalScaleLowLim.Value, rtaValues.Length,
                                (GraphVerticalScaleUppLim.Value - GraphVerticalScaleLowLim.Value));
                        }
                        else
                        {
                            dataView = new DataRect(0, MIN_DB_RTA_A, rtaValues.Length, (MAX_DB_RTA_A - MIN_DB_RTA_A));
                        }                        
                        rtaPlotBars.DataCollection.Clear();
                        rtaPlotBars.DataView = dataView;
                        for (int i = 0; i < rtaValues.Length; ++i)
                        {
                            rtaPlotBars.DataCollection.Add(new Point(i, (double)rtaValues[i]));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < rtaValues.Length; ++i)
                        {
                            rtaPlotBars.DataCollection.RemoveAt(i);
                            rtaPlotBars.DataCollection.Insert(i, new Point(i, (double)rtaValues[i]));
                        }
                    }
                }
            }));
        }



        #endregion

        #region "EVENTS CUSTOM"
        /// <summary>
        /// Shared by both limit controls. Nothing happens unless both limits, the graph and both
        /// RTA plots exist. Clearing the plots makes the next RTA update take the rebuild branch,
        /// which applies a DataView with the new limits.
        /// </summary>
        private void GraphVerticalScaleLim_ValueChanged(object sender, double value)
        {
            if (sender is NumericUpDown
                && (GraphVerticalScaleUppLim != null)
                && (GraphVerticalScaleLowLim != null)
                && (GraphControl.Graph != null)
                && (rtaPlotBars != null)
                && (rtaPlotLines != null))
            {
                rtaPlotBars.DataCollection.Clear();
                rtaPlotLines.DataCollection.Clear();
                GraphControl.Graph.ClearRightScalesVertical();

                // Keeps lower < upper by moving the control that was not edited by one step. For
                // example, with step 5, setting the lower limit to 0 when the upper limit is 0
                // moves the upper limit to 5. The handler is detached during the adjustment so the
                // move does not re-enter it.
                if (GraphVerticalScaleLowLim.Value >= GraphVerticalScaleUppLim.Value)
                {
                    if (((NumericUpDown)sender).Name == "YUppLim")
                    {
                        GraphVerticalScaleLowLim.ValueChanged -= GraphVerticalScaleLim_ValueChanged;
                        GraphVerticalScaleLowLim.Value = GraphVerticalScaleUppLim.Value - GraphVerticalScaleLowLim.Step;
                        GraphVerticalScaleLowLim.ValueChanged += GraphVerticalScaleLim_ValueChanged;
                    }
                    else if (((NumericUpDown)sender).Name == "YLowLim")
                    {
                        GraphVerticalScaleUppLim.ValueChanged -= GraphVerticalScaleLim_ValueChanged;
                        GraphVerticalScaleUppLim.Value = GraphVerticalScaleLowLim.Value + GraphVerticalScaleUppLim.Step;
                        GraphVerticalScaleUppLim.ValueChanged += GraphVerticalScaleLim_ValueChanged;
                    }
                }

                scaleVertical = new ScaleVerticalRuler()
                {
                    IsLogarithmic = false,
                    Minimum = GraphVerticalScaleLowLim.Value,
                    Maximum = GraphVerticalScaleUppLim.Value,
                    Foreground = (Brush)this.FindResource("Qualenia.Graph.Foreground"),
                    Background = Brushes.Transparent,
                    FontSize = 12.0f,
                    FontWeight = FontWeights.DemiBold
                };

                GraphControl.Graph.AddRightScaleVertical(scaleVertical);
                
                // The new limits are stored in the graph settings, which OnMainWindowClosing
                // saves.
                if (audioAndGraphSettingsManager != null && audioAndGraphSettingsManager.AcousticGraphSettings != null)
                {
                    audioAndGraphSettingsManager.AcousticGraphSettings.VerticalScaleUpperValue = Convert.ToSingle(GraphVerticalScaleUppLim.Value);
                    audioAndGraphSettingsManager.AcousticGraphSettings.VerticalScaleLowerValue = Convert.ToSingle(GraphVerticalScaleLowLim.Value);
                }
            }
        }
        #endregion "EVENTS CUSTOM"



        #region "TIMERS"

        /// <summary>
        /// Runs on a thread-pool thread. Reply layout: two big-endian bytes give the next ping
        /// delay (03 E8 is 1000 ms), one byte the entry count. Each entry has a two-byte opcode, a
        /// two-byte length and a payload. Error codes: 0 re-arms and resets the failure count, a
        /// positive code re-arms without counting, and a third negative code in a row calls
        /// CommunicationError without re-arming.
        /// </summary>
        private void PingTimerExpired(object stateInfo)
        {
            int errorCode;
            byte[] data;
            bool isLinkOnline;
            lock (pingLock)
            {
                if (linkProtocol == null)
                {
                    return;
                }
                // The link is read under the lock so teardown cannot dispose it mid-call; the
                // reply is parsed after the lock is released.
                errorCode = linkProtocol.GetPing(25, out data);
                isLinkOnline = !(linkProtocol.Connection is OfflineDeviceLink);
            }
            if (errorCode == 0)
            {
                Single deviceTemperature = Single.NaN;
                Single deviceBatteryVoltage = Single.NaN;
                int i = 0;
                byte numberOfReqs = 0;
                if ((data != null) && (data.Length >= 3))
                {
                    pingTimeoutInMs = (UInt16)((data[i] << 8) + data[i + 1]);
                    i = i + 2;
                    numberOfReqs = data[i];
                    ++i;
                }
                for (int reqCounter = 0; reqCounter < numberOfReqs; ++reqCounter)
                {
                    // Parsing stops at the first entry whose header or payload would run past the
                    // end of the reply.
                    if (data.Length - i < 4)
                    {
                        break;
                    }
                    LinkProtocol.Opcode opcode = (LinkProtocol.Opcode)((UInt16)((data[i] << 8) + data[i + 1]));
                    i = i + 2;
                    UInt16 responseLength = (UInt16)((data[i] << 8) + data[i + 1]);
                    i = i + 2;
                    if (data.Length - i < responseLength)
                    {
                        break;
                    }
                    switch (opcode)
                    {
                        case LinkProtocol.Opcode.INPUTCHANNEL_DIGITALCLIP_REQ:
                            byte[] digitalClipsInputs = new byte[responseLength];
                            for (int j = 0; j < digitalClipsInputs.Length; ++j)
                            {
                                digitalClipsInputs[j] = data[i];
                                ++i;
                            }
                            // Clip events are raised synchronously on this timer thread, not on
                            // the UI thread.
                            InputsDigitalClipsEventHandler InputsDigitalClipsTemp = InputsDigitalClipsReceived;
                            InputsDigitalClipsTemp?.Invoke(this, digitalClipsInputs);
                            break;

                        case LinkProtocol.Opcode.OUTPUTCHANNEL_DIGITALCLIP_REQ:
                            byte[] digitalClipsOutputs = new byte[responseLength];
                            for (int j = 0; j < digitalClipsOutputs.Length; ++j)
                            {
                                digitalClipsOutputs[j] = data[i];
                                ++i;
                            }
                            OutputsDigitalClipsEventHandler OutputsDigitalClipsTemp = OutputsDigitalClipsReceived;
                            OutputsDigitalClipsTemp?.Invoke(this, digitalClipsOutputs);
                            break;

                        case LinkProtocol.Opcode.DEVICE_TEMPERATURE_REQ:
                            byte[] temperature = new byte[responseLength];
                            for (int j = 0; j < temperature.Length; ++j)
                            {
                                temperature[j] = data[i];
                                ++i;
                            }
                            if (temperature.Length >= sizeof(Single))
                            {
                                deviceTemperature = EndianBitConverter.ToSingle(temperature, 0);
                            }
                            break;

                        case LinkProtocol.Opcode.DEVICE_VOLTAGE_REQ:
                            byte[] voltage = new byte[responseLength];
                            for (int j = 0; j < voltage.Length; ++j)
                            {
                                voltage[j] = data[i];
                                ++i;
                            }
                            if (voltage.Length >= sizeof(Single))
                            {
                                deviceBatteryVoltage = EndianBitConverter.ToSingle(voltage, 0);
                            }
                            break;
                    }
                }
                // Temperature and voltage start as NaN and are raised for every successful ping on
                // an online link, even when the reply had no matching entry.
                if (linkProtocol != null && isLinkOnline)
                {
                    DeviceTemperatureReceived?.Invoke(this, deviceTemperature);
                    BatteryVoltageReceived?.Invoke(this, deviceBatteryVoltage);
                }
                pingFailedCount = 0;
                StartPingTimer();
            }
            else if (errorCode > 0)
            {
                StartPingTimer();
            }
            else
            {
                ++pingFailedCount;
                if (pingFailedCount > 2)
                {
                    CommunicationError();
                }
                else
                {
                    StartPingTimer();
                }
            }
        }

        /// <summary>
        /// The period is Infinite, so each call schedules exactly one further ping. Arming happens
        /// under the lock and only while linkProtocol exists, so a ping finishing after teardown
        /// does not restart the timer.
        /// </summary>
        private int StartPingTimer()
        {
            if (pingTimeoutInMs == 0)
            {
                StopPingTimer();
            }
            else
            {
                lock (pingLock)
                {
                    if (linkProtocol != null)
                    {
                        pingTimer?.Change(pingTimeoutInMs, Timeout.Infinite);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Stores the new delay first, so a delay of 0 stops polling.
        /// </summary>
        private int StartPingTimer(UInt16 pingTimeoutinMs)
        {
            pingTimeoutInMs = pingTimeoutinMs;
            return StartPingTimer();
        }

        /// <summary>
        /// Also resets the failure count, so a restarted timer begins with a clean count.
        /// </summary>
        private int StopPingTimer()
        {
            pingFailedCount = 0;
            pingTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            return 0;
        }



        /// <summary>
        /// Runs on a thread-pool thread. Dispatcher.Invoke blocks until the snapshot is added on
        /// the UI thread, so the flag is cleared only afterwards. If WorkNoteControl is null the
        /// flag is kept for the next period. The AutoSnapshot setting is re-checked each time the
        /// timer re-arms.
        /// </summary>
        private void AutoSnapshotTimerExpired(object stateInfo)
        {
            if (isCurrentDeviceConfigModified == true)
            {
                if (WorkNoteControl != null)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        WorkNoteControl.AddSnapshot(deviceConfiguration, true);
                    }, DispatcherPriority.Normal);
                    isCurrentDeviceConfigModified = false;
                }
            }
            StartWithCheckAutoSnapshotTimer();
        }

        /// <summary>
        /// A zero timeout or a disabled AutoSnapshot setting stops the timer. With no
        /// settingsManager the timer is left as it is.
        /// </summary>
        private int StartWithCheckAutoSnapshotTimer()
        {
            if (autoSnapshotTimeoutInMs == 0)
            {
                StopAutoSnapshotTimer();
                return 0;
            }

            if (settingsManager != null)
            {
                if (settingsManager.AutoSnapshot == true)
                {
                    autoSnapshotTimer?.Change(autoSnapshotTimeoutInMs, Timeout.Infinite);
                }
                else
                {
                    StopAutoSnapshotTimer();
                }
            }
            return 0;
        }

        /// <summary>
        /// The UInt16 parameter limits the period to 65535 ms; the default 60000 fits.
        /// </summary>
        private int StartAutoSnapshotTimer(UInt16 autoSnapshotTimeoutinMs)
        {
            autoSnapshotTimeoutInMs = autoSnapshotTimeoutinMs;
            return StartWithCheckAutoSnapshotTimer();
        }

        private int StopAutoSnapshotTimer()
        {
            autoSnapshotTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// After disposal the field is null, so later ?. calls on it do nothing.
        /// </summary>
        private void DestroyAutoSnapshotTimer()
        {
            autoSnapshotTimer.Dispose();
            autoSnapshotTimer = null;
        }

        #endregion
    }
}
