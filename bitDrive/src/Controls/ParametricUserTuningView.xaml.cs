/*
 * Shows the sections of a CUserTuning as a row of columns, lets the user pick one, and edits the
 * picked section's gain, frequency and Q through templated knobs and numeric text boxes. Setting
 * UserTuning stores a clone as the baseline and rebuilds the columns, and the first column is
 * selected once the content grid is loaded. Selecting a section, or changing a column's filter
 * type, enables or disables editors by filter type and clamps the section's frequency and Q into
 * per-type ranges. A user edit that leaves the section consistent resynthesizes it, raises
 * DataChanged with baseline and new section, updates the baseline and runs SectionChangedCommand.
 * The isDataUpdating flag keeps programmatic changes from being reported as edits.
 */
using bitComposer;
using CommandRequest;
using DataInterfaces;
using DataModels;
using Interfaces;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Controls
{
    /// <summary>
    /// Templated control; its look comes from the default style keyed to this type, and the PART_
    /// elements it edits are looked up in OnApplyTemplate.
    /// </summary>
    public class ParametricUserTuningView : Control, IDestroyer, INotifyDataChanged
    {
        #region properties

        /// <summary>
        /// Header text for the control, empty by default; it is only stored here and is read by the
        /// template.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(ParametricUserTuningView), new FrameworkPropertyMetadata(string.Empty));
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Caption for the gain editor, empty by default and used only by the template.
        /// </summary>
        public static readonly DependencyProperty GainTitleProperty =
            DependencyProperty.Register(nameof(GainTitle), typeof(string), typeof(ParametricUserTuningView), new FrameworkPropertyMetadata(string.Empty));
        public string GainTitle
        {
            get { return (string)GetValue(GainTitleProperty); }
            set { SetValue(GainTitleProperty, value); }
        }

        /// <summary>
        /// Caption for the frequency editor, empty by default and used only by the template.
        /// </summary>
        public static readonly DependencyProperty FrequencyTitleProperty =
            DependencyProperty.Register(nameof(FrequencyTitle), typeof(string), typeof(ParametricUserTuningView), new FrameworkPropertyMetadata(string.Empty));
        public string FrequencyTitle
        {
            get { return (string)GetValue(FrequencyTitleProperty); }
            set { SetValue(FrequencyTitleProperty, value); }
        }

        /// <summary>
        /// Caption for the Q editor, empty by default and used only by the template.
        /// </summary>
        public static readonly DependencyProperty QTitleProperty =
            DependencyProperty.Register(nameof(QTitle), typeof(string), typeof(ParametricUserTuningView), new FrameworkPropertyMetadata(string.Empty));

        public string QTitle
        {
            get { return (string)GetValue(QTitleProperty); }
            set { SetValue(QTitleProperty, value); }
        }

        /// <summary>
        /// The tuning being edited; each change triggers OnUserTuningChanged, which takes a new
        /// baseline and redraws every column.
        /// </summary>
        public static readonly DependencyProperty UserTuningProperty =
            DependencyProperty.Register(nameof(UserTuning), typeof(CUserTuning), typeof(ParametricUserTuningView),
            new FrameworkPropertyMetadata(default(CUserTuning), new PropertyChangedCallback(OnUserTuningChanged)));

        /// <summary>
        /// The CLR setter raises isDataUpdating around SetValue so that editor ValueChanged events
        /// fired while the callback redraws are ignored. A binding or SetValue call that bypasses
        /// this wrapper does not raise the flag.
        /// </summary>
        public CUserTuning UserTuning
        {
            get { return (CUserTuning)GetValue(UserTuningProperty); }
            set { isDataUpdating = true; SetValue(UserTuningProperty, value); isDataUpdating = false; }
        }
        /// <summary>
        /// Takes the baseline before redrawing, so that the first DataChanged after a new tuning
        /// reports the values it arrived with as the old section. With a null tuning the baseline
        /// becomes null and DrawControl leaves the content grid empty.
        /// </summary>
        private static void OnUserTuningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ParametricUserTuningView usertuningView = d as ParametricUserTuningView;
            
            (d as ParametricUserTuningView).prevUserTuning = (d as ParametricUserTuningView).UserTuning?.Clone() as CUserTuning;

            usertuningView.DrawControl();
        }

        /// <summary>
        /// The section currently selected, exposed for bindings; it is set only from SelectSection.
        /// </summary>
        public static readonly DependencyProperty SelectedSectionProperty =
            DependencyProperty.Register(nameof(SelectedSection), typeof(BiquadSection), typeof(ParametricUserTuningView),
            new FrameworkPropertyMetadata(default(BiquadSection), new PropertyChangedCallback(OnSelectedSectionChanged)));

        /// <summary>
        /// The setter is private, so outside code can read the selection but cannot change it;
        /// selection changes go through SelectSection.
        /// </summary>
        public BiquadSection SelectedSection
        {
            get { return (BiquadSection)GetValue(SelectedSectionProperty); }
            private set { SetValue(SelectedSectionProperty, value); }
        }
        private static void OnSelectedSectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Run after each reported change with an args object holding just the changed section.
        /// CanExecute is queried with null rather than with that args object.
        /// </summary>
        public RelayCommand<CommandArgsUserTuningSection> SectionChangedCommand { get; set; }

        #endregion properties

        #region members
        /// <summary>
        /// Host for the generated columns; DrawControl clears it and fills it with a single
        /// ScrollViewer, which SelectSection and Destroyer look for again.
        /// </summary>
        private Grid PART_ContentGrid;
        /// <summary>
        /// Enabled or disabled as a whole by SetLayout4SelectedSectionType; for Bypass it is
        /// disabled.
        /// </summary>
        private Grid PART_DashboardGrid;
        private Grid PART_GainGrid;
        private Grid PART_FrequencyGrid;
        private Grid PART_QGrid;
        /// <summary>
        /// Holds one Auto-width column per section, each a Border whose Tag is the section index.
        /// </summary>
        private Grid equalizer_sections_container;
        private FlatKnob PART_FrequencyKnob;

        private FlatKnob PART_QKnob;
        private NumericTextBox PART_GainText;
        private NumericTextBox PART_FrequencyText;
        private NumericTextBox PART_QText;
        /// <summary>
        /// Baseline copy of the tuning; the section at a given index supplies the old value for
        /// DataChanged and is then overwritten with CopyFrom, so every report compares against the
        /// last reported state.
        /// </summary>
        private CUserTuning prevUserTuning = null;
        /// <summary>
        /// Index of the selected section in UserTuning.Sections; -1 means none and makes
        /// OnSection_ValuesChanged ignore input.
        /// </summary>
        private int indexSelectedSection = -1;
        /// <summary>
        /// While true, OnSection_ValuesChanged returns at once, so knob and text values changed by
        /// code are not treated as user edits.
        /// </summary>
        private bool isDataUpdating;
        #endregion members

        #region parametric user tuning EQ constants 
        /// <summary>
        /// Q limits applied by ParseQ per filter type, for both the editor ranges and the stored Q.
        /// For example, a Parametric section with Q 20 becomes 16, and a shelving section with Q
        /// 2.0 becomes 1.41.
        /// </summary>
        private const float MIN_Q_PEAK = 0.5f;
        private const float MAX_Q_PEAK = 16.0f;
        private const float MIN_Q_SHELV = 0.5f;
        private const float MAX_Q_SHELV = 1.41f;
        private const float MIN_Q_NOTCH = 0.5f;
        private const float MAX_Q_NOTCH = 16.0f;
        private const float MIN_Q_ALLPASS = 0.5f;
        private const float MAX_Q_ALLPASS = 16.0f;
        #endregion parametric user tuning EQ constants 

        static ParametricUserTuningView()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ParametricUserTuningView), new FrameworkPropertyMetadata(typeof(ParametricUserTuningView)));
        }

        /// <summary>
        /// The value already equals the default null, so the change callback does not run and
        /// DrawControl is not called here.
        /// </summary>
        public ParametricUserTuningView()
            : base()
        {
            this.UserTuning = null;
        }

        /// <summary>
        /// Template parts may be missing; every lookup uses as, and handlers are attached only to
        /// the text boxes that were found.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_ContentGrid = Template.FindName("PART_ContentGrid", this) as Grid;
            PART_DashboardGrid = Template.FindName("PART_DashboardGrid", this) as Grid;

            PART_GainGrid = Template.FindName("PART_GainGrid", this) as Grid;
            PART_FrequencyGrid = Template.FindName("PART_FrequencyGrid", this) as Grid;
            PART_QGrid = Template.FindName("PART_QGrid", this) as Grid;

            PART_FrequencyKnob = Template.FindName("PART_FrequencyKnob", this) as FlatKnob;
            PART_QKnob = Template.FindName("PART_QKnob", this) as FlatKnob;
            PART_GainText = Template.FindName("PART_GainText", this) as NumericTextBox;
            if (PART_GainText != null)
            {
                PART_GainText.ValueChanged += OnSection_ValuesChanged;
            }
            PART_FrequencyText = Template.FindName("PART_FrequencyText", this) as NumericTextBox;
            if (PART_FrequencyText != null)
            {
                PART_FrequencyText.ValueChanged += OnSection_ValuesChanged;
            }
            PART_QText = Template.FindName("PART_QText", this) as NumericTextBox;
            if (PART_QText != null)
            {
                PART_QText.ValueChanged += OnSection_ValuesChanged;
            }
            // Redraws now because the content grid exists only after the template is applied; a
            // tuning set earlier had nothing to draw into.
            DrawControl();
        }

        #region internal functions

        /// <summary>
        /// A section is usable only if it is Bypass, or has a nonzero Q (HighPass, whose Q is 0,
        /// excepted) and a frequency within MIN_FREQUENCY..MAX_FREQUENCY inclusive. Sections that
        /// fail are neither synthesized, reported nor sent.
        /// </summary>
        private bool IsConsistentData(BiquadSection section)
        {
            if (section == null)
            {
                return false;
            }
            if (section.Type != BiquadType.Bypass)
            {
                if (section.Q == 0.0f && section.Type != BiquadType.HighPass)
                {
                    return false;
                }
                if ((section.Frequency < MainWindow.MIN_FREQUENCY) || (MainWindow.MAX_FREQUENCY < section.Frequency))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Uses indexSelectedSection, so callers must have selected a section first. Bypass hides
        /// all three editor grids; every other type shows them, and SetLayout4SelectedSectionType
        /// decides which are enabled.
        /// </summary>
        private void SetLayout()
        {
            if (this.UserTuning.Sections[indexSelectedSection].Type == BiquadType.Bypass)
            {
                PART_GainGrid.Visibility = Visibility.Hidden;
                PART_FrequencyGrid.Visibility = Visibility.Hidden;
                PART_QGrid.Visibility = Visibility.Hidden;
                return;
            }
            PART_GainGrid.Visibility = Visibility.Visible;
            PART_FrequencyGrid.Visibility = Visibility.Visible;
            PART_QGrid.Visibility = Visibility.Visible;
        }

        #endregion internal functions

        /// <summary>
        /// Handles a value change from any of the three text boxes. The editors are expected to
        /// write straight into the selected section, since this method only reads the section back.
        /// Rejected input (flag set, no tuning, no selection, inconsistent section) is neither
        /// reported nor sent.
        /// </summary>
        private void OnSection_ValuesChanged(object sender, double value)
        {
            if (this.isDataUpdating || this.UserTuning == null || this.indexSelectedSection < 0)
            {
                return;
            }
            if (!IsConsistentData(this.UserTuning.Sections[indexSelectedSection]))
            {
                return;
            }
            // Resynthesizes the section before evaluating its response, and the section's response
            // before the whole tuning's, so the combined response uses the new coefficients.
            this.UserTuning.Sections[indexSelectedSection].Synthesis();
            this.UserTuning.Sections[indexSelectedSection].EvaluateFrequencyResponse();
            this.UserTuning.EvaluateFrequencyResponse();
            // Raised before the baseline is updated, so the first argument still holds the section
            // as last reported.
            this.DataChanged?.Invoke(this, new DataChangedEventArgs(prevUserTuning.Sections[this.indexSelectedSection], this.UserTuning.Sections[this.indexSelectedSection]));
            // Copies the new state into the baseline so the next edit reports this state as its
            // old value.
            prevUserTuning.Sections[indexSelectedSection].CopyFrom(this.UserTuning.Sections[this.indexSelectedSection]);

            if (this.SectionChangedCommand != null)
            {
                // The command gets a one-element array holding only the edited section, not the
                // whole tuning.
                CommandArgsUserTuningSection args = new CommandArgsUserTuningSection()
                {
                    Sections = new BiquadSection[] { this.UserTuning.Sections[indexSelectedSection] },
                };
                if (this.SectionChangedCommand.CanExecute(null))
                {
                    this.SectionChangedCommand.Execute(args);
                }
            }
        }
        /// <summary>
        /// Rebuilds all columns from scratch and resets the selection to none; the first section is
        /// selected later, not here.
        /// </summary>
        private void DrawControl()
        {
            this.indexSelectedSection = -1;
            if (this.PART_ContentGrid != null)
            {
                this.PART_ContentGrid.Children.Clear();
                if (this.UserTuning != null)
                {
                    // Horizontal scrolling only, so many sections form one scrollable row instead
                    // of wrapping.
                    ScrollViewer scrollSectionsContainer = new ScrollViewer()
                    {
                        Margin = new Thickness(2.0),
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
                    };

                    this.equalizer_sections_container = new Grid()
                    {
                        Margin = new Thickness(4.0, 0.0, 4.0, 0.0),
                    };
                    // Builds one column per section: a Border tagged with the index, holding a
                    // two-row grid with a radio button labelled index + 1 above a
                    // ParametricSectionCluster. For example, a tuning with three sections yields
                    // columns 0 to 2 labelled 1, 2 and 3.
                    for (int indexSection = 0; indexSection < this.UserTuning.Sections.Length; indexSection++)
                    {
                        this.equalizer_sections_container.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = GridLength.Auto,
                        });

                        // The transparent background lets clicks anywhere in the column hit the
                        // grid, so they reach the Border's PreviewMouseUp.
                        Grid userTuning_cluster_container = new Grid()
                        {
                            Tag = indexSection,
                            Background = Brushes.Transparent,
                        };
                        userTuning_cluster_container.RowDefinitions.Add(new RowDefinition()
                        {
                            Height = GridLength.Auto,
                        });
                        userTuning_cluster_container.RowDefinitions.Add(new RowDefinition()
                        {
                            Height = new GridLength(1.0, GridUnitType.Star),
                        });

                        // All radio buttons share one group name, so checking one unchecks the
                        // others.
                        RadioButton userTuningClusterRadioButton = new RadioButton()
                        {
                            Tag = indexSection,
                            Content = (indexSection + 1),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Margin = new Thickness(0.0, 4.0, 0.0, 0.0),
                            Padding = new Thickness(0.0),
                            FontSize = 10.0,
                            Foreground = this.FindResource("Qualenia.LightGray.Foreground") as Brush,
                            Background = this.FindResource("Qualenia.Panels.Background") as Brush,
                            BorderBrush = this.FindResource("Qualenia.Highlighted.Background") as Brush,
                            Style = this.FindResource("Qualenia.IndexRadioButtonStyle") as Style,
                            DataContext = this,
                            GroupName = "equalizer_section_radiobutton",
                        };
                        Grid.SetRow(userTuningClusterRadioButton, 0);
                        Grid.SetColumn(userTuningClusterRadioButton, 0);
                        userTuning_cluster_container.Children.Add(userTuningClusterRadioButton);

                        ParametricSectionCluster userTuningCluster = new ParametricSectionCluster()
                        {
                            Tag = indexSection,
                            Width = 48.0,
                            Height = double.NaN,
                            Margin = new Thickness(4.0),
                            FontFamily = this.FontFamily,
                            Foreground = this.Foreground,
                            FontSize = this.FontSize,
                            Style = this.FindResource("Qualenia.ParametricSectionClusterStyle") as Style,
                            DataContext = this,
                        };
                        // The cluster's template is applied before its Section is set.
                        userTuningCluster.ApplyTemplate();

                        // The cluster gets the section object itself, not a copy, so its edits
                        // change UserTuning.Sections directly.
                        userTuningCluster.Section = this.UserTuning.Sections[indexSection];
                        userTuningCluster.FilterTypeChanged += UserTuningClusterFilterType_Changed;

                        Grid.SetRow(userTuningCluster, 1);
                        Grid.SetColumn(userTuningCluster, 0);
                        userTuning_cluster_container.Children.Add(userTuningCluster);

                        Border border = new Border()
                        {
                            Tag = indexSection,
                        };
                        border.Child = userTuning_cluster_container;
                        // PreviewMouseUp is tunnelling, so a click on the radio button or on the
                        // cluster inside the column also selects this section.
                        border.PreviewMouseUp += UserTuningSections_MouseUp;

                        Grid.SetRow(border, 0);
                        Grid.SetColumn(border, indexSection);
                        this.equalizer_sections_container.Children.Add(border);
                    }
                    scrollSectionsContainer.Content = this.equalizer_sections_container;

                    this.PART_ContentGrid.Children.Add(scrollSectionsContainer);
                    // Removing before adding keeps exactly one Loaded subscription however many
                    // times DrawControl runs.
                    this.PART_ContentGrid.Loaded -= PART_ContentGrid_Loaded;
                    this.PART_ContentGrid.Loaded += PART_ContentGrid_Loaded;
                    // Loaded does not fire again for a grid that is already loaded, so the first
                    // selection is queued on the dispatcher at Loaded priority instead. With zero
                    // sections no Border has tag 0, and nothing is selected.
                    if (this.PART_ContentGrid.IsLoaded)
                    {
                        Dispatcher.BeginInvoke(new Action(() => SelectSection(0)), System.Windows.Threading.DispatcherPriority.Loaded);
                    }
                }
            }
        }
        private void PART_ContentGrid_Loaded(object sender, RoutedEventArgs e)
        {
            SelectSection(0);
        }

        /// <summary>
        /// Marks the Border tagged index as checked and every other Border as unchecked, then makes
        /// that section current. If no Border has that tag, the styles are still reset but
        /// indexSelectedSection keeps its old value.
        /// </summary>
        private void SelectSection(int index)
        {
            var scrollViewer = PART_ContentGrid.Children.OfType<ScrollViewer>().FirstOrDefault();
            if (scrollViewer == null) return;

            var container = scrollViewer.Content as Grid;
            if (container == null) return;

            foreach (var border in container.Children.OfType<Border>().ToList())
            {
                if (index == (int)border.Tag)
                {
                    border.Style = this.FindResource("Qualenia.BorderClusterCheckedParametricEqualizerStyle") as Style;

                    var grid = border.Child as Grid;
                    // The column's radio button is the first RadioButton in the grid inside the
                    // Border, as built by DrawControl.
                    RadioButton radio_button = grid?.Children.OfType<RadioButton>().ToList()[0];
                    if (radio_button != null)
                    {
                        radio_button.IsChecked = true;
                        // Set before updating the selection because SetLayout4SelectedSectionType
                        // rewrites editor ranges, knob values and section fields, and the
                        // resulting ValueChanged events must not count as edits.
                        isDataUpdating = true;
                        this.indexSelectedSection = index;
                        this.SelectedSection = this.UserTuning.Sections[this.indexSelectedSection];

                        SetLayout4SelectedSectionType();
                        this.CurrentSectionChanged?.Invoke(this, new System.EventArgs());

                        // If the filter-type drop-down in this column is still open, focus is not
                        // moved and the selection is run again after it closes; otherwise the
                        // radio button takes focus.
                        var combo_box = FindChild<System.Windows.Controls.ComboBox>(border);
                        if (combo_box.IsDropDownOpen)
                        {
                            combo_box.DropDownClosed += (sender,e)=> { Combo_box_DropDownClosed(sender, e, index); };
                        }
                        else
                        {
                            radio_button.Focus();
                        }
                        isDataUpdating = false;
                    }

                }
                else
                {
                    border.Style = this.FindResource("Qualenia.BorderClusterUncheckedParametricEqualizerStyle") as Style;
                }
            }

            // Shows or hides the editor grids only once a section is selected.
            if (this.indexSelectedSection >= 0)
            {
                SetLayout();
            }
        }

        /// <summary>
        /// Handler attached by SelectSection; it reselects the column whose drop-down has just
        /// closed.
        /// </summary>
        private void Combo_box_DropDownClosed(object sender, EventArgs e, int index)
        {
            if (sender is System.Windows.Controls.ComboBox)
            {
                ((System.Windows.Controls.ComboBox)sender).DropDownClosed -= (sender2, e2) => { Combo_box_DropDownClosed(sender2, e2, index); };
                SelectSection(index);
            }

        }
        /// <summary>
        /// Depth-first, pre-order search of the visual tree that returns the parent itself if it is
        /// a T, else the first T among its descendants, else null. ApplyTemplate runs on each
        /// FrameworkElement first so templated children exist before they are counted. For a column
        /// Border the radio button's subtree is searched before the cluster's.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;

            //if the parent is the type we are looking for, return it
            if (parent is T)
                return parent as T;

            //declare a dependency object that we will search for and eventually return
            DependencyObject tempObject = null;
            if (parent is FrameworkElement)
                (parent as FrameworkElement).ApplyTemplate();

            //search all the children of the given parent for the type of T
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                //reset the temp dependency object to null at every child search
                tempObject = null;
                //get the child element of the given parent
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                //search the child and return its dependency object to the tempObject
                tempObject = FindChild<T>(child);

                //as soon as we've found the income type of the child element, end the loop
                if (tempObject != null)
                    break;
            }

            //return the final child element dependency object that we were looking for
            return tempObject as T;
        }
        /// <summary>
        /// Applies the type rules for the selected section and writes into the section itself:
        /// AllPass and Notch get gain 0 with gain and Q disabled; HighPass gets gain 0 and Q 0 with
        /// both disabled; Bypass disables the whole dashboard; other types enable everything. It
        /// then clamps frequency and Q.
        /// </summary>
        private void SetLayout4SelectedSectionType()
        {
            if (UserTuning.Sections[indexSelectedSection].Type == BiquadType.Bypass)
            {
                if (this.PART_DashboardGrid != null)
                {
                    this.PART_DashboardGrid.IsEnabled = false;
                }
            }
            else if (
                (UserTuning.Sections[indexSelectedSection].Type == BiquadType.AllPass)
                ||
                (UserTuning.Sections[indexSelectedSection].Type == BiquadType.Notch)
                )
            {
                UserTuning.Sections[indexSelectedSection].Gain = 0.0f;
                if (this.PART_DashboardGrid != null)
                {
                    this.PART_DashboardGrid.IsEnabled = true;
                }
                if (this.PART_GainGrid != null)
                {
                    this.PART_GainGrid.IsEnabled = false;
                }
                if (this.PART_QGrid != null)
                {
                    this.PART_QGrid.IsEnabled = false;
                }
            }
            else if (UserTuning.Sections[indexSelectedSection].Type == BiquadType.HighPass)
            {
                UserTuning.Sections[indexSelectedSection].Gain = 0.0f;
                // HighPass Q is set to 0, which ParseQ leaves alone because it has no HighPass
                // case, and which IsConsistentData accepts only for HighPass.
                UserTuning.Sections[indexSelectedSection].Q = 0.0f;
                if (this.PART_DashboardGrid != null)
                {
                    this.PART_DashboardGrid.IsEnabled = true;
                }
                if (this.PART_GainGrid != null)
                {
                    this.PART_GainGrid.IsEnabled = false;
                }
                if (this.PART_QGrid != null)
                {
                    this.PART_QGrid.IsEnabled = false;
                }
            }
            else
            {
                if (this.PART_DashboardGrid != null)
                {
                    this.PART_DashboardGrid.IsEnabled = true;
                }
                if (this.PART_GainGrid != null)
                {
                    this.PART_GainGrid.IsEnabled = true;
                }
                if (this.PART_QGrid != null)
                {
                    this.PART_QGrid.IsEnabled = true;
                }
            }
            ParseFrequency();
            ParseQ();
        }

        /// <summary>
        /// Sets the frequency knob and text ranges and clamps the section frequency by type.
        /// LowShelv uses MIN_FREQUENCY_HIGHSHELV..MAX_FREQUENCY, HighShelv uses
        /// MIN_FREQUENCY..MAX_FREQUENCY_LOWSHELV, and every other type uses
        /// MIN_FREQUENCY..MAX_FREQUENCY.
        /// </summary>
        private void ParseFrequency()
        {
            if (UserTuning.Sections[indexSelectedSection].Type == BiquadType.LowShelv)
            {
                if (UserTuning.Sections[indexSelectedSection].Frequency < MainWindow.MIN_FREQUENCY_HIGHSHELV)
                {
                    UserTuning.Sections[indexSelectedSection].Frequency = MainWindow.MIN_FREQUENCY_HIGHSHELV;
                }
                if (UserTuning.Sections[indexSelectedSection].Frequency > MainWindow.MAX_FREQUENCY)
                {
                    UserTuning.Sections[indexSelectedSection].Frequency = MainWindow.MAX_FREQUENCY;
                }

                // The text box ranges are set inside the knob's null check, so they are left as
                // they were when the knob part is missing.
                if (this.PART_FrequencyKnob != null)
                {
                    var frequency = UserTuning.Sections[indexSelectedSection].Frequency;
                    // arrange the knob
                    this.PART_FrequencyKnob.MinValue = MainWindow.MIN_FREQUENCY_HIGHSHELV;
                    this.PART_FrequencyKnob.MaxValue = MainWindow.MAX_FREQUENCY;
                    //// arrange the text box
                    this.PART_FrequencyText.Minimum = MainWindow.MIN_FREQUENCY_HIGHSHELV;
                    this.PART_FrequencyText.Maximum = MainWindow.MAX_FREQUENCY;

                    this.PART_FrequencyKnob.Value = frequency;
                }
            }
            else if (UserTuning.Sections[indexSelectedSection].Type == BiquadType.HighShelv)
            {
                if (this.PART_FrequencyKnob != null)
                {
                    // For HighShelv the knob gets the frequency as read before the clamp below.
                    var frequency = UserTuning.Sections[indexSelectedSection].Frequency;
                    // arrange the knob
                    this.PART_FrequencyKnob.MinValue = MainWindow.MIN_FREQUENCY;
                    this.PART_FrequencyKnob.MaxValue = MainWindow.MAX_FREQUENCY_LOWSHELV;
                    //// arrange the text box
                    this.PART_FrequencyText.Minimum = MainWindow.MIN_FREQUENCY;
                    this.PART_FrequencyText.Maximum = MainWindow.MAX_FREQUENCY_LOWSHELV;
                    this.PART_FrequencyKnob.Value = frequency;
                }

                if (UserTuning.Sections[indexSelectedSection].Frequency < MainWindow.MIN_FREQUENCY)
                {
                    UserTuning.Sections[indexSelectedSection].Frequency = MainWindow.MIN_FREQUENCY;
                }
                if (UserTuning.Sections[indexSelectedSection].Frequency > MainWindow.MAX_FREQUENCY_LOWSHELV)
                {
                    UserTuning.Sections[indexSelectedSection].Frequency = MainWindow.MAX_FREQUENCY_LOWSHELV;
                }
            }
            else
            {
                if (this.PART_FrequencyKnob != null)
                {
                    // arrange the knob
                    this.PART_FrequencyKnob.MinValue = MainWindow.MIN_FREQUENCY;
                    this.PART_FrequencyKnob.MaxValue = MainWindow.MAX_FREQUENCY;
                    //// arrange the text box
                    this.PART_FrequencyText.Minimum = MainWindow.MIN_FREQUENCY;
                    this.PART_FrequencyText.Maximum = MainWindow.MAX_FREQUENCY;
                }

                if (UserTuning.Sections[indexSelectedSection].Frequency < MainWindow.MIN_FREQUENCY)
                {
                    UserTuning.Sections[indexSelectedSection].Frequency = MainWindow.MIN_FREQUENCY;
                }
                if (UserTuning.Sections[indexSelectedSection].Frequency > MainWindow.MAX_FREQUENCY)
                {
                    UserTuning.Sections[indexSelectedSection].Frequency = MainWindow.MAX_FREQUENCY;
                }
            }
        }
        /// <summary>
        /// Clamps Q into the range for the selected type and sets the knob and text ranges to
        /// match. For example, Notch with Q 0.2 becomes 0.5. Bypass and HighPass have no case, so
        /// their Q is left unchanged.
        /// </summary>
        private void ParseQ()
        {
            if (UserTuning.Sections[indexSelectedSection].Type == BiquadType.Parametric)
            {
                if (this.PART_QKnob != null)
                {
                    //// arrange the knob
                    this.PART_QKnob.MinValue = MIN_Q_PEAK;
                    this.PART_QKnob.MaxValue = MAX_Q_PEAK;
                    //// arrange the text box
                    this.PART_QText.Minimum = MIN_Q_PEAK;
                    this.PART_QText.Maximum = MAX_Q_PEAK;
                }

                if (UserTuning.Sections[indexSelectedSection].Q < MIN_Q_PEAK)
                {
                    UserTuning.Sections[indexSelectedSection].Q = MIN_Q_PEAK;
                }
                if (UserTuning.Sections[indexSelectedSection].Q > MAX_Q_PEAK)
                {
                    UserTuning.Sections[indexSelectedSection].Q = MAX_Q_PEAK;
                }

            }
            else if ((UserTuning.Sections[indexSelectedSection].Type == BiquadType.LowShelv) ||
                         (UserTuning.Sections[indexSelectedSection].Type == BiquadType.HighShelv))
            {
                if (this.PART_QKnob != null)
                {
                    //// arrange the knob
                    this.PART_QKnob.MinValue = MIN_Q_SHELV;
                    this.PART_QKnob.MaxValue = MAX_Q_SHELV;
                    // arrange the text box
                    this.PART_QText.Minimum = MIN_Q_SHELV;
                    this.PART_QText.Maximum = MAX_Q_SHELV;
                }
                if (UserTuning.Sections[indexSelectedSection].Q < MIN_Q_SHELV)
                {
                    UserTuning.Sections[indexSelectedSection].Q = MIN_Q_SHELV;
                }
                if (UserTuning.Sections[indexSelectedSection].Q > MAX_Q_SHELV)
                {
                    UserTuning.Sections[indexSelectedSection].Q = MAX_Q_SHELV;
                }
            }
            else if (UserTuning.Sections[indexSelectedSection].Type == BiquadType.AllPass)
            {
                if (this.PART_QKnob != null)
                {
                    //// arrange the knob
                    this.PART_QKnob.MinValue = MIN_Q_ALLPASS;
                    this.PART_QKnob.MaxValue = MAX_Q_ALLPASS;
                    //// arrange the text box
                    this.PART_QText.Minimum = MIN_Q_ALLPASS;
                    this.PART_QText.Maximum = MAX_Q_ALLPASS;
                }
                if (UserTuning.Sections[indexSelectedSection].Q < MIN_Q_ALLPASS)
                {
                    UserTuning.Sections[indexSelectedSection].Q = MIN_Q_ALLPASS;
                }
                if (UserTuning.Sections[indexSelectedSection].Q > MAX_Q_ALLPASS)
                {
                    UserTuning.Sections[indexSelectedSection].Q = MAX_Q_ALLPASS;
                }
            }
            else if (UserTuning.Sections[indexSelectedSection].Type == BiquadType.Notch)
            {
                if (this.PART_QKnob != null)
                {
                    //// arrange the knob
                    this.PART_QKnob.MinValue = MIN_Q_NOTCH;
                    this.PART_QKnob.MaxValue = MAX_Q_NOTCH;
                    //// arrange the text box
                    this.PART_QText.Minimum = MIN_Q_NOTCH;
                    this.PART_QText.Maximum = MAX_Q_NOTCH;
                }
                if (UserTuning.Sections[indexSelectedSection].Q < MIN_Q_NOTCH)
                {
                    UserTuning.Sections[indexSelectedSection].Q = MIN_Q_NOTCH;
                }
                if (UserTuning.Sections[indexSelectedSection].Q > MAX_Q_NOTCH)
                {
                    UserTuning.Sections[indexSelectedSection].Q = MAX_Q_NOTCH;
                }
            }
        }


        #region events
        /// <summary>
        /// Selects the column that was clicked, using the index stored in its Border Tag.
        /// </summary>
        private void UserTuningSections_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SelectSection((int)(sender as Border)?.Tag);
        }

        /// <summary>
        /// Runs when a column's cluster reports a new filter type. It works on that column's
        /// section, which may differ from the selected one, and then follows the same path as a
        /// value edit: synthesize, evaluate, report, update baseline, send.
        /// </summary>
        private void UserTuningClusterFilterType_Changed(object sender, EventArgs e)
        {
            if (this.UserTuning == null)
            {
                return;
            }
            ParametricSectionCluster cluster = sender as ParametricSectionCluster;
            if (cluster == null)
            {
                return;
            }
            int indexSection = (int)cluster.Tag;
            if (indexSection < 0)
            {
                return;
            }

            // Raised while the layout code clamps values and moves knobs, and cleared on both
            // exits below.
            isDataUpdating = true;
            // Compares the changed section with the selected one using Equals; only when they
            // match are the type-dependent layout and clamping run again. SetLayout below always
            // uses the selected section.
            if (this.UserTuning.Sections[indexSection].Equals(this.UserTuning.Sections[this.indexSelectedSection]))
            {
                SetLayout4SelectedSectionType();
            }
            SetLayout();

            if (!IsConsistentData(this.UserTuning.Sections[indexSection]))
            {
                this.isDataUpdating = false;
                return;
            }
            this.UserTuning.Sections[indexSection].Synthesis();
            this.UserTuning.Sections[indexSection].EvaluateFrequencyResponse();
            this.UserTuning.EvaluateFrequencyResponse();
            this.DataChanged?.Invoke(this, new DataChangedEventArgs(prevUserTuning.Sections[indexSection], this.UserTuning.Sections[indexSection]));
            prevUserTuning.Sections[indexSection].CopyFrom(this.UserTuning.Sections[indexSection]);

            if (this.SectionChangedCommand != null)
            {
                CommandArgsUserTuningSection args = new CommandArgsUserTuningSection()
                {
                    Sections = new BiquadSection[] { this.UserTuning.Sections[indexSection] },
                };
                if (this.SectionChangedCommand.CanExecute(null))
                {
                    this.SectionChangedCommand.Execute(args);
                    // After a successful Execute, the calling thread is blocked for
                    // WAIT_DELAY_COMMAND_INMS milliseconds before the flag is cleared.
                    System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                }
            }

            this.isDataUpdating = false;
        }


        #endregion events

        #region IDestroyer

        /// <summary>
        /// Detaches the text box handlers and the FilterTypeChanged handler of every cluster in the
        /// current column tree. Border mouse handlers and the grid's Loaded handler stay attached.
        /// </summary>
        public void Destroyer()
        {
            if (PART_GainText != null)
            {
                this.PART_GainText.ValueChanged -= OnSection_ValuesChanged;
            }
            if (PART_FrequencyText != null)
            {
                this.PART_FrequencyText.ValueChanged -= OnSection_ValuesChanged;
            }
            if (PART_QText != null)
            {
                this.PART_QText.ValueChanged -= OnSection_ValuesChanged;
            }

            if (PART_ContentGrid != null)
            {
                var list = PART_ContentGrid.Children.OfType<ScrollViewer>().ToList();
                if (list.Count > 0)
                {
                    var scrollViewer = list[0];
                    if (scrollViewer != null)
                    {
                        var container = scrollViewer.Content as Grid;
                        if (container != null)
                        {
                            foreach (var border in container.Children.OfType<Border>().ToList())
                            {
                                var grid = border.Child as Grid;
                                if (grid != null)
                                {
                                    foreach (var cluster in grid.Children.OfType<ParametricSectionCluster>().ToList())
                                    {
                                        cluster.FilterTypeChanged -= UserTuningClusterFilterType_Changed;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion IDestroyer

        #region INotifyDataChanged
        /// <summary>
        /// Raised with the baseline section and the edited section after each accepted edit or
        /// filter type change.
        /// </summary>
        public event DataChangedEventHandler DataChanged;
        #endregion INotifyDataChanged

        #region CurrentSectionChanged

        /// <summary>
        /// Raised from SelectSection after a section becomes current and its layout has been
        /// applied.
        /// </summary>
        public event EventHandler CurrentSectionChanged;

        #endregion
    }
}
