/*
 * Runs an automatic input equalization for one source at a time in a setup wizard: each enabled
 * input channel is routed to a monitor probe, its frequency response is captured through a
 * DravoNixHelper filter, and its biquad sections are fitted one by one toward a flat target and
 * uploaded over LinkProtocol. InitInputDeEqualizationAlgo starts the engine, and
 * RefreshIrParametersWorker requests a measurement. OnIrParameterValueChanged receives the
 * measurement and calls Elaboration, which calls the worker again for the next section or channel
 * until EndInputDeEqualizationAlgo tears everything down. sourceIndex, inputIndex, sectionIndex
 * and plotIndex are shared by these steps, and a one-shot timer handles measurements that never
 * arrive.
 */
using DravoNix;
using GraphTools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.IO;
using System.Windows.Threading;
using DataInterfaces;
using DataModels;
using DeviceData;
using static Controls.DialogBase;
using Culture;

namespace Controls.Wizard.CompleteSetup
{
	/// <summary>
	/// Interaction logic for CompleteSetup_P05_InputDeEq.xaml
	/// </summary>
	public partial class CompleteSetup_P05_InputDeEq : UserControl, IWizardPage, ILanguage
	{
		#region Constants
		/// <summary>
		/// Frequency bounds shared by the logarithmic grid from InitLogFrequencies, the horizontal
		/// scale and grid, the plotted curves, and the check in Elaboration that accepts a fitted
		/// section's centre frequency.
		/// </summary>
		public static float MONITOR_MIN_FREQUENCY { get; } = 20f;

		public static float MONITOR_MAX_FREQUENCY { get; } = 20000f;

		/// <summary>
		/// Decibel range of the vertical scale, the grid and the DataRect given to each plotted
		/// curve.
		/// </summary>
		public static double MONITOR_MIN_DB { get; } = -40;

		public static double MONITOR_MAX_DB { get; } = 15;

		/// <summary>
		/// Phase range, used only when InitGraph is asked for a right-hand scale; PlotPageLayout
		/// calls it with false.
		/// </summary>
		public static double MONITOR_MIN_PHASE { get; } = -20;

		public static double MONITOR_MAX_PHASE { get; } = 10;

		/// <summary>
		/// Point count of logFrequencies and of every target array. FrequencyResponseLimitIndexes
		/// indexes logFrequencies with positions taken from the measured response, so the two are
		/// read as aligned point for point.
		/// </summary>
		public static int NUM_LOG_POINTS_FFT { get; } = 1152;

		/// <summary>
		/// Q limits applied to each fitted section before upload; e.g. a fitted Q of 0.2 becomes
		/// 0.5 and one of 20 becomes 16.
		/// </summary>
		const double MIN_Q_PEAK = 0.5;

		const double MAX_Q_PEAK = 16;

		/// <summary>
		/// Gain limits in dB for a fitted section. MAX_G_PEAK also widens the trim bounds in
		/// FrequencyResponseLimitIndexes: a target of 0 gives an accepted band of -12 to 12 for the
		/// response end points.
		/// </summary>
		const double MIN_G_PEAK = -12;

		const double MAX_G_PEAK = 12;

		/// <summary>
		/// Delay awaited after a channel's last section, so its final curve stays on the graph
		/// before the plots are cleared for the next channel.
		/// </summary>
		const int GRAPH_FREEZE_FRAME_IN_MS = 6000;

		#endregion

		#region Fields

		/// <summary>
		/// Created for each run by InitInputDeEqualizationAlgo. It is reset before each measurement
		/// request and set whenever a response arrives in OnIrParameterValueChanged.
		/// </summary>
		private ManualResetEvent irParametersChanged;
		/// <summary>
		/// Index of the source shown on the page. It selects the entry in Sources, InputEqualizers,
		/// CostValues, DeEqAlgoExecuted and InputChannelNames, and SetSourceIndex clamps it on
		/// every LoadPage.
		/// </summary>
		private int sourceIndex;
		/// <summary>
		/// Rebuilt for the current source by InitializeTestPointCollection. Entry 0 is a
		/// placeholder with key 0, and each later key is one more than the test point's position in
		/// the monitor's TestPoints list; SetMonitorProbe turns that key into a send index.
		/// </summary>
		private ObservableCollection<TestPointItem> TestPointCollection;
		private DravoNixHelper dravoNixHelper;
		/// <summary>
		/// Filled by GetDriverList; only the first driver is opened.
		/// </summary>
		private DriverItem[] drivers;
		/// <summary>
		/// Capture device, filter library and filter picked during InitializeDravoNixHelperIr;
		/// FinalizeDravoNixHelper releases whichever of them are still set.
		/// </summary>
		private CaptureItem selectedCaptureItem;
		private FilterLibraryItem irFilterLibrary;
		private FilterItem irFilter;
		/// <summary>
		/// Device sampling frequency read at initialization; it forms the first six digits of the
		/// sample format id.
		/// </summary>
		private uint audioDeviceFs;
		/// <summary>
		/// Parameters of the filter in engine order. Writing true into entry 0 requests a
		/// measurement and false halts it, while entry 1 raises the change event that delivers each
		/// response.
		/// </summary>
		private List<ParameterItem> parameters;
		/// <summary>
		/// Graph parts built by InitGraph for the current layout; they are replaced each time
		/// PlotPageLayout runs.
		/// </summary>
		private Graph graph;
		private ScaleHorizontalRuler scaleHorizontal;
		private ScaleVerticalRuler scaleVertical;
		private PlotLines[] plots;
		private PlotLines sumMagnitudePlot;
		private PlotLines sumPhasePlot;
		private GraphGrid graphGrid;
		private Brush textureFullTone;
		/// <summary>
		/// Entry of plots that receives the next drawn curve. It is 0 for a channel's first
		/// measurement and set to 1 after drawing, so the first curve uses the dashed plot 0 and
		/// the final one plot 1, provided the monitor has at least two channels.
		/// </summary>
		private int plotIndex;
		/// <summary>
		/// Log-spaced frequencies from InitLogFrequencies, used as the x axis for trimming and
		/// fitting.
		/// </summary>
		private double[] logFrequencies;
		/// <summary>
		/// Flat target curve, rebuilt at the first section of each channel; its first and last
		/// values set the trim bounds.
		/// </summary>
		private double[] targetFrequencyResponse;
		/// <summary>
		/// Latest response received from the filter parameter, replaced on every value change.
		/// </summary>
		private double[] channelFrequencyResponse;
		/// <summary>
		/// Position in the current source's InputChannels of the channel under measurement. It
		/// starts at -1, so the first search in RefreshIrParametersWorker lands on index 0.
		/// </summary>
		private int inputIndex;
		/// <summary>
		/// Next section of the channel's equalizer to fit. At 0, the incoming measurement is the
		/// uncorrected one that also sets the target and the slice limits.
		/// </summary>
		private int sectionIndex;
		private Timer irSupervisorTimer;
		/// <summary>
		/// Slices of the frequencies, response and target between lowerIndex and upperIndex
		/// inclusive. The frequency and target slices are built once per channel at section 0,
		/// while the response slice is taken again from every new measurement.
		/// </summary>
		private double[] extractLogFrequencies;
		private double[] extractFreqResp;
		private double[] extractTargetFreqResp;
		/// <summary>
		/// Inclusive slice limits into the 1152-point arrays, set at section 0 of each channel and
		/// reused for its later sections.
		/// </summary>
		private int lowerIndex;
		private int upperIndex = NUM_LOG_POINTS_FFT - 1;
		/// <summary>
		/// When true, the next response is routed to InputChannelProbeSendSetting instead of
		/// Elaboration.
		/// </summary>
		private bool settingProbeSend;
		/// <summary>
		/// One-shot wait in milliseconds for a measurement after each request; a value of 0 makes
		/// StartIrSupervisorTimer disarm the timer instead.
		/// </summary>
		private int irSupervisorTimeoutInMs = 20000;

		#endregion

		#region Dependency properties

		/// <summary>
		/// Host wizard whose four buttons, page list and navigation this page drives.
		/// </summary>
		public static readonly DependencyProperty WizardProperty = DependencyProperty.Register(
				"Wizard",
				typeof(IWizard),
				typeof(CompleteSetup_P05_InputDeEq),
				new PropertyMetadata(null));
		public IWizard Wizard
		{
			get { return (IWizard)GetValue(WizardProperty); }
			set { SetValue(WizardProperty, value); }
		}

		/// <summary>
		/// Page title, filled from the language pack by SetStrings.
		/// </summary>
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
				"Title",
				typeof(string),
				typeof(CompleteSetup_P05_InputDeEq),
				new PropertyMetadata(string.Empty));
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		private ILanguagePack languagePack;
		/// <summary>
		/// Setting a pack refreshes the title at once; a null pack leaves the title unchanged.
		/// </summary>
		public ILanguagePack LanguagePack
		{
			get { return languagePack; }
			set 
			{
				languagePack = value;
				SetStrings();
			}
		}

		/// <summary>
		/// Sources of the setup; assigning a new array resets the per-source execution flags
		/// through OnSourcesChanged.
		/// </summary>
		public static readonly DependencyProperty SourcesProperty = DependencyProperty.Register(
				"Sources",
				typeof(CSource[]),
				typeof(CompleteSetup_P05_InputDeEq),
		            new FrameworkPropertyMetadata(new PropertyChangedCallback(OnSourcesChanged)));
		public CSource[] Sources
		{
			get { return (CSource[])GetValue(SourcesProperty); }
			set { SetValue(SourcesProperty, value); }
		}
        /// <summary>
        /// Gives DeEqAlgoExecuted one false entry per source, so every source counts as not yet
        /// processed after Sources is replaced.
        /// </summary>
        private static void OnSourcesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
			CompleteSetup_P05_InputDeEq pg = d as CompleteSetup_P05_InputDeEq;
			pg.DeEqAlgoExecuted = new bool[pg.Sources.Length];
			for (int si = 0; si < pg.Sources.Length; si++)
			{
				pg.DeEqAlgoExecuted[si] = false;
			}
		}

		/// <summary>
		/// Per-source lists of channel equalizers; assigning them rebuilds CostValues and the
		/// snapshot used by the Back button, through OnInputEqualizersChanged.
		/// </summary>
		public static readonly DependencyProperty InputEqualizersProperty = DependencyProperty.Register(
				"InputEqualizers",
				typeof(List<CInputEqualizer>[]),
				typeof(CompleteSetup_P05_InputDeEq),
		            new FrameworkPropertyMetadata(new PropertyChangedCallback(OnInputEqualizersChanged)));
		public List<CInputEqualizer>[] InputEqualizers
		{
			get { return (List<CInputEqualizer>[])GetValue(InputEqualizersProperty); }
			set { SetValue(InputEqualizersProperty, value); }
		}
        /// <summary>
        /// For every equalizer, stores a cost of double.MaxValue (meaning no result yet) and a
        /// Clone in PreviousInputEqualizers. For example, two sources with three and two equalizers
        /// give CostValues of [[Max, Max, Max], [Max, Max]].
        /// </summary>
        private static void OnInputEqualizersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
			CompleteSetup_P05_InputDeEq pg = d as CompleteSetup_P05_InputDeEq;
			pg.CostValues = new List<double>[pg.InputEqualizers.GetLength(0)];
			pg.PreviousInputEqualizers = new List<CInputEqualizer>[pg.InputEqualizers.GetLength(0)];
			for (int si = 0; si < pg.InputEqualizers.GetLength(0); si++)
			{
				pg.CostValues[si] = new List<double>();
				pg.PreviousInputEqualizers[si] = new List<CInputEqualizer>();
				for (int cei = 0; cei < pg.InputEqualizers[si].Count; cei++)
				{
					pg.CostValues[si].Add(double.MaxValue);
					pg.PreviousInputEqualizers[si].Add((CInputEqualizer)pg.InputEqualizers[si][cei].Clone());
				}
			}
		}

		/// <summary>
		/// Copies of the equalizers as they were when InputEqualizers was assigned;
		/// SendPreviousInputEqualizers uploads them again when the user leaves the page backwards.
		/// </summary>
		public static readonly DependencyProperty PreviousInputEqualizersProperty = DependencyProperty.Register(
				"PreviousInputEqualizers",
				typeof(List<CInputEqualizer>[]),
				typeof(CompleteSetup_P05_InputDeEq),
				new PropertyMetadata(null));
		public List<CInputEqualizer>[] PreviousInputEqualizers
		{
			get { return (List<CInputEqualizer>[])GetValue(PreviousInputEqualizersProperty); }
			set { SetValue(PreviousInputEqualizersProperty, value); }
		}

		/// <summary>
		/// Value stamped onto each shown channel's equalizer by PlotPageLayout.
		/// </summary>
		private byte samplingFrequency = 0;
		public byte SamplingFrequency
		{
			get { return samplingFrequency; }
			set { samplingFrequency = value; }
		}

		/// <summary>
		/// Supplies the audio device opened by the engine, and the monitor whose channels, probes
		/// and test points route an input channel to the measurement.
		/// </summary>
		public static readonly DependencyProperty AudioDeviceConfigurationProperty = DependencyProperty.Register(
				"AudioDeviceConfiguration",
				typeof(AudioDeviceConfiguration),
				typeof(CompleteSetup_P05_InputDeEq),
				new FrameworkPropertyMetadata());
		public AudioDeviceConfiguration AudioDeviceConfiguration
		{
			get { return (AudioDeviceConfiguration)GetValue(AudioDeviceConfigurationProperty); }
			set { SetValue(AudioDeviceConfigurationProperty, value); }
		}

		/// <summary>
		/// Last cost per source and per equalizer. Any value below double.MaxValue counts as a
		/// result, which PlotPageLayout shows and RefreshIrParametersWorker uses to mark the source
		/// as processed. Entries are indexed both by equalizer position and by channel position, so
		/// the two lists are expected to be in the same order.
		/// </summary>
		public static readonly DependencyProperty CostValuesProperty = DependencyProperty.Register(
				"CostValues",
				typeof(List<double>[]),
				typeof(CompleteSetup_P05_InputDeEq),
				new FrameworkPropertyMetadata());
		public List<double>[] CostValues
		{
			get { return (List<double>[])GetValue(CostValuesProperty); }
			set { SetValue(CostValuesProperty, value); }
		}

		/// <summary>
		/// Per-source flag telling whether the algorithm produced a result. It controls the
		/// re-uploads in SendCurrentInputEqualizer and SendPreviousInputEqualizers and the result
		/// text shown on reload.
		/// </summary>
		public static readonly DependencyProperty DeEqAlgoExecutedProperty = DependencyProperty.Register(
				"DeEqAlgoExecuted",
				typeof(bool[]),
				typeof(CompleteSetup_P05_InputDeEq),
				new FrameworkPropertyMetadata());
		public bool[] DeEqAlgoExecuted
		{
			get { return (bool[])GetValue(DeEqAlgoExecutedProperty); }
			set { SetValue(DeEqAlgoExecutedProperty, value); }
		}

		/// <summary>
		/// Snapshot of the input channel names from the input configuration page, one collection
		/// per front, compared on each LoadPage to detect changes.
		/// </summary>
		public static readonly DependencyProperty InputChannelNamesProperty = DependencyProperty.Register(
				"InputChannelNames",
				typeof(ObservableCollection<byte>[]),
				typeof(CompleteSetup_P05_InputDeEq),
				new FrameworkPropertyMetadata());
		public ObservableCollection<byte>[] InputChannelNames
		{
			get { return (ObservableCollection<byte>[])GetValue(InputChannelNamesProperty); }
			set { SetValue(InputChannelNamesProperty, value); }
		}

		/// <summary>
		/// Device link used for every equalizer and probe upload. Each send is skipped when it is
		/// null, and most sends are followed by a sleep of DeviceLinkDelayInMs.
		/// </summary>
		private Link.LinkProtocol linkProtocol = null;
		public Link.LinkProtocol LinkProtocol
		{
			get { return linkProtocol; }
			set { linkProtocol = value; }
		}

		#endregion

		#region Inits
		public CompleteSetup_P05_InputDeEq()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Does nothing until a language pack is set.
		/// </summary>
		private void SetStrings()
		{
			if (LanguagePack == null)
			{
				return;
			}
			this.Title = CultureManager.GetString(this.LanguagePack, "5.1.0");
		}

		/// <summary>
		/// Prepares the page for the current source and always returns 0. The order matters:
		/// SetSourceIndex runs first because every later step reads sourceIndex. SetGrid clears the
		/// grid before WriteMessage fills rows 0 and 1 and PlotPageLayout adds rows from 2. The
		/// test point list must exist before any SetMonitorProbe call, and CheckInputChannelNames
		/// may clear the execution flag that PlotPageLayout reads.
		/// </summary>
		public int LoadPage()
		{
			this.Wizard.Button1.Text = CultureManager.GetString(this.LanguagePack, "BTN_next"); // "Next"
			this.Wizard.Button1.IsVisible = true;
			this.Wizard.Button1.IsEnabled = true;
			// Button1 moves to the next source or page, Button2 starts the algorithm, Button3 goes
			// back and Button4 cancels. All four are reassigned each time the page is loaded for
			// another source.
			this.Wizard.Button1.Command = new RelayCommand(x => true, p => this.DoNext());

			this.Wizard.Button2.Text = CultureManager.GetString(this.LanguagePack, "BTN_start"); // "Start"
			this.Wizard.Button2.IsVisible = true;
			this.Wizard.Button2.IsEnabled = true;
			this.Wizard.Button2.Command = new RelayCommand(x => true, p => this.InitInputDeEqualizationAlgo());

			this.Wizard.Button3.Text = CultureManager.GetString(this.LanguagePack, "BTN_back"); // "Back"
			this.Wizard.Button3.IsVisible = true;
			this.Wizard.Button3.IsEnabled = true;
			this.Wizard.Button3.Command = new RelayCommand(x => true, p => this.DoBack());

			this.Wizard.Button4.Text = CultureManager.GetString(this.LanguagePack, "BTN_cancel"); // "Cancel"
			this.Wizard.Button4.IsVisible = true;
			this.Wizard.Button4.IsEnabled = true;
			this.Wizard.Button4.Command = new RelayCommand(x => true, p => this.DoCancel());

			// Fetched before PlotPageLayout because InitGraph paints the scales and grid with it;
			// TryFindResource yields null when the resource is absent.
			textureFullTone = (Brush)TryFindResource("Qualenia.Highlighted.Background");
			SetSourceIndex();

			// Re-uploads this source's equalizers if the algorithm already ran for it, so the
			// device matches what was computed.
			SendCurrentInputEqualizer(sourceIndex);
			SetGrid();
			WriteMessage();
			InitializeTestPointCollection();
			CheckInputChannelNames();
			PlotPageLayout();

			return 0;
		}

		/// <summary>
		/// Advances to the next source and reloads the page if that source is enabled and has an
		/// equalizer; otherwise shows the stop alert and moves to the next wizard page. Only the
		/// immediately following source is tested: with sources 0 to 2 and source 1 disabled, Next
		/// on source 0 leaves the page.
		/// </summary>
		private void DoNext()
		{
			sourceIndex++;
			if (sourceIndex < Sources.Length)
			{
				if (Sources[sourceIndex].IsEnabled != CSource.SOURCE_DISABLED
					&& Sources[sourceIndex].IsEnabled != CSource.SOURCE_ALWAYS_DISABLED
					&& ChannelsHaveInputEq())
				{
					LoadPage();
					return;
				}
			}
			WriteAlertStopTrack();
			SetCursorWait();
			this.Wizard.GoToNextPage();
		}

		/// <summary>
		/// Steps back one source in the same way as DoNext. Leaving the page backwards first
		/// uploads the snapshot equalizers for every source where the algorithm ran.
		/// </summary>
		private void DoBack()
		{
			sourceIndex--;
			if (sourceIndex >= 0)
			{
				if (Sources[sourceIndex].IsEnabled != CSource.SOURCE_DISABLED
					&& Sources[sourceIndex].IsEnabled != CSource.SOURCE_ALWAYS_DISABLED
					&& ChannelsHaveInputEq())
				{
					LoadPage();
					return;
				}
			}
			SendPreviousInputEqualizers();
			this.Wizard.GoToPreviousPage();
		}

		/// <summary>
		/// Shows the same alert as DoNext before cancelling the wizard.
		/// </summary>
		private void DoCancel()
		{
			WriteAlertStopTrack();
			this.Wizard.Cancel();
		}

		/// <summary>
		/// Resets the content grid to two columns: an auto-sized column for channel labels and a
		/// star column for each row's result text or progress bar.
		/// </summary>
		private void SetGrid()
		{
			if (this.ContentGrid == null)
			{
				return;
			}

			this.ContentGrid.Children.Clear();
			this.ContentGrid.RowDefinitions.Clear();
			this.ContentGrid.ColumnDefinitions.Clear();

			this.ContentGrid.ColumnDefinitions.Add(new ColumnDefinition()
			{
				Width = new GridLength(1, GridUnitType.Auto)
			});
			this.ContentGrid.ColumnDefinitions.Add(new ColumnDefinition()
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
		}

		/// <summary>
		/// Clamps sourceIndex into the valid range, then steps back once if the source there is
		/// disabled, has no equalizer, or no audio device configuration is set. For example, with
		/// three sources, index 3 after Next becomes 2, and if source 2 is disabled it becomes 1
		/// without a second check.
		/// </summary>
		private void SetSourceIndex()
		{
			if (Sources != null)
			{
				if (sourceIndex >= Sources.Length) { sourceIndex = Sources.Length - 1; }
				if (sourceIndex < 0) { sourceIndex = 0; }
				if (Sources[sourceIndex].IsEnabled == CSource.SOURCE_DISABLED
					|| Sources[sourceIndex].IsEnabled == CSource.SOURCE_ALWAYS_DISABLED
					|| !ChannelsHaveInputEq()
					|| AudioDeviceConfiguration == null)
				{
					sourceIndex--;
				}
				if (sourceIndex < 0) { sourceIndex = 0; }
			}
		}
		
		/// <summary>
		/// True when the current source is in range and enabled, and at least one of its equalizers
		/// has a SourceRef equal to the source's Key; false when InputEqualizers is null.
		/// </summary>
		private bool ChannelsHaveInputEq()
		{
			bool noneChannelHasAnyInputEq = true;
			if (InputEqualizers != null)
			{
				if (sourceIndex < Sources.Length
					&& Sources[sourceIndex].IsEnabled != CSource.SOURCE_DISABLED
					&& Sources[sourceIndex].IsEnabled != CSource.SOURCE_ALWAYS_DISABLED)
				{
					foreach (CInputEqualizer chEq in InputEqualizers[sourceIndex])
					{
						if (Sources[sourceIndex].Key == chEq.SourceRef)
						{
							noneChannelHasAnyInputEq = false;
							break;
						}
					}
				}
			}
			return !noneChannelHasAnyInputEq;
		}

		/// <summary>
		/// Compares the saved channel names for the current source with those on the input
		/// configuration page (the third wizard page). A difference, a size mismatch or missing
		/// data counts as a change: the equalizers are flattened if the algorithm had run, the flag
		/// is cleared, and the names of all fronts are copied again. On the first load
		/// InputChannelNames is null, so a snapshot is always taken then.
		/// </summary>
		private void CheckInputChannelNames()
		{
			CompleteSetup_P03_InputConfiguration p3 = this.Wizard.WizardSetup.Pages[2] as CompleteSetup_P03_InputConfiguration;
			bool sameInputChNames = true;
			if (InputChannelNames != null && p3 != null && p3.Fronts != null && Sources != null)
			{
				if (InputChannelNames.Length == p3.Fronts.Length && sourceIndex < Sources.Length)
				{
					if (InputChannelNames[sourceIndex].Count == p3.Fronts[sourceIndex].InputChannelNames.Count)
					{
						for (int c = 0; c < InputChannelNames[sourceIndex].Count; c++)
						{
							if (InputChannelNames[sourceIndex][c] != p3.Fronts[sourceIndex].InputChannelNames[c])
							{
								sameInputChNames = false;
								break;
							}
						}
					}
					else
					{
						sameInputChNames = false;
					}
				}
				else
				{
					sameInputChNames = false;
				}
			}
			else
			{
				sameInputChNames = false;
			}

			if (!sameInputChNames && sourceIndex < DeEqAlgoExecuted.Length)
			{
				if (DeEqAlgoExecuted[sourceIndex])
				{
					ResetAllInputEqualizers();
				}
				DeEqAlgoExecuted[sourceIndex] = false;
				if (p3.Fronts != null && Sources != null)
				{
					// Copies every front, not just the current one, so later sources compare
					// against the same snapshot.
					InputChannelNames = new ObservableCollection<byte>[p3.Fronts.Length];
					for (int p = 0; p < p3.Fronts.Length; p++)
					{
						InputChannelNames[p] = new ObservableCollection<byte>();
						for (int chN = 0; chN < p3.Fronts[p].InputChannelNames.Count; chN++)
						{
							InputChannelNames[p].Add(p3.Fronts[p].InputChannelNames[chN]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds row 0 with the instruction text and row 1 with the source's tag, both spanning the
		/// two columns.
		/// </summary>
		private void WriteMessage()
		{
			if (this.ContentGrid == null || Sources == null)
			{
				return;
			}

			TextBlock text = new TextBlock()
			{
				Text = CultureManager.GetString(this.LanguagePack, "5.1.1"),
				Margin = new Thickness(4),
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalAlignment = HorizontalAlignment.Left,
				Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
				TextWrapping = TextWrapping.Wrap
			};
			this.ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
			Grid.SetRow(text, 0);
			Grid.SetColumn(text, 0);
			Grid.SetColumnSpan(text, 2);
			this.ContentGrid.Children.Add(text);

			TextBlock srcText = new TextBlock()
			{
				Tag = sourceIndex,
				Text = Sources[sourceIndex].Tag.ToString(),
				FontSize = 20,
				Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(8, 8, 0, 0)
			};
			this.ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
			Grid.SetRow(srcText, 1);
			Grid.SetColumn(srcText, 0);
			Grid.SetColumnSpan(srcText, 2);
			this.ContentGrid.Children.Add(srcText);
		}

		/// <summary>
		/// Modal single-button alert shown before leaving forward or cancelling; the call returns
		/// only after the user closes it.
		/// </summary>
		private void WriteAlertStopTrack()
		{
			DialogMessageBox.Show(
				CultureManager.GetString(this.LanguagePack, "5.9"),
				CultureManager.GetString(this.LanguagePack, "80.0"),
				CultureManager.GetButtonsString(this.LanguagePack),
				DialogBaseVisibleButtons.Ok,
				DialogBaseButtonsPosition.Center,
				Window.GetWindow(this));
		}

		/// <summary>
		/// Adds one row per channel that is enabled and has an equalizer. The label goes in column
		/// 0, while the result text and progress bar share column 1 and start collapsed; their
		/// names end with the channel key so UpdateDeEqResultText and HideAllResultTexts can find
		/// them later. The graph row follows, and the frequency grid and target are set up last.
		/// Nothing is added when the monitor is missing.
		/// </summary>
		private void PlotPageLayout()
		{
			if (Sources != null && AudioDeviceConfiguration != null)
			{
				if (AudioDeviceConfiguration.AudioDeviceMonitor == null)
				{
					return;
				}
				// Rows 0 and 1 hold the message texts; row is incremented before each use, so the
				// first channel lands in row 2.
				int row = 2;
				foreach (CInputChannel chan in Sources[sourceIndex].InputChannels)
				{
					// Label for each channel
					if (chan.IsEnabled != 0
						&& chan.IsEnabled != 254
						&& InputEqualizers[sourceIndex].Find(o => o.InputChannelRef == chan.Key) != null)
					{
						this.ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
						row++;
						TextBlock txtIn = new TextBlock()
						{
							Tag = chan.Key,
							Text = chan.Tag.ToString(),
							Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
							VerticalAlignment = VerticalAlignment.Center,
							Margin = new Thickness(10, 4, 4, 4),
							TextWrapping = TextWrapping.NoWrap,
							TextTrimming = TextTrimming.CharacterEllipsis
						};
						Grid.SetRow(txtIn, row - 1);
						Grid.SetColumn(txtIn, 0);
						this.ContentGrid.Children.Add(txtIn);

						TextBlock chanDeEqResultText = new TextBlock()
						{
							Tag = chan.Key,
							Name = "deEqResultText" + chan.Key.ToString(),
							Text = CultureManager.GetString(this.LanguagePack, "5.1.5"),
							Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
							VerticalAlignment = VerticalAlignment.Center,
							Margin = new Thickness(24, 4, 4, 4),
							Visibility = Visibility.Collapsed
						};
						Grid.SetRow(chanDeEqResultText, row - 1);
						Grid.SetColumn(chanDeEqResultText, 1);
						this.ContentGrid.Children.Add(chanDeEqResultText);

						ProgressBar progressBar = new ProgressBar()
						{
							Tag = chan.Key,
							Name = "progressBar" + chan.Key.ToString(),
							Minimum = 0,
							Maximum = 100,
							Value = 0,
							Width = 200,
							BorderThickness = new Thickness(1),
							Margin = new Thickness(24, 4, 4, 4),
							HorizontalAlignment = HorizontalAlignment.Left,
							Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
							Background = Brushes.Transparent,
							BorderBrush = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
							Visibility = Visibility.Collapsed
						};
						Grid.SetRow(progressBar, row - 1);
						Grid.SetColumn(progressBar, 1);
						this.ContentGrid.Children.Add(progressBar);

						// Stamps the page's sampling frequency onto the channel's equalizer.
						InputEqualizers[sourceIndex].Find(o => o.InputChannelRef == chan.Key).SamplingFrequency = SamplingFrequency;

						// Is the algo has been already performed ?
						Int32 channMonitorIndex = -1;
						try
						{
							// The channel's position in InputChannels is used to index CostValues,
							// which therefore follows channel order.
							channMonitorIndex = Array.FindIndex(Sources[sourceIndex].InputChannels, o => o.Key == chan.Key);
						}
						catch
						{
							// Nothing to do here 
						}
						// When a processed source is reloaded, shows the stored outcome: the text
						// for key 5.1.6 when a cost exists, and the text for 5.1.5 otherwise.
						if (DeEqAlgoExecuted[sourceIndex]
							&& channMonitorIndex >= 0
							&& CostValues != null && sourceIndex < CostValues.Length && channMonitorIndex < CostValues[sourceIndex].Count)
						{
							chanDeEqResultText.Visibility = Visibility.Visible;
							if (CostValues[sourceIndex][channMonitorIndex] < double.MaxValue)
							{
								chanDeEqResultText.Text = CultureManager.GetString(this.LanguagePack, "5.1.6");
							}
							else
							{
								chanDeEqResultText.Text = CultureManager.GetString(this.LanguagePack, "5.1.5");
							}
						}
					}
				}

				// A plot for each monitor channel
				plots = new PlotLines[AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels.Length];

				// Graph
				graph = new Graph() as Graph;
				graph.ApplyTemplate();
				graph.Margin = new Thickness(4);
				graph.Background = this.Background;
				graph.Foreground = this.Foreground;

				InitGraph(false);

				// Add a row to contain de Graph
				this.ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
				row++;
				Grid.SetRow(graph, row - 1);
				Grid.SetColumn(graph, 0);
				Grid.SetColumnSpan(graph, 2);
				this.ContentGrid.Children.Add(graph);

				// InitTargetFrequencyResponse needs a captured response; before the first
				// measurement it returns early and leaves the target unchanged.
				InitLogFrequencies(NUM_LOG_POINTS_FFT);
				InitTargetFrequencyResponse(NUM_LOG_POINTS_FFT, true);
			}
		}
		#endregion

		#region Sends

		/// <summary>
		/// Returns each section to its default frequency with flat settings and sends it to the
		/// device, then waits one link delay. When LinkProtocol is null nothing is changed, not
		/// even locally.
		/// </summary>
		private void ResetInputEqualizer(ref CInputEqualizer inputEq)
		{
			if (inputEq != null
				&& inputEq.Sections != null
				&& LinkProtocol != null)
			{
				for (int si = 0; si < inputEq.Sections.Length; si++)
				{
					inputEq.Sections[si].Frequency = inputEq.Sections[si].DefaultFrequency;
					inputEq.Sections[si].SetFlat();
					// Chart send
					LinkProtocol.SetInputEqualizerSection(inputEq.SourceRef, inputEq.InputChannelRef, new BiquadSection[] { inputEq.Sections[si] });
				}
				Thread.Sleep((Int32)LinkProtocol.DeviceLinkDelayInMs);
			}
		}

		/// <summary>
		/// Flattens every equalizer of the current source on the device, pairing equalizer cEq with
		/// input channel cEq and skipping always-disabled channels. It waits one link delay after
		/// each channel and once more at the end.
		/// </summary>
		private void ResetAllInputEqualizers()
		{
			if (Sources != null
				&& sourceIndex < Sources.Length
				&& InputEqualizers != null
				&& sourceIndex < InputEqualizers.Length
				&& LinkProtocol != null)
			{
				for (int cEq = 0; cEq < InputEqualizers[sourceIndex].Count; cEq++)
				{
					if (InputEqualizers[sourceIndex][cEq].Sections != null
						&& Sources[sourceIndex].InputChannels[cEq].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED)
					{
						for (int si = 0; si < InputEqualizers[sourceIndex][cEq].Sections.Length; si++)
						{
							InputEqualizers[sourceIndex][cEq].Sections[si].Frequency = InputEqualizers[sourceIndex][cEq].Sections[si].DefaultFrequency;
							InputEqualizers[sourceIndex][cEq].Sections[si].SetFlat();
							// Chart send
							LinkProtocol.SetInputEqualizerSection(InputEqualizers[sourceIndex][cEq].SourceRef, InputEqualizers[sourceIndex][cEq].InputChannelRef, new BiquadSection[] { InputEqualizers[sourceIndex][cEq].Sections[si] });
						}
						Thread.Sleep((Int32)LinkProtocol.DeviceLinkDelayInMs);
					}
				}
				Thread.Sleep((Int32)LinkProtocol.DeviceLinkDelayInMs);
			}
		}

		/// <summary>
		/// Restores the snapshot equalizers for every source whose algorithm ran, sending each
		/// channel's full section array; it requires one execution flag per snapshot list.
		/// </summary>
		private void SendPreviousInputEqualizers()
		{
			if (Sources != null
				&& DeEqAlgoExecuted != null
				&& PreviousInputEqualizers != null
				&& LinkProtocol != null
				&& DeEqAlgoExecuted.Length == PreviousInputEqualizers.GetLength(0))
			{
				for (int s = 0; s < PreviousInputEqualizers.GetLength(0); s++)
				{
					if (DeEqAlgoExecuted[s] && s < Sources.Length)
					{
						for (int cEq = 0; cEq < PreviousInputEqualizers[s].Count; cEq++)
						{
							if (Sources[s].InputChannels[cEq].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED)
							{
								LinkProtocol.SetInputEqualizerSection(PreviousInputEqualizers[s][cEq].SourceRef, PreviousInputEqualizers[s][cEq].InputChannelRef, PreviousInputEqualizers[s][cEq].Sections);
								Thread.Sleep((Int32)LinkProtocol.DeviceLinkDelayInMs);
							}
						}
					}
					Thread.Sleep((Int32)LinkProtocol.DeviceLinkDelayInMs);
				}
			}
		}

		/// <summary>
		/// Re-uploads one source's current equalizers, but only when the algorithm has run for that
		/// source.
		/// </summary>
		private void SendCurrentInputEqualizer(int indexOfSource)
		{
			if (Sources != null
				&& DeEqAlgoExecuted != null
				&& InputEqualizers != null
				&& LinkProtocol != null
				&& DeEqAlgoExecuted.Length == InputEqualizers.GetLength(0)
				&& indexOfSource < DeEqAlgoExecuted.Length
				&& DeEqAlgoExecuted[indexOfSource]
				&& indexOfSource < Sources.Length)
			{
				for (int cEq = 0; cEq < InputEqualizers[indexOfSource].Count; cEq++)
				{
					if (Sources[indexOfSource].InputChannels[cEq].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED)
					{
						LinkProtocol.SetInputEqualizerSection(InputEqualizers[indexOfSource][cEq].SourceRef, InputEqualizers[indexOfSource][cEq].InputChannelRef, InputEqualizers[indexOfSource][cEq].Sections);
						Thread.Sleep((Int32)LinkProtocol.DeviceLinkDelayInMs);
					}
				}
			}
		}

		#endregion

		#region Input Equalization

		/// <summary>
		/// Checks the input sensitivity page (the fourth wizard page): 0 means done, -1 means a
		/// channel still needs it, and -2 means the data is unavailable. When the flag count equals
		/// the channel count, only channels that are enabled, have DigitalClipEnabled set and have
		/// a non-empty SensitivityScale are checked, so a disabled channel with a false flag still
		/// gives 0. When the counts differ, any false flag gives -1.
		/// </summary>
		private int CheckAutosensitivityWasPerformed()
		{
			CompleteSetup_P04_InputSensitivity p4 = this.Wizard.WizardSetup.Pages[3] as CompleteSetup_P04_InputSensitivity;
			if (p4 != null
				&& p4.AutoSensitivityAlgoExecuted != null
				&& Sources != null
				&& sourceIndex < p4.AutoSensitivityAlgoExecuted.Length
				&& Sources[sourceIndex].InputChannels != null)
			{
				if (p4.AutoSensitivityAlgoExecuted[sourceIndex].Count == Sources[sourceIndex].InputChannels.Length)
				{
					for (int cn = 0; cn < Sources[sourceIndex].InputChannels.Length; cn++)
					{
						if (Sources[sourceIndex].InputChannels[cn].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED
							&& Sources[sourceIndex].InputChannels[cn].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED
							&& Sources[sourceIndex].InputChannels[cn].DigitalClipEnabled != 0
							&& Sources[sourceIndex].InputChannels[cn].SensitivityScale?.Length > 0
							&& !p4.AutoSensitivityAlgoExecuted[sourceIndex][cn])
						{
							return -1;
						}
					}
					return 0;
				}
				if (p4.AutoSensitivityAlgoExecuted[sourceIndex].Contains(false))
				{
					return -1;
				}
				return 0;
			}
			return -2;
		}

		/// <summary>
		/// Validates the inputs (returning -1 to -3) and asks for confirmation when sensitivity is
		/// not done (-4 on refusal). It then flattens the current source's equalizers, locks the
		/// buttons, opens and starts the engine (-4 or -5 on failure), and requests the first
		/// measurement, returning 0 once that request is made.
		/// </summary>
		private int InitInputDeEqualizationAlgo()
		{
			if (TestPointCollection == null
				|| Sources == null
				|| AudioDeviceConfiguration == null
				|| InputEqualizers == null)
			{
				return -1;
			}
			if (sourceIndex >= Sources.Length
				|| sourceIndex >= InputEqualizers.Length)
			{
				return -2;
			}
			if (InputEqualizers[sourceIndex] == null
				|| InputEqualizers[sourceIndex].Count <= 0)
			{
				return -3;
			}

			if (CheckAutosensitivityWasPerformed() != 0)
			{
				// Autosensitivity Algo is either not executed or unsuccessful -> Ask if user want to proceed
				if (DialogMessageBox.Show(
								CultureManager.GetString(this.LanguagePack, "5.1.8"),
								CultureManager.GetString(this.LanguagePack, "80.0"),
								CultureManager.GetButtonsString(this.LanguagePack),
								DialogBaseVisibleButtons.YesNo,
								DialogBaseButtonsPosition.Center,
								Window.GetWindow(this))
							== DialogBaseResult.No)
				{
					return -4;
				}
			}

			// Flattening here means the first measurement of each channel is taken with flat
			// sections on the device.
			ResetAllInputEqualizers();
			SetWizardPageButtons(true);
			HideAllResultTexts();

			// A fresh event for each run. SetCursorWait goes through the dispatcher, so it also
			// works when called from other threads.
			irParametersChanged = new ManualResetEvent(false);
			SetCursorWait();
			if (InitializeDravoNixHelperIr() != 0)
			{
				SetWizardPageButtons(false);
				SetCursorArrow();
				return -4;
			}

			if (DravoNixHelperPlay() != 0)
			{
				SetWizardPageButtons(false);
				SetCursorArrow();
				return -5;
			}

			// Created disarmed (due time Infinite), so it fires only after StartIrSupervisorTimer,
			// and its callback runs on a thread-pool thread. The indexes are reset so the first
			// worker call selects channel 0 with section 0 and plot 0.
			irSupervisorTimer = new Timer(IrSupervisorTimeout, this, Timeout.Infinite, Timeout.Infinite);
			inputIndex = -1;
			sectionIndex = 0;
			plotIndex = 0;
			RefreshIrParametersWorker(true);
			return 0;
		}

		/// <summary>
		/// With processNextChannel true, moves inputIndex to the next enabled channel and routes
		/// monitor probe 1 to it; with false, stays on the same channel for another section or a
		/// retry. It then either requests a new measurement and arms the supervisor timer, or, when
		/// no channel is left, marks the source as processed if any cost exists and ends the run.
		/// For example, with channels enabled, disabled, enabled and channel 0 finished, the search
		/// skips 1 and stops at 2; the next search reaches 3 and ends the run.
		/// </summary>
		private void RefreshIrParametersWorker(Boolean processNextChannel)
		{
			Boolean inputChListIsFullyProcessed = false;

			if (processNextChannel)
			{
				// Search first enabled input channel
				bool isSearched = true;
				while (isSearched)
				{
					inputIndex++;
					if (inputIndex >= 0 && inputIndex < Sources[sourceIndex].InputChannels.Length)
					{
						if (Sources[sourceIndex].InputChannels[inputIndex].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED
							&& Sources[sourceIndex].InputChannels[inputIndex].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED)
						{
							isSearched = false;
							SetMonitorProbe(1, Sources[sourceIndex].InputChannels[inputIndex].Key, false);
							settingProbeSend = false; // SetMonitorProbe is a worker too -> Flag it !
						}
						// else loop for another input channel
					}
					else
					{
						isSearched = false;
						inputChListIsFullyProcessed = true;
					}
				}
			}
			else 
			{
				// Recall SetMonitorProbe, in order to emit the second send
				if (settingProbeSend)
				{
					// In this case the probe send already set to full is halved, and a new
					// measurement is then requested for the same channel.
					if (inputIndex >= 0 && inputIndex < Sources[sourceIndex].InputChannels.Length &&
						Sources[sourceIndex].InputChannels[inputIndex].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED
						&& Sources[sourceIndex].InputChannels[inputIndex].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED)
					{
						SetMonitorProbe(1, Sources[sourceIndex].InputChannels[inputIndex].Key, true);
					}
				}
			}

			if (!inputChListIsFullyProcessed)
			{
				// Cleared before the request, so a later Set reflects only the response to this
				// request.
				irParametersChanged.Reset();
				if (parameters != null && parameters.Count >= 1)
				{
					// enter new set of parameters
					parameters[0].SetValues(new object[] { true });
				}

				// Armed after the request; Elaboration and InputChannelProbeSendSetting stop it
				// when the response arrives.
				StartIrSupervisorTimer();
			}
			else
			{
				if (CostValues != null && sourceIndex < CostValues.Length)
				{
					for (int chC = 0; chC < CostValues[sourceIndex].Count; chC++)
					{
						if (CostValues[sourceIndex][chC] < double.MaxValue)
						{
							// One cost below double.MaxValue is enough to mark the source as
							// processed.
							DeEqAlgoExecuted[sourceIndex] = true;
							break;
						}
					}
				}

				EndInputDeEqualizationAlgo();
			}
		}

		/// <summary>
		/// Stops the supervisor timer and repeats the worker for the same channel, which halves the
		/// probe send and requests another measurement.
		/// </summary>
		private void InputChannelProbeSendSetting()
		{
			StopIrSupervisorTimer();
			RefreshIrParametersWorker(false); // Recall set monitor probe with 1/2 gain
		}

		/// <summary>
		/// Runs on the dispatcher for each received response. While sections remain, it slices the
		/// response, computes the cost and progress, fits one section, clamps and uploads it, and
		/// requests the next measurement. After the last section it records the final cost, pauses,
		/// reorders the sections and moves to the next channel. A channel without an equalizer is
		/// skipped.
		/// </summary>
		private async void Elaboration()
		{
			StopIrSupervisorTimer();
			CInputEqualizer channelInputEq = null;
			if (inputIndex >= 0 && inputIndex < Sources[sourceIndex].InputChannels.Length)
			{
				try
				{
					// First throws when no equalizer matches; the catch leaves channelInputEq
					// null, so the last branch skips the channel.
					channelInputEq = InputEqualizers[sourceIndex].First(o =>
							o.SourceRef == Sources[sourceIndex].Key
							&& o.InputChannelRef == Sources[sourceIndex].InputChannels[inputIndex].Key
					);
				}
				catch
				{
					// Nothing to do here 
				}
				if (channelInputEq != null && channelInputEq.Sections != null)
				{
					if (sectionIndex >= 0 && sectionIndex < channelInputEq.Sections.Length)
					{
						// Reset ack flag
						irParametersChanged.Reset();

						// Calculate the partial sends of curve
						double costValue, secFlt_Freq, secFlt_Gain, secFlt_Q;

						// Compute target frequency response
						if (sectionIndex == 0)
						{
							// Preliminary target equal to channel response
							Int32 preliminaryTargetResult = PreliminaryTargetFrequencyResponse(NUM_LOG_POINTS_FFT);
							// PreliminaryTargetFrequencyResponse has just filled the target with
							// zeros; only if it fails is the mean of the whole response used
							// instead. The zero target makes the trim below use bounds of -12 to
							// 12 dB and -15 to 15 dB, and OperativeTargetFrequencyResponse then
							// replaces it with the mean over the trimmed range.
							if (preliminaryTargetResult != 0)
							{
								// Arithmetic mean of the channel response as fallback
								InitTargetFrequencyResponse(NUM_LOG_POINTS_FFT, true);
							}

							// Search lower/upper bound to restrict cost function in range [80Hz, 16kHz]
							Int32 loInd4T, upInd4T;
							// The out arguments are the fields lowerIndex and upperIndex
							// themselves, which the method's parameters shadow. On failure, the
							// whole 1152-point range is used.
							if (FrequencyResponseLimitIndexes(channelFrequencyResponse, out lowerIndex, out upperIndex, out loInd4T, out upInd4T) != 0)
							{
								lowerIndex = 0;
								upperIndex = NUM_LOG_POINTS_FFT - 1;
								loInd4T = 0;
								upInd4T = NUM_LOG_POINTS_FFT - 1;
							}

							// Its return value is ignored, so on failure the zero target from the
							// previous step remains. For example, a trimmed response averaging -6
							// dB gives a target of -6 at every point.
							OperativeTargetFrequencyResponse(NUM_LOG_POINTS_FFT, loInd4T, upInd4T);

							// Extract useful parts for singular section optimization
							extractLogFrequencies = null;
							// Built only here, so later sections of the channel reuse these slices
							// and limits, while the response slice below is renewed each time.
							extractTargetFreqResp = null;
							extractLogFrequencies = new double[upperIndex - lowerIndex + 1];
							extractTargetFreqResp = new double[upperIndex - lowerIndex + 1];
							Array.Copy(logFrequencies, lowerIndex, extractLogFrequencies, 0, upperIndex - lowerIndex + 1);
							Array.Copy(targetFrequencyResponse, lowerIndex, extractTargetFreqResp, 0, upperIndex - lowerIndex + 1);
						}

						// Taken from the newest measurement, which includes the sections uploaded
						// so far.
						extractFreqResp = null;
						extractFreqResp = new double[upperIndex - lowerIndex + 1];
						Array.Copy(channelFrequencyResponse, lowerIndex, extractFreqResp, 0, upperIndex - lowerIndex + 1);

						// Manage extreme values in order to avoid filter error
						if (extractFreqResp[0] < extractTargetFreqResp[0])
						{
							// The first point is moved 0.1 dB past the target to its other side: a
							// value of -8 against a target of -6 becomes -5.9, and -4 becomes
							// -6.1. When the neighbouring point stayed on the original side, the
							// deviation then changes sign next to the end, which is what closes a
							// run in FrequencyResponseFlattener.
							extractFreqResp[0] = extractTargetFreqResp[0] + 0.1;
						}
						else
						{
							extractFreqResp[0] = extractTargetFreqResp[0] - 0.1;
						}

						// The last point of the slice gets the same treatment.
						if (extractFreqResp[upperIndex - lowerIndex] < extractTargetFreqResp[upperIndex - lowerIndex])
						{
							extractFreqResp[upperIndex - lowerIndex] = extractTargetFreqResp[upperIndex - lowerIndex] + 0.1;
						}
						else
						{
							extractFreqResp[upperIndex - lowerIndex] = extractTargetFreqResp[upperIndex - lowerIndex] - 0.1;
						}

						// Compute cost function (The lower, the better)
						if (FrequencyResponseError(extractFreqResp, extractTargetFreqResp, out costValue) == 0)
						{
							// Progress is shown before the cost is stored. The cost measured here
							// belongs to the response with the sections fitted so far; at section
							// 0 it is the uncorrected error.
							UpdateDeEqResultText(Sources[sourceIndex].InputChannels[inputIndex].Key, CostValues[sourceIndex][inputIndex], false, true, channelInputEq.Sections.Length, sectionIndex);
							CostValues[sourceIndex][inputIndex] = costValue;
						}

                        // A fit outside 20 Hz to 20 kHz is not applied, but sectionIndex still
                        // advances, so that section keeps its current settings.
                        if (FrequencyResponseFlattener(extractLogFrequencies, extractFreqResp, extractTargetFreqResp, out secFlt_Freq, out secFlt_Gain, out secFlt_Q) == 0)
                        {
                            // Saturate values as filter synthesis
                            if (MONITOR_MIN_FREQUENCY <= secFlt_Freq && secFlt_Freq <= MONITOR_MAX_FREQUENCY)
                            {
                                // For example, a fitted gain of 14.3 dB is clamped to 12 and one
                                // of -15 to -12.
                                if (secFlt_Gain < MIN_G_PEAK)
                                {
                                    secFlt_Gain = MIN_G_PEAK;
                                }
                                else if (secFlt_Gain > MAX_G_PEAK)
                                {
                                    secFlt_Gain = MAX_G_PEAK;
                                }

                                if (secFlt_Q < MIN_Q_PEAK)
                                {
                                    secFlt_Q = MIN_Q_PEAK;
                                }
                                else if (secFlt_Q > MAX_Q_PEAK)
                                {
                                    secFlt_Q = MAX_Q_PEAK;
                                }

                                // Assign just calculated parameters to the filter
                                channelInputEq.Sections[sectionIndex].Type = 1;
                                // Type is set to 1, and Synthesis is called after Frequency, Gain
                                // and Q are assigned and before the single section is sent.
                                channelInputEq.Sections[sectionIndex].Frequency = Convert.ToSingle(secFlt_Freq);
                                channelInputEq.Sections[sectionIndex].Gain = Convert.ToSingle(secFlt_Gain);
                                channelInputEq.Sections[sectionIndex].Q = Convert.ToSingle(secFlt_Q);
                                channelInputEq.Sections[sectionIndex].Synthesis();

                                // Upload on device
                                if (LinkProtocol != null)
                                {
                                    LinkProtocol.SetInputEqualizerSection(channelInputEq.SourceRef, channelInputEq.InputChannelRef, new BiquadSection[] { channelInputEq.Sections[sectionIndex] });
                                }
                            }
                        }

                        // Process next section
                        sectionIndex++;
						// Stays on the same channel; the next measurement will include the section
						// just uploaded.
						RefreshIrParametersWorker(false);
					}
					else if (sectionIndex >= channelInputEq.Sections.Length)
					{
						// Algo is over for this input channel
						// So save cost function as reference to detect parameter changes

						Int32 channelIndex = InputEqualizers[sourceIndex].FindIndex(o => o.InputChannelRef == channelInputEq.InputChannelRef);
						// For the final cost, the equalizer's position is found by InputChannelRef
						// rather than by inputIndex.
						if (channelIndex >= 0 && channelIndex < CostValues[sourceIndex].Count)
						{
							double costValue;
							// The final cost is computed from the response and target slices held
							// in the extract fields. If the computation fails, the not-processed
							// text is shown and the earlier cost is kept.
							if (FrequencyResponseError(extractFreqResp, extractTargetFreqResp, out costValue) == 0)
							{
								CostValues[sourceIndex][channelIndex] = costValue;
								UpdateDeEqResultText(Sources[sourceIndex].InputChannels[inputIndex].Key, CostValues[sourceIndex][channelIndex], true, false, 0, 0);
							}
							else
							{
								UpdateDeEqResultText(Sources[sourceIndex].InputChannels[inputIndex].Key, CostValues[sourceIndex][channelIndex], false, false, 0, 0);
							}
						}
						// The UI stays responsive during the pause, and the supervisor timer
						// cannot fire meanwhile because it was stopped at the top of this method.
						await Task.Delay(GRAPH_FREEZE_FRAME_IN_MS);

						// Reorder the corrective filter sections by ascending frequency, in order to ease readibility and curve convergence
						ReorderInputEqualizerSectionsByFreq_CheckGains(ref channelInputEq);

						// Reset plot
						if (plots != null)
						{
							// The plots are cleared and plotIndex reset, so the next channel's
							// first curve is drawn into plot 0 again.
							for (int p = 0; p < plots.Length; p++)
							{
								plots[p].DataCollection.Clear();
							}
						}

						// Reset indexes
						sectionIndex = 0;
						plotIndex = 0;

						// Process next input channel
						RefreshIrParametersWorker(true);
					}
				}
				else
				{
					// No equalizer for this channel: move on to the next one
					sectionIndex = 0;
					// A channel without a matching equalizer is skipped with no measurement and no
					// cost.
					plotIndex = 0;
					RefreshIrParametersWorker(true);
				}
			}
		}

		/// <summary>
		/// Fires on a thread-pool thread when no response arrived within the timeout. It halts
		/// measurement, then asks the user on the dispatcher, offering three custom buttons.
		/// Custom1 flattens this channel's equalizer and retries the same channel from section 0.
		/// Custom2 keeps the sections fitted so far, reorders and uploads them, and moves to the
		/// next channel. Any other answer aborts the run for this source and clears its results.
		/// </summary>
		private void IrSupervisorTimeout(object stateInfo)
		{
			if (parameters != null && parameters.Count >= 1)
			{
				// Halt DravoNix
				parameters[0].SetValues(new object[] { false });
			}

			SetCursorArrow();
			string[] btnStrings =
			{
					CultureManager.GetString(this.LanguagePack, "5.0.5"),
					CultureManager.GetString(this.LanguagePack, "5.1.4"),
					CultureManager.GetString(this.LanguagePack, "5.0.6")
			};
			// Invoke blocks the timer thread until the dialog is closed and the chosen follow-up
			// has started.
			this.Dispatcher.Invoke(() =>
			{
				DialogBaseResult res = DialogMessageBox.Show(
					string.Format(CultureManager.GetString(this.LanguagePack, "5.1.2"), Sources[sourceIndex].InputChannels[inputIndex].Tag),
					CultureManager.GetString(this.LanguagePack, "80.0"),
					btnStrings,
					DialogBaseButtonsPosition.Center,
					Window.GetWindow(this));

				Boolean changed = false;
				if (res == DialogBaseResult.Custom1 || res == DialogBaseResult.Custom2)
				{
					irParametersChanged.Reset();
					SetCursorWait();

					CInputEqualizer channelInputEqualizer = InputEqualizers[sourceIndex].FirstOrDefault(o => o.InputChannelRef == Sources[sourceIndex].InputChannels[inputIndex].Key);
					// Recorded before the reset, so Custom2 reports the channel as processed only
					// when at least one section was fitted.
					bool sectionIndexGreaterThanZero = (sectionIndex > 0) ? true : false;
					sectionIndex = 0;
					plotIndex = 0;

					if (plots != null)
					{
						for (int p = 0; p < plots.Length; p++)
						{
							plots[p].DataCollection.Clear();
						}
					}

					if (channelInputEqualizer != null)
					{
						// Keep the last valid filter section only if it has been processed at least once.
						if (res == DialogBaseResult.Custom2)
						{
							// changed = true makes the worker move to the next channel; Custom1
							// below leaves it false, so the same channel is measured again.
							changed = true;
							// Update display 
							UpdateDeEqResultText(Sources[sourceIndex].InputChannels[inputIndex].Key, CostValues[sourceIndex][inputIndex], sectionIndexGreaterThanZero, false, 0, 0);
							// Reorder & check and send, if needed
							ReorderInputEqualizerSectionsByFreq_CheckGains(ref channelInputEqualizer);
						}
						else if (res == DialogBaseResult.Custom1)
						{
							changed = false;
							// Reset filter and curve
							ResetInputEqualizer(ref channelInputEqualizer);
						}
					}
					// Waits half a second on the dispatcher thread before issuing the new request.
					Thread.Sleep(500);
					RefreshIrParametersWorker(changed);
				}
				else
				{
					// Abort path: flattens every equalizer of the source, hides the result texts,
					// resets all costs to double.MaxValue and clears the execution flag, then ends
					// the run.
					irParametersChanged.Reset();
					ResetAllInputEqualizers();
					HideAllResultTexts();

					// Set current algo result for Input Eq as not executed
					if (CostValues != null && sourceIndex < CostValues.Length)
					{
						for (int c = 0; c < CostValues[sourceIndex].Count; c++)
						{
							CostValues[sourceIndex][c] = double.MaxValue;
						}
					}

					// Reset plot
					if (plots != null)
					{
						for (int p = 0; p < plots.Length; p++)
						{
							plots[p].DataCollection.Clear();
						}
					}

					DeEqAlgoExecuted[sourceIndex] = false;
					EndInputDeEqualizationAlgo();
				}
			}, DispatcherPriority.Normal);
		}

		/// <summary>
		/// Probes are cleared before the engine stops. The pause must come before
		/// FinalizeDravoNixHelper, which releases only from the READY state.
		/// </summary>
		private void EndInputDeEqualizationAlgo()
		{
			// Reset plot
			if (plots != null)
			{
				for (int p = 0; p < plots.Length; p++)
				{
					plots[p].DataCollection.Clear();
				}
			}

			ResetMonitorProbes();
			DravoNixHelperPause();
			FinalizeDravoNixHelper();
			// Disposing and nulling the timer turns StartIrSupervisorTimer and
			// StopIrSupervisorTimer into no-ops until the next run creates a new timer.
			DestroyIrSupervisorTimer();
			// The buttons come back enabled with Button2 relabelled, and Button2 keeps that label
			// until LoadPage sets it again.
			SetWizardPageButtons(false);
			SetCursorArrow();
		}

        /// <summary>
        /// Works on a clone. Type 1 sections with a gain magnitude under 1.5 dB are returned to
        /// their default frequency, flat settings and default Q. The clone's sections are then
        /// copied back into the equalizer's slots in ascending frequency order, and the whole array
        /// is uploaded; e.g. frequencies 3000, 120 and 800 end up as 120, 800, 3000. Sections are
        /// matched by Key, so keys must be distinct within an equalizer. List.Sort is unstable, so
        /// sections with equal frequencies may swap.
        /// </summary>
        private void ReorderInputEqualizerSectionsByFreq_CheckGains(ref CInputEqualizer channelInputEqualizer)
		{
			if (channelInputEqualizer != null && channelInputEqualizer.Sections != null)
			{
				CInputEqualizer tempInputEqualizer = (CInputEqualizer)channelInputEqualizer.Clone();
				if (tempInputEqualizer != null && tempInputEqualizer.Sections != null)
				{
					foreach (BiquadSection sec in tempInputEqualizer.Sections)
					{
						if (Math.Abs(sec.Gain) < 1.5 && sec.Type == 1)
						{
							// Unused section -> Set as default (for chart display)
							sec.Frequency = sec.DefaultFrequency;
							sec.SetFlat();
							sec.Q = sec.DefaultQ;
						}
					}

					List<KeyValuePair<byte, float>> sectionsSorted = new List<KeyValuePair<byte, float>>();
					foreach (BiquadSection sec in tempInputEqualizer.Sections)
					{
						sectionsSorted.Add(new KeyValuePair<byte, float>(sec.Key, sec.Frequency));
					}
					sectionsSorted.Sort((x, y) => x.Value.CompareTo(y.Value));
					for (int i = 0; i < channelInputEqualizer.Sections.Length; i++)
					{
						tempInputEqualizer.Sections.First(o => o.Key == sectionsSorted[i].Key).CopyTo(channelInputEqualizer.Sections[i]);
					}

					// Upload on device
					if (LinkProtocol != null)
					{
						LinkProtocol.SetInputEqualizerSection(channelInputEqualizer.SourceRef, channelInputEqualizer.InputChannelRef, channelInputEqualizer.Sections);
					}
				}
			}
		}

		/// <summary>
		/// When busy, all four buttons are disabled and Button2 shows the processing label; when
		/// not busy, they are re-enabled and Button2 is labelled "Repeat".
		/// </summary>
		private void SetWizardPageButtons(bool busy)
		{
			if (busy)
			{
				this.Wizard.Button1.IsEnabled = false;
				this.Wizard.Button2.IsEnabled = false;
				this.Wizard.Button3.IsEnabled = false;
				this.Wizard.Button4.IsEnabled = false;
				this.Wizard.Button2.Text = CultureManager.GetString(this.LanguagePack, "BTN_processing");
			}
			else
			{
				this.Wizard.Button2.Text = CultureManager.GetString(this.LanguagePack, "BTN_repeat"); // "Repeat"
				this.Wizard.Button1.IsEnabled = true;
				this.Wizard.Button2.IsEnabled = true;
				this.Wizard.Button3.IsEnabled = true;
				this.Wizard.Button4.IsEnabled = true;
			}
		}

		#region Algo functions

		/// <summary>
		/// Finds the slice of the response used for fitting and the range used for the target mean.
		/// It starts from the first log frequency of at least 80 Hz and the last of at most 16 kHz,
		/// then moves each end inward to a point inside the target's first and last values widened
		/// by MAX_G_PEAK, returning -2 if the ends cross. A band 3 dB wider gives loIndex4Target
		/// and upIndex4Target; if these stay ordered they also replace lowerIndex and upperIndex.
		/// </summary>
		private Int32 FrequencyResponseLimitIndexes(double[] frequencyResp, out Int32 lowerIndex, out Int32 upperIndex, out Int32 loIndex4Target, out Int32 upIndex4Target)
		{
			lowerIndex = 0;
			upperIndex = 0;
			loIndex4Target = 0;
			upIndex4Target = 0;

			// Trim by frequency
			if (frequencyResp == null)
			{
				return -1;
			}

			if (logFrequencies != null && logFrequencies.Length > 0)
			{
				// On the 1152-point grid, each step multiplies the frequency by about 1.006, so 80
				// Hz is reached near index 231 and 16 kHz near index 1113.
				while (lowerIndex < logFrequencies.Length && logFrequencies[lowerIndex] < 80)
				{
					lowerIndex++;
				}
			}
			upperIndex = frequencyResp.Length;

			if (logFrequencies != null && logFrequencies.Length > 0)
			{
				upperIndex = (frequencyResp.Length - 1);
				while ((upperIndex >= 0) && (logFrequencies[upperIndex] > 16000))
				{
					upperIndex--;
				}
			}
			double tMin = 0, tMax = 0;
			if (targetFrequencyResponse != null && targetFrequencyResponse.Length > 0)
			{
				tMin = targetFrequencyResponse[0];
				tMax = targetFrequencyResponse[targetFrequencyResponse.Length - 1];
			}
			// Speaker input eq will move this value ± MAX_G_PEAK
			// So trim for these values too
			double tLoBound = (tMin - MAX_G_PEAK);
			double tUpBound = (tMax + MAX_G_PEAK);
			// The search direction depends on the starting value relative to tMin. Below it, the
			// scan looks for the first point at or above the lower bound; above it, for the first
			// point at or below the upper bound. If no such point is found, lowerIndex is kept.
			if (!(frequencyResp[lowerIndex] >= tLoBound && frequencyResp[lowerIndex] <= tUpBound))
			{
				for (int i = lowerIndex; i < frequencyResp.Length; i++)
				{
					if (frequencyResp[lowerIndex] < tMin && frequencyResp[i] >= tLoBound)
					{
						lowerIndex = i;
						break;
					}
					else if (frequencyResp[lowerIndex] > tMin && frequencyResp[i] <= tUpBound)
					{
						lowerIndex = i;
						break;
					}
				}
			}

			// The same search runs from the top end, moving down no further than lowerIndex. For
			// example, with a zero target and a response of -20 dB at 16 kHz, upperIndex drops to
			// the last point at or above -12.
			if (!(frequencyResp[upperIndex] >= tLoBound && frequencyResp[upperIndex] <= tUpBound))
			{
				for (int i = upperIndex; i >= lowerIndex; i--)
				{
					if (frequencyResp[upperIndex] < tMax && frequencyResp[i] >= tLoBound)
					{
						upperIndex = i;
						break;
					}
					else if (frequencyResp[upperIndex] > tMax && frequencyResp[i] <= tUpBound)
					{
						upperIndex = i;
						break;
					}
				}
			}

			if (upperIndex < lowerIndex)
			{
				return -2;
			}
			// Limit
			if (upperIndex >= frequencyResp.Length)
			{
				upperIndex = (frequencyResp.Length - 1);
			}

			// For Cost function computation
			// Trim target resp to be fair during cost func calculation
			double minP = (targetFrequencyResponse[0] - MAX_G_PEAK) - 3;
			double maxP = (targetFrequencyResponse[targetFrequencyResponse.Length - 1] + MAX_G_PEAK + 3);
			// For a zero target the wider band is -15 to 15 dB; both indexes move inward while the
			// response lies outside it.
			loIndex4Target = lowerIndex;
			upIndex4Target = upperIndex;

			while ((frequencyResp[loIndex4Target] < minP || frequencyResp[loIndex4Target] > maxP) && (loIndex4Target < frequencyResp.Length - 1)) loIndex4Target++;
			while ((frequencyResp[upIndex4Target] < minP || frequencyResp[upIndex4Target] > maxP) && (upIndex4Target > 0)) upIndex4Target--;

			//Check
			if (loIndex4Target > upIndex4Target)
			{
				// Crossed indexes fall back to the fitting slice; equal indexes leave both pairs
				// unchanged.
				loIndex4Target = lowerIndex;
				upIndex4Target = upperIndex;
			}
			else if (loIndex4Target < upIndex4Target)
			{
				lowerIndex = loIndex4Target;
				upperIndex = upIndex4Target;
			}

			return 0;
		}

		/// <summary>
		/// Chooses one correction section. The deviation is target minus response, so it is
		/// positive where the response lies below the target. Runs of equal sign are summed, and
		/// the run with the largest absolute sum is kept; a run is scored only when a sign change
		/// follows it. The centre is the response's lowest point in a positive run or highest in a
		/// negative one. Returns -1 or -2 for bad input and -3 when no run was scored.
		/// </summary>
		private int FrequencyResponseFlattener(double[] frequencies, double[] frequencyResponse, double[] targetFrequencyResponse, out double peakFilterFrequency, out double peakFilterGain, out double peakFilterQ)
		{
			peakFilterFrequency = 0.0;
			peakFilterGain = 0.0;
			peakFilterQ = 0.0;

			if (targetFrequencyResponse == null || frequencyResponse == null || frequencies == null)
			{
				return -1;
			}

			if (targetFrequencyResponse.Length != frequencyResponse.Length || frequencyResponse.Length != frequencies.Length)
			{
				return -2;
			}

			// Find region where difference between targetFrequencyResponse and frequencyResponse has same sign AND Maximum value AND "average" deviation
			Int32 N = frequencies.Length;
			double[] deviation = new double[N];

			// Find deviation data between target and input signal
			for (int i = 0; i < N; i++)
			{
				deviation[i] = targetFrequencyResponse[i] - frequencyResponse[i]; // Only target and channel spectrum NEEDED here
			}

			Int32 n, startIndex = 0, tempStartIndex = 0, tempCounter = 0;
			Int32 peakStartIndex = -1, peakEndIndex = -1;
			double deviationCumulate = 0.0;
			double maxCumulate = 0.0;
			double maxSign = 0.0;
			for (n = 0; n < N - 1; n++)
			{
				deviationCumulate += deviation[n];
				// For example, deviations 1, 2, -1, -3, -4, 2 give runs summing to 3 and -8, so
				// indexes 2 to 4 with a negative sign are chosen.
				if (Signbit(deviation[n]) != Signbit(deviation[n + 1]))
				{
					if (Math.Abs(deviationCumulate) > maxCumulate)
					{
						maxCumulate = Math.Abs(deviationCumulate);
						peakStartIndex = startIndex;
						// tempCounter tracks the last index of the current run, so peakEndIndex is
						// inclusive.
						peakEndIndex = tempCounter;
						maxSign = (deviationCumulate == 0.0) ? 0.0 : deviationCumulate / Math.Abs(deviationCumulate);
					}
					deviationCumulate = 0.0;
					startIndex = n + 1;
					tempStartIndex = startIndex;
					tempCounter = tempStartIndex;
				}
				else
				{
					tempCounter++;
				}
			}

			// Retrieve peak frequency and its index
			Int32 freqPeakIndex = 0;
			double freqPeakVal = 0.0;
			if (peakStartIndex < 0 || peakEndIndex < 0 || peakEndIndex < peakStartIndex)
			{
				return -3;
			}

			double[] temporaryDeviation = new double[(peakEndIndex - peakStartIndex) + 1];
			// Copies the response rather than the deviation, so the extreme is picked from the
			// measured curve.
			Array.Copy(frequencyResponse, peakStartIndex, temporaryDeviation, 0, (peakEndIndex - peakStartIndex) + 1);

			if (maxSign >= 0.0)
			{
				// Maximum of positive peak
				freqPeakVal = temporaryDeviation.Min();
				freqPeakIndex = Array.IndexOf(temporaryDeviation, freqPeakVal);
			}
			else
			{
				// Minimum of max negative peak
				freqPeakVal = temporaryDeviation.Max();
				freqPeakIndex = Array.IndexOf(temporaryDeviation, freqPeakVal);
			}
			peakFilterFrequency = frequencies[peakStartIndex + freqPeakIndex];

			// Find peak gain
			n = peakStartIndex;
			while (frequencies[n] < peakFilterFrequency)
			{
				n++;
				if (n - 1 >= peakEndIndex)
				{
					break;
				}
			}
			// Frequencies ascend, so the walk stops at the centre point and the gain is the
			// deviation there. For example, a response of -10 dB against a target of -6 gives +4
			// dB, a boost.
			peakFilterGain = deviation[n];

			// Find -3 dB corresponding frequencies (higher/lower frequencies)
			Int32 lowerF = 0, startIndx, endIndx;
			Int32 higherF = -1;
			Int32 lowerPointIndex = -1;
			Int32 higherPointIndex = -1;
			// While scanning the run, the first point whose deviation reaches half the gain
			// becomes higherPointIndex, the lower edge despite its name. The next point that falls
			// back below half the gain becomes lowerPointIndex, the upper edge. The negative case
			// mirrors the comparisons, and the last point of the run is not scanned.
			if (maxSign > 0.0)
			{
				startIndx = 0;
				endIndx = peakEndIndex - peakStartIndex;
				lowerF = -1;
				higherF = -1;
				lowerPointIndex = -1;
				higherPointIndex = -1;
				while (startIndx < endIndx)
				{
					if (higherPointIndex != -1 && lowerPointIndex != -1)
						break;
					if (!Signbit(deviation[peakStartIndex + startIndx] - peakFilterGain / 2) && higherPointIndex == -1)
					{
						higherPointIndex = peakStartIndex + startIndx;
						higherF = higherPointIndex;
					}
					else if (Signbit(deviation[peakStartIndex + startIndx] - peakFilterGain / 2) &&
					higherPointIndex != -1 && lowerPointIndex == -1)
					{
						lowerPointIndex = peakStartIndex + startIndx;
						lowerF = lowerPointIndex;
					}
					startIndx++;
				}
			}
			else
			{
				startIndx = 0;
				endIndx = peakEndIndex - peakStartIndex;
				lowerF = -1;
				higherF = -1;
				lowerPointIndex = -1;
				higherPointIndex = -1;
				while (startIndx < endIndx)
				{
					if (higherPointIndex != -1 && lowerPointIndex != -1)
						break;
					if (Signbit(deviation[peakStartIndex + startIndx] - peakFilterGain / 2) && higherPointIndex == -1)
					{
						higherPointIndex = peakStartIndex + startIndx;
						higherF = higherPointIndex;
					}
					else if (!Signbit(deviation[peakStartIndex + startIndx] - peakFilterGain / 2) &&
					higherPointIndex != -1 && lowerPointIndex == -1)
					{
						lowerPointIndex = peakStartIndex + startIndx;
						lowerF = lowerPointIndex;
					}
					startIndx++;
				}
			}
			// Without an upper-edge crossing, the run's end is used, or index 1 at least, so
			// lowerF - 1 stays a valid index.
			if (lowerF < 1)
			{
				if (peakEndIndex < 1)
				{
					lowerF = 1;
				}
				else
				{
					lowerF = peakEndIndex;
				}
			}

			double flBW, fuBW;

			// Without a lower-edge crossing, the run's first frequency is used; otherwise each
			// edge is interpolated to where the deviation equals half the gain.
			if (higherF < 1)
			{
				flBW = frequencies[peakStartIndex];
			}
			else
			{
				flBW = LinInterp(frequencies[higherF - 1], frequencies[higherPointIndex], deviation[higherF - 1] - peakFilterGain / 2, deviation[higherF] - peakFilterGain / 2);
			}

			fuBW = LinInterp(frequencies[lowerF - 1], frequencies[lowerF], deviation[lowerF - 1] - peakFilterGain / 2, deviation[lowerF] - peakFilterGain / 2);
			// For example, a centre of 1000 Hz with edges at 800 and 1250 Hz gives Q = 1000 / 450,
			// about 2.2, before the clamping in Elaboration.
			peakFilterQ = peakFilterFrequency / (fuBW - flBW);

			return 0;
		}

		/// <summary>
		/// Zero counts as non-negative, so a zero deviation joins a positive run.
		/// </summary>
		private bool Signbit(double val)
		{
			if (Math.Sign(val) < 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the x at which the straight line through (x1, y1) and (x2, y2) crosses zero;
		/// e.g. x1 = 100, x2 = 200, y1 = -1, y2 = 1 gives 150.
		/// </summary>
		private double LinInterp(double x1, double x2, double y1, double y2)
		{
			return x1 - y1 * (x2 - x1) / (y2 - y1);
		}

		/// <summary>
		/// Fills a geometric grid from 20 Hz to 20 kHz where point i is 20 × 1000^(i / (length -
		/// 1)): index 0 is 20 Hz, the last index is 20 kHz, and the middle of 1152 points is about
		/// 632 Hz. Returns -1 for a non-positive length.
		/// </summary>
		private Int32 InitLogFrequencies(Int32 length)
		{
			if (length <= 0)
			{
				return -1;
			}
			logFrequencies = new double[length];

			double fLo = MONITOR_MIN_FREQUENCY, fHi = MONITOR_MAX_FREQUENCY;
			Int32 NumFreqPoints = length;
			double logStepSize = Math.Log(fHi) - Math.Log(fLo);

			for (int i = 0; i < NumFreqPoints; i++)
			{
				logFrequencies[i] = fLo * Math.Exp(i * logStepSize / (NumFreqPoints - 1));
			}

			return 0;
		}

		/// <summary>
		/// Sums the absolute differences and divides by N + 1; e.g. differences of 1, 2 and 3 give
		/// 6 / 4 = 1.5. On error the cost stays double.MaxValue and a negative code is returned.
		/// </summary>
		private Int32 FrequencyResponseError(double[] frequencyResponse, double[] targetFrequencyResponse, out double costValue)
		{
			costValue = double.MaxValue;

			if (targetFrequencyResponse == null || frequencyResponse == null)
			{
				return -1;
			}

			if (targetFrequencyResponse.Length != frequencyResponse.Length)
			{
				return -2;
			}

			Int32 N = frequencyResponse.Length;
			double[] temporaryDev = new double[N];
			for (int i = 0; i < N; i++)
			{
				temporaryDev[i] = Math.Abs(targetFrequencyResponse[i] - frequencyResponse[i]);
			}

			costValue = temporaryDev.Sum();
			costValue = costValue * (1.0 / (N + 1));

			return 0;
		}

		/// <summary>
		/// Once a non-empty response exists, sets a target of zero at every point; this target
		/// drives the trim at section 0.
		/// </summary>
		private Int32 PreliminaryTargetFrequencyResponse(Int32 length)
		{
			if (length <= 0)
			{
				return -1;
			}
			if (channelFrequencyResponse == null)
			{
				return -2;
			}
			else if (channelFrequencyResponse.Length == 0)
			{
				return -3;
			}

            _ = channelFrequencyResponse.Max();
            targetFrequencyResponse = new double[length];

			for (int i = 0; i < length; i++)
			{
				targetFrequencyResponse[i] = 0;
			}

			return 0;
		}

		/// <summary>
		/// Sets the whole target to the mean of the response from lowIndex to uppIndex inclusive;
		/// e.g. values -4, -6 and -8 give -6 everywhere. Returns -4 without touching the target
		/// when either index lies outside the response.
		/// </summary>
		private Int32 OperativeTargetFrequencyResponse(Int32 length, Int32 lowIndex, Int32 uppIndex)
		{
			if (length <= 0)
			{
				return -1;
			}
			if (channelFrequencyResponse == null)
			{
				return -2;
			}
			else if (channelFrequencyResponse.Length == 0)
			{
				return -3;
			}
			// Unable to trim if targetFreqResponse exceed channelResponse
			// Better returns an error
			if (lowIndex < 0 || lowIndex >= channelFrequencyResponse.Length || uppIndex < 0 || uppIndex >= channelFrequencyResponse.Length)
			{
				return -4;
			}

			double cumulativeMean = 0;
			for (int i = lowIndex; i <= uppIndex; i++)
			{
				cumulativeMean += channelFrequencyResponse[i];
			}
			cumulativeMean = cumulativeMean / (uppIndex - lowIndex + 1);
			targetFrequencyResponse = new double[length];
			for (int i = 0; i < length; i++)
			{
				targetFrequencyResponse[i] = cumulativeMean;
			}


			return 0;
		}

		/// <summary>
		/// Fills the target with the mean of the whole response when arithmeticMean is true, or
		/// with 0 otherwise. In the mean case, if no response exists, it returns without changing
		/// the target.
		/// </summary>
		private Int32 InitTargetFrequencyResponse(Int32 length, bool arithmeticMean)
		{
			if (length <= 0)
			{
				return -1;
			}
			if (arithmeticMean && (channelFrequencyResponse == null))
			{
				return -2;
			}
			else if (arithmeticMean && (channelFrequencyResponse.Length == 0))
			{
				return -3;
			}

			double cumulativeMean = 0;
			if (arithmeticMean)
			{
				cumulativeMean = (channelFrequencyResponse.Sum()) / channelFrequencyResponse.Length;
			}
			targetFrequencyResponse = new double[length];
			for (int i = 0; i < length; i++)
			{
				targetFrequencyResponse[i] = cumulativeMean;
			}
			return 0;
		}

		#endregion

		#endregion

		#region DravoNix

		/// <summary>
		/// Builds the capture-to-filter chain step by step and returns the code of the first
		/// failing step. Fixed steps use -1 to -18. Failures while listing sample formats, input
		/// devices, capture channels, filter inputs or parameters return -100, -200, -300, -400 or
		/// -500 minus the item index. The engine, its driver and its filter DLLs are loaded from
		/// the dravonix folder under the application directory.
		/// </summary>
		private Int32 InitializeDravoNixHelperIr()
		{
			if (AudioDeviceConfiguration == null)
			{
				return -1;
			}
			if (AudioDeviceConfiguration.AudioDevice == null)
			{
				return -2;
			}
			string adId = AudioDeviceConfiguration.AudioDevice.AudioDeviceId;
			audioDeviceFs = AudioDeviceConfiguration.AudioDevice.SamplingFrequency;
			byte sampleSize = (byte)AudioDeviceConfiguration.AudioDevice.SampleSize;
			int nRecChan = (int)AudioDeviceConfiguration.AudioDevice.RecordingChannelsCount;
			int nPlayChan = (int)AudioDeviceConfiguration.AudioDevice.PlayingChannelsCount;

			// DravoNix intialization
			string awPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dravonix");
			dravoNixHelper = new DravoNixHelper(awPath);

			string driverPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dravonix", "drivers", "aw.driver.wasapi.dll");
			if (dravoNixHelper.SelectEngine(driverPath) != 0)
			{
				return -3;
			}

			if (dravoNixHelper.GetDriverList(out this.drivers) != 0)
			{
				return -4;
			}

			if (dravoNixHelper.OpenDriver(this.drivers[0].Id) != 0)
			{
				return -5;
			}

			// Gets all supported sample format items and collect the related ids
			List<SampleFormatItem> sList = new List<SampleFormatItem>();
			if (dravoNixHelper.GetSampleFormatCount(out int count) != 0)
			{
				return -6;
			}

			for (int i = 0; i < count; i++)
			{
				if (dravoNixHelper.GetSampleFormat(i, out SampleFormatItem itm) != 0)
				{
					return -100 - i;
				}
				sList.Add(itm);
			}

			// The format id is the sampling frequency in six digits followed by the sample size in
			// two; e.g. 48000 Hz and 24 bits give "04800024".
			if (dravoNixHelper.SelectSampleFormat(audioDeviceFs.ToString("D6", CultureInfo.InvariantCulture) + (sampleSize).ToString("D2", CultureInfo.InvariantCulture)) != 0)
			{
				return -7;
			}

			List<CaptureItem> cList = new List<CaptureItem>();
			if (dravoNixHelper.GetInputDeviceCount(out int inDevCnt) != 0)
			{
				return -8;
			}

			for (int i = 0; i < inDevCnt; i++)
			{
				if (dravoNixHelper.GetInputDevice(i, out CaptureItem itm) != 0)
				{
					return -200 - i;
				}
				cList.Add(itm);
			}

			// The capture device is the first one whose name contains the configured device id.
			this.selectedCaptureItem = cList.Find(o => o.Name.Contains(adId));
			if (this.selectedCaptureItem == null || dravoNixHelper.SelectInputDevice(this.selectedCaptureItem.Id) != 0)
			{
				return -9;
			}

			if (this.selectedCaptureItem.GetOutputChannelCount(out int nOutChCount) != 0)
			{
				return -10;
			}

			string flp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dravonix", "filters", "ir.dll");
			if (dravoNixHelper.AddFilterLibrary(flp) != 0)
			{
				return -11;
			}

			if (dravoNixHelper.GetFilterLibrary(0, out this.irFilterLibrary) != 0)
			{
				return -12;
			}

			if (dravoNixHelper.QueryFilter(this.irFilterLibrary.Id, out this.irFilter) != 0)
			{
				return -13;
			}

			if (irFilter.GetInputChannelCount(out int nInChCount) != 0)
			{
				return -14;
			}

			// Adds input channels until the filter has at least one, since the wire below uses
			// filter input 0.
			while (nInChCount < 1)
			{
				if (irFilter.AddInputChannel() != 0)
				{
					return -15;
				}

				if (irFilter.GetInputChannelCount(out nInChCount) != 0)
				{
					return -16;
				}
			}

			List<ChannelItem> cInList = new List<ChannelItem>();
			for (int i = 0; i < nOutChCount; i++)
			{
				if (this.selectedCaptureItem.GetOutputChannel(i, out ChannelItem itm) != 0)
				{
					return -300 - i;
				}
				cInList.Add(itm);
			}

			List<ChannelItem> c1InList = new List<ChannelItem>();
			for (int i = 0; i < nInChCount; i++)
			{
				if (irFilter.GetInputChannel(i, out ChannelItem itm) != 0)
				{
					return -400 - i;
				}
				c1InList.Add(itm);
			}

			// Parameters
			this.parameters = new List<ParameterItem>();
			if (irFilter.GetParameterCount(out int nCnt) != 0)
			{
				return -17;
			}

			for (int i = 0; i < nCnt; i++)
			{
				if (irFilter.GetParameter(i, out ParameterItem itm) != 0)
				{
					return -500 - i;
				}
				this.parameters.Add(itm);
			}

			// Attached once per initialization; the handler then runs for every change of
			// parameter 1.
			AttachIrParameterChangedEvent();

			WireItem[] wires = new WireItem[1 * 1];
			// Connects capture output channel 0 to filter input 0; this method creates only this
			// one wire.
			if (dravoNixHelper.CreateWire(this.selectedCaptureItem, cInList[0], this.irFilter, c1InList[0], out wires[0]) != 0)
			{
				return -18;
			}

			return 0;
		}

		/// <summary>
		/// Subscribes only when the filter exposes at least two parameters; otherwise no response
		/// reaches OnIrParameterValueChanged.
		/// </summary>
		private void AttachIrParameterChangedEvent()
		{
			if (parameters != null && parameters.Count >= 2)
			{
				// just handle date parameter changing.
				parameters[1].ParameterValueChangedEvent += new ParameterItem.ParameterValueChangedEventHandler(OnIrParameterValueChanged);
			}
		}

		/// <summary>
		/// Removing a new delegate with the same target and method detaches the handler added in
		/// AttachIrParameterChangedEvent.
		/// </summary>
		private void DetachIrParameterChangedEvent()
		{
			if (parameters != null && parameters.Count >= 2)
			{
				// just handle date parameter changing.
				parameters[1].ParameterValueChangedEvent -= new ParameterItem.ParameterValueChangedEventHandler(OnIrParameterValueChanged);
			}
		}

		/// <summary>
		/// Starts the engine only from the READY state; in any other state nothing is started and
		/// the current return value is returned.
		/// </summary>
		private Int32 DravoNixHelperPlay()
		{
			Int32 returnValue = 0;
			if (AudioDeviceConfiguration == null || dravoNixHelper == null)
			{
				returnValue = -1;
			}

			if (dravoNixHelper.FrameworkState == FrameworkStates.READY)
			{
				returnValue = dravoNixHelper.Start();
			}

			return returnValue;
		}

		/// <summary>
		/// Accepts only the parameter id "p.ires1" with a non-null array. Each value is unboxed to
		/// double, so the engine must supply boxed doubles. The response is stored, and then either
		/// the probe-send step runs, or the curve is drawn and Elaboration is called on the
		/// dispatcher.
		/// </summary>
		private void OnIrParameterValueChanged(string id, object[] values)
		{
			if (id != "p.ires1")
			{
				return;
			}

			if (values == null)
			{
				return;
			}

			// Assign values to curve for further calculation
			channelFrequencyResponse = new double[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				channelFrequencyResponse[i] = (double)values[i];
			}

			if (settingProbeSend)
			{
				irParametersChanged.Set();
				this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					InputChannelProbeSendSetting();
				}));
			}
			else
			{
				// Update graph data
				// Try/catch here as sourceIndex or inputIndex may be set to -1 by main thread
				this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
				{

					try
					{
						if (plots != null && plotIndex < plots.Length)
						{
							if (inputIndex >= 0 && inputIndex < Sources[sourceIndex].InputChannels.Length)
							{
								// Only a channel's first measurement (section 0) and its final one
								// are drawn; intermediate measurements update the fit without
								// changing the graph.
								if (sectionIndex == 0
									|| sectionIndex >= InputEqualizers[sourceIndex].First(o => o.InputChannelRef == Sources[sourceIndex].InputChannels[inputIndex].Key).Sections.Length
								)
								{
									int length = values.Length;

									// The view origin is 20 Hz and -40 dB, and the view is 19980
									// Hz wide and 55 dB high.
									DataRect dataView = new DataRect(MONITOR_MIN_FREQUENCY, MONITOR_MIN_DB, MONITOR_MAX_FREQUENCY - MONITOR_MIN_FREQUENCY, MONITOR_MAX_DB - MONITOR_MIN_DB);
									plots[plotIndex].DataCollection.Clear();
									plots[plotIndex].DataView = dataView;
									for (int i = 0; i < length; i++)
									{
										// The x values are spread geometrically from 20 Hz to 20
										// kHz over the received points, matching the grid from
										// InitLogFrequencies when 1152 points arrive.
										plots[plotIndex].DataCollection.Add(
												new Point(Math.Exp(Math.Log(MONITOR_MIN_FREQUENCY) + Math.Log(MONITOR_MAX_FREQUENCY / MONITOR_MIN_FREQUENCY) / (length - 1) * i),
												(double)values[i])
										);
									}
									plotIndex = 1;
								}
							}
						}
					}
					catch
					{
						// Nothing to do here 
					}
				}));

				// Set before Elaboration is invoked, to mark that the response for the pending
				// request has arrived.
				irParametersChanged.Set();

				// The drawing above was queued at Send priority, which is higher than the Normal
				// priority of this call.
				this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					Elaboration();
				}));
			}
		}

		/// <summary>
		/// Stops the engine only when it is PLAYING; in other states no call is made and the
		/// current return value is returned.
		/// </summary>
		private Int32 DravoNixHelperPause()
		{
			int returnValue = 0;
			if (AudioDeviceConfiguration == null || dravoNixHelper == null)
			{
				returnValue = -1;
			}

			if (dravoNixHelper.FrameworkState == FrameworkStates.PLAYING)
			{
				returnValue = dravoNixHelper.Stop();
			}

			return returnValue;
		}

		/// <summary>
		/// Releases resources only in the READY state and otherwise returns -2 with nothing
		/// released. It releases the filter, its library, every input device whose name contains
		/// the configured id and every wire, then the driver and the engine. The return codes of
		/// these release calls are ignored.
		/// </summary>
		private Int32 FinalizeDravoNixHelper()
		{
			if (AudioDeviceConfiguration == null || dravoNixHelper == null)
			{
				return -1;
			}

			if (dravoNixHelper.FrameworkState != FrameworkStates.READY)
			{
				return -2;
			}

			// Ir filter
			if (this.irFilter != null && this.irFilter.Id != null)
			{
				dravoNixHelper.ReleaseFilter(this.irFilter.Id);
				this.irFilter = null;
			}

			if (this.irFilterLibrary != null && this.irFilterLibrary.Id != null)
			{
				dravoNixHelper.RemoveFilterLibrary(this.irFilterLibrary.Id);
				this.irFilterLibrary = null;
			}

			dravoNixHelper.GetInputDeviceCount(out int idCount);
			for (int i = 0; i < idCount; i++)
			{
				dravoNixHelper.GetInputDevice(i, out CaptureItem itm);
				if (itm.Name.Contains(AudioDeviceConfiguration.AudioDevice.AudioDeviceId))
				{
					dravoNixHelper.ReleaseInputDevice(itm.Id);
				}
			}

			dravoNixHelper.GetWireCount(out int wireCount);
			for (int i = 0; i < wireCount; i++)
			{
				dravoNixHelper.GetWire(i, out WireItem itm);
				dravoNixHelper.DestroyWire(itm.Id);
			}

			dravoNixHelper.CloseDriver();
			dravoNixHelper.ReleaseEngine();
			return 0;
		}

		/// <summary>
		/// Arms a single shot after irSupervisorTimeoutInMs; calling it again restarts the
		/// countdown.
		/// </summary>
		private void StartIrSupervisorTimer()
		{
			if (irSupervisorTimer == null)
			{
				return;
			}

			if (irSupervisorTimeoutInMs == 0)
			{
				StopIrSupervisorTimer();
				return;
			}
			irSupervisorTimer.Change(irSupervisorTimeoutInMs, Timeout.Infinite);
		}

		/// <summary>
		/// Disarms the timer without disposing it, so it can be armed again for the next request.
		/// </summary>
		private void StopIrSupervisorTimer()
		{
			if (irSupervisorTimer == null)
			{
				return;
			}
			irSupervisorTimer.Change(Timeout.Infinite, Timeout.Infinite);
		}

		private void DestroyIrSupervisorTimer()
		{
			if (irSupervisorTimer == null)
			{
				return;
			}
			irSupervisorTimer.Dispose();
			irSupervisorTimer = null;
		}

		#endregion

		#region Monitor Sends

		/// <summary>
		/// forces monitor probe changing
		/// </summary>
		/// <param name="monitorChannelRef">reference to monitor channel (index from 1)</param>
		/// <param name="inputChannelKey">input channel key</param>
		/// <param name="halveTheSend">if "true" halve the corresponding send, else set it to maximum and reset the others</param>
		private void SetMonitorProbe(Int32 monitorChannelRef, Int32 inputChannelKey, Boolean halveTheSend)
		{
			if (AudioDeviceConfiguration == null)
			{
				return;
			}
			if (AudioDeviceConfiguration.AudioDeviceMonitor == null)
			{
				return;
			}
			if (AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels == null
				|| AudioDeviceConfiguration.AudioDeviceMonitor.Probes == null
				|| TestPointCollection == null)
			{
				return;
			}
			// monitorChannelRef is 1-based, so the probe used is Probes[monitorChannelRef - 1].
			if (monitorChannelRef > AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels.Length)
			{
				return;
			}

			// Find test point
			TestPointItem testPoint = null;
			try
			{
				testPoint = TestPointCollection.First(o => o.ContainerRef == Sources[sourceIndex].Key && o.TestPointRef == inputChannelKey);
			}
			catch
			{
				return;
			}
			if (testPoint == null)
			{
				return;
			}
			// A key equal to Sends.Length still passes this check, because the send index is key -
			// 1.
			if (testPoint.Key > AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends.Length)
			{
				return;
			}

			// testPoint.Key equals < 0; n-1 >
			if (testPoint.Key == 0)
			{
				// All send to 0
				for (int m = 0; m < AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends.Length; m++)
				{
					AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends[m] = 0f;
				}
			}
			else
			{
				// For example, with four sends and key 3, the sends become 0, 0, 100, 0, and a
				// later halving call gives 0, 0, 50, 0.
				for (int m = 0; m < AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends.Length; m++)
				{
					//  select the corresponding monitor probe
					if ((testPoint.Key - 1) == m)
					{
						// level the probe @50%
						if (halveTheSend)
						{
							AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends[m] = AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends[m] / 2;
						}// force the probe @max, for a second send
						else
						{
							AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends[m] = 100f;
						}
					}
					else
					{
						AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends[m] = 0f; // otherwise, reset the probe
					}
				}
			}

			if (AudioDeviceConfiguration.AudioDeviceMonitor.Probes != null && LinkProtocol != null)
			{
				// The probe's whole send array is uploaded in one call.
				LinkProtocol.SetAudioDeviceMonitorProbe((byte)monitorChannelRef, (byte)AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends.Length, AudioDeviceConfiguration.AudioDeviceMonitor.Probes[monitorChannelRef - 1].Sends);
			}
		}

		/// <summary>
		/// Zeros every send of each monitor channel's probe and uploads it under that channel's
		/// MonitorChannelRef. Probes is indexed by channel position, so it must have at least as
		/// many entries as MonitorChannels.
		/// </summary>
		private void ResetMonitorProbes()
		{
			if (AudioDeviceConfiguration != null
				&& AudioDeviceConfiguration.AudioDeviceMonitor != null
				&& AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels != null
				&& AudioDeviceConfiguration.AudioDeviceMonitor.Probes != null)
			{
				for (int chM = 0; chM < AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels.Length; chM++)
				{
					for (int m = 0; m < AudioDeviceConfiguration.AudioDeviceMonitor.Probes[chM].Sends.Length; m++)
					{
						AudioDeviceConfiguration.AudioDeviceMonitor.Probes[chM].Sends[m] = 0f;
					}
					if (AudioDeviceConfiguration.AudioDeviceMonitor.Probes != null && LinkProtocol != null)
					{
						LinkProtocol.SetAudioDeviceMonitorProbe(
							AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels[chM].MonitorChannelRef,
							(Byte)AudioDeviceConfiguration.AudioDeviceMonitor.Probes[chM].Sends.Length,
							AudioDeviceConfiguration.AudioDeviceMonitor.Probes[chM].Sends
						);
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the list for the current source. Entry 0 is a placeholder; then each test point
		/// of this source whose channel is enabled gets key k, where k counts every test point
		/// visited, matched or not. For example, if the source's channels sit at positions 2 and 4
		/// of TestPoints, their keys are 3 and 5. Each matching TestPointRef is expected to be the
		/// key of one of the source's channels.
		/// </summary>
		private void InitializeTestPointCollection()
		{
			if (AudioDeviceConfiguration == null || Sources == null)
			{
				return;
			}
			if (AudioDeviceConfiguration.AudioDeviceMonitor == null)
			{
				return;
			}
			if (sourceIndex >= Sources.Length)
			{
				return;
			}

			TestPointCollection = new ObservableCollection<TestPointItem>();
			byte k = 0;
			TestPointCollection.Add(new TestPointItem(k, 0, 0, CultureManager.GetString(this.LanguagePack, "5.3"), 0));
			foreach (CAudioDeviceMonitorTestPoint testPoint in AudioDeviceConfiguration.AudioDeviceMonitor.TestPoints)
			{
				k++;
				// Dac Source index
				if (testPoint.ContainerRef != 0
					&& testPoint.ContainerRef == Sources[sourceIndex].Key)
				{
					CInputChannel inCh = (CInputChannel)Sources[sourceIndex].InputChannels.First(o => o.Key == testPoint.TestPointRef);
					if (inCh != null
						&& inCh.IsEnabled != 0
						&& inCh.IsEnabled != 254)
					{
						TestPointCollection.Add(new TestPointItem(k, Sources[sourceIndex].Key, inCh.Key, inCh.Tag, (byte)1));
					}
				}
			}
		}
		#endregion

		#region Graph

		/// <summary>
		/// Clears the graph and rebuilds the scales, one plot per monitor channel, two hidden sum
		/// plots and the grid; plots must already be sized to the monitor channel count.
		/// </summary>
		private void InitGraph(bool rightPhaseScale)
		{
			if (graph == null || AudioDeviceConfiguration.AudioDeviceMonitor == null)
			{
				return;
			}

			graph.ClearBottomScalesHorizontal();
			graph.ClearLeftScalesVertical();
			graph.ClearRightScalesVertical();
			graph.ClearPlots();

			// Bottom and left scales
			scaleHorizontal = new ScaleHorizontalRuler() as ScaleHorizontalRuler;
			scaleHorizontal.IsLogarithmic = true;
			scaleHorizontal.Minimum = MONITOR_MIN_FREQUENCY;
			scaleHorizontal.Maximum = MONITOR_MAX_FREQUENCY;
			scaleHorizontal.Foreground = textureFullTone;
			scaleHorizontal.Background = Brushes.Transparent;

			scaleVertical = new ScaleVerticalRuler() as ScaleVerticalRuler;
			scaleVertical.IsLogarithmic = false;
			scaleVertical.Minimum = MONITOR_MIN_DB;
			scaleVertical.Maximum = MONITOR_MAX_DB;
			scaleVertical.Foreground = textureFullTone;
			scaleVertical.Background = Brushes.Transparent;

			graph.AddBottomScaleHorizontal(scaleHorizontal);
			graph.AddLeftScaleVertical(scaleVertical);

			if (rightPhaseScale)
			{
				scaleVertical = new ScaleVerticalRuler() as ScaleVerticalRuler;
				scaleVertical.IsLogarithmic = false;
				scaleVertical.Minimum = MONITOR_MIN_PHASE;
				scaleVertical.Maximum = MONITOR_MAX_PHASE;
				scaleVertical.Foreground = textureFullTone;
				scaleVertical.Background = Brushes.Transparent;
				graph.AddRightScaleVertical(scaleVertical);
			}

			// A plot for each monitor channel
			for (int i = 0; i < AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels.Length; i++)
			{
				plots[i] = new PlotLines() as PlotLines;
				// Plot colour follows the monitor channel's reference, and plot 0, which holds
				// each channel's first measurement, is dashed.
				plots[i].BorderBrush = PaintHelper.PaintToSolidBrush(PaintHelper.MonitorProbeIndexToPaint(AudioDeviceConfiguration.AudioDeviceMonitor.MonitorChannels[i].MonitorChannelRef));
				plots[i].BorderThickness = 1.5;
				plots[i].ScaleMode = ScaleModes.LogX;

				// Input channel one in dash style
				if (i == 0)
				{
					plots[i].PlotDashStyle = DashStyles.Dash;
				}

				graph.AddPlot(plots[i]);
			}

			sumMagnitudePlot = new PlotLines() as PlotLines;
			sumMagnitudePlot.BorderThickness = 2.0;
			sumMagnitudePlot.FillBrush = new SolidColorBrush() { Color = Colors.White, Opacity = 0.2 };
			sumMagnitudePlot.ScaleMode = ScaleModes.LogX;
			sumMagnitudePlot.Visibility = Visibility.Hidden;

			sumPhasePlot = new PlotLines() as PlotLines;
			sumPhasePlot.BorderThickness = 2.0;
			sumPhasePlot.FillBrush = new SolidColorBrush() { Color = Colors.White, Opacity = 0.2 };
			sumPhasePlot.ScaleMode = ScaleModes.LogX;
			sumPhasePlot.PlotDashStyle = DashStyles.Dash;
			sumPhasePlot.Visibility = Visibility.Hidden;

			graph.AddPlot(sumMagnitudePlot);
			graph.AddPlot(sumPhasePlot);

			graphGrid = new GraphGrid() as GraphGrid;
			graphGrid.Foreground = textureFullTone;
			graphGrid.Background = Brushes.Transparent;
			graphGrid.ScaleTypeX = GraphGridScaleType.Logarithmic;
			graphGrid.ScaleTypeY = GraphGridScaleType.Linear;
			graphGrid.MinValueX = MONITOR_MIN_FREQUENCY;
			graphGrid.MaxValueX = MONITOR_MAX_FREQUENCY;
			graphGrid.MinValueY = MONITOR_MIN_DB;
			graphGrid.MaxValueY = MONITOR_MAX_DB;

			graph.AddGrid(graphGrid);
		}

		/// <summary>
		/// Switches a channel row between its result text and its progress bar. Processed shows the
		/// text for key 5.1.6. Neither processed nor sectioning shows the text for 5.1.5.
		/// Sectioning shows the bar at (currentSectionIndex + 1) / sectionsCount, capped at 100%;
		/// e.g. section 2 of 8 gives 37.5. Nothing happens if either control is missing or both
		/// flags are true.
		/// </summary>
		void UpdateDeEqResultText(byte channelKey, double errorValue, bool channelProcessed, bool sectionProcessing, int sectionsCount, int currentSectionIndex)
		{
			TextBlock deEqResultText = FindChild<TextBlock>(ContentGrid, "deEqResultText" + channelKey.ToString());
			ProgressBar progressBar = FindChild<ProgressBar>(ContentGrid, "progressBar" + channelKey.ToString());

			if (deEqResultText != null && progressBar != null)
			{
				if (channelProcessed && (!sectionProcessing))
				{
					deEqResultText.Text = CultureManager.GetString(this.LanguagePack, "5.1.6");
					deEqResultText.Visibility = Visibility.Visible;
					progressBar.Visibility = Visibility.Collapsed;
				}
				else if ((!channelProcessed) && (!sectionProcessing))
				{
					deEqResultText.Text = CultureManager.GetString(this.LanguagePack, "5.1.5");
					deEqResultText.Visibility = Visibility.Visible;
					progressBar.Visibility = Visibility.Collapsed;
				}
				else if ((!channelProcessed) && sectionProcessing)
				{
					currentSectionIndex = (currentSectionIndex + 1) > sectionsCount ? sectionsCount : (currentSectionIndex + 1);
					double prog = ((double)currentSectionIndex / (double)sectionsCount) * 100.0;
					deEqResultText.Visibility = Visibility.Collapsed;
					progressBar.Visibility = Visibility.Visible;
					progressBar.Value = prog;
				}
			}
		}

		/// <summary>
		/// Collapses the result text of every enabled channel of the current source; the progress
		/// bars are left as they are.
		/// </summary>
		void HideAllResultTexts()
		{
			if (Sources != null && sourceIndex < Sources.Length)
			{
				for (int c = 0; c < Sources[sourceIndex].InputChannels.Length; c++)
				{
					if (Sources[sourceIndex].InputChannels[c].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED
						&& Sources[sourceIndex].InputChannels[c].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED)
					{
						TextBlock deEqResultText = FindChild<TextBlock>(ContentGrid, "deEqResultText" + Sources[sourceIndex].InputChannels[c].Key.ToString());

						if (deEqResultText != null)
						{
							deEqResultText.Visibility = Visibility.Collapsed;
						}
					}
				}
			}
		}

		#endregion

		#region Cursor

		/// <summary>
		/// Both the Windows Forms and the WPF cursors are set through the dispatcher, so these
		/// helpers can be called from the timer thread. Mouse.OverrideCursor applies to the whole
		/// application until it is changed.
		/// </summary>
		private void SetCursorArrow()
		{
			this.Dispatcher.Invoke(() =>
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
				Mouse.OverrideCursor = Cursors.Arrow;
			}, DispatcherPriority.Normal);
		}

		private void SetCursorWait()
		{
			this.Dispatcher.Invoke(() =>
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				Mouse.OverrideCursor = Cursors.Wait;
			}, DispatcherPriority.Normal);
		}

		#endregion

		/// <summary>
		/// Depth-first search of the visual tree for an element of type T whose Name starts with
		/// childName; an empty name returns the first T found. The descendants of a T whose name
		/// does not match are not searched. Because of the prefix test, "progressBar1" also matches
		/// "progressBar12" if that element comes first.
		/// </summary>
		public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
		{
			if (parent == null)
			{
				return null;
			}

			T foundChild = null;

			int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < childrenCount; i++)
			{
				var child = VisualTreeHelper.GetChild(parent, i);

				T childType = child as T;
				if (childType == null)
				{
					foundChild = FindChild<T>(child, childName);
					if (foundChild != null) break;
				}
				else if (!string.IsNullOrEmpty(childName))
				{
					var frameworkElement = child as FrameworkElement;
					if (frameworkElement != null && frameworkElement.Name.StartsWith(childName))
					{
						foundChild = (T)child;
						break;
					}
				}
				else
				{
					foundChild = (T)child;
					break;
				}
			}
			return foundChild;
		}

    }
}
