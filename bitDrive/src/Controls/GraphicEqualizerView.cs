/*
 * Shows the sections of a CEqualizer as a horizontally scrolling row of GraphicSectionCluster
 * controls, one per section, rebuilt by DrawControl whenever the template is applied or Equalizer
 * is replaced. A gain change in a cluster recomputes that section and the total response, raises
 * DataChanged with the snapshot section and the current one, updates the snapshot, then sends the
 * section through SectionChangedCommand. Focus, keyboard focus and mouse-wheel events on a cluster
 * set SelectedSection and colour its gain slider, and losing focus clears both. The snapshot
 * prevEqualizer is taken from Equalizer.Clone() on each assignment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using static Controls.NumericTextBox;
using CommandRequest;
using Interfaces;
using DataModels;
using DataInterfaces;

namespace Controls
{
    public class GraphicEqualizerView : Control, IDestroyer, INotifyDataChanged
    {
        static GraphicEqualizerView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GraphicEqualizerView), new FrameworkPropertyMetadata(typeof(GraphicEqualizerView)));
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(String), typeof(GraphicEqualizerView),
                new FrameworkPropertyMetadata(String.Empty));

        public static readonly DependencyProperty EqualizerProperty =
            DependencyProperty.Register("Equalizer", typeof(CEqualizer), typeof(GraphicEqualizerView),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnEqualizerChanged)));

        public static readonly DependencyProperty SelectedSectionProperty =
            DependencyProperty.Register("SelectedSection", typeof(BiquadSection), typeof(GraphicEqualizerView),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnSelectedSectionChanged)));
        
        /// <summary>
        /// Holds the gain slider of the most recently focused cluster; its ColorFilter is cleared
        /// before another slider is highlighted.
        /// </summary>
        private GainSlider PART_GainSlider = null;
        private Grid PART_ContentGrid = null;

        public String Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public CEqualizer Equalizer
        {
            get { return (CEqualizer)GetValue(EqualizerProperty); }
            set { SetValue(EqualizerProperty, value); }
        }
        /// <summary>
        /// Supplies the old section value for DataChanged; it is null whenever Equalizer is null.
        /// </summary>
        private CEqualizer prevEqualizer = null;

        /// <summary>
        /// Takes the snapshot before drawing, so the first gain change is compared against the
        /// equalizer as it was when assigned.
        /// </summary>
        private static void OnEqualizerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var eqView = (d as GraphicEqualizerView);

            (d as GraphicEqualizerView).prevEqualizer = ((d as GraphicEqualizerView).Equalizer?.Clone()) as CEqualizer;

            eqView.DrawControl();
        }

        public BiquadSection SelectedSection
        {
            get { return (BiquadSection)GetValue(SelectedSectionProperty); }
            // The private setter leaves the selection to the focus handlers inside the control.
            private set { SetValue(SelectedSectionProperty, value); }
        }

        private static void OnSelectedSectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { }

        public RelayCommand<CommandArgsEqualizerSection> SectionChangedCommand { get; set; }

        public event DataChangedEventHandler DataChanged;

        public event EventHandler CurrentSectionChanged;

        public GraphicEqualizerView()
        {
            Equalizer = null;
        }

        #region OVERRIDES
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            
            this.PART_ContentGrid = this.Template.FindName("PART_ContentGrid", this) as Grid;

            DrawControl();
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Clears the content grid and, when an equalizer is set, builds a grid with one auto-width
        /// column per section plus a trailing star column, so clusters pack to the left and the
        /// leftover width goes to the last column. Does nothing before the template supplies
        /// PART_ContentGrid. FindResource throws when a named resource cannot be found.
        /// </summary>
        void DrawControl()
        {
            if (PART_ContentGrid != null)
            {
                PART_ContentGrid.Children.Clear();

                if (Equalizer != null)
                {
                    var scroll = new ScrollViewer()
                    {
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Disabled
                    };

                    var Container = new Grid();

                    // A thin centre line drawn behind the clusters; its column span is set once
                    // the section columns exist.
                    var whiteLine = new Rectangle()
                    {
                        Margin = new Thickness(30, 0, 30, 0),
                        Height = 0.1,
                        Fill = (Brush)FindResource("Qualenia.White.Foreground"),
                        VerticalAlignment = VerticalAlignment.Center
                    };

                    Container.Children.Add(whiteLine);

                    for (int i = 0; i < Equalizer.Sections.Length; i++)
                    {
                        Container.ColumnDefinitions.Add(new ColumnDefinition() {
                            Width = GridLength.Auto });

                        // Tag holds the section index, which the event handlers read back to reach
                        // Equalizer.Sections.
                        var graphicSection = new GraphicSectionCluster()
                        {
                            Tag = i,
                            Width = 40,
                            Height = Double.NaN,
                            Margin = new Thickness(20, 2, 2, 2),
                            Foreground = this.Foreground,
                            FontFamily = this.FontFamily,
                            FontSize = 12,
                            Style = (Style)FindResource("Qualenia.GraphicSectionClusterStyle")
                        };

                        graphicSection.ApplyTemplate();
                        graphicSection.Section = Equalizer.Sections[i];
                        graphicSection.GainChanged += OnSection_ValuesChanged;
                        graphicSection.GotFocus += OnSection_GotFocus;
                        graphicSection.GotKeyboardFocus += OnSection_GotFocus;
                        // MouseWheel also goes to the focus handler, which moves keyboard focus to
                        // the slider only when the wheel raised the event.
                        graphicSection.MouseWheel += OnSection_GotFocus;
                        graphicSection.LostFocus += OnSection_LostFocus;
                        graphicSection.LostKeyboardFocus += OnSection_LostFocus;
                        Grid.SetColumn(graphicSection, i);

                        Container.Children.Add(graphicSection);

                        // Only PeakingEQ sections stay editable; every other type is shown
                        // disabled.
                        if (Equalizer.Sections[i].Type != (byte)CEqualizerType.PeakingEQ)
                        {
                            graphicSection.IsEnabled = false;
                        }
                    }

                    Container.ColumnDefinitions.Add(
                        new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        });

                    Grid.SetColumn(whiteLine, 0);
                    // Length + 1 covers all section columns plus the trailing star column.
                    Grid.SetColumnSpan(whiteLine, Equalizer.Sections.Length + 1);

                    scroll.Content = Container;
                    PART_ContentGrid.Children.Add(scroll);
                }
            }
        }

        /// <summary>
        /// Resets the old slider's highlight and selects the section given by the cluster's Tag. It
        /// then searches the cluster's visual tree for GainSliders named PART_GainSlider, keeps the
        /// last match and colours it with Foreground. The cast throws unless Foreground is a
        /// SolidColorBrush. CurrentSectionChanged is raised on every call, including repeated focus
        /// on the same cluster.
        /// </summary>
        private void OnSection_GotFocus(object sender, RoutedEventArgs e)
        {
            var section = sender as GraphicSectionCluster;

            if (section == null)
            {
                return;
            }

            var index = (int)section.Tag;

            if (index < 0)
            {
                return;
            }

            if (PART_GainSlider != null)
            {
                PART_GainSlider.ColorFilter = Brushes.Transparent;
            }

            SelectedSection = Equalizer.Sections[index];

            foreach (var gs in FindVisualChildren<GainSlider>(section))
            {
                if (gs.Name == "PART_GainSlider")
                {
                    PART_GainSlider = gs;

                    if (e.RoutedEvent.Name == "MouseWheel")
                    {
                        Keyboard.Focus(gs);
                    }
                }
            }

            if (PART_GainSlider != null)
            {
                PART_GainSlider.ColorFilter = (SolidColorBrush)Foreground;
            }

            CurrentSectionChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Clears the highlight and the selection only when a slider has been stored earlier.
        /// </summary>
        private void OnSection_LostFocus(object sender, RoutedEventArgs e)
        {
            if (PART_GainSlider != null)
            {
                PART_GainSlider.ColorFilter = Brushes.Transparent;
                SelectedSection = null;
            }
        }

        /// <summary>
        /// Walks the visual tree depth-first in pre-order: each matching child is yielded before
        /// its own descendants, and the starting object itself is never yielded.
        /// </summary>
        static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);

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
        /// Order matters here. The section is resynthesised and both its response and the total
        /// response are recomputed before DataChanged. DataChanged receives the snapshot section
        /// before CopyFrom overwrites it, so handlers see the old and the new values.
        /// </summary>
        private void OnSection_ValuesChanged(object sender, double value)
        {
            var section = sender as GraphicSectionCluster;

            if(section == null)
            {
                return;
            }

            var index = (int)section.Tag;

            if (index < 0)
            {
                return;
            }

            Equalizer.Sections[index].Synthesis();
            Equalizer.Sections[index].EvaluateFrequencyResponse();
            Equalizer.EvaluateTotalFrequencyResponse();

            DataChanged?.Invoke(this, new DataChangedEventArgs(prevEqualizer.Sections[index], Equalizer.Sections[index]));
            prevEqualizer.Sections[index].CopyFrom(Equalizer.Sections[index]);

            if (SectionChangedCommand != null)
            {
                // The notification carries only the changed section, together with the equalizer's
                // memory and output channel references.
                var notification = new CommandArgsEqualizerSection()
                {
                    MemoryRef = Equalizer.MemoryRef,
                    OutputChannelRef = Equalizer.OutputChannelRef,
                    Sections = new BiquadSection[] { Equalizer.Sections[index]}
                };

                // CanExecute is queried with null, not with the notification.
                if (SectionChangedCommand.CanExecute(null))
                {
                    SectionChangedCommand.Execute(notification);
                }
            }
        }

        #endregion

        /// <summary>
        /// Detaches GainChanged from each cluster in the grid inside the first ScrollViewer that
        /// DrawControl added. Returns at once when the template has not been applied.
        /// </summary>
        public void Destroyer()
        {
            if (PART_ContentGrid == null)
            {
                return;
            }

            // Remove item control template children event handlers
            var scrollViewers = PART_ContentGrid.Children
                .OfType<ScrollViewer>()
                .ToList();

            if (scrollViewers.Count > 0)
            {
                var scrollViewer = scrollViewers[0];

                if (scrollViewer != null)
                {
                    // DrawControl always sets a Grid as the ScrollViewer content, so this cast
                    // matches what it builds.
                    var grid = (Grid)scrollViewer.Content;

                    if (grid != null)
                    {
                        var graphicSectionClusters = grid.Children
                            .OfType<GraphicSectionCluster>()
                            .ToList();

                        foreach (var graphicSection in graphicSectionClusters)
                        {
                            graphicSection.GainChanged -= OnSection_ValuesChanged;
                        }
                    }
                }
            }            
        }
    }
}
