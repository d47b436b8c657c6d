/*
 * Plots a user tuning's combined magnitude response, in dB, on a log-frequency graph inside the
 * template Graph. DrawControl clears the graph, adds a fresh plot and grid, and builds the
 * frequency grid wpoints from the graph's width. If a tuning is set, it stores the sampling code
 * and wpoints on the tuning, has every section and then the tuning evaluate their responses, and
 * writes the dB values into the plot. It runs when UserTuning changes, when the template is
 * applied and when the graph loads, because the number of points depends on the graph's
 * ActualWidth.
 */
using bitComposer;
using DataModels;
using GraphTools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#nullable disable
namespace Controls;

[TemplatePart(Name = "PART_Graph", Type = typeof (Graph))]
internal class UserTuningToolTip : Control
{
  public static readonly DependencyProperty UserTuningProperty;
  public static readonly DependencyProperty SamplingFrequencyProperty;
  /// <summary>
  /// Point count. EvaluateWPoints replaces it with half the graph's width in pixels, rounded,
  /// before it is used.
  /// </summary>
  private uint frequency_response_length = 512;
  private PlotLines userTuningPlot;
  private GraphGrid graphGrid;
  private Graph PART_Graph;
  /// <summary>
  /// Angular frequencies in radians per sample (2π·f/fs), log-spaced from MIN_FREQUENCY to
  /// MAX_FREQUENCY. The tuning evaluates its response on this grid, and the plot turns the same
  /// values back into Hz.
  /// </summary>
  private double[] wpoints;

  public CUserTuning UserTuning
  {
    get => (CUserTuning) this.GetValue(UserTuningProperty);
    set => this.SetValue(UserTuningProperty, (object) value);
  }

  private static void OnUserTuningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
  {
    (d as UserTuningToolTip).DrawControl();
  }

  /// <summary>
  /// A byte code, not Hz; CDevice.GetSamplingFrequencyHz converts it. No change callback is
  /// registered, so setting it does not redraw.
  /// </summary>
  public byte SamplingFrequency
  {
    get => (byte) this.GetValue(UserTuningToolTip.SamplingFrequencyProperty);
    set => this.SetValue(UserTuningToolTip.SamplingFrequencyProperty, (object) value);
  }

  static UserTuningToolTip()
  {
    UserTuningToolTip.UserTuningProperty = DependencyProperty.Register(nameof (UserTuning), typeof (CUserTuning), typeof (UserTuningToolTip), (PropertyMetadata) new FrameworkPropertyMetadata(new PropertyChangedCallback(UserTuningToolTip.OnUserTuningChanged)));
    UserTuningToolTip.SamplingFrequencyProperty = DependencyProperty.Register(nameof (SamplingFrequency), typeof (byte), typeof (UserTuningToolTip), (PropertyMetadata) new FrameworkPropertyMetadata());
    FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (UserTuningToolTip), (PropertyMetadata) new FrameworkPropertyMetadata((object) typeof (UserTuningToolTip)));
  }

  public override void OnApplyTemplate()
  {
    base.OnApplyTemplate();
    this.PART_Graph = this.Template.FindName("PART_Graph", (FrameworkElement) this) as Graph;
    if (this.PART_Graph != null)
      this.PART_Graph.Loaded += (RoutedEventHandler) ((ls, le) => this.Refresh());
    this.DrawControl();
  }

  public void Refresh() => this.DrawControl();

  /// <summary>
  /// The plot and grid are recreated on every call. EvaluateWPoints must run before SetWPoints,
  /// which hands wpoints to the tuning. Without a tuning, only the empty grid and plot are shown.
  /// </summary>
  private void DrawControl()
  {
    if (this.PART_Graph == null)
      return;
    this.PART_Graph.ClearTopScalesHorizontal();
    this.PART_Graph.ClearBottomScalesHorizontal();
    this.PART_Graph.ClearLeftScalesVertical();
    this.PART_Graph.ClearPlots();
    this.userTuningPlot = new PlotLines()
    {
      BorderBrush = ((Brush) this.FindResource((object) "Qualenia.LightGray.Foreground")),
      BorderThickness = 1.0,
      ScaleMode = ScaleModes.LogX,
      Visibility = Visibility.Visible
    };
    this.userTuningPlot.DataCollection.Clear();
    this.EvaluateWPoints();
    this.graphGrid = new GraphGrid()
    {
      Foreground = ((Brush) this.FindResource((object) "Qualenia.Dialog.Background")),
      Background = Brushes.Transparent,
      ThicknessGrid = 0.5,
      ScaleTypeX = GraphGridScaleType.Logarithmic,
      ScaleTypeY = GraphGridScaleType.Linear,
      MinValueX = MainWindow.MIN_FREQUENCY,
      MaxValueX = MainWindow.MAX_FREQUENCY,
      MinValueY = MainWindow.MIN_DB,
      MaxValueY = MainWindow.MAX_DB
    };
    this.PART_Graph.AddPlot(this.userTuningPlot);
    this.PART_Graph.AddGrid(this.graphGrid);
    if (this.UserTuning == null)
      return;
    // The sampling code goes onto the tuning before its response is evaluated against wpoints,
    // which were built for the same rate.
    this.UserTuning.SamplingFrequency = this.SamplingFrequency;
    this.SetWPoints();
  }

  private void EvaluateWPoints()
  {
    if (this.userTuningPlot == null)
      return;
    // Example: a 400-pixel-wide graph gives 200 points. Before layout the width is 0, which gives
    // an empty array, and the return below leaves the plot with no points.
    this.frequency_response_length = (uint) Math.Round(this.PART_Graph.ActualWidth / 2.0);
    this.wpoints = new double[(int) this.frequency_response_length];
    if (this.wpoints.Length == 0)
      return;
    // decadeStep is the step in decades between points. For example, a 20 to 20000 Hz range over 200
    // points steps 3 / 199 ≈ 0.0151 decades.
    double decadeStep = (Math.Log10((double) MainWindow.MAX_FREQUENCY) - Math.Log10((double) MainWindow.MIN_FREQUENCY)) / (double) (this.frequency_response_length - 1U);
    for (uint index = 0; (long) index < (long) this.frequency_response_length; ++index)
      this.wpoints[(int) index] = 2.0 * Math.PI * (MainWindow.MIN_FREQUENCY * Math.Pow(10.0, decadeStep * (double) index)) / (double) CDevice.GetSamplingFrequencyHz(this.SamplingFrequency);
    // ω/π·fs/2 equals ω·fs/(2π), which turns the first and last grid values back into Hz for the
    // data window.
    double minFrequency = this.wpoints[0] / Math.PI * (double) CDevice.GetSamplingFrequencyHz(this.SamplingFrequency) / 2.0;
    double maxFrequency = this.wpoints[this.wpoints.Length - 1] / Math.PI * (double) CDevice.GetSamplingFrequencyHz(this.SamplingFrequency) / 2.0;
    double minDb = MainWindow.MIN_DB;
    double maxDb = MainWindow.MAX_DB;
    // The view covers the grid's frequency range in x and MIN_DB to MAX_DB in y.
    this.userTuningPlot.DataView = new DataRect(minFrequency, minDb, maxFrequency - minFrequency, maxDb - minDb);
    this.userTuningPlot.DataCollection.Clear();
    // Adds placeholder points at 0 dB with their final x values, so DrawGraph can replace them by
    // index.
    for (int index = 0; index < this.wpoints.Length; ++index)
    {
      double x = this.wpoints[index] / Math.PI * (double) CDevice.GetSamplingFrequencyHz(this.SamplingFrequency) / 2.0;
      this.userTuningPlot.DataCollection.Add(new Point(x, 0.0));
    }
  }

  private void SetWPoints()
  {
    // Gives the grid to the tuning, then evaluates each section before the combined response.
    this.UserTuning.WPoints = this.wpoints;
    for (int index = 0; index < this.UserTuning.Sections.Length; ++index)
      this.UserTuning.Sections[index].EvaluateFrequencyResponse();
    this.UserTuning.EvaluateFrequencyResponse();
    this.UpdateGraph();
  }

  private void UpdateGraph()
  {
    if (this.UserTuning == null)
      return;
    this.DrawGraph();
  }

  private void DrawGraph()
  {
    // Draws only when the tuning's response has exactly one value per grid point, because points
    // are replaced by index.
    if (this.userTuningPlot == null || this.UserTuning.FrequencyResponse == null || this.wpoints.Length != this.UserTuning.FrequencyResponse.Length)
      return;
    for (int index = 0; index < this.wpoints.Length; ++index)
    {
      // Turns magnitude into dB with 20·log10(|H|). |H| = 2 gives about 6.02 dB, and 0 gives
      // negative infinity.
      double magnitudeDb = 20.0 * Math.Log10(this.UserTuning.FrequencyResponse[index].Magnitude);
      double x = this.wpoints[index] / Math.PI * (double) CDevice.GetSamplingFrequencyHz(this.SamplingFrequency) / 2.0;
      this.userTuningPlot.DataCollection[index] = new Point(x, magnitudeDb);
    }
  }
}
