/*
 * Shows and edits one output channel's delay as a time and a correction, both in milliseconds,
 * while the bound CDelay stores them in samples. Dependency property callbacks for the rate, zone,
 * channels, delay and link mode rebuild the filtered channel list, the visibility, the correction
 * limits and the shown values; OnApplyTemplate repeats this once the template parts exist, since
 * every step skips absent parts. Edits in the two numeric boxes are turned into samples, written
 * into the CDelay, announced through DataChanged and the link event, and sent through the two
 * relay commands. The isDataUpdating flag keeps the panel's own writes from re-entering these
 * handlers.
 */
using Culture;
using DataModels;
using DataInterfaces;
using CommandRequest;

namespace Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Extensions;
    using Help;

    /// <summary>
    /// The static constructor points the default style key at this type, so the control takes its
    /// template from the theme style for DelayPanel.
    /// </summary>
    public class DelayPanel : Control, ILanguage, INotifyDataChanged
    {
        #region PROPERTIES

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(String), typeof(DelayPanel), new FrameworkPropertyMetadata(String.Empty));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            private set => SetValue(TitleProperty, value);
        }

        #region SAMPLING FREQUENCY

        /// <summary>
        /// Holds the device rate code, not Hz; every conversion passes it through
        /// CDevice.GetSamplingFrequencyHz and uses ms = samples / Hz * 1000, so 480 samples at
        /// 48000 Hz show as 10 ms.
        /// </summary>
        public static readonly DependencyProperty SamplingFrequencyProperty = DependencyProperty.Register("SamplingFrequency", typeof(byte), typeof(DelayPanel), new FrameworkPropertyMetadata(OnSamplingFrequencyChanged));

        public byte SamplingFrequency
        {
            get => (byte)GetValue(SamplingFrequencyProperty);
            set => SetValue(SamplingFrequencyProperty, value);
        }

        private static void OnSamplingFrequencyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DelayPanel delayPanel = d as DelayPanel;
            // A new rate changes the step size, the correction limits and the milliseconds shown
            // for unchanged sample counts, so all are refreshed, the limits before the values.
            delayPanel.SetTimeTextCorrectionTextStep();
            delayPanel.SetCorrectionTextLimit();
            delayPanel.UpdateTimeText();
            delayPanel.UpdateCorrectionText();
        }

        #endregion SAMPLING FREQUENCY

        #region ZONE

        public static readonly DependencyProperty ZoneProperty = DependencyProperty.Register("Zone", typeof(CZone), typeof(DelayPanel), new FrameworkPropertyMetadata(OnZoneChanged));

        /// <summary>
        /// CZone.
        /// </summary>
        public CZone Zone
        {
            get => (CZone)GetValue(ZoneProperty);
            set => SetValue(ZoneProperty, value);
        }

        private static void OnZoneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DelayPanel delayPanel = d as DelayPanel;

            // The filtered list is rebuilt only for a non-null zone; a null zone keeps the
            // previous list, and the rebuild itself also waits for OutputChannels.
            if (delayPanel.Zone != null)
            {
                delayPanel.CreateOutputChannelsFilteredList();
            }

            delayPanel.DrawControl();
        }

        #endregion ZONE

        #region DELAY

        public static readonly DependencyProperty DelayProperty = DependencyProperty.Register("Delay", typeof(CDelay), typeof(DelayPanel), new FrameworkPropertyMetadata(OnDelayChanged));

        /// <summary>
        /// Snapshot of the delay before the latest edit, passed as the old value in DataChanged. It
        /// is a clone, so edits to Delay leave it alone until the edit handlers copy the changed
        /// field into it after raising the event.
        /// </summary>
        private CDelay prevDelay;

        /// <summary>
        /// CDelay.
        /// </summary>
        public CDelay Delay
        {
            get => (CDelay)GetValue(DelayProperty);
            set
            {
                // The flag is raised around SetValue so the work done by OnDelayChanged counts as
                // the panel's own writes and not as user edits.
                isDataUpdating = true;

                SetValue(DelayProperty, value);

                isDataUpdating = false;
            }
        }

        private static void OnDelayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DelayPanel delayPanel = d as DelayPanel;

            // Moves the PropertyChanged subscription from the old model to the new one, here
            // rather than in the wrapper, so WPF bindings and direct SetValue calls get it too.
            if (e.OldValue != null)
            {
                ((CDelay)e.OldValue).PropertyChanged -= delayPanel.OnDataModePropertyChanged;
            }

            if (e.NewValue != null)
            {
                ((CDelay)e.NewValue).PropertyChanged += delayPanel.OnDataModePropertyChanged;
            }

            // A null delay keeps the earlier snapshot; otherwise the fresh clone becomes the
            // baseline for the next DataChanged.
            if (delayPanel.Delay != null)
            {
                delayPanel.prevDelay = (CDelay)delayPanel.Delay.Clone();
            }
            delayPanel.DrawControl();
            delayPanel.UpdateTimeText();
            delayPanel.UpdateCorrectionText();
        }

        #endregion DELAY

        #region DELAYS

        /// <summary>
        /// Delays of all channels, read only in linked mode, where SetCorrectionTextLimit indexes
        /// them by output channel key minus one.
        /// </summary>
        public static readonly DependencyProperty DelaysProperty = DependencyProperty.Register("Delays", typeof(CDelay[]), typeof(DelayPanel));

        public CDelay[] Delays
        {
            get => (CDelay[])GetValue(DelaysProperty);
            set => SetValue(DelaysProperty, value);
        }

        #endregion DELAYS

        #region OUTOUT CHANNEL

        public static readonly DependencyProperty OutputChannelProperty = DependencyProperty.Register("OutputChannel", typeof(COutputChannel), typeof(DelayPanel), new FrameworkPropertyMetadata(OnOutputChannelChanged));

        /// <summary>
        /// COutputChannel.
        /// </summary>
        public COutputChannel OutputChannel
        {
            get => (COutputChannel)GetValue(OutputChannelProperty);
            set
            {
                isDataUpdating = true;

                SetValue(OutputChannelProperty, value);

                isDataUpdating = false;
            }
        }

        private static void OnOutputChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DelayPanel delayPanel = d as DelayPanel;

            // Same subscription move as Delay, for bindings and direct SetValue calls as well.
            if (e.OldValue != null)
            {
                ((COutputChannel)e.OldValue).PropertyChanged -= delayPanel.OnDataModePropertyChanged;
            }

            if (e.NewValue != null)
            {
                ((COutputChannel)e.NewValue).PropertyChanged += delayPanel.OnDataModePropertyChanged;
            }
            delayPanel.DrawControl();
            delayPanel.UpdateTimeText();
            delayPanel.UpdateCorrectionText();
        }

        #endregion OUTOUT CHANNEL

        #region OUTPUT CHANNELS

        public static readonly DependencyProperty OutputChannelsProperty = DependencyProperty.Register("OutputChannels", typeof(COutputChannel[]), typeof(DelayPanel), new FrameworkPropertyMetadata(OnOutputChannelsChanged));

        /// <summary>
        /// COutputChannel array.
        /// </summary>
        public COutputChannel[] OutputChannels
        {
            get => (COutputChannel[])GetValue(OutputChannelsProperty);
            set => SetValue(OutputChannelsProperty, value);
        }

        private static void OnOutputChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DelayPanel delayPanel = d as DelayPanel;

            // As with Zone, a null array keeps the old filtered list; the list is built only once
            // both Zone and OutputChannels are set.
            if (delayPanel.OutputChannels != null)
            {
                delayPanel.CreateOutputChannelsFilteredList();
            }

            delayPanel.DrawControl();
        }

        #endregion OUTPUT CHANNELS

        #region GROUPS

        public static readonly DependencyProperty GroupsProperty = DependencyProperty.Register("Groups", typeof(CGroup[]), typeof(DelayPanel));

        /// <summary>
        /// CGroup array.
        /// </summary>
        public CGroup[] Groups
        {
            get => (CGroup[])GetValue(GroupsProperty);
            set => SetValue(GroupsProperty, value);
        }

        #endregion GROUPS

        #region LINK

        /// <summary>
        /// Link mode byte: 2 selects the linked correction limits in SetCorrectionTextLimit and any
        /// other value the single-channel limits; any non-zero value also makes correction edits
        /// raise OutputChannelLinkDelayChanged.
        /// </summary>
        public static readonly DependencyProperty OutputChannelLinkProperty = DependencyProperty.Register("OutputChannelLink", typeof(byte), typeof(DelayPanel), new PropertyMetadata(OnLinkChanged));

        public byte OutputChannelLink
        {
            get => (byte)GetValue(OutputChannelLinkProperty);
            set => SetValue(OutputChannelLinkProperty, value);
        }

        private static void OnLinkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DelayPanel delayPanel = d as DelayPanel;

            // Modes 0 and 2 recompute the correction limits at once; 1, 3 and other values leave
            // them as they are until the next DrawControl or rate change.
            switch (delayPanel.OutputChannelLink)
            {
                case 0:
                    delayPanel.SetCorrectionTextLimit();
                    break;

                case 2:
                    delayPanel.SetCorrectionTextLimit();
                    break;

                case 1:
                case 3:
                    break;
            }
        }

        public static readonly DependencyProperty OutputChannelLinkCollectionProperty = DependencyProperty.Register("OutputChannelLinkCollection", typeof(ObservableCollection<OutputChannelLinkItem>), typeof(DelayPanel), new PropertyMetadata());

        public ObservableCollection<OutputChannelLinkItem> OutputChannelLinkCollection
        {
            get => (ObservableCollection<OutputChannelLinkItem>)GetValue(OutputChannelLinkCollectionProperty);
            set => SetValue(OutputChannelLinkCollectionProperty, value);
        }

        #endregion LINK

        #region CULTURE LANAGUAGE INTERFACE

        private ILanguagePack languagePack;

        public ILanguagePack LanguagePack
        {
            get => this.languagePack;
            // A new pack refreshes the title and tooltips straight away; SetStrings returns early
            // for a null pack, so the current strings stay.
            set
            {
                this.languagePack = value;
                SetStrings();
            }
        }

        #endregion CULTURE LANAGUAGE INTERFACE

        #region SAMPLES CHANGED COMMAND

        /// <summary>
        /// Relay command for samples changed.
        /// </summary>
        public RelayCommand<CommandArgsDelayInSample> SamplesChangedCommand { get; set; }

        #endregion SAMPLES CHANGED COMMAND

        #region CORRECTION CHANGED COMMAND

        /// <summary>
        /// Relay command for correction changed.
        /// </summary>
        public RelayCommand<CommandArgsDelayCorrection> CorrectionChangedCommand { get; set; }

        #endregion CORRECTION CHANGED COMMAND

        #endregion PROPERTIES

        #region CONTROL PARTS

        private StackPanel PART_ContentPanel;
        private NumericTextBox PART_TimeText;
        private NumericUpDown PART_CorrectionText;
        private Button PART_DistanceButton;
        private Button PART_HelpButton;
        private ComboBox PART_LinkComboBox;

        #endregion CONTROL PARTS

        /// <summary>
        /// Stays null until both Zone and OutputChannels are set; while it is null, linked-mode
        /// correction limits are not computed.
        /// </summary>
        private List<COutputChannel> outputChannelsFilteredList;
        /// <summary>
        /// Re-entry guard: true while the panel writes into the boxes or the model, so the
        /// ValueChanged and PropertyChanged handlers return early instead of treating those writes
        /// as new edits.
        /// </summary>
        private bool isDataUpdating;

        #region INotifyDataChanged Members

        public event DataChangedEventHandler DataChanged;

        #endregion

        #region IHelp Member

        /// <summary>
        /// Help ID
        /// </summary>
        public HelpId HelpId { get; set; }

        #endregion IHelp Member

        #region EVENTS

        /// <summary>
        /// Distance settings clicked event.
        /// </summary>
        public event EventHandler DistanceSettingsClicked;

        /// <summary>
        /// Raised only for correction edits while OutputChannelLink is non-zero, just before
        /// DataChanged and with the same old and new delays.
        /// </summary>
        public event DataChangedEventHandler OutputChannelLinkDelayChanged;

        /// <summary>
        /// Delay panel help clicked event.
        /// </summary>
        public event HelpRequestEventHandler HelpClicked;

        #endregion EVENTS

        #region CONSTRUCTORS

        static DelayPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DelayPanel), new FrameworkPropertyMetadata(typeof(DelayPanel)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DelayPanel"/> class.
        /// </summary>
        public DelayPanel()
        {
            // Offers link modes 0 and 2 only; each item's display text stays empty and SetToolTips
            // fills its tooltip from the language pack.
            OutputChannelLinkCollection = new ObservableCollection<OutputChannelLinkItem>();
            OutputChannelLinkCollection.Add(new OutputChannelLinkItem(0, String.Empty));
            OutputChannelLinkCollection.Add(new OutputChannelLinkItem(2, String.Empty));
        }

        #endregion CONSTRUCTORS

        #region PRIVATE METHODS

        /// <summary>
        /// On apply template method.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each part is optional: a missing or differently typed part comes back null and every
            // later use checks for null, so the control still runs with a partial template.
            this.PART_ContentPanel = this.Template.FindName("PART_ContentPanel", this) as StackPanel;

            this.PART_TimeText = this.Template.FindName("PART_TimeText", this) as NumericTextBox;
            if (this.PART_TimeText != null)
            {
                this.PART_TimeText.ValueChanged += this.OnTimeTextValueChanged;
            }

            this.PART_CorrectionText = this.Template.FindName("PART_CorrectionText", this) as NumericUpDown;
            if (this.PART_CorrectionText != null)
            {
                this.PART_CorrectionText.ValueChanged += this.OnCorrectionTextValueChanged;
            }

            this.PART_DistanceButton = this.Template.FindName("PART_DistanceButton", this) as Button;
            if (this.PART_DistanceButton != null)
            {
                // The distance click is forwarded with the button as sender and its own event
                // arguments; the help click instead passes this panel's HelpId as the event data.
                this.PART_DistanceButton.Click += (ls, le) =>
                {
                    DistanceSettingsClicked?.Invoke(ls, le);
                };
            }

            this.PART_HelpButton = this.Template.FindName("PART_HelpButton", this) as Button;
            if (this.PART_HelpButton != null)
            {
                // Keeps the tooltip visible while the button is disabled, which WPF otherwise
                // suppresses.
                ToolTipService.SetShowOnDisabled(this.PART_HelpButton, true);

                this.PART_HelpButton.Click += (ls, le) =>
                {
                    HelpClicked?.Invoke(ls, this.HelpId);
                };
            }

            this.PART_LinkComboBox = this.Template.FindName("PART_LinkComboBox", this) as ComboBox;
            if (this.PART_LinkComboBox != null)
            {
                ToolTipService.SetShowOnDisabled(this.PART_LinkComboBox, true);
            }

            // The step, visibility, limits and values set up before the parts existed are applied
            // now; SetToolTips runs here too because SetStrings may have run before the buttons
            // were found.
            SetTimeTextCorrectionTextStep();
            DrawControl();
            UpdateTimeText();
            UpdateCorrectionText();
            SetToolTips();

            if (this.Template == null)
            {
                return;
            }

            if (this.Template.Resources == null)
            {
                return;
            }

            // Template resources are not in the visual tree and so do not inherit a DataContext;
            // each FrameworkElement resource is pointed at this panel so its bindings resolve
            // against it.
            foreach (var o in this.Template.Resources.Values)
            {
                if (o is FrameworkElement element)
                {
                    element.DataContext = this;
                }
            }
        }

        /// <summary>
        /// Redraws visibility, limits and both shown values from the current properties, without
        /// recomputing the step or the filtered channel list.
        /// </summary>
        public void Refresh()
        {
            DrawControl();
            UpdateTimeText();
            UpdateCorrectionText();
        }

        #region Draw control

        /// <summary>
        /// Set time and correction step.
        /// </summary>
        private void SetTimeTextCorrectionTextStep()
        {
            if (this.PART_TimeText != null)
            {
                // One sample period in ms rounded to two decimals: 48000 Hz gives 0.0208, stored
                // as 0.02. A rate whose period rounds below 0.01, such as 384000 Hz (0.0026 rounds
                // to 0), is held at 0.01 so the step never becomes zero.
                double step = Math.Round(1.0f / (DataModels.CDevice.GetSamplingFrequencyHz(this.SamplingFrequency)) * 1000.0f, 2);

                if (step < 0.01)
                {
                    step = 0.01;
                }

                this.PART_TimeText.Step = step;
            }

            if (this.PART_CorrectionText != null)
            {
                double step = Math.Round(1.0f / (DataModels.CDevice.GetSamplingFrequencyHz(this.SamplingFrequency)) * 1000.0f, 2);

                if (step < 0.01)
                {
                    step = 0.01;
                }

                this.PART_CorrectionText.Step = step;
            }
        }

        private void CreateOutputChannelsFilteredList()
        {
            if (Zone != null && OutputChannels != null)
            {
                // Zone refs are sorted ascending so the filtered list comes out in key order
                // whatever order the zone holds them in.
                List<byte> outputChannelsSorted = this.Zone.ZoneOutputChannelRefs.OrderBy(o => o).ToList();
                List<byte> outputChannelsFilteredOut = new List<byte>();

                for (int i = 0; i < outputChannelsSorted.Count; i++)
                {
                    COutputChannel _tOutputChannel = this.OutputChannels.First(x => x.Key == outputChannelsSorted[i]);

                    if (_tOutputChannel != null)
                    {
                        // A disabled channel (IsEnabled 0 or 254) is dropped itself; an enabled
                        // bridged channel (Bridge 1) instead drops its partner, whose key is in
                        // BridgeConfiguration. Example: refs 3, 1, 2 with channel 1 bridged to 2
                        // and all enabled give the list 1, 3.
                        if (_tOutputChannel.IsEnabled == 0 || _tOutputChannel.IsEnabled == 254)
                        {
                            outputChannelsFilteredOut.Add(outputChannelsSorted[i]);
                        }
                        else if (_tOutputChannel.Bridge == 1 && _tOutputChannel.BridgeConfiguration != 0)
                        {
                            outputChannelsFilteredOut.Add(_tOutputChannel.BridgeConfiguration);
                        }
                    }
                }

                // Each call replaces the list, and the second pass keeps only sorted keys not
                // marked in the first, so the result holds no disabled or bridge-partner channels.
                this.outputChannelsFilteredList = new List<COutputChannel>();

                for (int i = 0; i < outputChannelsSorted.Count; i++)
                {
                    if (!outputChannelsFilteredOut.Contains(outputChannelsSorted[i]))
                    {
                        COutputChannel _tOutputChannel = this.OutputChannels.First(x => x.Key == outputChannelsSorted[i]);

                        if (_tOutputChannel != null)
                        {
                            this.outputChannelsFilteredList.Add(_tOutputChannel);
                        }
                    }
                }
            }
        }

        private void SetStrings()
        {
            if (LanguagePack == null)
            {
                return;
            }

            this.Title = CultureManager.GetString(this.LanguagePack, "3.1");
            SetToolTips();
        }

        private void SetToolTips()
        {
            if (this.PART_DistanceButton != null)
            {
                this.PART_DistanceButton.ToolTip = CultureManager.GetString(this.LanguagePack, "100.18");
            }

            if (this.PART_HelpButton != null)
            {
                this.PART_HelpButton.ToolTip = CultureManager.GetString(this.LanguagePack, "100.12");
            }

            if (this.OutputChannelLinkCollection != null)
            {
                for (int i = 0; i < this.OutputChannelLinkCollection.Count; i++)
                {
                    // Only link values 0 to 3 and 9 get a tooltip; items with any other value keep
                    // the text they had.
                    switch (this.OutputChannelLinkCollection[i].ItemValue)
                    {
                        case 0:
                            this.OutputChannelLinkCollection[i].ToolTipText = CultureManager.GetString(this.LanguagePack, "100.90");
                            break;

                        case 1:
                            this.OutputChannelLinkCollection[i].ToolTipText = CultureManager.GetString(this.LanguagePack, "100.91");
                            break;

                        case 2:
                            this.OutputChannelLinkCollection[i].ToolTipText = CultureManager.GetString(this.LanguagePack, "100.92");
                            break;

                        case 3:
                            this.OutputChannelLinkCollection[i].ToolTipText = CultureManager.GetString(this.LanguagePack, "100.93");
                            break;

                        case 0x09:
                            this.OutputChannelLinkCollection[i].ToolTipText = CultureManager.GetString(this.LanguagePack, "100.99");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Draw control.
        /// </summary>
        private void DrawControl()
        {
            // Hidden rather than Collapsed, so the panel keeps its layout space while no channel
            // or delay is set. Before the template is applied there is no panel yet, and
            // OnApplyTemplate draws again.
            if (this.PART_ContentPanel != null)
            {
                if (this.OutputChannel == null || this.Delay == null)
                {
                    this.PART_ContentPanel.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.PART_ContentPanel.Visibility = Visibility.Visible;
                }
            }

            // Limits are recomputed on every draw so they follow the channel, delay and link mode
            // that were just set.
            SetCorrectionTextLimit();
        }

        private void SetCorrectionTextLimit()
        {
            //Linked output channels correction
            if (this.OutputChannelLink == 0x02)
            {
                // Linked limits also need Delays and the filtered list, so they are skipped until
                // those exist and the previous box limits stay.
                if (this.PART_CorrectionText != null && this.Delay != null && this.Delays != null && this.OutputChannel != null && this.outputChannelsFilteredList != null)
                {
                    OutputChannelPosition position = this.OutputChannel.GetOutputChannelPosition(this.Groups);
                    // The linked channels are those GetOutputChannelFront picks from the filtered
                    // list for this channel's position within the groups.
                    COutputChannel[] linkedChannels = this.outputChannelsFilteredList.ToArray().GetOutputChannelFront(this.Zone, this.Groups, position);

                    // The shift range starts unbounded and each linked channel narrows it: the
                    // lower bound rises to the largest -(samples + correction) and the upper falls
                    // to the smallest maximum - samples - correction, so one shift added to every
                    // linked channel keeps each total between 0 and that channel's maximum.
                    float correctionMinimum = float.MinValue;
                    float correctionMaximum = float.MaxValue;

                    if (linkedChannels != null)
                    {
                        for (int i = 0; i < linkedChannels.Length; i++)
                        {
                            if (linkedChannels[i] != null)
                            {
                                // Delays is indexed by key minus one, so key 1 maps to Delays[0];
                                // the maximum comes from the filtered-list entry with the same
                                // key.
                                correctionMinimum = Math.Max((float)(-this.Delays[linkedChannels[i].Key - 1].DelayInSamples - this.Delays[linkedChannels[i].Key - 1].DelayCorrection), correctionMinimum);
                                correctionMaximum = Math.Min((float)(this.outputChannelsFilteredList.First(o => (o.Key == linkedChannels[i].Key)).MaximumDelayInSamples - this.Delays[linkedChannels[i].Key - 1].DelayInSamples - this.Delays[linkedChannels[i].Key - 1].DelayCorrection), correctionMaximum);
                            }
                        }
                    }

                    // The allowed shift is added to this delay's own correction to give absolute
                    // limits, then turned into ms. At 48000 Hz with two decimal places, correction
                    // 0 and linked totals of 100 and 300 samples under a maximum of 1000 give a
                    // shift of -100 to 700, shown as -2.08 to 14.58 ms.
                    this.PART_CorrectionText.Minimum = Math.Round((Double)(this.Delay.DelayCorrection + correctionMinimum) / DataModels.CDevice.GetSamplingFrequencyHz(this.SamplingFrequency) * 1000.0f, this.PART_CorrectionText.DecimalPlaces);
                    this.PART_CorrectionText.Maximum = Math.Round((Double)(this.Delay.DelayCorrection + correctionMaximum) / DataModels.CDevice.GetSamplingFrequencyHz(this.SamplingFrequency) * 1000.0f, this.PART_CorrectionText.DecimalPlaces);
                }
            }

            //Single output channel correction
            else
            {
                if (this.PART_CorrectionText != null && this.Delay != null && this.OutputChannel != null)
                {
                    // The correction may cancel the whole sample delay or add up to the channel's
                    // remaining headroom: 480 samples, a maximum of 1000 and 48000 Hz give -10 to
                    // 10.83 ms at two decimal places.
                    this.PART_CorrectionText.Minimum = Math.Round(-this.Delay.DelayInSamples / DataModels.CDevice.GetSamplingFrequencyHz(this.SamplingFrequency) * 1000.0f, this.PART_CorrectionText.DecimalPlaces);
                    this.PART_CorrectionText.Maximum = Math.Round((Double)(this.OutputChannel.MaximumDelayInSamples - this.Delay.DelayInSamples) / DataModels.CDevice.GetSamplingFrequencyHz(this.SamplingFrequency) * 1000.0f, this.PART_CorrectionText.DecimalPlaces);
                }
            }
        }

        /// <summary>
        /// Update time text.
        /// </summary>
        private void UpdateTimeText()
        {
            // Needs both delay and channel, matching the visibility rule in DrawControl; without
            // them the box keeps its last value.
            if (this.Delay == null || this.OutputChannel == null)
                return;

            if (this.PART_TimeText != null)
            {
                // Raised so the Value write is not taken by OnTimeTextValueChanged as a user edit.
                this.isDataUpdating = true;

                this.PART_TimeText.Value = Math.Round(this.Delay.DelayInSamples / DataModels.CDevice.GetSamplingFrequencyHz(this.SamplingFrequency) * 1000.0f, this.PART_TimeText.DecimalPlaces);

                this.isDataUpdating = false;
            }
        }

        /// <summary>
        /// Update correction text.
        /// </summary>
        private void UpdateCorrectionText()
        {
            if (this.Delay == null || this.OutputChannel == null)
                return;

            if (this.PART_CorrectionText != null)
            {
                // Same flag use as in UpdateTimeText, but a flag the caller had already set stays
                // set, as OnTimeTextValueChanged still needs it after this call.
                bool wasDataUpdating = this.isDataUpdating;
                this.isDataUpdating = true;

                this.PART_CorrectionText.Value = Math.Round(this.Delay.DelayCorrection / DataModels.CDevice.GetSamplingFrequencyHz(this.SamplingFrequency) * 1000.0f, this.PART_CorrectionText.DecimalPlaces);

                this.isDataUpdating = wasDataUpdating;
            }
        }

        #endregion Draw control

        #region ValueChanged methods

        private void OnTimeTextValueChanged(Object sender, Double value)
        {
            if (this.isDataUpdating == true)
            {
                return;
            }

            if (this.Delay == null || this.OutputChannel == null)
                return;

            this.isDataUpdating = true;

            // Turns ms into samples: 10 ms at 48000 Hz gives 480 samples.
            float tTimeInSamples = (float)(value * CDevice.GetSamplingFrequencyHz(this.SamplingFrequency) / 1000.0);
            // A new time clears the correction first, and UpdateCorrectionText shows 0 while
            // keeping the flag set for the rest of this handler.
            this.Delay.DelayCorrection = 0.0f;
            UpdateCorrectionText();

            // Over-range times are clamped to the channel maximum and the box is rewritten with
            // the stored value, so the shown time matches the samples: 30 ms at 48000 Hz is 1440
            // samples, clamped to a maximum of 1000 and shown as 20.83 ms.
            if (tTimeInSamples > this.OutputChannel.MaximumDelayInSamples)
            {
                this.Delay.DelayInSamples = this.OutputChannel.MaximumDelayInSamples;
            }
            else
            {
                this.Delay.DelayInSamples = tTimeInSamples;
            }

            this.PART_TimeText.Value = Math.Round((Double)(this.Delay.DelayInSamples) / CDevice.GetSamplingFrequencyHz(this.SamplingFrequency) * 1000.0f, this.PART_TimeText.DecimalPlaces);
            // The correction limits depend on DelayInSamples, so they are recomputed after it
            // changes.
            SetCorrectionTextLimit();
            // Listeners get the snapshot as old and the live delay as new; afterwards only the
            // sample count is copied into the snapshot for the next comparison.
            DataChanged?.Invoke(this, new DataChangedEventArgs(prevDelay, Delay));
            prevDelay.DelayInSamples = Delay.DelayInSamples;

            // The zeroed correction is sent before the new sample count; each command runs only
            // when it is set and CanExecute(null) returns true.
            if (this.CorrectionChangedCommand != null)
            {
                CommandArgsDelayCorrection tCommandArgs = new CommandArgsDelayCorrection()
                {
                    MemoryRef = this.Delay.MemoryRef,
                    OutputChannelRef = this.Delay.OutputChannelRef,
                    DelayCorrection = this.Delay.DelayCorrection
                };

                if (this.CorrectionChangedCommand.CanExecute(null))
                {
                    this.CorrectionChangedCommand.Execute(tCommandArgs);
                }
            }

            if (this.SamplesChangedCommand != null)
            {
                CommandArgsDelayInSample tCommandArgs = new CommandArgsDelayInSample()
                {
                    MemoryRef = this.Delay.MemoryRef,
                    OutputChannelRef = this.Delay.OutputChannelRef,
                    DelayInSamples = this.Delay.DelayInSamples
                };

                if (this.SamplesChangedCommand.CanExecute(null))
                {
                    this.SamplesChangedCommand.Execute(tCommandArgs);

                    // After a samples command the calling thread is blocked for
                    // MainWindow.WAIT_DELAY_COMMAND_INMS milliseconds, while the flag is still
                    // set.
                    System.Threading.Thread.Sleep((int)bitComposer.MainWindow.WAIT_DELAY_COMMAND_INMS);
                }
            }

            this.isDataUpdating = false;
        }

        private void OnCorrectionTextValueChanged(Object sender, Double value)
        {
            if (this.isDataUpdating == true)
            {
                return;
            }

            if (this.Delay == null || this.OutputChannel == null)
                return;

            this.isDataUpdating = true;

            // Turns ms into samples with no clamping in this method, then rewrites the box with
            // the value rounded to its decimal places while the flag blocks re-entry.
            this.Delay.DelayCorrection = (float)(value * CDevice.GetSamplingFrequencyHz(this.SamplingFrequency) / 1000.0);
            this.PART_CorrectionText.Value = Math.Round((Double)(this.Delay.DelayCorrection) / CDevice.GetSamplingFrequencyHz(this.SamplingFrequency) * 1000.0f, this.PART_CorrectionText.DecimalPlaces);

            // Link mode 0 raises only DataChanged; any other mode raises the link event first.
            if (this.OutputChannelLink != 0)
            {
                OutputChannelLinkDelayChanged?.Invoke(this, new DataChangedEventArgs(prevDelay, Delay));
            }
            DataChanged?.Invoke(this, new DataChangedEventArgs(prevDelay, Delay));
            // Only the correction is copied into the snapshot, so it becomes the old value for the
            // next edit.
            prevDelay.DelayCorrection = Delay.DelayCorrection;

            if ((this.CorrectionChangedCommand != null))
            {
                CommandArgsDelayCorrection tCommandArgs = new CommandArgsDelayCorrection()
                {
                    MemoryRef = this.Delay.MemoryRef,
                    OutputChannelRef = this.Delay.OutputChannelRef,
                    DelayCorrection = this.Delay.DelayCorrection
                };

                if (this.CorrectionChangedCommand.CanExecute(null))
                {
                    this.CorrectionChangedCommand.Execute(tCommandArgs);
                }
            }

            this.isDataUpdating = false;
        }

        /// <summary>
        /// Reacts to outside changes of the bound CDelay: DelayInSamples refreshes the time box and
        /// DelayCorrection the correction box. COutputChannel notifications also arrive here but
        /// fail the type check and are ignored.
        /// </summary>
        private void OnDataModePropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (this.isDataUpdating == true)
            {
                return;
            }

            if (sender is CDelay)
            {
                if (e.PropertyName == "DelayInSamples")
                {
                    UpdateTimeText();
                }
                else if (e.PropertyName == "DelayCorrection")
                {
                    UpdateCorrectionText();
                }
            }
        }

        #endregion ValueChanged methods

        #endregion PRIVATE METHODS
    }
}
