/*
 * Edits one input channel's name (Tag) and enabled flag through a templated text box and switch,
 * and writes the differences back in ApplyChanges. Each change is written into the channel object
 * and then passed to an optional relay command, followed by a fixed sleep. When InputChannel is
 * assigned, a clone of it is kept as the earlier state, so DataChanged can report the earlier and
 * the current channel together. The switch controls whether the name box is read-only and whether
 * the channel-type info border is shown, and a typed name is accepted only while the switch is on.
 * The info text is worked out once, in OnApplyTemplate, from the channel that is set at that
 * moment.
 */
using CommandRequest;
using Culture;
using DataInterfaces;
using DataModels;
using Extensions;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Controls
{
    class InputSettingsPanel : SettingsPanelBase, ILanguage, INotifyDataChanged
    {
        public static readonly DependencyProperty InputChannelProperty = DependencyProperty.Register("InputChannel", typeof(CInputChannel), typeof(InputSettingsPanel), 
            new FrameworkPropertyMetadata(new PropertyChangedCallback(OnInputChannelChanged)));
        public CInputChannel InputChannel
        {
            get { return (CInputChannel)GetValue(InputChannelProperty); }
            set { SetValue(InputChannelProperty, value); }
        }

        /// <summary>
        /// Runs on every assignment of InputChannel; the clone stored here is what DataChanged
        /// later reports as the earlier state.
        /// </summary>
        static void OnInputChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as InputSettingsPanel).prevInputChannel = ((d as InputSettingsPanel).InputChannel.Clone() as CInputChannel);
        }

        public static readonly DependencyProperty TitleNameProperty = DependencyProperty.Register("TitleName", typeof(string), typeof(InputSettingsPanel),
            new FrameworkPropertyMetadata());
        public string TitleName
        {
            get { return (string)GetValue(TitleNameProperty); }
            private set { SetValue(TitleNameProperty, value); }
        }

        /// <summary>
        /// Although the name suggests a flag, this is label text from the language pack, like
        /// TitleName and TitleInfo.
        /// </summary>
        public static readonly DependencyProperty TitleIsEnabledProperty = DependencyProperty.Register("TitleIsEnabled", typeof(string), typeof(InputSettingsPanel),
            new FrameworkPropertyMetadata());
        public string TitleIsEnabled
        {
            get { return (string)GetValue(TitleIsEnabledProperty); }
            private set { SetValue(TitleIsEnabledProperty, value); }
        }

        public static readonly DependencyProperty TitleInfoProperty = DependencyProperty.Register("TitleInfo", typeof(string), typeof(InputSettingsPanel),
            new FrameworkPropertyMetadata());
        public string TitleInfo
        {
            get { return (string)GetValue(TitleInfoProperty); }
            private set { SetValue(TitleInfoProperty, value); }
        }

        ILanguagePack languagePack = null;
        public ILanguagePack LanguagePack
        {
            get { return this.languagePack; }
            set
            {
                this.languagePack = value;
                SetStrings();
            }
        }

        /// <summary>
        /// Both commands are optional; when one is null, ApplyChanges still updates the channel
        /// object and still sets the matching changed flag.
        /// </summary>
        public RelayCommand<CommandArgsInputChannelTag> TagChangedCommand { get; set; }
        public RelayCommand<CommandArgsInputChannelIsEnabled> IsEnabledChangedCommand { get; set; }
        public event DataChangedEventHandler DataChanged;

        /// <summary>
        /// Both flags are reset at the start of each ApplyChanges, so they describe only the most
        /// recent call.
        /// </summary>
        public bool IsNameChanged { get; private set; }
        public bool IsEnableChanged { get; private set; }

        CInputChannel prevInputChannel = null;

        TextBox PART_InputName = null;
        SwitchToggleButton PART_IsEnabledToggleButton = null;
        Border PART_InfoContent = null;
        TextBlock PART_InfoText = null;

        static InputSettingsPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InputSettingsPanel), new FrameworkPropertyMetadata(typeof(InputSettingsPanel)));
        }

        public InputSettingsPanel()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_InputName = Template.FindName("PART_InputName", this) as TextBox;

            PART_IsEnabledToggleButton = Template.FindName("PART_IsEnabledToggleButton", this) as SwitchToggleButton;
            if (PART_IsEnabledToggleButton != null)
            {
                PART_IsEnabledToggleButton.Checked += ToggleButtonChecked;
                PART_IsEnabledToggleButton.Unchecked += ToggleButtonUnchecked;

                // If the switch is indeterminate (IsChecked null), the else branch runs and the
                // name stays editable.
                if (PART_IsEnabledToggleButton.IsChecked == false)
                {
                    PART_InputName.IsReadOnly = true;
                }
                else
                {
                    PART_InputName.IsReadOnly = false;
                }
            }

            PART_InfoContent = Template.FindName("PART_InfoContent", this) as Border;
            PART_InfoText = Template.FindName("PART_InfoText", this) as TextBlock;
            if (PART_InfoText != null)
            {
                // Computed once here; assigning a different InputChannel later does not refresh
                // this text.
                PART_InfoText.Text = ReadChannelInfo();
            }

            SetLayout();
      }

        void ToggleButtonChecked(object sender, RoutedEventArgs e)
        {
            // Each handler checks the switch state again before it changes read-only and the
            // layout.
            if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked == true)
            {
                PART_InputName.IsReadOnly = false;
                SetLayout();
            }
        }

        void ToggleButtonUnchecked(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked == false)
            {
                PART_InputName.IsReadOnly = true;
                SetLayout();
            }
        }

        void SetLayout()
        {
            if (PART_InfoContent != null && PART_InfoText != null && PART_IsEnabledToggleButton != null)
            {
                // The border is shown only when the switch is on and there is info text; for
                // example, a channel of type Unknown gives empty text, so the border stays
                // collapsed even when the switch is on.
                PART_InfoContent.Visibility = PART_IsEnabledToggleButton.IsChecked == true && PART_InfoText.Text != String.Empty ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public override void ApplyChanges()
        {
            IsNameChanged = false;
            // Uses an ordinal string comparison, so a change that only alters letter case still
            // counts as a change.
            if (InputChannel.Tag != PART_InputName.Text)
            {
                // While the switch is not on, an edited name is discarded and IsNameChanged stays
                // false.
                if (PART_IsEnabledToggleButton.IsChecked == true)
                {
                    InputChannel.Tag = PART_InputName.Text;

                    if (TagChangedCommand != null)
                    {
                        // TagLength is copied from the channel as it is and is not recomputed from
                        // the new Tag.
                        CommandArgsInputChannelTag commandArgs = new CommandArgsInputChannelTag
                        {
                            SourceRef = InputChannel.SourceRef,
                            InputChannelRef = InputChannel.Key,
                            TagLength = InputChannel.TagLength,
                            Tag = InputChannel.Tag
                        };

                        // CanExecute is asked with null, not with the command args that are passed
                        // to Execute.
                        if (TagChangedCommand.CanExecute(null))
                        {
                            TagChangedCommand.Execute(commandArgs);
                            // Blocks the calling thread for MainWindow.WAIT_DELAY_COMMAND_INMS
                            // milliseconds, cast to int; it runs only when the command executed.
                            Thread.Sleep((int)bitComposer.MainWindow.WAIT_DELAY_COMMAND_INMS);
                        }
                    }
                    IsNameChanged = true;
                }
            }

            IsEnableChanged = false;
            // Any non-zero byte counts as enabled: with IsEnabled 2 and the switch on, nothing
            // changes, but with 2 and the switch off the value becomes 0. An indeterminate switch
            // matches neither case.
            if (InputChannel.IsEnabled == 0 && PART_IsEnabledToggleButton.IsChecked == true ||
                InputChannel.IsEnabled != 0 && PART_IsEnabledToggleButton.IsChecked == false)
            {
                // Only 1 or 0 is ever written back, whatever non-zero value the channel held
                // before.
                InputChannel.IsEnabled = (byte)(PART_IsEnabledToggleButton.IsChecked == true ? 1 : 0);

                if (IsEnabledChangedCommand != null)
                {
                    CommandArgsInputChannelIsEnabled commandArgs = new CommandArgsInputChannelIsEnabled
                    {
                        SourceRef = InputChannel.SourceRef,
                        InputChannelRef = InputChannel.Key,
                        IsEnabled = InputChannel.IsEnabled,
                    };

                    if (IsEnabledChangedCommand.CanExecute(null))
                    {
                        IsEnabledChangedCommand.Execute(commandArgs);
                        Thread.Sleep((int)bitComposer.MainWindow.WAIT_DELAY_COMMAND_INMS);
                    }
                }
                IsEnableChanged = true;
            }

            // A single event is raised even when both values changed. prevInputChannel is not
            // renewed here, so a later ApplyChanges still reports against the clone taken at the
            // last InputChannel assignment.
            if (IsNameChanged || IsEnableChanged)
            {
                DataChanged?.Invoke(this, new DataChangedEventArgs(this.prevInputChannel, this.InputChannel));
            }
        }

        void SetStrings()
        {
            if (LanguagePack == null) return;

            TitleName = CultureManager.GetString(LanguagePack, "6.2.1");
            TitleIsEnabled = CultureManager.GetString(LanguagePack, "6.2.2");
            TitleInfo = CultureManager.GetString(LanguagePack, "10.2.9");
        }

        /// <summary>
        /// Returns an empty string when there is no channel, when the type value is not a defined
        /// enum member, or when it is Unknown. Otherwise it returns the localized "10.2.10" label,
        /// then ": ", then the enum member name, which is not translated.
        /// </summary>
        string ReadChannelInfo()
        {
            string channelTypeName = string.Empty;
            if (InputChannel != null)
            {
                InputChannelType channelType = InputChannel.GetInputChannelType();
                // Guards against numeric values that have no named member, for which Enum.GetName
                // would return null.
                if (Enum.IsDefined(typeof(InputChannelType), channelType))
                {
                    channelTypeName = Enum.GetName(typeof(InputChannelType), channelType);
                    if (channelTypeName == InputChannelType.Unknown.ToString())
                    {
                        channelTypeName = string.Empty;
                    }
                }
                if (channelTypeName != string.Empty)
                {
                    channelTypeName = CultureManager.GetString(LanguagePack, "10.2.10") + ": " + channelTypeName;
                }
            }

            return channelTypeName;
        }
    }
}
