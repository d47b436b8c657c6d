/*
 * Drives one wizard page that measures, for each enabled audio source in turn, how far every
 * enabled input channel lags a reference channel and whether it is in counterphase, then writes
 * per-channel delays to the device through LinkProtocol. The Start button builds a DravoNix
 * capture graph with a PDE filter fed by two capture channels. It routes the reference to monitor
 * probe 1 and each measured channel in turn to probe 2, and advances as the filter reports a delay
 * and two counterphase values; a one-shot supervisor timer asks the user to retry, skip or abort
 * when no result arrives. After the last channel, delays are aligned to the largest lag, the
 * engine is torn down, and counterphased channels can have their send polarity inverted on the
 * input-configuration page. Next and Back move sourceIndex between sources and reload the page,
 * and leaving backward resends the delay snapshot taken when InputDelays was assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Threading;
using DravoNix;
using Culture;
using DataInterfaces;
using DataModels;
using DeviceData;
using Link;

namespace Controls.Wizard.CompleteSetup
{
    /// <summary>
    /// Logica di interazione per CompleteSetup_P05_MasterDelay_PolarityCheck.xaml
    /// </summary>
    public partial class CompleteSetup_P05_MasterDelay_PolarityCheck : UserControl, IWizardPage, ILanguage
    {
        /// <summary>
        /// Per-channel result of the polarity check, stored in InputCounterphases. NotDetected is
        /// the value after OnInputDelaysChanged and after every reset. InPhase and Counterphase
        /// come from the filter's counterphase flags in Elaboration. CounterphaseMixerFixed
        /// replaces Counterphase once EndInputDelayPolarityCheckAlgo has inverted that channel's
        /// sends on the input-configuration page. PlotPageLayout and UpdatePolarityMark draw
        /// InPhase and CounterphaseMixerFixed with the same green check.
        /// </summary>
        public enum InputPhaseType : byte
        {
            NotDetected,
            InPhase,
            Counterphase,
            CounterphaseMixerFixed
        }

        /// <summary>
        /// Host wizard; every button setup, page lookup and navigation call goes through it, so it
        /// must be set before LoadPage runs.
        /// </summary>
        public static readonly DependencyProperty WizardProperty = DependencyProperty.Register("Wizard", typeof(IWizard), typeof(CompleteSetup_P05_MasterDelay_PolarityCheck), new PropertyMetadata(default(IWizard)));
        public IWizard Wizard { get { return (IWizard)GetValue(WizardProperty); } set { SetValue(WizardProperty, value); } }

        /// <summary>
        /// Page title, filled from the language pack by SetStrings whenever LanguagePack is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CompleteSetup_P05_MasterDelay_PolarityCheck), new PropertyMetadata("")); 
        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }

        private ILanguagePack languagePack;
        /// <summary>
        /// Assigning a pack refreshes Title at once; assigning null leaves Title as it was.
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get { return languagePack; }
            set { languagePack = value; SetStrings(); }
        }

        /// <summary>
        /// Sources drives the whole page: sourceIndex indexes it, and its length sizes
        /// PolarityDelayAlgoExecuted here and InputCounterphases in OnInputDelaysChanged.
        /// </summary>
        public static readonly DependencyProperty SourcesProperty = DependencyProperty.Register("Sources", typeof(CSource[]), typeof(CompleteSetup_P05_MasterDelay_PolarityCheck), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnSourcesChanged)));
        public CSource[] Sources { get { return (CSource[])GetValue(SourcesProperty); } set { SetValue(SourcesProperty, value); } }
        /// <summary>
        /// Each new Sources array starts with no source measured: PolarityDelayAlgoExecuted gets
        /// one false per source position, replacing the flags kept for the previous array.
        /// </summary>
        private static void OnSourcesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompleteSetup_P05_MasterDelay_PolarityCheck x = d as CompleteSetup_P05_MasterDelay_PolarityCheck;
            x.PolarityDelayAlgoExecuted = new bool[x.Sources.Length];

            for (int i = 0; i < x.Sources.Length; i++)
            {
                x.PolarityDelayAlgoExecuted[i] = false;
            }
        }

        /// <summary>
        /// Per source position, the list of delay entries that a measurement overwrites and sends
        /// to the device.
        /// </summary>
        public static readonly DependencyProperty InputDelaysProperty = DependencyProperty.Register("InputDelays", typeof(List<CInputDelay>[]), typeof(CompleteSetup_P05_MasterDelay_PolarityCheck), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnInputDelaysChanged)));
        public List<CInputDelay>[] InputDelays { get { return (List<CInputDelay>[])GetValue(InputDelaysProperty); } set { SetValue(InputDelaysProperty, value); } }
        /// <summary>
        /// Assigning InputDelays resets per-source state: every channel phase becomes NotDetected
        /// and PreviousInputDelays receives clones of the current entries, the snapshot DoBack
        /// resends when the user leaves the page backward. Sources must already be set, since the
        /// outer loop runs over Sources.Length. Each InputDelays[i] must have no more entries than
        /// Sources[i] has input channels, because entry index j also indexes that source's phase
        /// array.
        /// </summary>
        private static void OnInputDelaysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompleteSetup_P05_MasterDelay_PolarityCheck x = d as CompleteSetup_P05_MasterDelay_PolarityCheck;

            x.InputCounterphases = new InputPhaseType[x.Sources.Length][];
            // PreviousInputDelays is sized from InputDelays while the loop runs over Sources, so
            // both arrays are expected to have one slot per source.
            x.PreviousInputDelays = new List<CInputDelay>[x.InputDelays.GetLength(0)];

            for (int i = 0; i < x.Sources.Length; i++)
            {
                x.InputCounterphases[i] = new InputPhaseType[x.Sources[i].InputChannels.Length];
                x.PreviousInputDelays[i] = new List<CInputDelay>();

                for (int j = 0; j < x.InputDelays[i].Count; j++)
                {
                    x.InputCounterphases[i][j] = InputPhaseType.NotDetected;
                    // The snapshot stores what Clone returns for each live entry;
                    // SendPreviousInputDelays later reads SourceRef, InputChannelRef and
                    // DelayInSamples from these.
                    x.PreviousInputDelays[i].Add((CInputDelay)x.InputDelays[i][j].Clone());
                }
            }
        }

        /// <summary>
        /// Delay entries captured when InputDelays was assigned; only sources flagged in
        /// PolarityDelayAlgoExecuted are resent from it.
        /// </summary>
        public static readonly DependencyProperty PreviousInputDelaysProperty = DependencyProperty.Register("PreviousInputDelays", typeof(List<CInputDelay>[]), typeof(CompleteSetup_P05_MasterDelay_PolarityCheck), new PropertyMetadata(default(List<CInputDelay>[])));
        public List<CInputDelay>[] PreviousInputDelays { get { return (List<CInputDelay>[])GetValue(PreviousInputDelaysProperty); } set { SetValue(PreviousInputDelaysProperty, value); } }

        /// <summary>
        /// Jagged per source and per channel position, in the same order as
        /// Sources[i].InputChannels, holding the last detected phase of each channel.
        /// </summary>
        public static readonly DependencyProperty InputCounterphasesProperty = DependencyProperty.Register("InputCounterphases", typeof(InputPhaseType[][]), typeof(CompleteSetup_P05_MasterDelay_PolarityCheck), new FrameworkPropertyMetadata());
        public InputPhaseType[][] InputCounterphases { get { return (InputPhaseType[][])GetValue(InputCounterphasesProperty); } set { SetValue(InputCounterphasesProperty, value); } }

        /// <summary>
        /// True for a source once a run produced at least one measured lag. It gates redrawing in
        /// PlotPageLayout, resending in SendCurrentInputDelay and SendPreviousInputDelays, and the
        /// reset in CheckInputChannelNames.
        /// </summary>
        public static readonly DependencyProperty PolarityDelayAlgoExecutedProperty = DependencyProperty.Register("PolarityDelayAlgoExecuted", typeof(bool[]), typeof(CompleteSetup_P05_MasterDelay_PolarityCheck), new FrameworkPropertyMetadata());
        public bool[] PolarityDelayAlgoExecuted { get { return (bool[])GetValue(PolarityDelayAlgoExecutedProperty); } set { SetValue(PolarityDelayAlgoExecutedProperty, value); } }

        /// <summary>
        /// Copy of the per-source channel name codes from the input-configuration page, taken the
        /// last time a difference was seen; CheckInputChannelNames compares against it to decide
        /// whether earlier results still apply.
        /// </summary>
        public static readonly DependencyProperty InputChannelNamesProperty = DependencyProperty.Register("InputChannelNames", typeof(System.Collections.ObjectModel.ObservableCollection<byte>[]), typeof(CompleteSetup_P05_MasterDelay_PolarityCheck), new FrameworkPropertyMetadata());
        public System.Collections.ObjectModel.ObservableCollection<byte>[] InputChannelNames { get { return (System.Collections.ObjectModel.ObservableCollection<byte>[])GetValue(InputChannelNamesProperty); } set { SetValue(InputChannelNamesProperty, value); } }

        /// <summary>
        /// Device sampling-frequency code, turned into Hz by CDevice.GetSamplingFrequencyHz. A
        /// value of 0 is treated as unknown: OnPdeParameterValueChanged then skips the delay
        /// conversion and PlotPageLayout shows no delay text.
        /// </summary>
        private byte samplingFrequency;
        public byte SamplingFrequency { get { return samplingFrequency; } set { samplingFrequency = value; } }

        /// <summary>
        /// Capture device and monitor description; without it or its AudioDeviceMonitor the page
        /// draws no channel rows and a run cannot start.
        /// </summary>
        public static readonly DependencyProperty AudioDeviceConfigurationProperty = DependencyProperty.Register("AudioDeviceConfiguration", typeof(AudioDeviceConfiguration), typeof(CompleteSetup_P05_MasterDelay_PolarityCheck), new FrameworkPropertyMetadata());
        public AudioDeviceConfiguration AudioDeviceConfiguration { get { return (AudioDeviceConfiguration)GetValue(AudioDeviceConfigurationProperty); } set { SetValue(AudioDeviceConfigurationProperty, value); } }


        /// <summary>
        /// Device command channel; when null, delays, probe sends and resets still change local
        /// state but nothing is sent.
        /// </summary>
        private LinkProtocol linkProtocol = null;
        public LinkProtocol LinkProtocol { get { return linkProtocol; } set { linkProtocol = value; } }

        /// <summary>
        /// One-shot supervisor period for a single channel measurement: 10000 ms, i.e. 10 s. A
        /// value of 0 keeps the timer disarmed.
        /// </summary>
        private int pdeSupervisorTimeoutInMs = 10000;
        /// <summary>
        /// Monitor test points of the current source, rebuilt by LoadPage; each item's Key is the
        /// 1-based send position SetMonitorProbe drives.
        /// </summary>
        private ObservableCollection<TestPointItem> TestPointCollection = null;
        /// <summary>
        /// DravoNix objects created by InitializeDravoNixHelperPde and released by
        /// FinalizeDravoNixHelper; they exist only for the duration of one run.
        /// </summary>
        private DravoNixHelper dravoNixHelper = null;
        private DravoNix.DriverItem[] drivers = null;
        private DravoNix.CaptureItem selectedCaptureItem = null;
        private DravoNix.FilterLibraryItem pdeFilterLibrary = null;
        private DravoNix.FilterItem pdeFilter = null;
        /// <summary>
        /// Sampling frequency of the capture device in Hz, read at engine setup and used to rescale
        /// the filter's delay into device samples.
        /// </summary>
        private uint audioDeviceFs = 0;
        /// <summary>
        /// Filter parameters in filter order: index 0 is set true to begin a channel measurement
        /// and false on timeout; indexes 1 to 3 raise the change events handled by
        /// OnPdeParameterValueChanged.
        /// </summary>
        private List<DravoNix.ParameterItem> parameters = null;
        /// <summary>
        /// Latest lag of the probe-2 channel behind probe 1, already in device samples; cleared
        /// after every channel and on retry.
        /// </summary>
        private double delayBetween2Ch = 0;
        /// <summary>
        /// The three ...ParameterChanged flags must all be true before a channel's result is
        /// accepted; each new channel measurement clears them.
        /// </summary>
        private bool delayParameterChanged = false;
        /// <summary>
        /// Elaboration applies counterphaseA (from p.counterphase1) to the reference channel and
        /// counterphaseB (from p.counterphase2) to every other measured channel.
        /// </summary>
        private bool counterphaseA = false;
        private bool counterphaseB = false;
        private bool counterphase1ParameterChanged = false;
        private bool counterphase2ParameterChanged = false;
        /// <summary>
        /// Channel routed to monitor probe 1 as the timing reference; its own measurement is
        /// recorded with lag 0.
        /// </summary>
        private CInputChannel refInputChannel = null;
        private int sourceIndex = 0;
        /// <summary>
        /// One pair per measured channel: the channel Key and its lag behind the reference in
        /// device samples, in measurement order.
        /// </summary>
        private List<KeyValuePair<byte, double>> delayComparisons = null;
        /// <summary>
        /// Position in Sources[sourceIndex].InputChannels of the channel under measurement; -1
        /// before the first advance, and at or past the array length once every channel is done.
        /// </summary>
        private int inputIndex = 0;
        /// <summary>
        /// Created disarmed when a run starts, armed for each channel, disarmed when a result
        /// arrives, disposed when the run closes.
        /// </summary>
        private System.Threading.Timer pdeSupervisorTimer = null;

        public CompleteSetup_P05_MasterDelay_PolarityCheck()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Only the title depends on the pack here; buttons and page texts are read from it when
        /// LoadPage builds them.
        /// </summary>
        private void SetStrings()
        {
            if (this.LanguagePack == null)
                return;
            
            this.Title = CultureManager.GetString(this.LanguagePack, "5.0.0");
        }

        #region IWizardPage

        /// <summary>
        /// Rebuilds the page for the current source: wires the four wizard buttons, normalizes
        /// sourceIndex, lays out an info row and a source-name row, re-applies this source's
        /// computed delays, rebuilds its test points, drops stale results if channel names changed,
        /// then adds one row per channel. Always returns 0. DoNext and DoBack call it again for
        /// each source shown, so all grid content is rebuilt from scratch every time.
        /// </summary>
        public int LoadPage()
        {
            {
                //Button
                Predicate<object> Check = delegate (object x) { return true; };

                {
                    // Button1 moves to the next eligible source or page, Button2 starts a run,
                    // Button3 goes back and Button4 cancels; the predicate accepts everything, so
                    // availability is controlled only through IsEnabled.
                    this.Wizard.Button1.Text = CultureManager.GetString(LanguagePack, "BTN_next");
                    this.Wizard.Button1.IsVisible = true;
                    this.Wizard.Button1.IsEnabled = true;
                    this.Wizard.Button1.Command = new RelayCommand(Check, delegate (object p) { this.DoNext(); });
                }

                {
                    this.Wizard.Button2.Text = CultureManager.GetString(LanguagePack, "BTN_start");
                    this.Wizard.Button2.IsVisible = true;
                    this.Wizard.Button2.IsEnabled = true;
                    // The handler's return code is not read; failures -1 to -3 return before any
                    // button or label is changed.
                    this.Wizard.Button2.Command = new RelayCommand(Check, delegate (object p) { this.InitInputDelayPolarityCheckAlgo(); });
                }

                {
                    this.Wizard.Button3.Text = CultureManager.GetString(LanguagePack, "BTN_back");
                    this.Wizard.Button3.IsVisible = true;
                    this.Wizard.Button3.IsEnabled = true;
                    this.Wizard.Button3.Command = new RelayCommand(Check, delegate (object p) { this.DoBack(); });
                }

                {
                    this.Wizard.Button4.Text = CultureManager.GetString(LanguagePack, "BTN_cancel");
                    this.Wizard.Button4.IsVisible = true;
                    this.Wizard.Button4.IsEnabled = true;
                    this.Wizard.Button4.Command = new RelayCommand(Check, delegate (object p) { this.DoCancel(); });
                }
            }

            // Must come before the layout, because the source-name row and every later step read
            // Sources[sourceIndex].
            this.SetSourceIndex();

            if (this.ContentGrid != null)
            {
                // Rows and columns are cleared along with the children because PlotPageLayout
                // appends channel rows after the two fixed ones.
                this.ContentGrid.Children.Clear();
                this.ContentGrid.RowDefinitions.Clear();
                this.ContentGrid.ColumnDefinitions.Clear();

                // Four columns: channel name, polarity caption, check or cross mark, and delay
                // text, the last one taking the remaining width.
                this.ContentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                this.ContentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                this.ContentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                this.ContentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                {
                    TextBlock textBlockInfo = new TextBlock()
                    {
                        Text = CultureManager.GetString(this.LanguagePack, "5.0.1"),
                        Margin = new Thickness(4),
                        VerticalAlignment = VerticalAlignment.Top,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                        TextWrapping = TextWrapping.Wrap
                    };

                    // Row 0 holds the info text spanning all four columns.
                    ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    Grid.SetRow(textBlockInfo, ContentGrid.RowDefinitions.Count - 1);
                    Grid.SetColumn(textBlockInfo, 0);
                    Grid.SetColumnSpan(textBlockInfo, 4);
                    this.ContentGrid.Children.Add(textBlockInfo);
                }

                if (this.Sources != null)
                {
                    // Row 1 holds the current source's tag; PlotPageLayout starts its channel rows
                    // at row 2 to follow it.
                    TextBlock textBlockSource = new TextBlock()
                    {
                        Tag = sourceIndex,
                        Text = this.Sources[sourceIndex].Tag.ToString(),
                        FontSize = 20,
                        Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Top,
                        Margin = new Thickness(8, 8, 0, 0)
                    };

                    ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    Grid.SetRow(textBlockSource, ContentGrid.RowDefinitions.Count - 1);
                    Grid.SetColumn(textBlockSource, 0);
                    Grid.SetColumnSpan(textBlockSource, 4);
                    this.ContentGrid.Children.Add(textBlockSource);
                    
                }
                
            }

            // Order matters: delays are sent before CheckInputChannelNames, which may reset them
            // to zero when names changed, and that check runs before PlotPageLayout, which reads
            // the executed flag the check may clear.
            this.SendCurrentInputDelay(this.sourceIndex);
            this.InitializeTestPointCollection();
            this.CheckInputChannelNames();
            this.PlotPageLayout();
            
            return 0;
        }

        /// <summary>
        /// Only the immediately following source is tested: if it is enabled and has delay entries
        /// the page reloads for it, otherwise the wizard advances and sourceIndex stays one past
        /// the tested position. Example with three sources where source 1 is disabled: Next from
        /// source 0 leaves the page without looking at source 2.
        /// </summary>
        private void DoNext()
        {
            this.sourceIndex++;

            if (this.sourceIndex < this.Sources.Length)
            {
                if (this.Sources[sourceIndex].IsEnabled != CSource.SOURCE_DISABLED && this.Sources[sourceIndex].IsEnabled != CSource.SOURCE_ALWAYS_DISABLED)
                {
                    if (this.ChannelsHaveInputDelay() == true)
                    {
                        LoadPage();
                        return;
                    }
                }
            }
            

            // If this page is shown again, SetSourceIndex pulls the out-of-range index back to the
            // last source.
            this.Wizard.GoToNextPage();
        }

        /// <summary>
        /// Mirror of DoNext toward lower positions. When the page is left, each source measured so
        /// far gets its PreviousInputDelays snapshot sent to the device before the wizard goes
        /// back.
        /// </summary>
        private void DoBack()
        {
            this.sourceIndex--;

            if (this.sourceIndex >= 0)
            {
                if (this.Sources[sourceIndex].IsEnabled != CSource.SOURCE_DISABLED && this.Sources[sourceIndex].IsEnabled != CSource.SOURCE_ALWAYS_DISABLED)
                {
                    if (this.ChannelsHaveInputDelay() == true)
                    {
                        LoadPage();
                        return;
                    }
                }
            }

            this.SendPreviousInputDelays();
            this.Wizard.GoToPreviousPage();
        }

        /// <summary>
        /// Shows an OK-only alert, then cancels the wizard; the dialog result is not read, so
        /// cancelling always goes ahead.
        /// </summary>
        private void DoCancel()
        {
            WriteAlertStopTrack();
            this.Wizard.Cancel();
        }

        /// <summary>
        /// Clamps sourceIndex into 0 to Sources.Length - 1, then steps back at most once if that
        /// source is disabled, has no delay entries, or AudioDeviceConfiguration is missing.
        /// Example: index 3 with three sources clamps to 2; if source 2 is disabled it becomes 1,
        /// and source 1 is not checked. With Sources null the index is left as it is.
        /// </summary>
        private void SetSourceIndex()
        {
            if (this.Sources != null)
            {
                if (this.sourceIndex >= this.Sources.Length)
                {
                    this.sourceIndex = this.Sources.Length - 1;
                }

                if (this.sourceIndex < 0)
                {
                    this.sourceIndex = 0;
                }
                

                if (this.Sources[sourceIndex].IsEnabled == CSource.SOURCE_DISABLED || this.Sources[sourceIndex].IsEnabled == CSource.SOURCE_ALWAYS_DISABLED || this.ChannelsHaveInputDelay() == false || this.AudioDeviceConfiguration == null)
                {
                    this.sourceIndex--;
                }

                if (this.sourceIndex < 0)
                {
                    this.sourceIndex = 0;
                }
            }
        }

        /// <summary>
        /// True when the current source is in range, enabled, and InputDelays[sourceIndex] has an
        /// entry whose SourceRef equals the source's Key. A null InputDelays, an index past the end
        /// or a disabled source give false. ret starts true, meaning no matching entry yet, and is
        /// negated on return.
        /// </summary>
        private bool ChannelsHaveInputDelay()
        {
            bool ret = true;

            if (this.InputDelays != null)
            {
                if (this.sourceIndex < this.Sources.Length)
                {
                    if (this.Sources[sourceIndex].IsEnabled != CSource.SOURCE_DISABLED && this.Sources[sourceIndex].IsEnabled != CSource.SOURCE_ALWAYS_DISABLED)
                    {
                        foreach (var p in this.InputDelays[sourceIndex])
                        {
                            if (this.Sources[sourceIndex].Key == p.SourceRef)
                            {
                                ret = false;
                                break;
                            }
                        }
                    }
                }
            }
            

            return !ret;
        }

        /// <summary>
        /// Compares this page's copy of channel name codes for the current source with the
        /// input-configuration page. The local flag changed ends true only when both lists have the
        /// same length and identical codes; a mismatch, any null, or a first visit with no copy yet
        /// leaves it false. On false, an earlier run for this source is undone (delays and phases
        /// reset), the executed flag is cleared, and the copy is refreshed for all sources.
        /// </summary>
        private void CheckInputChannelNames()
        {
            // Index 2 is the wizard page that owns Fronts, whose positions line up with Sources.
            CompleteSetup_P03_InputConfiguration p03 = this.Wizard.WizardSetup.Pages[2] as CompleteSetup_P03_InputConfiguration;

            bool changed = true;
            if (this.InputChannelNames != null && p03 != null && p03.Fronts != null && this.Sources != null)
            {
                // The copy is compared only when it has one entry per front and sourceIndex is in
                // range; otherwise it counts as a mismatch.
                if (this.InputChannelNames.Length == p03.Fronts.Length && sourceIndex < this.Sources.Length)
                {
                    if (this.InputChannelNames[sourceIndex].Count == p03.Fronts[sourceIndex].InputChannelNames.Count)
                    {
                        for (int j = 0; j < this.InputChannelNames[sourceIndex].Count; j++)
                        {
                            if (this.InputChannelNames[sourceIndex][j] != p03.Fronts[sourceIndex].InputChannelNames[j])
                            {
                                changed = false;
                                break;
                            }
                        }
                    } 
                    else
                    {
                        changed = false;
                    }
                }
                else
                {
                    changed = false;
                }
            }
            else
            {
                changed = false;
            }

            if (changed == false && sourceIndex < this.PolarityDelayAlgoExecuted.Length)
            {
                if (this.PolarityDelayAlgoExecuted[this.sourceIndex] == true)
                    this.ResetAllInputDelays_Counterphases();

                this.PolarityDelayAlgoExecuted[this.sourceIndex] = false;

                if (p03.Fronts != null && this.Sources != null)
                {
                    // The whole copy is replaced, not only the current source, so later visits to
                    // any source compare against the names as they are now.
                    this.InputChannelNames = new System.Collections.ObjectModel.ObservableCollection<byte>[p03.Fronts.Length];

                    for (int i = 0; i < p03.Fronts.Length; i++)
                    {
                        this.InputChannelNames[i] = new System.Collections.ObjectModel.ObservableCollection<byte>();
                        for (int j = 0; j < p03.Fronts[i].InputChannelNames.Count; j++)
                        {
                            this.InputChannelNames[i].Add(p03.Fronts[i].InputChannelNames[j]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Informational dialog shown before cancelling; its result is not read.
        /// </summary>
        private void WriteAlertStopTrack()
        {

            DialogMessageBox.Show(CultureManager.GetString(this.LanguagePack, "5.9"), CultureManager.GetString(this.LanguagePack, "80.0"), CultureManager.GetButtonsString(this.LanguagePack), DialogBase.DialogBaseVisibleButtons.Ok, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this));
        }

        /// <summary>
        /// Adds one row per current-source channel whose IsEnabled is neither 0 nor 254 and that
        /// has a delay entry. Each row gets four controls whose names carry the channel Key, so
        /// UpdatePolarityMark, UpdateDelayText and HideAllLabelAndTexts can find them with
        /// FindChild. Polarity and delay controls start hidden and are shown only when this source
        /// already has a measured result.
        /// </summary>
        private void PlotPageLayout()
        {
            if (this.Sources != null && this.AudioDeviceConfiguration != null) {

                if (this.AudioDeviceConfiguration.AudioDeviceMonitor == null)
                    return;
                
                // Starts at 2 so the first channel lands on row 2, after the info and source rows
                // added by LoadPage; each iteration adds a row, increments, and places its
                // controls at gridIndex - 1.
                int gridIndex = 2;

                foreach (var inputChannel in this.Sources[sourceIndex].InputChannels)
                {
                    if (inputChannel.IsEnabled != 0 && inputChannel.IsEnabled != 254 && this.InputDelays[this.sourceIndex].Find(o => o.InputChannelRef == inputChannel.Key) != null)
                    {
                        this.ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        gridIndex++;

                        TextBlock textBlockName = new TextBlock()
                        {
                            Tag = inputChannel.Key,
                            Text = inputChannel.Tag.ToString(),
                            Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(10, 4, 4, 4),
                            TextWrapping = TextWrapping.NoWrap,
                            TextTrimming = TextTrimming.CharacterEllipsis
                        };
                        Grid.SetRow(textBlockName, gridIndex - 1);
                        Grid.SetColumn(textBlockName, 0);
                        this.ContentGrid.Children.Add(textBlockName);

                        // Names are prefix plus Key, e.g. key 5 gives inputPolarityText5;
                        // FindChild matches such names by prefix.
                        TextBlock textBlockPolarity = new TextBlock()
                        {
                            Tag = inputChannel.Key,
                            Name = "inputPolarityText" + inputChannel.Key.ToString(),
                            Text = CultureManager.GetString(this.LanguagePack, "5.0.2") + ": ",
                            Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(24, 4, 4, 4),
                            Visibility = Visibility.Hidden
                        };
                        Grid.SetRow(textBlockPolarity, gridIndex - 1);
                        Grid.SetColumn(textBlockPolarity, 1);
                        this.ContentGrid.Children.Add(textBlockPolarity);

                        Label labelMark = new Label()
                        {
                            Tag = inputChannel.Key,
                            Name = "inputPolarityMark" + inputChannel.Key.ToString(),
                            Margin = new Thickness(4, 4, 4, 4),
                            Padding = new Thickness(0, 0, 0, 0),
                            Visibility = Visibility.Hidden,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalContentAlignment = HorizontalAlignment.Left,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            Foreground = Brushes.Green,
                            Background = Brushes.Transparent
                        };
                        Grid.SetRow(labelMark, gridIndex - 1);
                        Grid.SetColumn(labelMark, 2);
                        this.ContentGrid.Children.Add(labelMark);

                        TextBlock textBlockDelay = new TextBlock()
                        {
                            Tag = inputChannel.Key,
                            Name = "inputDelayText" + inputChannel.Key.ToString(),
                            Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(24, 4, 4, 4),
                            Visibility = Visibility.Hidden
                        };
                        Grid.SetRow(textBlockDelay, gridIndex - 1);
                        Grid.SetColumn(textBlockDelay, 3);
                        this.ContentGrid.Children.Add(textBlockDelay);

                        // Position of this channel in the source's channel array, the index
                        // InputCounterphases uses; -1 when not found.
                        int idxDev = -1;
                        try
                        {
                            idxDev = Array.FindIndex(this.Sources[sourceIndex].InputChannels, o => o.Key == inputChannel.Key);
                        }
                        catch { }

                        if (this.PolarityDelayAlgoExecuted[sourceIndex] == true && idxDev >= 0)
                        {
                            // NotDetected has no case, so such channels keep their polarity
                            // controls hidden.
                            if(this.InputCounterphases != null && sourceIndex < this.InputCounterphases.Length && idxDev < this.InputCounterphases[sourceIndex].Length)
                            {
                                switch (this.InputCounterphases[sourceIndex][idxDev])
                                {
                                    case InputPhaseType.InPhase:
                                    case InputPhaseType.CounterphaseMixerFixed:
                                        {
                                            textBlockPolarity.Visibility = Visibility.Visible;
                                            labelMark.Visibility = Visibility.Visible;
                                            labelMark.Content = "✔";
                                            labelMark.Foreground = System.Windows.Media.Brushes.Green;
                                        }
                                        break;
                                    case InputPhaseType.Counterphase:
                                        {
                                            textBlockPolarity.Visibility = Visibility.Visible;
                                            labelMark.Visibility = Visibility.Visible;
                                            labelMark.Content = "✘";
                                            labelMark.Foreground = System.Windows.Media.Brushes.Red;
                                        }
                                        break;
                                }

                            }
                            

                            // Delay text appears only for channels with a detected phase and a
                            // known SamplingFrequency. If no delay entry matches, First throws and
                            // the catch leaves the text hidden.
                            if (this.InputDelays != null && sourceIndex < this.InputDelays.Length && samplingFrequency != 0 && this.InputCounterphases[sourceIndex][idxDev] != InputPhaseType.NotDetected)
                            {
                                try
                                {
                                    double ms = SoundSpeedHelper.Samples2MSec(this.InputDelays[sourceIndex].First(o => o.SourceRef == this.Sources[sourceIndex].Key && o.InputChannelRef == inputChannel.Key).DelayInSamples, CDevice.GetSamplingFrequencyHz(samplingFrequency));
                                    textBlockDelay.Visibility = Visibility.Visible;
                                    // Milliseconds are truncated, not rounded, to two decimals:
                                    // 2.3456 ms becomes 234.56, truncated to 234, shown as 2.34
                                    // ms.
                                    textBlockDelay.Text = CultureManager.GetString(this.LanguagePack, "5.0.3") + ": " + (Math.Truncate(ms * 100) / 100).ToString() + " ms";
                                }
                                catch { }
                            }
                                
                        }

                        
                    }
                }
            }

        }

        
        
        /// <summary>
        /// Returns the current source to a neutral state: every delay entry set to 0 samples and
        /// sent, every phase back to NotDetected, and on the input-configuration page the ten
        /// polarity sends of each channel not always-disabled set to 1. Called before each run,
        /// when a polarity fix is declined, on timeout abort, and when channel names changed.
        /// </summary>
        private void ResetAllInputDelays_Counterphases()
        {

            if (this.InputDelays != null && sourceIndex < this.InputDelays.Length)
            {
                for (int i = 0; i < this.InputDelays[sourceIndex].Count; i++)
                {
                    this.InputDelays[sourceIndex][i].DelayInSamples = 0;

                    if (this.LinkProtocol != null)
                        this.LinkProtocol.SetInputDelayInSample(this.InputDelays[sourceIndex][i].SourceRef, this.InputDelays[sourceIndex][i].InputChannelRef, this.InputDelays[sourceIndex][i].DelayInSamples);
                }
                // Pauses 100 ms after the batch of delay commands; callers on the UI thread are
                // blocked for that time.
                System.Threading.Thread.Sleep(100);
            }

            if (this.InputCounterphases != null && sourceIndex < this.InputCounterphases.Length)
            {
                for (int i = 0; i < this.InputCounterphases[sourceIndex].Length; i++)
                {
                    this.InputCounterphases[sourceIndex][i] = InputPhaseType.NotDetected;
                }
            }


            CompleteSetup_P03_InputConfiguration p03 = this.Wizard.WizardSetup.Pages[2] as CompleteSetup_P03_InputConfiguration;
            if (p03 != null && p03.Fronts != null)
            {
                for(int i = 0; i < this.Sources[sourceIndex].InputChannels.Length; i++)
                {
                    if(this.Sources[sourceIndex].InputChannels[i].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED)
                    {
                        // Ten send slots per channel; 1 is the value restored here, -1 the value
                        // the polarity fix in EndInputDelayPolarityCheckAlgo writes.
                        for (int j = 0; j < 10; j++)
                            p03.Fronts[sourceIndex].InputSendsPolarity[i, j] = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Resends snapshot delays only for sources whose executed flag is set. Nothing is sent
        /// unless the flag array and the snapshot have the same number of sources and LinkProtocol
        /// is set.
        /// </summary>
        private void SendPreviousInputDelays()
        {
            if(this.PolarityDelayAlgoExecuted != null && this.PreviousInputDelays != null && this.LinkProtocol != null && this.PolarityDelayAlgoExecuted.Length == this.PreviousInputDelays.GetLength(0))
            {
                for (int i = 0; i < this.PreviousInputDelays.GetLength(0); i++)
                {
                    if(this.PolarityDelayAlgoExecuted[i] == true)
                    {
                        for(int j = 0; j < this.PreviousInputDelays[i].Count; j++)
                        {
                            this.LinkProtocol.SetInputDelayInSample(this.PreviousInputDelays[i][j].SourceRef, this.PreviousInputDelays[i][j].InputChannelRef, this.PreviousInputDelays[i][j].DelayInSamples);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-applies the stored delays of one source when the page is shown for it, so a source
        /// measured earlier has its computed delays sent again after SendPreviousInputDelays.
        /// Nothing happens for an unmeasured source or an index past the flag array.
        /// </summary>
        private void SendCurrentInputDelay(int indexOfSource)
        {
            if (this.PolarityDelayAlgoExecuted != null && this.InputDelays != null && this.LinkProtocol != null && this.PolarityDelayAlgoExecuted.Length == this.InputDelays.GetLength(0) && indexOfSource < this.PolarityDelayAlgoExecuted.Length)
            {
                if (this.PolarityDelayAlgoExecuted[indexOfSource] == true)
                {
                    for (int i = 0; i < this.InputDelays[indexOfSource].Count; i++)
                    {
                        this.LinkProtocol.SetInputDelayInSample(this.InputDelays[indexOfSource][i].SourceRef, this.InputDelays[indexOfSource][i].InputChannelRef, this.InputDelays[indexOfSource][i].DelayInSamples);
                    }
                }
                
            }
        }

        #endregion IWizardPage

        #region PDE
        /// <summary>
        /// Turns the collected lags into delays: the largest positive lag becomes maxValue, and
        /// each measured channel gets |maxValue - lag| samples, capped at its
        /// MaximumDelayInSamples. Example: reference 0, channel B 1.5, channel C 4.0 give maxValue
        /// 4.0 and delays 4.0, 2.5 and 0, lining every channel up with the latest one. Channels
        /// without a measurement keep the 0 set when the run started. The engine is then closed
        /// and, if a channel is in counterphase, the user chooses between inverting its sends and
        /// discarding the result.
        /// </summary>
        private void EndInputDelayPolarityCheckAlgo()
        {
            if(this.delayComparisons != null && delayComparisons.Count > 0)
            {
                List<CInputChannel> outOfRange = new List<CInputChannel>();

                // Stays 0 when no lag is positive, so zero or negative lags are measured from 0.
                double maxValue = 0;

                if (this.delayComparisons.Any(x => x.Value > 0))
                {
                    for(int j = 0; j < this.delayComparisons.Count; j++)
                    {
                        if (this.delayComparisons[j].Value > maxValue)
                        {
                            maxValue = this.delayComparisons[j].Value;
                        }
                    }
                }

                for (int i = 0; i < this.Sources[sourceIndex].InputChannels.Length; i++)
                {
                    if (this.Sources[sourceIndex].InputChannels[i].IsEnabled == CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED || this.Sources[sourceIndex].InputChannels[i].IsEnabled == CInputChannel.INPUTCHANNEL_DISABLED)
                        continue;
                    
                    // A channel with no entry, such as one skipped from the timeout dialog, goes
                    // into outOfRange and its delay entry is not touched here.
                    int idx = this.delayComparisons.FindIndex(o => o.Key == this.Sources[sourceIndex].InputChannels[i].Key);
                    
                    if(idx < 0)
                    {
                        outOfRange.Add((CInputChannel)this.Sources[sourceIndex].InputChannels[i]);
                    }
                    else
                    {
                        try
                        {
                            // Example of the cap: a difference of 300 samples with
                            // MaximumDelayInSamples 240 stores 240.
                            if ((Math.Abs(maxValue - this.delayComparisons[idx].Value) > this.Sources[sourceIndex].InputChannels[i].MaximumDelayInSamples))
                            {
                                outOfRange.Add((CInputChannel)this.Sources[sourceIndex].InputChannels[i]);
                                this.InputDelays[sourceIndex].First(o => o.SourceRef == this.Sources[sourceIndex].Key && o.InputChannelRef == this.Sources[sourceIndex].InputChannels[i].Key).DelayInSamples = this.Sources[sourceIndex].InputChannels[i].MaximumDelayInSamples;
                            }
                            else
                            {
                                // Stored as float through Convert.ToSingle; the lag may be
                                // fractional because OnPdeParameterValueChanged rescales it
                                // between sampling frequencies.
                                this.InputDelays[sourceIndex].First(o => o.SourceRef == this.Sources[sourceIndex].Key && o.InputChannelRef == this.Sources[sourceIndex].InputChannels[i].Key).DelayInSamples = Convert.ToSingle(Math.Abs(maxValue - this.delayComparisons[idx].Value));
                            }

                        }
                        catch { }
                        
                        // The on-screen text is refreshed first, then the same stored entry is
                        // sent to the device.
                        this.UpdateDelayText(this.Sources[sourceIndex].InputChannels[i].Key);

                        if (this.LinkProtocol != null && this.InputDelays[sourceIndex].Any(o => o.SourceRef == this.Sources[sourceIndex].Key && o.InputChannelRef == this.Sources[sourceIndex].InputChannels[i].Key))
                            this.LinkProtocol.SetInputDelayInSample(this.Sources[sourceIndex].Key, this.Sources[sourceIndex].InputChannels[i].Key, this.InputDelays[sourceIndex].First(o => o.SourceRef == this.Sources[sourceIndex].Key && o.InputChannelRef == this.Sources[sourceIndex].InputChannels[i].Key).DelayInSamples);
                    }
                }

                // Marked executed even when some channels were skipped; only an empty comparison
                // list leaves the source unmeasured.
                this.PolarityDelayAlgoExecuted[sourceIndex] = true;
            }
            else
            {
                this.PolarityDelayAlgoExecuted[sourceIndex] = false;
            }

            
            // The engine is closed before the polarity dialog, so the timer is gone and the
            // buttons are enabled again while the user decides.
            this.CloseInputDelayPolarityCheckAlgo();
            this.SetCursorArrow();


            // Only raw Counterphase results trigger the question.
            if (this.InputCounterphases != null && sourceIndex < this.InputCounterphases.Length && this.InputCounterphases[sourceIndex].Contains(InputPhaseType.Counterphase))
            {
                string[] userBtnStrings = { CultureManager.GetString(this.LanguagePack, "5.0.11"), CultureManager.GetString(this.LanguagePack, "5.0.12") };
                DialogBase.DialogBaseResult res = DialogMessageBox.Show(CultureManager.GetString(this.LanguagePack, "5.0.10"), CultureManager.GetString(this.LanguagePack, "80.0"), userBtnStrings, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this));
                // Custom1 is the first custom button: for each counterphased channel not
                // always-disabled, its ten polarity sends on the input-configuration page become
                // -1 and its phase becomes CounterphaseMixerFixed, drawn as a green check. Any
                // other answer resets delays and phases for the source and hides the results.
                if (res == DialogBase.DialogBaseResult.Custom1)
                {
                    var p03 = this.Wizard.WizardSetup.Pages[2] as CompleteSetup_P03_InputConfiguration;
                    if (p03 != null && p03.Fronts != null)
                    {
                        for (int i = 0; i < this.Sources[sourceIndex].InputChannels.Length; i++)
                        {
                            if(this.Sources[sourceIndex].InputChannels[i].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED && this.InputCounterphases[sourceIndex][i] == InputPhaseType.Counterphase)
                            {
                                for (int j = 0; j < 10; j++)
                                    p03.Fronts[sourceIndex].InputSendsPolarity[i, j] = -1;

                                this.InputCounterphases[sourceIndex][i] = InputPhaseType.CounterphaseMixerFixed;
                                this.UpdatePolarityMark(this.Sources[sourceIndex].InputChannels[i].Key, InputPhaseType.CounterphaseMixerFixed);
                            }
                        }

                        
                    }
                    
                }
                else
                {
                    this.ResetAllInputDelays_Counterphases();
                    this.HideAllLabelAndTexts();
                }
            }

            
        }

        /// <summary>
        /// Ends a run that reached the engine: clears every monitor probe, stops and releases the
        /// DravoNix graph, relabels Start as Repeat, re-enables all four buttons and disposes the
        /// supervisor timer.
        /// </summary>
        private void CloseInputDelayPolarityCheckAlgo()
        {
            this.ResetMonitorProbes();

            this.DravoNixHelperPause();
            this.FinalizeDravoNixHelper();

            this.Wizard.Button2.Text = CultureManager.GetString(this.LanguagePack, "BTN_repeat");
            this.Wizard.Button1.IsEnabled = true;
            this.Wizard.Button2.IsEnabled = true;
            this.Wizard.Button3.IsEnabled = true;
            this.Wizard.Button4.IsEnabled = true;

            this.DestroyPdeSupervisorTimer();
        }

        /// <summary>
        /// Used when engine setup or start fails: tears down whatever engine exists, restores the
        /// Start label, all buttons and the arrow cursor. Probe routing and the timer need no
        /// undoing, since a run sets both only after the engine has started.
        /// </summary>
        private void AbortPdeStart()
        {
            if (this.dravoNixHelper != null && this.AudioDeviceConfiguration != null && this.AudioDeviceConfiguration.AudioDevice != null)
            {
                this.DravoNixHelperPause();
                this.FinalizeDravoNixHelper();
            }

            this.Wizard.Button2.Text = CultureManager.GetString(this.LanguagePack, "BTN_start");
            this.Wizard.Button1.IsEnabled = true;
            this.Wizard.Button2.IsEnabled = true;
            this.Wizard.Button3.IsEnabled = true;
            this.Wizard.Button4.IsEnabled = true;
            this.SetCursorArrow();
        }

        /// <summary>
        /// Start/Repeat handler. Returns -1 when test points, sources, configuration or delays are
        /// missing, -2 when sourceIndex is out of range, -3 when the source has no delay entries,
        /// -4 or -5 when the engine cannot be set up or started, and 0 once the first channel
        /// measurement is under way. Earlier results are reset and all buttons disabled before the
        /// engine work, so a failed start leaves the source with zeroed delays.
        /// </summary>
        private int InitInputDelayPolarityCheckAlgo()
        {
            if (this.TestPointCollection == null || this.Sources == null || this.AudioDeviceConfiguration == null ||
                this.InputDelays == null)
                return -1;

            if (sourceIndex >= this.Sources.Length || sourceIndex >= this.InputDelays.Length)
                return -2;

            if (this.InputDelays[sourceIndex] == null || this.InputDelays[sourceIndex].Count <= 0)
                return -3;

            this.ResetAllInputDelays_Counterphases();

            this.Wizard.Button1.IsEnabled = false;
            this.Wizard.Button2.IsEnabled = false;
            this.Wizard.Button3.IsEnabled = false;
            this.Wizard.Button4.IsEnabled = false;

            this.Wizard.Button2.Text = CultureManager.GetString(this.LanguagePack, "BTN_processing");

            this.HideAllLabelAndTexts();

            this.delayParameterChanged = false;
            this.counterphase1ParameterChanged = false;
            this.counterphase2ParameterChanged = false;

            this.SetCursorWait();

            if (this.InitializeDravoNixHelperPde() != 0)
            {
                this.AbortPdeStart();
                return -4;
            }

            if (this.DravoNixHelperPlay() != 0)
            {
                this.AbortPdeStart();
                return -5;
            }

            this.refInputChannel = null;

            // Reference choice: the first channel, not always-disabled, whose name code on the
            // input-configuration page is 80, or for a high-level front any of 80, 92, 91 or 87;
            // channel order decides among several matches.
            CompleteSetup_P03_InputConfiguration p03 = this.Wizard.WizardSetup.Pages[2] as CompleteSetup_P03_InputConfiguration;
            if (p03 != null && p03.Fronts != null)
            {
                for (int i = 0; i < this.Sources[sourceIndex].InputChannels.Length; i++)
                {
                    if (this.Sources[sourceIndex].InputChannels[i].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED)
                    {
                        if (p03.Fronts[sourceIndex].IsHighLevel == true)
                        {
                            if (p03.Fronts[sourceIndex].InputChannelNames[i] == 80 || p03.Fronts[sourceIndex].InputChannelNames[i] == 92 ||
                                p03.Fronts[sourceIndex].InputChannelNames[i] == 91 || p03.Fronts[sourceIndex].InputChannelNames[i] == 87)
                            {
                                refInputChannel = (CInputChannel)this.Sources[sourceIndex].InputChannels[i];
                                break;
                            }
                        }
                        else
                        {
                            if (p03.Fronts[sourceIndex].InputChannelNames[i] == 80)
                            {
                                refInputChannel = (CInputChannel)this.Sources[sourceIndex].InputChannels[i];
                                break;
                            }
                        }


                    }
                }
            }

            // Fallback reference: the first channel whose IsEnabled is neither 254 nor 0.
            if (refInputChannel == null)
            {
                refInputChannel = (CInputChannel)this.Sources[sourceIndex].InputChannels.First(x => x.IsEnabled != 254 && x.IsEnabled != 0);
            }

            // Monitor probe 1 carries the reference for the whole run unless the timeout dialog
            // moves it.
            this.SetMonitorProbe(1, refInputChannel.Key);

            this.delayComparisons = new List<KeyValuePair<byte, double>>();

            // Due time and period are both Infinite, so the timer stays idle until
            // StartPdeSupervisorTimer arms it.
            this.pdeSupervisorTimer = new System.Threading.Timer(PdeSupervisorTimeout, this, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            // -1 so the first increment in RefreshPdeParametersWorker lands on position 0.
            this.inputIndex = -1;

            RefreshPdeParametersWorker();

            return 0;
        }

        /// <summary>
        /// Advances inputIndex to the next channel that is neither always-disabled nor disabled,
        /// routes it to monitor probe 2, clears the three result flags, sets parameter 0 to true
        /// and arms the supervisor timer. The reference itself is measured too when its position
        /// comes up. Once inputIndex passes the last channel, the run finishes through
        /// EndInputDelayPolarityCheckAlgo. Example: channels enabled, disabled, enabled with
        /// inputIndex 0: the loop tries 1, skips it, and settles on 2.
        /// </summary>
        private void RefreshPdeParametersWorker()
        {
            bool end = false;
            bool cond = true;

            while (cond)
            {

                this.inputIndex++;
                if (this.inputIndex >= 0 && this.inputIndex < this.Sources[sourceIndex].InputChannels.Length)
                {
                    if (this.Sources[sourceIndex].InputChannels[this.inputIndex].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED && this.Sources[sourceIndex].InputChannels[this.inputIndex].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED)
                    {
                        cond = false;
                        this.SetMonitorProbe(2, this.Sources[sourceIndex].InputChannels[this.inputIndex].Key);
                    }
                }
                else
                {
                    cond = false;
                    end = true;
                }
            }

            if (end == false)
            {
                this.delayParameterChanged = false;
                this.counterphase1ParameterChanged = false;
                this.counterphase2ParameterChanged = false;

                // Flags are cleared before parameter 0 is set, so values reported before this
                // point are not counted for the newly routed channel.
                if (this.parameters != null && this.parameters.Count >= 1)
                    this.parameters[0].SetValues(true);

                this.StartPdeSupervisorTimer();
            }
            else
            {
                this.EndInputDelayPolarityCheckAlgo();
            }
        }

        /// <summary>
        /// Runs on the dispatcher once the filter has reported all three values: stops the
        /// supervisor timer, records the lag (0 for the reference, otherwise delayBetween2Ch),
        /// shows the phase mark, clears the per-channel values and moves on. Channel measurements
        /// chain this way until RefreshPdeParametersWorker reaches the end.
        /// </summary>
        private void Elaboration()
        {
            this.StopPdeSupervisorTimer();

            if (this.inputIndex >= 0 && this.inputIndex < this.Sources[sourceIndex].InputChannels.Length)
            {
                if (this.refInputChannel != null && this.refInputChannel.Key == this.Sources[sourceIndex].InputChannels[this.inputIndex].Key)
                {
                    // The reference's lag is 0 by definition; its polarity comes from
                    // counterphaseA, the probe-1 flag.
                    this.delayComparisons.Add(new KeyValuePair<byte, double>(this.Sources[sourceIndex].InputChannels[this.inputIndex].Key, 0));
                    this.UpdatePolarityMark(this.refInputChannel.Key, counterphaseA == true ? InputPhaseType.Counterphase : InputPhaseType.InPhase);
                }
                else
                {
                    this.delayComparisons.Add(new KeyValuePair<byte, double>(this.Sources[sourceIndex].InputChannels[this.inputIndex].Key, this.delayBetween2Ch));
                    this.UpdatePolarityMark(this.Sources[sourceIndex].InputChannels[this.inputIndex].Key, counterphaseB == true ? InputPhaseType.Counterphase : InputPhaseType.InPhase);
                }
            }

            this.delayBetween2Ch = 0;
            this.counterphaseA = false;
            this.counterphaseB = false;

            this.RefreshPdeParametersWorker();
        }

        #region Supervisor PDE Timer Functions
        
        /// <summary>
        /// Runs on a thread-pool thread when no full result arrived within
        /// pdeSupervisorTimeoutInMs. It sets parameter 0 to false there, then does the rest
        /// synchronously on the UI dispatcher: a three-button dialog names the channel, Custom1
        /// retries it, Custom2 skips it, and any other result aborts the run with delays and phases
        /// reset and the source marked unmeasured.
        /// </summary>
        private void PdeSupervisorTimeout(Object stateInfo)
        {
            if (this.parameters != null && this.parameters.Count >= 1)
                this.parameters[0].SetValues(false);

            this.SetCursorArrow();

            string[] btnStrings = { CultureManager.GetString(this.LanguagePack, "5.0.5"), CultureManager.GetString(this.LanguagePack, "5.0.7"), CultureManager.GetString(this.LanguagePack, "5.0.6") };

            DialogBase.DialogBaseResult res;
            this.Dispatcher.Invoke(() =>
            {
                if(this.inputIndex >= 0 && this.inputIndex < this.Sources[sourceIndex].InputChannels.Length)
                {
                    res = DialogMessageBox.Show(string.Format(CultureManager.GetString(this.LanguagePack, "5.0.4"), this.Sources[sourceIndex].InputChannels[this.inputIndex].Tag), CultureManager.GetString(this.LanguagePack, "80.0"), btnStrings, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this));
                }
                else
                {
                    res = DialogMessageBox.Show(string.Format(CultureManager.GetString(this.LanguagePack, "5.0.4"), string.Empty), CultureManager.GetString(this.LanguagePack, "80.0"), btnStrings, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this));
                }

                if (res == DialogBase.DialogBaseResult.Custom1 || res == DialogBase.DialogBaseResult.Custom2)
                {
                    this.delayParameterChanged = false;
                    this.counterphase1ParameterChanged = false;
                    this.counterphase2ParameterChanged = false;
                    this.delayBetween2Ch = 0;
                    this.counterphaseA = false;
                    this.counterphaseB = false;

                    this.SetCursorWait();

                    // When the skipped channel is the reference, the reference moves to the next
                    // channel after it that is neither always-disabled nor disabled and probe 1 is
                    // rerouted; if none follows, the reference is kept.
                    if (res == DialogBase.DialogBaseResult.Custom2)
                    {
                        if (this.refInputChannel != null && this.refInputChannel.Key == this.Sources[sourceIndex].InputChannels[this.inputIndex].Key)
                        {
                            int idRef = Array.FindIndex(this.Sources[sourceIndex].InputChannels, o => o.Key == this.refInputChannel.Key);
                            bool find = false;
                            while (find == false)
                            {
                                idRef++;
                                if (idRef >= 0 && idRef < this.Sources[sourceIndex].InputChannels.Length && this.Sources[sourceIndex].InputChannels[idRef].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED && this.Sources[sourceIndex].InputChannels[idRef].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED)
                                {
                                    this.refInputChannel = (CInputChannel)this.Sources[sourceIndex].InputChannels[idRef];
                                    find = true;
                                }
                                else if (idRef >= this.Sources[sourceIndex].InputChannels.Length)
                                {
                                    find = true;
                                }
                            }

                            this.SetMonitorProbe(1, this.refInputChannel.Key);
                        }
                    }

                    // Retry steps inputIndex back to the previous usable channel, or to -1, so the
                    // increment in RefreshPdeParametersWorker returns to the same channel.
                    // Example: usable channels at 0 and 3 with inputIndex 3: stepping back stops
                    // at 0, the worker then tries 1 and 2, skips them as unusable, and lands on 3
                    // again.
                    if (res == DialogBase.DialogBaseResult.Custom1)
                    {
                        if (this.inputIndex == 0)
                        {
                            this.inputIndex = -1;
                        }
                        else
                        {
                            bool find = false;
                            while (find == false)
                            {
                                this.inputIndex--;
                                if (this.inputIndex >= 0 && this.inputIndex < this.Sources[sourceIndex].InputChannels.Length)
                                {
                                    if (this.Sources[sourceIndex].InputChannels[this.inputIndex].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED && this.Sources[sourceIndex].InputChannels[this.inputIndex].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED)
                                    {
                                        find = true;
                                    }
                                }
                                else
                                {
                                    this.inputIndex = -1;
                                    find = true;
                                }
                            }
                        }


                    }

                    // Waits 500 ms on the UI thread before the next measurement; after Custom2,
                    // inputIndex still points at the skipped channel, so the worker moves past it.
                    System.Threading.Thread.Sleep(500);

                    RefreshPdeParametersWorker();
                }
                else
                {
                    // Abort leaves no result for this source, so it is flagged unmeasured before
                    // the engine is closed.
                    this.ResetAllInputDelays_Counterphases();
                    this.HideAllLabelAndTexts();
                    this.PolarityDelayAlgoExecuted[sourceIndex] = false;
                    this.CloseInputDelayPolarityCheckAlgo();
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);

        }
        #endregion
        
        /// <summary>
        /// Shows the caption and mark of the channel whose controls carry channelKey in their
        /// names, and stores the phase for later redraws. NotDetected matches no case: the controls
        /// become visible with their previous content and the stored phase is left unchanged.
        /// </summary>
        private void UpdatePolarityMark(byte channelKey, InputPhaseType phase)
        {

            TextBlock textBlockPol = FindChild<TextBlock>(this.ContentGrid, "inputPolarityText" + channelKey.ToString());
            if (textBlockPol != null)
                textBlockPol.Visibility = Visibility.Visible;

            Label labelPol = FindChild<Label>(this.ContentGrid, "inputPolarityMark" + channelKey.ToString());
            if (labelPol != null)
            {
                labelPol.Visibility = Visibility.Visible;

                switch (phase)
                {
                    case InputPhaseType.InPhase:
                    case InputPhaseType.CounterphaseMixerFixed:
                        {
                            labelPol.Content = "✔";
                            labelPol.Foreground = System.Windows.Media.Brushes.Green;
                        }
                        break;
                    case InputPhaseType.Counterphase:
                        {
                            labelPol.Content = "✘";
                            labelPol.Foreground = Brushes.Red;
                        }
                        break;
                }
            }

            // The phase is stored at the channel's position in Sources[sourceIndex].InputChannels.
            // A channel not found there gets its mark updated but no stored phase.
            int idDev = Array.FindIndex(this.Sources[sourceIndex].InputChannels, o => o.Key == channelKey);
            if(idDev >= 0)
            {
                switch (phase)
                {
                    case InputPhaseType.InPhase:
                        this.InputCounterphases[sourceIndex][idDev] = InputPhaseType.InPhase;
                        break;
                    case InputPhaseType.Counterphase:
                        this.InputCounterphases[sourceIndex][idDev] = InputPhaseType.Counterphase;
                        break;
                    case InputPhaseType.CounterphaseMixerFixed:
                        this.InputCounterphases[sourceIndex][idDev] = InputPhaseType.CounterphaseMixerFixed;
                        break;
                }
            }
        }

        /// <summary>
        /// Converts the channel's stored DelayInSamples to milliseconds at the rate
        /// CDevice.GetSamplingFrequencyHz gives for SamplingFrequency and shows it truncated to two
        /// decimals. If no delay entry matches, First throws and the catch leaves the text as it
        /// was.
        /// </summary>
        private void UpdateDelayText(byte channelKey)
        {
            double ms = 0;
            TextBlock textBlockDelay = FindChild<TextBlock>(this.ContentGrid, "inputDelayText" + channelKey.ToString());

            try
            {
                ms = SoundSpeedHelper.Samples2MSec(this.InputDelays[sourceIndex].First(o => o.SourceRef == this.Sources[sourceIndex].Key && o.InputChannelRef == channelKey).DelayInSamples, CDevice.GetSamplingFrequencyHz(samplingFrequency));

                if (textBlockDelay != null)
                {
                    textBlockDelay.Text = CultureManager.GetString(this.LanguagePack, "5.0.3") + ": " + (Math.Truncate(ms * 100) / 100).ToString() + " ms";
                    textBlockDelay.Visibility = Visibility.Visible;
                }
            }
            catch { }
        }

        /// <summary>
        /// Hides the polarity caption, mark and delay text of every channel whose IsEnabled is
        /// neither 254 nor 0, the same channels PlotPageLayout can add rows for; channel names stay
        /// visible.
        /// </summary>
        private void HideAllLabelAndTexts()
        {
            foreach (var inputChannel in this.Sources[sourceIndex].InputChannels)
            {
                if (inputChannel.IsEnabled != 254 && inputChannel.IsEnabled != 0)
                {
                    TextBlock textBlockPol = FindChild<TextBlock>(this.ContentGrid, "inputPolarityText" + inputChannel.Key.ToString());
                    if (textBlockPol != null)
                        textBlockPol.Visibility = Visibility.Hidden;

                    Label labelPol = FindChild<Label>(this.ContentGrid, "inputPolarityMark" + inputChannel.Key.ToString());
                    if (labelPol != null)
                        labelPol.Visibility = Visibility.Hidden;

                    TextBlock textBlockDelay = FindChild<TextBlock>(this.ContentGrid, "inputDelayText" + inputChannel.Key.ToString());
                    if (textBlockDelay != null)
                        textBlockDelay.Visibility = Visibility.Hidden;
                }
            }
        }
        #region DravoNix
        /// <summary>
        /// Builds the measurement graph step by step and returns 0, or the code of the first
        /// failing step: -1 to -19 for fixed steps, and -100 - i, -200 - i, -300 - i, -400 - i or
        /// -500 - i when item i of a list cannot be read, e.g. -103 when sample format 3 fails.
        /// Order: engine, driver, sample format, capture device, filter library, filter, filter
        /// inputs, parameters with their handlers, then two wires from capture channels 0 and 1 to
        /// filter inputs 0 and 1.
        /// </summary>
        private int InitializeDravoNixHelperPde()
        {
            if (this.AudioDeviceConfiguration == null)
                return -1;

            if (this.AudioDeviceConfiguration.AudioDevice == null)
                return -2;

            string adId = this.AudioDeviceConfiguration.AudioDevice.AudioDeviceId;
            this.audioDeviceFs = this.AudioDeviceConfiguration.AudioDevice.SamplingFrequency;
            byte ss = this.AudioDeviceConfiguration.AudioDevice.SampleSize;
            int device_input_channels = this.AudioDeviceConfiguration.AudioDevice.RecordingChannelsCount;
            int device_play_channels = this.AudioDeviceConfiguration.AudioDevice.PlayingChannelsCount;

            // The engine root is the dravonix folder next to the executable; the driver and filter
            // libraries are loaded from its drivers and filters subfolders.
            dravoNixHelper = new DravoNixHelper(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dravonix"));

            if (dravoNixHelper.SelectEngine(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dravonix", "drivers", "aw.driver.wasapi.dll")) != 0)
                return -3;

            if (dravoNixHelper.GetDriverList(out drivers) != 0)
                return -4;

            // The first driver listed by the engine loaded from aw.driver.wasapi.dll is opened.
            if (dravoNixHelper.OpenDriver(drivers[0].Id) != 0)
                return -5;

            // Sample Format List
            List<DravoNix.SampleFormatItem> sampleFormats = new List<DravoNix.SampleFormatItem>();
            int sample_count;

            if (dravoNixHelper.GetSampleFormatCount(out sample_count) != 0)
                return -6;

            // The format selected after this loop is named by a string of the capture frequency as
            // six digits followed by the sample size as two, e.g. 48000 and 24 give 04800024.
            for (int i = 0; i < sample_count; i++)
            {
                DravoNix.SampleFormatItem item;
                if (dravoNixHelper.GetSampleFormat(i, out item) != 0)
                    return -100 - i;
                sampleFormats.Add(item);
            }

            // Device Setup
            if (dravoNixHelper.SelectSampleFormat(audioDeviceFs.ToString("D6", System.Globalization.CultureInfo.InvariantCulture) + ss.ToString("D2", System.Globalization.CultureInfo.InvariantCulture)) != 0)
                return -7;

            // Input Capture Device List
            List<DravoNix.CaptureItem> captureDevices = new List<DravoNix.CaptureItem>();
            int capture_count;

            if (dravoNixHelper.GetInputDeviceCount(out capture_count) != 0)
                return -8;

            for (int i = 0; i < capture_count; i++)
            {
                DravoNix.CaptureItem item;
                if (dravoNixHelper.GetInputDevice(i, out item) != 0)
                    return -200 - i;
                captureDevices.Add(item);
            }




            // The capture device is the first whose name contains the configured AudioDeviceId;
            // FinalizeDravoNixHelper uses the same match to release it.
            this.selectedCaptureItem = captureDevices.Find(o => o.Name.Contains(adId));

            if (selectedCaptureItem == null || dravoNixHelper.SelectInputDevice(selectedCaptureItem.Id) != 0)
                return -9;


            int capture_channel_count;

            if (selectedCaptureItem.GetOutputChannelCount(out capture_channel_count) != 0)
                return -10;

            if (dravoNixHelper.AddFilterLibrary(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dravonix", "filters", "pde.dll")) != 0)
                return -11;

            if (dravoNixHelper.GetFilterLibrary(0, out pdeFilterLibrary) != 0)
                return -12;

            if (dravoNixHelper.QueryFilter(pdeFilterLibrary.Id, out this.pdeFilter) != 0)
                return -13;

            int filter_input_channel_count;


            if (pdeFilter.GetInputChannelCount(out filter_input_channel_count) != 0)
                return -14;

            // Inputs are added until the filter has at least two, one for each wire created below.
            while (filter_input_channel_count < 2)
            {
                if (pdeFilter.AddInputChannel() != 0)
                    return -15;

                if (pdeFilter.GetInputChannelCount(out filter_input_channel_count) != 0)
                    return -16;
            }



            // Captures channel List
            List<DravoNix.ChannelItem> capture_channel_Items = new List<DravoNix.ChannelItem>();
            for (int i = 0; i < capture_channel_count; i++)
            {
                DravoNix.ChannelItem item;
                if (selectedCaptureItem.GetOutputChannel(i, out item) != 0)
                    return -300 - i;
                capture_channel_Items.Add(item);
            }

            // Filters channel List
            List<DravoNix.ChannelItem> filter_channel_Items = new List<DravoNix.ChannelItem>();
            for (int i = 0; i < filter_input_channel_count; i++)
            {
                DravoNix.ChannelItem item;
                if (pdeFilter.GetInputChannel(i, out item) != 0)
                    return -400 - i;
                filter_channel_Items.Add(item);
            }

            parameters = new List<DravoNix.ParameterItem>();

            int parameter_count;
            if (pdeFilter.GetParameterCount(out parameter_count) != 0)
                return -17;

            for (int i = 0; i < parameter_count; i++)
            {
                DravoNix.ParameterItem item;
                if (pdeFilter.GetParameter(i, out item) != 0)
                    return -500 - i;

                parameters.Add(item);
            }

            // Subscription needs at least four parameters; with fewer, no result event is handled
            // and every channel ends in the supervisor timeout.
            ConnectParametersChangedEvents();

            DravoNix.WireItem[] pdeWires = new DravoNix.WireItem[2];

            // Capture channels 0 and 1 are indexed directly. The wires are later destroyed by
            // enumerating the engine's wires, not through pdeWires.
            if (dravoNixHelper.CreateWire(this.selectedCaptureItem, capture_channel_Items[0], this.pdeFilter, filter_channel_Items[0], out pdeWires[0]) != 0)
                return -18;

            if (dravoNixHelper.CreateWire(this.selectedCaptureItem, capture_channel_Items[1], this.pdeFilter, filter_channel_Items[1], out pdeWires[1]) != 0)
                return -19;

            return 0;
        }

        /// <summary>
        /// Starts the engine only when it reports READY; in any other state nothing is started and
        /// the result is err as it stands, 0 when configuration and helper exist.
        /// </summary>
        private int DravoNixHelperPlay()
        {
            int err = 0;

            if (this.AudioDeviceConfiguration == null || dravoNixHelper == null)
                err = -1;

            if (dravoNixHelper.FrameworkState == DravoNix.FrameworkStates.READY)
                err = dravoNixHelper.Start();

            return err;
        }

        /// <summary>
        /// Watches parameters 1 to 3 only; with fewer than four parameters nothing is attached.
        /// </summary>
        private void ConnectParametersChangedEvents()
        {
            if (this.parameters != null && this.parameters.Count >= 4)
            {
                this.parameters[1].ParameterValueChangedEvent += OnPdeParameterValueChanged;
                this.parameters[2].ParameterValueChangedEvent += OnPdeParameterValueChanged;
                this.parameters[3].ParameterValueChangedEvent += OnPdeParameterValueChanged;
            }
        }

        private void DisconnectParametersChangedEvents()
        {
            if (this.parameters != null && this.parameters.Count >= 4)
            {
                this.parameters[1].ParameterValueChangedEvent -= OnPdeParameterValueChanged;
                this.parameters[2].ParameterValueChangedEvent -= OnPdeParameterValueChanged;
                this.parameters[3].ParameterValueChangedEvent -= OnPdeParameterValueChanged;
            }
        }


        /// <summary>
        /// Collects one channel's result from three parameter ids, each accepted only when exactly
        /// one value comes with it. p.delay is a lag in capture-device samples, rescaled to device
        /// samples: 48 samples at audioDeviceFs 48000 is 1 ms, which at a device rate of 96000 Hz
        /// becomes 96. Once all three flags are set, Elaboration is queued on the dispatcher; the
        /// flags stay set until RefreshPdeParametersWorker clears them.
        /// </summary>
        private void OnPdeParameterValueChanged(string id, object[] values)
        {
            if (id == "p.delay")
            {
                if (values != null && values.Length > 0 && values.Length <= 1)
                {
                    // When either frequency is unknown (0) the lag keeps its current value, 0
                    // after each channel, yet the flag is still set, so the channel is recorded
                    // with that value.
                    if (this.audioDeviceFs != 0 && this.SamplingFrequency != 0)
                        this.delayBetween2Ch = (((double)values[0]) / ((double)this.audioDeviceFs)) * CDevice.GetSamplingFrequencyHz(this.SamplingFrequency);

                    this.delayParameterChanged = true;
                }
            }

            if (id == "p.counterphase1")
            {
                if (values != null && values.Length > 0 && values.Length <= 1)
                {
                    this.counterphaseA = (bool)values[0];
                    this.counterphase1ParameterChanged = true;
                }
            }

            if (id == "p.counterphase2")
            {
                if (values != null && values.Length > 0 && values.Length <= 1)
                {
                    this.counterphaseB = (bool)values[0];
                    this.counterphase2ParameterChanged = true;
                }
            }

            if (this.delayParameterChanged == true && this.counterphase1ParameterChanged == true && this.counterphase2ParameterChanged == true)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                {
                    this.Elaboration();
                }));
            }
        }

        /// <summary>
        /// Stops only when PLAYING. FinalizeDravoNixHelper requires READY, so this must run
        /// first.
        /// </summary>
        private int DravoNixHelperPause()
        {
            int err = 0;

            if (this.AudioDeviceConfiguration == null || dravoNixHelper == null)
                err = -1;

            // In any state other than PLAYING the engine is left as it is and err is returned
            // unchanged.
            if (dravoNixHelper.FrameworkState == DravoNix.FrameworkStates.PLAYING)
                err = dravoNixHelper.Stop();

            return err;
        }

        /// <summary>
        /// Releases the graph in order: filter, its library, every capture device whose name
        /// contains the configured id, all wires, then the driver and the engine. Returns -1
        /// without configuration or helper, -2 with nothing released when the engine is not READY,
        /// otherwise 0; results of the individual release calls are not checked.
        /// </summary>
        private int FinalizeDravoNixHelper()
        {
            if (this.AudioDeviceConfiguration == null || dravoNixHelper == null)
                return -1;

            if (dravoNixHelper.FrameworkState != DravoNix.FrameworkStates.READY)
                return -2;

            {
                if (this.pdeFilter != null && this.pdeFilter.Id != null)
                {
                    dravoNixHelper.ReleaseFilter(this.pdeFilter.Id);
                    this.pdeFilter = null;
                }

                if (this.pdeFilterLibrary != null && this.pdeFilterLibrary.Id != null)
                {
                    dravoNixHelper.RemoveFilterLibrary(this.pdeFilterLibrary.Id);
                    this.pdeFilterLibrary = null;
                }
            }

            {
                int count;
                dravoNixHelper.GetInputDeviceCount(out count);

                for (int i = 0; i < count; i++)
                {
                    DravoNix.CaptureItem cItem;
                    dravoNixHelper.GetInputDevice(i, out cItem);

                    if (cItem.Name.Contains(this.AudioDeviceConfiguration.AudioDevice.AudioDeviceId))
                    {
                        dravoNixHelper.ReleaseInputDevice(cItem.Id);
                    }
                }
            }

            {
                // Wires are enumerated from the engine rather than taken from the array built at
                // setup.
                int count;
                dravoNixHelper.GetWireCount(out count);

                for (int i = 0; i < count; i++)
                {
                    DravoNix.WireItem wItem;
                    dravoNixHelper.GetWire(i, out wItem);

                    dravoNixHelper.DestroyWire(wItem.Id);
                }
            }

            dravoNixHelper.CloseDriver();

            dravoNixHelper.ReleaseEngine();

            return 0;
        }
        #endregion
        #region Supervisor PDE Timer Functions
        /// <summary>
        /// Arms a single expiry after pdeSupervisorTimeoutInMs; the Infinite period means it fires
        /// once. A timeout of 0 disarms instead. Does nothing before the timer exists or after it
        /// is disposed.
        /// </summary>
        private void StartPdeSupervisorTimer()
        {
            if (pdeSupervisorTimer == null)
                return;

            if (pdeSupervisorTimeoutInMs == 0)
            {
                this.StopPdeSupervisorTimer();
            }
            else
            {
                pdeSupervisorTimer.Change(pdeSupervisorTimeoutInMs, System.Threading.Timeout.Infinite);
            }
        }

        /// <summary>
        /// Disarming keeps the timer for the next channel; DestroyPdeSupervisorTimer disposes it
        /// when the run closes.
        /// </summary>
        private void StopPdeSupervisorTimer()
        {
            if (pdeSupervisorTimer == null)
                return;

            pdeSupervisorTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Setting the field to null turns later Start and Stop calls into no-ops.
        /// </summary>
        private void DestroyPdeSupervisorTimer()
        {
            if (pdeSupervisorTimer == null)
                return;

            pdeSupervisorTimer.Dispose();
            pdeSupervisorTimer = null;
        }
        #endregion

        #endregion

        /// <summary>
        /// Routes one test point to a monitor probe: monitorChannelRef is 1-based (1 for the
        /// reference, 2 for the measured channel) and selects Probes[monitorChannelRef - 1]. The
        /// test point found for the current source and inputChannelKey gives a 1-based send
        /// position; that send becomes 100 and all others 0, e.g. Key 3 on eight sends gives
        /// 0,0,100,0,0,0,0,0. Key 0 clears all sends. The sends are then sent to the device.
        /// Missing data, no matching test point or a Key beyond the send count leave the probe
        /// unchanged.
        /// </summary>
        private void SetMonitorProbe(int monitorChannelRef, int inputChannelKey)
        {
            if (this.AudioDeviceConfiguration == null)
                return;

            if (this.AudioDeviceConfiguration.AudioDeviceMonitor == null)
                return;

            if (AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels == null || this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes == null || this.TestPointCollection == null)
                return;

            if (monitorChannelRef > this.AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels.Length)
                return;

            TestPointItem item = null;
            try
            {
                // First throws when no test point matches; the catch turns that into a plain
                // return.
                item = this.TestPointCollection.First(o => o.ContainerRef == this.Sources[sourceIndex].Key && o.TestPointRef == inputChannelKey);
            }
            catch { return; }
            
            if (item == null)
                return;

            if (item.Key > this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends.Length)
                return;

            if (item.Key == 0)
            {
                for (int i = 0; i < this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends.Length; i++)
                {
                    this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends[i] = 0;
                }
            }
            else
            {
                for (int i = 0; i < this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends.Length; i++)
                {
                    if (item.Key - 1 == i)
                    {
                        this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends[i] = 100;
                    }
                    else
                    {
                        this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends[i] = 0;
                    }
                }
            }



            if (this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes != null && this.LinkProtocol != null)
                this.LinkProtocol.SetAudioDeviceMonitorProbe((byte)monitorChannelRef, (byte)this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends.Length, this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends);

        }

        /// <summary>
        /// Rebuilds the test points of the current source. Entry 0 is a fixed item with key 0.
        /// Every monitor test point advances the counter whether kept or not, so an item's key is
        /// its 1-based position in the full TestPoints list: the third test point gets key 3, and
        /// SetMonitorProbe drives Sends[2] for it. Only test points of this source whose channel
        /// IsEnabled is neither 0 nor 254 are kept.
        /// </summary>
        private void InitializeTestPointCollection()
        {
            if (this.AudioDeviceConfiguration == null || this.Sources == null)
                return;

            if (this.AudioDeviceConfiguration.AudioDeviceMonitor == null)
                return;

            if (this.sourceIndex >= this.Sources.Length)
                return;

            this.TestPointCollection = new ObservableCollection<TestPointItem>();

            // This local shadows the inputIndex field, so the measurement position is not
            // affected.
            byte inputIndex = 0;
            this.TestPointCollection.Add(new TestPointItem(inputIndex, 0, 0, CultureManager.GetString(this.LanguagePack, "5.3"), 0));
            foreach (var testPoint in this.AudioDeviceConfiguration.AudioDeviceMonitor.TestPoints)
            {
                
                inputIndex++;

                if (testPoint.ContainerRef != 0 && testPoint.ContainerRef == this.Sources[sourceIndex].Key)
                {
                    CInputChannel channel = (CInputChannel)this.Sources[sourceIndex].InputChannels.First(x => x.Key == testPoint.TestPointRef);

                    if (channel != null && channel.IsEnabled != 0 && channel.IsEnabled != 254)
                    {
                        this.TestPointCollection.Add(new TestPointItem(inputIndex, this.Sources[sourceIndex].Key, channel.Key, channel.Tag, 1));
                    }
                }
            }
        }

        /// <summary>
        /// Zeroes every send of every probe and sends each probe to the device under its monitor
        /// channel's MonitorChannelRef. Probes is indexed in step with MonitorChannels, so it needs
        /// at least as many entries.
        /// </summary>
        private void ResetMonitorProbes()
        {
            if (this.AudioDeviceConfiguration != null && this.AudioDeviceConfiguration.AudioDeviceMonitor != null)
            {
                if (this.AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels != null && this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes != null)
                {
                    for (int i = 0; i < this.AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels.Length; i++)
                    {
                        for (int j = 0; j < this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes[i].Sends.Length; j++)
                        {
                            this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes[i].Sends[j] = 0;
                        }

                        if (this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes != null && this.LinkProtocol != null)
                            this.LinkProtocol.SetAudioDeviceMonitorProbe(this.AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels[i].MonitorChannelRef, (byte)this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes[i].Sends.Length, this.AudioDeviceConfiguration.AudioDeviceMonitor.Probes[i].Sends);
                    }
                }
            }
        }

        /// <summary>
        /// Goes through Dispatcher.Invoke so it can be called from the supervisor timer thread; it
        /// sets both the Windows Forms cursor and the WPF override, and the Arrow override stays
        /// until replaced.
        /// </summary>
        private void SetCursorArrow()
        {
            this.Dispatcher.Invoke(() =>
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Wait cursor for the length of a run, until SetCursorArrow replaces it.
        /// </summary>
        private void SetCursorWait()
        {
            this.Dispatcher.Invoke(() =>
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first element of type T whose Name starts
        /// with childName, or the first T at all when childName is null or empty. Only children of
        /// other types are descended into; an element of type T whose name does not match is not
        /// searched inside. Matching is by prefix, so a search for inputDelayText1 also accepts
        /// inputDelayText12 if that comes first in tree order.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName)
           where T : DependencyObject
        {
            // Confirm parent and childName are valid. 
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name.StartsWith(childName))
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }
    }
}
