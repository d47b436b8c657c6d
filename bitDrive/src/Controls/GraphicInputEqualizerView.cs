/*
 * Shows an input equalizer as a row of gain controls, one per section, that scrolls sideways, and
 * reports gain edits to its owner. Setting InputEqualizer stores a clone in prevEqualizer and
 * rebuilds the row. OnApplyTemplate also rebuilds once the host grid exists, so the two can happen
 * in either order. Each cluster's Tag holds its section index, and the focus and gain handlers use
 * it to find the section. A gain change recomputes that section's response and the total response,
 * raises DataChanged with the stored and the live section, moves the stored copy forward and runs
 * SectionChangedCommand.
 */
using CommandRequest;
using DataInterfaces;
using DataModels;
using Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

#nullable disable
namespace Controls;

public class GraphicInputEqualizerView : Control, IDestroyer, INotifyDataChanged
{
  public static readonly DependencyProperty TitleProperty;
  public static readonly DependencyProperty InputEqualizerProperty;
  public static readonly DependencyProperty SelectedSectionProperty;
  /// <summary>
  /// Copy taken when InputEqualizer is set. For each section it keeps the state last reported
  /// through DataChanged, so the event can pass the previous and the current section.
  /// </summary>
  private CInputEqualizer prevEqualizer;
  /// <summary>
  /// Host for the generated ScrollViewer. It is null until OnApplyTemplate finds it, and
  /// DrawControl does nothing while it is null.
  /// </summary>
  private Grid PART_ContentGrid;
  /// <summary>
  /// Gain slider inside the most recently selected cluster, found by name in that cluster's visual
  /// tree. Its ColorFilter marks the current section.
  /// </summary>
  private GainSlider PART_GainSlider;

  public string Title
  {
    get => (string) this.GetValue(GraphicInputEqualizerView.TitleProperty);
    set => this.SetValue(GraphicInputEqualizerView.TitleProperty, (object) value);
  }

  public CInputEqualizer InputEqualizer
  {
    get => (CInputEqualizer) this.GetValue(GraphicInputEqualizerView.InputEqualizerProperty);
    set => this.SetValue(GraphicInputEqualizerView.InputEqualizerProperty, (object) value);
  }

  private static void OnInputEqualizerChanged(
    DependencyObject d,
    DependencyPropertyChangedEventArgs e)
  {
    GraphicInputEqualizerView inputEqualizerView = d as GraphicInputEqualizerView;
    (d as GraphicInputEqualizerView).prevEqualizer = (CInputEqualizer) (d as GraphicInputEqualizerView).InputEqualizer?.Clone();
    inputEqualizerView.DrawControl();
  }

  public DataInterfaces.BiquadSection SelectedSection
  {
    get
    {
      return (DataInterfaces.BiquadSection) this.GetValue(GraphicInputEqualizerView.SelectedSectionProperty);
    }
    // Only this control's focus handlers change the selection. Null means no cluster is selected.
    private set
    {
      this.SetValue(GraphicInputEqualizerView.SelectedSectionProperty, (object) value);
    }
  }

  private static void OnSelectedSectionChanged(
    DependencyObject d,
    DependencyPropertyChangedEventArgs e)
  {
  }

  /// <summary>
  /// Optional. When it is set and CanExecute(null) is true, it gets a one-section argument after
  /// every gain change.
  /// </summary>
  public RelayCommand<CommandArgsInputEqualizerSection> SectionChangedCommand { get; set; }

  public event DataChangedEventHandler DataChanged;

  /// <summary>
  /// Raised after a cluster is selected by focus or mouse wheel, once SelectedSection and the
  /// highlight are updated.
  /// </summary>
  public event EventHandler CurrentSectionChanged;

  static GraphicInputEqualizerView()
  {
    GraphicInputEqualizerView.TitleProperty = DependencyProperty.Register(nameof (Title), typeof (string), typeof (GraphicInputEqualizerView), (PropertyMetadata) new FrameworkPropertyMetadata((object) string.Empty));
    // Only InputEqualizer and SelectedSection have change callbacks, so changing Title never
    // redraws.
    GraphicInputEqualizerView.InputEqualizerProperty = DependencyProperty.Register(nameof (InputEqualizer), typeof (CInputEqualizer), typeof (GraphicInputEqualizerView), (PropertyMetadata) new FrameworkPropertyMetadata(new PropertyChangedCallback(GraphicInputEqualizerView.OnInputEqualizerChanged)));
    GraphicInputEqualizerView.SelectedSectionProperty = DependencyProperty.Register(nameof (SelectedSection), typeof (DataInterfaces.BiquadSection), typeof (GraphicInputEqualizerView), (PropertyMetadata) new FrameworkPropertyMetadata(new PropertyChangedCallback(GraphicInputEqualizerView.OnSelectedSectionChanged)));
    FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (GraphicInputEqualizerView), (PropertyMetadata) new FrameworkPropertyMetadata((object) typeof (GraphicInputEqualizerView)));
  }

  /// <summary>
  /// Assigning null runs OnInputEqualizerChanged, which leaves prevEqualizer null. DrawControl then
  /// returns at once because the template is not applied yet.
  /// </summary>
  public GraphicInputEqualizerView() => this.InputEqualizer = (CInputEqualizer) null;

  public override void OnApplyTemplate()
  {
    base.OnApplyTemplate();
    // If the template has no such part, the cast leaves the field null and DrawControl stays a
    // no-op.
    this.PART_ContentGrid = this.Template.FindName("PART_ContentGrid", (FrameworkElement) this) as Grid;
    this.DrawControl();
  }

  /// <summary>
  /// Rebuilds the view from scratch: one Auto column per section, a trailing star column, and a
  /// thin centred rectangle across all of them as a zero line behind the clusters. For 5 sections
  /// that is 6 columns, and the rectangle spans 6.
  /// </summary>
  private void DrawControl()
  {
    if (this.PART_ContentGrid == null)
      return;
    // The host is cleared before the null check, so removing the equalizer empties the view.
    this.PART_ContentGrid.Children.Clear();
    if (this.InputEqualizer == null)
      return;
    ScrollViewer scrollViewer = new ScrollViewer()
    {
      HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
      VerticalScrollBarVisibility = ScrollBarVisibility.Disabled
    };
    Grid grid = new Grid();
    Rectangle rectangle = new Rectangle()
    {
      Margin = new Thickness(30.0, 0.0, 30.0, 0.0),
      Height = 0.1,
      Fill = ((Brush) this.FindResource((object) "Qualenia.White.Foreground")),
      VerticalAlignment = VerticalAlignment.Center
    };
    // The rectangle is added first, so it draws beneath the clusters that share its cells.
    grid.Children.Add((UIElement) rectangle);
    for (int index = 0; index < this.InputEqualizer.Sections.Length; ++index)
    {
      grid.ColumnDefinitions.Add(new ColumnDefinition()
      {
        Width = GridLength.Auto
      });
      // Tag holds the section index as a boxed int. The handlers cast it back with (int), so it
      // must stay an int.
      GraphicSectionCluster element = new GraphicSectionCluster()
      {
        Tag = (object) index,
        Width = 40.0,
        Height = (double.NaN),
        Margin = new Thickness(20.0, 2.0, 2.0, 2.0),
        Foreground = this.Foreground,
        FontFamily = this.FontFamily,
        FontSize = 12.0,
        Style = (Style) this.TryFindResource((object) "Qualenia.GraphicSectionClusterStyle")
      };
      // Applies the cluster's template now, before the section is assigned and before the cluster
      // joins the visual tree.
      element.ApplyTemplate();
      element.Section = this.InputEqualizer.Sections[index];
      // Gain edits go to OnSection_ValuesChanged. This is the subscription Destroyer removes.
      element.GainChanged += new NumericTextBox.NumericValueChangedEventHandler(this.OnSection_ValuesChanged);
      element.GotFocus += new RoutedEventHandler(this.OnSection_GotFocus);
      element.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(this.OnSection_GotFocus);
      // A mouse wheel over a cluster also selects it, and the handler then moves keyboard focus to
      // the cluster's gain slider.
      element.MouseWheel += new MouseWheelEventHandler(this.OnSection_GotFocus);
      element.LostFocus += new RoutedEventHandler(this.OnSection_LostFocus);
      element.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.OnSection_LostFocus);
      Grid.SetColumn((UIElement) element, index);
      grid.Children.Add((UIElement) element);
    }
    // The star column takes the leftover width, so the clusters stay packed to the left.
    grid.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = new GridLength(1.0, GridUnitType.Star)
    });
    Grid.SetColumn((UIElement) rectangle, 0);
    // Spans every section column plus the trailing star column.
    Grid.SetColumnSpan((UIElement) rectangle, this.InputEqualizer.Sections.Length + 1);
    scrollViewer.Content = (object) grid;
    this.PART_ContentGrid.Children.Add((UIElement) scrollViewer);
  }

  /// <summary>
  /// Shared by GotFocus, GotKeyboardFocus and MouseWheel. It selects the section named by the
  /// sender's Tag, moves the highlight to that cluster's slider and raises CurrentSectionChanged.
  /// </summary>
  private void OnSection_GotFocus(object sender, RoutedEventArgs e)
  {
    GraphicSectionCluster graphicSectionCluster = sender as GraphicSectionCluster;
    if (graphicSectionCluster == null)
      return;
    int tag = (int) graphicSectionCluster.Tag;
    if (tag < 0)
      return;
    // Clears the previous slider's highlight before the field is replaced below.
    if (this.PART_GainSlider != null)
      this.PART_GainSlider.ColorFilter = (SolidColorBrush) Brushes.Transparent;
    this.SelectedSection = this.InputEqualizer.Sections[tag];
    // If more than one descendant has this name, the last one found is kept.
    foreach (GainSlider child in GraphicInputEqualizerView.FindVisualChildren<GainSlider>((DependencyObject) graphicSectionCluster))
    {
      if (child.Name == "PART_GainSlider")
      {
        this.PART_GainSlider = child;
        // On a wheel event, focusing the slider may raise GotKeyboardFocus, which enters this
        // handler again for the same cluster.
        if (e.RoutedEvent.Name == "MouseWheel")
          Keyboard.Focus((IInputElement) child);
      }
    }
    if (this.PART_GainSlider != null)
      this.PART_GainSlider.ColorFilter = (SolidColorBrush) this.Foreground;
    EventHandler currentSectionChanged = this.CurrentSectionChanged;
    if (currentSectionChanged == null)
      return;
    currentSectionChanged((object) this, new EventArgs());
  }

  /// <summary>
  /// Removes the highlight and clears SelectedSection. The slider reference is kept, and nothing
  /// happens if no slider was ever found.
  /// </summary>
  private void OnSection_LostFocus(object sender, RoutedEventArgs e)
  {
    if (this.PART_GainSlider == null)
      return;
    this.PART_GainSlider.ColorFilter = (SolidColorBrush) Brushes.Transparent;
    this.SelectedSection = (DataInterfaces.BiquadSection) null;
  }

  /// <summary>
  /// Depth-first, pre-order walk below depObj (depObj itself excluded) that yields every descendant
  /// of type T. It is lazy, so the tree is read while the caller iterates.
  /// </summary>
  private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
  {
    if (depObj != null)
    {
      for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
        if (child != null && child is T)
          yield return (T) child;
        foreach (T childOfChild in GraphicInputEqualizerView.FindVisualChildren<T>(child))
          yield return childOfChild;
      }
    }
  }

  /// <summary>
  /// The value argument is not used. The section is recomputed from its own state, then the
  /// equalizer's total response is evaluated.
  /// </summary>
  private void OnSection_ValuesChanged(object sender, double value)
  {
    GraphicSectionCluster graphicSectionCluster = sender as GraphicSectionCluster;
    if (graphicSectionCluster == null)
      return;
    int tag = (int) graphicSectionCluster.Tag;
    if (tag < 0)
      return;
    this.InputEqualizer.Sections[tag].Synthesis();
    this.InputEqualizer.Sections[tag].EvaluateFrequencyResponse();
    this.InputEqualizer.EvaluateTotalFrequencyResponse();
    // Passes the stored section (as last reported) and the live one, then copies the live state
    // into the stored copy, so the next event reports the change from this one.
    this.DataChanged((object) this, new DataChangedEventArgs(this.prevEqualizer.Sections[tag], this.InputEqualizer.Sections[tag]));
    this.prevEqualizer.Sections[tag].CopyFrom(this.InputEqualizer.Sections[tag]);
    if (this.SectionChangedCommand == null)
      return;
    // The command argument carries the equalizer's source and channel references and only the
    // changed section, in a one-element array.
    CommandArgsInputEqualizerSection equalizerSection = new CommandArgsInputEqualizerSection();
    equalizerSection.SourceRef = this.InputEqualizer.SourceRef;
    equalizerSection.InputChannelRef = this.InputEqualizer.InputChannelRef;
    equalizerSection.Sections = new DataInterfaces.BiquadSection[1]
    {
      this.InputEqualizer.Sections[tag]
    };
    if (!this.SectionChangedCommand.CanExecute(null))
      return;
    this.SectionChangedCommand.Execute(equalizerSection);
  }

  /// <summary>
  /// Finds the generated ScrollViewer and its grid and detaches the GainChanged handler from every
  /// cluster. It returns quietly if the view was never built.
  /// </summary>
  public void Destroyer()
  {
    if (this.PART_ContentGrid == null)
      return;
    List<ScrollViewer> list = this.PART_ContentGrid.Children.OfType<ScrollViewer>().ToList<ScrollViewer>();
    if (list.Count <= 0)
      return;
    ScrollViewer scrollViewer = list[0];
    Grid content;
    if (scrollViewer == null || (content = scrollViewer.Content as Grid) == null)
      return;
    foreach (GraphicSectionCluster child in content.Children.OfType<GraphicSectionCluster>().ToList<GraphicSectionCluster>())
      child.GainChanged -= new NumericTextBox.NumericValueChangedEventHandler(this.OnSection_ValuesChanged);
  }
}
