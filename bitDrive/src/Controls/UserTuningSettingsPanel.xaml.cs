/*
 * Edits one CUserTuning equalizer object in a templated WPF control and plots its response.
 * Depending on UserTuning.Type it places an empty panel, a parametric view or a graphic view in
 * the content grid, and it draws the total response, the selected section's dashed curve and one
 * marker per section on a log-frequency graph. prevUserTuning holds a snapshot of the last
 * reported state: each DataChanged event passes it as the old value, and it is then synced with
 * CopyFrom. isDataUpdating mutes the handlers while UserTuning is being assigned. EvaluateWPoints
 * must fill wpoints before SetWPoints, DrawGraph or the pinpoint methods read it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.Windows.Threading;

using CommandRequest;

using DataInterfaces;
using DataModels;

using Culture;


namespace Controls
{
    public class UserTuningSettingsPanel : Control, ILanguage, Interfaces.IDestroyer, DataInterfaces.INotifyDataChanged
    {
        /// <summary>
        /// Holds the items for the type selector. It is replaced with a new instance, not edited in
        /// place, each time UserTuning changes, so bindings pick up the new list.
        /// </summary>
        public static readonly DependencyProperty UserTuningTypesCollectionProperty = DependencyProperty.Register("UserTuningTypesCollection", typeof(ObservableCollection<UserTuningTypeItem>), typeof(UserTuningSettingsPanel), new PropertyMetadata());
        public ObservableCollection<UserTuningTypeItem> UserTuningTypesCollection
        {
            get { return (ObservableCollection<UserTuningTypeItem>)GetValue(UserTuningTypesCollectionProperty); }
            private set { SetValue(UserTuningTypesCollectionProperty, value); }
        }

        public static readonly DependencyProperty UserTuningProperty = DependencyProperty.Register("UserTuning", typeof(CUserTuning), typeof(UserTuningSettingsPanel), new FrameworkPropertyMetadata(OnUserTuningChanged));
        /// <summary>
        /// While the value is stored, isDataUpdating is true, so handlers reached from the change
        /// callback or from bindings return early. Bindings and direct SetValue calls bypass this
        /// CLR wrapper, so the flag stays false in those paths.
        /// </summary>
        public CUserTuning UserTuning
        {
            get { return (CUserTuning)GetValue(UserTuningProperty); }
            set 
            {
                isDataUpdating = true;
                SetValue(UserTuningProperty, value);
                isDataUpdating = false;
            }
        }
        /// <summary>
        /// Clones the new tuning into prevUserTuning so later DataChanged events have an
        /// independent old state. A null value keeps the previous clone. The views and graph are
        /// rebuilt only once the template part exists; before that, the deferred call in
        /// OnApplyTemplate does the drawing. DrawGraph is guarded because it dereferences
        /// UserTuning.
        /// </summary>
        static void OnUserTuningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UserTuningSettingsPanel viewer = d as UserTuningSettingsPanel;
            if(viewer.UserTuning != null)
            { 
                viewer.prevUserTuning = (CUserTuning)viewer.UserTuning.Clone();
            }
            viewer.InitializeUserTuningTypesCollection();
            if (viewer.PART_UserTuningContentGrid != null)
            {
                viewer.DrawControl();
                if (viewer.UserTuning != null) { viewer.DrawGraph(); }
                viewer.SetCommands();
            }
        }


        // Commands.
        public RelayCommand<CommandArgsUserTuningTag> TagChangedCommand { get; set; }
        private RelayCommand<CommandArgsUserTuningSection> sectionChangedCommand;
        /// <summary>
        /// The setter pushes the new command into whichever view is active, so a command assigned
        /// after the views are built still reaches them.
        /// </summary>
        public RelayCommand<CommandArgsUserTuningSection> SectionChangedCommand 
        {
            get { return sectionChangedCommand; }
            set
            {
                sectionChangedCommand = value;
                SetCommands();
            }
        }
        public RelayCommand<CommandArgsUserTuningType> TypeChangedCommand { get; set; }
        public RelayCommand<CommandArgsUserTuningBypassRestore> BypassRestoreChangedCommand { get; set; }


        private ILanguagePack languagePack;
        /// <summary>
        /// Setting a pack relabels the type items, the title and the tooltips at once.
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

        public static readonly DependencyProperty SamplingFrequencyProperty = DependencyProperty.Register("SamplingFrequency", typeof(byte), typeof(UserTuningSettingsPanel), new FrameworkPropertyMetadata());
        public byte SamplingFrequency
        {
            get { return (byte)GetValue(SamplingFrequencyProperty); }
            set { SetValue(SamplingFrequencyProperty, value); }
        }

        public Window Owner { get; set; }

        public static readonly DependencyProperty SelectedSectionProperty = DependencyProperty.Register("SelectedSection", typeof(BiquadSection), typeof(UserTuningSettingsPanel), new FrameworkPropertyMetadata());
        /// <summary>
        /// The getter ignores the registered property store and asks the active view. Type 1 reads
        /// the parametric view and type 2 the graphic view. A null UserTuning, any other type, or a
        /// view that has not been created yet all give null.
        /// </summary>
        public BiquadSection SelectedSection 
        {
            get 
            {
                switch (UserTuning?.Type)
                {
                    case 1: { return parametricUserTuningView?.SelectedSection; }
                    case 2: { return graphicUserTuningView?.SelectedSection; }
                    default: { return null; }
                }
            }
        }

        public static readonly DependencyProperty TitleNameProperty = DependencyProperty.Register("TitleName", typeof(String), typeof(UserTuningSettingsPanel), new FrameworkPropertyMetadata());
        public String TitleName
        {
            get { return (String)GetValue(TitleNameProperty); }
            private set { SetValue(TitleNameProperty, value); }
        }


		public event DataChangedEventHandler DataChanged;

		public Help.HelpId HelpId { get; set; }
		public event Help.HelpRequestEventHandler HelpClicked;

		static UserTuningSettingsPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UserTuningSettingsPanel), new FrameworkPropertyMetadata(typeof(UserTuningSettingsPanel)));
        }


        private TextBox PART_Name;
        private ComboBox PART_UserTuningType;
        private ToggleButton PART_UserTuningBypassToggleButton;
        private Button PART_UserTuningRestoreButton;
        private Grid PART_UserTuningContentGrid;

        private ParametricUserTuningView parametricUserTuningView;
        private GraphicUserTuningView graphicUserTuningView;

        // GraphTools.Graph
        private GraphTools.ScaleHorizontalRuler scaleHorizontalRuler;
        private GraphTools.ScaleHorizontalFeelBands scaleHorizontalFeelBands;
        private GraphTools.ScaleVerticalRuler scaleVertical;
        private GraphTools.PlotLines userTuningPlot;
        private GraphTools.PlotLines userTuningSectionPlot;
        private GraphTools.PinpointMarker[] userTuningSectionsPinpoints;
        private GraphTools.PinpointMarker userTuningPrevSectionPinpoint;
        private GraphTools.GraphGrid graphGrid;
        private Button PART_HelpButton;
        private GraphTools.Graph PART_Graph;

        /// <summary>
        /// True only inside the UserTuning setter. Event handlers check it so that programmatic
        /// assignment does not echo back as user edits or commands.
        /// </summary>
        private bool isDataUpdating = false;

        #region RaiseLevelProperties
        /// <summary>
        /// Starts at 512, but EvaluateWPoints and the resize paths overwrite it with half the graph
        /// width in pixels.
        /// </summary>
        uint frequency_response_length = 512;
        /// <summary>
        /// Normalized angular frequencies in radians per sample, one per plotted point and spaced
        /// evenly on a log scale. The same array is handed to the model, and DrawGraph and
        /// DrawSectionGraph accept a response only when its length matches this array.
        /// </summary>
        double[] wpoints;
        #endregion
        #region ResizeWindow
        System.Windows.Interop.HwndSource WinSource;
        /// <summary>
        /// Standard Win32 message numbers: WM_SIZING arrives repeatedly while a window border is
        /// dragged, and WM_EXITSIZEMOVE arrives once when the drag ends.
        /// </summary>
        const int WM_SIZING = 0x0214;
        const int WM_EXITSIZEMOVE = 0x0232;
        /// <summary>
        /// Set by the first WM_SIZING and cleared after the recompute, so one drag triggers one
        /// recompute.
        /// </summary>
        bool WindowWasResized = false;
        #endregion

        Style emptyPanelStyle;
        Style parametricUserTuningViewStyle;
        Style graphicUserTuningViewStyle;
        Brush graphForeground;
        Brush whiteForeground;


        /// <summary>
        /// Snapshot of the last state reported through DataChanged. Each handler raises the event
        /// with this object as the old data and only then copies the current state into it, so
        /// listeners see before and after values.
        /// </summary>
        CUserTuning prevUserTuning;

        /// <summary>
        /// Every part lookup tolerates a missing element, and the later code checks each field for
        /// null. The style and brush lookups use TryFindResource, so a missing key leaves the field
        /// null instead of throwing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            PART_Name = Template.FindName("PART_Name", this) as TextBox;

            PART_UserTuningType = Template.FindName("PART_UserTuningType", this) as ComboBox;
            if (PART_UserTuningType != null)
            {
                PART_UserTuningType.SelectionChanged += PART_UserTuningType_SelectionChanged;
            }

            PART_UserTuningBypassToggleButton = Template.FindName("PART_UserTuningBypassToggleButton", this) as ToggleButton;
            if (PART_UserTuningBypassToggleButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_UserTuningBypassToggleButton, true);

                PART_UserTuningBypassToggleButton.Checked += PART_UserTuningBypassToggleButton_CheckedUnchecked;
                PART_UserTuningBypassToggleButton.Unchecked += PART_UserTuningBypassToggleButton_CheckedUnchecked;
            }

            PART_UserTuningRestoreButton = Template.FindName("PART_UserTuningRestoreButton", this) as Button;
            if (PART_UserTuningRestoreButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_UserTuningRestoreButton, true);

                PART_UserTuningRestoreButton.Click += PART_UserTuningRestoreButton_Click;
            }

            PART_HelpButton = Template.FindName("PART_HelpButton", this) as Button;
            if (PART_HelpButton != null)
            {
	            ToolTipService.SetShowOnDisabled(PART_HelpButton, true);

	            // The help click reports the sender together with the current HelpId, which is
	            // fixed just below to the equalizer topic.
	            PART_HelpButton.Click += (ls, le) => { HelpClicked?.Invoke(ls, HelpId); };
            }

            PART_UserTuningContentGrid = Template.FindName("PART_UserTuningContentGrid", this) as Grid;
            PART_Graph = Template.FindName("PART_Graph", this) as GraphTools.Graph;

            HelpId = Help.HelpId.USERTUNING_EQUALIZER;

            // The window hook is installed on Loaded and not here, because it needs the Owner
            // window's handle.
            Loaded += OnUserTuningFiltersLoaded;

            SizeChanged += OnSizeChanged;


            emptyPanelStyle = (Style)TryFindResource("Qualenia.EmptyPanelStyle");
            parametricUserTuningViewStyle = (Style)TryFindResource("Qualenia.ParametricUserTuningViewStyle");
            graphicUserTuningViewStyle = (Style)TryFindResource("Qualenia.GraphicUserTuningViewStyle");
            graphForeground = (Brush)TryFindResource("Qualenia.Graph.Foreground");
            whiteForeground = (Brush)TryFindResource("Qualenia.White.Foreground");


            base.OnApplyTemplate();

            KeyDown += UserTuningSettingsPanel_KeyDown;


            // Drawing is deferred to ContextIdle so that layout has run and PART_Graph.ActualWidth
            // holds a real value. EvaluateWPoints derives the point count from that width.
            Dispatcher.BeginInvoke((System.Action)(() =>
            {
                DrawControl();
                DrawGraph();
                SetCommands();

                SetToolTips();
            }), DispatcherPriority.ContextIdle, null);
        }

        /// <summary>
        /// Relabels the items that already exist instead of rebuilding the collection, so the
        /// current selection survives a language change. Items whose value is outside 0–2 keep
        /// their text.
        /// </summary>
        private void SetStrings()
        {
            if (LanguagePack == null) { return; }
            if (UserTuningTypesCollection != null)
            {
                for (int n = 0; n < UserTuningTypesCollection.Count; n++)
                {
                    switch (UserTuningTypesCollection[n].ItemValue)
                    {
                        case 0: { UserTuningTypesCollection[n].ItemDisplay = CultureManager.GetString(LanguagePack, "4.2.1"); break; }
                        case 1: { UserTuningTypesCollection[n].ItemDisplay = CultureManager.GetString(LanguagePack, "4.2.2"); break; }
                        case 2: { UserTuningTypesCollection[n].ItemDisplay = CultureManager.GetString(LanguagePack, "4.2.3"); break; }
                        default: { break; }
                    }
                }
            }

            TitleName = CultureManager.GetString(LanguagePack, "8.4.2");

            SetToolTips();
        }

        private void SetToolTips()
        {
            if(PART_UserTuningBypassToggleButton != null)
            {
                PART_UserTuningBypassToggleButton.ToolTip = CultureManager.GetString(LanguagePack, "100.19");
            }
            if (PART_UserTuningRestoreButton != null)
            {
                PART_UserTuningRestoreButton.ToolTip = CultureManager.GetString(LanguagePack, "100.20");
            }
            if (PART_HelpButton != null)
            {
	            PART_HelpButton.ToolTip = CultureManager.GetString(LanguagePack, "100.12");
            }
        }

        /// <summary>
        /// Writes the name box text into UserTuning.Tag. Nothing happens while the control is
        /// unbound, during a UserTuning assignment, or when the text already equals the tag.
        /// DataChanged is raised before prevUserTuning.Tag is updated, so the old tag is still
        /// visible to listeners. CanExecute is called with null, not with the argument that is then
        /// executed.
        /// </summary>
        public void UserTuningSetName()
        {
            if (
                    PART_Name != null && 
                    UserTuning != null && 
                    !isDataUpdating &&
                    PART_Name.Text != UserTuning.Tag
                )
            {
                UserTuning.Tag = PART_Name.Text;
                    
				DataChanged?.Invoke(this, new DataChangedEventArgs(prevUserTuning, UserTuning));
				prevUserTuning.Tag = UserTuning.Tag;

                if (TagChangedCommand != null)
                {
                    CommandArgsUserTuningTag arg = new CommandArgsUserTuningTag() {
                        TagLength = UserTuning.TagLength,
                        Tag = UserTuning.Tag
                    };
                    if (TagChangedCommand.CanExecute(null))
                    {
                        TagChangedCommand.Execute(arg);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the content area and the graph from scratch. Destroyer detaches the previous
        /// view before a new one is created, and a null UserTuning disables the whole control and
        /// leaves the graph as it was.
        /// </summary>
        private void DrawControl()
        {
            if(PART_UserTuningContentGrid != null)
            {
                PART_UserTuningContentGrid.Children.Clear();
                Destroyer();

                if(UserTuning == null)
                {
                    IsEnabled = false;
                    return;
                }


                IsEnabled = true;
                switch (UserTuning.Type)
                {
                    case 0:
                        {
                            // Type 0 has nothing to edit and shows only a placeholder panel.
                            EmptyPanel emptyPanel = new EmptyPanel()
                            {
                                Style = emptyPanelStyle
                            };
                            PART_UserTuningContentGrid.Children.Add(emptyPanel);

                            break;
                        }
                    case 1: 
                        {
                            parametricUserTuningView = new ParametricUserTuningView()
                            {
                                UserTuning = UserTuning,
                                GainTitle = "G [dB]",
                                FrequencyTitle = "f [Hz]",
                                Foreground = Foreground,
                                QTitle = "Q",
                                Style = parametricUserTuningViewStyle
                            };
                            // The panel subscribes to both events: section selection drives the
                            // dashed curve and marker highlight, and data changes go through
                            // OnDataChanged before being forwarded.
                            parametricUserTuningView.CurrentSectionChanged += ParametricUserTuningView_CurrentSectionChanged;
                            parametricUserTuningView.DataChanged += OnDataChanged;
                            PART_UserTuningContentGrid.Children.Add(parametricUserTuningView);

                            break; 
                        }
                    case 2:
                        { 
                            graphicUserTuningView = new GraphicUserTuningView()
                            {
                                UserTuning = UserTuning,
                                Foreground = Foreground,
                                Style = graphicUserTuningViewStyle
                            };
                            graphicUserTuningView.CurrentSectionChanged += GraphicUserTuningView_CurrentSectionChanged;
                            graphicUserTuningView.DataChanged += OnDataChanged;
                            PART_UserTuningContentGrid.Children.Add(graphicUserTuningView);

                            break;
                        }
                    default: { break; }
                }
            }


            // Existing scales and plots are cleared first, so repeated calls do not stack
            // duplicate rulers or curves on the graph.
            if(PART_Graph != null && UserTuning != null)
            {
                PART_Graph.ClearTopScalesHorizontal();
                PART_Graph.ClearBottomScalesHorizontal();
                PART_Graph.ClearLeftScalesVertical();
                PART_Graph.ClearPlots();

                scaleHorizontalRuler = new GraphTools.ScaleHorizontalRuler()
                {
                    IsLogarithmic = true,
                    Minimum = bitComposer.MainWindow.MIN_FREQUENCY,
                    Maximum = bitComposer.MainWindow.MAX_FREQUENCY,
                    Foreground = graphForeground,
                    Background = Brushes.Transparent,
                    Height = 30,
                    FontSize = 12,
                    FontWeight = FontWeights.DemiBold
                };


                scaleHorizontalFeelBands = new GraphTools.ScaleHorizontalFeelBands()
                {
                    Foreground = graphForeground,
                    Background = Brushes.Transparent,
                };

                scaleVertical = new GraphTools.ScaleVerticalRuler()
                {
                    IsLogarithmic = false,
                    Minimum = bitComposer.MainWindow.MIN_DB,
                    Maximum = bitComposer.MainWindow.MAX_DB,
                    Foreground = graphForeground,
                    Background = Brushes.Transparent,
                    FontSize = 12,
                    FontWeight = FontWeights.DemiBold
                };

                userTuningPlot = new GraphTools.PlotLines()
                {
                    BorderBrush = whiteForeground,
                    BorderThickness = 4,
                    ScaleMode = GraphTools.ScaleModes.LogX,
                    Visibility = System.Windows.Visibility.Visible,
                };
                userTuningPlot.DataCollection.Clear();

                userTuningSectionPlot = new GraphTools.PlotLines()
                {
                    BorderBrush = graphForeground,
                    BorderThickness = 4,
                    ScaleMode = GraphTools.ScaleModes.LogX,
                    PlotDashStyle = DashStyles.Dash,
                };
                // The dashed single-section curve is shown only for parametric tuning (type 1);
                // the graphic mode keeps it hidden.
                if(UserTuning.Type == 1)
                {
                    userTuningSectionPlot.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    userTuningSectionPlot.Visibility = System.Windows.Visibility.Hidden;
                }
                userTuningSectionPlot.DataCollection.Clear();



                // Must run after both plots are created, because it returns early when
                // userTuningPlot is null and it sets the DataView on both plots.
                EvaluateWPoints();

                graphGrid = new GraphTools.GraphGrid()
                {
                    Foreground = graphForeground,
                    Background = Brushes.Transparent,
                    ThicknessGrid = 3,
                    ScaleTypeX = GraphTools.GraphGridScaleType.Logarithmic,
                    ScaleTypeY = GraphTools.GraphGridScaleType.Linear,
                    MinValueX = bitComposer.MainWindow.MIN_FREQUENCY,
                    MaxValueX = bitComposer.MainWindow.MAX_FREQUENCY,
                    MinValueY = bitComposer.MainWindow.MIN_DB,
                    MaxValueY = bitComposer.MainWindow.MAX_DB
                };



                PART_Graph.AddLeftScaleVertical(scaleVertical);


                PART_Graph.AddBottomScaleHorizontal(scaleHorizontalRuler);
                PART_Graph.AddTopScaleHorizontal(scaleHorizontalFeelBands);

                PART_Graph.AddPlot(userTuningPlot);
                PART_Graph.AddPlot(userTuningSectionPlot);
                PART_Graph.AddGrid(graphGrid);



                // The model's sampling frequency is set before SetWPoints, so the responses
                // computed there use the panel's current rate.
                UserTuning.SamplingFrequency = SamplingFrequency;
                SetWPoints();
                // The old markers are removed from the graph before new ones are created.
                // Otherwise each rebuild would leave stale markers plotted.
                DestroySectionsPinpoints();
                CreateSectionsPinpoints();
                DrawSectionsPinpoints();
            }
		}

        /// <summary>
        /// Converts each complex response value to decibels and places it at its frequency in Hz.
        /// For example, a magnitude of 2 gives about 6.02 dB and 0.5 gives about −6.02 dB. The x
        /// value reverses the wpoints formula: w/π·fs/2 gives back the frequency in Hz. The plot's
        /// DataCollection was pre-filled by EvaluateWPoints, so indexed assignment replaces
        /// existing points. A response whose length does not match wpoints is skipped silently.
        /// </summary>
        private void DrawGraph()
        {
            if (userTuningPlot == null) { return; }
            if (UserTuning.FrequencyResponse == null) { return; }
            if (wpoints.Length != UserTuning.FrequencyResponse.Length) { return; }

            double y;
            for (int n = 0; n < wpoints.Length; n++)
            {
                y = 20 * Math.Log10(UserTuning.FrequencyResponse[n].Magnitude);
                double x = wpoints[n] / Math.PI * CDevice.GetSamplingFrequencyHz(SamplingFrequency) / 2;
                userTuningPlot.DataCollection[n] = new Point(x, y);
            }
        }

        /// <summary>
        /// Same conversion as DrawGraph, applied to one section and written into the dashed plot.
        /// </summary>
        private void DrawSectionGraph(BiquadSection section)
        {
            if (section == null || userTuningSectionPlot == null) { return; }
            if (section.FrequencyResponse == null) { return; }
            if (wpoints.Length != section.FrequencyResponse.Length) { return; }

            if(userTuningPlot.DataCollection != null)
            {
                // A z-index of −1 places the dashed section curve beneath siblings left at the
                // default index 0 when hosted in a panel, so the total response stays on top.
                Panel.SetZIndex(userTuningSectionPlot, -1);
            }
            double y;
            for (int n = 0; n < wpoints.Length; n++)
            {
                y = 20 * Math.Log10(section.FrequencyResponse[n].Magnitude);
                double x = wpoints[n] / Math.PI * CDevice.GetSamplingFrequencyHz(SamplingFrequency) / 2;
                userTuningSectionPlot.DataCollection[n] = new Point(x, y);
            }
        }

        /// <summary>
        /// Creates one marker per section. Each marker is positioned by the section's frequency and
        /// gain, inside a DataView that spans the first to last sampled frequency in Hz and the
        /// main window's decibel range. No highlighted marker survives a rebuild, so the
        /// previous-selection reference is reset.
        /// </summary>
        private void CreateSectionsPinpoints()
        {
            if (wpoints.Length == 0) { return; }
            double x0 = wpoints[0] / Math.PI * CDevice.GetSamplingFrequencyHz(SamplingFrequency) / 2;
            double x1 = wpoints[wpoints.Length - 1] / Math.PI * CDevice.GetSamplingFrequencyHz(SamplingFrequency) / 2;
            double y0 = bitComposer.MainWindow.MIN_DB;
            double y1 = bitComposer.MainWindow.MAX_DB;
            GraphTools.DataRect dataView = new GraphTools.DataRect(x0, y0, x1 - x0, y1 - y0);

            userTuningSectionsPinpoints = new GraphTools.PinpointMarker[UserTuning.Sections.Length];
            for(int k = 0; k < userTuningSectionsPinpoints.Length; k++)
            {
                userTuningSectionsPinpoints[k] = new GraphTools.PinpointMarker()
                {
                    BorderBrush = graphForeground,
                    FillBrush = new SolidColorBrush()
                    {
                        Color = Colors.Gray,
                        Opacity = 0.5,
                    },
                    BorderThickness = 2,
                    ScaleMode = GraphTools.ScaleModes.LogX,
                    Shape = GraphTools.PinpointMarker.PinpointMarkerShape.Ellipse,
                    Width = 10,
                    Height = 10,
                };
                userTuningSectionsPinpoints[k].DataView = dataView;
                userTuningSectionsPinpoints[k].DataCollection.Clear();
                userTuningSectionsPinpoints[k].DataCollection.Add(new Point(UserTuning.Sections[k].Frequency, UserTuning.Sections[k].Gain));
                PART_Graph.AddPlot(userTuningSectionsPinpoints[k]);
            }
            userTuningPrevSectionPinpoint = null;
        }

        /// <summary>
        /// Only the DataView changes after a resize: marker positions are in Hz and dB, so they
        /// stay valid when the sampled range is recomputed.
        /// </summary>
        private void UpdateSectionsPinpoints()
        {
            if (userTuningSectionsPinpoints == null) { return; }

            double x0 = wpoints[0] / Math.PI * CDevice.GetSamplingFrequencyHz(SamplingFrequency) / 2;
            double x1 = wpoints[wpoints.Length - 1] / Math.PI * CDevice.GetSamplingFrequencyHz(SamplingFrequency) / 2;
            double y0 = bitComposer.MainWindow.MIN_DB;
            double y1 = bitComposer.MainWindow.MAX_DB;
            GraphTools.DataRect dataView = new GraphTools.DataRect(x0, y0, x1 - x0, y1 - y0);
            for (int k = 0; k < userTuningSectionsPinpoints.Length; k++)
            {
                userTuningSectionsPinpoints[k].DataView = dataView;
            }
        }

        private void DestroySectionsPinpoints()
        {
            if(userTuningSectionsPinpoints != null)
            {
                for (int k = 0; k < userTuningSectionsPinpoints.Length; k++)
                {
                    PART_Graph.RemovePlot(userTuningSectionsPinpoints[k]);
                }
            }
        }

        /// <summary>
        /// Markers are addressed by section.Key − 1, so keys must run from 1 to the number of
        /// sections; any other key throws IndexOutOfRangeException. A section of Type 0 keeps its
        /// marker hidden. Every marker is reset to the unselected gray style and moved to its
        /// section's current frequency and gain.
        /// </summary>
        private void DrawSectionsPinpoints()
        {
            if(userTuningSectionsPinpoints != null)
            {
                for (int n = 0; n < UserTuning.Sections.Length; n++)
                {
                    BiquadSection section = UserTuning.Sections[n];
                    if (section.Type == 0)
                    {
                        userTuningSectionsPinpoints[section.Key - 1].Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        userTuningSectionsPinpoints[section.Key - 1].Visibility = System.Windows.Visibility.Visible;
                    }
                    userTuningSectionsPinpoints[UserTuning.Sections[n].Key - 1].BorderBrush = graphForeground;
                    userTuningSectionsPinpoints[UserTuning.Sections[n].Key - 1].FillBrush = new SolidColorBrush()
                    {
                        Color = Colors.Gray,
                        Opacity = 0.5,
                    };
                    userTuningSectionsPinpoints[UserTuning.Sections[n].Key - 1].DataCollection[0] = new Point(section.Frequency, section.Gain);
                }
            }
        }

        /// <summary>
        /// Updates one marker's visibility and position and leaves its highlight as it is. Like
        /// DrawSectionsPinpoints, it indexes by Key − 1.
        /// </summary>
        private void DrawSectionPinpoint(BiquadSection section)
        {
            if (section != null && userTuningSectionsPinpoints != null)
            {
                if (section.Type == 0)
                {
                    userTuningSectionsPinpoints[section.Key - 1].Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    userTuningSectionsPinpoints[section.Key - 1].Visibility = System.Windows.Visibility.Visible;
                }
                userTuningSectionsPinpoints[section.Key - 1].DataCollection[0] = new Point(section.Frequency, section.Gain);
            }
        }

        /// <summary>
        /// Highlights the marker of the newly selected section in white and returns the previously
        /// highlighted one to gray. Selecting the same marker again returns early, so the brushes
        /// are not recreated.
        /// </summary>
        private void SetLayoutSectionPinpoint(BiquadSection section)
        {
            if (userTuningPrevSectionPinpoint?.Equals(userTuningSectionsPinpoints[section.Key-1]) == true) { return; }

            if(userTuningPrevSectionPinpoint != null)
            {
                userTuningPrevSectionPinpoint.BorderBrush = graphForeground;
                userTuningPrevSectionPinpoint.FillBrush = new SolidColorBrush()
                {
                    Color = Colors.Gray,
                    Opacity = 0.5,
                };
            }

            if (userTuningSectionsPinpoints != null)
            {
                userTuningPrevSectionPinpoint = userTuningSectionsPinpoints[section.Key - 1];

                userTuningSectionsPinpoints[section.Key - 1].BorderBrush = whiteForeground;
                userTuningSectionsPinpoints[section.Key - 1].FillBrush = new SolidColorBrush()
                {
                    Color = Colors.White,
                    Opacity = 0.5,
                };
            }
            else
            {
                userTuningPrevSectionPinpoint = null;
            }
        }

        /// <summary>
        /// Sets the point count to half the graph's width and spaces the frequencies evenly in
        /// log10 between the main window's minimum and maximum frequency. For example, a 1000-pixel
        /// graph gives 500 points with log step a = (log10 MAX − log10 MIN)/499. Point k lies at
        /// MIN·10^(a·k), so point 0 is MIN and point 499 is MAX. Each frequency is stored as
        /// 2πf/fs; at fs = 48000, 1000 Hz becomes about 0.1309. Both plots are then filled with
        /// zero-level points at those frequencies, which DrawGraph later overwrites by index.
        /// </summary>
        private void EvaluateWPoints()
        {
            if (userTuningPlot == null) { return; }

            frequency_response_length = (uint)Math.Round(PART_Graph.ActualWidth / 2);
            wpoints = new double[frequency_response_length];
            // A zero width leaves an empty array, and the method stops before the log step is
            // computed; CreateSectionsPinpoints checks for this empty case as well.
            if (wpoints.Length == 0) { return; }

            double a = (Math.Log10(bitComposer.MainWindow.MAX_FREQUENCY) - Math.Log10(bitComposer.MainWindow.MIN_FREQUENCY)) / (frequency_response_length - 1);
            for (int k = 0; k < frequency_response_length; k++)
            {
                wpoints[k] = 2 * Math.PI * (bitComposer.MainWindow.MIN_FREQUENCY * Math.Pow(10, a * k)) / CDevice.GetSamplingFrequencyHz(SamplingFrequency);
            }

            double x0 = wpoints[0] / Math.PI * CDevice.GetSamplingFrequencyHz(SamplingFrequency) / 2;
            double x1 = wpoints[wpoints.Length - 1] / Math.PI * CDevice.GetSamplingFrequencyHz(SamplingFrequency) / 2;
            double y0 = bitComposer.MainWindow.MIN_DB;
            double y1 = bitComposer.MainWindow.MAX_DB;
            GraphTools.DataRect dataView = new GraphTools.DataRect(x0, y0, x1 - x0, y1 - y0);
            
            userTuningPlot.DataView = dataView;
            userTuningSectionPlot.DataView = dataView;

            userTuningPlot.DataCollection.Clear();
            userTuningSectionPlot.DataCollection.Clear();

            double x = wpoints[0] / Math.PI * CDevice.GetSamplingFrequencyHz(SamplingFrequency) / 2;
            for (int n = 0; n < wpoints.Length; n++)
            {
                x = wpoints[n] / Math.PI * CDevice.GetSamplingFrequencyHz(SamplingFrequency) / 2;
                userTuningPlot.DataCollection.Add(new Point(x, 0));
                userTuningSectionPlot.DataCollection.Add(new Point(x, 0));
            }
            x = wpoints[wpoints.Length - 1] / Math.PI * CDevice.GetSamplingFrequencyHz(SamplingFrequency) / 2;
        }

        /// <summary>
        /// Passes SectionChangedCommand only to the view that matches the current type. The other
        /// view is either null or was detached by Destroyer.
        /// </summary>
        private void SetCommands()
        {
            if(UserTuning == null) { return; }
            switch (UserTuning.Type)
            {
                case 1:
                    {
                        if (parametricUserTuningView != null)
                        {
                            parametricUserTuningView.SectionChangedCommand = SectionChangedCommand;
                        }
                        break;
                    }
                case 2:
                    {
                        if (graphicUserTuningView != null)
                        {
                            graphicUserTuningView.SectionChangedCommand = SectionChangedCommand;
                        }
                        break;
                    }
                default: { break; }
            }
        }

        /// <summary>
        /// Mirror of SetCommands: detaches the command from the active view so that bulk edits do
        /// not reach it.
        /// </summary>
        private void RemoveCommands()
        {
            if (UserTuning == null) { return; }
            switch (UserTuning.Type)
            {
                case 1:
                    {
                        if (parametricUserTuningView != null)
                        {
                            parametricUserTuningView.SectionChangedCommand = null;
                        }
                        break;
                    }
                case 2:
                    {
                        if (graphicUserTuningView != null)
                        {
                            graphicUserTuningView.SectionChangedCommand = null;
                        }
                        break;
                    }
                default: { break; }
            }
        }

        /// <summary>
        /// Redraws the total curve and, when the parametric view has a selection, that section's
        /// dashed curve; in other modes the section argument is null and that step returns early.
        /// </summary>
        private void UpdateGraph()
        {
            if(UserTuning == null) { return; }

            DrawGraph();
            DrawSectionGraph(parametricUserTuningView?.SelectedSection);
        }



        #region Private events
        /// <summary>
        /// UserTuning.Type already holds the newly chosen value here, as the No branch shows by
        /// writing the removed item's value back. Switching to graphic mode (2) needs every section
        /// at its default frequency and Q and of type 1. If any section differs, the user is asked
        /// first. Execution continues after a No as well, so the panel is rebuilt and
        /// TypeChangedCommand runs with the restored type.
        /// </summary>
        private void PART_UserTuningType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UserTuning == null) { return; }
            if (isDataUpdating) { return; }

            if (UserTuning.Type == 2 && NeedSectionsChange4GraphicUserTuning())
            {
                if (DialogMessageBox.Show(CultureManager.GetString(LanguagePack, "8.0.1.1"), CultureManager.GetString(LanguagePack, "8.0.1"), CultureManager.GetButtonsString(LanguagePack), DialogBase.DialogBaseVisibleButtons.YesNo, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this)) == DialogBase.DialogBaseResult.Yes)
                {
                    // The command is detached from the view of the previous type before the
                    // sections are reset, so that view cannot forward the bulk changes.
                    if(prevUserTuning != null)
                    {
                        if(prevUserTuning.Type == 1 && parametricUserTuningView != null)
                        {
                            parametricUserTuningView.SectionChangedCommand = null;
                        }
                        else if (prevUserTuning.Type == 2 && graphicUserTuningView != null)
                        {
                            graphicUserTuningView.SectionChangedCommand = null;
                        }
                    }
                    ParseSections4GraphicUserTuning();
                    DataChanged?.Invoke(this, new DataChangedEventArgs(prevUserTuning, UserTuning));
                    prevUserTuning.CopyFrom(UserTuning);

                    SendSections();
                }
                else
                {
                    if (PART_UserTuningType != null)
                    {
                        // The handler is unhooked while the old selection is restored. Otherwise
                        // setting SelectedValue would raise SelectionChanged again and re-enter
                        // this method.
                        PART_UserTuningType.SelectionChanged -= PART_UserTuningType_SelectionChanged;
                    }
                    UserTuning.Type = ((UserTuningTypeItem)e.RemovedItems[0]).ItemValue;
                    PART_UserTuningType.SelectedValue = ((UserTuningTypeItem)e.RemovedItems[0]).ItemValue;
                    if (PART_UserTuningType != null)
                    {
                        PART_UserTuningType.SelectionChanged += PART_UserTuningType_SelectionChanged;
                    }
                }
            }
            DrawControl();
            SetCommands();

            DataChanged?.Invoke(this, new DataChangedEventArgs(prevUserTuning, UserTuning));
            prevUserTuning.CopyFrom(UserTuning);

            if (TypeChangedCommand != null && !isDataUpdating)
            {
                CommandArgsUserTuningType arg = new CommandArgsUserTuningType()
                {
                    Type = UserTuning.Type
                };
                if (TypeChangedCommand.CanExecute(null))
                {
                    TypeChangedCommand.Execute(arg);
                }
            }
        }

        /// <summary>
        /// Reads UserTuning.Bypass, which is expected to reflect the toggle by the time this runs.
        /// The old state goes out through DataChanged before prevUserTuning is synced.
        /// </summary>
        private void PART_UserTuningBypassToggleButton_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (isDataUpdating) { return; }
            DataChanged?.Invoke(this, new DataChangedEventArgs(prevUserTuning, UserTuning));
            prevUserTuning.CopyFrom(UserTuning);

            if(BypassRestoreChangedCommand != null && !isDataUpdating)
            {
                CommandArgsUserTuningBypassRestore arg = new CommandArgsUserTuningBypassRestore()
                {
                    BypassRestore = UserTuning.Bypass
                };
                if (BypassRestoreChangedCommand.CanExecute(null))
                {
                    BypassRestoreChangedCommand.Execute(arg);
                }
            }
        }

        /// <summary>
        /// After confirmation, resets every section. In parametric mode a section becomes type 1 if
        /// its TypeMaskCollection allows 1, and otherwise takes its first allowed type. Graphic
        /// mode always uses type 1. Each section is then set to defaults, resynthesized and
        /// re-evaluated before the total response. The command is detached during the loop and
        /// reattached afterwards.
        /// </summary>
        private void PART_UserTuningRestoreButton_Click(object sender, RoutedEventArgs e)
        {
            if (isDataUpdating) { return; }

            if (DialogMessageBox.Show(CultureManager.GetString(LanguagePack, "8.0.1.2"), CultureManager.GetString(LanguagePack, "8.0.1"), CultureManager.GetButtonsString(LanguagePack), DialogBase.DialogBaseVisibleButtons.YesNo, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this)) == DialogBase.DialogBaseResult.Yes)
            {
                RemoveCommands();

                BiquadSection[] sections = UserTuning.Sections;
                foreach (BiquadSection section in sections)
                {
                    switch (UserTuning.Type)
                    {
                        case 1:
                            {
                                if (section.TypeMaskCollection.Contains((byte)1))
                                {
                                    section.Type = 1;
                                }
                                else
                                {
                                    section.Type = section.TypeMaskCollection[0];
                                }
                                break;
                            }
                        case 2:
                            {
                                section.Type = 1;
                                break;
                            }
                        default: { break; }
                    }
                    section.SetDefault();
                    section.Synthesis();
                    section.EvaluateFrequencyResponse();
                }
                UserTuning.EvaluateFrequencyResponse();
                SetCommands();
                DataChanged?.Invoke(this, new DataChangedEventArgs(prevUserTuning, UserTuning));

                // DataChanged is raised a second time for a single section: the selected one when
                // there is a selection, otherwise the last section. prevUserTuning still holds the
                // pre-restore state here, because it is synced only after these events.
                if (UserTuning.Type == 1)
                {
                    DrawSectionsPinpoints();
                    if (SelectedSection != null) { DataChanged?.Invoke(this, new DataChangedEventArgs(prevUserTuning.Sections[SelectedSection.Key-1], SelectedSection)); }
                }
                else if(SelectedSection != null)
                {
                    DrawSectionPinpoint(SelectedSection);
                    DataChanged?.Invoke(this, new DataChangedEventArgs(prevUserTuning.Sections[SelectedSection.Key - 1], SelectedSection));
                }
                else
                {
                    DrawSectionPinpoint(UserTuning.Sections.Last());
                    DataChanged?.Invoke(this, new DataChangedEventArgs(prevUserTuning.Sections.Last(), UserTuning.Sections.Last()));
                }
                UpdateGraph();
                prevUserTuning.CopyFrom(UserTuning);

                // The restore is reported through the same command as bypass, with the value 255
                // instead of the Bypass state.
                if (BypassRestoreChangedCommand != null )
                {
                    CommandArgsUserTuningBypassRestore arg = new CommandArgsUserTuningBypassRestore()
                    {
                        BypassRestore = 255
                    };
                    if (BypassRestoreChangedCommand.CanExecute(null))
                    {
                        BypassRestoreChangedCommand.Execute(arg);
                    }
                }
            }
        }

        /// <summary>
        /// Delete resets the selected section to its defaults. Parametric mode resets type, gain,
        /// frequency and Q; graphic mode resets only the gain, since the graphic sections keep
        /// fixed frequencies. The section is resynthesized, then DataChanged is raised and the
        /// sections are sent. Only that section of prevUserTuning is synced, and only after the
        /// event.
        /// </summary>
        private void UserTuningSettingsPanel_KeyDown(object sender, KeyEventArgs e)
        {
            if (this == null) { return; }
            if (e.Key == Key.Delete)
            {
                switch (UserTuning.Type)
                {
                    case 1: 
                        {
                            if (parametricUserTuningView != null && parametricUserTuningView.SelectedSection != null)
                            {
                                UserTuning.Sections[parametricUserTuningView.SelectedSection.Key - 1].Type = 1;
                                UserTuning.Sections[parametricUserTuningView.SelectedSection.Key - 1].Gain = UserTuning.Sections[parametricUserTuningView.SelectedSection.Key - 1].DefaultGain;
                                UserTuning.Sections[parametricUserTuningView.SelectedSection.Key - 1].Frequency = UserTuning.Sections[parametricUserTuningView.SelectedSection.Key - 1].DefaultFrequency;
                                UserTuning.Sections[parametricUserTuningView.SelectedSection.Key - 1].Q = UserTuning.Sections[parametricUserTuningView.SelectedSection.Key - 1].DefaultQ;
                                UserTuning.Sections[parametricUserTuningView.SelectedSection.Key - 1].Synthesis();
                                UserTuning.Sections[parametricUserTuningView.SelectedSection.Key - 1].EvaluateFrequencyResponse();
                                UserTuning.EvaluateTotalFrequencyResponse();

                                DataChanged?.Invoke(this, new DataChangedEventArgs(prevUserTuning.Sections[parametricUserTuningView.SelectedSection.Key - 1], UserTuning.Sections[parametricUserTuningView.SelectedSection.Key - 1]));
                                SendSections();
                                prevUserTuning.Sections[parametricUserTuningView.SelectedSection.Key - 1].CopyFrom(UserTuning.Sections[parametricUserTuningView.SelectedSection.Key - 1]);
                            }
                            break;
                        }
                    case 2: 
                        {
                            if (graphicUserTuningView != null && graphicUserTuningView.SelectedSection != null)
                            {
                                UserTuning.Sections[graphicUserTuningView.SelectedSection.Key - 1].Gain = UserTuning.Sections[graphicUserTuningView.SelectedSection.Key - 1].DefaultGain;
                                UserTuning.Sections[graphicUserTuningView.SelectedSection.Key - 1].Synthesis();
                                UserTuning.Sections[graphicUserTuningView.SelectedSection.Key - 1].EvaluateFrequencyResponse();
                                UserTuning.EvaluateTotalFrequencyResponse();

                                DataChanged?.Invoke(this, new DataChangedEventArgs(prevUserTuning.Sections[graphicUserTuningView.SelectedSection.Key - 1], UserTuning.Sections[graphicUserTuningView.SelectedSection.Key - 1]));
                                SendSections();
                                prevUserTuning.Sections[graphicUserTuningView.SelectedSection.Key - 1].CopyFrom(UserTuning.Sections[graphicUserTuningView.SelectedSection.Key - 1]);
                            }
                            break;
                        }
                    default: { break; }
                }
            }
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Sends the live Sections array, not a copy, so the receiver sees the same objects this
        /// panel keeps editing.
        /// </summary>
        private void SendSections()
        {
            if (SectionChangedCommand != null && SectionChangedCommand.CanExecute(null))
            {
                SectionChangedCommand.Execute(new CommandArgsUserTuningSection() { Sections = UserTuning.Sections });
            }
        }
        /// <summary>
        /// Builds the selector from the tuning's TypeMaskCollection. Only the mask values 0, 1 and
        /// 2 produce items, and they are labeled through the current language pack.
        /// </summary>
        private void InitializeUserTuningTypesCollection()
        {
            if (UserTuning == null) { return; }

            UserTuningTypesCollection = new ObservableCollection<UserTuningTypeItem>();
            for (int n = 0; n < UserTuning.TypeMaskCollection.Length; n++)
            {
                switch (UserTuning.TypeMaskCollection[n])
                {
                    case 0: { UserTuningTypesCollection.Add(new UserTuningTypeItem(UserTuning.TypeMaskCollection[n], CultureManager.GetString(LanguagePack, "4.2.1"))); break; }
                    case 1: { UserTuningTypesCollection.Add(new UserTuningTypeItem(UserTuning.TypeMaskCollection[n], CultureManager.GetString(LanguagePack, "4.2.2"))); break; }
                    case 2: { UserTuningTypesCollection.Add(new UserTuningTypeItem(UserTuning.TypeMaskCollection[n], CultureManager.GetString(LanguagePack, "4.2.3"))); break; }
                    default: { break; }
                }
            }
        }

        /// <summary>
        /// Returns true at the first section whose frequency or Q differs from its default, or
        /// whose type is not 1. An empty Sections array gives false.
        /// </summary>
        private bool NeedSectionsChange4GraphicUserTuning()
        {
            for (int m = 0; m < UserTuning.Sections.Length; m++)
            {
                if (UserTuning.Sections[m].Frequency != UserTuning.Sections[m].DefaultFrequency)
                {
                    return true;
                }
                if (UserTuning.Sections[m].Q != UserTuning.Sections[m].DefaultQ)
                {
                    return true;
                }
                if (UserTuning.Sections[m].Type != 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Brings each section to the graphic-mode form: default frequency and Q, type 1. Gain is
        /// reset only when Q differed, so a section with only a moved frequency keeps its gain.
        /// Only the sections that changed are resynthesized, and the total response is recomputed
        /// once, only if any section changed.
        /// </summary>
        private void ParseSections4GraphicUserTuning()
        {
            bool update;
            bool update_global = false;
            for (int m = 0; m < UserTuning.Sections.Length; m++)
            {
                update = false;
                if (UserTuning.Sections[m].Frequency != UserTuning.Sections[m].DefaultFrequency)
                {
                    UserTuning.Sections[m].Frequency = UserTuning.Sections[m].DefaultFrequency;
                    update = true;
                    update_global = true;
                }
                if (UserTuning.Sections[m].Q != UserTuning.Sections[m].DefaultQ)
                {
                    UserTuning.Sections[m].Q = UserTuning.Sections[m].DefaultQ;
                    UserTuning.Sections[m].Gain = UserTuning.Sections[m].DefaultGain;
                    update = true;
                    update_global = true;
                }
                if (UserTuning.Sections[m].Type != 1)
                {
                    UserTuning.Sections[m].Type = 1;
                    update = true;
                    update_global = true;
                }
                if (update)
                {
                    UserTuning.Sections[m].Synthesis();
                    UserTuning.Sections[m].EvaluateFrequencyResponse();
                }
            }
            if (update_global)
            {
                UserTuning.EvaluateFrequencyResponse();
            }
        }

        /// <summary>
        /// Gives the model the current wpoints array and recomputes every section's response and
        /// the total on it. This makes their lengths match wpoints, which DrawGraph and
        /// DrawSectionGraph require before they draw.
        /// </summary>
        private void SetWPoints()
        {
            UserTuning.WPoints = wpoints;

            BiquadSection[] sections = UserTuning.Sections;
            foreach (BiquadSection section in sections)
            {
                section.EvaluateFrequencyResponse();
            }
            UserTuning.EvaluateFrequencyResponse();


            DrawSectionsPinpoints();
            UpdateGraph();
        }
        #endregion


        #region ResizeWindow
        /// <summary>
        /// Recomputes only once, when the drag ends, instead of on every WM_SIZING message during
        /// the drag. It returns zero and leaves handled false, so every message still reaches the
        /// window's normal processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SIZING)
            {
                if (!WindowWasResized)
                {
                    WindowWasResized = true;
                }
            }
            if (msg == WM_EXITSIZEMOVE)
            {
                if (WindowWasResized && UserTuning != null)
                {
                    frequency_response_length = (uint)Math.Round(PART_Graph.ActualWidth / 2);
                    EvaluateWPoints();
                    SetWPoints();
                    UpdateSectionsPinpoints();

                    WindowWasResized = false;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Maximizing resizes the window without a border drag, so no WM_SIZING arrives. This
        /// handler covers that case by recomputing directly whenever the window is maximized.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Window.GetWindow(this).WindowState == WindowState.Maximized && UserTuning != null)
            {
                frequency_response_length = (uint)Math.Round(PART_Graph.ActualWidth / 2);
                EvaluateWPoints();
                SetWPoints();
                UpdateSectionsPinpoints();

                WindowWasResized = false;
            }
        }
        #endregion
        #region DataChanged
        /// <summary>
        /// Receives edits from the child views. When the new data is a BiquadSection, its response
        /// and the total are recomputed and its marker and the curves redrawn. Every event is then
        /// forwarded with its original old and new data, and prevUserTuning is synced.
        /// </summary>
        private void OnDataChanged(object sender, DataChangedEventArgs e)
        {
            if (UserTuning == null) { return; }
            if (isDataUpdating) { return; }
            
            if (e.NewData is BiquadSection)
            {
                BiquadSection section = e.NewData as BiquadSection;
                section.EvaluateFrequencyResponse();
                UserTuning.EvaluateFrequencyResponse();

                DrawSectionPinpoint(section);
                UpdateGraph();
            }

            DataChanged?.Invoke(this, e);
            prevUserTuning.CopyFrom(UserTuning);
        }


        /// <summary>
        /// Hooks the Owner window's message procedure. Owner must be set before Loaded, and its
        /// window must already have a handle.
        /// </summary>
        private void OnUserTuningFiltersLoaded(object sender, RoutedEventArgs e)
        {
            WinSource = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(Owner).Handle);
            WinSource.AddHook(WndProc);
        }
        #endregion
        #region SectionChanged
        /// <summary>
        /// A new selection redraws the dashed curve for that section and moves the white highlight
        /// to its marker.
        /// </summary>
        private void ParametricUserTuningView_CurrentSectionChanged(object sender, EventArgs e)
        {
           
            DrawSectionGraph(parametricUserTuningView?.SelectedSection);
            SetLayoutSectionPinpoint(parametricUserTuningView?.SelectedSection);

        }

        private void GraphicUserTuningView_CurrentSectionChanged(object sender, EventArgs e)
        {
            DrawSectionGraph(graphicUserTuningView?.SelectedSection);
            SetLayoutSectionPinpoint(graphicUserTuningView?.SelectedSection);
        }
        #endregion
        #region Destroyer
        /// <summary>
        /// Tears down whichever views exist: each view's own Destroyer is called, its section event
        /// and command are detached, and the field is cleared. The cleared fields make
        /// SelectedSection and the key handler treat the view as absent until DrawControl creates a
        /// new one.
        /// </summary>
        public void Destroyer()
        {
            if (parametricUserTuningView != null)
            {
                parametricUserTuningView.Destroyer();
                parametricUserTuningView.CurrentSectionChanged -= ParametricUserTuningView_CurrentSectionChanged;
                parametricUserTuningView.SectionChangedCommand = null;
                parametricUserTuningView = null;
            }
            if (graphicUserTuningView != null)
            {
                graphicUserTuningView.Destroyer();
                graphicUserTuningView.SectionChangedCommand = null;

                graphicUserTuningView = null;
            }
        }
        #endregion
    }
}
