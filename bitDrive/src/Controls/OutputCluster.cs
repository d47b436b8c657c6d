/*
 * Shows one output channel as a templated WPF control with a level slider, mute and solo toggles,
 * a digital clip indicator and output type icons. OnApplyTemplate looks up the named template
 * parts, hooks their events and then draws; DrawControl hides or shows the parts from the state of
 * the bound OutputChannel. Slider, mute and solo changes raise DataChanged with an old and a new
 * value, then run the matching RelayCommand if one is set and CanExecute allows it. Setting
 * OutputChannel stores a cloned snapshot in prevOutputChannel, which is the old value for later
 * mute and solo events. Setting LanguagePack refreshes the unit text and the tooltips.
 */
using CommandRequest;
using DataInterfaces;
using DataModels;
using Extensions;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;
using Culture;

namespace Controls
{
    public class OutputCluster : Control, ILanguage, INotifyDataChanged
    {
        #region Dependency Properties
        /// <summary>
        /// Memory index used as the first CLevel argument when the slider moves; its change
        /// callback does nothing.
        /// </summary>
        public static readonly DependencyProperty CurrentMemoryProperty =
            DependencyProperty.Register("CurrentMemory", typeof(byte), typeof(OutputCluster),
            new FrameworkPropertyMetadata(OnCurrentMemoryChanged));
        /// <summary>
        /// Changing this runs OnOutputChannelChanged, which takes a snapshot, sets Paint and
        /// redraws.
        /// </summary>
        public static readonly DependencyProperty OutputChannelProperty =
            DependencyProperty.Register("OutputChannel", typeof(IOutputChannel), typeof(OutputCluster),
            new FrameworkPropertyMetadata(OnOutputChannelChanged));
        /// <summary>
        /// Read only when building VolumeChangedCommand arguments; it has no change callback, so
        /// setting it does not redraw.
        /// </summary>
        public static readonly DependencyProperty LevelProperty =
            DependencyProperty.Register("Level", typeof(ILevel), typeof(OutputCluster),
            new FrameworkPropertyMetadata());
        /// <summary>
        /// True only while the level slider has keyboard focus; together with OutputChannelLink
        /// being not Off it decides whether OutputChannelLinkLevelChanged is raised.
        /// </summary>
        public static readonly DependencyProperty IsLinkedSourceProperty =
            DependencyProperty.Register("IsLinkedSource", typeof(bool), typeof(OutputCluster),
            new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Registered without metadata, so it stays null until OnOutputChannelChanged converts the
        /// channel's own Paint value into a brush.
        /// </summary>
        public static readonly DependencyProperty PaintProperty =
            DependencyProperty.Register("Paint", typeof(Brush), typeof(OutputCluster));
        /// <summary>
        /// Its callback raises IsSelectedChanged or IsUnselectedChanged, depending on the new
        /// value.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(OutputCluster),
            new FrameworkPropertyMetadata(false, OnIsSelectedChange));
        /// <summary>
        /// Chooses which unit string SetStrings loads; it has no callback, so changing it alone
        /// leaves UnitOfMeasure as it was until LanguagePack is set again.
        /// </summary>
        public static readonly DependencyProperty IsDistanceInInchesProperty =
            DependencyProperty.Register("IsDistanceInInches", typeof(bool), typeof(OutputCluster),
            new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Written only by SetStrings through the private setter.
        /// </summary>
        public static readonly DependencyProperty UnitOfMeasureProperty =
            DependencyProperty.Register("UnitOfMeasure", typeof(String), typeof(OutputCluster),
            new FrameworkPropertyMetadata());
        /// <summary>
        /// When this is Off, slider moves never raise OutputChannelLinkLevelChanged.
        /// </summary>
        public static readonly DependencyProperty OutputChannelLinkProperty =
            DependencyProperty.Register("OutputChannelLink", typeof(OutputChannelLinkType), typeof(OutputCluster),
            new FrameworkPropertyMetadata());
        #endregion

        #region Class Variables
        /// <summary>
        /// Backing field for LanguagePack; assigning it through the property also refreshes
        /// strings.
        /// </summary>
        private ILanguagePack languagePack;
        #endregion

        #region Event Declarations
        public event DataChangedEventHandler DataChanged;
        /// <summary>
        /// ModifyButtonClicked is forwarded from the modify button's Click, with this control as
        /// sender instead of the button.
        /// </summary>
        public event EventHandler IsSelectedChanged, IsUnselectedChanged, ModifyButtonClicked;
        /// <summary>
        /// Raised before DataChanged, and only when this cluster is the focused link source.
        /// </summary>
        public event DataChangedEventHandler OutputChannelLinkLevelChanged;
        #endregion

        #region Member Variables
        /// <summary>
        /// Clone taken whenever OutputChannel is set to a COutputChannel; mute and solo handlers
        /// pass it as the old value and then copy the changed flag into it, so the next toggle
        /// compares against the latest state.
        /// </summary>
        protected COutputChannel prevOutputChannel = null;
        /// <summary>
        /// These fields are filled in OnApplyTemplate and stay null when the template has no part
        /// of that name, so every use checks for null first.
        /// </summary>
        protected Border PART_OuterBorder = null;
        protected TextBlock PART_NumericTag = null;
        private Button PART_ModifyButton = null;
        protected RadioButton PART_Select = null;
        protected LevelSlider PART_LevelSlider = null;
        protected ToggleButton PART_Mute = null;
        protected ToggleButton PART_Solo = null;
        protected Label PART_SpeakerOutIcon = null;
        protected Label PART_PreOutIcon = null;
        protected ToggleButton PART_DigitalClip = null;
        protected VolumeScale PART_VolumeScale = null;
        protected TextBlock PART_LevelText = null;
        protected Grid PART_PositionContainer = null;
        #endregion

        #region Accessors
        public byte CurrentMemory
        {
            get { return (byte)GetValue(CurrentMemoryProperty); }
            set { SetValue(CurrentMemoryProperty, value); }
        }
        public IOutputChannel OutputChannel
        {
            get { return (IOutputChannel)GetValue(OutputChannelProperty); }
            set { SetValue(OutputChannelProperty, value); }
        }
        public ILevel Level
        {
            get { return (ILevel)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }
        public bool IsLinkedSource
        {
            get { return (bool)GetValue(IsLinkedSourceProperty); }
            set { SetValue(IsLinkedSourceProperty, value); }
        }
        public Brush Paint
        {
            get { return (Brush)GetValue(PaintProperty); }
            protected set { SetValue(PaintProperty, value); }
        }
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        public bool IsDistanceInInches
        {
            get { return (bool)GetValue(IsDistanceInInchesProperty); }
            set { SetValue(IsDistanceInInchesProperty, value); }
        }
        public String UnitOfMeasure
        {
            get { return (String)GetValue(UnitOfMeasureProperty); }
            private set { SetValue(UnitOfMeasureProperty, value); }
        }
        public OutputChannelLinkType OutputChannelLink
        {
            get { return (OutputChannelLinkType)GetValue(OutputChannelLinkProperty); }
            set { SetValue(OutputChannelLinkProperty, value); }
        }
        /// <summary>
        /// Each command is optional; a handler builds its arguments only if the command is set, and
        /// runs it only when CanExecute(null) returns true.
        /// </summary>
        public RelayCommand<CommandArgsLevel> VolumeChangedCommand { set; get; }
        public RelayCommand<CommandArgsOutputChannelMute> MuteChangedCommand { set; get; }
        public RelayCommand<CommandArgsOutputChannelSolo> SoloChangedCommand { set; get; }
        /// <summary>
        /// Setting this calls SetStrings, which does nothing while the value is null.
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
        #endregion

        static OutputCluster()
        {
            // Makes WPF look for the default style keyed by this type, which supplies the template
            // with the PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OutputCluster),
            new FrameworkPropertyMetadata(typeof(OutputCluster)));
        }

        public OutputCluster()
            : base()
        {

        }

        /// <summary>
        /// Finds every named part, hooks the events of those that exist, then sets tooltips and
        /// draws; those two steps come last because until now the part fields were null and earlier
        /// calls had no parts to change.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_OuterBorder = Template.FindName("PART_OuterBorder", this) as Border;
            PART_NumericTag = Template.FindName("PART_NumericTag", this) as TextBlock;
            PART_ModifyButton = Template.FindName("PART_ModifyButton", this) as Button;
            if (PART_ModifyButton != null)
            {
                // Lets the tooltip appear even while the button is disabled; the same is done for
                // mute, solo, the icons and the clip indicator.
                ToolTipService.SetShowOnDisabled(PART_ModifyButton, true);
                PART_ModifyButton.Click += (ls, le) => ModifyButtonClicked?.Invoke(this, le);
            }
            PART_Select = Template.FindName("PART_Select", this) as RadioButton;
            PART_LevelSlider = Template.FindName("PART_LevelSlider", this) as LevelSlider;
            if (PART_LevelSlider != null)
            {
                // Slider value changes become level changes in OnVolumeSlider_ValueChanged.
                PART_LevelSlider.ValueChanged += OnVolumeSlider_ValueChanged;
                // Focus marks this cluster as the link source, so a value change while the slider
                // lacks keyboard focus raises no link event.
                PART_LevelSlider.GotKeyboardFocus += PART_LevelSlider_GotKeyboardFocus;
                PART_LevelSlider.LostKeyboardFocus += PART_LevelSlider_LostKeyboardFocus;
            }
            PART_Mute = Template.FindName("PART_Mute", this) as ToggleButton;
            if (PART_Mute != null)
            {
                ToolTipService.SetShowOnDisabled(PART_Mute, true);
                // One handler serves both Checked and Unchecked, so any toggle produces a change
                // event.
                PART_Mute.Checked += OnMute_CheckedChanged;
                PART_Mute.Unchecked += OnMute_CheckedChanged;
            }
            PART_Solo = Template.FindName("PART_Solo", this) as ToggleButton;
            if (PART_Solo != null)
            {
                ToolTipService.SetShowOnDisabled(PART_Solo, true);
                PART_Solo.Checked += OnSolo_CheckedChanged;
                PART_Solo.Unchecked += OnSolo_CheckedChanged;
            }
            PART_SpeakerOutIcon = Template.FindName("PART_SpeakerOutIcon", this) as Label;
            if (PART_SpeakerOutIcon != null)
            {
                ToolTipService.SetShowOnDisabled(PART_SpeakerOutIcon, true);
            }
            PART_PreOutIcon = Template.FindName("PART_PreOutIcon", this) as Label;
            if (PART_PreOutIcon != null)
            {
                ToolTipService.SetShowOnDisabled(PART_PreOutIcon, true);
            }
            PART_DigitalClip = Template.FindName("PART_DigitalClip", this) as ToggleButton;
            if (PART_DigitalClip != null)
            {
                ToolTipService.SetShowOnDisabled(PART_DigitalClip, true);
            }
            PART_VolumeScale = Template.FindName("PART_VolumeScale", this) as VolumeScale;
            PART_LevelText = Template.FindName("PART_LevelText", this) as TextBlock;
            PART_PositionContainer = Template.FindName("PART_PositionContainer", this) as Grid;
            // Repeats the tooltip step, since a LanguagePack set before the template was applied
            // found no parts to label.
            SetToolTips();
            DrawControl();
        }

        private void PART_LevelSlider_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsLinkedSource = false;
        }

        private void PART_LevelSlider_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsLinkedSource = true;
        }

        /// <summary>
        /// Exactly one of the two events is raised per change, chosen by the new IsSelected value;
        /// the handler is copied to a local before the null check.
        /// </summary>
        private static void OnIsSelectedChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputCluster cluster = d as OutputCluster;
            EventHandler handler = null;
            if (cluster.IsSelected)
                handler = cluster.IsSelectedChanged;
            else
                handler = cluster.IsUnselectedChanged;
            if (handler != null)
                handler(cluster, new EventArgs());
        }

        private void SetStrings()
        {
            // Without a language pack neither the unit nor the tooltips are updated.
            if (LanguagePack == null) return;
            // The two keys give the inch and the non-inch unit text.
            if (IsDistanceInInches)
            {
                UnitOfMeasure = CultureManager.GetString(LanguagePack, "11.1.5");
            }
            else
            {
                UnitOfMeasure = CultureManager.GetString(LanguagePack, "11.1.4");
            }
            SetToolTips();
        }

        /// <summary>
        /// Each tooltip is set only for a part the template supplied, using the current language
        /// pack's string for its key.
        /// </summary>
        private void SetToolTips()
        {
            if (PART_DigitalClip != null)
            {
                PART_DigitalClip.ToolTip = CultureManager.GetString(LanguagePack, "100.15");
            }
            if (PART_ModifyButton != null)
            {
                PART_ModifyButton.ToolTip = CultureManager.GetString(LanguagePack, "100.10");
            }
            if (PART_Mute != null)
            {
                PART_Mute.ToolTip = CultureManager.GetString(LanguagePack, "100.16");
            }
            if (PART_Solo != null)
            {
                PART_Solo.ToolTip = CultureManager.GetString(LanguagePack, "100.17");
            }
        }

        /// <summary>
        /// Two states: with no channel or a disabled one, parts are Hidden so they keep their
        /// layout space while the two type icons are Collapsed; otherwise the parts are shown and
        /// the clip indicator and icons follow the channel's settings.
        /// </summary>
        protected virtual void DrawControl()
        {
            // IsEnabled is a byte, and 0 counts as disabled, as does a null channel.
            if (OutputChannel == null || OutputChannel.IsEnabled == (byte)0)
            {
                if (PART_DigitalClip != null)
                {
                    PART_DigitalClip.Visibility = Visibility.Hidden;
                }
                if (PART_NumericTag != null)
                {
                    PART_NumericTag.Visibility = Visibility.Hidden;
                }
                if (PART_LevelSlider != null)
                {
                    PART_LevelSlider.Visibility = Visibility.Hidden;
                }
                if (PART_VolumeScale != null)
                {
                    PART_VolumeScale.Visibility = Visibility.Hidden;
                }
                if (PART_LevelText != null)
                {
                    PART_LevelText.Visibility = Visibility.Hidden;
                }
                if (PART_Select != null)
                {
                    PART_Select.Visibility = Visibility.Hidden;
                }
                if (PART_Mute != null)
                {
                    PART_Mute.Visibility = Visibility.Hidden;
                }
                if (PART_Solo != null)
                {
                    PART_Solo.Visibility = Visibility.Hidden;
                }
                if (PART_SpeakerOutIcon != null)
                {
                    PART_SpeakerOutIcon.Visibility = Visibility.Collapsed;
                }
                if (PART_PreOutIcon != null)
                {
                    PART_PreOutIcon.Visibility = Visibility.Collapsed;
                }
                if (PART_PositionContainer != null)
                {
                    PART_PositionContainer.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (PART_DigitalClip != null)
                {
                    // A DigitalClipEnabled of 0 hides the clip indicator; any other value shows
                    // it.
                    if (OutputChannel.DigitalClipEnabled == 0)
                    {
                        PART_DigitalClip.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        PART_DigitalClip.Visibility = Visibility.Visible;
                    }
                }
                if (PART_NumericTag != null)
                {
                    PART_NumericTag.Visibility = Visibility.Visible;
                    // The numeric tag shows the control's Tag as text.
                    PART_NumericTag.Text = Tag.ToString();
                }
                if (PART_LevelSlider != null)
                {
                    PART_LevelSlider.Visibility = Visibility.Visible;
                }
                if (PART_VolumeScale != null)
                {
                    PART_VolumeScale.Visibility = Visibility.Visible;
                }
                if (PART_LevelText != null)
                {
                    PART_LevelText.Visibility = Visibility.Visible;
                }
                if (PART_Select != null)
                {
                    PART_Select.Visibility = Visibility.Visible;
                }
                if (PART_Mute != null)
                {
                    PART_Mute.Visibility = Visibility.Visible;
                }
                if (PART_Solo != null)
                {
                    PART_Solo.Visibility = Visibility.Visible;
                }
                if (PART_PositionContainer != null)
                {
                    PART_PositionContainer.Visibility = Visibility.Visible;
                }
                if (OutputChannel != null)
                {
                    // The channel's type comes from the COutputChannel implementation, and its
                    // enum name becomes the icon tooltip.
                    OutputChannelType outputChannelType = ((COutputChannel)OutputChannel).GetOutputChannelType();
                    String toolTip = string.Empty;

                    // For a value outside the enum the tooltip stays empty, and the icon keeps the
                    // tooltip it already had.
                    if (Enum.IsDefined(typeof(OutputChannelType), outputChannelType))
                    {
                        toolTip = Enum.GetName(typeof(OutputChannelType), outputChannelType);
                    }
                    // Only the SpeakerOut and PreOut types show an icon; other types leave both
                    // icons as they were.
                    if (outputChannelType == OutputChannelType.SpeakerOut && PART_SpeakerOutIcon != null)
                    {
                        PART_SpeakerOutIcon.Visibility = Visibility.Visible;
                        if (!string.IsNullOrEmpty(toolTip))
                            PART_SpeakerOutIcon.ToolTip = toolTip;
                    }
                    else if (outputChannelType == OutputChannelType.PreOut && PART_PreOutIcon != null)
                    {
                        PART_PreOutIcon.Visibility = Visibility.Visible;
                        if (!string.IsNullOrEmpty(toolTip))
                            PART_PreOutIcon.ToolTip = toolTip;
                    }
                }
            }
        }

        /// <summary>
        /// Turns a slider move into level change events: old and new slider values in dB are
        /// converted to bytes through VolumeHelper and wrapped in CLevel objects for the current
        /// memory and channel key.
        /// </summary>
        private void OnVolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CLevel newLevel = new CLevel(CurrentMemory, OutputChannel.Key, VolumeHelper.FromdBToByte((float)e.NewValue));
            CLevel oldLevel = new CLevel(CurrentMemory, OutputChannel.Key, VolumeHelper.FromdBToByte((float)e.OldValue));

            // The link event goes out first, and only from the cluster whose slider has focus.
            if (OutputChannelLink != OutputChannelLinkType.Off && IsLinkedSource)
                OutputChannelLinkLevelChanged?.Invoke(this, new DataChangedEventArgs(oldLevel, newLevel));

            // DataChanged is raised for every slider value change, whether or not the cluster is
            // linked.
            DataChanged?.Invoke(this, new DataChangedEventArgs(oldLevel, newLevel));

            if (VolumeChangedCommand != null)
            {
                // The command arguments are copied from the Level property, not from the slider's
                // event values.
                CommandArgsLevel arguments = new CommandArgsLevel()
                {
                    MemoryRef = Level.MemoryRef,
                    OutputChannelRef = Level.OutputChannelRef,
                    Level = Level.Level
                };
                if (VolumeChangedCommand.CanExecute(null))
                    VolumeChangedCommand.Execute(arguments);
            }
        }

        /// <summary>
        /// Reports a mute toggle: prevOutputChannel is the old value and the bound channel, already
        /// updated through its binding, is the new one.
        /// </summary>
        private void OnMute_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (OutputChannel is COutputChannel)
            {
                COutputChannel newOutputChannel = OutputChannel as COutputChannel;
                DataChanged?.Invoke(this, new DataChangedEventArgs(prevOutputChannel, newOutputChannel));
                // Keeps the snapshot in step so the next mute event compares against this state.
                prevOutputChannel.Mute = newOutputChannel.Mute;
            }

            if (MuteChangedCommand != null)
            {
                // The command gets the channel key and its current Mute value.
                CommandArgsOutputChannelMute arguments = new CommandArgsOutputChannelMute()
                {
                    OutputChannelRef = OutputChannel.Key,
                    Mute = OutputChannel.Mute
                };

                if (MuteChangedCommand.CanExecute(null))
                    MuteChangedCommand.Execute(arguments);
            }
        }

        /// <summary>
        /// Same flow as the mute handler, for the Solo flag.
        /// </summary>
        private void OnSolo_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (OutputChannel is COutputChannel)
            {
                COutputChannel newOutputChannel = OutputChannel as COutputChannel;
                DataChanged?.Invoke(this, new DataChangedEventArgs(prevOutputChannel, newOutputChannel));
                // Only Solo is copied into the snapshot; other fields keep their values from the
                // last snapshot or update.
                prevOutputChannel.Solo = newOutputChannel.Solo;
            }

            if (SoloChangedCommand != null)
            {
                CommandArgsOutputChannelSolo arguments = new CommandArgsOutputChannelSolo()
                {
                    OutputChannelRef = OutputChannel.Key,
                    Solo = OutputChannel.Solo
                };

                if (SoloChangedCommand.CanExecute(null))
                    SoloChangedCommand.Execute(arguments);
            }
        }

        /// <summary>
        /// Sets the slider's allowed range by converting the byte bounds to dB with VolumeHelper;
        /// before the template is applied there is no slider, and the call has no effect.
        /// </summary>
        public void SetRange(bool isEnabled, byte min, byte max)
        {
            if (PART_LevelSlider != null)
            {
                PART_LevelSlider.RangeMin = VolumeHelper.FromByteTodB(min);
                PART_LevelSlider.RangeMax = VolumeHelper.FromByteTodB(max);
                PART_LevelSlider.IsRangeEnabled = isEnabled;
            }
        }

        private static void OnCurrentMemoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }

        /// <summary>
        /// Runs on every OutputChannel change: for a COutputChannel it takes a fresh snapshot and
        /// updates Paint, and any other implementation skips both but is still redrawn.
        /// </summary>
        private static void OnOutputChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var cluster = d as OutputCluster;
            if (cluster.OutputChannel is COutputChannel)
            {
                // Cloning keeps the snapshot apart from the bound channel, so later edits to the
                // channel do not change the recorded old state.
                cluster.prevOutputChannel = (cluster.OutputChannel as COutputChannel)?.Clone() as COutputChannel;
                cluster.Paint = PaintHelper.PaintToSolidBrush((cluster.OutputChannel as COutputChannel).Paint);
            }
            cluster.DrawControl();
        }
    }
}
