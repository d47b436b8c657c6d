/*
 * Shows loudspeaker distances for the output channels of a sound system and lets the user edit
 * them; each distance comes from the time of flight held in a Delays table indexed by memory and
 * channel. Assigning OutputChannels or Delays stores cloned snapshots of them, and any change to
 * Zones or CurrentZone rebuilds a filtered channel list and redraws the control. It draws either
 * boxes docked around a vehicle drawing or one bordered grid per zone. Typing a distance converts
 * it to seconds, writes it into the shared Delays table, passes the zone's channels to
 * DelayHelper.TimeFlight2Delays and recolours the boxes. ApplyChanges reports each field that
 * differs from the snapshot through DataChanged and the commands and then updates the snapshot;
 * NotApplyChanges may offer to apply first and then copies the snapshot values back, and nothing
 * is drawn until OnApplyTemplate has found the named template parts.
 */
namespace Controls
{
    using CommandRequest;
    using DataModels;
    using DataInterfaces;
    using Culture;
    using Extensions;
    using Help;
    using static Controls.DialogBase;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// A template-driven control. Delays is stored by reference, so edits made here change the
    /// array the caller assigned, and the caller sees them even before ApplyChanges runs.
    /// </summary>
    internal class DistancePanel : Control, ILanguage
    {
        /// <summary>
        /// Both values start as null. Until a caller supplies data,
        /// CreateOutputChannelsFilteredList and DrawControl find nothing to work on and skip their
        /// work.
        /// </summary>
        public DistancePanel()
        {
            this.OutputChannels = null;
            this.Zones = null;
        }

        /// <summary>
        /// Registers each dependency property once for the type. Items, VehicleModel,
        /// OutputChannels, Delays, Zones, CurrentZone and CurrentMemory get change callbacks; the
        /// other properties are plain storage and trigger no code in this class.
        /// </summary>
        static DistancePanel()
        {
            TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DistancePanel), new FrameworkPropertyMetadata(string.Empty));

            // No default value is given, so Items starts as null. The callback runs only when the
            // whole collection is replaced, not when elements are added to it.
            ItemsProperty = DependencyProperty.Register("Items", typeof(ObservableCollection<SoundSystemElement>), typeof(DistancePanel),
                                                        new FrameworkPropertyMetadata(OnItemsChanged));

            // Starts at 0, which the callback treats as "no vehicle", so no drawing is loaded
            // until a non-zero value is set.
            VehicleModelProperty = DependencyProperty.Register("VehicleModel", typeof(int), typeof(DistancePanel),
                                                               new FrameworkPropertyMetadata(0, OnVehicleModelChanged));

            VehicleModelDrawingBrushProperty = DependencyProperty.Register("VehicleModelDrawingBrush", typeof(DrawingBrush), typeof(DistancePanel));
            IsDesignModeEnabledProperty = DependencyProperty.Register("IsDesignModeEnabled", typeof(bool), typeof(DistancePanel), new FrameworkPropertyMetadata());
            PointerPositionProperty = DependencyProperty.Register("PointerPosition", typeof(uint), typeof(DistancePanel), new FrameworkPropertyMetadata());
            PointerPositionXProperty = DependencyProperty.Register("PointerPositionX", typeof(double), typeof(DistancePanel), new FrameworkPropertyMetadata());
            PointerPositionYProperty = DependencyProperty.Register("PointerPositionY", typeof(double), typeof(DistancePanel), new FrameworkPropertyMetadata());

            // Snapshots the channels on every assignment; see OnOutputChannelsChanged.
            OutputChannelsProperty = DependencyProperty.Register("OutputChannels", typeof(COutputChannel[]), typeof(DistancePanel),
                                                                 new FrameworkPropertyMetadata(OnOutputChannelsChanged));

            // The table is indexed [memory - 1, channel key - 1], the same way in every method
            // that reads it.
            DelaysProperty = DependencyProperty.Register("Delays", typeof(CDelay[,]), typeof(DistancePanel),
                                                         new FrameworkPropertyMetadata(OnDelaysChanged));

            ZonesProperty = DependencyProperty.Register("Zones", typeof(CZone[]), typeof(DistancePanel),
                                                        new FrameworkPropertyMetadata(OnZonesChanged));

            // A byte with no explicit default starts at 0. DrawControl accepts only 1 to
            // Zones.Length, so 0 means that no zone is selected.
            CurrentZoneProperty = DependencyProperty.Register("CurrentZone", typeof(byte), typeof(DistancePanel),
                                                             new FrameworkPropertyMetadata(OnCurrentZoneChanged));

            // Starts at 0. Every Delays access uses CurrentMemory - 1, so the memories are 1-based
            // and 0 means that no memory is selected.
            CurrentMemoryProperty = DependencyProperty.Register("CurrentMemory", typeof(byte), typeof(DistancePanel),
                                                               new FrameworkPropertyMetadata(OnCurrentMemoryChanged));

            // A byte code rather than a frequency; each use passes it through
            // CDevice.GetSamplingFrequencyHz to obtain the rate in hertz.
            SamplingFrequencyProperty = DependencyProperty.Register("SamplingFrequency", typeof(byte), typeof(DistancePanel), new FrameworkPropertyMetadata());

            // Makes WPF look up the default style, and with it the template that supplies the
            // PART_ elements, under this control's own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DistancePanel), new FrameworkPropertyMetadata(typeof(DistancePanel)));
        }

        #region Properties
        /// <summary>
        /// Set only by SetStrings from the language pack, so outside code cannot assign it.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set { SetValue(TitleProperty, value); }
        }

        public ObservableCollection<SoundSystemElement> Items
        {
            get { return (ObservableCollection<SoundSystemElement>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Builds (channel number, type priority) pairs, one for each Items entry, and sorts them
        /// by ascending priority. In design mode DrawControl creates the channel containers in this
        /// order. For example, item 3 with priority 2 and item 1 with priority 0 give
        /// [(1,0),(3,2)]. List.Sort is not stable, so items with equal priority may come in any
        /// order.
        /// </summary>
        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DistancePanel Instance = d as DistancePanel;
            // When Items is set to null, the previous priority list is kept.
            if (Instance.Items != null)
            {
                Instance.loudspeakersTypePriorityOrder = new List<KeyValuePair<byte, byte>>();
                for (int i = 0; i < Instance.Items.Count; i++)
                {
                    // Number is a string. Convert.ToByte throws if it is not a whole number from 0
                    // to 255, and the resulting byte must match an output channel Key.
                    Instance.loudspeakersTypePriorityOrder.Add(new KeyValuePair<byte, byte>(Convert.ToByte(Instance.Items[i].Number), COutputChannelExtension.GetOutputLoudspeakerTypePriorityOrder(Instance.Items[i].Pattern)));
                }
                Instance.loudspeakersTypePriorityOrder.Sort((x, y) => x.Value.CompareTo(y.Value));
            }
        }
        public int VehicleModel
        {
            get { return (int)GetValue(VehicleModelProperty); }
            set { SetValue(VehicleModelProperty, value); }
        }

        /// <summary>
        /// Any non-zero model loads the same theme dictionary from the executing assembly and takes
        /// its VehicleDrawingBrush entry, so the actual number does not choose the drawing. Setting
        /// the model back to 0 leaves the previous brush in place.
        /// </summary>
        private static void OnVehicleModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DistancePanel Instance = d as DistancePanel;
            if (Instance.VehicleModel != 0)
            {
                Instance.SoundSystemResourceDictionary = new ResourceDictionary
                {
                    Source = new Uri(@"/" + Assembly.GetExecutingAssembly().GetName()?.ToString() + ";component/Themes/QualeniaSoundSystem.xaml", UriKind.RelativeOrAbsolute)
                };

                if (Instance.SoundSystemResourceDictionary != null)
                {
                    Instance.VehicleModelDrawingBrush = (DrawingBrush)Instance.SoundSystemResourceDictionary[@"VehicleDrawingBrush"];
                }
            }
        }

        public DrawingBrush VehicleModelDrawingBrush
        {
            get { return (DrawingBrush)GetValue(VehicleModelDrawingBrushProperty); }
            set { SetValue(VehicleModelDrawingBrushProperty, value); }
        }
        public bool IsDesignModeEnabled
        {
            get { return (bool)GetValue(IsDesignModeEnabledProperty); }
            set { SetValue(IsDesignModeEnabledProperty, value); }
        }
        public uint PointerPosition
        {
            get { return (uint)GetValue(PointerPositionProperty); }
            set { SetValue(PointerPositionProperty, value); }
        }
        public double PointerPositionX
        {
            get { return (double)GetValue(PointerPositionXProperty); }
            set { SetValue(PointerPositionXProperty, value); }
        }
        public double PointerPositionY
        {
            get { return (double)GetValue(PointerPositionYProperty); }
            set { SetValue(PointerPositionYProperty, value); }
        }

        /// <summary>
        /// The flag is raised only around this CLR setter. Values set through bindings or a direct
        /// SetValue call skip it.
        /// </summary>
        public COutputChannel[] OutputChannels
        {
            get { return (COutputChannel[])GetValue(OutputChannelsProperty); }
            set
            {
                // While the flag is true, OnDistanceTextValueChanged ignores value changes that
                // the update raises.
                this.isDataUpdating = true;
                SetValue(OutputChannelsProperty, value);
                this.isDataUpdating = false;
            }
        }

        /// <summary>
        /// Clones each channel into prevOutputChannels. ApplyChanges and NotApplyChanges use that
        /// snapshot only to decide whether there is anything to do. A null assignment keeps the
        /// previous snapshot.
        /// </summary>
        private static void OnOutputChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DistancePanel Instance = d as DistancePanel;
            if (Instance.OutputChannels != null)
            {
                Instance.prevOutputChannels = new COutputChannel[Instance.OutputChannels.GetLength(0)];
                for (int i = 0; i < Instance.OutputChannels.GetLength(0); i++)
                {
                    Instance.prevOutputChannels[i] = (COutputChannel)Instance.OutputChannels[i].Clone();
                }
            }
        }

        /// <summary>
        /// Same flag handling as OutputChannels, so that edits are not handled while the table is
        /// being replaced.
        /// </summary>
        public CDelay[,] Delays
        {
            get { return (CDelay[,])GetValue(DelaysProperty); }
            set
            {
                this.isDataUpdating = true;
                SetValue(DelaysProperty, value);
                this.isDataUpdating = false;
            }
        }

        /// <summary>
        /// Copies a cloned element into each cell of a same-sized prevDelays, for example a 4×8
        /// table gives a 4×8 snapshot. Later edits to Delays cells then leave the baseline that
        /// ApplyChanges compares against untouched. A null assignment keeps the old baseline.
        /// </summary>
        private static void OnDelaysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DistancePanel Instance = d as DistancePanel;
            if (Instance.Delays != null)
            {
                Instance.prevDelays = new CDelay[Instance.Delays.GetLength(0), Instance.Delays.GetLength(1)];
                for (int i = 0; i < Instance.Delays.GetLength(0); i++)
                {
                    for (int k = 0; k < Instance.Delays.GetLength(1); k++)
                    {
                        Instance.prevDelays[i, k] = (CDelay)Instance.Delays[i, k].Clone();
                    }
                }
            }
        }

        /// <summary>
        /// Each zone's ZoneOutputChannelRefs lists the channel keys that belong to it. CZone.Key is
        /// taken as the zone's 1-based position elsewhere in this class.
        /// </summary>
        public CZone[] Zones
        {
            get { return (CZone[])GetValue(ZonesProperty); }
            set { SetValue(ZonesProperty, value); }
        }

        /// <summary>
        /// Rebuilds the filtered list for the selected zone before redrawing. DrawControl checks
        /// the size of that list before it rebuilds the list, so this order decides whether design
        /// mode can be used. With CurrentZone 0 the byte index wraps to 255, and the rebuild is
        /// rejected unless there are more than 255 zones.
        /// </summary>
        private static void OnZonesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DistancePanel).CreateOutputChannelsFilteredList((byte)((d as DistancePanel).CurrentZone - 1));
            (d as DistancePanel).DrawControl();
        }

        public byte CurrentZone
        {
            get { return (byte)GetValue(CurrentZoneProperty); }
            set { SetValue(CurrentZoneProperty, value); }
        }

        /// <summary>
        /// Same rebuild and redraw as for Zones. For example, CurrentZone 1 filters zone index 0
        /// and then draws it.
        /// </summary>
        private static void OnCurrentZoneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DistancePanel).CreateOutputChannelsFilteredList((byte)((d as DistancePanel).CurrentZone - 1));
            (d as DistancePanel).DrawControl();
        }

        public byte CurrentMemory
        {
            get { return (byte)GetValue(CurrentMemoryProperty); }
            set { SetValue(CurrentMemoryProperty, value); }
        }

        private static void OnCurrentMemoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// A plain field rather than a dependency property, so changing it does not redraw. It
        /// affects the next DrawControl call and how OnDistanceTextValueChanged reads typed values.
        /// </summary>
        public bool IsDistanceInInches
        {
            get => this.isDistanceInInches;
            set => this.isDistanceInInches = value;
        }

        public byte SamplingFrequency
        {
            get { return (byte)GetValue(SamplingFrequencyProperty); }
            set { SetValue(SamplingFrequencyProperty, value); }
        }

        /// <summary>
        /// Storing a pack refreshes Title and the help tooltip at once. A null pack is stored, but
        /// the current strings stay on screen.
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get { return this.languagePack; }
            set
            {
                this.languagePack = value;
                SetStrings();
            }
        }
        #endregion

        #region Dependency Property Fields
        public static readonly DependencyProperty TitleProperty;
        public static readonly DependencyProperty ItemsProperty;
        public static readonly DependencyProperty VehicleModelProperty;
        public static readonly DependencyProperty VehicleModelDrawingBrushProperty;
        public static readonly DependencyProperty IsDesignModeEnabledProperty;
        public static readonly DependencyProperty PointerPositionProperty;
        public static readonly DependencyProperty PointerPositionXProperty;
        public static readonly DependencyProperty PointerPositionYProperty;
        public static readonly DependencyProperty OutputChannelsProperty;
        public static readonly DependencyProperty DelaysProperty;
        public static readonly DependencyProperty ZonesProperty;
        public static readonly DependencyProperty CurrentZoneProperty;
        public static readonly DependencyProperty CurrentMemoryProperty;
        /// <summary>
        /// Backing field for IsDistanceInInches; false means distances are shown and entered in
        /// centimetres.
        /// </summary>
        private bool isDistanceInInches;
        public static readonly DependencyProperty SamplingFrequencyProperty;
        #endregion

        #region Private Fields
        private ILanguagePack languagePack;
        /// <summary>
        /// Host for the per-zone grids in list mode. DrawControl clears it on every call.
        /// </summary>
        private StackPanel PART_ContentPanel;
        /// <summary>
        /// Design-mode host. The ten docking panels below are looked up inside it by
        /// LoadSoundSystemLayout.
        /// </summary>
        private Grid PART_SoundSystemLayout;
        private WrapPanel PART_TopLeft;
        private WrapPanel PART_TopCenter;
        private WrapPanel PART_TopRight;
        private WrapPanel PART_LeftUpper;
        private WrapPanel PART_RightUpper;
        private WrapPanel PART_LeftLower;
        private WrapPanel PART_RightLower;
        private WrapPanel PART_BottomLeft;
        private WrapPanel PART_BottomCenter;
        private WrapPanel PART_BottomRight;
        /// <summary>
        /// The four marker ellipses and the pointer ellipse that DistancePanel_Loaded positions and
        /// hides according to PointerPosition.
        /// </summary>
        private Ellipse PART_PointerPosition_FL;
        private Ellipse PART_PointerPosition_FC;
        private Ellipse PART_PointerPosition_FR;
        private Ellipse PART_PointerPosition_CC;
        private Ellipse PART_PointerPosition;
        /// <summary>
        /// Filled on the first non-zero VehicleModel and replaced on each later non-zero change.
        /// </summary>
        private ResourceDictionary SoundSystemResourceDictionary;
        private Border PART_Vehicle;
        private Button PART_HelpButton;
        /// <summary>
        /// The baseline for ApplyChanges. ApplyChanges copies changed values into it, and
        /// NotApplyChanges copies its values back into Delays.
        /// </summary>
        private CDelay[,] prevDelays;
        /// <summary>
        /// Only tested for null by ApplyChanges and NotApplyChanges.
        /// </summary>
        private COutputChannel[] prevOutputChannels;
        /// <summary>
        /// Re-entrancy guard. It is true while the setters or OnDistanceTextValueChanged write
        /// data, and any ValueChanged raised during that time is ignored.
        /// </summary>
        private bool isDataUpdating;
        /// <summary>
        /// Shared scratch list that is replaced on every call to CreateOutputChannelsFilteredList.
        /// Each caller rebuilds it for the zone it needs, so its contents reflect only the last
        /// call.
        /// </summary>
        private List<COutputChannel> outputChannelsFilteredList;
        /// <summary>
        /// Sorted by ascending priority (the pair's Value); the pair's Key is the channel number
        /// from Items.
        /// </summary>
        private List<KeyValuePair<byte, byte>> loudspeakersTypePriorityOrder;
        /// <summary>
        /// Set by an accepted distance edit and cleared by ApplyChanges. NotApplyChanges uses these
        /// two flags to decide whether to ask about applying.
        /// </summary>
        private bool isPositionChanged;
        private bool isDelayChanged;
        #endregion

        #region Public Event Handler
        /// <summary>
        /// Raised by ApplyChanges once for each field that differs, with the snapshot element and
        /// the current element as arguments.
        /// </summary>
        public event DataChangedEventHandler DataChanged;
        public event HelpRequestEventHandler HelpClicked;

        /// <summary>
        /// The help topic passed to HelpClicked when the help button is pressed.
        /// </summary>
        public HelpId HelpId { get; set; } = HelpId.DELAY;
        #endregion

        #region Command Commands
        /// <summary>
        /// Executed by ApplyChanges for each channel whose time of flight changed. The arguments
        /// carry the memory, the channel reference and the new value.
        /// </summary>
        public RelayCommand<CommandArgsTimeOfFlight> TimeOfFlightChangedCommand { get; set; }

        /// <summary>
        /// Executed by ApplyChanges when a channel's delay in samples differs from the snapshot.
        /// </summary>
        public RelayCommand<CommandArgsDelayInSample> SamplesChangedCommand { get; set; }

        /// <summary>
        /// Executed by ApplyChanges when a channel's delay correction differs from the snapshot.
        /// </summary>
        public RelayCommand<CommandArgsDelayCorrection> CorrectionChangedCommand { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Looks up the named template parts; a part that cannot be found stays null, and the code
        /// that needs it skips its work. Property callbacks that ran earlier found null parts and
        /// drew nothing, so the first real drawing happens here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The pointer is positioned on Loaded because it reads ActualWidth, which is zero
            // before layout has run.
            this.Loaded += DistancePanel_Loaded;

            this.PART_SoundSystemLayout = this.Template.FindName("PART_SoundSystemLayout", this) as Grid;
            this.PART_Vehicle = this.Template.FindName("PART_Vehicle", this) as Border;
            this.PART_ContentPanel = this.Template.FindName("PART_ContentPanel", this) as StackPanel;
            this.PART_PointerPosition_FL = this.Template.FindName("PART_PointerPosition_FL", this) as Ellipse;
            this.PART_PointerPosition_FC = this.Template.FindName("PART_PointerPosition_FC", this) as Ellipse;
            this.PART_PointerPosition_FR = this.Template.FindName("PART_PointerPosition_FR", this) as Ellipse;
            this.PART_PointerPosition_CC = this.Template.FindName("PART_PointerPosition_CC", this) as Ellipse;
            this.PART_PointerPosition = this.Template.FindName("PART_PointerPosition", this) as Ellipse;
            
            this.PART_HelpButton = this.Template.FindName("PART_HelpButton", this) as Button;
            if (this.PART_HelpButton != null)
            {
                // The tooltip stays visible even when the help button is disabled.
                ToolTipService.SetShowOnDisabled(this.PART_HelpButton, true);
                // Forwards the button as the sender together with the current HelpId.
                this.PART_HelpButton.Click += (ls, le) => HelpClicked?.Invoke(ls, HelpId);
            }
            this.DrawControl();
            // Sets the tooltip here as well, because a language pack set before the template
            // existed found no button.
            this.SetToolTips();
        }

        /// <summary>
        /// Places the pointer over one of four markers chosen by PointerPosition and collapses the
        /// other three. Only the three exact values in the switch pick FC, FL or FR; every other
        /// value, including 0, picks CC. Nothing happens unless all five ellipses exist.
        /// </summary>
        private void DistancePanel_Loaded(object sender, RoutedEventArgs e)
        {
            if ((this.PART_PointerPosition_FL != null) &&
                (this.PART_PointerPosition_FC != null) &&
                (this.PART_PointerPosition_FR != null) &&
                (this.PART_PointerPosition_CC != null) &&
                (this.PART_PointerPosition != null))
            {
                double margin;

                switch (this.PointerPosition)
                {
                    case 0x4000:
                        // Centres the pointer on the marker. For example, a marker 20 wide and a
                        // pointer 10 wide give a margin of 5, so a marker Left of 100 gives X =
                        // 105. The Y offset reuses this width-based margin, so the centring is
                        // exact only when each ellipse is as tall as it is wide.
                        margin = (this.PART_PointerPosition_FC.ActualWidth - this.PART_PointerPosition.ActualWidth) / 2.0;
                        this.PointerPositionX = Canvas.GetLeft(this.PART_PointerPosition_FC) + margin;
                        this.PointerPositionY = Canvas.GetTop(this.PART_PointerPosition_FC) + margin;
                        this.PART_PointerPosition_CC.Visibility = Visibility.Collapsed;
                        this.PART_PointerPosition_FL.Visibility = Visibility.Collapsed;
                        this.PART_PointerPosition_FR.Visibility = Visibility.Collapsed;
                        break;
                    case 0xC0004000:
                        margin = (this.PART_PointerPosition_FL.ActualWidth - this.PART_PointerPosition.ActualWidth) / 2.0;
                        this.PointerPositionX = Canvas.GetLeft(this.PART_PointerPosition_FL) + margin;
                        this.PointerPositionY = Canvas.GetTop(this.PART_PointerPosition_FL) + margin;
                        this.PART_PointerPosition_CC.Visibility = Visibility.Collapsed;
                        this.PART_PointerPosition_FC.Visibility = Visibility.Collapsed;
                        this.PART_PointerPosition_FR.Visibility = Visibility.Collapsed;
                        break;
                    case 0x40004000:
                        margin = (this.PART_PointerPosition_FR.ActualWidth - this.PART_PointerPosition.ActualWidth) / 2.0;
                        this.PointerPositionX = Canvas.GetLeft(this.PART_PointerPosition_FR) + margin;
                        this.PointerPositionY = Canvas.GetTop(this.PART_PointerPosition_FR) + margin;
                        this.PART_PointerPosition_CC.Visibility = Visibility.Collapsed;
                        this.PART_PointerPosition_FL.Visibility = Visibility.Collapsed;
                        this.PART_PointerPosition_FC.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        margin = (this.PART_PointerPosition_CC.ActualWidth - this.PART_PointerPosition.ActualWidth) / 2.0;
                        this.PointerPositionX = Canvas.GetLeft(this.PART_PointerPosition_CC) + margin;
                        this.PointerPositionY = Canvas.GetTop(this.PART_PointerPosition_CC) + margin;
                        this.PART_PointerPosition_FL.Visibility = Visibility.Collapsed;
                        this.PART_PointerPosition_FC.Visibility = Visibility.Collapsed;
                        this.PART_PointerPosition_FR.Visibility = Visibility.Collapsed;
                        break;
                }
            }
        }

        /// <summary>
        /// For every zone that has channel refs, rebuilds the filtered list, checks the delays and
        /// compares three fields of the current memory's snapshot with Delays for each channel.
        /// Each differing field raises DataChanged, is copied into the snapshot and runs its
        /// command. Because the snapshot is updated, a second call raises nothing. The method
        /// returns without doing anything if either the channel data or the delay data is missing
        /// in both its current and snapshot form.
        /// </summary>
        public void ApplyChanges()
        {
            if ((OutputChannels == null) && (prevOutputChannels == null))
            {
                return;
            }
            if ((Delays == null) && (prevDelays == null))
            {
                return;
            }
            if (Zones != null)
            {
                for (int Zone = 0; Zone < Zones.Length; Zone++)
                {
                    if (Zones[Zone].ZoneOutputChannelRefs.Count > 0)
                    {
                        this.CreateOutputChannelsFilteredList((byte)Zone);

                        // Only the success result is used and the computed sample array is
                        // discarded. A failure shows a message for that zone, and the comparison
                        // below still runs.
                        if (!DelayHelper.GetDelaysInSamplesFromOutputChannels(Delays, outputChannelsFilteredList.ToArray(), this.CurrentMemory, CDevice.GetSamplingFrequencyHz(this.SamplingFrequency), out float[] _))
                        {
                            DialogMessageBox.Show(CultureManager.GetString(this.LanguagePack, "10.0.1.3"),
                                                  CultureManager.GetString(this.LanguagePack, "10.0.1"),
                                                  CultureManager.GetButtonsString(this.LanguagePack),
                                                  DialogBaseVisibleButtons.Ok,
                                                  DialogBaseButtonsPosition.Center,
                                                  Window.GetWindow(this));
                        }

                        // Only filtered channels are compared, so disabled channels and bridge
                        // partners removed by the filter are never reported or sent.
                        for (int channel = 0; channel < outputChannelsFilteredList.Count; channel++)
                        {
                            // The index below is CurrentMemory - 1, so memory 0 skips the
                            // comparison; so does a missing table.
                            if ((this.prevDelays != null) && (this.Delays != null) && (this.CurrentMemory > 0))
                            {
                                // For example, CurrentMemory 2 and channel Key 5 compare cell [1,
                                // 4] of both tables.
                                if (this.prevDelays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].TimeOfFlight != this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].TimeOfFlight)
                                {
                                    // Raised before the snapshot field is overwritten, so handlers
                                    // can still read the old value from the snapshot element.
                                    DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(this.prevDelays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1], this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1]));

                                    // Copies only this field, so the sample and correction checks
                                    // below still compare against their own old values.
                                    this.prevDelays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].TimeOfFlight = this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].TimeOfFlight;

                                    if (this.TimeOfFlightChangedCommand != null)
                                    {
                                        CommandArgsTimeOfFlight Arguments = new CommandArgsTimeOfFlight
                                        {
                                            MemoryRef = this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].MemoryRef,
                                            OutputChannelRef = this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].OutputChannelRef,
                                            TimeOfFlight = this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].TimeOfFlight
                                        };
                                        // CanExecute is asked with null rather than with the
                                        // arguments that are then passed to Execute.
                                        if (this.TimeOfFlightChangedCommand.CanExecute(null))
                                        {
                                            this.TimeOfFlightChangedCommand.Execute(Arguments);
                                        }
                                    }
                                }
                                // The same pattern as above: report, update the baseline, then run
                                // SamplesChangedCommand.
                                if (this.prevDelays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].DelayInSamples != this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].DelayInSamples)
                                {
                                    DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(this.prevDelays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1], this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1]));

                                    this.prevDelays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].DelayInSamples = this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].DelayInSamples;

                                    if (this.SamplesChangedCommand != null)
                                    {
                                        CommandArgsDelayInSample Arguments = new CommandArgsDelayInSample
                                        {
                                            MemoryRef = this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].MemoryRef,
                                            OutputChannelRef = this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].OutputChannelRef,
                                            DelayInSamples = this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].DelayInSamples
                                        };
                                        if (this.SamplesChangedCommand.CanExecute(null))
                                        {
                                            this.SamplesChangedCommand.Execute(Arguments);
                                        }
                                    }
                                }
                                // The same pattern again, for the delay correction and
                                // CorrectionChangedCommand.
                                if (this.prevDelays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].DelayCorrection != this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].DelayCorrection)
                                {
                                    DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(this.prevDelays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1], this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1]));

                                    this.prevDelays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].DelayCorrection = this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].DelayCorrection;

                                    if (this.CorrectionChangedCommand != null)
                                    {
                                        CommandArgsDelayCorrection Arguments = new CommandArgsDelayCorrection
                                        {
                                            MemoryRef = this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].MemoryRef,
                                            OutputChannelRef = this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].OutputChannelRef,
                                            DelayCorrection = this.Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].DelayCorrection
                                        };

                                        if (this.CorrectionChangedCommand.CanExecute(null))
                                        {
                                            this.CorrectionChangedCommand.Execute(Arguments);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The edit flags are cleared only on this branch, so they stay set when Zones is
                // null.
                this.isPositionChanged = false;
                this.isDelayChanged = false;
            }
        }

        /// <summary>
        /// Discards the edits made since the last snapshot by copying the snapshot's three fields
        /// back into Delays for the current memory. If edits were made, it first asks whether to
        /// keep them. It returns early under the same conditions as ApplyChanges.
        /// </summary>
        public void NotApplyChanges()
        {
            if ((OutputChannels == null) && (prevOutputChannels == null))
            {
                return;
            }
            if ((Delays == null) && (prevDelays == null))
            {
                return;
            }

            if (this.isPositionChanged || this.isDelayChanged)
            {
                if (DialogMessageBox.Show(CultureManager.GetString(this.LanguagePack, "10.0.1.5"),
                                          CultureManager.GetString(this.LanguagePack, "10.0.1"),
                                          CultureManager.GetButtonsString(this.LanguagePack),
                                          DialogBaseVisibleButtons.YesNo,
                                          DialogBaseButtonsPosition.Center,
                                          Window.GetWindow(this)) == DialogBaseResult.Yes)
                {
                    // Applying updates the snapshot to match Delays, so the restore loop below
                    // then writes back the same values and the accepted edits remain.
                    ApplyChanges();
                }
            }

            if (Zones != null)
            {
                for (int Zone = 0; Zone < Zones.Length; Zone++)
                {
                    if (Zones[Zone].ZoneOutputChannelRefs.Count > 0)
                    {
                        this.CreateOutputChannelsFilteredList((byte)Zone);

                        // Restores only the current memory row and only the channels that pass the
                        // filter for each zone.
                        for (int channel = 0; channel < outputChannelsFilteredList.Count; channel++)
                        {
                            Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].TimeOfFlight = prevDelays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].TimeOfFlight;
                            Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].DelayInSamples = prevDelays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].DelayInSamples;
                            Delays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].DelayCorrection = prevDelays[this.CurrentMemory - 1, outputChannelsFilteredList[channel].Key - 1].DelayCorrection;
                        }
                    }
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Called whenever a language pack is assigned; refreshes the title and then the help
        /// tooltip.
        /// </summary>
        private void SetStrings()
        {
            if (this.LanguagePack == null)
            {
                return;
            }

            this.Title = CultureManager.GetString(this.LanguagePack, "33.0");
            this.SetToolTips();
        }

        /// <summary>
        /// Called from OnApplyTemplate and SetStrings, so the tooltip is set whichever of the
        /// button and the pack arrives last.
        /// </summary>
        private void SetToolTips()
        {
            if (this.PART_HelpButton != null)
            {
                this.PART_HelpButton.ToolTip = CultureManager.GetString(this.LanguagePack, "100.12");
            }
        }

        /// <summary>
        /// Rebuilds all distance editors from scratch. It needs the content panel, the layout grid
        /// and the vehicle border, and a CurrentZone from 1 to Zones.Length. If the zone is out of
        /// range, the content panel is emptied and the visibility of the parts is left as it was.
        /// </summary>
        private void DrawControl()
        {
            if ((this.PART_ContentPanel != null) && (this.PART_SoundSystemLayout != null) && (this.PART_Vehicle != null))
            {
                this.PART_ContentPanel.Children.Clear();

                if ((this.Zones != null) && (this.CurrentZone > 0) && (this.CurrentZone <= this.Zones.Length))
                {
                    // Design mode is used only when the filtered list from the previous rebuild
                    // has exactly as many channels as there are Items entries. For example, 6
                    // items but 5 enabled channels in the zone fall back to the list view.
                    if ((this.IsDesignModeEnabled == true) && (this.outputChannelsFilteredList != null) && (this.outputChannelsFilteredList.Count == this.loudspeakersTypePriorityOrder.Count))
                    {
                        this.LoadSoundSystemLayout();
                        // Clears every docking panel so that a redraw does not add a second
                        // container for the same channel. The null-conditional operator skips
                        // panels that were not found.
                        foreach (WrapPanel layoutPanel in new[] { this.PART_TopLeft, this.PART_TopCenter, this.PART_TopRight, this.PART_LeftUpper, this.PART_RightUpper, this.PART_LeftLower, this.PART_RightLower, this.PART_BottomLeft, this.PART_BottomCenter, this.PART_BottomRight })
                        {
                            layoutPanel?.Children.Clear();
                        }
                        this.PART_SoundSystemLayout.Visibility = Visibility.Visible;
                        this.PART_Vehicle.Visibility = Visibility.Visible;
                        // Hidden keeps the list host's layout space, whereas Collapsed would
                        // release it.
                        this.PART_ContentPanel.Visibility = Visibility.Hidden;

                        // Rebuilds the list for the selected zone, because the earlier check may
                        // have used a list built for another zone.
                        this.CreateOutputChannelsFilteredList((byte)(this.CurrentZone - 1));
                        if ((this.outputChannelsFilteredList != null) && (this.outputChannelsFilteredList.Count > 0))
                        {
                            // The time of flight of the zone's farthest channel, converted to
                            // millimetres, is the threshold CheckDelay uses for each channel
                            // below.
                            int farestOutputChannel = DelayHelper.GetFarestOutptuChannel(this.Delays, this.outputChannelsFilteredList.ToArray(), this.CurrentMemory);
                            double thresholdDelayInMm = SoundSpeedHelper.Sec2Mm(this.Delays[(this.CurrentMemory - 1), (farestOutputChannel - 1)].TimeOfFlight);

                            // Containers are created in priority order, and each one is added to
                            // its docking panel as soon as it is built.
                            foreach (KeyValuePair<byte, byte> outputChannelMapping in this.loudspeakersTypePriorityOrder)
                            {
                                // Looks up the channel whose Key equals the Items number. Together
                                // with the count check, this expects the filtered keys and the
                                // Items numbers to be the same set.
                                COutputChannel Channel = this.outputChannelsFilteredList.First(o => o.Key == outputChannelMapping.Key);

                                // The byte key in Tag is what SetSoundSystemLayout compares, as
                                // text, with Items numbers.
                                Grid ChannelContainer = new Grid
                                {
                                    Tag = Channel.Key,
                                    Margin = new Thickness(0, 0, 0, 4)
                                };

                                // A 2×2 grid: the name spans the top row, and the distance box and
                                // unit share the bottom row.
                                RowDefinition Row0 = new RowDefinition();
                                RowDefinition Row1 = new RowDefinition();

                                Row0.Height = new GridLength(1, GridUnitType.Auto);
                                Row1.Height = new GridLength(1, GridUnitType.Auto);

                                ColumnDefinition Column0 = new ColumnDefinition();
                                ColumnDefinition Column1 = new ColumnDefinition();

                                Column0.Width = new GridLength(1, GridUnitType.Auto);
                                Column1.Width = new GridLength(1, GridUnitType.Auto);

                                ChannelContainer.RowDefinitions.Add(Row0);
                                ChannelContainer.RowDefinitions.Add(Row1);

                                ChannelContainer.ColumnDefinitions.Add(Column0);
                                ChannelContainer.ColumnDefinitions.Add(Column1);

                                ToolTip ChannelToolTip = new ToolTip
                                {
                                    Content = Channel.Tag.ToString()
                                };

                                TextBlock ChannelName = new TextBlock
                                {
                                    Margin = new Thickness(0.0),
                                    Width = 78.0,
                                    Text = Channel.Tag.ToString(),
                                    VerticalAlignment = VerticalAlignment.Center,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    FontFamily = this.FontFamily,
                                    FontSize = this.FontSize,
                                    TextWrapping = TextWrapping.NoWrap,
                                    TextTrimming = TextTrimming.CharacterEllipsis,
                                    ToolTip = ChannelToolTip,
                                    Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground")
                                };

                                ChannelName.SetValue(Grid.RowProperty, 0);
                                ChannelName.SetValue(Grid.ColumnProperty, 0);
                                ChannelName.SetValue(Grid.ColumnSpanProperty, 2);

                                ChannelContainer.Children.Add(ChannelName);

                                // Tag holds the channel key as a byte. OnDistanceTextValueChanged
                                // casts it back to byte, so it must stay a byte.
                                NumericTextBox DistanceNumericTextBox = new NumericTextBox
                                {
                                    Tag = Channel.Key,
                                    Margin = new Thickness(0.0),
                                    Padding = new Thickness(1),
                                    Width = 58.0,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    VerticalContentAlignment = VerticalAlignment.Center,
                                    HorizontalContentAlignment = HorizontalAlignment.Center,
                                    IsLogarithmic = false,
                                    Minimum = 0.0,
                                    FontFamily = this.FontFamily,
                                    FontSize = FontSize,
                                    Style = (Style)FindResource("Qualenia.NumericTextBoxStyle")
                                };

                                string UnitTag = " ";
                                // The value shown is computed from seconds to millimetres and then
                                // to inches or centimetres, with one decimal place. For example,
                                // 1715 mm shows as 171.5 when Mm2Cm divides by ten, which matches
                                // the ×10 the edit handler applies when converting back.
                                if (this.isDistanceInInches == true)
                                {
                                    DistanceNumericTextBox.DecimalPlaces = 1;
                                    DistanceNumericTextBox.Value = UnitOfMeasureHelper.Mm2In(SoundSpeedHelper.Sec2Mm(this.Delays[(this.CurrentMemory - 1), (Channel.Key - 1)].TimeOfFlight));
                                    UnitTag = CultureManager.GetString(this.LanguagePack, "11.1.5");
                                }
                                else
                                {
                                    DistanceNumericTextBox.DecimalPlaces = 1;
                                    DistanceNumericTextBox.Value = UnitOfMeasureHelper.Mm2Cm(SoundSpeedHelper.Sec2Mm(this.Delays[this.CurrentMemory - 1, Channel.Key - 1].TimeOfFlight));
                                    UnitTag = CultureManager.GetString(this.LanguagePack, "11.1.4");
                                }

                                // Grey means CheckDelay accepted the channel against the
                                // farthest-channel threshold at the device sampling rate; red
                                // means it did not.
                                if (DelayHelper.CheckDelay(this.Delays, Channel, this.CurrentMemory, thresholdDelayInMm, CDevice.GetSamplingFrequencyHz(SamplingFrequency)))
                                {
                                    DistanceNumericTextBox.Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground");
                                }
                                else
                                {
                                    DistanceNumericTextBox.Foreground = Brushes.Red;
                                }

                                // Subscribed only after Value is set, so the initial value does
                                // not run the edit handler.
                                DistanceNumericTextBox.ValueChanged += this.OnDistanceTextValueChanged;

                                DistanceNumericTextBox.SetValue(Grid.RowProperty, 1);
                                DistanceNumericTextBox.SetValue(Grid.ColumnProperty, 0);

                                ChannelContainer.Children.Add(DistanceNumericTextBox);

                                TextBlock UnitOfMeasure = new TextBlock
                                {
                                    Margin = new Thickness(0.0),
                                    Padding = new Thickness(2.0, 0.0, 0.0, 0.0),
                                    Width = 20.0,
                                    Text = UnitTag,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    FontFamily = this.FontFamily,
                                    FontSize = this.FontSize,
                                    Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground"),
                                };

                                UnitOfMeasure.SetValue(Grid.RowProperty, 1);
                                UnitOfMeasure.SetValue(Grid.ColumnProperty, 1);

                                ChannelContainer.Children.Add(UnitOfMeasure);

                                // Placed by matching Items number and docking. If no item matches,
                                // or the matching item is not in design mode, the container is
                                // added nowhere.
                                SetSoundSystemLayout(in ChannelContainer);
                            }
                        }
                    }
                    else
                    {
                        // List view: every zone with channels is shown, not only the selected one.
                        this.PART_ContentPanel.Visibility = Visibility.Visible;
                        this.PART_Vehicle.Visibility = Visibility.Hidden;
                        this.PART_SoundSystemLayout.Visibility = Visibility.Hidden;

                        // Row counts rows inside the current zone's grid and is reset after each
                        // zone.
                        int Row = 0;
                        for (int Zone_index = 0; Zone_index < this.Zones.Length; Zone_index++)
                        {
                            if ((this.Zones[Zone_index].ZoneOutputChannelRefs != null) && (this.Zones[Zone_index].ZoneOutputChannelRefs.Count > 0))
                            {
                                // Rebuilding here means the shared list ends up holding the last
                                // zone drawn.
                                this.CreateOutputChannelsFilteredList((byte)Zone_index);

                                if ((this.outputChannelsFilteredList != null) && (this.outputChannelsFilteredList.Count > 0))
                                {
                                    Border ZoneBorder = new Border
                                    {
                                        Margin = new Thickness(4.0),
                                        Padding = new Thickness(0.0, 4.0, 0.0, 4.0),
                                        BorderThickness = new Thickness(0.5),
                                        BorderBrush = (Brush)this.FindResource("Qualenia.LightGray.Foreground"),
                                        Background = (Brush)this.FindResource("Qualenia.Dialog.Background"),
                                        HorizontalAlignment = HorizontalAlignment.Left,
                                        VerticalAlignment = VerticalAlignment.Top
                                    };

                                    Grid ZoneGrid = new Grid();

                                    // Four columns: channel number, name, a star-sized column for
                                    // the distance box, and the unit.
                                    ZoneGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                                    ZoneGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                                    ZoneGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                                    ZoneGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                                    // A zone title row is added only when there is more than one
                                    // zone; a single zone starts directly with its channels.
                                    if (this.Zones.Length > 1)
                                    {
                                        ZoneGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                                        TextBlock ZoneName = new TextBlock
                                        {
                                            Margin = new Thickness(4.0),
                                            VerticalAlignment = VerticalAlignment.Center,
                                            HorizontalAlignment = HorizontalAlignment.Center,
                                            Text = this.Zones[Zone_index].Tag.ToString(),
                                            FontFamily = this.FontFamily,
                                            FontSize = this.FontSize,
                                            Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground")
                                        };

                                        ZoneName.SetValue(Grid.RowProperty, Row);
                                        ZoneName.SetValue(Grid.ColumnProperty, 0);
                                        ZoneName.SetValue(Grid.ColumnSpanProperty, 4);

                                        ZoneGrid.Children.Add(ZoneName);

                                        Row += 1;
                                    }

                                    // The threshold is recomputed for each zone, using that zone's
                                    // farthest channel.
                                    int farestOutputChannel = DelayHelper.GetFarestOutptuChannel(this.Delays, this.outputChannelsFilteredList.ToArray(), this.CurrentMemory);
                                    double thresholdDelayInMm = SoundSpeedHelper.Sec2Mm(this.Delays[(this.CurrentMemory - 1), (farestOutputChannel - 1)].TimeOfFlight);

                                    foreach (COutputChannel Channel in this.outputChannelsFilteredList)
                                    {
                                        ZoneGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                                        // The number shown comes from ChannelHelper using the full
                                        // OutputChannels array, not the filtered list.
                                        TextBlock ChannelIndex = new TextBlock
                                        {
                                            Margin = new Thickness(4.0),
                                            Width = 32.0,
                                            VerticalAlignment = VerticalAlignment.Center,
                                            HorizontalAlignment = HorizontalAlignment.Center,
                                            TextAlignment = TextAlignment.Center,
                                            Text = ChannelHelper.OutputChannelNumber(Channel.Key, this.OutputChannels),
                                            FontFamily = this.FontFamily,
                                            FontSize = this.FontSize,
                                            Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground")
                                        };

                                        ChannelIndex.SetValue(Grid.RowProperty, Row);
                                        ChannelIndex.SetValue(Grid.ColumnProperty, 0);

                                        ZoneGrid.Children.Add(ChannelIndex);

                                        ToolTip ChannelToolTip = new ToolTip
                                        {
                                            Content = Channel.Tag.ToString()
                                        };

                                        TextBlock ChannelName = new TextBlock
                                        {
                                            Margin = new Thickness(4.0),
                                            VerticalAlignment = VerticalAlignment.Center,
                                            HorizontalAlignment = HorizontalAlignment.Left,
                                            Text = Channel.Tag.ToString(),
                                            FontFamily = this.FontFamily,
                                            FontSize = this.FontSize,
                                            Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground"),
                                            TextWrapping = TextWrapping.NoWrap,
                                            TextTrimming = TextTrimming.CharacterEllipsis,
                                            ToolTip = ChannelToolTip
                                        };

                                        ChannelName.SetValue(Grid.RowProperty, Row);
                                        ChannelName.SetValue(Grid.ColumnProperty, 1);

                                        ZoneGrid.Children.Add(ChannelName);

                                        NumericTextBox DistanceNumericTextBox = new NumericTextBox
                                        {
                                            Tag = Channel.Key,
                                            Margin = new Thickness(8, 2, 4, 2),
                                            Padding = new Thickness(2, 3, 2, 3),
                                            Width = 70,
                                            VerticalAlignment = VerticalAlignment.Center,
                                            HorizontalAlignment = HorizontalAlignment.Center,
                                            VerticalContentAlignment = VerticalAlignment.Center,
                                            HorizontalContentAlignment = HorizontalAlignment.Center,
                                            IsLogarithmic = false,
                                            Minimum = 0,
                                            FontFamily = this.FontFamily,
                                            FontSize = this.FontSize,
                                            Style = (Style)this.FindResource("Qualenia.NumericTextBoxStyle"),
                                        };

                                        string UnitTag = " ";
                                        if (this.isDistanceInInches == true)
                                        {
                                            DistanceNumericTextBox.DecimalPlaces = 1;
                                            DistanceNumericTextBox.Value = UnitOfMeasureHelper.Mm2In(SoundSpeedHelper.Sec2Mm(this.Delays[(this.CurrentMemory - 1), (Channel.Key - 1)].TimeOfFlight));
                                            UnitTag = CultureManager.GetString(this.LanguagePack, "11.1.5");
                                        }
                                        else
                                        {
                                            DistanceNumericTextBox.DecimalPlaces = 1;
                                            DistanceNumericTextBox.Value = UnitOfMeasureHelper.Mm2Cm(SoundSpeedHelper.Sec2Mm(this.Delays[(this.CurrentMemory - 1), (Channel.Key - 1)].TimeOfFlight));
                                            UnitTag = CultureManager.GetString(this.LanguagePack, "11.1.4");
                                        }

                                        if (DelayHelper.CheckDelay(this.Delays, Channel, this.CurrentMemory, thresholdDelayInMm, CDevice.GetSamplingFrequencyHz(this.SamplingFrequency)))
                                        {
                                            DistanceNumericTextBox.Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground");
                                        }
                                        else
                                        {
                                            DistanceNumericTextBox.Foreground = Brushes.Red;
                                        }

                                        // Subscribed after Value is set, as in design mode, so
                                        // filling the box does not run the handler.
                                        DistanceNumericTextBox.ValueChanged += this.OnDistanceTextValueChanged;

                                        DistanceNumericTextBox.SetValue(Grid.RowProperty, Row);
                                        DistanceNumericTextBox.SetValue(Grid.ColumnProperty, 2);

                                        ZoneGrid.Children.Add(DistanceNumericTextBox);

                                        TextBlock UnitOfMeasure = new TextBlock
                                        {
                                            Margin = new Thickness(4.0),
                                            VerticalAlignment = VerticalAlignment.Center,
                                            HorizontalAlignment = HorizontalAlignment.Left,
                                            Text = UnitTag,
                                            FontFamily = this.FontFamily,
                                            FontSize = this.FontSize,
                                            Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground")
                                        };

                                        UnitOfMeasure.SetValue(Grid.RowProperty, Row);
                                        UnitOfMeasure.SetValue(Grid.ColumnProperty, 3);

                                        ZoneGrid.Children.Add(UnitOfMeasure);

                                        Row += 1;
                                    }
                                    ZoneBorder.Child = ZoneGrid;

                                    this.PART_ContentPanel.Children.Add(ZoneBorder);

                                    Row = 0;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles an edited distance. It finds the zone that holds the edited channel, converts
        /// the typed value to millimetres, and either restores the displayed value when it is out
        /// of range or stores the new time of flight. It then recomputes the zone's delays and
        /// recolours every box in the active view. Changes raised while isDataUpdating is true are
        /// ignored.
        /// </summary>
        private void OnDistanceTextValueChanged(object sender, double value)
        {
            if (this.isDataUpdating == true)
            {
                return;
            }

            if (this.Delays == null || this.OutputChannels == null)
            {
                return;
            }

            byte Zone = 0;
            NumericTextBox txtBx = null;

            if (sender is NumericTextBox)
            {
                txtBx = (NumericTextBox)sender;
                // Takes the first zone whose refs contain the channel and uses Key - 1 as its
                // index. If no zone contains it, Zone stays 0.
                foreach (CZone zone in this.Zones)
                {
                    if (zone.ZoneOutputChannelRefs.Contains((byte)txtBx.Tag))
                    {
                        Zone = (byte)(zone.Key - 1);
                        break;
                    }
                }
            }
            else
            {
                return;
            }

            this.CreateOutputChannelsFilteredList(Zone);

            // The channel may have been filtered out, for example as a bridge partner; edits to
            // such a channel are ignored.
            if (!this.outputChannelsFilteredList.Exists(o => o.Key == (byte)txtBx.Tag))
            {
                return;
            }

            // The result is the channel key itself, a 1-based index into the second dimension of
            // Delays.
            int channel = this.outputChannelsFilteredList.Find(o => o.Key == (byte)txtBx.Tag).Key;

            if (channel <= 0 || channel > this.OutputChannels.Length)
            {
                return;
            }

            // Converts the typed value to millimetres. For example, 171.5 cm gives 1715 mm; inches
            // go through In2Mm.
            double TmpValue = 0.0;
            if (this.IsDistanceInInches == true)
            {
                TmpValue = UnitOfMeasureHelper.In2Mm(value);
            }
            else
            {
                TmpValue = value * 10.0;
            }

            // For a rejected value, the handler is detached while the box is rewritten from
            // Delays, so setting Value does not call this method again.
            if ((TmpValue < 0.0) || (TmpValue > float.MaxValue))
            {
                txtBx.ValueChanged -= this.OnDistanceTextValueChanged;

                if (this.IsDistanceInInches == true)
                {
                    txtBx.Value = Math.Round(UnitOfMeasureHelper.In2Mm(SoundSpeedHelper.Sec2Mm(this.Delays[this.CurrentMemory - 1, channel - 1].TimeOfFlight)), 1);
                }
                else
                {
                    txtBx.Value = Math.Round(SoundSpeedHelper.Sec2Mm(this.Delays[this.CurrentMemory - 1, channel - 1].TimeOfFlight) / 10.0);
                }

                txtBx.ValueChanged += this.OnDistanceTextValueChanged;

                return;
            }

            // Marks the update so that ValueChanged events raised while boxes are touched below
            // are ignored.
            this.isDataUpdating = true;

            // The seconds value is rounded to six decimals before it is stored as a float. For
            // example, 0.00500037 becomes 0.005.
            this.Delays[this.CurrentMemory - 1, channel - 1].TimeOfFlight = (float)(Math.Round(SoundSpeedHelper.Mm2Sec(TmpValue), 6));

            // Recalculates the zone's channels in the current memory after the new time of flight
            // has been written.
            DelayHelper.TimeFlight2Delays(this.Delays, this.outputChannelsFilteredList.ToArray(), this.CurrentMemory, CDevice.GetSamplingFrequencyHz(this.SamplingFrequency));

            this.isPositionChanged = true;
            IEnumerable<NumericTextBox> numericTextBoxes;
            // Searches only the host of the active view, because that is where the boxes exist.
            // The sequence is lazy, so each First below walks the visual tree again.
            if (this.IsDesignModeEnabled)
            {
                numericTextBoxes = FindVisualChildren<NumericTextBox>(this.PART_SoundSystemLayout);
            }
            else
            {
                numericTextBoxes = FindVisualChildren<NumericTextBox>(this.PART_ContentPanel);
            }
            // delayOK is indexed in the same order as the filtered list, which the loop below
            // relies on.
            DelayHelper.AreDelaysAllowable(this.Delays, this.outputChannelsFilteredList.ToArray(), this.CurrentMemory, CDevice.GetSamplingFrequencyHz(this.SamplingFrequency), out bool[] delayOK);

            for (int delayIdx = 0; delayIdx < outputChannelsFilteredList.Count; delayIdx++)
            {
                isDelayChanged = true;
                if (numericTextBoxes != null)
                {
                    if (delayOK[delayIdx])
                    {
                        try
                        {
                            // If no box is found for a channel, First throws and the catch absorbs
                            // it, so the other channels are still recoloured.
                            numericTextBoxes.First(o => (byte)o.Tag == this.outputChannelsFilteredList[delayIdx].Key).Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground");
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            numericTextBoxes.First(o => (byte)o.Tag == this.outputChannelsFilteredList[delayIdx].Key).Foreground = Brushes.Red;
                        }
                        catch
                        {
                        }
                    }
                }
            }

            this.isDataUpdating = false;
        }

        /// <summary>
        /// Fills outputChannelsFilteredList with the zone's enabled channels, sorted by key,
        /// without the bridge partners named by bridged channels. For example, refs {3,1,2} where
        /// channel 1 has Bridge 1 and BridgeConfiguration 2, and channel 3 has IsEnabled 0, give
        /// [1]. If any guard fails, the previous list is kept.
        /// </summary>
        private void CreateOutputChannelsFilteredList(byte zoneIndex)
        {
            if ((Zones != null) && (zoneIndex >= 0) && (zoneIndex < Zones.Length) && (CurrentMemory > 0) && (Delays != null) && (OutputChannels != null))
            {
                List<byte> outputChannelsSorted = Zones[zoneIndex].ZoneOutputChannelRefs.OrderBy(o => o).ToList();

                // A channel goes on this list either because it is disabled itself or because an
                // enabled bridged channel names it as its partner.
                List<byte> channelsToRemove = new List<byte>();
                // This for is made to identify and remove unused channels
                for (int channel = 0; channel < outputChannelsSorted.Count; channel++)
                {
                    // Every ref must match a Key in OutputChannels, because First throws when
                    // nothing matches.
                    COutputChannel outputChannel = OutputChannels.First(x => x.Key == outputChannelsSorted[channel]);

                    if ((outputChannel.IsEnabled == 0) ||
                        (outputChannel.IsEnabled == 254))
                    {
                        channelsToRemove.Add(outputChannelsSorted[channel]);
                    }
                    else if ((outputChannel.BridgeConfiguration != 0) &&
                             (outputChannel.Bridge == 1))
                    {
                        // Removes the partner named by BridgeConfiguration, not the bridged
                        // channel itself, which stays in the list.
                        channelsToRemove.Add(outputChannel.BridgeConfiguration);
                    }
                }

                // A new list is created even when every channel is removed, so callers get an
                // empty list rather than the old one.
                this.outputChannelsFilteredList = new List<COutputChannel>();
                for (int channel = 0; channel < outputChannelsSorted.Count; channel++)
                {
                    COutputChannel outputChannel = OutputChannels.First(x => x.Key == outputChannelsSorted[channel]);

                    if (!channelsToRemove.Contains(outputChannelsSorted[channel]))
                    {
                        this.outputChannelsFilteredList.Add(outputChannel);
                    }
                }
            }
        }
        #endregion

        #region Private Static Methods
        /// <summary>
        /// Walks the visual tree depth-first and yields each element of type T before that
        /// element's own descendants. Results are produced lazily as the caller enumerates, and a
        /// null root yields nothing.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
        where T : DependencyObject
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
        #endregion

        /// <summary>
        /// Looks up the ten docking panels by name on every design-mode draw. A name that is not
        /// found leaves its field null, and SetSoundSystemLayout then places nothing.
        /// </summary>
        private void LoadSoundSystemLayout()
        {
            if (PART_SoundSystemLayout != null)
            {
                this.PART_TopLeft = this.PART_SoundSystemLayout.FindName("PART_TopLeft") as WrapPanel;
                this.PART_TopCenter = this.PART_SoundSystemLayout.FindName("PART_TopCenter") as WrapPanel;
                this.PART_TopRight = this.PART_SoundSystemLayout.FindName("PART_TopRight") as WrapPanel;
                this.PART_LeftUpper = this.PART_SoundSystemLayout.FindName("PART_LeftUpper") as WrapPanel;
                this.PART_RightUpper = this.PART_SoundSystemLayout.FindName("PART_RightUpper") as WrapPanel;
                this.PART_LeftLower = this.PART_SoundSystemLayout.FindName("PART_LeftLower") as WrapPanel;
                this.PART_RightLower = this.PART_SoundSystemLayout.FindName("PART_RightLower") as WrapPanel;
                this.PART_BottomLeft = this.PART_SoundSystemLayout.FindName("PART_BottomLeft") as WrapPanel;
                this.PART_BottomCenter = this.PART_SoundSystemLayout.FindName("PART_BottomCenter") as WrapPanel;
                this.PART_BottomRight = this.PART_SoundSystemLayout.FindName("PART_BottomRight") as WrapPanel;
            }
        }

        /// <summary>
        /// Adds the container to the docking panel named by the matching Items entry, but only when
        /// all ten panels exist. Matching compares Number with the Tag's text, so a Tag of 5
        /// matches "5" but not "05". Items that are not in design mode, and docking values not
        /// listed in the switch, leave the container unplaced.
        /// </summary>
        private void SetSoundSystemLayout(in Grid channelContainer)
        {
            if ((this.PART_TopLeft != null) &&
                (this.PART_TopCenter != null) &&
                (this.PART_TopRight != null) &&
                (this.PART_LeftUpper != null) &&
                (this.PART_RightUpper != null) &&
                (this.PART_LeftLower != null) &&
                (this.PART_RightLower != null) &&
                (this.PART_BottomLeft != null) &&
                (this.PART_BottomCenter != null) &&
                (this.PART_BottomRight != null))
            {
                foreach (SoundSystemElement item in this.Items)
                {
                    if (item.Number == channelContainer.Tag.ToString())
                    {
                        if (item.IsDesignModeEnabled)
                        {
                            switch (item.Docking)
                            {
                                case OutputChannelMapping.LeftUpper:
                                    this.PART_LeftUpper.Children.Add(channelContainer);
                                    break;
                                case OutputChannelMapping.LeftLower:
                                    this.PART_LeftLower.Children.Add(channelContainer);
                                    break;
                                case OutputChannelMapping.RightUpper:
                                    this.PART_RightUpper.Children.Add(channelContainer);
                                    break;
                                case OutputChannelMapping.RightLower:
                                    this.PART_RightLower.Children.Add(channelContainer);
                                    break;
                                case OutputChannelMapping.TopCenter:
                                    this.PART_TopCenter.Children.Add(channelContainer);
                                    break;
                                case OutputChannelMapping.TopLeft:
                                    this.PART_TopLeft.Children.Add(channelContainer);
                                    break;
                                case OutputChannelMapping.TopRight:
                                    this.PART_TopRight.Children.Add(channelContainer);
                                    break;
                                case OutputChannelMapping.BottomCenter:
                                    this.PART_BottomCenter.Children.Add(channelContainer);
                                    break;
                                case OutputChannelMapping.BottomLeft:
                                    this.PART_BottomLeft.Children.Add(channelContainer);
                                    break;
                                case OutputChannelMapping.BottomRight:
                                    this.PART_BottomRight.Children.Add(channelContainer);
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
