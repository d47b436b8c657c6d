/*
 * A templated WPF control that edits one feature with two one-byte settings, an enabled flag and a
 * channel ID, and forwards each edit to its owner. OnApplyTemplate finds the named template parts
 * and hooks the toggle and numeric up-down events. Each handler turns its new value into a single
 * byte at a fixed field offset and passes it to SendFeatureFieldChanged. That method raises
 * DataChanged and then runs FeatureFieldChangedCommand. FeatureDataChanged instead sends both
 * current model values as one block through FeatureDataChangedCommand.
 */
namespace Controls.Feature
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using CommandRequest;

    using Culture;

    using DataInterfaces;

    using DataModels;

    using Link;

    /// <summary>
    /// Interaction logic for FeatureVocalLitePanel
    /// </summary>
    internal class FeatureVocalLitePanel : Control, ILanguage
    {
        #region FeatureVocalLite Dependency Property

        /// <summary>
        /// The feature being edited; its Key tags every outgoing command, and while it is null both
        /// send paths return without raising anything.
        /// </summary>
        public static readonly DependencyProperty FeatureVocalLiteProperty;

        public CFeatureVOCALlite FeatureVocalLite
        {
            get => (CFeatureVOCALlite)GetValue(FeatureVocalLiteProperty);
            set => SetValue(FeatureVocalLiteProperty, value);
        }

        #endregion FeatureVocalLite Dependency Property


        #region Device Dependency Property

        public static readonly DependencyProperty DeviceProperty;

        public CDevice Device
        {
            get => (CDevice)GetValue(DeviceProperty);
            set => SetValue(DeviceProperty, value);
        }

        #endregion Device Dependency Property

        #region Language Controls

        private ILanguagePack languagePack;
        /// <summary>
        /// Assigning a pack refreshes the title strings at once through SetStrings.
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get => languagePack;

            set
            {
                languagePack = value;
                SetStrings();
            }
        }

        /// <summary>
        /// The pack only gates the update: titles get fixed English text, and a null pack leaves
        /// the previous titles unchanged.
        /// </summary>
        private void SetStrings()
        {
            if (LanguagePack is null)
            {
                return;
            }

            VocalLiteEnabledTitle = "Enabling";
            VocalLiteChannelIdTitle = "Channel ID";
        }

        #endregion Language Controls

        #region Interface

        /// <summary>
        /// Raised before any command runs, with null as the first argument and the current feature
        /// as the second.
        /// </summary>
        public event DataChangedEventHandler DataChanged;


        /// <summary>
        /// Receives single-field writes from the toggle and the up-down control.
        /// </summary>
        public RelayCommand<CommandArgsFeatureSetField> FeatureFieldChangedCommand { get; set; }

        /// <summary>
        /// Receives the whole two-byte block built by FeatureDataChanged.
        /// </summary>
        public RelayCommand<CommandArgsFeatureSetData> FeatureDataChangedCommand { get; set; }

        public LinkProtocol LinkProtocol { get; set; }

        #endregion Interface

        /// <summary>
        /// Defaults to an empty string until SetStrings runs with a non-null pack; the private
        /// setter means only the control itself changes it.
        /// </summary>
        public static readonly DependencyProperty VocalLiteEnabledTitleProperty;
        public string VocalLiteEnabledTitle
        {
            get => (string)GetValue(VocalLiteEnabledTitleProperty);
            private set => SetValue(VocalLiteEnabledTitleProperty, value);
        }


        public static readonly DependencyProperty VocalLiteChannelIdTitleProperty;
        public string VocalLiteChannelIdTitle
        {
            get => (string)GetValue(VocalLiteChannelIdTitleProperty);
            private set => SetValue(VocalLiteChannelIdTitleProperty, value);
        }

        #region Offset Constants

        /// <summary>
        /// Byte offsets of each field within the feature's data; FeatureDataChanged lists the
        /// values in the same order, enabled at index 0 and channel at index 1.
        /// </summary>
        private const byte VOCAL_LITE_IS_ENABLED_FIELD_OFFSET = 0x00;
        private const byte VOCAL_LITE_CHANNEL_ID_FIELD_OFFSET = 0x01;



        #endregion Offset Constants

        #region Control Objects

        /// <summary>
        /// Set in OnApplyTemplate, and each stays null if the template lacks a part with that name.
        /// </summary>
        private SwitchToggleButton PART_EnableSwitchToggleButton;
        private NumericUpDown PART_ChannelIdUpDown;
        private Grid PART_VocalLiteParametersGrid;

        #endregion Control Objects


        #region Constructor

        /// <summary>
        /// Initializes a static instance of the <see cref="FeatureVocalLitePanel"/> class.
        /// </summary>
        static FeatureVocalLitePanel()
        {
            // The metadata has no change callbacks, so assigning FeatureVocalLite or Device later
            // does not redraw or resend anything.
            FeatureVocalLiteProperty = DependencyProperty.Register(nameof(FeatureVocalLite), typeof(CFeatureVOCALlite), typeof(FeatureVocalLitePanel), new FrameworkPropertyMetadata());
            DeviceProperty = DependencyProperty.Register(nameof(Device), typeof(CDevice), typeof(FeatureVocalLitePanel), new FrameworkPropertyMetadata());
            VocalLiteEnabledTitleProperty = DependencyProperty.Register(nameof(VocalLiteEnabledTitle), typeof(string), typeof(FeatureVocalLitePanel), new FrameworkPropertyMetadata(string.Empty));
            VocalLiteChannelIdTitleProperty = DependencyProperty.Register(nameof(VocalLiteChannelIdTitle), typeof(string), typeof(FeatureVocalLitePanel), new FrameworkPropertyMetadata(string.Empty));


            // Makes WPF look up the default style keyed by this type, which supplies the template
            // and its PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FeatureVocalLitePanel), new FrameworkPropertyMetadata(typeof(FeatureVocalLitePanel)));
        }


        public FeatureVocalLitePanel() => FeatureVocalLite = null;
        #endregion Constructor


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // find the button, up down and parameters grid controls, and handle events on the button and up down controls
            PART_EnableSwitchToggleButton = Template.FindName("PART_EnableSwitchToggleButton", this) as SwitchToggleButton;
            if (!(PART_EnableSwitchToggleButton is null))
            {
                PART_EnableSwitchToggleButton.Checked += OnOffSwitchToggleButton_CheckedUnchecked;
                PART_EnableSwitchToggleButton.Unchecked += OnOffSwitchToggleButton_CheckedUnchecked;
            }


            PART_ChannelIdUpDown = Template.FindName("PART_ChannelIdUpDown", this) as NumericUpDown;
            if (!(PART_ChannelIdUpDown is null))
            {
                PART_ChannelIdUpDown.ValueChanged += ChannelIdNumericUpDown_ValueChanged;
            }

            PART_VocalLiteParametersGrid = Template.FindName("PART_VocalLiteParametersGrid", this) as Grid;

            // Runs after the parts are resolved so that the grid reference is available.
            DrawControl();
        }

        /// <summary>
        /// Clears the parameters grid when it exists, and adds nothing to it.
        /// </summary>
        private void DrawControl()
        {
            if (PART_VocalLiteParametersGrid is null)
            {
                return;
            }

            PART_VocalLiteParametersGrid.Children.Clear();


            if (FeatureVocalLite is null)
            {

                return;
            }

        }

        #region Change Events

        /// <summary>
        /// Shared by Checked and Unchecked; for example, checking sends [0x01] at offset 0x00, and
        /// unchecking sends [0x00].
        /// </summary>
        private void OnOffSwitchToggleButton_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (!(sender is ToggleButton button))
            {
                return;
            }

            ushort field_SetupOffset = VOCAL_LITE_IS_ENABLED_FIELD_OFFSET;

            List<byte> dataFieldToSend = new List<byte>()
            {
                (byte)(button.IsChecked.Value ? 0x01 : 0x00),
            };

            SendFeatureFieldChanged(field_SetupOffset, dataFieldToSend);

        }

        /// <summary>
        /// The double value is cast to a byte, so any fractional part is dropped: 7.9 is sent as
        /// [7] at offset 0x01.
        /// </summary>
        private void ChannelIdNumericUpDown_ValueChanged(object sender, double value)
        {
            if (!(sender is NumericUpDown numeric))
            {
                return;
            }

            ushort field_SetupOffset = VOCAL_LITE_CHANNEL_ID_FIELD_OFFSET;

            List<byte> dataFieldToSend = new List<byte>()
            {
                (byte)value,
            };

            SendFeatureFieldChanged(field_SetupOffset, dataFieldToSend);
        }


        /// <summary>
        /// Order matters: listeners see DataChanged before the command executes. The command runs
        /// only if it is assigned and CanExecute(null) is true; the built arguments are not passed
        /// to CanExecute.
        /// </summary>
        private void SendFeatureFieldChanged(ushort field_setupOffset, List<byte> dataFieldToSend)
        {
            if (FeatureVocalLite is null  || dataFieldToSend is null)
            {
                return;
            }

            DataChanged?.Invoke(this, new DataChangedEventArgs(null, FeatureVocalLite));

            if (FeatureFieldChangedCommand != null)
            {
                // For a channel value of 5, this gives Offset 1, DataLength 1 and Data {5}, keyed
                // by the feature.
                CommandArgsFeatureSetField command_args = new CommandArgsFeatureSetField()
                {
                    FeatureKey = FeatureVocalLite.Key,

                    Offset = field_setupOffset,

                    DataLength = (ushort)dataFieldToSend.Count,
                    Data = dataFieldToSend.ToArray(),
                };

                if (FeatureFieldChangedCommand.CanExecute(null))
                {
                    FeatureFieldChangedCommand.Execute(command_args);
                }
            }
        }

        /// <summary>
        /// Sends the model's current values rather than the controls' values, as a block with no
        /// offset.
        /// </summary>
        private void FeatureDataChanged()
        {
            if (FeatureVocalLite is null)
            {
                return;
            }

            // Both values go in as single bytes, so the payload is always two bytes long with
            // DataLength 2.
            var dataFieldToSend = new List<byte>
            {
                FeatureVocalLite.IsEnabled,
                FeatureVocalLite.ChannelId,
            };

            if (FeatureVocalLite is null || dataFieldToSend is null)
            {
                return;
            }

            // As with single-field sends, DataChanged fires before the block command is tried.
            DataChanged?.Invoke(this, new DataChangedEventArgs(null, FeatureVocalLite));

            if (FeatureDataChangedCommand != null)
            {
                CommandArgsFeatureSetData command_args = new CommandArgsFeatureSetData()
                {
                    FeatureKey = FeatureVocalLite.Key,

                    DataLength = (ushort)dataFieldToSend.Count,
                    Data = dataFieldToSend.ToArray(),
                };

                if (FeatureDataChangedCommand.CanExecute(null))
                {
                    FeatureDataChangedCommand.Execute(command_args);
                }
            }
        }

        #endregion Change Events




    }
}
