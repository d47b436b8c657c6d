/*
 * Shows one input channel: its index and tag, a sensitivity choice and a digital clip toggle,
 * dimming or hiding parts while the channel is disabled. Assigning InputChannel clones it into
 * prevInputChannel, rebuilds SensitivityCollection from the channel's sensitivity scale and
 * redraws. OnApplyTemplate repeats the rebuild and redraw because the parts found there may not
 * have existed before. A sensitivity selection raises DataChanged with the snapshot as old value,
 * brings the snapshot up to date and sends SensitivityChangedCommand.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Culture;
using Help;
using DataModels;
using CommandRequest;
using DataInterfaces;

namespace Controls
{
    public class InputCluster : Control, ILanguage, INotifyDataChanged
    {
        public static readonly DependencyProperty InputChannelProperty =
            DependencyProperty.Register("InputChannel", typeof(CInputChannel), typeof(InputCluster),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(OnInputChannelChanged)));

        public CInputChannel InputChannel
        {
            get => (CInputChannel)GetValue(InputChannelProperty);
            set => SetValue(InputChannelProperty, value);
        }

        /// <summary>
        /// A null channel leaves prevInputChannel null, and the rebuild and redraw then do nothing.
        /// </summary>
        private static void OnInputChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as InputCluster;
            control.prevInputChannel = (CInputChannel)((d as InputCluster).InputChannel?.Clone());
            control.InitializeSensitivityCollection();
            control.DrawControl();
        }

        /// <summary>
        /// Replaced rather than cleared on each rebuild. Items follow the scale's order, so an
        /// item's position equals its ItemValue.
        /// </summary>
        public static readonly DependencyProperty SensitivityCollectionProperty =
            DependencyProperty.Register("SensitivityCollection", typeof(ObservableCollection<SensitivityItem>), typeof(InputCluster),
                new PropertyMetadata());

        public ObservableCollection<SensitivityItem> SensitivityCollection
        {
            get => (ObservableCollection<SensitivityItem>)GetValue(SensitivityCollectionProperty);
            set => SetValue(SensitivityCollectionProperty, value);
        }

        public RelayRequest<RequestArgsInputChannelDigitalClip, Byte[]> DigitalClipRequest { get; set; }
        /// <summary>
        /// Optional; when null, sensitivity changes are reported only through DataChanged.
        /// </summary>
        public RelayCommand<CommandArgsInputChannelSensitivity> SensitivityChangedCommand { get; set; }

        private ILanguagePack languagePack;
        /// <summary>
        /// Setting a pack refreshes the tooltips of parts that already exist; the sensitivity
        /// tooltip is rebuilt each time it opens and needs no refresh here.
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

        public event DataChangedEventHandler DataChanged;
        public event EventHandler ModifyButtonClicked;

        private CInputChannel prevInputChannel;

        private TextBlock PART_Index;
        private TextBlock PART_Tag;
        private Button PART_ModifyButton;
        private ComboBox PART_Sensitivity;
        private System.Windows.Controls.Primitives.ToggleButton PART_DigitalClip;

        static InputCluster()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InputCluster),
                new FrameworkPropertyMetadata(typeof(InputCluster)));
        }

        public InputCluster() : base()
        {

        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_Index = Template.FindName("PART_Index", this) as TextBlock;
            PART_Tag = Template.FindName("PART_Tag", this) as TextBlock;
            PART_ModifyButton = Template.FindName("PART_ModifyButton", this) as Button;
            if (PART_ModifyButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_ModifyButton, true);
                PART_ModifyButton.Click += (ls, le) => ModifyButtonClicked?.Invoke(this, le);
            }

            PART_Sensitivity = Template.FindName("PART_Sensitivity", this) as ComboBox;
            if (PART_Sensitivity != null)
            {
                ToolTipService.SetShowOnDisabled(PART_Sensitivity, true);
                PART_Sensitivity.SelectionChanged += OnSensitivity_SelectionChanged;
                // The sensitivity tooltip is composed as it opens, so it reflects the current
                // selection.
                PART_Sensitivity.ToolTipOpening += PART_Sensitivity_ToolTipOpening;
            }
            PART_DigitalClip = Template.FindName("PART_DigitalClip", this) as System.Windows.Controls.Primitives.ToggleButton;
            if (PART_DigitalClip != null)
            {
                ToolTipService.SetShowOnDisabled(PART_DigitalClip, true);
                PART_DigitalClip.IsEnabled = true;
            }

            SetToolTips();
            InitializeSensitivityCollection();
            DrawControl();
        }

        private void SetStrings()
        {
            if (LanguagePack == null)
                return;
            SetToolTips();
        }

        /// <summary>
        /// Called from OnApplyTemplate without SetStrings' null check, so LanguagePack may still be
        /// null here.
        /// </summary>
        private void SetToolTips()
        {
            if (PART_DigitalClip != null)
                PART_DigitalClip.ToolTip = CultureManager.GetString(LanguagePack, "100.15");
            if (PART_ModifyButton != null)
                PART_ModifyButton.ToolTip = CultureManager.GetString(LanguagePack, "100.10");
        }

        /// <summary>
        /// Does nothing until a language pack is set, leaving the previous tooltip in place. With a
        /// selection, the localized label is followed by ": " and the selected item's display text,
        /// such as "2V / 0.5V", read from SensitivityCollection at the box's index; otherwise only
        /// the label is shown.
        /// </summary>
        private void PART_Sensitivity_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (sender is ComboBox)
            {
                if (LanguagePack == null)
                    return;

                if (SensitivityCollection == null || (sender as ComboBox).SelectedIndex < 0)
                    (sender as ComboBox).ToolTip = CultureManager.GetString(LanguagePack, "100.14");
                else
                    (sender as ComboBox).ToolTip = CultureManager.GetString(LanguagePack, "100.14") + ": " + SensitivityCollection[((sender as ComboBox).SelectedIndex)].ItemDisplay;
            }
        }

        /// <summary>
        /// Needs both the sensitivity box and a channel; a null scale gives an empty collection.
        /// Each entry takes its position in the scale as a Byte value.
        /// </summary>
        private void InitializeSensitivityCollection()
        {
            if (PART_Sensitivity == null || InputChannel == null)
                return;

            SensitivityCollection = new ObservableCollection<SensitivityItem>();
            for (Int32 i = 0; InputChannel.SensitivityScale != null && i < InputChannel.SensitivityScale.Length; i++)
                SensitivityCollection.Add(new SensitivityItem((Byte)i, InputChannel.SensitivityScale[i], InputChannel.SensitivityFactor));
        }

        /// <summary>
        /// Visibility.Hidden keeps each part's layout space, so nothing shifts when parts hide.
        /// Sensitivity shows only for an enabled channel with a non-empty scale, and the clip
        /// toggle only for an enabled channel with DigitalClipEnabled nonzero. Index and tag drop
        /// to half opacity while IsEnabled is 0.
        /// </summary>
        private void DrawControl()
        {
            if (InputChannel != null)
            {
                if (PART_Sensitivity != null)
                {
                    if (InputChannel.SensitivityScale == null)
                        PART_Sensitivity.Visibility = Visibility.Hidden;
                    else if (InputChannel.SensitivityScale.Length == 0)
                        PART_Sensitivity.Visibility = Visibility.Hidden;
                    else if (InputChannel.IsEnabled == 0)
                        PART_Sensitivity.Visibility = Visibility.Hidden;
                    else
                        PART_Sensitivity.Visibility = Visibility.Visible;
                }

                if (PART_DigitalClip != null)
                {
                    if (InputChannel.DigitalClipEnabled == 0)
                        PART_DigitalClip.Visibility = Visibility.Hidden;
                    else if (InputChannel.IsEnabled == 0)
                        PART_DigitalClip.Visibility = Visibility.Hidden;
                    else
                        PART_DigitalClip.Visibility = Visibility.Visible;
                }

                if (PART_Index != null)
                {
                    if (InputChannel.IsEnabled == 0)
                        PART_Index.Opacity = 0.5;
                    else
                        PART_Index.Opacity = 1.0;
                }
                if (PART_Tag != null)
                {
                    if (InputChannel.IsEnabled == 0)
                        PART_Tag.Opacity = 0.5;
                    else
                        PART_Tag.Opacity = 1.0;
                }
            }
        }

        /// <summary>
        /// Expects InputChannel and its snapshot to be set. The new value is read from
        /// InputChannel.Sensitivity, not from the selected item. prevInputChannel still holds the
        /// old value when the event is raised and is updated right after, so the next event's old
        /// value is this one's new value.
        /// </summary>
        private void OnSensitivity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataChanged?.Invoke(this, new DataChangedEventArgs(prevInputChannel, InputChannel));
            prevInputChannel.Sensitivity = InputChannel.Sensitivity;

            if (SensitivityChangedCommand != null)
            {
                // Carries the channel's SourceRef and Key along with the value. The command runs
                // only if CanExecute, asked with null, allows it.
                var commandArgs = new CommandArgsInputChannelSensitivity()
                {
                    SourceRef = InputChannel.SourceRef,
                    InputChannelRef = InputChannel.Key,
                    Sensitivity = InputChannel.Sensitivity
                };
                if (SensitivityChangedCommand.CanExecute(null))
                    SensitivityChangedCommand.Execute(commandArgs);
            }
        }
    }

    /// <summary>
    /// One selectable sensitivity: ItemValue is its position in the channel's scale, and
    /// ItemDisplay is the text shown for it.
    /// </summary>
    public class SensitivityItem
    {
        public Byte ItemValue { get; set; }
        public String ItemDisplay { get; set; }

        /// <summary>
        /// Values are rounded to one decimal and formatted with the current culture. A value of 2
        /// with factor 0.25 gives "2V / 0.5V"; with factor 0 the text is only "2V".
        /// </summary>
        public SensitivityItem(Byte index, Single value, Single factor)
        {
            ItemValue = index;
            ItemDisplay = Math.Round((Double)value, 1).ToString() + "V" +
                (factor != 0.0f ? " / " + Math.Round((Double)(value * factor), 1).ToString() + "V" : String.Empty);
        }
    }
}
