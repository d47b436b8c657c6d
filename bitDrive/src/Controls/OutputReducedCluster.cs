/*
 * Shows one output channel as a compact WPF templated control with a select radio button, a
 * numeric tag, a modify button, a digital-clip indicator, mute and solo toggles and a level text
 * box. OnApplyTemplate finds the named template parts, hooks their events, then sets tooltips and
 * draws. DrawControl shows or hides the parts from the channel's IsEnabled and DigitalClipEnabled
 * flags. Each mute, solo or level edit raises DataChanged with a before/after pair, moves the
 * stored before-snapshot forward, then runs the matching command if one is set and
 * CanExecute(null) is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DataInterfaces;
using DataModels;
using System.Windows.Media;
using Culture;
using CommandRequest;
using System.Windows.Input;

namespace Controls
{
    public class OutputSettingsClickedEventArgs : EventArgs
    {
        public IOutputChannel OutputChannel { get; set; }

        public OutputSettingsClickedEventArgs(IOutputChannel outputChannel)
        {
            OutputChannel = outputChannel;
        }
    }

    /// <summary>
    /// The index is a byte, so it runs from 0 to 255.
    /// </summary>
    public class SelectedOutputChannelEventArgs : EventArgs
    {
        public byte SelectedOutputChannelIndex { get; set; }

        public SelectedOutputChannelEventArgs(byte selectedOutputChannelIndex)
        {
            SelectedOutputChannelIndex = selectedOutputChannelIndex;
        }
    }

    public class OutputReducedCluster : Control, ILanguage, INotifyDataChanged
    {
        #region Dependency Properties

        /// <summary>
        /// Memory reference passed as the first argument of both CLevel objects built for a level
        /// edit; its default is 0.
        /// </summary>
        public static readonly DependencyProperty CurrentMemoryProperty = DependencyProperty.Register("CurrentMemory", typeof(byte), typeof(OutputReducedCluster), new FrameworkPropertyMetadata());

        public byte CurrentMemory
        {
            get { return (byte)GetValue(CurrentMemoryProperty); }
            set { SetValue(CurrentMemoryProperty, value); }
        }

        public static readonly DependencyProperty OutputChannelProperty = DependencyProperty.Register("OutputChannel", typeof(IOutputChannel), typeof(OutputReducedCluster), new FrameworkPropertyMetadata(OnOutputChannelChanged));

        public IOutputChannel OutputChannel
        {
            get { return (IOutputChannel)GetValue(OutputChannelProperty); }
            set { SetValue(OutputChannelProperty, value); }
        }

        /// <summary>
        /// When the new channel is a COutputChannel, a clone is stored as the mute/solo baseline
        /// and its Paint is turned into a solid brush. Any other IOutputChannel leaves the old
        /// baseline and Paint as they were. The control is redrawn in both cases, and DrawControl
        /// returns at once when the channel is null.
        /// </summary>
        private static void OnOutputChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputReducedCluster control = d as OutputReducedCluster;

            if (control.OutputChannel is COutputChannel)
            {
                // The clone is the before side of DataChanged pairs in the mute and solo handlers,
                // which then copy only the one flag they edited into it.
                control.prevOutputChannel = (COutputChannel)((COutputChannel)control.OutputChannel)?.Clone();
                control.Paint = PaintHelper.PaintToSolidBrush(((COutputChannel)control.OutputChannel).Paint);
            }

            control.DrawControl();
        }

        public static readonly DependencyProperty LevelProperty = DependencyProperty.Register("Level", typeof(ILevel), typeof(OutputReducedCluster), new FrameworkPropertyMetadata(OnLevelChanged));
        public ILevel Level
        {
            get { return (ILevel)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }

        /// <summary>
        /// Level must not be set to null, because the new value is read straight through e.NewValue
        /// with no check.
        /// </summary>
        static void OnLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputReducedCluster control = d as OutputReducedCluster;
            // Keeps the raw byte level as the undo baseline for volume edits. Each volume edit
            // moves it on to the level it sets.
            control.prevLevel = ((ILevel)e.NewValue).Level;
        }

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(OutputReducedCluster), new FrameworkPropertyMetadata(false, OnIsSelectedChange));

        /// <summary>
        /// A change to true raises IsSelectedChanged and a change to false raises
        /// IsUnselectedChanged, each with an empty EventArgs and this control as sender.
        /// </summary>
        static void OnIsSelectedChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputReducedCluster control = d as OutputReducedCluster;

            EventHandler handler = null;

            if (control.IsSelected == true)
            {
                handler = control.IsSelectedChanged;
            }
            else
            {
                handler = control.IsUnselectedChanged;
            }

            handler?.Invoke(control, new EventArgs());
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// The setter is protected, and within this class Paint is set only in
        /// OnOutputChannelChanged.
        /// </summary>
        public static readonly DependencyProperty PaintProperty = DependencyProperty.Register("Paint", typeof(Brush), typeof(OutputReducedCluster));

        public Brush Paint
        {
            get { return (Brush)GetValue(PaintProperty); }
            protected set { SetValue(PaintProperty, value); }
        }

        #endregion

        /// <summary>
        /// The commands are optional. Each handler checks for null and calls CanExecute with null,
        /// not with the arguments, before Execute.
        /// </summary>
        public RelayCommand<CommandArgsLevel> VolumeChangedCommand { get; set; }
        public RelayCommand<CommandArgsOutputChannelMute> MuteChangedCommand { get; set; }
        public RelayCommand<CommandArgsOutputChannelSolo> SoloChangedCommand { get; set; }

        public event DataChangedEventHandler DataChanged;
        public event EventHandler IsSelectedChanged;
        public event EventHandler IsUnselectedChanged;
        /// <summary>
        /// Raised from the template's modify button click, with this control as sender and the
        /// button's RoutedEventArgs.
        /// </summary>
        public event EventHandler ModifyButtonClicked;

        #region Attributes

        private ILanguagePack languagePack;

        /// <summary>
        /// Stays null until a COutputChannel is assigned to OutputChannel.
        /// </summary>
        private COutputChannel prevOutputChannel = null;
        /// <summary>
        /// Raw byte level used as the before value of the next volume DataChanged pair.
        /// </summary>
        private byte prevLevel;

        #endregion

        #region UI Elements

        /// <summary>
        /// Any part may be missing from the template or be of another type, in which case it is
        /// null, and every use below checks for that.
        /// </summary>
        protected Border PART_OuterBorder;
        private TextBlock PART_NumericTag;
        private RadioButton PART_Select;
        private Button PART_ModifyButton;
        private System.Windows.Controls.Primitives.ToggleButton PART_DigitalClip;
        private System.Windows.Controls.Primitives.ToggleButton PART_Mute;
        private System.Windows.Controls.Primitives.ToggleButton PART_Solo;
        private NumericTextBox PART_LevelText;

        #endregion

        static OutputReducedCluster()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OutputReducedCluster), new FrameworkPropertyMetadata(typeof(OutputReducedCluster)));
        }

        /// <summary>
        /// Parts are found by name, and the as-casts turn missing or mistyped parts into null so
        /// they are skipped. The handlers are attached to the part instances of the template now
        /// applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_OuterBorder = this.Template.FindName("PART_OuterBorder", this) as Border;

            PART_NumericTag = this.Template.FindName("PART_NumericTag", this) as TextBlock;

            PART_Select = this.Template.FindName("PART_Select", this) as RadioButton;

            PART_ModifyButton = this.Template.FindName("PART_ModifyButton", this) as Button;
            if (PART_ModifyButton != null)
            {
                // Keeps the tooltip visible even while the button is disabled; the same is done
                // for the clip, mute and solo parts.
                ToolTipService.SetShowOnDisabled(PART_ModifyButton, true);

                PART_ModifyButton.Click += (ls, le) =>
                {
                    if(ModifyButtonClicked != null)
                    {
                        ModifyButtonClicked(this, le);
                    }
                };
            }

            PART_DigitalClip = this.Template.FindName("PART_DigitalClip", this) as System.Windows.Controls.Primitives.ToggleButton;
            if (PART_DigitalClip != null)
            {
                ToolTipService.SetShowOnDisabled(PART_DigitalClip, true);
            }

            PART_Mute = this.Template.FindName("PART_Mute", this) as System.Windows.Controls.Primitives.ToggleButton;
            if (PART_Mute != null)
            {
                ToolTipService.SetShowOnDisabled(PART_Mute, true);

                // Checked and Unchecked share one handler, and that handler reads the flag from
                // OutputChannel rather than from the toggle's IsChecked.
                PART_Mute.Checked += OnMute_CheckedChanged;
                PART_Mute.Unchecked += OnMute_CheckedChanged;
            }

            PART_Solo = this.Template.FindName("PART_Solo", this) as System.Windows.Controls.Primitives.ToggleButton;
            if (PART_Solo != null)
            {
                ToolTipService.SetShowOnDisabled(PART_Solo, true);

                PART_Solo.Checked += OnSolo_CheckedChanged;
                PART_Solo.Unchecked += OnSolo_CheckedChanged;
            }

            PART_LevelText = this.Template.FindName("PART_LevelText", this) as NumericTextBox;
            if (PART_LevelText != null)
            {
                PART_LevelText.ValueChanged += OnVolumeText_ValueChanged;
            }

            // Tooltips can only be set once the parts exist, so this call follows the lookups. A
            // LanguagePack set before the template was applied had no parts to write to.
            SetToolTips();
            DrawControl();
        }

        #region ILanguage Implementation

        /// <summary>
        /// Setting the pack reapplies the tooltips, but a null pack is skipped, so clearing it
        /// leaves the old texts in place.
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

        private void SetStrings()
        {
            if (LanguagePack == null)
                return;

            SetToolTips();
        }

        private void SetToolTips()
        {
            if (PART_ModifyButton != null)
            {
                // Each tooltip is looked up in the pack by a fixed string key.
                PART_ModifyButton.ToolTip = CultureManager.GetString(LanguagePack, "100.10");
            }

            if (PART_DigitalClip != null)
            {
                PART_DigitalClip.ToolTip = CultureManager.GetString(LanguagePack, "100.15");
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

        #endregion

        #region Change Appearance

        /// <summary>
        /// Nothing is drawn without a channel. A channel whose IsEnabled is 0 hides every part
        /// except the modify button and outer border, which are never touched here. Any other value
        /// shows them.
        /// </summary>
        protected virtual void DrawControl()
        {
            if (OutputChannel == null)
            {
                return;
            }

            // Hidden rather than Collapsed, so the parts keep their layout space and the cluster
            // does not change size between enabled and disabled channels.
            if (OutputChannel.IsEnabled == 0)
            {
                if (PART_Select != null)
                {
                    PART_Select.Visibility = Visibility.Hidden;
                }

                if (PART_DigitalClip != null)
                {
                    PART_DigitalClip.Visibility = Visibility.Hidden;
                }

                if (PART_NumericTag != null)
                {
                    PART_NumericTag.Visibility = Visibility.Hidden;
                }

                if (PART_Mute != null)
                {
                    PART_Mute.Visibility = Visibility.Hidden;
                }

                if (PART_Solo != null)
                {
                    PART_Solo.Visibility = Visibility.Hidden;
                }

                if (PART_LevelText != null)
                {
                    PART_LevelText.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (PART_Select != null)
                {
                    PART_Select.Visibility = Visibility.Visible;
                }

                if (PART_DigitalClip != null)
                {
                    // The clip indicator shows only when the channel is enabled and
                    // DigitalClipEnabled is nonzero.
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
                    // Tag.ToString() needs Tag to be set before an enabled channel is drawn.
                    PART_NumericTag.Text = Tag.ToString();
                }

                if (PART_Mute != null)
                {
                    PART_Mute.Visibility = Visibility.Visible;
                }

                if (PART_Solo != null)
                {
                    PART_Solo.Visibility = Visibility.Visible;
                }

                if (PART_LevelText != null)
                {
                    PART_LevelText.Visibility = Visibility.Visible;
                    PART_LevelText.AllowMouseWheel = false;
                }
            }
        }

        #endregion

        /// <summary>
        /// DataChanged gets the snapshot and the live channel, and only then is Mute copied into
        /// the snapshot. For example, toggling from false to true raises (false, true) and the
        /// snapshot becomes true, so toggling back raises (true, false). The pair is only raised
        /// for a COutputChannel. The command part runs for any channel and sends its Key and
        /// current Mute.
        /// </summary>
        private void OnMute_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (OutputChannel is COutputChannel)
            {
                COutputChannel curent = (COutputChannel)OutputChannel;

                DataChanged?.Invoke(this, new DataChangedEventArgs(prevOutputChannel, curent));
                prevOutputChannel.Mute = curent.Mute;
            }

            if (MuteChangedCommand != null)
            {
                CommandArgsOutputChannelMute outputChannelMute = new CommandArgsOutputChannelMute()
                {
                    OutputChannelRef = OutputChannel.Key,
                    Mute = OutputChannel.Mute,
                };

                if (MuteChangedCommand.CanExecute(null))
                {
                    MuteChangedCommand.Execute(outputChannelMute);
                }
            }
        }

        /// <summary>
        /// Same order as the mute handler: raise the pair, copy only Solo into the snapshot, then
        /// send the channel's Key and current Solo through the command.
        /// </summary>
        private void OnSolo_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (OutputChannel is COutputChannel)
            {
                COutputChannel curent = (COutputChannel)OutputChannel;

                DataChanged?.Invoke(this, new DataChangedEventArgs(prevOutputChannel, curent));
                prevOutputChannel.Solo = curent.Solo;
            }

            if (SoloChangedCommand != null)
            {
                CommandArgsOutputChannelSolo outputChannelSolo = new CommandArgsOutputChannelSolo()
                {
                    OutputChannelRef = OutputChannel.Key,
                    Solo = OutputChannel.Solo,
                };

                if (SoloChangedCommand.CanExecute(null))
                {
                    SoloChangedCommand.Execute(outputChannelSolo);
                }
            }
        }

        /// <summary>
        /// The dB value is converted to a byte level and paired with the stored baseline. For
        /// example, with a baseline of 100 and a conversion result of 120, the pair is (100, 120)
        /// and the baseline becomes 120. The local prevLevel hides the field, which is why the
        /// field is reached through this.
        /// </summary>
        private void OnVolumeText_ValueChanged(object sender, double value)
        {
            CLevel curentLevel = new CLevel(CurrentMemory, OutputChannel.Key, VolumeHelper.FromdBToByte((float)value));
            CLevel prevLevel = new CLevel(CurrentMemory, OutputChannel.Key, this.prevLevel);

            this.DataChanged?.Invoke(this, new DataChangedEventArgs(prevLevel, curentLevel));
            this.prevLevel = curentLevel.Level;

            // The command arguments come from the Level property, not from curentLevel, so they
            // carry whatever Level holds when this handler runs.
            if (VolumeChangedCommand != null)
            {
                CommandArgsLevel levelCommand = new CommandArgsLevel()
                {
                    MemoryRef = Level.MemoryRef,
                    OutputChannelRef = Level.OutputChannelRef,
                    Level = Level.Level,
                };

                if (VolumeChangedCommand.CanExecute(null))
                {
                    VolumeChangedCommand.Execute(levelCommand);
                }
            }
        }
    }
}
