namespace Controls
{
    using Culture;
    using DataModels;
    using GraphTools;
    using Help;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <seealso cref="System.Windows.Controls.Control" />
    /// <seealso cref="Culture.ILanguage" />
    public class GraphPanel : Control, ILanguage
    {
        #region Title

        /// <summary>
        /// The title property
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title),
                                                                                              typeof(string),
                                                                                              typeof(GraphPanel),
                                                                                              new FrameworkPropertyMetadata());

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set { SetValue(TitleProperty, value); }
        }

        #endregion

        #region Output Channels

        /// <summary>
        /// The output channels property
        /// </summary>
        public static readonly DependencyProperty OutputChannelsProperty = DependencyProperty.Register(nameof(OutputChannels),
                                                                                                       typeof(COutputChannel[]),
                                                                                                       typeof(GraphPanel),
                                                                                                       new FrameworkPropertyMetadata(OnOutputChannelsChanged));

        /// <summary>
        /// Gets or sets the output channels.
        /// </summary>
        /// <value>
        /// The output channels.
        /// </value>
        public COutputChannel[] OutputChannels
        {
            get { return (COutputChannel[])GetValue(OutputChannelsProperty); }
            set { SetValue(OutputChannelsProperty, value); }
        }

        /// <summary>
        /// Called when [output channels changed].
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnOutputChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // SelectedOutputs is rebuilt all false, with one flag per channel in the same order.
            // DrawControl indexes it with the channel position, so it must always have
            // OutputChannels.Length entries. A null array gives an empty flag array.
            GraphPanel panel = d as GraphPanel;

            if (panel.OutputChannels != null)
            {
                panel.SelectedOutputs = new bool[panel.OutputChannels.Length];
                for (int i = 0; i < panel.OutputChannels.Length; i++)
                {
                    panel.SelectedOutputs[i] = false;
                }
            }
            else
            {
                panel.SelectedOutputs = new bool[0];
            }

            // Rebuilds the checkboxes, which start unchecked because the flags were just reset.
            panel.DrawControl();
        }

        /// <summary>
        /// Holds a channel Key, the same value stored in each checkbox Tag, not a position in
        /// OutputChannels.
        /// </summary>
        private byte currentOutputChannel;
        public byte CurrentOutputChannel
        {
            get
            {
                return currentOutputChannel;
            }
            // Restyles the old channel's box back to normal, then styles the new one.
            // PART_ContentOutputs must exist, so this setter needs the template applied. If no box
            // carries the key, nothing is restyled.
            set
            {
                // reset coloro corrente
                foreach (CheckBox checkbox in PART_ContentOutputs.Children.OfType<CheckBox>())
                {
                    // Unboxing with (byte) works only because Tag was set from a byte Key. Any
                    // other Tag type throws InvalidCastException.
                    int tag = (byte)checkbox.Tag;
                    if (currentOutputChannel == tag)
                    {
                        checkbox.Foreground = FindResource("Qualenia.White.Foreground") as Brush;
                        checkbox.FontWeight = FontWeights.Normal;
                        break;
                    }
                }

                // Assigned between the two loops: the first loop must still see the old key and
                // the second the new one.
                currentOutputChannel = value;

                // imposto colore corrente
                foreach (CheckBox checkbox in PART_ContentOutputs.Children.OfType<CheckBox>())
                {
                    int tag = (byte)checkbox.Tag;
                    if (currentOutputChannel == tag)
                    {
                        checkbox.Foreground = Brushes.Black;
                        checkbox.FontWeight = FontWeights.Bold;
                        break;
                    }
                }
            }
        }

        #endregion

        #region Zone

        /// <summary>
        /// The zone property
        /// </summary>
        public static readonly DependencyProperty ZoneProperty = DependencyProperty.Register(nameof(Zone),
                                                                                             typeof(CZone),
                                                                                             typeof(GraphPanel),
                                                                                             new PropertyMetadata(OnZoneChanged));

        /// <summary>
        /// Gets or sets the zone.
        /// </summary>
        /// <value>
        /// The zone.
        /// </value>
        public CZone Zone
        {
            get { return (CZone)GetValue(ZoneProperty); }
            set { SetValue(ZoneProperty, value); }
        }

        /// <summary>
        /// Called when [zone changed].
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnZoneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphPanel panel = d as GraphPanel;

            // Zone membership decides which boxes show, so any zone change redraws them.
            panel.DrawControl();
        }

        #endregion

        #region Selection

        /// <summary>
        /// The selected outputs property
        /// </summary>
        public static readonly DependencyProperty SelectedOutputsProperty = DependencyProperty.Register(nameof(SelectedOutputs),
                                                                                                        typeof(bool[]),
                                                                                                        typeof(GraphPanel),
                                                                                                        new FrameworkPropertyMetadata());

        /// <summary>
        /// Gets or sets the selected outputs.
        /// </summary>
        /// <value>
        /// The selected outputs.
        /// </value>
        public bool[] SelectedOutputs { get; set; }

        /// <summary>
        /// The check box sum property
        /// </summary>
        public static readonly DependencyProperty CheckBoxSumProperty = DependencyProperty.Register("SelectedSum",
                                                                                                    typeof(bool),
                                                                                                    typeof(GraphPanel),
                                                                                                    new FrameworkPropertyMetadata());

        /// <summary>
        /// Gets the selected sum.
        /// </summary>
        /// <value>
        /// The selected sum.
        /// </value>
        public bool SelectedSum
        {
            // Reads the template checkbox directly, not CheckBoxSumProperty, so it needs
            // OnApplyTemplate to have run. An indeterminate state counts as false.
            get
            {
                if (this.PART_CheckBoxSum.IsChecked.HasValue)
                    return this.PART_CheckBoxSum.IsChecked.Value;

                return false;
            }
        }

        /// <summary>
        /// The check box section property
        /// </summary>
        public static readonly DependencyProperty CheckBoxSectionProperty = DependencyProperty.Register("SelectedSection",
                                                                                                        typeof(bool),
                                                                                                        typeof(GraphPanel),
                                                                                                        new FrameworkPropertyMetadata());

        /// <summary>
        /// Gets the selected section.
        /// </summary>
        /// <value>
        /// The selected section.
        /// </value>
        public bool SelectedSection
        {
            get
            {
                // Same rule as SelectedSum: read from PART_CheckBoxSection, and indeterminate
                // counts as false.
                if (this.PART_CheckBoxSection.IsChecked.HasValue)
                    return this.PART_CheckBoxSection.IsChecked.Value;

                return false;
            }
        }

        #endregion

        #region Labels

        /// <summary>
        /// The sum text property
        /// </summary>
        public static readonly DependencyProperty SumTextProperty = DependencyProperty.Register(nameof(SumText),
                                                                                                typeof(string),
                                                                                                typeof(GraphPanel),
                                                                                                new FrameworkPropertyMetadata());

        /// <summary>
        /// Gets or sets the sum text.
        /// </summary>
        /// <value>
        /// The sum text.
        /// </value>
        public string SumText
        {
            get { return (string)GetValue(SumTextProperty); }
            private set { SetValue(SumTextProperty, value); }
        }

        /// <summary>
        /// The section text property
        /// </summary>
        public static readonly DependencyProperty SectionTextProperty = DependencyProperty.Register(nameof(SectionText),
                                                                                                    typeof(string),
                                                                                                    typeof(GraphPanel),
                                                                                                    new FrameworkPropertyMetadata());

        /// <summary>
        /// Gets or sets the section text.
        /// </summary>
        /// <value>
        /// The section text.
        /// </value>
        public string SectionText
        {
            get { return (string)GetValue(SectionTextProperty); }
            private set { SetValue(SectionTextProperty, value); }
        }

        #endregion

        #region Language

        /// <summary>
        /// The language pack
        /// </summary>
        private ILanguagePack languagePack;

        /// <summary>
        /// Gets or sets the language pack.
        /// </summary>
        /// <value>
        /// The language pack.
        /// </value>
        public ILanguagePack LanguagePack
        {
            get { return languagePack; }
            set
            {
                // Every assignment reapplies the localized strings, including the same pack again.
                languagePack = value;
                SetStrings();
            }
        }

        #endregion

        #region HelpId
        /// <summary>
        /// Gets or sets the help identifier.
        /// </summary>
        /// <value>
        /// The help identifier.
        /// </value>
        public HelpId HelpId { get; set; }
        #endregion

        /// <summary>
        /// Sets the strings.
        /// </summary>
        private void SetStrings()
        {
            // Without a pack, the title, labels and tooltips keep whatever text they had.
            if (LanguagePack == null)
            {
                return;
            }

            Title = CultureManager.GetString(LanguagePack, "5.1");
            SumText = CultureManager.GetString(LanguagePack, "5.2.1");
            SectionText = CultureManager.GetString(LanguagePack, "5.2.2");

            SetToolTips();
        }

        /// <summary>
        /// Sets the tool tips.
        /// </summary>
        private void SetToolTips()
        {
            // Both parts are found only in OnApplyTemplate. Tooltips are set only if the pack is
            // assigned after the template has been applied.
            if (this.PART_GraphResizeToggleButton != null)
            {
                this.PART_GraphResizeToggleButton.ToolTip = CultureManager.GetString(LanguagePack, "100.40");
            }

            if (this.PART_HelpButton != null)
            {
                this.PART_HelpButton.ToolTip = CultureManager.GetString(LanguagePack, "100.12");
            }
        }

        /// <summary>
        /// The graph resize toggle button (PART)
        /// </summary>
        public ToggleButton PART_GraphResizeToggleButton;

        /// <summary>
        /// The help button (PART)
        /// </summary>
        private Button PART_HelpButton;

        /// <summary>
        /// The content outputs (PART)
        /// </summary>
        public StackPanel PART_ContentOutputs;

        /// <summary>
        /// The check box sum (PART)
        /// </summary>
        public CheckBox PART_CheckBoxSum;

        /// <summary>
        /// The check box section (PART)
        /// </summary>
        public CheckBox PART_CheckBoxSection;

        /// <summary>
        /// The graph.
        /// </summary>
        public Graph Graph;

        #region Events
        /// <summary>
        /// The selected output event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectedOutputEventArgs" /> instance containing the event data.</param>
        public delegate void SelectedOutputEventHandler(object sender, SelectedOutputEventArgs e);

        /// <summary>
        /// Occurs when [selected output changed].
        /// </summary>
        public event SelectedOutputEventHandler SelectedOutputChanged;

        /// <summary>
        /// Occurs when [selected sum changed].
        /// </summary>
        public event EventHandler SelectedSumChanged;

        /// <summary>
        /// Occurs when [selected section changed].
        /// </summary>
        public event EventHandler SelectedSectionChanged;

        /// <summary>
        /// Occurs when [graph resize toggle button checked].
        /// </summary>
        public event EventHandler GraphResizeToggleButtonChecked;

        /// <summary>
        /// Occurs when [graph resize toggle button unchecked].
        /// </summary>
        public event EventHandler GraphResizeToggleButtonUnchecked;

        /// <summary>
        /// Occurs when [help clicked].
        /// </summary>
        public event HelpRequestEventHandler HelpClicked;

        #endregion


        /// <summary>
        /// Initializes the <see cref="GraphPanel" /> class.
        /// </summary>
        static GraphPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GraphPanel), new FrameworkPropertyMetadata(typeof(GraphPanel)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphPanel" /> class.
        /// </summary>
        public GraphPanel()
            : base()
        {
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or an internal process (such as a rebuilding layout pass) calls <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // This part is looked up as "Graph", without the PART_ prefix the other parts use.
            Graph = Template.FindName("Graph", this) as Graph;

            PART_ContentOutputs = Template.FindName("PART_ContentOutputs", this) as StackPanel;

            this.PART_CheckBoxSum = Template.FindName("PART_CheckBoxSum", this) as CheckBox;
            if (this.PART_CheckBoxSum != null)
            {
                // Checked and Unchecked raise the same event. Listeners read SelectedSum to learn
                // the new state.
                this.PART_CheckBoxSum.Checked += OnSelectedSumChanged;
                this.PART_CheckBoxSum.Unchecked += OnSelectedSumChanged;
            }

            this.PART_CheckBoxSection = Template.FindName("PART_CheckBoxSection", this) as CheckBox;
            if (this.PART_CheckBoxSection != null)
            {
                this.PART_CheckBoxSection.Checked += OnSelectedSectionChanged;
                this.PART_CheckBoxSection.Unchecked += OnSelectedSectionChanged;
            }

            this.PART_GraphResizeToggleButton = Template.FindName("PART_GraphResizeToggleButton", this) as ToggleButton;
            if (this.PART_GraphResizeToggleButton != null)
            {
                // Keeps the tooltip visible while the button is disabled.
                ToolTipService.SetShowOnDisabled(this.PART_GraphResizeToggleButton, true);

                this.PART_GraphResizeToggleButton.Checked += (ls, le) =>
                {
                    GraphResizeToggleButtonChecked?.Invoke(ls, le);
                };
                this.PART_GraphResizeToggleButton.Unchecked += (ls, le) =>
                {
                    GraphResizeToggleButtonUnchecked?.Invoke(ls, le);
                };
            }

            this.PART_HelpButton = Template.FindName("PART_HelpButton", this) as Button;
            if (this.PART_HelpButton != null)
            {
                ToolTipService.SetShowOnDisabled(this.PART_HelpButton, true);

                // HelpClicked carries the panel's HelpId, not the click's event args.
                this.PART_HelpButton.Click += (ls, le) => { HelpClicked?.Invoke(ls, HelpId); };
            }

            // PART_ContentOutputs only exists from this point on, so earlier redraws did nothing.
            DrawControl();
        }

        /// <summary>
        /// Resets the selections.
        /// </summary>
        public void ResetSelections()
        {
            // Needs the template applied. Each box that was checked raises Unchecked, which
            // updates SelectedOutputs and fires SelectedOutputChanged for its channel. The sum and
            // section boxes also fire their own events.
            foreach (CheckBox checkbox in PART_ContentOutputs.Children.OfType<CheckBox>())
            {
                checkbox.IsChecked = false;
            }

            PART_CheckBoxSum.IsChecked = false;
            PART_CheckBoxSection.IsChecked = false;
        }

        /// <summary>
        /// Shows the eq section.
        /// </summary>
        public void ShowEqSection()
        {
            // DrawControl hides this box again when no output is visible.
            PART_CheckBoxSection.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the eq section.
        /// </summary>
        public void HideEqSection()
        {
            // Unchecked before hiding, so section listeners see it turn off. A later redraw with
            // visible outputs shows it again.
            PART_CheckBoxSection.IsChecked = false;
            PART_CheckBoxSection.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public void Refresh()
        {
            DrawControl();
        }

        /// <summary>
        /// Draws the control.
        /// </summary>
        private void DrawControl()
        {
            if (PART_ContentOutputs != null)
            {
                // The boxes are cleared even when OutputChannels or Zone is missing. In that case
                // the panel stays empty.
                PART_ContentOutputs.Children.Clear();

                if (OutputChannels != null && Zone != null)
                {
                    // Compilo temporaneamente una lista delle canali elusi dalla zona a causa di bridge o disabilitati
                    System.Collections.Generic.List<int> temporarySkipList = new System.Collections.Generic.List<int>();

                    for (int i = 0; i < OutputChannels.Length; i++)
                    {
                        // A zone channel with nonzero BridgeConfiguration and Bridge has its
                        // BridgeConfiguration value treated as a channel key to hide. For example,
                        // key 3 with BridgeConfiguration 4 hides the box of key 4, while key 3
                        // stays visible.
                        if (OutputChannels[i].BridgeConfiguration != 0 && OutputChannels[i].Bridge != COutputChannel.BRIDGE_OFF && Zone.ZoneOutputChannelRefs.Contains(OutputChannels[i].Key))
                        {
                            temporarySkipList.Add(OutputChannels[i].BridgeConfiguration);
                        }
                    }

                    for (int i = 0; i < OutputChannels.Length; i++)
                    {
                        // Clean disabled channels
                        if (OutputChannels[i].IsEnabled == COutputChannel.OUTPUTCHANNEL_DISABLED || OutputChannels[i].IsEnabled == COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED)
                        {
                            temporarySkipList.Add(OutputChannels[i].Key);
                        }
                    }

                    // Counts the visible boxes. That count decides whether the sum and section
                    // boxes are shown.
                    int rows = 0;
                    
                    for (int i = 0; i < OutputChannels.Length; i++)
                    {
                        // IsChecked is set here, before the handlers are attached, so building the
                        // box raises no selection events. SelectedOutputs[i] must line up with
                        // OutputChannels[i].
                        CheckBox checkBox = new CheckBox()
                        {
                            Tag = OutputChannels[i].Key,
                            Margin = new Thickness(14, 0, 14, 0),
                            Padding = new Thickness(0),
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Right,
                            FontFamily = FontFamily,
                            FontSize = 17,
                            Foreground = PaintHelper.PaintToSolidBrush(OutputChannels[i].Paint),
                            IsThreeState = false,
                            IsChecked = SelectedOutputs[i],
                            Content = ChannelHelper.OutputChannelNumber(OutputChannels[i].Key, OutputChannels),
                            ToolTip = OutputChannels[i].Tag,
                            Style = FindResource("Qualenia.EyeCheckBoxStyle") as Style
                        };
                        checkBox.Checked += OnSelectedOutputChanged;
                        checkBox.Unchecked += OnSelectedOutputChanged;
                        
                        // Boxes outside the zone, and those on the skip list, stay in the panel
                        // but are hidden. Unchecking runs after the handlers are attached, so a
                        // box that was selected raises SelectedOutputChanged for its channel as it
                        // is hidden.
                        if (!Zone.ZoneOutputChannelRefs.Contains(OutputChannels[i].Key) || temporarySkipList.Contains(OutputChannels[i].Key))
                        {
                            // Hidden, not Collapsed, so the box still takes its slot in the stack
                            // panel.
                            checkBox.Visibility = Visibility.Hidden;
                            checkBox.IsChecked = false;
                            SelectedOutputs[i] = false;
                        }
                        else
                        {
                            checkBox.Visibility = Visibility.Visible;
                            rows++;
                        }

                        PART_ContentOutputs.Children.Add(checkBox);

                        // Separators follow only the visible boxes.
                        if (checkBox.Visibility == Visibility.Visible)
                        {
                            Rectangle rect = new Rectangle()
                            {
                                Width = 60,
                                Height = 1,
                                Margin = new Thickness(14, 0, 10, 0),
                                Fill = FindResource("Qualenia.Main.Background") as Brush,
                                HorizontalAlignment = HorizontalAlignment.Right
                            };

                            PART_ContentOutputs.Children.Add(rect);
                        }
                    }

                    // The sum and section boxes are meaningful only when at least one output can
                    // be shown.
                    if (rows > 0)
                    {
                        if (PART_CheckBoxSum != null)
                        {
                            PART_CheckBoxSum.Visibility = Visibility.Visible;
                        }

                        if (PART_CheckBoxSection != null)
                        {
                            PART_CheckBoxSection.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        if (PART_CheckBoxSum != null)
                        {
                            PART_CheckBoxSum.Visibility = Visibility.Hidden;
                        }

                        if (PART_CheckBoxSection != null)
                        {
                            PART_CheckBoxSection.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when [selected output channel index changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnSelectedOutputChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;

            // Tag holds the channel Key, which the loop matches back to the channel's position.
            int outChn = (byte)checkBox.Tag;

            for (int i = 0; i < OutputChannels.Length; i++)
            {
                if (OutputChannels[i].Key == outChn)
                {
                    // Aggiorna selezione.
                    SelectedOutputs[i] = checkBox.IsChecked.HasValue && checkBox.IsChecked.Value;
                    // Passes the channel Key, the value this event's argument stores.
                    SelectedOutputChanged?.Invoke(sender, new SelectedOutputEventArgs(OutputChannels[i].Key));

                    break;
                }
            }
        }

        /// <summary>
        /// Handles the checked and unchecked events of the CheckBoxSum control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnSelectedSumChanged(object sender, RoutedEventArgs e)
        {
            SelectedSumChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Handles the checked and unchecked events of the CheckBoxSection control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnSelectedSectionChanged(object sender, RoutedEventArgs e)
        {
            SelectedSectionChanged?.Invoke(sender, e);
        }
    }

    /// <seealso cref="System.Windows.RoutedEventArgs" />
    public class SelectedOutputEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets or sets the index of the output channel.
        /// </summary>
        /// <value>
        /// The index of the output channel.
        /// </value>
        public byte OutputChannelIndex { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectedOutputEventArgs"/> class.
        /// </summary>
        /// <param name="outputChannelIndex">Index of the output channel.</param>
        public SelectedOutputEventArgs(byte outputChannelIndex)
        {
            OutputChannelIndex = outputChannelIndex;
        }
    }
}
