using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DataModels;
using Culture;
using DataInterfaces;
using CommandRequest;
using System.Collections.Generic;

namespace Controls
{
    //--------------------
    // class MixerCluster
    //--------------------
    public class MixerCluster : Control, ILanguage, INotifyDataChanged
    {
        //--------------------
        // Define bindable properties
        //--------------------
        public static readonly DependencyProperty OutputChannelProperty =
            DependencyProperty.Register("OutputChannel", typeof(COutputChannel), typeof(MixerCluster),
            new FrameworkPropertyMetadata(OnOutputChannelChanged));
        public static readonly DependencyProperty MixerProperty =
            DependencyProperty.Register("Mixer", typeof(CMixer), typeof(MixerCluster),
            new FrameworkPropertyMetadata(OnMixerChanged));
        public static readonly DependencyProperty InputChannelsProperty =
            DependencyProperty.Register("InputChannels", typeof(CInputChannel[]), typeof(MixerCluster),
            new FrameworkPropertyMetadata(OnInputChannelsChanged));
        /// <summary>
        /// Paint has no callback and a protected setter. It is derived from OutputChannel.Paint
        /// whenever the channel changes.
        /// </summary>
        public static readonly DependencyProperty PaintProperty =
            DependencyProperty.Register("Paint", typeof(Brush), typeof(MixerCluster));
        /// <summary>
        /// DataChanged is raised once per edited send, carrying the previous snapshot and the live
        /// mixer.
        /// </summary>
        public event DataChangedEventHandler? DataChanged;

        //--------------------
        // Declare internals
        //--------------------
        CMixer prevMixer = null!;
        private ILanguagePack languagePack;

        //--------------------
        // Declare GUI childs
        //--------------------
        private StackPanel ContentPanel = null!;

        /// <summary>
        /// This holds the last editor that gained focus or changed value.
        /// </summary>
        private NumericUpDownMixer activeNumericUpDownMixer = null!;

        //--------------------
        // Declare GUI parent
        //--------------------
        protected Border PART_OuterBorder = null!;

        /// <summary>
        /// isEnterKeyPressed is set by Return and consumed by the next editor value change.
        /// isMouseWheelRotated is set by any wheel turn and consumed by the next Return.
        /// </summary>
        private bool isEnterKeyPressed = false;
        private bool isMouseWheelRotated = false;

        //--------------------
        // OutputChannel: COutputChannel
        //--------------------
        public COutputChannel OutputChannel
        {
            get => (COutputChannel)GetValue(OutputChannelProperty);
            set => SetValue(OutputChannelProperty, value);
        }
        //--------------------
        // Call back: OnOutputChannelChanged
        //--------------------
        private static void OnOutputChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MixerCluster control = d as MixerCluster;

            control!.DrawControl();
            // The shared brush follows the new channel's paint, so it is recomputed on every
            // channel change.
            if (control.OutputChannel != null)
                control.Paint = PaintHelper.PaintToSolidBrush(control.OutputChannel.Paint);
        }

        //--------------------
        // Mixer: CMixer
        //--------------------
        public CMixer Mixer
        {
            get => (CMixer)GetValue(MixerProperty);
            set => SetValue(MixerProperty, value);
        }
        //--------------------
        // Call back: OnMixerChanged
        //--------------------
        private static void OnMixerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A Clone of the new mixer is kept in prevMixer as the previous state reported by
            // DataChanged. It becomes null when Mixer is null.
            MixerCluster control = d as MixerCluster;
            (d as MixerCluster)!.prevMixer = (CMixer)((d as MixerCluster)!.Mixer?.Clone() ?? null)!;
            control!.DrawControl();
        }

        //--------------------
        // InputChannels: CInputChannel[]
        //--------------------
        public CInputChannel[] InputChannels
        {
            get => (CInputChannel[])GetValue(InputChannelsProperty);
            // XAML and bindings call SetValue directly and skip this setter. Only assignment from
            // code therefore adds this extra draw on top of the callback.
            set { SetValue(InputChannelsProperty, value); DrawControl(); }
        }
        //--------------------
        // Call back: OnInputChannelsChanged
        //--------------------
        private static void OnInputChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MixerCluster)!.DrawControl();
        }

        //--------------------
        // Paint: Brush
        //--------------------
        public Brush Paint
        {
            get => (Brush)GetValue(PaintProperty);
            // Only this class and subclasses set the brush, and they derive it from the output
            // channel.
            protected set => SetValue(PaintProperty, value);
        }

        //--------------------
        // Class commands
        //--------------------
        public RelayCommand<CommandArgsMixerSends> ValueChangedCommand { get; set; } = null!;


        //--------------------
        // ILanguagePack: LanguagePack
        //--------------------
        public ILanguagePack LanguagePack
        {
            get => languagePack;
            set => languagePack = value;
        }

        //--------------------
        // Class constructors
        //--------------------
        static MixerCluster()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MixerCluster), new FrameworkPropertyMetadata(typeof(MixerCluster)));
        }

        //--------------------
        // Default class constructor
        //--------------------
        public MixerCluster() : base()
        {
            // These assignments equal the default null, so no change callback fires. As local
            // values, they take precedence over style setters until replaced by a binding or code.
            OutputChannel = null;
            Mixer = null;
        }

        //--------------------
        // Function triggered after complete XAML initialization
        //--------------------
        public override void OnApplyTemplate()
        {
            // Linked to parent GUI
            PART_OuterBorder = Template.FindName("PART_OuterBorder", this) as Border;

            // Linked to child GUI
            ContentPanel = Template.FindName("PART_ContentPanel", this) as StackPanel;

            // Subscriptions
            PreviewKeyDown += OnPreviewKeyDown;
            PreviewMouseWheel += OnPreviewMouseWheelRotated;

            // Handling Security Focus
            //
            // Detect the loss of the mouse focus on the parent mixer cluster (UserControl) due on "return key pressed" event
            PreviewLostKeyboardFocus += OnMixerClusterLostFocus;

            // Call the default function
            base.OnApplyTemplate();

            // Call the event callback
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Drawing is deferred to ContextIdle so it runs after higher-priority pending
                // dispatcher work queued during template application.
                DrawControl();
            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null!);
        }

        //-------------------- SECURITY FOCUS HANDLING
        // Detect the loss of the mouse focus on the parent mixer cluster (UserControl) due on "return key pressed" event
        private void OnMixerClusterLostFocus(object sender, RoutedEventArgs e)
        {
            // The following detect the loss of the direct event focus
            // This is an additional extra security as a preview event might already have triggered
            if (e.OriginalSource is NumericUpDownMixer)
            {
                // Get the original wrapped element and call its event focus callback directly
                // This is the process that will apply the required changes if a pending open wrapped edit is opened
                activeNumericUpDownMixer = e.OriginalSource as NumericUpDownMixer;
                LeaveFocus(activeNumericUpDownMixer!);
            }

        }

        //-------------------- SHORTCUT HANDLING
        // Detect any shortcut on keydown
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // If the enter key is pressed:
            if (e.Key == Key.Return)
            {
                // If the mouse wheel is rotated
                if (isMouseWheelRotated)
                {
                    // Clear the flag and do nothing
                    isMouseWheelRotated = false;
                }
                // If the mouse wheel is not rotated
                else
                {
                    // Then set it to true to notice the enter key is pressed
                    isEnterKeyPressed = true;
                }

                // Event focus hack, only needed on numeric up/down mixer elements (no implementation for control level)
                // 
                // The following detect the keydown enter has been pressed
                if (e.OriginalSource is NumericUpDownMixer)
                {
                    // Get the original wrapped control and call its event focus callback directly
                    // This is the process that will apply the required changes if a pending open wrapped edit is opened
                    activeNumericUpDownMixer = e.OriginalSource as NumericUpDownMixer;
                    LeaveFocus(activeNumericUpDownMixer!);
                }
            }
        }
        // If the mouse wheel is rotated on the control
        private void OnPreviewMouseWheelRotated(object sender, MouseWheelEventArgs e)
        {
            // The flag is only recorded here. It is cleared solely by the next Return.
            if (isMouseWheelRotated == false)
            {
                isMouseWheelRotated = true;
            }
        }

        //--------------------
        // Function to refresh the sliders
        //--------------------
        public void RefreshSliders()
        {
            // The method does nothing before the template or the mixer is available.
            if ((ContentPanel == null) || (Mixer == null))
                return;

            //Update each numeric up down mixer associated to the sliders visible
            //With the new mixer value
            foreach (var slider in ContentPanel.Children.OfType<NumericUpDownMixer>())
            {
                // Each editor's Tag is the send index assigned in DrawControl.
                sbyte send = Mixer.Sends[(int)slider.Tag];
                slider.InvertPhase = send < 0;
                slider.Value = Math.Abs(send);
            }
        }

        //--------------------
        // Function to draw the control
        //--------------------
        protected virtual void DrawControl()
        {
            //
            // List of mixer input channels where Tag = input channel id
            //

            if (ContentPanel != null)
            {
                // Old editors are removed on every draw, and new ones are built with fresh handler
                // subscriptions.
                ContentPanel.Children.Clear();

                if ((OutputChannel != null) && (Mixer != null) && (InputChannels != null))
                {
                    // One editor is built per send. InputChannels is indexed with the same i, so
                    // it must be at least as long as Sends.
                    for (int i = 0; i < Mixer.Sends.Length; i++)
                    {
                        // The editor shows a magnitude from 0 to 100, and the sign is carried by
                        // InvertPhase. For example, a send of -40 shows 40 with InvertPhase true.
                        NumericUpDownMixer mixerQuickAccess = new NumericUpDownMixer
                        {
                            Tag = i,
                            Minimum = 0,
                            Maximum = 100,
                            Step = 1,
                            DecimalPlaces = 0,
                            MaxLength = 3,
                            IsReadOnly = false,
                            Height = 26,
                            Width = 86,
                            HorizontalContentAlignment = HorizontalAlignment.Center, // Align the text horizontally (OK)
                            Margin = new Thickness(6, 8, 6, 8),
                            Padding = new Thickness(0),
                            Foreground = (Brush)FindResource("Qualenia.LightGray.Foreground"),
                            Background = (Brush)FindResource("Qualenia.Main.Background"),
                            BorderBrush = (Brush)PaintHelper.PaintToSolidBrush(OutputChannel.Paint),
                            BorderThickness = new Thickness(0),
                            Style = (Style)TryFindResource("Qualenia.NumericUpDownMixerStyle"),
                            Value = Math.Abs(Mixer.Sends[i]),
                            InvertPhase = (Mixer.Sends[i] < 0 ? true : false)
                        };

                        // A non-zero send is tinted with the channel paint at alpha 128 to mark it
                        // as active.
                        if (Math.Abs(mixerQuickAccess.Value) > 0)
                            mixerQuickAccess.Background = (Brush)PaintHelper.PaintToSolidBrush_Alpha(OutputChannel.Paint, 128);

                        //If the input channel has been disabled
                        if (InputChannels[i].IsEnabled == CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED)
                            mixerQuickAccess.Visibility = Visibility.Hidden;
                        //Else if the output channel is disabled or the input channel has been disabled
                        else if ((OutputChannel.IsEnabled == 0) || (InputChannels[i].IsEnabled == CInputChannel.INPUTCHANNEL_DISABLED))
                            mixerQuickAccess.Visibility = Visibility.Collapsed;
                        else
                            mixerQuickAccess.Visibility = Visibility.Visible;

                        // Subscriptions
                        mixerQuickAccess.ValueChanged += Child_ValueChanged;
                        mixerQuickAccess.GotFocus += Child_GotFocus;
                        mixerQuickAccess.LostFocus += Child_LostFocus;

                        // Add new child
                        ContentPanel.Children.Add(mixerQuickAccess);
                    }
                }
            }
        }

        //--------------------
        // Function to handle data loss of focus
        //--------------------
        private void Child_LostFocus(object sender, RoutedEventArgs e)
        {
            // Check if it's the right control
            if (!(sender is NumericUpDownMixer))
                return;

            // Set the active numeric up down mixer
            activeNumericUpDownMixer = sender as NumericUpDownMixer;
            LeaveFocus(activeNumericUpDownMixer!);
        }

        //--------------------
        // Function to handle data gotten mouse focus
        //--------------------
        private void Child_GotFocus(object sender, RoutedEventArgs e)
        {
            // Check if it's the right control
            if (!(sender is NumericUpDownMixer))
                return;

            // Set the active numeric up down mixer
            activeNumericUpDownMixer = sender as NumericUpDownMixer;
            EnterFocus(activeNumericUpDownMixer!);
        }

        //--------------------
        // Function triggered when a child value is changed
        //--------------------
        private void Child_ValueChanged(object sender, double value)
        {
            // Check if it's the right control
            if (!(sender is NumericUpDownMixer))
                return;

            // Set the active numeric up down mixer
            activeNumericUpDownMixer = sender as NumericUpDownMixer;

            // If the enter key is pressed:
            if (isEnterKeyPressed)
            {
                // The Return flag is consumed by this change, so later changes are not treated as
                // Enter commits.
                LeaveFocus(activeNumericUpDownMixer!);
                isEnterKeyPressed = false;
            }
            // If the mouse wheel is rotated
            else
            {
                EnterFocus(activeNumericUpDownMixer!);
            }

            // Set the related data
            int tag = (int)activeNumericUpDownMixer!.Tag;

            // Safety, bug if out of range
            if (tag >= Mixer!.Sends.Length)
                return;

            // The signed value is stored back, so 40 with inverted phase becomes -40. The 0..100
            // range keeps it within -100..100, which fits sbyte.
            if (activeNumericUpDownMixer!.InvertPhase)
                Mixer.Sends[tag] = (sbyte)(activeNumericUpDownMixer.Value * -1);
            else
                Mixer.Sends[tag] = (sbyte)activeNumericUpDownMixer.Value;

            // The same tint rule as in DrawControl is applied: non-zero is tinted, and zero
            // reverts to the main background.
            if (Math.Abs(activeNumericUpDownMixer.Value) > 0 && OutputChannel != null)
                activeNumericUpDownMixer.Background = (Brush)PaintHelper.PaintToSolidBrush_Alpha(OutputChannel.Paint, 128);
            else
                activeNumericUpDownMixer.Background = (Brush)FindResource("Qualenia.Main.Background");

            // Reset the data
            DataChanged?.Invoke(this, new DataChangedEventArgs(prevMixer!, Mixer));
            // DataChanged receives prevMixer before this update. Only this send is then copied
            // into it, so the next event reports this value as the previous one.
            prevMixer!.Sends[tag] = Mixer.Sends[tag];

            // Add commands for remote library
            if (ValueChangedCommand != null)
            {
                // Each command carries a single send. Its channel number is the send index plus
                // one, so index 0 is sent as 1.
                CommandArgsMixerSends command = new CommandArgsMixerSends
                {
                    SourceRef = Mixer.SourceRef,
                    Sends = new Link.LinkProtocol.MixerSend[1]
                    {
                        new Link.LinkProtocol.MixerSend((byte)(tag + 1), Mixer.OutputChannelRef, Mixer.Sends[tag])
                    }
                };

                // A null parameter is passed to CanExecute, not the command object.
                if (ValueChangedCommand.CanExecute(null))
                    ValueChangedCommand.Execute(command);
            }
        }

        //--------------------
        // Function to leave the element out of the control, hook for future use if needed
        //--------------------
        private void LeaveFocus(NumericUpDownMixer activeNumericUpDownMixer)
        {
        }

        //--------------------
        // Function to enter the element out of the control, hook for future use if needed
        //--------------------
        private void EnterFocus(NumericUpDownMixer activeNumericUpDownMixer)
        {
        }

    }
}
