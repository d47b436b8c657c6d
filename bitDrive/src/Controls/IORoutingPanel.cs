/*
 * Hosts the input and output routing views of a template-driven WPF control, switching between an
 * InputPanel and an OutputPanel with two radio buttons and opening a MixerPanel in a modal
 * DialogBase. Data arrives through dependency properties whose change callbacks forward the values
 * to the child panels found in the template. Those parts may not exist yet when a value is set, so
 * OnApplyTemplate replays the forwarding methods once the template is applied. Child panel events
 * are re-raised as this control's own events, and the command objects are handed down to the
 * panels. RefreshOutputChannelsLink narrows each output cluster's volume range so that linked
 * channels can move by the same amount without leaving their own limits.
 */
using Culture;
using DataInterfaces;
using DataModels;
using Extensions;
using Help;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Primitives = System.Windows.Controls.Primitives;
using static Controls.InputPanel;
using static Controls.OutputPanel;

namespace Controls
{
    /// <summary>
    /// IORoutingPanel
    /// </summary>
    ///

    public class IORoutingPanel : Control, ILanguage
    {
        #region Dependency Properties Declaration

        public static readonly DependencyProperty TitleInputTabProperty = DependencyProperty.Register("TitleInputTab", typeof(string), typeof(IORoutingPanel), new FrameworkPropertyMetadata());
        public static readonly DependencyProperty TitleOutputTabProperty = DependencyProperty.Register("TitleOutputTab", typeof(string), typeof(IORoutingPanel), new FrameworkPropertyMetadata());
        public static readonly DependencyProperty TitleRoutingTabProperty = DependencyProperty.Register("TitleRoutingTab", typeof(string), typeof(IORoutingPanel), new FrameworkPropertyMetadata());

        /// <summary>
        /// Replacing Memory makes OnMemoryChanged redraw the tab state through DrawControl, as long
        /// as both channel arrays are set.
        /// </summary>
        public static readonly DependencyProperty MemoryProperty = DependencyProperty.Register("Memory", typeof(CMemory), typeof(IORoutingPanel), new FrameworkPropertyMetadata(OnMemoryChanged));

        /// <summary>
        /// Replacing the array forwards it to the input panel and redraws. Edits made inside the
        /// same array raise no callback, because a dependency property only reacts when a different
        /// reference is set.
        /// </summary>
        public static readonly DependencyProperty InputChannelsProperty = DependencyProperty.Register("InputChannels", typeof(CInputChannel[]), typeof(IORoutingPanel), new FrameworkPropertyMetadata(OnInputChannelsChanged));
        /// <summary>
        /// Backs CurrentInputsAdvancedSettings. It is a plain field, so setting it sends no change
        /// notification to bindings, but the property setter re-evaluates the advanced settings
        /// button at once.
        /// </summary>
        private bool _CurrentInputsAdvancedSettings;

        private bool OutputsAdvancedSettings = false;

        /// <summary>
        /// A new OutputChannels array is only forwarded to the output panel. Unlike InputChannels
        /// it does not trigger DrawControl, so the output digital clip indicator is updated only by
        /// the next redraw.
        /// </summary>
        public static readonly DependencyProperty OutputChannelsProperty = DependencyProperty.Register("OutputChannels", typeof(COutputChannel[]), typeof(IORoutingPanel), new FrameworkPropertyMetadata(OnOutputChannelsChanged));
        /// <summary>
        /// Cache for CurrentOutputChannel, used while no output panel part exists. Once the panel
        /// exists, its own value replaces this one on every read.
        /// </summary>
        private byte currentOutputChannel;

        public static readonly DependencyProperty SourcesProperty = DependencyProperty.Register("Sources", typeof(CSource[]), typeof(IORoutingPanel), new FrameworkPropertyMetadata(OnSourcesChanged));
        /// <summary>
        /// CurrentSource is 1-based. The mixer dialog title reads Sources[CurrentSource - 1], so a
        /// value of 0 throws an IndexOutOfRangeException when the mixer button is clicked.
        /// </summary>
        public static readonly DependencyProperty CurrentSourceProperty = DependencyProperty.Register("CurrentSource", typeof(byte), typeof(IORoutingPanel), new FrameworkPropertyMetadata(OnCurrentSourceChanged));

        public static readonly DependencyProperty ZonesProperty = DependencyProperty.Register("Zones", typeof(CZone[]), typeof(IORoutingPanel), new FrameworkPropertyMetadata(OnZonesChanged));
        public static readonly DependencyProperty GroupsProperty = DependencyProperty.Register("Groups", typeof(CGroup[]), typeof(IORoutingPanel), new FrameworkPropertyMetadata(OnGroupsChanged));
        /// <summary>
        /// CurrentZone is 1-based too. RefreshOutputChannelsLink reads Zones[CurrentZone - 1] in
        /// the left-right, front-rear and bass-treble modes, but not in the independent or global
        /// modes.
        /// </summary>
        public static readonly DependencyProperty CurrentZoneProperty = DependencyProperty.Register("CurrentZone", typeof(byte), typeof(IORoutingPanel), new FrameworkPropertyMetadata(OnCurrentZoneChanged));

        /// <summary>
        /// CurrentMemory picks the first index of Levels as CurrentMemory - 1, so it is also
        /// 1-based and 0 makes every link calculation throw.
        /// </summary>
        public static readonly DependencyProperty CurrentMemoryProperty = DependencyProperty.Register("CurrentMemory", typeof(byte), typeof(IORoutingPanel), new FrameworkPropertyMetadata(OnCurrentMemoryChanged));

        /// <summary>
        /// Levels is indexed [memory - 1, output channel Key - 1]. The link calculations assume
        /// that every output channel Key lies between 1 and the length of the second dimension.
        /// </summary>
        public static readonly DependencyProperty LevelsProperty = DependencyProperty.Register("Levels", typeof(CLevel[,]), typeof(IORoutingPanel), new FrameworkPropertyMetadata(OnLevelsChanged));

        public static readonly DependencyProperty InputsDigitalClipProperty = DependencyProperty.Register("InputsDigitalClip", typeof(byte), typeof(IORoutingPanel), new PropertyMetadata((byte)0xFF));
        public static readonly DependencyProperty OutputsDigitalClipProperty = DependencyProperty.Register("OutputsDigitalClip", typeof(byte), typeof(IORoutingPanel), new PropertyMetadata((byte)0xFF));

        /// <summary>
        /// Forwarded to the output panel only. The input panel never receives this flag from this
        /// class.
        /// </summary>
        public static readonly DependencyProperty IsDistanceInInchesProperty = DependencyProperty.Register("IsDistanceInInches", typeof(bool), typeof(IORoutingPanel), new FrameworkPropertyMetadata(OnDistanceInInchesChanged));


        public static readonly DependencyProperty SamplingFrequencyProperty = DependencyProperty.Register("SamplingFrequency", typeof(byte), typeof(IORoutingPanel), new FrameworkPropertyMetadata());


        /// <summary>
        /// Mixers has no change callback. It is read only when the mixer dialog is created, so a
        /// new array set while the dialog is open does not reach that dialog.
        /// </summary>
        public static readonly DependencyProperty MixersProperty = DependencyProperty.Register("Mixers", typeof(CMixer[,]), typeof(IORoutingPanel), new FrameworkPropertyMetadata());

        /// <summary>
        /// While true, DrawControl forces the output tab to be selected, and
        /// RefreshOutputChannelsLink returns without touching the output panel or any cluster.
        /// </summary>
        public static readonly DependencyProperty IsOutputTabReducedProperty = DependencyProperty.Register("IsOutputTabReduced", typeof(bool), typeof(IORoutingPanel), new FrameworkPropertyMetadata(OnOutputTabReducedChanged));

        /// <summary>
        /// Stored as a byte. It is cast to OutputChannelLinkType both for the output panel and for
        /// the switch in RefreshOutputChannelsLink, which runs on every change of this value.
        /// </summary>
        public static readonly DependencyProperty OutputChannelLinkProperty = DependencyProperty.Register("OutputChannelLink", typeof(byte), typeof(IORoutingPanel), new FrameworkPropertyMetadata(OnOutputChannelLinkChanged));

        /// <summary>
        /// Registered without a default value, so the constructor creates a separate collection for
        /// each instance.
        /// </summary>
        public static readonly DependencyProperty OutputChannelLinkCollectionProperty = DependencyProperty.Register("OutputChannelLinkCollection", typeof(ObservableCollection<OutputChannelLinkItem>), typeof(IORoutingPanel), new PropertyMetadata());


        #endregion

        #region Private Members Declaration
        // Language pack
        private ILanguagePack languagePack;

        // Commands
        private CommandRequest.RelayRequest<CommandRequest.RequestArgsInputChannelDigitalClip, byte[]> digitalClipRequest;
        /// <summary>
        /// Every command property setter calls SetCommands. That method re-pushes all the panel
        /// commands, not only the one just set, and only once both child panels exist.
        /// </summary>
        private CommandRequest.RelayCommand<CommandRequest.CommandArgsInputChannelSensitivity> sensitivityChangedCommand;
        private CommandRequest.RelayCommand<CommandRequest.CommandArgsLevel> volumeChangedCommand;
        private CommandRequest.RelayCommand<CommandRequest.CommandArgsOutputChannelMute> muteChangedCommand;
        private CommandRequest.RelayCommand<CommandRequest.CommandArgsOutputChannelSolo> soloChangedCommand;
        private CommandRequest.RelayCommand<CommandRequest.CommandArgsMixerSends> valueChangedCommand;

        // Template Parts
        private RadioButton PART_SelectInput;
        /// <summary>
        /// Template parts found by name in OnApplyTemplate. Any of them is null when the template
        /// lacks the named element, so most uses below check for null first.
        /// </summary>
        private RadioButton PART_SelectOutput;

        private ComboBox PART_LinkComboBox;
        private Button PART_AdvancedSettingsButton;
        private Button PART_MixerButton;
        private Button PART_HelpButton;
        private Primitives.ToggleButton PART_InputsDigitalClip;
        private Primitives.ToggleButton PART_OutputsDigitalClip;


        /// <summary>
        /// The two child panels receive nearly all data and commands. After a tab change only one
        /// of them is visible.
        /// </summary>
        private InputPanel PART_InputPanel;
        private OutputPanel PART_OutputPanel;

        /// <summary>
        /// Hold the mixer panel and dialog from the most recent mixer button click. Each click
        /// replaces them.
        /// </summary>
        private MixerPanel mixerPanel;

        private DialogBase dialogBase;
        #endregion

        #region Public Properties

        /// <summary>
        /// String Language pack.
        /// </summary> 

        //Input routing panel
        public string TitleInputTab
        {
            get { return (string)GetValue(TitleInputTabProperty); }
            private set { SetValue(TitleInputTabProperty, value); }

        }

        //Output routing panel
        public string TitleOutputTab
        {
            get { return (string)GetValue(TitleOutputTabProperty); }
            private set { SetValue(TitleOutputTabProperty, value); }
        }

        public string TitleRoutingTab
        {
            get { return (string)GetValue(TitleRoutingTabProperty); }
            private set { SetValue(TitleRoutingTabProperty, value); }
        }

        /// <summary>
        /// Sent with HelpClicked. It starts as INPUT and becomes the visible panel's own HelpId
        /// whenever a tab is selected and the help button exists.
        /// </summary>
        public Help.HelpId HelpId { get; set; } = Help.HelpId.INPUT;

        /// <summary>
        /// Setting the pack first hands it to both child panels, then refreshes this control's own
        /// radio captions and tooltips. A null pack still reaches the panels, but SetStrings then
        /// leaves the existing texts unchanged.
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get { return languagePack; }
            set
            {
                languagePack = value;

                SetLanguagePack();
                SetStrings();

            }
        }

        public CMemory Memory { get => (CMemory)GetValue(MemoryProperty); set => SetValue(MemoryProperty, value); }


        /// <summary>
        /// Shared callback for the Memory property. The property is registered with IORoutingPanel
        /// as owner, so d is the control whose Memory changed.
        /// </summary>
        private static void OnMemoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IORoutingPanel ioRoutingPanel = d as IORoutingPanel;

            ioRoutingPanel.DrawControl();

            ioRoutingPanel.SetMemory();
        }

        //Input channel
        public CInputChannel[] InputChannels { get => (CInputChannel[])GetValue(InputChannelsProperty); set => SetValue(InputChannelsProperty, value); }
        /// <summary>
        /// Forwarding the input array also redraws through SetInputChannels. That redraw
        /// re-evaluates both digital clip indicators.
        /// </summary>
        private static void OnInputChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IORoutingPanel).SetInputChannels();
        }

        /// <summary>
        /// When this is true and the input tab is checked, the advanced settings button is shown.
        /// Otherwise the output branch of SetAdvancedSettingsButtonVisibility decides.
        /// </summary>
        public bool CurrentInputsAdvancedSettings
        {
            get { return _CurrentInputsAdvancedSettings; }
            set
            {
                _CurrentInputsAdvancedSettings = value;
                SetAdvancedSettingsButtonVisibility();
            }
        }

        //Output Channel
        public COutputChannel[] OutputChannels { get => (COutputChannel[])GetValue(OutputChannelsProperty); set => SetValue(OutputChannelsProperty, value); }
        private static void OnOutputChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IORoutingPanel).SetOutputChannels();
        }

        /// <summary>
        /// Reading prefers the output panel's selection and refreshes the cached field from it.
        /// Writing stores the value but passes it on only if the panel already exists, and
        /// OnApplyTemplate does not replay it later.
        /// </summary>
        public byte CurrentOutputChannel
        {
            get
            {
                if (PART_OutputPanel != null)
                {
                    currentOutputChannel = PART_OutputPanel.CurrentOutputChannel;
                }
                return currentOutputChannel;
            }
            set
            {
                currentOutputChannel = value;
                if (PART_OutputPanel != null) PART_OutputPanel.CurrentOutputChannel = currentOutputChannel;
            }
        }

        //Sources and Zone
        public CSource[] Sources { get => (CSource[])GetValue(SourcesProperty); set => SetValue(SourcesProperty, value); }
        /// <summary>
        /// Sources is forwarded to the output panel and is also read directly for the mixer dialog
        /// title.
        /// </summary>
        private static void OnSourcesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IORoutingPanel).SetSources();
        }

        public byte CurrentSource { get => (byte)GetValue(CurrentSourceProperty); set => SetValue(CurrentSourceProperty, value); }
        /// <summary>
        /// Forwards the new source number to the output panel. The mixer dialog reads CurrentSource
        /// again each time it is created.
        /// </summary>
        private static void OnCurrentSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IORoutingPanel).SetCurrentSource();
        }

        public CZone[] Zones { get => (CZone[])GetValue(ZonesProperty); set => SetValue(ZonesProperty, value); }
        /// <summary>
        /// Forwards the zone array to the output panel. RefreshOutputChannelsLink and the mixer
        /// dialog read Zones directly.
        /// </summary>
        private static void OnZonesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IORoutingPanel).SetZones();
        }

        public CGroup[] Groups { get => (CGroup[])GetValue(GroupsProperty); set => SetValue(GroupsProperty, value); }
        private static void OnGroupsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public byte CurrentZone { get => (byte)GetValue(CurrentZoneProperty); set => SetValue(CurrentZoneProperty, value); }
        /// <summary>
        /// A zone change forwards Levels together with CurrentZone; see SetCurrentZone for the
        /// order.
        /// </summary>
        private static void OnCurrentZoneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IORoutingPanel).SetCurrentZone();
        }

        public byte CurrentMemory { get => (byte)GetValue(CurrentMemoryProperty); set => SetValue(CurrentMemoryProperty, value); }
        /// <summary>
        /// Forwards the memory number to the output panel. The link calculations index Levels with
        /// it directly.
        /// </summary>
        private static void OnCurrentMemoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IORoutingPanel).SetCurrentMemory();
        }

        //Levels
        public CLevel[,] Levels { get => (CLevel[,])GetValue(LevelsProperty); set => SetValue(LevelsProperty, value); }
        /// <summary>
        /// Only forwards Levels. The cluster ranges from RefreshOutputChannelsLink are not
        /// recomputed here; that happens when OutputChannelLink changes or when outside code calls
        /// the public method.
        /// </summary>
        private static void OnLevelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IORoutingPanel).SetLevels();
        }

        //Digital Clip
        public byte InputsDigitalClip { get => (byte)GetValue(InputsDigitalClipProperty); set => SetValue(InputsDigitalClipProperty, value); }
        public byte OutputsDigitalClip { get => (byte)GetValue(OutputsDigitalClipProperty); set => SetValue(OutputsDigitalClipProperty, value); }

        public bool IsDistanceInInches { get => (bool)GetValue(IsDistanceInInchesProperty); set => SetValue(IsDistanceInInchesProperty, value); }
        /// <summary>
        /// Forwards the unit flag to the output panel only.
        /// </summary>
        private static void OnDistanceInInchesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IORoutingPanel).SetIsDistanceInInches();
        }

        //Sampling Frequency
        public byte SamplingFrequency { get => (byte)GetValue(SamplingFrequencyProperty); set => SetValue(SamplingFrequencyProperty, value); }

        // Mixer
        public CMixer[,] Mixers { get => (CMixer[,])GetValue(MixersProperty); set => SetValue(MixersProperty, value); }


        public bool IsOutputTabReduced { get => (bool)GetValue(IsOutputTabReducedProperty); set => SetValue(IsOutputTabReducedProperty, value); }
        /// <summary>
        /// Reducing or restoring the output tab redraws. While the tab is reduced,
        /// RefreshOutputChannelsLink does nothing.
        /// </summary>
        private static void OnOutputTabReducedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IORoutingPanel).DrawControl();
        }

        //Command
        public CommandRequest.RelayRequest<CommandRequest.RequestArgsInputChannelDigitalClip, byte[]> DigitalClipRequest { get => digitalClipRequest; set { digitalClipRequest = value; SetCommands(); } }

        public CommandRequest.RelayCommand<CommandRequest.CommandArgsInputChannelSensitivity> SensitivityChangedCommand { get => sensitivityChangedCommand; set { sensitivityChangedCommand = value; SetCommands(); } }
        public CommandRequest.RelayCommand<CommandRequest.CommandArgsLevel> VolumeChangedCommand { get => volumeChangedCommand; set { volumeChangedCommand = value; SetCommands(); } }
        public CommandRequest.RelayCommand<CommandRequest.CommandArgsOutputChannelMute> MuteChangedCommand { get => muteChangedCommand; set { muteChangedCommand = value; SetCommands(); } }
        public CommandRequest.RelayCommand<CommandRequest.CommandArgsOutputChannelSolo> SoloChangedCommand { get => soloChangedCommand; set { soloChangedCommand = value; SetCommands(); } }

        public CommandRequest.RelayCommand<CommandRequest.CommandArgsMixerSends> ValueChangedCommand { get => valueChangedCommand; set { valueChangedCommand = value; SetCommands(); } }

        public byte OutputChannelLink
        {
            get { return (byte)GetValue(OutputChannelLinkProperty); }
            set { SetValue(OutputChannelLinkProperty, value); }
        }

        /// <summary>
        /// This callback runs only when the byte actually changes, so setting the same link mode
        /// again does not recompute the ranges. Call RefreshOutputChannelsLink directly to force
        /// that.
        /// </summary>
        private static void OnOutputChannelLinkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IORoutingPanel).RefreshOutputChannelsLink();
        }

        /// <summary>
        /// The link choices shown to the user. Items are created in the constructor, and their
        /// tooltip texts come from SetToolTips.
        /// </summary>
        public ObservableCollection<OutputChannelLinkItem> OutputChannelLinkCollection
        {
            get { return (ObservableCollection<OutputChannelLinkItem>)GetValue(OutputChannelLinkCollectionProperty); }
            set { SetValue(OutputChannelLinkCollectionProperty, value); }
        }
        #endregion

        #region Events

        /// <summary>
        /// Re-raised from the input panel's DataChanged. The sender is the child panel, not this
        /// control.
        /// </summary>
        public event DataChangedEventHandler InputDataChanged;

        /// <summary>
        /// Re-raised from the output panel's DataChanged, again with the child panel as sender.
        /// </summary>
        public event DataChangedEventHandler OutputDataChanged;

        /// <summary>
        /// Added to each new mixer panel's DataChanged, using the delegate this event holds when
        /// the dialog opens.
        /// </summary>
        public event DataChangedEventHandler MixerDataChanged;

        /// <summary>
        /// Re-raised from the input panel with the panel as sender.
        /// </summary>
        public event InputSettingsClickedEventHandler InputSettingsClicked;

        /// <summary>
        /// Raised with the advanced settings button as sender and the click's RoutedEventArgs
        /// passed as EventArgs.
        /// </summary>
        public event EventHandler InputAdvancedSettingsClicked;

        public event EventHandler OutputSelectedChanged;
        /// <summary>
        /// Both output panel events are re-raised unchanged, with the panel as sender.
        /// </summary>
        public event OutputSettingsClickedEventHandler OutputSettingsClicked;

        /// <summary>
        /// Raised when either radio button becomes checked: with false for the input button and
        /// true for the output button. The radio button is the sender.
        /// </summary>
        public event SelectedInputsOutputsEventHandler InputOutputSelectionChanged;
        public delegate void SelectedInputsOutputsEventHandler(object sender, bool isOutputsSelected);

        /// <summary>
        /// Re-raised from the output panel's link level event.
        /// </summary>
        public event DataChangedEventHandler OutputChannelLinkLevelChanged;

        /// <summary>
        /// Raised by the help button with the current HelpId. The mixer dialog's own help requests
        /// are forwarded to it as well.
        /// </summary>
        public event HelpRequestEventHandler HelpClicked;

        #endregion

        #region Constructors
        /// <summary>
        /// Makes WPF look up this control's default style by its own type, so its template comes
        /// from a style keyed by IORoutingPanel in the theme resources.
        /// </summary>
        static IORoutingPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IORoutingPanel), new FrameworkPropertyMetadata(typeof(IORoutingPanel)));
        }

        public IORoutingPanel()
        {
            OutputChannelLinkCollection = new ObservableCollection<OutputChannelLinkItem>();

            // Five link choices with item values 0, 1, 2, 3 and 9 start with empty texts.
            // SetToolTips later fills each item's ToolTipText by its value once a language pack is
            // set.
            OutputChannelLinkCollection.Add(new OutputChannelLinkItem(0, string.Empty));
            OutputChannelLinkCollection.Add(new OutputChannelLinkItem(1, string.Empty));
            OutputChannelLinkCollection.Add(new OutputChannelLinkItem(2, string.Empty));
            OutputChannelLinkCollection.Add(new OutputChannelLinkItem(3, string.Empty));
            OutputChannelLinkCollection.Add(new OutputChannelLinkItem(9, string.Empty));
        }
        #endregion

        #region Overridden Methods 
        /// <summary>
        /// Looks up each part by name and wires its events. It then replays every forwarding method
        /// in a fixed order and finally selects the output tab.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_SelectInput = Template.FindName("PART_SelectInput", this) as RadioButton;
            if (PART_SelectInput != null)
            {
                PART_SelectInput.Checked += IOSelectionChanged;

                // IOSelectionChanged is attached before this lambda, so the panels have already
                // switched when InputOutputSelectionChanged is raised.
                PART_SelectInput.Checked += (ls, le) => InputOutputSelectionChanged?.Invoke(ls, false);
            }

            PART_SelectOutput = Template.FindName("PART_SelectOutput", this) as RadioButton;
            if (PART_SelectOutput != null)
            {
                PART_SelectOutput.Checked += IOSelectionChanged;

                PART_SelectOutput.Checked += (ls, le) => InputOutputSelectionChanged?.Invoke(ls, true);
            }



            PART_MixerButton = Template.FindName("PART_MixerButton", this) as Button;
            if (PART_MixerButton != null)
            {
                PART_MixerButton.Click += PART_MixerButton_Click;
            }


            // The input panel's events are re-raised through lambdas. They capture no panel
            // reference, so they keep working for whichever panel raises them.
            PART_InputPanel = Template.FindName("PART_InputPanel", this) as InputPanel;
            if (PART_InputPanel != null)
            {
                PART_InputPanel.DataChanged += (ls, le) => InputDataChanged?.Invoke(ls, le);
                PART_InputPanel.InputSettingsClicked += (ls, le) => InputSettingsClicked?.Invoke(ls, le);
            }

            PART_OutputPanel = Template.FindName("PART_OutputPanel", this) as OutputPanel;
            if (PART_OutputPanel != null)
            {
                PART_OutputPanel.DataChanged += (ls, le) => OutputDataChanged?.Invoke(ls, le);
                PART_OutputPanel.OutputSelectedChanged += (ls, le) => OutputSelectedChanged?.Invoke(ls, le);
                PART_OutputPanel.OutputSettingsClicked += (ls, le) => OutputSettingsClicked?.Invoke(ls, le);
                PART_OutputPanel.OutputChannelLinkLevelChanged += (ls, le) => OutputChannelLinkLevelChanged?.Invoke(ls, le);
            }

            PART_InputsDigitalClip = Template.FindName("PART_InputsDigitalClip", this) as Primitives.ToggleButton;
            if (PART_InputsDigitalClip != null)
            {
                // Tooltips on these parts are shown even while the parts are disabled.
                ToolTipService.SetShowOnDisabled(PART_InputsDigitalClip, true);
            }

            PART_OutputsDigitalClip = Template.FindName("PART_OutputsDigitalClip", this) as Primitives.ToggleButton;
            if (PART_OutputsDigitalClip != null)
            {
                ToolTipService.SetShowOnDisabled(PART_OutputsDigitalClip, true);
            }

            PART_AdvancedSettingsButton = Template.FindName("PART_AdvancedSettingsButton", this) as Button;
            if (PART_AdvancedSettingsButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_AdvancedSettingsButton, true);
                PART_AdvancedSettingsButton.Click += (ls, le) => InputAdvancedSettingsClicked?.Invoke(ls, (EventArgs)le);
            }
            PART_LinkComboBox = Template.FindName("PART_LinkComboBox", this) as ComboBox;
            if (PART_LinkComboBox != null)
            {
                ToolTipService.SetShowOnDisabled(PART_LinkComboBox, true);
            }

            PART_HelpButton = Template.FindName("PART_HelpButton", this) as Button;
            if (PART_HelpButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_HelpButton, true);
                // HelpId is read at click time, so it reflects the tab that was selected last.
                PART_HelpButton.Click += (ls, le) => HelpClicked?.Invoke(ls, HelpId);
            }

            // DrawControl runs before the forwards. In a reduced view it checks the output radio,
            // which already fires the selection handlers attached above.
            DrawControl();

            // The forwards run even when parts are missing, because each one checks its own part.
            SetInputChannels();
            SetAdvancedSettingsButtonVisibility();
            SetOutputChannels();
            SetSources();
            SetCurrentSource();
            SetZones();
            SetLevels();
            SetCurrentMemory();
            SetCurrentZone();
            SetIsDistanceInInches();
            SetMemory();
            // The language pack is forwarded before the commands and strings. SetStrings then
            // fills this control's own captions and tooltips.
            SetLanguagePack();
            SetCommands();
            SetStrings();

            // Selecting the output tab last overrides the tab state left by DrawControl and the
            // forwards.
            InitIOPanel();
        }

        /// <summary>
        /// Opens the mixer as a modal dialog owned by this control's window, sized to the owner's
        /// area and shown without dialog buttons. ShowDialog blocks until the dialog closes.
        /// </summary>
        private void PART_MixerButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets the current arrays and the mixer send command. ValueChangedCommand
            // is used only here and is never passed to the input or output panel. FindResource
            // throws if the Qualenia.MixerPanelStyle key is not found in resources.
            mixerPanel = new MixerPanel
            {
                LanguagePack = languagePack,

                Style = (Style)FindResource("Qualenia.MixerPanelStyle"),

                InputChannels = InputChannels,

                OutputChannels = OutputChannels,

                CurrentSource = CurrentSource,

                Zones = Zones,

                CurrentZone = CurrentZone,

                Mixers = Mixers,

                HelpId = HelpId.MIXER,

                ValueChangedCommand = valueChangedCommand,

            };

            // These lines add the delegates that HelpClicked and MixerDataChanged hold at this
            // moment. Handlers subscribed to this control later are not forwarded to the open
            // dialog, and a null event adds nothing.
            mixerPanel.HelpClicked += HelpClicked;
            mixerPanel.DataChanged += MixerDataChanged;


            // The title joins the current source's Tag with a language string. Sources must be set
            // and CurrentSource must be at least 1, or building the title throws.
            dialogBase = new DialogBase
            {
                Owner = Window.GetWindow(this),
                MaxHeight = SystemParameters.FullPrimaryScreenHeight,
                MaxWidth = SystemParameters.FullPrimaryScreenWidth,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Autosize = DialogBase.AutosizeType.SameOwnerArea,
                Title = Sources[CurrentSource - 1].Tag + " " + CultureManager.GetString(LanguagePack, "9.2"),
                DialogBaseButtonsText = CultureManager.GetButtonsString(LanguagePack),
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.None,
                IsToolTip = false,
                DialogContent = mixerPanel
            };

            // The code below runs only after the user closes the dialog.
            dialogBase.ShowDialog();

            // After the dialog closes, the help forwarding is detached and the old mixer panel's
            // array references are cleared.
            mixerPanel.HelpClicked -= HelpClicked;

            mixerPanel.InputChannels = null;
            mixerPanel.OutputChannels = null;
            mixerPanel.Zones = null;
            mixerPanel.Mixers = null;

        }

        /// <summary>
        /// Both radio buttons share this handler, which tells them apart by element Name. The
        /// template names must therefore stay PART_SelectInput and PART_SelectOutput.
        /// </summary>
        private void IOSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton)
            {
                if (((RadioButton)sender).Name == "PART_SelectInput")
                {
                    SetInputPanelVisible();
                }

                if (((RadioButton)sender).Name == "PART_SelectOutput")
                {
                    SetOutputPanelVisible();
                }
            }
        }
        /// <summary>
        /// Starts on the output tab: the output panel is visible, the input panel is collapsed and
        /// the output radio is checked.
        /// </summary>
        private void InitIOPanel()
        {
            if (PART_OutputPanel != null)
            {
                PART_OutputPanel.Visibility = Visibility.Visible;
            }

            if (PART_InputPanel != null)
            {
                PART_InputPanel.Visibility = Visibility.Collapsed;
                // ApplyTemplate builds the collapsed input panel's template now, so its parts
                // exist before the input tab is first shown.
                PART_InputPanel.ApplyTemplate();
            }

            // If the radio is already checked, WPF raises no Checked event, so the selection
            // handlers do not run a second time.
            if (PART_SelectOutput != null) PART_SelectOutput.IsChecked = true;
        }
        /// <summary>
        /// Does nothing unless both the input panel and its radio exist. Otherwise it hides the
        /// output panel, shows the input panel, re-evaluates the buttons and takes the input
        /// panel's HelpId.
        /// </summary>
        private void SetInputPanelVisible()
        {
            if (PART_InputPanel != null && PART_SelectInput != null)
            {
                if (PART_OutputPanel != null)
                {
                    PART_OutputPanel.Visibility = Visibility.Collapsed;
                }

                PART_InputPanel.Visibility = Visibility.Visible;
                PART_SelectInput.Visibility = Visibility.Visible;

                // Runs after the switch because the link combo and the advanced settings button
                // depend on which radio is checked.
                SetAdvancedSettingsButtonVisibility();


                if (PART_HelpButton != null)
                {
                    HelpId = PART_InputPanel.HelpId;
                }
            }
        }

        /// <summary>
        /// Mirror of SetInputPanelVisible for the output side. It needs the output panel and its
        /// radio, and takes the output panel's HelpId.
        /// </summary>
        private void SetOutputPanelVisible()
        {
            if (PART_OutputPanel != null && PART_SelectOutput != null)
            {
                if (PART_InputPanel != null)
                {
                    PART_InputPanel.Visibility = Visibility.Collapsed;
                }
                PART_OutputPanel.Visibility = Visibility.Visible;
                PART_SelectOutput.Visibility = Visibility.Visible;

                SetAdvancedSettingsButtonVisibility();

                if (PART_HelpButton != null)
                {
                    HelpId = PART_OutputPanel.HelpId;
                }
            }
        }

        #region Strings

        /// <summary>
        /// Needs a language pack. Without one, the radio captions and tooltips keep their current
        /// values.
        /// </summary>
        private void SetStrings()
        {
            if (LanguagePack == null)
            {
                return;
            }

            if (PART_SelectInput != null)
            {
                // Radio captions and tooltips are looked up by numbered keys in the language pack
                // through CultureManager.
                PART_SelectInput.Content = CultureManager.GetString(LanguagePack, "6.1");
            }

            if (PART_SelectOutput != null)
            {
                PART_SelectOutput.Content = CultureManager.GetString(LanguagePack, "10.1");
            }

            SetToolTips();
        }


        /// <summary>
        /// Called only from SetStrings, after its null check on LanguagePack.
        /// </summary>
        private void SetToolTips()
        {
            if (PART_InputsDigitalClip != null)
            {
                PART_InputsDigitalClip.ToolTip = CultureManager.GetString(LanguagePack, "100.15");
            }

            if (PART_OutputsDigitalClip != null)
            {
                PART_OutputsDigitalClip.ToolTip = CultureManager.GetString(LanguagePack, "100.15");
            }

            if (PART_AdvancedSettingsButton != null)
            {
                PART_AdvancedSettingsButton.ToolTip = CultureManager.GetString(LanguagePack, "100.42");
            }

            if (PART_MixerButton != null)
            {
                PART_MixerButton.ToolTip = CultureManager.GetString(LanguagePack, "100.4");
            }

            if (PART_HelpButton != null)
            {
                PART_HelpButton.ToolTip = CultureManager.GetString(LanguagePack, "100.12");
            }

            // Matches link items by ItemValue rather than by position. An item with any other
            // value keeps its current tooltip.
            if (OutputChannelLinkCollection != null)
            {
                for (int i = 0; i < OutputChannelLinkCollection.Count; i++)
                {
                    switch (OutputChannelLinkCollection[i].ItemValue)
                    {
                        case 0:
                            OutputChannelLinkCollection[i].ToolTipText = CultureManager.GetString(LanguagePack, "100.90");
                            break;
                        case 1:
                            OutputChannelLinkCollection[i].ToolTipText = CultureManager.GetString(LanguagePack, "100.91");
                            break;
                        case 2:
                            OutputChannelLinkCollection[i].ToolTipText = CultureManager.GetString(LanguagePack, "100.92");
                            break;
                        case 3:
                            OutputChannelLinkCollection[i].ToolTipText = CultureManager.GetString(LanguagePack, "100.93");
                            break;
                        case 9:
                            OutputChannelLinkCollection[i].ToolTipText = CultureManager.GetString(LanguagePack, "100.99");
                            break;
                    }
                }
            }
        }
        #endregion


        #region Input Functions 
        /// <summary>
        /// Forwards the input array if the panel exists and always redraws. The redraw also updates
        /// both digital clip indicators.
        /// </summary>
        private void SetInputChannels()
        {
            if (PART_InputPanel != null)
            {
                PART_InputPanel.InputChannels = InputChannels;
            }
            DrawControl();
        }

        /// <summary>
        /// The link combo is collapsed while the input tab is checked and shown otherwise. The
        /// advanced settings button is visible only when the checked tab's advanced flag is true,
        /// and it is collapsed whenever either radio part is missing.
        /// </summary>
        private void SetAdvancedSettingsButtonVisibility()
        {
            if (PART_LinkComboBox != null && PART_SelectInput != null)
            {
                // IsChecked is a nullable bool, so an indeterminate state counts as unchecked
                // here.
                if (PART_SelectInput.IsChecked == true)
                {
                    PART_LinkComboBox.Visibility = Visibility.Collapsed;
                }
                else
                {
                    PART_LinkComboBox.Visibility = Visibility.Visible;
                }
            }

            if (PART_AdvancedSettingsButton != null)
            {
                if (PART_SelectInput != null && PART_SelectOutput != null)
                {
                    if (PART_SelectInput.IsChecked == true && CurrentInputsAdvancedSettings == true)
                    {
                        PART_AdvancedSettingsButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (PART_SelectOutput.IsChecked == true && OutputsAdvancedSettings == true)
                        {
                            PART_AdvancedSettingsButton.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            PART_AdvancedSettingsButton.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                else
                {
                    PART_AdvancedSettingsButton.Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion


        /// <summary>
        /// Uses Hidden rather than Collapsed, so the indicator keeps its layout space. It becomes
        /// visible once one channel has DigitalClipEnabled set and is in neither disabled state,
        /// and it stays hidden for an empty array.
        /// </summary>
        private void SetInputsDigitalClipVisibility()
        {
            if (PART_InputsDigitalClip != null && InputChannels != null)
            {
                PART_InputsDigitalClip.Visibility = Visibility.Hidden;

                for (int i = 0; i < InputChannels.Length; i++)
                {
                    if (InputChannels[i].DigitalClipEnabled != 0 && InputChannels[i].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED && InputChannels[i].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED)
                    {
                        PART_InputsDigitalClip.Visibility = Visibility.Visible;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Applies the same rule to the output channels, using the COutputChannel disabled states.
        /// </summary>
        private void SetOutputsDigitalClipVisibility()
        {
            if (PART_OutputsDigitalClip != null && OutputChannels != null)
            {
                PART_OutputsDigitalClip.Visibility = Visibility.Hidden;

                for (int i = 0; i < OutputChannels.Length; i++)
                {
                    if (OutputChannels[i].DigitalClipEnabled != 0 && OutputChannels[i].IsEnabled != COutputChannel.OUTPUTCHANNEL_DISABLED && OutputChannels[i].IsEnabled != COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED)
                    {
                        PART_OutputsDigitalClip.Visibility = Visibility.Visible;
                        break;
                    }
                }
            }
        }

        #region Output Functions 

        /// <summary>
        /// This and the following forwarders do nothing before the template provides the output
        /// panel. OnApplyTemplate calls them again afterwards.
        /// </summary>
        private void SetOutputChannels()
        {
            if (PART_OutputPanel != null)
            {
                PART_OutputPanel.OutputChannels = OutputChannels;
            }
        }

        private void SetSources()
        {
            if (PART_OutputPanel != null)
            {
                PART_OutputPanel.Sources = Sources;
            }
        }

        private void SetCurrentSource()
        {
            if (PART_OutputPanel != null)
            {
                PART_OutputPanel.CurrentSource = CurrentSource;
            }
        }

        private void SetZones()
        {
            if (PART_OutputPanel != null)
            {
                PART_OutputPanel.Zones = Zones;
            }
        }

        /// <summary>
        /// Levels is assigned before CurrentZone, so the panel already holds the current level
        /// table when its zone is set.
        /// </summary>
        private void SetCurrentZone()
        {
            if (PART_OutputPanel != null)
            {
                PART_OutputPanel.Levels = Levels;
                PART_OutputPanel.CurrentZone = CurrentZone;
            }
        }

        private void SetCurrentMemory()
        {
            if (PART_OutputPanel != null)
            {
                PART_OutputPanel.CurrentMemory = CurrentMemory;
            }
        }

        private void SetLevels()
        {
            if (PART_OutputPanel != null)
            {
                PART_OutputPanel.Levels = Levels;
            }
        }

        private void SetIsDistanceInInches()
        {
            if (PART_OutputPanel != null)
            {
                PART_OutputPanel.IsDistanceInInches = IsDistanceInInches;
            }
        }

        #endregion

        private void SetMemory()
        {
            var _PART_InputPanel = PART_InputPanel;
            var _PART_OutputPanel = PART_OutputPanel;
            var _Mixers = Mixers;

        }




        #region Languages

        /// <summary>
        /// Passes the current pack to each child panel that exists, null included.
        /// </summary>
        private void SetLanguagePack()
        {
            if (PART_InputPanel != null)
            {
                PART_InputPanel.LanguagePack = languagePack;
            }

            if (PART_OutputPanel != null)
            {
                PART_OutputPanel.LanguagePack = languagePack;
            }
        }




        #endregion

        /// <summary>
        /// Hands the link mode to the output panel, then narrows each output cluster's volume range
        /// for that mode. It does nothing while IsOutputTabReduced is true, and it stops after the
        /// first step when OutputChannels is null. Clusters are found under the output panel by the
        /// name OutputCluster followed by the channel Key, so key 3 is looked up as OutputCluster3;
        /// a cluster that is not found is skipped.
        /// </summary>
        public void RefreshOutputChannelsLink()
        {
            if (!IsOutputTabReduced)
            {


                if (PART_OutputPanel != null)
                {
                    PART_OutputPanel.OutputChannelLink = (OutputChannelLinkType)OutputChannelLink;
                }

                if (OutputChannels == null) return;

                // In every linked mode, high is the smallest Level minus MaximumVolume and low is
                // the smallest MinimumVolume minus Level over the linked set. Each cluster then
                // gets Level + low and Level - high as its bounds. When every Level lies between
                // its MaximumVolume and MinimumVolume, with MaximumVolume the smaller number,
                // these bounds stay within each channel's own limits.
                switch (OutputChannelLink)
                {
                    //Independant
                    case (byte)OutputChannelLinkType.Independant:

                        // Independent mode gives each channel its own MinimumVolume and
                        // MaximumVolume and passes false as the first SetRange argument. All
                        // linked modes pass true.
                        for (int i = 0; i < OutputChannels.Length; i++)
                        {
                            if (OutputChannels[i] != null)
                            {
                                OutputCluster outputCluster = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + OutputChannels[i].Key);

                                if (outputCluster != null) outputCluster.SetRange(false, OutputChannels[i].MinimumVolume, OutputChannels[i].MaximumVolume);
                            }
                        }


                        break;
                    //Left Right
                    case (byte)OutputChannelLinkType.LeftRight:

                        // Left-right mode pairs each channel at one of the five left positions
                        // with its twin in the current zone. Right-side channels are reached only
                        // as twins, and a left channel without a twin keeps its previous range.
                        for (int i = 0; i < OutputChannels.Length; i++)
                        {
                            if (new OutputChannelPosition[] { OutputChannelPosition.FrontLeft, OutputChannelPosition.RearLeft, OutputChannelPosition.SubwooferLeft, OutputChannelPosition.SurroundFrontLeft, OutputChannelPosition.SurroundRearLeft }.Contains(OutputChannels[i].GetOutputChannelPosition(Groups)))
                            {
                                COutputChannel outputChannel1 = OutputChannels[i];

                                byte outputChannelKey1 = outputChannel1.Key;

                                COutputChannel outputChannel2 = OutputChannels.GetOutputChannelTwin(outputChannelKey1, Zones[CurrentZone - 1], Groups);

                                if (outputChannel2 != null)
                                {
                                    byte outputChannelKey2 = outputChannel2.Key;

                                    // Worked example: channel 1 has Level 40, MaximumVolume 20 and
                                    // MinimumVolume 100; channel 2 has Level 50, MaximumVolume 20
                                    // and MinimumVolume 90. Then high = min(20, 30) = 20 and low =
                                    // min(60, 40) = 40. Cluster 1 gets 80 and 20, and cluster 2
                                    // gets 90 and 30, so both can move 20 one way and 40 the other
                                    // and keep their 10-step offset.
                                    byte high = (byte)Math.Min(Levels[CurrentMemory - 1, outputChannelKey1 - 1].Level - outputChannel1.MaximumVolume, Levels[CurrentMemory - 1, outputChannelKey2 - 1].Level - outputChannel2.MaximumVolume);
                                    byte low = (byte)Math.Min(outputChannel1.MinimumVolume - Levels[CurrentMemory - 1, outputChannelKey1 - 1].Level, outputChannel2.MinimumVolume - Levels[CurrentMemory - 1, outputChannelKey2 - 1].Level);

                                    OutputCluster outputCluster1 = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + outputChannelKey1);

                                    if (outputCluster1 != null) outputCluster1.SetRange(true, (byte)(Levels[CurrentMemory - 1, outputChannelKey1 - 1].Level + low), (byte)(Levels[CurrentMemory - 1, outputChannelKey1 - 1].Level - high));

                                    OutputCluster outputCluster2 = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + outputChannelKey2);

                                    if (outputCluster2 != null) outputCluster2.SetRange(true, (byte)(Levels[CurrentMemory - 1, outputChannelKey2 - 1].Level + low), (byte)(Levels[CurrentMemory - 1, outputChannelKey2 - 1].Level - high));

                                }
                            }
                        }

                        break;

                    //Front Rear
                    case (byte)OutputChannelLinkType.FrontRear:

                        // Front-rear mode takes the channels found for each position in the
                        // current zone (front left, front right, rear left, rear right, front
                        // center) and links the channels inside each group. A null group is
                        // skipped.
                        COutputChannel[] frontLeftOutputChannel = OutputChannels.GetOutputChannelFront(Zones[CurrentZone - 1], Groups, OutputChannelPosition.FrontLeft);


                        if (frontLeftOutputChannel != null)
                        {
                            // Starting both values at byte.MaxValue lets the first channel's
                            // difference replace them, provided the differences are no larger than
                            // 255.
                            byte high = byte.MaxValue;
                            byte low = byte.MaxValue;

                            for (int i = 0; i < frontLeftOutputChannel.Length; i++)
                            {
                                high = (byte)Math.Min(Levels[CurrentMemory - 1, frontLeftOutputChannel[i].Key - 1].Level - frontLeftOutputChannel[i].MaximumVolume, high);
                                low = (byte)Math.Min(frontLeftOutputChannel[i].MinimumVolume - Levels[CurrentMemory - 1, frontLeftOutputChannel[i].Key - 1].Level, low);
                            }

                            // The second loop applies the group's shared high and low only after
                            // the first loop has seen every member.
                            for (int i = 0; i < frontLeftOutputChannel.Length; i++)
                            {
                                OutputCluster outputCluster = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + frontLeftOutputChannel[i].Key);

                                if (outputCluster != null) outputCluster.SetRange(true, (byte)(Levels[CurrentMemory - 1, frontLeftOutputChannel[i].Key - 1].Level + low), (byte)(Levels[CurrentMemory - 1, frontLeftOutputChannel[i].Key - 1].Level - high));
                            }
                        }

                        // The front right, rear left, rear right and front center blocks below
                        // repeat the same two loops, each with its own high and low.
                        COutputChannel[] frontRightOutputChannel = OutputChannels.GetOutputChannelFront(Zones[CurrentZone - 1], Groups, OutputChannelPosition.FrontRight);
                        if (frontRightOutputChannel != null)
                        {
                            byte high = byte.MaxValue;
                            byte low = byte.MaxValue;

                            for (int i = 0; i < frontRightOutputChannel.Length; i++)
                            {
                                high = (byte)Math.Min(Levels[CurrentMemory - 1, frontRightOutputChannel[i].Key - 1].Level - frontRightOutputChannel[i].MaximumVolume, high);
                                low = (byte)Math.Min(frontRightOutputChannel[i].MinimumVolume - Levels[CurrentMemory - 1, frontRightOutputChannel[i].Key - 1].Level, low);
                            }

                            for (int i = 0; i < frontRightOutputChannel.Length; i++)
                            {
                                OutputCluster outputCluster = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + frontRightOutputChannel[i].Key);

                                if (outputCluster != null) outputCluster.SetRange(true, (byte)(Levels[CurrentMemory - 1, frontRightOutputChannel[i].Key - 1].Level + low), (byte)(Levels[CurrentMemory - 1, frontRightOutputChannel[i].Key - 1].Level - high));
                            }
                        }

                        COutputChannel[] rearLeftOutputChannel = OutputChannels.GetOutputChannelFront(Zones[CurrentZone - 1], Groups, OutputChannelPosition.RearLeft);
                        if (rearLeftOutputChannel != null)
                        {
                            byte high = byte.MaxValue;
                            byte low = byte.MaxValue;

                            for (int i = 0; i < rearLeftOutputChannel.Length; i++)
                            {
                                high = (byte)Math.Min(Levels[CurrentMemory - 1, rearLeftOutputChannel[i].Key - 1].Level - rearLeftOutputChannel[i].MaximumVolume, high);
                                low = (byte)Math.Min(rearLeftOutputChannel[i].MinimumVolume - Levels[CurrentMemory - 1, rearLeftOutputChannel[i].Key - 1].Level, low);
                            }

                            for (int i = 0; i < rearLeftOutputChannel.Length; i++)
                            {
                                OutputCluster outputCluster = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + rearLeftOutputChannel[i].Key);

                                if (outputCluster != null) outputCluster.SetRange(true, (byte)(Levels[CurrentMemory - 1, rearLeftOutputChannel[i].Key - 1].Level + low), (byte)(Levels[CurrentMemory - 1, rearLeftOutputChannel[i].Key - 1].Level - high));
                            }
                        }

                        COutputChannel[] rearRightOutputChannel = OutputChannels.GetOutputChannelFront(Zones[CurrentZone - 1], Groups, OutputChannelPosition.RearRight);
                        if (rearRightOutputChannel != null)
                        {
                            byte high = byte.MaxValue;
                            byte low = byte.MaxValue;

                            for (int i = 0; i < rearRightOutputChannel.Length; i++)
                            {
                                high = (byte)Math.Min(Levels[CurrentMemory - 1, rearRightOutputChannel[i].Key - 1].Level - rearRightOutputChannel[i].MaximumVolume, high);
                                low = (byte)Math.Min(rearRightOutputChannel[i].MinimumVolume - Levels[CurrentMemory - 1, rearRightOutputChannel[i].Key - 1].Level, low);
                            }

                            for (int i = 0; i < rearRightOutputChannel.Length; i++)
                            {
                                OutputCluster outputCluster = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + rearRightOutputChannel[i].Key);

                                if (outputCluster != null) outputCluster.SetRange(true, (byte)(Levels[CurrentMemory - 1, rearRightOutputChannel[i].Key - 1].Level + low), (byte)(Levels[CurrentMemory - 1, rearRightOutputChannel[i].Key - 1].Level - high));
                            }
                        }

                        COutputChannel[] middleFrontOutputChannel = OutputChannels.GetOutputChannelFront(Zones[CurrentZone - 1], Groups, OutputChannelPosition.FrontCenter);
                        if (middleFrontOutputChannel != null)
                        {
                            byte high = byte.MaxValue;
                            byte low = byte.MaxValue;

                            for (int i = 0; i < middleFrontOutputChannel.Length; i++)
                            {
                                high = (byte)Math.Min(Levels[CurrentMemory - 1, middleFrontOutputChannel[i].Key - 1].Level - middleFrontOutputChannel[i].MaximumVolume, high);
                                low = (byte)Math.Min(middleFrontOutputChannel[i].MinimumVolume - Levels[CurrentMemory - 1, middleFrontOutputChannel[i].Key - 1].Level, low);
                            }

                            for (int i = 0; i < middleFrontOutputChannel.Length; i++)
                            {
                                OutputCluster outputCluster = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + middleFrontOutputChannel[i].Key);

                                if (outputCluster != null) outputCluster.SetRange(true, (byte)(Levels[CurrentMemory - 1, middleFrontOutputChannel[i].Key - 1].Level + low), (byte)(Levels[CurrentMemory - 1, middleFrontOutputChannel[i].Key - 1].Level - high));
                            }
                        }

                        break;

                    //Front Rear with subwoofer
                    case (byte)OutputChannelLinkType.BassTreblePlus:

                        // This mode builds the same five position groups but also adds each
                        // member's twin to the linked set, so a group and all its twins share one
                        // high and one low.
                        COutputChannel[] frontLeftOutputChannel1 = OutputChannels.GetOutputChannelFront(Zones[CurrentZone - 1], Groups, OutputChannelPosition.FrontLeft);

                        if (frontLeftOutputChannel1 != null)
                        {
                            byte high = byte.MaxValue;
                            byte low = byte.MaxValue;

                            for (int i = 0; i < frontLeftOutputChannel1.Length; i++)
                            {
                                high = (byte)Math.Min(Levels[CurrentMemory - 1, frontLeftOutputChannel1[i].Key - 1].Level - frontLeftOutputChannel1[i].MaximumVolume, high);
                                low = (byte)Math.Min(frontLeftOutputChannel1[i].MinimumVolume - Levels[CurrentMemory - 1, frontLeftOutputChannel1[i].Key - 1].Level, low);

                                // Twins are looked up again in the second loop rather than stored,
                                // so both loops depend on the same Zones, Groups and
                                // OutputChannels.
                                COutputChannel twin = OutputChannels.GetOutputChannelTwin(frontLeftOutputChannel1[i].Key, Zones[CurrentZone - 1], Groups);

                                if (twin != null)
                                {
                                    high = (byte)Math.Min(Levels[CurrentMemory - 1, twin.Key - 1].Level - twin.MaximumVolume, high);
                                    low = (byte)Math.Min(twin.MinimumVolume - Levels[CurrentMemory - 1, twin.Key - 1].Level, low);
                                }
                            }

                            for (int i = 0; i < frontLeftOutputChannel1.Length; i++)
                            {
                                OutputCluster outputCluster = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + frontLeftOutputChannel1[i].Key);

                                if (outputCluster != null) outputCluster.SetRange(true, (byte)(Levels[CurrentMemory - 1, frontLeftOutputChannel1[i].Key - 1].Level + low), (byte)(Levels[CurrentMemory - 1, frontLeftOutputChannel1[i].Key - 1].Level - high));

                                COutputChannel twin = OutputChannels.GetOutputChannelTwin(frontLeftOutputChannel1[i].Key, Zones[CurrentZone - 1], Groups);

                                if (twin != null)
                                {
                                    OutputCluster outputCluster1 = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + twin.Key);

                                    if (outputCluster1 != null) outputCluster1.SetRange(true, (byte)(Levels[CurrentMemory - 1, twin.Key - 1].Level + low), (byte)(Levels[CurrentMemory - 1, twin.Key - 1].Level - high));

                                }
                            }
                        }

                        // The front right, rear left, rear right and front center blocks below
                        // follow the same pattern, with twins included.
                        COutputChannel[] frontRightOutputChannel1 = OutputChannels.GetOutputChannelFront(Zones[CurrentZone - 1], Groups, OutputChannelPosition.FrontRight);

                        if (frontRightOutputChannel1 != null)
                        {
                            byte high = byte.MaxValue;
                            byte low = byte.MaxValue;

                            for (int i = 0; i < frontRightOutputChannel1.Length; i++)
                            {
                                high = (byte)Math.Min(Levels[CurrentMemory - 1, frontRightOutputChannel1[i].Key - 1].Level - frontRightOutputChannel1[i].MaximumVolume, high);
                                low = (byte)Math.Min(frontRightOutputChannel1[i].MinimumVolume - Levels[CurrentMemory - 1, frontRightOutputChannel1[i].Key - 1].Level, low);

                                COutputChannel twin = OutputChannels.GetOutputChannelTwin(frontRightOutputChannel1[i].Key, Zones[CurrentZone - 1], Groups);

                                if (twin != null)
                                {
                                    high = (byte)Math.Min(Levels[CurrentMemory - 1, twin.Key - 1].Level - twin.MaximumVolume, high);
                                    low = (byte)Math.Min(twin.MinimumVolume - Levels[CurrentMemory - 1, twin.Key - 1].Level, low);
                                }
                            }

                            for (int i = 0; i < frontRightOutputChannel1.Length; i++)
                            {
                                OutputCluster outputCluster = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + frontRightOutputChannel1[i].Key);

                                if (outputCluster != null) outputCluster.SetRange(true, (byte)(Levels[CurrentMemory - 1, frontRightOutputChannel1[i].Key - 1].Level + low), (byte)(Levels[CurrentMemory - 1, frontRightOutputChannel1[i].Key - 1].Level - high));

                                COutputChannel twin = OutputChannels.GetOutputChannelTwin(frontRightOutputChannel1[i].Key, Zones[CurrentZone - 1], Groups);

                                if (twin != null)
                                {
                                    OutputCluster outputCluster1 = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + twin.Key);

                                    if (outputCluster1 != null) outputCluster1.SetRange(true, (byte)(Levels[CurrentMemory - 1, twin.Key - 1].Level + low), (byte)(Levels[CurrentMemory - 1, twin.Key - 1].Level - high));

                                }
                            }
                        }

                        COutputChannel[] rearLeftOutputChannel1 = OutputChannels.GetOutputChannelFront(Zones[CurrentZone - 1], Groups, OutputChannelPosition.RearLeft);

                        if (rearLeftOutputChannel1 != null)
                        {
                            byte high = byte.MaxValue;
                            byte low = byte.MaxValue;

                            for (int i = 0; i < rearLeftOutputChannel1.Length; i++)
                            {
                                high = (byte)Math.Min(Levels[CurrentMemory - 1, rearLeftOutputChannel1[i].Key - 1].Level - rearLeftOutputChannel1[i].MaximumVolume, high);
                                low = (byte)Math.Min(rearLeftOutputChannel1[i].MinimumVolume - Levels[CurrentMemory - 1, rearLeftOutputChannel1[i].Key - 1].Level, low);

                                COutputChannel twin = OutputChannels.GetOutputChannelTwin(rearLeftOutputChannel1[i].Key, Zones[CurrentZone - 1], Groups);

                                if (twin != null)
                                {
                                    high = (byte)Math.Min(Levels[CurrentMemory - 1, twin.Key - 1].Level - twin.MaximumVolume, high);
                                    low = (byte)Math.Min(twin.MinimumVolume - Levels[CurrentMemory - 1, twin.Key - 1].Level, low);
                                }
                            }

                            for (int i = 0; i < rearLeftOutputChannel1.Length; i++)
                            {
                                OutputCluster outputCluster = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + rearLeftOutputChannel1[i].Key);

                                if (outputCluster != null) outputCluster.SetRange(true, (byte)(Levels[CurrentMemory - 1, rearLeftOutputChannel1[i].Key - 1].Level + low), (byte)(Levels[CurrentMemory - 1, rearLeftOutputChannel1[i].Key - 1].Level - high));

                                COutputChannel twin = OutputChannels.GetOutputChannelTwin(rearLeftOutputChannel1[i].Key, Zones[CurrentZone - 1], Groups);

                                if (twin != null)
                                {
                                    OutputCluster outputCluster1 = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + twin.Key);

                                    if (outputCluster1 != null) outputCluster1.SetRange(true, (byte)(Levels[CurrentMemory - 1, twin.Key - 1].Level + low), (byte)(Levels[CurrentMemory - 1, twin.Key - 1].Level - high));

                                }
                            }
                        }

                        COutputChannel[] rearRightOutputChannel1 = OutputChannels.GetOutputChannelFront(Zones[CurrentZone - 1], Groups, OutputChannelPosition.RearRight);

                        if (rearRightOutputChannel1 != null)
                        {
                            byte high = byte.MaxValue;
                            byte low = byte.MaxValue;

                            for (int i = 0; i < rearRightOutputChannel1.Length; i++)
                            {
                                high = (byte)Math.Min(Levels[CurrentMemory - 1, rearRightOutputChannel1[i].Key - 1].Level - rearRightOutputChannel1[i].MaximumVolume, high);
                                low = (byte)Math.Min(rearRightOutputChannel1[i].MinimumVolume - Levels[CurrentMemory - 1, rearRightOutputChannel1[i].Key - 1].Level, low);

                                COutputChannel twin = OutputChannels.GetOutputChannelTwin(rearRightOutputChannel1[i].Key, Zones[CurrentZone - 1], Groups);

                                if (twin != null)
                                {
                                    high = (byte)Math.Min(Levels[CurrentMemory - 1, twin.Key - 1].Level - twin.MaximumVolume, high);
                                    low = (byte)Math.Min(twin.MinimumVolume - Levels[CurrentMemory - 1, twin.Key - 1].Level, low);
                                }
                            }

                            for (int i = 0; i < rearRightOutputChannel1.Length; i++)
                            {
                                OutputCluster outputCluster = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + rearRightOutputChannel1[i].Key);

                                if (outputCluster != null) outputCluster.SetRange(true, (byte)(Levels[CurrentMemory - 1, rearRightOutputChannel1[i].Key - 1].Level + low), (byte)(Levels[CurrentMemory - 1, rearRightOutputChannel1[i].Key - 1].Level - high));

                                COutputChannel twin = OutputChannels.GetOutputChannelTwin(rearRightOutputChannel1[i].Key, Zones[CurrentZone - 1], Groups);

                                if (twin != null)
                                {
                                    OutputCluster outputCluster1 = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + twin.Key);

                                    if (outputCluster1 != null) outputCluster1.SetRange(true, (byte)(Levels[CurrentMemory - 1, twin.Key - 1].Level + low), (byte)(Levels[CurrentMemory - 1, twin.Key - 1].Level - high));

                                }
                            }
                        }

                        COutputChannel[] middleFrontOutputChannel1 = OutputChannels.GetOutputChannelFront(Zones[CurrentZone - 1], Groups, OutputChannelPosition.FrontCenter);

                        if (middleFrontOutputChannel1 != null)
                        {
                            byte high = byte.MaxValue;
                            byte low = byte.MaxValue;

                            for (int i = 0; i < middleFrontOutputChannel1.Length; i++)
                            {
                                high = (byte)Math.Min(Levels[CurrentMemory - 1, middleFrontOutputChannel1[i].Key - 1].Level - middleFrontOutputChannel1[i].MaximumVolume, high);
                                low = (byte)Math.Min(middleFrontOutputChannel1[i].MinimumVolume - Levels[CurrentMemory - 1, middleFrontOutputChannel1[i].Key - 1].Level, low);

                                COutputChannel twin = OutputChannels.GetOutputChannelTwin(middleFrontOutputChannel1[i].Key, Zones[CurrentZone - 1], Groups);

                                if (twin != null)
                                {
                                    high = (byte)Math.Min(Levels[CurrentMemory - 1, twin.Key - 1].Level - twin.MaximumVolume, high);
                                    low = (byte)Math.Min(twin.MinimumVolume - Levels[CurrentMemory - 1, twin.Key - 1].Level, low);
                                }
                            }

                            for (int i = 0; i < middleFrontOutputChannel1.Length; i++)
                            {
                                OutputCluster outputCluster = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + middleFrontOutputChannel1[i].Key);

                                if (outputCluster != null) outputCluster.SetRange(true, (byte)(Levels[CurrentMemory - 1, middleFrontOutputChannel1[i].Key - 1].Level + low), (byte)(Levels[CurrentMemory - 1, middleFrontOutputChannel1[i].Key - 1].Level - high));

                                COutputChannel twin = OutputChannels.GetOutputChannelTwin(middleFrontOutputChannel1[i].Key, Zones[CurrentZone - 1], Groups);

                                if (twin != null)
                                {
                                    OutputCluster outputCluster1 = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + twin.Key);

                                    if (outputCluster1 != null) outputCluster1.SetRange(true, (byte)(Levels[CurrentMemory - 1, twin.Key - 1].Level + low), (byte)(Levels[CurrentMemory - 1, twin.Key - 1].Level - high));
                                }
                            }
                        }

                        break;

                    //Global
                    case (byte)OutputChannelLinkType.Global:

                        // Global mode links every output channel at once, with one high and one
                        // low over the whole array and no position grouping or zone lookup.
                        byte high1 = byte.MaxValue;
                        byte low1 = byte.MaxValue;

                        // Example: levels 40, 50 and 60, maximums 20, 20 and 55, and minimums of
                        // 100 each give high = min(20, 30, 5) = 5 and low = min(60, 50, 40) = 40.
                        // The bounds are then 80 and 35, 90 and 45, and 100 and 55.
                        for (int i = 0; i < OutputChannels.Length; i++)
                        {
                            high1 = (byte)Math.Min(Levels[CurrentMemory - 1, OutputChannels[i].Key - 1].Level - OutputChannels[i].MaximumVolume, high1);
                            low1 = (byte)Math.Min(OutputChannels[i].MinimumVolume - Levels[CurrentMemory - 1, OutputChannels[i].Key - 1].Level, low1);
                        }

                        for (int i = 0; i < OutputChannels.Length; i++)
                        {
                            OutputCluster outputCluster = Utils.FindChild<OutputCluster>(PART_OutputPanel, "OutputCluster" + OutputChannels[i].Key);

                            if (outputCluster != null) outputCluster.SetRange(true, (byte)(Levels[CurrentMemory - 1, OutputChannels[i].Key - 1].Level + low1), (byte)(Levels[CurrentMemory - 1, OutputChannels[i].Key - 1].Level - high1));
                        }

                        break;


                }

            }
        }


        #endregion

        #region Commands
        /// <summary>
        /// Pushes commands only when both panels exist. A command set before the template is
        /// applied is therefore delivered by the call in OnApplyTemplate.
        /// </summary>
        private void SetCommands()
        {
            if (PART_InputPanel == null) return;

            if (PART_OutputPanel == null) return;

            if (PART_InputPanel != null)
            {
                PART_InputPanel.SensitivityChangedCommand = SensitivityChangedCommand;
                PART_InputPanel.DigitalClipRequest = DigitalClipRequest;
            }

            if (PART_OutputPanel != null)
            {
                PART_OutputPanel.VolumeChangedCommand = VolumeChangedCommand;
                PART_OutputPanel.MuteChangedCommand = MuteChangedCommand;
                PART_OutputPanel.SoloChangedCommand = SoloChangedCommand;
            }
        }
        #endregion

        /// <summary>
        /// Needs both channel arrays. When neither this control nor OutputPanel.IsOutputReducedView
        /// marks the output view as reduced, it shows the input radio and enables both panels;
        /// otherwise it only checks the output radio and hides or disables nothing.
        /// </summary>
        private void DrawControl()
        {
            if (InputChannels == null) return;
            if (OutputChannels == null) return;

            // IsOutputReducedView is read through the OutputPanel type as a static member, not
            // from PART_OutputPanel.
            if (IsOutputTabReduced == false && OutputPanel.IsOutputReducedView == false)
            {
                if (PART_InputPanel != null && PART_SelectInput != null)
                {
                    PART_SelectInput.Visibility = Visibility.Visible;
                    PART_InputPanel.IsEnabled = true;
                }

                if (PART_OutputPanel != null && PART_SelectOutput != null)
                {
                    PART_SelectOutput.Visibility = Visibility.Visible;

                    PART_OutputPanel.IsEnabled = true;
                }
            }
            else
            {
                if (PART_OutputPanel != null && PART_SelectOutput != null)
                {
                    PART_SelectOutput.IsChecked = true;
                }
            }
            // The clip indicators are updated in both branches, but not at all while either
            // channel array is null.
            SetInputsDigitalClipVisibility();

            SetOutputsDigitalClipVisibility();
        }

        #region Data Inerafces
        /// <summary>
        /// Asks the input panel to refresh itself. It does nothing before the template is applied.
        /// </summary>
        public void InputRefresh()
        {
            //Refresh Input
            if (PART_InputPanel != null)
            {
                PART_InputPanel.Refresh();
            }
        }

        /// <summary>
        /// Asks the output panel to refresh itself. It does nothing before the template is applied.
        /// </summary>
        public void OutputRefresh()
        {
            //Refresh Output
            if (PART_OutputPanel != null)
            {
                PART_OutputPanel.Refresh();
            }
        }

        public void MixerRefresh()
        {
            
        }
        #endregion

        #region Destroyer
        /// <summary>
        /// Tears down the output panel and detaches IOSelectionChanged from both radios. The lambda
        /// handlers attached in OnApplyTemplate are not removed here, because no reference to them
        /// is kept.
        /// </summary>
        public void Destroyer()
        {

            if (PART_OutputPanel != null)
            {
                PART_OutputPanel.Destroyer();
            }

            if (PART_SelectInput != null)
            {
                PART_SelectInput.Checked -= IOSelectionChanged;
            }
            if (PART_SelectOutput != null)
            {
                PART_SelectOutput.Checked -= IOSelectionChanged;
            }

        }
        #endregion
    }
}
