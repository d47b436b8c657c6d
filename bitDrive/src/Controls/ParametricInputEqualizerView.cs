/*
 * Shows an input equalizer as a row of numbered, selectable biquad sections and edits the chosen
 * one through gain, frequency and Q controls taken from the control template. DrawControl rebuilds
 * the row whenever InputEqualizer changes or the template is applied, then selects section 0 once
 * the content grid is loaded. SelectSection sets indexSelectedSection, clamps the section's values
 * and adapts the dashboard to its filter type. Value edits and filter-type changes take the same
 * path: validate, resynthesize, re-evaluate the responses, raise DataChanged with the before/after
 * pair, then run SectionChangedCommand. The isDataUpdating flag and the prevEqualizer snapshot are
 * shared by all of these steps.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using DataModels;
using DataInterfaces;
using Interfaces;

using bitComposer;
using Controls;
using CommandRequest;
using System.Windows.Threading;

namespace Controls
{
    /// <summary>
    /// Read-only record of a test point: key, container and test point references, display name and
    /// icon code, all set once by the constructor.
    /// </summary>
    public class TestPointItem
    {
        /// <summary>
        /// Icon is stored as a raw byte; this class does not convert it to or from this enum.
        /// </summary>
        public enum IconType { None, InputChannelProbe, OutputChannelProbe, };

        public byte Key { get; private set; }
        public byte ContainerRef { get; private set; }
        public byte TestPointRef { get; private set; }
        public string Name { get; private set; }
        public byte Icon { get; private set; }

        public TestPointItem(byte key, byte containerRef, byte testPointRef, string name, byte iconType)
        {
            Key = key;
            ContainerRef = containerRef;
            TestPointRef = testPointRef;
            Name = name;
            Icon = iconType;
        }
    }

    /// <summary>
    /// Pairs a value of any type with a display name; both are fixed at construction.
    /// </summary>
    public class ValueItem<T>
    {
        public T Value { get; private set; }
        public string Name { get; private set; }

        public ValueItem(T value, string name)
        {
            Value = value;
            Name = name;
        }
    }

    public class ParametricInputEqualizerView : Control, IDestroyer, DataInterfaces.INotifyDataChanged
    {
        #region Class members

        /// <summary>
        /// Template parts found by name in OnApplyTemplate; each stays null when the template has
        /// no element of that name and type.
        /// </summary>
        Grid PART_ContentGrid, PART_DashboardGrid, PART_GainGrid, PART_FrequencyGrid, PART_QGrid;

        FlatKnob PART_FrequencyKnob;
        FlatKnob PART_QKnob;
        NumericTextBox PART_GainText, PART_FrequencyText, PART_QText;

        /// <summary>
        /// True while the view writes section data itself (setting InputEqualizer, selecting a
        /// section, handling a filter-type change), so that OnSection_ValuesChanged ignores the
        /// value changes those writes cause.
        /// </summary>
        bool isDataUpdating;

        /// <summary>
        /// Clone of InputEqualizer taken whenever the property changes. It supplies the "before"
        /// side of DataChanged and is updated one section at a time with CopyFrom after each event.
        /// </summary>
        DataModels.CInputEqualizer prevEqualizer;

        #endregion

        #region Object lifecycle
        /// <summary>
        /// Registers the dependency properties: the four titles default to an empty string, and a
        /// change to InputEqualizer triggers a full rebuild. It also points the default style key
        /// at this type so the theme style is applied.
        /// </summary>
        static ParametricInputEqualizerView()
        {
            TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ParametricInputEqualizerView), new FrameworkPropertyMetadata(string.Empty));
            GainTitleProperty = DependencyProperty.Register("GainTitle", typeof(string), typeof(ParametricInputEqualizerView), new FrameworkPropertyMetadata(string.Empty));
            FrequencyTitleProperty = DependencyProperty.Register("FrequencyTitle", typeof(string), typeof(ParametricInputEqualizerView), new FrameworkPropertyMetadata(string.Empty));
            QTitleProperty = DependencyProperty.Register("QTitle", typeof(string), typeof(ParametricInputEqualizerView), new FrameworkPropertyMetadata(string.Empty));

            InputEqualizerProperty = DependencyProperty.Register("InputEqualizer", typeof(DataModels.CInputEqualizer), typeof(ParametricInputEqualizerView), new FrameworkPropertyMetadata(OnInputEqualizerChanged));
            SelectedSectionProperty = DependencyProperty.Register("SelectedSection", typeof(DataInterfaces.BiquadSection), typeof(ParametricInputEqualizerView), new FrameworkPropertyMetadata(OnSelectedSectionChanged));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(ParametricInputEqualizerView), new FrameworkPropertyMetadata(typeof(ParametricInputEqualizerView)));
        }
        #endregion        

        #region Dependency properties
        public static readonly DependencyProperty TitleProperty;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty GainTitleProperty;

        public string GainTitle
        {
            get { return (string)GetValue(GainTitleProperty); }
            set { SetValue(GainTitleProperty, value); }
        }

        public static readonly DependencyProperty FrequencyTitleProperty;

        public string FrequencyTitle
        {
            get { return (string)GetValue(FrequencyTitleProperty); }
            set { SetValue(FrequencyTitleProperty, value); }
        }

        public static readonly DependencyProperty QTitleProperty;

        public string QTitle
        {
            get { return (string)GetValue(QTitleProperty); }
            set { SetValue(QTitleProperty, value); }
        }

        public static readonly DependencyProperty InputEqualizerProperty;

        public CInputEqualizer InputEqualizer
        {
            get { return (CInputEqualizer)GetValue(InputEqualizerProperty); }
            // Only assignments through this CLR setter raise isDataUpdating; bindings and direct
            // SetValue calls write the property without it.
            set { isDataUpdating = true; SetValue(InputEqualizerProperty, value); isDataUpdating = false; }
        }

        /// <summary>
        /// Takes a fresh snapshot before rebuilding, so the later DataChanged events compare
        /// against the new equalizer. A null equalizer gives a null snapshot, and DrawControl then
        /// only clears the content.
        /// </summary>
        private static void OnInputEqualizerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as ParametricInputEqualizerView;
            {
                (d as ParametricInputEqualizerView).prevEqualizer = (CInputEqualizer)(d as ParametricInputEqualizerView).InputEqualizer?.Clone();
            }
            view.DrawControl();
        }

        public static readonly DependencyProperty SelectedSectionProperty;

        /// <summary>
        /// Set only by SelectSection, to the section at indexSelectedSection.
        /// </summary>
        public BiquadSection SelectedSection
        {
            get { return (BiquadSection)GetValue(SelectedSectionProperty); }
            private set { SetValue(SelectedSectionProperty, value); }
        }

        private static void OnSelectedSectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { }
        #endregion        

        #region Command members
        /// <summary>
        /// Run after each accepted change with the source and channel references and the one
        /// changed section; skipped when null or when CanExecute(null) returns false.
        /// </summary>
        public RelayCommand<CommandArgsInputEqualizerSection> SectionChangedCommand { get; set; }
        #endregion

        #region Events
        /// <summary>
        /// Raised with the section's previous state from prevEqualizer and the live section after
        /// each accepted change.
        /// </summary>
        public event DataChangedEventHandler DataChanged;

        /// <summary>
        /// Raised each time SelectSection marks a section as selected.
        /// </summary>
        public event EventHandler CurrentSectionChanged;
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Index into InputEqualizer.Sections of the selected section; -1 means none. DrawControl
        /// resets it and the value handler refuses to run while it is negative.
        /// </summary>
        private int indexSelectedSection = -1;

        /// <summary>
        /// Starts with no equalizer. Content is built only once both a non-null InputEqualizer and
        /// the template's PART_ContentGrid exist.
        /// </summary>
        public ParametricInputEqualizerView() : base()
        {
            InputEqualizer = null;
        }
        #endregion

        #region Local event handlers
        /// <summary>
        /// Finds the template parts and subscribes only the three numeric text boxes to value
        /// changes; the knobs get ranges and values but no handlers. DrawControl runs at the end
        /// because InputEqualizer may have been set while PART_ContentGrid was still null, when
        /// nothing could be drawn.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_ContentGrid = this.Template.FindName("PART_ContentGrid", this) as Grid;
            PART_DashboardGrid = this.Template.FindName("PART_DashboardGrid", this) as Grid;
            PART_GainGrid = this.Template.FindName("PART_GainGrid", this) as Grid;
            PART_FrequencyGrid = this.Template.FindName("PART_FrequencyGrid", this) as Grid;
            PART_QGrid = this.Template.FindName("PART_QGrid", this) as Grid;

            PART_FrequencyKnob = this.Template.FindName("PART_FrequencyKnob", this) as FlatKnob;

            PART_QKnob = this.Template.FindName("PART_QKnob", this) as FlatKnob;

            PART_GainText = this.Template.FindName("PART_GainText", this) as NumericTextBox;
            if (PART_GainText != null)
                PART_GainText.ValueChanged += OnSection_ValuesChanged;

            PART_FrequencyText = this.Template.FindName("PART_FrequencyText", this) as NumericTextBox;
            if (PART_FrequencyText != null)
                PART_FrequencyText.ValueChanged += OnSection_ValuesChanged;

            PART_QText = this.Template.FindName("PART_QText", this) as NumericTextBox;
            if (PART_QText != null)
                PART_QText.ValueChanged += OnSection_ValuesChanged;

            DrawControl();
        }

        /// <summary>
        /// Decides whether a section may be synthesized and sent. Type 0 always passes. Other types
        /// need a non-zero Q, except type 5, whose Q SetLayout4SelectedSectionType forces to 0.
        /// Frequency must fall in the type's range: type 3 raises the lower bound to
        /// MIN_FREQUENCY_HIGHSHELV, type 2 lowers the upper bound to MAX_FREQUENCY_LOWSHELV, and
        /// the rest use MIN_FREQUENCY..MAX_FREQUENCY. For example, a type 2 section above
        /// MAX_FREQUENCY_LOWSHELV returns false, and the caller drops the change.
        /// </summary>
        private bool IsConsistentData(DataInterfaces.BiquadSection section)
        {
            if (section == null)
                return false;

            if (section.Type != 0)
            {
                if (section.Q == 0 && section.Type != 5)
                    return false;

                if (section.Type == 3)
                {
                    if (section.Frequency < MainWindow.MIN_FREQUENCY_HIGHSHELV ||
                        section.Frequency > MainWindow.MAX_FREQUENCY)
                        return false;
                }
                else if (section.Type == 2)
                {
                    if (section.Frequency < MainWindow.MIN_FREQUENCY ||
                        section.Frequency > MainWindow.MAX_FREQUENCY_LOWSHELV)
                        return false;
                }
                else
                {
                    if (section.Frequency < MainWindow.MIN_FREQUENCY ||
                        section.Frequency > MainWindow.MAX_FREQUENCY)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Hides the gain, frequency and Q grids for type 0 and shows them for any other type;
        /// Hidden keeps their layout space. It indexes with indexSelectedSection, so that index
        /// must be valid.
        /// </summary>
        private void SetLayout()
        {
            if (InputEqualizer.Sections[indexSelectedSection].Type == 0)
            {
                PART_GainGrid.Visibility = PART_FrequencyGrid.Visibility = PART_QGrid.Visibility = Visibility.Hidden;
            }
            else
            {
                PART_GainGrid.Visibility = PART_FrequencyGrid.Visibility = PART_QGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Handles edits from any of the three text boxes. The passed value is not used; the
        /// handler reads the selected section's current fields. It returns early during the view's
        /// own updates, with no equalizer, with no selection, or when IsConsistentData rejects the
        /// section.
        /// </summary>
        private void OnSection_ValuesChanged(object sender, double value)
        {
            if (isDataUpdating || InputEqualizer == null || indexSelectedSection < 0)
                return;

            if (!IsConsistentData(InputEqualizer.Sections[indexSelectedSection]))
                return;

            // The section is synthesized and its own response evaluated before the equalizer's
            // total response is recomputed.
            InputEqualizer.Sections[indexSelectedSection].Synthesis();
            InputEqualizer.Sections[indexSelectedSection].EvaluateFrequencyResponse();
            InputEqualizer.EvaluateTotalFrequencyResponse();

            // The event must be raised before CopyFrom, while prevEqualizer still holds the old
            // values; the copy then makes the current state the baseline for the next change.
            DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevEqualizer.Sections[indexSelectedSection], InputEqualizer.Sections[indexSelectedSection]));
            prevEqualizer.Sections[indexSelectedSection].CopyFrom(InputEqualizer.Sections[indexSelectedSection]);

            if (SectionChangedCommand != null)
            {
                // Sections holds one element: the live section object cast to BiquadSection, not a
                // copy.
                var args = new CommandArgsInputEqualizerSection()
                {
                    SourceRef = InputEqualizer.SourceRef,
                    InputChannelRef = InputEqualizer.InputChannelRef,
                    Sections = new BiquadSection[] { (BiquadSection)InputEqualizer.Sections[indexSelectedSection] }
                };

                if (SectionChangedCommand.CanExecute(null))
                    SectionChangedCommand.Execute(args);
            }
        }

        /// <summary>
        /// Grid built by DrawControl with one auto-width column per section; each column holds a
        /// Border tagged with the section index.
        /// </summary>
        private Grid equalizer_sections_container;

        #region Private constants
        /// <summary>
        /// Q limits per filter type, used by ParseQ both as control ranges and as clamps. The notch
        /// minimum (1.44) is above the shelf maximum (1.41).
        /// </summary>
        private const float MIN_Q_PEAK = 0.5f;
        private const float MAX_Q_PEAK = 16.0f;

        private const float MIN_Q_SHELV = 0.5f;
        private const float MAX_Q_SHELV = 1.41f;

        private const float MIN_Q_NOTCH = 1.44f;
        private const float MAX_Q_NOTCH = 16.0f;

        private const float MIN_Q_ALLPASS = 0.5f;
        private const float MAX_Q_ALLPASS = 16.0f;
        #endregion

        #region Drawer
        /// <summary>
        /// Rebuilds the section row from scratch and clears the selection. For each section i it
        /// adds a column holding a Border tagged i, containing a two-row grid: a radio button
        /// labelled i + 1 above a ParametricSectionCluster bound to Sections[i]. For example, four
        /// sections give columns 0..3 with labels 1..4; the handlers map back to the section
        /// through the 0-based Tag.
        /// </summary>
        private void DrawControl()
        {
            indexSelectedSection = -1;
            if (PART_ContentGrid != null)
            {
                PART_ContentGrid.Children.Clear();

                if (InputEqualizer != null)
                {
                    // Scrolls horizontally only, so a long row of sections does not stretch the
                    // control.
                    var scrollViewer = new ScrollViewer() { Margin = new Thickness(2), HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled };

                    equalizer_sections_container = new Grid() { Margin = new Thickness(4, 0, 4, 0) };

                    for (int i = 0; i < InputEqualizer.Sections.Length; i++)
                    {
                        equalizer_sections_container.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

                        var sectionGrid = new Grid() { Tag = i, Background = Brushes.Transparent };
                        sectionGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        sectionGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                        // The shared GroupName makes checking one section's button uncheck the
                        // others. Brushes and style come from resources and are null when a key is
                        // missing.
                        var sectionRadioButton = new RadioButton() { Tag = i, Content = i + 1, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 0), Padding = new Thickness(0), FontSize = 10, Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"), Background = (Brush)this.TryFindResource("Qualenia.Panels.Background"), BorderBrush = (Brush)this.TryFindResource("Qualenia.Highlighted.Background"), Style= (Style)this.TryFindResource("Qualenia.IndexRadioButtonStyle"), DataContext = this, GroupName = "equalizer_section_radiobutton" };
                        Grid.SetRow(sectionRadioButton, 0);
                        Grid.SetColumn(sectionRadioButton, 0);

                        sectionGrid.Children.Add(sectionRadioButton);

                        // ApplyTemplate builds the cluster's template before Section is assigned;
                        // the cluster's filter-type changes are routed to
                        // EqualizerClusterFilterType_Changed.
                        var cluster = new ParametricSectionCluster() { Tag = i, Width = 48, Height = double.NaN, Margin = new Thickness(4), FontFamily = FontFamily, Foreground = Foreground, FontSize = FontSize, Style = (Style)this.TryFindResource("Qualenia.ParametricSectionClusterStyle"), DataContext = this };
                        cluster.ApplyTemplate();
                        cluster.Section = InputEqualizer.Sections[i];
                        cluster.FilterTypeChanged += EqualizerClusterFilterType_Changed;
                        Grid.SetRow(cluster, 1);
                        Grid.SetColumn(cluster, 0);

                        sectionGrid.Children.Add(cluster);

                        var border = new Border() { Tag = i };
                        border.Child = sectionGrid;
                        // PreviewMouseUp tunnels, so the Border sees a click anywhere in its
                        // column, including on the radio button or the cluster's controls, before
                        // those children handle it.
                        border.PreviewMouseUp += EqualizerSections_MouseUp;
                        Grid.SetRow(border, 0);
                        Grid.SetColumn(border, i);

                        equalizer_sections_container.Children.Add(border);
                    }

                    scrollViewer.Content = equalizer_sections_container;

                    PART_ContentGrid.Children.Add(scrollViewer);

                    // Selects section 0 now if the content grid is loaded, otherwise once it
                    // loads, so indexSelectedSection is valid before any value handler can index
                    // with it.
                    PART_ContentGrid.Loaded -= ContentGrid_Loaded;
                    if (PART_ContentGrid.IsLoaded)
                        SelectSection(0);
                    else
                        PART_ContentGrid.Loaded += ContentGrid_Loaded;
                }
            }
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself so that later reloads of the grid do not reset
        /// the selection to section 0.
        /// </summary>
        private void ContentGrid_Loaded(object sender, RoutedEventArgs e)
        {
            ((Grid)sender).Loaded -= ContentGrid_Loaded;
            SelectSection(0);
        }

        /// <summary>
        /// Walks the Borders that DrawControl built, giving the one tagged index the checked style
        /// and every other one the unchecked style. For the match it checks the radio button,
        /// stores the index and SelectedSection, adapts and clamps for the section type, and raises
        /// CurrentSectionChanged. It expects the content grid to hold the ScrollViewer that
        /// DrawControl added.
        /// </summary>
        private void SelectSection(int index)
        {
            var scrollViewer = PART_ContentGrid.Children.OfType<ScrollViewer>().ToList()[0];
            if (scrollViewer == null)
                return;

            var graphs_grid = scrollViewer.Content as Grid;
            if (graphs_grid == null)
                return;

            var borders = graphs_grid.Children.OfType<Border>().ToList();
            foreach (var b in borders)
            {
                if (index == (int)b.Tag)
                {
                    b.Style = (Style)this.TryFindResource("Qualenia.BorderClusterCheckedParametricEqualizerStyle");

                    var grid = (Grid)b.Child;
                    var radioButton = grid?.Children.OfType<RadioButton>().ToList()[0];
                    if (radioButton != null)
                    {
                        radioButton.IsChecked = true;

                        // Clamping in SetLayout4SelectedSectionType writes to the section, so any
                        // ValueChanged it causes is ignored until the flag is cleared below.
                        isDataUpdating = true;
                        indexSelectedSection = index;
                        SelectedSection = InputEqualizer.Sections[indexSelectedSection] as BiquadSection;
                        SetLayout4SelectedSectionType();

                        CurrentSectionChanged?.Invoke(this, new EventArgs());

                        // Assicuriamoci lo stato del ComboBox nella cluster!
                        var my_cb = FindChild<ComboBox>(b);
                        // my_cb is the first ComboBox found depth-first inside this Border. While
                        // its drop-down is open, the selection is repeated for the same captured
                        // index once it closes; otherwise focus moves to the radio button.
                        if (my_cb.IsDropDownOpen)
                        {
                            my_cb.DropDownClosed += (object sender, EventArgs e) => {
                                Combo_box_DropDownClosed(sender, e, index);
                            };
                        }
                        else
                        {
                            radioButton.Focus();
                        }
                        isDataUpdating = false;
                    }
                }
                else
                {
                    b.Style = (Style)this.TryFindResource("Qualenia.BorderClusterUncheckedParametricEqualizerStyle");
                }
            }
            // If no Border's Tag matched, indexSelectedSection keeps its earlier value, which may
            // be -1 right after DrawControl.
            if (indexSelectedSection >= 0)
                SetLayout();
        }
        /// <summary>
        /// Runs after the cluster's drop-down closes and reselects the captured section index.
        /// </summary>
        private void Combo_box_DropDownClosed(object sender, EventArgs e, int index)
        {
            if (sender is ComboBox)
            {
                ((ComboBox)sender).DropDownClosed -= (object sender2, EventArgs e2) =>
                {
                    Combo_box_DropDownClosed(sender2, e2, index);
                };
                SelectSection(index);
            }
        }

        /// <summary>
        /// Depth-first search that returns parent itself when it is a T, otherwise the first T
        /// found in its visual subtree, or null. ApplyTemplate is called on each FrameworkElement
        /// so templated children exist before they are counted. In a section Border, the radio
        /// button's subtree is searched before the cluster's because it was added to the grid
        /// first.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Confirm parent and its children are valid.
            if (parent == null) return null;

            if (parent is T)
                return parent as T;

            DependencyObject foundChild = null;

            if (parent is FrameworkElement)
                (parent as FrameworkElement).ApplyTemplate();

            // 2. Get the number of children
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childrenCount; i++)
            {
                // 3. Get the child
                var child = VisualTreeHelper.GetChild(parent, i);

                // 4. Recursively drill down the tree
                foundChild = FindChild<T>(child);

                // 5. If the child is found, break so we do not overwrite the found child. 
                if (foundChild != null) break;
            }
            return foundChild as T;
        }

        /// <summary>
        /// Adapts the dashboard and the section's values to its type: type 0 disables the whole
        /// dashboard; types 4 and 6 force Gain to 0 and disable only gain; type 5 forces Gain and Q
        /// to 0 and disables both; any other type enables everything. ParseFrequency and ParseQ
        /// then set control ranges and clamp the values. The forced Q of 0 for type 5 matches the
        /// exemption in IsConsistentData.
        /// </summary>
        private void SetLayout4SelectedSectionType()
        {
            if (InputEqualizer.Sections[indexSelectedSection].Type == 0)    // None
            {
                if (PART_DashboardGrid != null)
                    PART_DashboardGrid.IsEnabled = false;
            }
            else if (InputEqualizer.Sections[indexSelectedSection].Type == 4 || InputEqualizer.Sections[indexSelectedSection].Type == 6) // Notch and AllPass
            {
                InputEqualizer.Sections[indexSelectedSection].Gain = 0;

                if (PART_DashboardGrid != null)
                    PART_DashboardGrid.IsEnabled = true;
                if (PART_GainGrid != null)
                    PART_GainGrid.IsEnabled = false;
                if (PART_QGrid != null)
                    PART_QGrid.IsEnabled = true;
            }
            else if (InputEqualizer.Sections[indexSelectedSection].Type == 5)   // High Pass and Low Pass
            {
                InputEqualizer.Sections[indexSelectedSection].Gain = 0;
                InputEqualizer.Sections[indexSelectedSection].Q = 0;

                if (PART_DashboardGrid != null)
                    PART_DashboardGrid.IsEnabled = true;
                if (PART_GainGrid != null)
                    PART_GainGrid.IsEnabled = false;
                if (PART_QGrid != null)
                    PART_QGrid.IsEnabled = false;
            }
            else
            {
                if (PART_DashboardGrid != null)
                    PART_DashboardGrid.IsEnabled = true;
                if (PART_GainGrid != null)
                    PART_GainGrid.IsEnabled = true;
                if (PART_QGrid != null)
                    PART_QGrid.IsEnabled = true;
            }

            ParseFrequency();
            ParseQ();
        }
        /// <summary>
        /// Sets the frequency knob and text box ranges for the section type and clamps the
        /// section's Frequency to that range. For example, a type 3 section below
        /// MIN_FREQUENCY_HIGHSHELV is raised to it before the knob is given the value. The text box
        /// ranges are set only when the knob exists, and for types other than 2 and 3 the knob
        /// value is not set here.
        /// </summary>
        private void ParseFrequency()
        {
            if (InputEqualizer.Sections[indexSelectedSection].Type == 3)    // High Shelf
            {
                if (InputEqualizer.Sections[indexSelectedSection].Frequency < MainWindow.MIN_FREQUENCY_HIGHSHELV)
                    InputEqualizer.Sections[indexSelectedSection].Frequency = MainWindow.MIN_FREQUENCY_HIGHSHELV;

                if (InputEqualizer.Sections[indexSelectedSection].Frequency > MainWindow.MAX_FREQUENCY)
                    InputEqualizer.Sections[indexSelectedSection].Frequency = MainWindow.MAX_FREQUENCY;

                if (PART_FrequencyKnob != null)
                {
                    var frequencyValue = InputEqualizer.Sections[indexSelectedSection].Frequency;

                    PART_FrequencyKnob.MinValue = MainWindow.MIN_FREQUENCY_HIGHSHELV;
                    PART_FrequencyKnob.MaxValue = MainWindow.MAX_FREQUENCY;

                    PART_FrequencyText.Minimum = MainWindow.MIN_FREQUENCY_HIGHSHELV;
                    PART_FrequencyText.Maximum = MainWindow.MAX_FREQUENCY;

                    PART_FrequencyKnob.Value = (double)frequencyValue;
                }
            }
            else if (InputEqualizer.Sections[indexSelectedSection].Type == 2) // Low Shelf
            {
                if (PART_FrequencyKnob != null)
                {
                    var frequencyValue = InputEqualizer.Sections[indexSelectedSection].Frequency;

                    PART_FrequencyKnob.MinValue = MainWindow.MIN_FREQUENCY;
                    PART_FrequencyKnob.MaxValue = MainWindow.MAX_FREQUENCY_LOWSHELV;

                    PART_FrequencyText.Minimum = MainWindow.MIN_FREQUENCY;
                    PART_FrequencyText.Maximum = MainWindow.MAX_FREQUENCY_LOWSHELV;

                    PART_FrequencyKnob.Value = (double)frequencyValue;
                }

                if (InputEqualizer.Sections[indexSelectedSection].Frequency < MainWindow.MIN_FREQUENCY)
                    InputEqualizer.Sections[indexSelectedSection].Frequency = MainWindow.MIN_FREQUENCY;

                if (InputEqualizer.Sections[indexSelectedSection].Frequency > MainWindow.MAX_FREQUENCY_LOWSHELV)
                    InputEqualizer.Sections[indexSelectedSection].Frequency = MainWindow.MAX_FREQUENCY_LOWSHELV;
            }
            else
            {
                if (PART_FrequencyKnob != null)
                {
                    PART_FrequencyKnob.MinValue = MainWindow.MIN_FREQUENCY;
                    PART_FrequencyKnob.MaxValue = MainWindow.MAX_FREQUENCY;

                    PART_FrequencyText.Minimum = MainWindow.MIN_FREQUENCY;
                    PART_FrequencyText.Maximum = MainWindow.MAX_FREQUENCY;
                }

                if (InputEqualizer.Sections[indexSelectedSection].Frequency < MainWindow.MIN_FREQUENCY)
                    InputEqualizer.Sections[indexSelectedSection].Frequency = MainWindow.MIN_FREQUENCY;

                if (InputEqualizer.Sections[indexSelectedSection].Frequency > MainWindow.MAX_FREQUENCY)
                    InputEqualizer.Sections[indexSelectedSection].Frequency = MainWindow.MAX_FREQUENCY;
            }
        }
        /// <summary>
        /// Sets the Q knob and text box ranges and clamps Q for types 1, 2, 3, 4 and 6; types 0 and
        /// 5 are left untouched, so the Q of 0 forced for type 5 stays 0. For example, a type 4
        /// section with Q 1.0 becomes 1.44, and a type 1 section with Q 20 becomes 16.
        /// </summary>
        private void ParseQ()
        {
            if (InputEqualizer.Sections[indexSelectedSection].Type == 1)    // Peak
            {
                if (PART_QKnob != null)
                {
                    PART_QKnob.MinValue = MIN_Q_PEAK;
                    PART_QKnob.MaxValue = MAX_Q_PEAK;

                    PART_QText.Minimum = MIN_Q_PEAK;
                    PART_QText.Maximum = MAX_Q_PEAK;
                }

                if (InputEqualizer.Sections[indexSelectedSection].Q < MIN_Q_PEAK)
                    InputEqualizer.Sections[indexSelectedSection].Q = MIN_Q_PEAK;

                if (InputEqualizer.Sections[indexSelectedSection].Q > MAX_Q_PEAK)
                    InputEqualizer.Sections[indexSelectedSection].Q = MAX_Q_PEAK;
            }
            else if (InputEqualizer.Sections[indexSelectedSection].Type == 2 ||
                InputEqualizer.Sections[indexSelectedSection].Type == 3)   // Low Shelf and High Shelf
            {
                if (PART_QKnob != null)
                {
                    PART_QKnob.MinValue = MIN_Q_SHELV;
                    PART_QKnob.MaxValue = MAX_Q_SHELV;

                    PART_QText.Minimum = MIN_Q_SHELV;
                    PART_QText.Maximum = MAX_Q_SHELV;
                }

                if (InputEqualizer.Sections[indexSelectedSection].Q < MIN_Q_SHELV)
                    InputEqualizer.Sections[indexSelectedSection].Q = MIN_Q_SHELV;

                if (InputEqualizer.Sections[indexSelectedSection].Q > MAX_Q_SHELV)
                    InputEqualizer.Sections[indexSelectedSection].Q = MAX_Q_SHELV;
            }
            else if (InputEqualizer.Sections[indexSelectedSection].Type == 4)   // Notch
            {
                if (PART_QKnob != null)
                {
                    PART_QKnob.MinValue = MIN_Q_NOTCH;
                    PART_QKnob.MaxValue = MAX_Q_NOTCH;

                    PART_QText.Minimum = MIN_Q_NOTCH;
                    PART_QText.Maximum = MAX_Q_NOTCH;
                }

                if (InputEqualizer.Sections[indexSelectedSection].Q < MIN_Q_NOTCH)
                    InputEqualizer.Sections[indexSelectedSection].Q = MIN_Q_NOTCH;

                if (InputEqualizer.Sections[indexSelectedSection].Q > MAX_Q_NOTCH)
                    InputEqualizer.Sections[indexSelectedSection].Q = MAX_Q_NOTCH;
            }
            else if (InputEqualizer.Sections[indexSelectedSection].Type == 6)   // AllPass
            {
                if (PART_QKnob != null)
                {
                    PART_QKnob.MinValue = MIN_Q_ALLPASS;
                    PART_QKnob.MaxValue = MAX_Q_ALLPASS;

                    PART_QText.Minimum = MIN_Q_ALLPASS;
                    PART_QText.Maximum = MAX_Q_ALLPASS;
                }

                if (InputEqualizer.Sections[indexSelectedSection].Q < MIN_Q_ALLPASS)
                    InputEqualizer.Sections[indexSelectedSection].Q = MIN_Q_ALLPASS;

                if (InputEqualizer.Sections[indexSelectedSection].Q > MAX_Q_ALLPASS)
                    InputEqualizer.Sections[indexSelectedSection].Q = MAX_Q_ALLPASS;
            }
        }
        #endregion

        /// <summary>
        /// The Border's Tag is the 0-based section index assigned in DrawControl.
        /// </summary>
        private void EqualizerSections_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SelectSection((int)(sender as Border)?.Tag);
        }

        /// <summary>
        /// Handles a filter-type change from a cluster, using the cluster's Tag as the section
        /// index. It holds isDataUpdating for the whole run so that clamping does not re-enter
        /// OnSection_ValuesChanged, and it clears the flag on both exits.
        /// </summary>
        private void EqualizerClusterFilterType_Changed(object sender, EventArgs e)
        {
            if (InputEqualizer == null)
                return;

            var cluster = sender as ParametricSectionCluster;
            if (cluster == null)
                return;

            var index = (int)cluster.Tag;
            if (index < 0)
                return;

            isDataUpdating = true;

            // Type layout and clamping are reapplied only when the changed section equals the
            // selected one; SetLayout then refreshes visibility for the selected section.
            if (InputEqualizer.Sections[index].Equals(InputEqualizer.Sections[indexSelectedSection]))
            {
                SetLayout4SelectedSectionType();
            }

            SetLayout();

            // An inconsistent section, such as one whose new type requires a frequency range it is
            // outside of, is kept but not synthesized or reported.
            if (!IsConsistentData(InputEqualizer.Sections[index]))
            {
                isDataUpdating = false;
                return;
            }

            // Same pipeline as OnSection_ValuesChanged, applied to the changed section rather than
            // the selected one.
            InputEqualizer.Sections[index].Synthesis();
            InputEqualizer.Sections[index].EvaluateFrequencyResponse();
            InputEqualizer.EvaluateTotalFrequencyResponse();

            DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevEqualizer.Sections[index], InputEqualizer.Sections[index]));
            prevEqualizer.Sections[index].CopyFrom(InputEqualizer.Sections[index]);

            if (SectionChangedCommand != null)
            {
                var args = new CommandArgsInputEqualizerSection()
                {
                    SourceRef = InputEqualizer.SourceRef,
                    InputChannelRef = InputEqualizer.InputChannelRef,
                    Sections = new BiquadSection[] { (BiquadSection)InputEqualizer.Sections[index] }
                };

                if (SectionChangedCommand.CanExecute(null))
                    SectionChangedCommand.Execute(args);
            }

            isDataUpdating = false;
        }
        #endregion

        #region Destroyer
        /// <summary>
        /// Detaches the handlers this view attached: the three text boxes' ValueChanged and each
        /// cluster's FilterTypeChanged. It walks the ScrollViewer, Border and Grid tree that
        /// DrawControl built and checks each level, so it does nothing when no content was built.
        /// </summary>
        public void Destroyer()
        {
            if (PART_GainText != null)
                PART_GainText.ValueChanged -= OnSection_ValuesChanged;

            if (PART_FrequencyText != null)
                PART_FrequencyText.ValueChanged -= OnSection_ValuesChanged;

            if (PART_QText != null)
                PART_QText.ValueChanged -= OnSection_ValuesChanged;

            if (PART_ContentGrid != null)
            {
                var scrollViewers = PART_ContentGrid.Children.OfType<ScrollViewer>().ToList();
                if (scrollViewers.Count > 0)
                {
                    var scrollViewer = scrollViewers[0];
                    if (scrollViewer != null)
                    {
                        var graphs_grid = scrollViewer.Content as Grid;
                        if (graphs_grid != null)
                        {
                            var borders = graphs_grid.Children.OfType<Border>().ToList();
                            foreach (var b in borders)
                            {
                                var grid = (Grid)b.Child;
                                if (grid != null)
                                {
                                    var clusters = grid.Children.OfType<ParametricSectionCluster>().ToList();
                                    foreach (var c in clusters)
                                    {
                                        c.FilterTypeChanged -= EqualizerClusterFilterType_Changed;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
