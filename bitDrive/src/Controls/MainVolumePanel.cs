/*
 * Provides a templated main-volume panel that ties a CDevice to a VolumeSlider and a mute
 * ToggleButton taken from its template, and turns user changes into VolumeChangedCommand and
 * MuteChangedCommand calls. OnApplyTemplate finds both parts, hooks their change events and the
 * panel's keyboard, mouse and wheel events, then fills the localized tooltips. LanguagePack may
 * arrive before or after the template, since SetStrings and OnApplyTemplate both call SetToolTips.
 * A raise above 0 dB made without Ctrl held is pulled back and a warning tooltip opens. A mouse
 * release closes that tooltip, and so does a one-second timer restarted by Up/Right key releases
 * or upward wheel turns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

using Culture;
using DataModels;

using CommandRequest;

namespace Controls
{
    public class MainVolumePanel : Control, ILanguage
    {
        /// <summary>
        /// Localized heading for the template, written only by SetStrings.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
                "Title", 
                typeof(string),
                typeof(MainVolumePanel),
                new FrameworkPropertyMetadata(string.Empty)
                );

        /// <summary>
        /// Device model whose Volume is sent with VolumeChangedCommand and is overwritten with the
        /// 0 dB byte when a raise past 0 dB is refused.
        /// </summary>
        public static readonly DependencyProperty DeviceProperty =
            DependencyProperty.Register(
                "Device",
                typeof(CDevice),
                typeof(MainVolumePanel),
                new FrameworkPropertyMetadata()
                );

        public static readonly DependencyProperty MuteTitleProperty =
            DependencyProperty.Register(
                "MuteTitle", 
                typeof(string),
                typeof(MainVolumePanel),
                new FrameworkPropertyMetadata(string.Empty)
                );

        /// <summary>
        /// Mute state as a byte, where 0 means not muted (see MuteStates).
        /// </summary>
        public static readonly DependencyProperty MuteDeviceProperty =
            DependencyProperty.Register(
                "MuteDevice",
                typeof(byte),
                typeof(MainVolumePanel),
                new FrameworkPropertyMetadata()
                );

        /// <summary>
        /// The values of MuteDevice: 0 is not muted.
        /// </summary>
        public enum MuteStates : byte
        {
            MUTESTATE_FALSE = 0
        }

        /// <summary>
        /// Backing field for LanguagePack; while it is null, every string lookup in this class is
        /// skipped.
        /// </summary>
        private ILanguagePack languagePack;


        /// <summary>
        /// Template parts, null until OnApplyTemplate finds them, and still null if the template
        /// has no element with that name and type, so handlers test them before use.
        /// </summary>
        private VolumeSlider PART_MainVolumeSlider = null;
        /// <summary>
        /// Timer that closes the slider's warning tooltip one second after its last restart; its
        /// Tick handler stops it, so each Start gives a single tick.
        /// </summary>
        private DispatcherTimer tooltipTimer;
        private ToggleButton PART_MainMute = null;

        /// <summary>
        /// Makes WPF use the default style keyed by this type, which is where the template with the
        /// PART_ elements is expected to come from.
        /// </summary>
        static MainVolumePanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MainVolumePanel),
                new FrameworkPropertyMetadata(typeof(MainVolumePanel))
                );
        }

        public MainVolumePanel()
            : base()
        {
        }



        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set { SetValue(TitleProperty, value); }
        }

        public CDevice Device
        {
            get 
            {
                return (CDevice)GetValue(DeviceProperty); 
            }

            // The slider's ValueChanged handler is detached while SetValue runs, so any slider
            // change raised during the assignment does not reach OnMainVolumeSlider_ValueChanged
            // and sends no volume command.
            set 
            {
                if ((PART_MainVolumeSlider != null))
                {
                    PART_MainVolumeSlider.ValueChanged -= OnMainVolumeSlider_ValueChanged;
                }


                SetValue(DeviceProperty, value);

                if ((PART_MainVolumeSlider != null))
                {
                    PART_MainVolumeSlider.ValueChanged += OnMainVolumeSlider_ValueChanged;
                }
            }
            
        }


        public string MuteTitle
        {
            get { return (string)GetValue(MuteTitleProperty); }
            private set { SetValue(MuteTitleProperty, value); }
        }

        public byte MuteDevice
        {
            get
            {
                return (byte)GetValue(MuteDeviceProperty);
            }

            // Same pattern as Device: Checked/Unchecked are unhooked while the value is stored, so
            // a button change raised meanwhile sends no MuteChangedCommand.
            set
            {
                if ((PART_MainMute != null))
                {
                    PART_MainMute.Checked -= OnMainMute_CheckedUnchecked;
                    PART_MainMute.Unchecked -= OnMainMute_CheckedUnchecked;
                }

                SetValue(MuteDeviceProperty, value);

                if ((PART_MainMute != null))
                {
                    PART_MainMute.Checked += OnMainMute_CheckedUnchecked;
                    PART_MainMute.Unchecked += OnMainMute_CheckedUnchecked;
                }
            }
        }


        /// <summary>
        /// Supplied by the host; when a command is null, slider and button changes still happen but
        /// are not forwarded. CanExecute is called with null, not with the argument object.
        /// </summary>
        public RelayCommand<CommandArgsVolume> VolumeChangedCommand { get; set; }
        public RelayCommand<CommandArgsMute> MuteChangedCommand { get; set; }


        public ILanguagePack LanguagePack
        {
            get
            {
                return this.languagePack;
            }

            // Assigning a pack refreshes Title, MuteTitle and the tooltips at once; assigning null
            // leaves the previous strings in place.
            set
            {
                this.languagePack = value;
                SetStrings();
            }
        }


        private void SetStrings()
        {
            if (LanguagePack == null) return;

            Title = CultureManager.GetString(LanguagePack, "7.1");
            MuteTitle = CultureManager.GetString(LanguagePack, "7.3");

            SetToolTips();
        }


        /// <summary>
        /// The slider gets a ToolTip object rather than a plain string so the handlers can cast it
        /// and open or close it themselves; it starts disabled and is enabled only by the above-0
        /// dB guard. The mute tooltip is the localized label plus "On" or "Off" from the button's
        /// current IsChecked.
        /// </summary>
        private void SetToolTips()
        {
            if (LanguagePack != null)
            {
                if (PART_MainVolumeSlider != null)
                {
                    PART_MainVolumeSlider.ToolTip = new ToolTip() { Content = CultureManager.GetString(LanguagePack, "100.26") };
                    ToolTipService.SetIsEnabled(PART_MainVolumeSlider, false);
                }

                if (PART_MainMute != null)
                {
                    PART_MainMute.ToolTip = CultureManager.GetString(LanguagePack, "100.16")
                        + " "
                        + (PART_MainMute.IsChecked == true ? "On" : "Off");
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A new timer is created each time the template is applied.
            tooltipTimer = new DispatcherTimer();
            tooltipTimer.Tick += OnTooltipTimerTick;
            tooltipTimer.Interval = TimeSpan.FromMilliseconds(1000);

            PART_MainVolumeSlider = Template.FindName("PART_MainVolumeSlider", this) as VolumeSlider;
            if (PART_MainVolumeSlider != null)
            {
                PART_MainVolumeSlider.ValueChanged += OnMainVolumeSlider_ValueChanged;
                // Tooltips of the parts stay hidden while a part is disabled.
                ToolTipService.SetShowOnDisabled(PART_MainVolumeSlider, false);
            }

            PART_MainMute = Template.FindName("PART_MainMute", this) as ToggleButton;
            if (PART_MainMute != null)
            {
                PART_MainMute.Checked += OnMainMute_CheckedUnchecked;
                PART_MainMute.Unchecked += OnMainMute_CheckedUnchecked;
                ToolTipService.SetShowOnDisabled(PART_MainMute, false);
            }

            // Preview events tunnel from the panel down, so the panel sees keys and clicks before
            // its child controls handle them.
            PreviewKeyDown += OnPreviewKeyDown;
            PreviewMouseUp += OnPreviewMouseUp;
            PreviewKeyUp += OnPreviewKeyUp;
            MouseWheel += OnMouseWheel;

            // Fills the tooltips now in case LanguagePack was set before the parts existed, when
            // SetStrings could not reach them.
            SetToolTips();
        }

        /// <summary>
        /// With either Ctrl key down, arrow keys move the slider by one SmallChange, but only when
        /// the whole step stays within Minimum..Maximum; a step that would cross a limit is
        /// skipped, not clamped. E.g. Value -0.5, SmallChange 1, Maximum 0: -0.5 + 1 = 0.5 is above
        /// 0, so nothing moves. Any key pressed with Ctrl is marked handled, so it does not reach
        /// the child controls.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (e.Key == Key.Up || e.Key == Key.Right)
                {
                    if (PART_MainVolumeSlider != null && PART_MainVolumeSlider.Value + PART_MainVolumeSlider.SmallChange <= PART_MainVolumeSlider.Maximum)
                    {
                        // Ctrl is still down when ValueChanged fires, so the 0 dB guard does not
                        // apply and the step is sent as an ordinary volume change.
                        PART_MainVolumeSlider.Value = PART_MainVolumeSlider.Value + PART_MainVolumeSlider.SmallChange;
                    }
                }
                else if (e.Key == Key.Down || e.Key == Key.Left)
                {
                    if (PART_MainVolumeSlider != null && PART_MainVolumeSlider.Value - PART_MainVolumeSlider.SmallChange >= PART_MainVolumeSlider.Minimum)
                    {
                        PART_MainVolumeSlider.Value = PART_MainVolumeSlider.Value - PART_MainVolumeSlider.SmallChange;
                    }
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Any mouse release inside the panel disables and closes the slider's warning tooltip.
        /// </summary>
        private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (PART_MainVolumeSlider != null)
            {
                ToolTipService.SetIsEnabled(PART_MainVolumeSlider, false);
                var tt = (ToolTip)ToolTipService.GetToolTip(PART_MainVolumeSlider);
                if (tt != null)
                {
                    tt.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Releasing Up or Right while the slider is at or above 0 restarts the countdown; Stop
        /// before Start resets it, so the tooltip closes one second after the last release.
        /// </summary>
        private void OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Right)
            {
                if (PART_MainVolumeSlider != null && PART_MainVolumeSlider.Value >= 0)
                {
                    tooltipTimer.Stop();
                    tooltipTimer.Start();
                }
            }
        }

        /// <summary>
        /// An upward wheel turn (positive Delta) at or above 0 restarts the same countdown as
        /// OnPreviewKeyUp.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (PART_MainVolumeSlider != null && PART_MainVolumeSlider.Value >= 0)
                {
                    tooltipTimer.Stop();
                    tooltipTimer.Start();
                }
            }
        }

        private void OnTooltipTimerTick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            // Closes the warning tooltip once the countdown ends.
            ToolTipService.SetIsEnabled(PART_MainVolumeSlider, false);

            var tt = (ToolTip)ToolTipService.GetToolTip(PART_MainVolumeSlider);
            if (tt != null)
            {
                tt.IsOpen = false;
            }
        }

        private void OnMainVolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Without a Device, changes are ignored entirely, including the 0 dB guard.
            if (Device == null) return;

            //If volume is raised above 0 dB -> go back to 0 dB
            if (e.NewValue > 0 && e.NewValue - e.OldValue > 0
                && !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Refused raise: the handler is unhooked so resetting the slider to e.OldValue
                // does not re-enter this method, Device.Volume is set to the 0 dB byte, the
                // warning tooltip opens, and no command is sent. E.g. old -1, new 2: the slider
                // returns to -1 while the device holds 0 dB. Decreases, and changes made with Ctrl
                // held, skip this branch.
                PART_MainVolumeSlider.ValueChanged -= OnMainVolumeSlider_ValueChanged;
                this.Device.Volume = VolumeHelper.FromdBToByte(Convert.ToSingle(0));
                PART_MainVolumeSlider.Value = e.OldValue;
                PART_MainVolumeSlider.ValueChanged += OnMainVolumeSlider_ValueChanged;

                ToolTipService.SetIsEnabled(PART_MainVolumeSlider, true);
                var tt = (ToolTip)ToolTipService.GetToolTip(PART_MainVolumeSlider);
                if (tt != null)
                {
                    tt.IsOpen = true;
                }

                return;
            }

            // An accepted change closes any warning tooltip still open from an earlier refused
            // raise.
            ToolTipService.SetIsEnabled(PART_MainVolumeSlider, false);
            var ttc = (ToolTip)ToolTipService.GetToolTip(PART_MainVolumeSlider);
            if (ttc != null)
            {
                ttc.IsOpen = false;
            }

            if (this.VolumeChangedCommand != null)
            {
                // The command carries Device.Volume as the model holds it at this moment, not
                // e.NewValue.
                var args = new CommandArgsVolume { Volume = Device.Volume };
                if (this.VolumeChangedCommand.CanExecute(null))
                {
                    this.VolumeChangedCommand.Execute(args);
                }
            }
        }

        private void OnMainMute_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (sender as ToggleButton != null)
            {
                // Checked maps to 1 and unchecked to 0 (MUTESTATE_FALSE); the On/Off tooltip is
                // rebuilt before the command is sent.
                byte mute = (((sender as ToggleButton).IsChecked == true) ? (byte)1 : (byte)0);

                if (this.PART_MainMute != null && LanguagePack != null)
                {
                    PART_MainMute.ToolTip = CultureManager.GetString(LanguagePack, "100.16")
                        + " "
                        + (PART_MainMute.IsChecked == true ? "On" : "Off");
                }

                if (MuteChangedCommand != null)
                {
                    var args = new CommandArgsMute { Mute = mute };
                    if (this.MuteChangedCommand.CanExecute(null)) this.MuteChangedCommand.Execute(args);
                }
            }
        }
      
    }
}
