/*
 * Displays a user tuning as a horizontally scrolling row of per-section gain controls and pushes
 * gain edits back into the tuning. Setting UserTuning snapshots a clone into prevUserTuning and
 * rebuilds the row through DrawControl, which only draws once OnApplyTemplate has found
 * PART_ContentGrid. Focus, keyboard focus or a mouse wheel on a section makes it the
 * SelectedSection and highlights its slider. A gain change recomputes that section and the total
 * response, raises DataChanged with the snapshot as the old value, refreshes the snapshot and runs
 * SectionChangedCommand. Destroyer detaches the gain handlers from the clusters built by
 * DrawControl.
 */
namespace Controls
{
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

    /// <seealso cref="System.Windows.Controls.Control" />
    /// <seealso cref="Interfaces.IDestroyer" />
    /// <seealso cref="DataInterfaces.INotifyDataChanged" />
    public class GraphicUserTuningView : Control, IDestroyer, INotifyDataChanged
    {
        /// <summary>
        /// The title property
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(GraphicUserTuningView), new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// The user tuning property
        /// </summary>
        public static readonly DependencyProperty UserTuningProperty =
        DependencyProperty.Register(nameof(UserTuning),
                                    typeof(CUserTuning),
                                    typeof(GraphicUserTuningView),
                                    new FrameworkPropertyMetadata(OnUserTuningChanged));

        /// <summary>
        /// Gets or sets the user tuning.
        /// </summary>
        /// <value>
        /// The user tuning.
        /// </value>
        public CUserTuning UserTuning
        {
            get { return (CUserTuning)GetValue(UserTuningProperty); }
            set { SetValue(UserTuningProperty, value); }
        }

        /// <summary>
        /// The previous user tuning
        /// </summary>
        private CUserTuning prevUserTuning;

        /// <summary>
        /// Called when [user tuning changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The e.</param>
        private static void OnUserTuningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicUserTuningView eqgraphicSectionView = d as GraphicUserTuningView;
            // The clone is the baseline that OnSection_ValuesChanged reports as the previous
            // section value; with a null tuning it stays null.
            eqgraphicSectionView.prevUserTuning = (eqgraphicSectionView).UserTuning?.Clone() as CUserTuning;

            // Each new tuning rebuilds every cluster, so any highlighted slider belongs to the old
            // row.
            eqgraphicSectionView.DrawControl();
        }

        /// <summary>
        /// The selected section property
        /// </summary>
        public static readonly DependencyProperty SelectedSectionProperty =
        DependencyProperty.Register(nameof(SelectedSection),
                                    typeof(BiquadSection),
                                    typeof(GraphicUserTuningView),
                                    new FrameworkPropertyMetadata(OnSelectedSectionChanged));

        /// <summary>
        /// Gets or sets the section of (eq) used by the graphic section view.
        /// </summary>
        /// <value>
        /// The selected section.
        /// </value>
        public BiquadSection SelectedSection
        {
            get { return (BiquadSection)GetValue(SelectedSectionProperty); }
            private set { SetValue(SelectedSectionProperty, value); }
        }

        /// <summary>
        /// Called when [selected section changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The e.</param>
        private static void OnSelectedSectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets the section changed command.
        /// </summary>
        /// <value>
        /// The section changed command.
        /// </value>
        public RelayCommand<CommandArgsUserTuningSection> SectionChangedCommand { get; set; }

        static GraphicUserTuningView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GraphicUserTuningView), new FrameworkPropertyMetadata(typeof(GraphicUserTuningView)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicUserTuningView"/> class.
        /// </summary>
        public GraphicUserTuningView()
            : base()
        {
            this.UserTuning = null;
        }

        /// <summary>
        /// The part_ content grid
        /// </summary>
        private Grid PART_ContentGrid;

        /// <summary>
        /// Called when [apply template].
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_ContentGrid = Template.FindName("PART_ContentGrid", this) as Grid;

            // Drawing here covers a UserTuning assigned before the template existed, because
            // DrawControl skips all work while PART_ContentGrid is null.
            DrawControl();
        }

        /// <summary>
        /// Occurs when the data has changed.
        /// </summary>
        public event DataChangedEventHandler DataChanged;

        /// <summary>
        /// Draws the control.
        /// </summary>
        private void DrawControl()
        {
            if (PART_ContentGrid != null)
            {
                // Clearing first means each call replaces the whole row instead of appending to
                // it.
                PART_ContentGrid.Children.Clear();

                if (UserTuning != null)
                {
                    ScrollViewer scrollViewer = new ScrollViewer()
                    {
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Disabled
                    };

                    Grid grid = new Grid();
                    // This thin line is added first so the clusters added later sit above it,
                    // forming a centre line behind the sliders.
                    Rectangle rectangle = new Rectangle()
                    {
                        Margin = new Thickness(30, 0, 30, 0),
                        Height = 0.1,
                        Fill = FindResource("Qualenia.White.Foreground") as Brush,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    grid.Children.Add(rectangle);

                    for (int i = 0; i < UserTuning.Sections.Length; i++)
                    {
                        // One auto-width column per section, so a cluster's column index matches
                        // its section index.
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

                        // Tag holds the section index that the focus and gain handlers cast back
                        // to int to find the matching entry in UserTuning.Sections.
                        GraphicSectionCluster graphicSectionCluster = new GraphicSectionCluster()
                        {
                            Tag = i,
                            Width = 40,
                            Height = double.NaN,
                            Margin = new Thickness(20, 2, 2, 2),
                            Foreground = this.Foreground,
                            FontFamily = this.FontFamily,
                            FontSize = 12,
                            Style = FindResource("Qualenia.GraphicSectionClusterStyle") as Style
                        };
                        // Forcing the template now lets the cluster's OnApplyTemplate find
                        // PART_GainText and hook it to GainChanged before the section is assigned
                        // and events are attached.
                        graphicSectionCluster.ApplyTemplate();
                        graphicSectionCluster.Section = UserTuning.Sections[i];
                        graphicSectionCluster.GainChanged += OnSection_ValuesChanged;
                        graphicSectionCluster.GotFocus += OnSection_GotFocus;
                        graphicSectionCluster.GotKeyboardFocus += OnSection_GotFocus;
                        // MouseWheelEventArgs derives from RoutedEventArgs, so the focus handler
                        // also serves the wheel event and checks the routed event name to tell
                        // them apart.
                        graphicSectionCluster.MouseWheel += OnSection_GotFocus;


                        Grid.SetColumn(graphicSectionCluster, i);

                        grid.Children.Add(graphicSectionCluster);
                    }

                    // A final star column takes the leftover width; for 8 sections there are 9
                    // columns, clusters fill columns 0 to 7 and column 8 stretches.
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    Grid.SetColumn(rectangle, 0);
                    // Spanning Sections.Length + 1 columns lets the centre line run under every
                    // cluster and the stretching column.
                    Grid.SetColumnSpan(rectangle, UserTuning.Sections.Length + 1);

                    scrollViewer.Content = grid;

                    PART_ContentGrid.Children.Add(scrollViewer);
                }
            }
        }

        /// <summary>
        /// Last highlighted slider, found inside a cluster's visual tree rather than in this
        /// control's template; kept so its highlight can be cleared when another section gets
        /// focus.
        /// </summary>
        private GainSlider PART_GainSlider;

        /// <summary>
        /// Called when [section got focus].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnSection_GotFocus(object sender, RoutedEventArgs e)
        {
            GraphicSectionCluster section;
            int i;

            section = sender as GraphicSectionCluster;

            if (section == null)
            {
                return;
            }

            i = (int)section.Tag;

            if (i < 0)
            {
                return;
            }

            if (PART_GainSlider != null)
            {
                // The previous highlight is cleared before the new slider is looked up, so only
                // one slider shows the white filter at a time.
                PART_GainSlider.ColorFilter = Brushes.Transparent;
            }

            // UserTuning.Sections[i] is the same object the cluster received as its Section in
            // DrawControl.
            SelectedSection = UserTuning.Sections[i];

            IEnumerable<GainSlider> collection = FindVisualChildren<GainSlider>(section);

            // Every GainSlider named PART_GainSlider in the cluster is visited, and the last one
            // found becomes the stored slider.
            foreach (GainSlider obj in collection)
            {
                if (obj.Name == "PART_GainSlider")
                {
                    PART_GainSlider = obj;
                    // Only a wheel event moves keyboard focus to the slider, because focus events
                    // already come with focus inside the cluster.
                    if (e.RoutedEvent.Name == "MouseWheel")
                    {
                        Keyboard.Focus(obj);
                    }

                }
            }
            if (PART_GainSlider != null)
            {
                PART_GainSlider.ColorFilter = PaintHelper.PaintToSolidBrush(PaintHelper.ColorToPaint(Colors.White));
            }

            // Raised after SelectedSection is set, so listeners can read the new selection.
            CurrentSectionChanged?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Walks the visual tree depth first, yielding each matching child before its own
        /// descendants; it yields nothing for a null root or an element whose template has not
        /// built any children.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Called when a control's section's values changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="value">The value.</param>
        private void OnSection_ValuesChanged(object sender, double value)
        {
            GraphicSectionCluster section;
            int i;

            section = sender as GraphicSectionCluster;

            if (section == null)
            {
                return;
            }

            i = (int)section.Tag;

            if (i < 0)
            {
                return;
            }

            // Synthesis and the section's own response are recomputed before the total, since the
            // total response is evaluated over the sections.
            UserTuning.Sections[i].Synthesis();
            UserTuning.Sections[i].EvaluateFrequencyResponse();

            UserTuning.EvaluateTotalFrequencyResponse();

            // The old value comes from the snapshot and the new one is the live section;
            // prevUserTuning is null when UserTuning was null at assignment time.
            DataChanged?.Invoke(this, new DataChangedEventArgs(prevUserTuning.Sections[i], UserTuning.Sections[i]));
            // Updating the snapshot after raising the event makes the next change report this
            // value as its previous one; for a gain moving from 0 to 3 and then to 5, the second
            // event carries 3 as old.
            prevUserTuning.Sections[i].CopyFrom(UserTuning.Sections[i]);

            if (SectionChangedCommand != null)
            {
                // The command receives only the edited section, wrapped in a one-element array.
                CommandArgsUserTuningSection commandArgsSection = new CommandArgsUserTuningSection()
                {
                    Sections = new BiquadSection[1] {
            UserTuning.Sections[i] }
                };

                // CanExecute is asked with null while Execute receives the section arguments.
                if (SectionChangedCommand.CanExecute(null))
                {
                    SectionChangedCommand.Execute(commandArgsSection);
                }
            }
        }

        /// <summary>
        /// Occurs when [current section changed].
        /// </summary>
        public event EventHandler CurrentSectionChanged;

        /// <summary>
        /// Destroyers this instance.
        /// </summary>
        public void Destroyer()
        {
            if (PART_ContentGrid == null)
            {
                return;
            }

            // DrawControl adds exactly one ScrollViewer to PART_ContentGrid, so the first match
            // holds the cluster grid.
            List<ScrollViewer> list = PART_ContentGrid.Children.OfType<ScrollViewer>().ToList();

            if (list.Count > 0)
            {
                ScrollViewer scrollViewer = list[0];

                if (scrollViewer != null)
                {
                    Grid grid = scrollViewer.Content as Grid;

                    if (grid != null)
                    {
                        List<GraphicSectionCluster> list2 = grid.Children.OfType<GraphicSectionCluster>().ToList();
                        foreach (GraphicSectionCluster section in list2)
                        {
                            // Only the GainChanged subscription is detached here; the focus and
                            // mouse wheel handlers attached in DrawControl remain attached.
                            section.GainChanged -= OnSection_ValuesChanged;
                        }
                    }

                }
            }
        }
    }
}
