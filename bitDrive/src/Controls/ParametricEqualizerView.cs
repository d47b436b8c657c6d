/*
 * Shows an equalizer's biquad sections as a horizontal strip of selectable clusters and lets the
 * user edit the selected section's gain, frequency and Q through named template parts. Setting
 * Equalizer rebuilds the strip and keeps a clone as prevEqualizer, the baseline for change events.
 * Selecting a section clamps its frequency and Q to type-specific ranges and sets the knob and
 * text-box limits to match. When a value box or a cluster's filter type changes, the section is
 * validated, re-synthesised and re-evaluated, DataChanged is raised with the old and new section,
 * the baseline is updated, and SectionChangedCommand receives that section. The isDataUpdating
 * flag holds this pipeline off while the control writes values itself, and Destroyer detaches the
 * handlers attached in OnApplyTemplate and DrawControl.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using bitComposer;
using CommandRequest;
using DataInterfaces;
using DataModels;
using Interfaces;

namespace Controls
{
    /// <summary>
    /// Implements IDestroyer through Destroyer and INotifyDataChanged through the DataChanged
    /// event; its template comes from the style found by the default style key set in the static
    /// constructor.
    /// </summary>
    public class ParametricEqualizerView : Control, IDestroyer, INotifyDataChanged
    {
        #region INotifyTitleChanged

        /// <summary>
        /// The title strings default to empty and register no change callback, so changing them
        /// never triggers a redraw of the section strip.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ParametricEqualizerView), new FrameworkPropertyMetadata(string.Empty));
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        #endregion

        #region INotifyGainTitleChanged

        public static readonly DependencyProperty GainTitleProperty = DependencyProperty.Register("GainTitle", typeof(string), typeof(ParametricEqualizerView), new FrameworkPropertyMetadata(string.Empty));
        public string GainTitle
        {
            get { return (string)GetValue(GainTitleProperty); }
            set { SetValue(GainTitleProperty, value); }
        }

        #endregion

        #region INotifyFrequencyTitleChanged

        public static readonly DependencyProperty FrequencyTitleProperty = DependencyProperty.Register("FrequencyTitle", typeof(string), typeof(ParametricEqualizerView), new FrameworkPropertyMetadata(string.Empty));
        public string FrequencyTitle
        {
            get { return (string)GetValue(FrequencyTitleProperty); }
            set { SetValue(FrequencyTitleProperty, value); }
        }

        #endregion

        #region INotifyQTitleChanged

        public static readonly DependencyProperty QTitleProperty = DependencyProperty.Register("QTitle", typeof(string), typeof(ParametricEqualizerView), new FrameworkPropertyMetadata(string.Empty));
        public string QTitle
        {
            get { return (string)GetValue(QTitleProperty); }
            set { SetValue(QTitleProperty, value); }
        }

        #endregion

        #region INotifyEqualizerChanged

        /// <summary>
        /// No default value is given, so Equalizer starts as null; every change runs
        /// OnEqualizerChanged, which resets the baseline and rebuilds the strip.
        /// </summary>
        public static readonly DependencyProperty EqualizerProperty = DependencyProperty.Register("Equalizer", typeof(CEqualizer), typeof(ParametricEqualizerView), new FrameworkPropertyMetadata(OnEqualizerChanged));
        public CEqualizer Equalizer
        {
            get
            {
                return (CEqualizer)GetValue(EqualizerProperty);

            }
            set
            {
                // The flag is raised while SetValue runs the change callback synchronously, so
                // ValueChanged notifications fired during the rebuild are ignored by
                // OnSection_ValuesChanged; SelectSection clears it itself, so it can drop back to
                // false before SetValue returns.
                isDataUpdating = true;
                SetValue(EqualizerProperty, value);
                isDataUpdating = false;
            }
        }

        /// <summary>
        /// Takes a fresh baseline before DrawControl runs; when the new value is null the baseline
        /// becomes null and DrawControl leaves the content grid empty.
        /// </summary>
        private static void OnEqualizerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as ParametricEqualizerView;
            // The clone, not the live equalizer, is what the edit handlers pass as the old section
            // in DataChanged and then overwrite with CopyFrom after each accepted edit.
            ctrl.prevEqualizer = (d as ParametricEqualizerView).Equalizer?.Clone() as CEqualizer;
            ctrl.DrawControl();
        }

        #endregion

        #region INotifySelectedSectionChanged

        /// <summary>
        /// The setter is private, so outside code can only read this; SelectSection sets it to the
        /// section object at indexSelectedSection.
        /// </summary>
        public static readonly DependencyProperty SelectedSectionProperty = DependencyProperty.Register("SelectedSection", typeof(BiquadSection), typeof(ParametricEqualizerView), new FrameworkPropertyMetadata(OnSelectedSectionChanged));
        public BiquadSection SelectedSection
        {
            get
            {
                return (BiquadSection)GetValue(SelectedSectionProperty);
            }
            private set
            {
                SetValue(SelectedSectionProperty, value);
            }
        }

        private static void OnSelectedSectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// Overriding the default style key makes WPF look for a style keyed by this type, which
        /// must supply the template holding the PART_ elements looked up in OnApplyTemplate.
        /// </summary>
        static ParametricEqualizerView()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ParametricEqualizerView), new FrameworkPropertyMetadata(typeof(ParametricEqualizerView)));
        }

        /// <summary>
        /// Optional; after each accepted edit it receives the equalizer's memory and output-channel
        /// references plus a one-element array with the edited section, but only if CanExecute,
        /// which is asked with null rather than the arguments, returns true.
        /// </summary>
        public RelayCommand<CommandArgsEqualizerSection> SectionChangedCommand { get; set; }

        /* DataChanged event */
        public event DataChangedEventHandler DataChanged;

        /* CurrentSection change event */
        public event EventHandler CurrentSectionChanged;

        #region Parametric equalizer settings

        /// <summary>
        /// Q ranges per filter type; ParseQ clamps the section's Q into the matching pair and sets
        /// the Q knob and text box limits to it. HighPass has no pair because its Q is forced to
        /// zero when it is selected, and Bypass is left alone.
        /// </summary>
        const float MIN_Q_PEAK = 0.5f;
        const float MAX_Q_PEAK = 16.0f;
        const float MIN_Q_SHELV = 0.5f;
        const float MAX_Q_SHELV = 1.41f;
        const float MIN_Q_NOTCH = 1.44f;
        const float MAX_Q_NOTCH = 16f;
        const float MIN_Q_ALLPASS = 0.5f;
        const float MAX_Q_ALLPASS = 16f;

        /// <summary>
        /// Template parts are looked up by name in OnApplyTemplate and stay null if the template
        /// lacks them, so most uses check for null first.
        /// </summary>
        private Grid PART_ContentGrid = null;
        private Grid PART_DashboardGrid = null;
        private Grid PART_GainGrid = null;
        private Grid PART_FrequencyGrid = null;
        private Grid PART_QGrid = null;
        /// <summary>
        /// Not a template part: DrawControl creates a new one on each rebuild, with one auto-width
        /// column per equalizer section.
        /// </summary>
        private Grid equalizer_sections_container = null;
        private FlatKnob PART_FrequencyKnob = null;
        private FlatKnob PART_QKnob = null;
        private NumericTextBox PART_GainText = null;
        private NumericTextBox PART_FrequencyText = null;
        private NumericTextBox PART_QText = null;

        /// <summary>
        /// While true, OnSection_ValuesChanged returns at once; it is raised around writes the
        /// control makes itself so clamping and rebuilding are not reported as user edits.
        /// </summary>
        private bool isDataUpdating = false;

        /// <summary>
        /// Baseline copy of the equalizer; its sections are the old values in DataChanged and are
        /// brought up to date after each event.
        /// </summary>
        private CEqualizer prevEqualizer = null;
        /// <summary>
        /// Index into Equalizer.Sections of the selected section, or -1 for none; DrawControl
        /// resets it and SelectSection sets it.
        /// </summary>
        private int indexSelectedSection = -1;

        public ParametricEqualizerView()
        {
            Equalizer = null;
        }

        /// <summary>
        /// Equalizer may already hold a value before the template exists, and DrawControl does
        /// nothing while PART_ContentGrid is null, so the final DrawControl builds the strip once
        /// the parts are known.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            PART_ContentGrid = (Template.FindName("PART_ContentGrid", this) as Grid);
            PART_DashboardGrid = (Template.FindName("PART_DashboardGrid", this) as Grid);
            PART_GainGrid = (Template.FindName("PART_GainGrid", this) as Grid);
            PART_FrequencyGrid = (Template.FindName("PART_FrequencyGrid", this) as Grid);
            PART_QGrid = (Template.FindName("PART_QGrid", this) as Grid);
            PART_FrequencyKnob = (Template.FindName("PART_FrequencyKnob", this) as FlatKnob);
            PART_QKnob = (Template.FindName("PART_QKnob", this) as FlatKnob);
            PART_GainText = (Template.FindName("PART_GainText", this) as NumericTextBox);
            // Only the three NumericTextBox parts have their ValueChanged hooked to the edit
            // pipeline; the knobs are only given ranges and values elsewhere.
            if (PART_GainText != null)
            {
                PART_GainText.ValueChanged += OnSection_ValuesChanged;
            }
            PART_FrequencyText = (Template.FindName("PART_FrequencyText", this) as NumericTextBox);
            if (PART_FrequencyText != null)
            {
                PART_FrequencyText.ValueChanged += OnSection_ValuesChanged;
            }
            PART_QText = (Template.FindName("PART_QText", this) as NumericTextBox);
            if (PART_QText != null)
            {
                PART_QText.ValueChanged += OnSection_ValuesChanged;
            }
            DrawControl();
        }


        /// <summary>
        /// Decides whether a section may be synthesised and reported: null is rejected, Bypass is
        /// accepted whatever its values, a Q of exactly zero is rejected for every type except
        /// HighPass, and the frequency must lie inside the type's range, bounds included.
        /// </summary>
        private bool IsConsistentData(BiquadSection section)
        {
            if (section == null)
            {
                return false;
            }
            if (section.Type == BiquadType.Bypass)
            {
                return true;
            }
            // HighPass is exempt because SetLayout4SelectedSectionType forces its Q to zero, which
            // would otherwise make every HighPass section fail here.
            if (section.Q == 0f && section.Type != BiquadType.HighPass)
            {
                return false;
            }
            // Shelving types have their own frequency bounds; for example a LowShelv above
            // MAX_FREQUENCY_LOWSHELV returns false, so no synthesis, event or command follows for
            // it.
            if (section.Type == BiquadType.HighShelv)
            {
                if (section.Frequency < MainWindow.MIN_FREQUENCY_HIGHSHELV || section.Frequency > MainWindow.MAX_FREQUENCY)
                {
                    return false;
                }
                return true;
            }
            if (section.Type == BiquadType.LowShelv)
            {
                if (section.Frequency < MainWindow.MIN_FREQUENCY || section.Frequency > MainWindow.MAX_FREQUENCY_LOWSHELV)
                {
                    return false;
                }
                return true;
            }
            if (section.Frequency < MainWindow.MIN_FREQUENCY || section.Frequency > MainWindow.MAX_FREQUENCY)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hides the three parameter grids for a Bypass section and shows them otherwise;
        /// Visibility.Hidden keeps their space in the layout. It indexes Sections with
        /// indexSelectedSection, so it is only called once a selection exists.
        /// </summary>
        private void SetLayout()
        {
            if (Equalizer.Sections[indexSelectedSection].Type == BiquadType.Bypass)
            {
                PART_GainGrid.Visibility = Visibility.Hidden;
                PART_FrequencyGrid.Visibility = Visibility.Hidden;
                PART_QGrid.Visibility = Visibility.Hidden;
            }
            else
            {
                PART_GainGrid.Visibility = Visibility.Visible;
                PART_FrequencyGrid.Visibility = Visibility.Visible;
                PART_QGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The value argument is not read; the handler works from the selected section's current
        /// fields and runs the same pipeline as EqualizerClusterFilterType_Changed, but for
        /// indexSelectedSection.
        /// </summary>
        private void OnSection_ValuesChanged(object sender, double value)
        {
            // Skips edits made while the control is updating itself, when no equalizer or
            // selection exists, or when the section fails IsConsistentData, so an out-of-range
            // section is never synthesised or reported.
            if (isDataUpdating || Equalizer == null || indexSelectedSection < 0 || !IsConsistentData(Equalizer.Sections[indexSelectedSection]))
            {
                return;
            }
            // The section is synthesised and its own response evaluated before the equalizer's
            // total response is recomputed from the sections.
            Equalizer.Sections[indexSelectedSection].Synthesis();
            Equalizer.Sections[indexSelectedSection].EvaluateFrequencyResponse();
            Equalizer.EvaluateTotalFrequencyResponse();
            // DataChanged gets the baseline as the old value before the baseline is overwritten;
            // copying first would make both arguments the same state.
            DataChanged?.Invoke(this, new DataChangedEventArgs(prevEqualizer.Sections[indexSelectedSection], Equalizer.Sections[indexSelectedSection]));
            prevEqualizer.Sections[indexSelectedSection].CopyFrom(Equalizer.Sections[indexSelectedSection]);
            if (SectionChangedCommand != null)
            {
                // The command receives only the edited section, together with the references taken
                // from the equalizer.
                var cmdArgs = new CommandArgsEqualizerSection()
                {
                    MemoryRef = Equalizer.MemoryRef,
                    OutputChannelRef = Equalizer.OutputChannelRef,
                    Sections = new BiquadSection[]{ Equalizer.Sections[indexSelectedSection] }
                };
                if (SectionChangedCommand.CanExecute(null))
                {
                    SectionChangedCommand.Execute(cmdArgs);
                }
            }
        }

        /// <summary>
        /// Rebuilds the strip: a horizontally scrolling ScrollViewer holds a Grid with one column
        /// per section, each column a Border around a two-row Grid with the numbered radio button
        /// on top and the section cluster below. Each layer gets its index as Tag, which is how the
        /// click, selection and filter-type handlers map back to Sections.
        /// </summary>
        private void DrawControl()
        {
            // Any earlier selection refers to the old strip, so it is cleared before the rebuild;
            // it stays -1 if no section gets selected.
            indexSelectedSection = -1;
            if (PART_ContentGrid != null)
            {
                PART_ContentGrid.Children.Clear();
                if (Equalizer != null)
                {
                    var scroll_container = new ScrollViewer()
                    {
                        Margin = new Thickness(2d),
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
                    };
                    equalizer_sections_container = new Grid() {
                        Margin = new Thickness(4d, 0d, 4d, 0d)
                    };
                    // With zero sections the container stays empty, SelectSection(0) finds no
                    // Border, and indexSelectedSection remains -1.
                    for (int i = 0; i < Equalizer.Sections.Length; i++)
                    {
                        equalizer_sections_container.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = GridLength.Auto
                        });
                        var cluster_border = new Grid()
                        {
                            Tag = i,
                            Background = Brushes.Transparent
                        };
                        cluster_border.RowDefinitions.Add(new RowDefinition()
                        {
                            Height = GridLength.Auto
                        });
                        cluster_border.RowDefinitions.Add(new RowDefinition()
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        });
                        // The radio button label is one-based (section 0 shows 1); the shared
                        // GroupName makes checking one button uncheck the others in the group.
                        var index_radio_button = new RadioButton()
                        {
                            Tag = i,
                            Content = i + 1,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Margin = new Thickness(0d, 4d, 0d, 0d),
                            Padding = new Thickness(0d),
                            FontSize = 10d,
                            Foreground = (SolidColorBrush)FindResource("Qualenia.LightGray.Foreground"),
                            Background = (SolidColorBrush)FindResource("Qualenia.Panels.Background"),
                            BorderBrush = (SolidColorBrush)FindResource("Qualenia.Highlighted.Background"),
                            Style = (Style)FindResource("Qualenia.IndexRadioButtonStyle"),
                            DataContext = this,
                            GroupName = "equalizer_section_radiobutton",
                        };
                        Grid.SetRow(index_radio_button, 0);
                        Grid.SetColumn(index_radio_button, 0);
                        cluster_border.Children.Add(index_radio_button);
                        // ApplyTemplate is forced on the cluster before Section is assigned, while
                        // the cluster is not yet in the visual tree; it is added to the column
                        // only afterwards.
                        var cluster = new ParametricSectionCluster() {
                            Tag = i,
                            Width = 48d,
                            Height = double.NaN,
                            Margin = new Thickness(4d),
                            FontFamily = this.FontFamily,
                            Foreground = this.Foreground,
                            FontSize = this.FontSize,
                            Style = (Style)FindResource("Qualenia.ParametricSectionClusterStyle"),
                            DataContext = this
                        };
                        cluster.ApplyTemplate();
                        cluster.Section = Equalizer.Sections[i];
                        // EqualizerClusterFilterType_Changed reads this cluster's Tag to know
                        // which section's type changed.
                        cluster.FilterTypeChanged += EqualizerClusterFilterType_Changed;
                        Grid.SetRow(cluster, 1);
                        Grid.SetColumn(cluster, 0);
                        cluster_border.Children.Add(cluster);
                        var equalizer_section = new Border()
                        {
                            Tag = i,
                        };
                        equalizer_section.Child = cluster_border;
                        // PreviewMouseUp tunnels down from the Border before child controls handle
                        // the click, so releasing the mouse anywhere in the column, including on
                        // the cluster's own controls, selects that section.
                        equalizer_section.PreviewMouseUp += EqualizerSections_MouseUp;
                        Grid.SetRow(equalizer_section, 0);
                        Grid.SetColumn(equalizer_section, i);
                        equalizer_sections_container.Children.Add(equalizer_section);
                    }
                    scroll_container.Content = equalizer_sections_container;
                    PART_ContentGrid.Children.Add(scroll_container);
                    /* select cluster 0 when scroll_container is loaded */
                    PART_ContentGrid.Loaded -= PART_ContentGrid_Loaded;
                    // Removing before adding leaves exactly one Loaded subscription however often
                    // DrawControl runs.
                    PART_ContentGrid.Loaded += PART_ContentGrid_Loaded;
                    // If the grid is already loaded, Loaded has already fired for it, so the first
                    // section is selected directly.
                    if (PART_ContentGrid.IsLoaded)
                    {
                        SelectSection(0);
                    }
                }
            }
        }

        /// <summary>
        /// Selects the first section once the content grid is loaded, if an equalizer is set by
        /// then.
        /// </summary>
        private void PART_ContentGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (Equalizer != null)
            {
                SelectSection(0);
            }
        }

        /// <summary>
        /// Finds the strip's Grid, gives the Border whose Tag equals index the checked style and
        /// every other Border the unchecked style, and for the match checks its radio button,
        /// stores the index and SelectedSection, applies the type rules, raises
        /// CurrentSectionChanged and moves focus. An index that matches no Border leaves
        /// indexSelectedSection unchanged.
        /// </summary>
        private void SelectSection(int index)
        {
            var scroller = PART_ContentGrid.Children.OfType<ScrollViewer>().ToList()[0];
            if (scroller == null)
            {
                return;
            }
            var container = scroller.Content as Grid;
            if(container == null)
            {
                return;
            }
            /* select the only cluster */
            foreach (var i in container.Children.OfType<Border>()?.ToList())
            {
                if (index == (int)i.Tag)
                {
                    i.Style = (Style)FindResource("Qualenia.BorderClusterCheckedParametricEqualizerStyle");
                    var cluster_border = (Grid)i.Child;
                    var radiobutton = cluster_border?.Children.OfType<RadioButton>()?.ToList()[0];
                    if (radiobutton != null)
                    {
                        radiobutton.IsChecked = true;
                        // The type rules below clamp values in the section and change control
                        // ranges; any ValueChanged raised meanwhile is ignored by
                        // OnSection_ValuesChanged.
                        isDataUpdating = true;

                        indexSelectedSection = index;
                        SelectedSection = Equalizer.Sections[indexSelectedSection];
                        SetLayout4SelectedSectionType();
                        CurrentSectionChanged?.Invoke(this, new EventArgs());
                        // FindChild returns the first ComboBox in the column. If its drop-down is
                        // still open, selection is run again after it closes instead of taking
                        // focus away from it; otherwise the radio button gets focus.
                        var combo_box = FindChild<ComboBox>(i);
                        if (combo_box.IsDropDownOpen)
                        {
                            combo_box.DropDownClosed += new EventHandler((object sender, EventArgs e) => { Combo_box_DropDownClosed(sender, e, index); });
                        }
                        else
                        {
                            radiobutton.Focus();
                        }
                        isDataUpdating = false;
                    }
                }
                else
                {
                    i.Style = (Style)FindResource("Qualenia.BorderClusterUncheckedParametricEqualizerStyle");
                } 
            }
            // SetLayout reads Sections[indexSelectedSection], so it is skipped while nothing has
            // been selected yet.
            if (indexSelectedSection >= 0)
            {
                SetLayout();
            }
        }

        /// <summary>
        /// Runs SelectSection again for the index captured when the handler was attached, once the
        /// section's drop-down has closed.
        /// </summary>
        private void Combo_box_DropDownClosed(object sender, EventArgs e, int index)
        {
            if (sender is ComboBox)
            {
                (sender as ComboBox).DropDownClosed -= new EventHandler((object sender2, EventArgs e2) => { Combo_box_DropDownClosed(sender2, e2, index); });
                SelectSection(index);
            }
        }

        /// <summary>
        /// Depth-first, pre-order search of the visual tree that returns the parent itself if it is
        /// a T, otherwise the first match among its descendants, or null. ApplyTemplate is called
        /// on each FrameworkElement so its templated children exist before they are counted. In a
        /// section column the radio button comes before the cluster among the Grid's children, so
        /// the radio button's subtree is searched first.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;

            //check if the parent matches the type we're looking for
            if (parent is T)
            {
                return parent as T;
            }

            DependencyObject foundChild = null;
            if (parent is FrameworkElement)
            {
                (parent as FrameworkElement).ApplyTemplate();
            }

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                foundChild = FindChild<T>(child);
                if(foundChild != null)
                {
                    break;
                }
            }

            return foundChild as T;
        }

        /// <summary>
        /// Applies the selected section's type rules: Bypass only disables the whole dashboard,
        /// leaving the inner grids' enabled states as they were; Notch and AllPass get gain forced
        /// to zero with the gain grid disabled; HighPass gets gain and Q forced to zero with both
        /// grids disabled; other types enable everything. These writes go to the live section only,
        /// so the baseline still holds the values from before.
        /// </summary>
        private void SetLayout4SelectedSectionType()
        {
            if (Equalizer.Sections[indexSelectedSection].Type == BiquadType.Bypass)
            {
                if (PART_DashboardGrid != null)
                {
                    PART_DashboardGrid.IsEnabled = false;
                }
            }
            else if (Equalizer.Sections[indexSelectedSection].Type == BiquadType.Notch || Equalizer.Sections[indexSelectedSection].Type == BiquadType.AllPass)
            {
                Equalizer.Sections[indexSelectedSection].Gain = 0f;
                if (PART_DashboardGrid != null)
                {
                    PART_DashboardGrid.IsEnabled = true;
                }
                if (PART_GainGrid != null)
                {
                    PART_GainGrid.IsEnabled = false;
                }
                if (PART_QGrid != null)
                {
                    PART_QGrid.IsEnabled = true;
                }
            }
            else if (Equalizer.Sections[indexSelectedSection].Type == BiquadType.HighPass)
            {
                Equalizer.Sections[indexSelectedSection].Gain = 0f;
                Equalizer.Sections[indexSelectedSection].Q = 0f;
                if (PART_DashboardGrid != null)
                {
                    PART_DashboardGrid.IsEnabled = true;
                }
                if (PART_GainGrid != null)
                {
                    PART_GainGrid.IsEnabled = false;
                }
                if (PART_QGrid != null)
                {
                    PART_QGrid.IsEnabled = false;
                }
            }
            else
            {
                if (PART_DashboardGrid != null)
                {
                    PART_DashboardGrid.IsEnabled = true;
                }
                if (PART_GainGrid != null)
                {
                    PART_GainGrid.IsEnabled = true;
                }
                if (PART_QGrid != null)
                {
                    PART_QGrid.IsEnabled = true;
                }
            }
            // Clamping always follows the enable rules, so every selection or type change ends
            // with frequency and Q inside the ranges of the current type.
            ParseFrequency();
            ParseQ();
        }

        /// <summary>
        /// Clamps the selected section's frequency to its type's bounds and sets the frequency knob
        /// and text box limits; for example a HighShelv below MIN_FREQUENCY_HIGHSHELV is raised to
        /// that minimum. Only the shelving branches assign the knob's Value; the other types update
        /// ranges only.
        /// </summary>
        private void ParseFrequency()
        {
            if (Equalizer.Sections[indexSelectedSection].Type == BiquadType.HighShelv)
            {
                if (Equalizer.Sections[indexSelectedSection].Frequency < MainWindow.MIN_FREQUENCY_HIGHSHELV)
                {
                    Equalizer.Sections[indexSelectedSection].Frequency = MainWindow.MIN_FREQUENCY_HIGHSHELV;
                }
                if (Equalizer.Sections[indexSelectedSection].Frequency > MainWindow.MAX_FREQUENCY)
                {
                    Equalizer.Sections[indexSelectedSection].Frequency = MainWindow.MAX_FREQUENCY;
                }
                if (PART_FrequencyKnob != null)
                {
                    var freq = Equalizer.Sections[indexSelectedSection].Frequency;
                    PART_FrequencyKnob.MinValue = MainWindow.MIN_FREQUENCY_HIGHSHELV;
                    PART_FrequencyKnob.MaxValue = MainWindow.MAX_FREQUENCY;
                    PART_FrequencyText.Minimum = MainWindow.MIN_FREQUENCY_HIGHSHELV;
                    PART_FrequencyText.Maximum = MainWindow.MAX_FREQUENCY;
                    PART_FrequencyKnob.Value = freq;
                }
            }
            else if (Equalizer.Sections[indexSelectedSection].Type == BiquadType.LowShelv)
            {
                if (PART_FrequencyKnob != null)
                {
                    var freq = Equalizer.Sections[indexSelectedSection].Frequency;
                    PART_FrequencyKnob.MinValue = MainWindow.MIN_FREQUENCY;
                    PART_FrequencyKnob.MaxValue = MainWindow.MAX_FREQUENCY_LOWSHELV;
                    PART_FrequencyText.Minimum = MainWindow.MIN_FREQUENCY;
                    PART_FrequencyText.Maximum = MainWindow.MAX_FREQUENCY_LOWSHELV;
                    PART_FrequencyKnob.Value = freq;
                }
               
                if (Equalizer.Sections[indexSelectedSection].Frequency < MainWindow.MIN_FREQUENCY)
                {
                    Equalizer.Sections[indexSelectedSection].Frequency = MainWindow.MIN_FREQUENCY;
                }
                if (Equalizer.Sections[indexSelectedSection].Frequency > MainWindow.MAX_FREQUENCY_LOWSHELV)
                {
                    Equalizer.Sections[indexSelectedSection].Frequency = MainWindow.MAX_FREQUENCY_LOWSHELV;
                }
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
                if (Equalizer.Sections[indexSelectedSection].Frequency < MainWindow.MIN_FREQUENCY)
                {
                    Equalizer.Sections[indexSelectedSection].Frequency = MainWindow.MIN_FREQUENCY;
                }
                if (Equalizer.Sections[indexSelectedSection].Frequency > MainWindow.MAX_FREQUENCY)
                {
                    Equalizer.Sections[indexSelectedSection].Frequency = MainWindow.MAX_FREQUENCY;
                }
            }
        }
        /// <summary>
        /// Clamps Q for Peaking, shelving, Notch and AllPass sections and sets the Q controls'
        /// limits; for example a Peaking Q of 20 becomes 16, a shelving Q of 2 becomes 1.41, a
        /// Notch Q of 1 becomes 1.44. Bypass and HighPass match no branch, so their Q and the
        /// previous control limits are left as they are.
        /// </summary>
        private void ParseQ()
        {
            if (Equalizer.Sections[indexSelectedSection].Type == BiquadType.Peaking)
            {
                if (PART_QKnob != null)
                {
                    PART_QKnob.MinValue = MIN_Q_PEAK;
                    PART_QKnob.MaxValue = MAX_Q_PEAK;
                    PART_QText.Minimum = MIN_Q_PEAK;
                    PART_QText.Maximum = MAX_Q_PEAK;
                }
                if (Equalizer.Sections[indexSelectedSection].Q < MIN_Q_PEAK)
                {
                    Equalizer.Sections[indexSelectedSection].Q = MIN_Q_PEAK;
                }
                if (Equalizer.Sections[indexSelectedSection].Q > MAX_Q_PEAK)
                {
                    Equalizer.Sections[indexSelectedSection].Q = MAX_Q_PEAK;
                }
            }
            else if (Equalizer.Sections[indexSelectedSection].Type == BiquadType.LowShelv || Equalizer.Sections[indexSelectedSection].Type == BiquadType.HighShelv)
            {
                if (PART_QKnob != null)
                {
                    PART_QKnob.MinValue = MIN_Q_SHELV;
                    PART_QKnob.MaxValue = MAX_Q_SHELV;
                    PART_QText.Minimum = MIN_Q_SHELV;
                    PART_QText.Maximum = MAX_Q_SHELV;
                }
                if (Equalizer.Sections[indexSelectedSection].Q < MIN_Q_SHELV)
                {
                    Equalizer.Sections[indexSelectedSection].Q = MIN_Q_SHELV;
                }
                if (Equalizer.Sections[indexSelectedSection].Q > MAX_Q_SHELV)
                {
                    Equalizer.Sections[indexSelectedSection].Q = MAX_Q_SHELV;
                }
            }
            else if (Equalizer.Sections[indexSelectedSection].Type == BiquadType.Notch)
            {
                if (PART_QKnob != null)
                {
                    PART_QKnob.MinValue = MIN_Q_NOTCH;
                    PART_QKnob.MaxValue = MAX_Q_NOTCH;
                    PART_QText.Minimum = MIN_Q_NOTCH;
                    PART_QText.Maximum = MAX_Q_NOTCH;
                }
                if (Equalizer.Sections[indexSelectedSection].Q < MIN_Q_NOTCH)
                {
                    Equalizer.Sections[indexSelectedSection].Q = MIN_Q_NOTCH;
                }
                if (Equalizer.Sections[indexSelectedSection].Q > MAX_Q_NOTCH)
                {
                    Equalizer.Sections[indexSelectedSection].Q = MAX_Q_NOTCH;
                }
            }
            else if (Equalizer.Sections[indexSelectedSection].Type == BiquadType.AllPass)
            {
                if (PART_QKnob != null)
                {
                    PART_QKnob.MinValue = MIN_Q_ALLPASS;
                    PART_QKnob.MaxValue = MAX_Q_ALLPASS;
                    PART_QText.Minimum = MIN_Q_ALLPASS;
                    PART_QText.Maximum = MAX_Q_ALLPASS;
                }
                if (Equalizer.Sections[indexSelectedSection].Q < MIN_Q_ALLPASS)
                {
                    Equalizer.Sections[indexSelectedSection].Q = MIN_Q_ALLPASS;
                }
                if (Equalizer.Sections[indexSelectedSection].Q > MAX_Q_ALLPASS)
                {
                    Equalizer.Sections[indexSelectedSection].Q = MAX_Q_ALLPASS;
                }
            }
        }

        /// <summary>
        /// The Border's Tag is the section index set in DrawControl.
        /// </summary>
        private void EqualizerSections_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SelectSection((int)(sender as Border)?.Tag);
        }

        /// <summary>
        /// Handles a cluster's filter-type change for the section at that cluster's Tag, which need
        /// not be the selected one. The flag stays raised for the whole handler so the clamping and
        /// layout writes do not re-enter OnSection_ValuesChanged, and it is cleared on both the
        /// early return and the normal exit.
        /// </summary>
        private void EqualizerClusterFilterType_Changed(object sender, EventArgs e)
        {
            if (Equalizer == null)
            {
                return;
            }
            var cluster = sender as ParametricSectionCluster;
            if (cluster == null)
            {
                return;
            }
            var curIndex = (int)cluster.Tag;
            if (curIndex < 0)
            {
                return;
            }

            isDataUpdating = true;

            // Type rules and clamping are re-applied only when the changed section equals the
            // selected one according to Equals; SetLayout always refreshes the grids for the
            // selected section.
            if (Equalizer.Sections[curIndex].Equals(Equalizer.Sections[indexSelectedSection]))
            {
                SetLayout4SelectedSectionType();
            }
            SetLayout();
            // A section that fails validation after the type change is left unsynthesised and
            // unreported; its layout has already been refreshed.
            if (!IsConsistentData(Equalizer.Sections[curIndex]))
            {
                isDataUpdating = false;
                return;
            }
            // Same pipeline as OnSection_ValuesChanged: synthesis, section response, total
            // response, then DataChanged before the baseline copy for this index.
            Equalizer.Sections[curIndex].Synthesis();
            Equalizer.Sections[curIndex].EvaluateFrequencyResponse();
            Equalizer.EvaluateTotalFrequencyResponse();
            DataChanged?.Invoke(this, new DataChangedEventArgs(prevEqualizer.Sections[curIndex], Equalizer.Sections[curIndex]));
            prevEqualizer.Sections[curIndex].CopyFrom(Equalizer.Sections[curIndex]);

            if (SectionChangedCommand != null)
            {
                var cmdArgs = new CommandArgsEqualizerSection()
                {
                    MemoryRef = Equalizer.MemoryRef,
                    OutputChannelRef = Equalizer.OutputChannelRef,
                    Sections = new BiquadSection[] { Equalizer.Sections[curIndex] }
                };
                if (SectionChangedCommand.CanExecute(null))
                {
                    SectionChangedCommand.Execute(cmdArgs);
                }
            }

            isDataUpdating = false;
        }

        /// <summary>
        /// Detaches the value-box handlers hooked in OnApplyTemplate and walks the tree that
        /// DrawControl builds, ScrollViewer, Grid, Border, Grid, to detach FilterTypeChanged from
        /// every cluster currently shown.
        /// </summary>
        public void Destroyer()
        {
            if (PART_GainText != null)
            {
                PART_GainText.ValueChanged -= OnSection_ValuesChanged;
            }
            if (PART_FrequencyText != null)
            {
                PART_FrequencyText.ValueChanged -= OnSection_ValuesChanged;
            }
            if (PART_QText != null)
            {
                PART_QText.ValueChanged -= OnSection_ValuesChanged;
            }
            if(PART_ContentGrid != null)
            {
                var scrollers = PART_ContentGrid.Children.OfType<ScrollViewer>().ToList();
                if (scrollers.Count > 0)
                {
                    var scroller = scrollers[0];
                    if (scroller != null)
                    {
                        var container = scroller.Content as Grid;
                        if (container != null)
                        {
                            foreach (var i in container.Children.OfType<Border>()?.ToList())
                            {
                                var cluster_border = (Grid)i.Child;
                                if (cluster_border != null)
                                {
                                    foreach (var cluster in cluster_border.Children.OfType<ParametricSectionCluster>()?.ToList())
                                    {
                                        cluster.FilterTypeChanged -= EqualizerClusterFilterType_Changed;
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
