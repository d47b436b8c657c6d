namespace Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using CommandRequest;
    using Culture;
    using DataInterfaces;
    using DataModels;
    using global::Help;

    /// <summary>
    /// source panel.
    /// </summary>
    public class SourcePanel : Control, ILanguage, INotifyDataChanged
    {
        /// <summary>
        /// Title property
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
                nameof(Title),
                typeof(string),
                typeof(SourcePanel),
                new FrameworkPropertyMetadata(
                    string.Empty));

        /// <summary>
        /// SourcesProperty -  Dependency Property, Bindable to Sources
        /// </summary>
        public static readonly DependencyProperty SourcesProperty =
            DependencyProperty.Register(
                nameof(Sources),
                typeof(CSource[]),
                typeof(SourcePanel),
                new FrameworkPropertyMetadata(OnSourcesChanged));

        /// <summary>
        /// Device Property
        /// </summary>
        public static readonly DependencyProperty DeviceProperty =
            DependencyProperty.Register(
                nameof(Device),
                typeof(CDevice),
                typeof(SourcePanel),
                new FrameworkPropertyMetadata(OnDeviceChanged));

        /// <summary>
        /// The language pack.
        /// </summary>
        private ILanguagePack languagePack;

        /// <summary>
        /// The prev device.
        /// </summary>
        private CDevice prevDevice;

        /// <summary>
        /// Main panel.
        /// </summary>
        private StackPanel ContentPanel;

        /// <summary>
        /// Modify button.
        /// </summary>
        private Button PART_ModifyButton;

        /// <summary>
        /// Help button.
        /// </summary>
        private Button PART_HelpButton;

        /// <summary>
        /// Is data updating.
        /// </summary>
        private bool isDataUpdating;

        /// <summary>
        /// Initializes static members of the <see cref="SourcePanel" /> class.
        /// </summary>
        static SourcePanel()
        {
            // Points the default style lookup at this type, so the theme style keyed on
            // SourcePanel supplies the template with the PART_ names used in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SourcePanel), new FrameworkPropertyMetadata(typeof(SourcePanel)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SourcePanel" /> class.
        /// </summary>
        public SourcePanel()
        {
            // This sets a local value, which outranks a Sources value from a style setter. A
            // binding or a later assignment replaces it.
            this.Sources = null;
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            // Only SetStrings writes the title, so it stays empty until a language pack is
            // assigned.
            private set { this.SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the sources.
        /// </summary>
        public CSource[] Sources
        {
            get { return (CSource[])this.GetValue(SourcesProperty); }
            set { this.SetValue(SourcesProperty, value); }
        }

        /// <summary>
        /// On sources changed.
        /// </summary>
        /// <param name="d"> Dependency parameter. </param>
        /// <param name="e"> Event. </param>
        private static void OnSourcesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SourcePanel).DrawControl();
        }

        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        public CDevice Device
        {
            get { return (CDevice)this.GetValue(DeviceProperty); }
            set
            {
                // The flag is raised only for assignments through this setter. While it is set,
                // the Checked events caused by the redraw in OnDeviceChanged do not write back to
                // Device or raise events and commands. A binding or a direct SetValue on
                // DeviceProperty skips the flag.
                this.isDataUpdating = true;
                this.SetValue(DeviceProperty, value);
                this.isDataUpdating = false;
            }
        }

        /// <summary>
        /// On device changed.
        /// </summary>
        /// <param name="d"> Dependency parameter. </param>
        /// <param name="e"> Event. </param>
        private static void OnDeviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on SourcePanel, so the cast always succeeds.
            var owner = d as SourcePanel;

            // Change the check button checked state.
            owner.prevDevice = (CDevice)owner.Device?.Clone();
            // The clone above becomes the old value that DataChanged reports. It is null whenever
            // Device is null.
            if (owner.ContentPanel is not null && owner.Device is not null)
            {
                foreach (ToggleButton button in owner.ContentPanel.Children)
                {
                    // Unboxing needs the buttons' Tag, which is a CSource.Key, to be a byte. Any
                    // other boxed type throws InvalidCastException.
                    if ((byte)button.Tag == owner.Device.CurrentSource)
                    {
                        button.IsChecked = true;
                    }
                    else
                    {
                        button.IsChecked = false;
                    }
                }
            }

            // Refresh panel.
            owner.DrawControl();
        }

        /// <summary>
        /// Gets or sets the language pack.
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get
            {
                return this.languagePack;
            }

            set
            {
                this.languagePack = value;
                // Strings and tooltips are refreshed at once. A null pack leaves the current text
                // unchanged.
                this.SetStrings();
            }
        }

        /// <summary>
        /// Gets or sets the command to receive the current source change.
        /// </summary>
        public RelayCommand<CommandArgsCurrentSource> CurrentSourceChangedCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the data changed event handler.
        /// </summary>
        public event DataChangedEventHandler DataChanged;

        /// <summary>
        /// Gets or sets Help page name.
        /// </summary>
        public HelpId HelpId
        {
            get;
            set;
        }

        /// <summary>
        /// Occurs when [source selected changed].
        /// </summary>
        public event EventHandler SourceSelectedChanged;

        /// <summary>
        /// Occurs when [modify button clicked].
        /// </summary>
        public event EventHandler ModifyButtonClicked;

        /// <summary>
        /// Occurs when the Help button is clicked.
        /// </summary>
        public event HelpRequestEventHandler HelpClicked;

        /// <summary>
        /// The on apply template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Get reference.
            this.ContentPanel = this.Template.FindName("PART_ContentPanel", this) as StackPanel;
            // Every part is optional. Each one is null-checked before use, and DrawControl does
            // nothing until PART_ContentPanel has been found.
            this.PART_ModifyButton = this.Template.FindName("PART_ModifyButton", this) as Button;
            if (this.PART_ModifyButton is not null)
            {
                // The tooltip stays visible while the button is disabled.
                ToolTipService.SetShowOnDisabled(this.PART_ModifyButton, true);
                this.PART_ModifyButton.Click += new RoutedEventHandler(delegate (object ls, RoutedEventArgs le)
                {
                    if (this.ModifyButtonClicked is not null)
                    {
                        this.ModifyButtonClicked(this, le);
                    }
                });
            }

            this.PART_HelpButton = this.Template.FindName("PART_HelpButton", this) as Button;
            if (this.PART_HelpButton is not null)
            {
                ToolTipService.SetShowOnDisabled(this.PART_HelpButton, true);
                this.PART_HelpButton.Click += new RoutedEventHandler(delegate (object ls, RoutedEventArgs le)
                {
                    if (this.HelpClicked is not null)
                    {
                        // The sender here is the help button, not this panel, and the argument is
                        // the HelpId set by the owner.
                        this.HelpClicked(ls, this.HelpId);
                    }
                });
            }

            // Replot everything
            this.DrawControl();

            // Set tooltips
            this.SetToolTips();
        }

        /// <summary>
        /// Sets the tool tips.
        /// </summary>
        private void SetToolTips()
        {
            if (this.PART_ModifyButton is not null)
            {
                // SetStrings runs this again after a language change, so the tooltips follow the
                // current pack.
                this.PART_ModifyButton.ToolTip = CultureManager.GetString(this.LanguagePack, "100.10");
            }

            if (this.PART_HelpButton is not null)
            {
                this.PART_HelpButton.ToolTip = CultureManager.GetString(this.LanguagePack, "100.12");
            }
        }

        /// <summary>
        /// refreshes the control.
        /// </summary>
        public void Refresh()
        {
            this.DrawControl();
        }

        /// <summary>
        /// Sets the strings.
        /// </summary>
        private void SetStrings()
        {
            // Check if the language pack is set
            if (this.LanguagePack is null)
            {
                return;
            }

            this.Title = CultureManager.GetString(this.LanguagePack, "12.1");

            // Set tooltips
            this.SetToolTips();
        }

        /// <summary>
        /// Draws the control.
        /// </summary>
        private void DrawControl()
        {
            // Without a device nothing is cleared, so the buttons from the previous draw stay on
            // screen.
            if (this.ContentPanel is not null && this.Device is not null)
            {
                // The old buttons are dropped together with their Checked handlers, so handlers do
                // not pile up across redraws.
                this.ContentPanel.Children.Clear();

                if (this.Sources is not null)
                {
                    // Buttons appear in the order of the Sources array.
                    for (var index = 0; index < this.Sources.Length; index++)
                    {
                        // Check if disabled by Amp version.
                        if (this.Sources[index].IsEnabled == CSource.SOURCE_ALWAYS_DISABLED)
                        {
                            // A source whose IsEnabled is 254 gets no button at all. Any other
                            // zero value gives a visible but disabled button.
                            continue;
                        }

                        // Create a new radio button for this source.
                        var radioButton = new RadioButton
                        {
                            Tag = this.Sources[index].Key,
                            GroupName = string.Empty,
                            Width = 72,
                            Height = 32,
                            Margin = new Thickness(2),
                            Foreground = this.Foreground,
                            FontFamily = this.FontFamily,
                            FontSize = this.FontSize,
                            Style = (Style)this.FindResource("Qualenia.LightRadioButtonStyle"),
                            IsEnabled = this.Sources[index].IsEnabled != CSource.SOURCE_DISABLED,
                        };

                        // and set the checked state.
                        var radio = radioButton;
                        // The checked state is set before the Checked handler is attached at the
                        // end of this loop, so drawing never raises a selection.
                        if (this.Device is not null
                        && (byte)radio.Tag == this.Device.CurrentSource)
                        {
                            radio.IsChecked = true;
                        }

                        // Data binding for text in the buttons.
                        var sourceNameBinding = new Binding("Tag")
                        {
                            Mode = BindingMode.OneWay,
                        };
                        radio.DataContext = this.Sources[index];
                        radio.SetBinding(ContentControl.ContentProperty, sourceNameBinding);

                        // Data changed event handler
                        radio.Checked += this.OnSourceRadioButtonChecked;

                        // Add to the panel.
                        this.ContentPanel.Children.Add(radio);
                    }
                }
            }
        }

        /// <summary>
        /// handles the events when a source radio button is checked.
        /// </summary>
        /// <param name="sender"> Source is the radio button flipped. </param>
        /// <param name="e"> unused. </param>
        private void OnSourceRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // This ignores the Checked events raised while Device is being assigned.
            if (this.isDataUpdating)
            {
                return;
            }

            // Get source key from the tag.
            var button = sender as RadioButton;
            // This writes into the shared Device object, so any other holder of it sees the new
            // selection at once.
            this.Device.CurrentSource = (byte)button.Tag;

            // Send device source selected event.
            if (this.SourceSelectedChanged is not null)
            {
                // Order matters here. Listeners are told first, then DataChanged receives
                // prevDevice as the old value, and only afterwards is prevDevice moved forward.
                // Reversing these steps would make old and new equal.
                this.SourceSelectedChanged(this, new EventArgs());
            }

            // Send data changed event.
            if (this.DataChanged is not null)
            {
                this.DataChanged(this, new DataChangedEventArgs(this.prevDevice, this.Device));
            }

            // Update prev data.
            this.prevDevice.CurrentSource = this.Device.CurrentSource;

            // Send the command if set.
            if (this.CurrentSourceChangedCommand is not null)
            {
                // Device and the events are already updated at this point. If CanExecute returns
                // false, the selection stays local and nothing is sent to the device.
                var args = new CommandArgsCurrentSource 
                { 
                    CurrentSource = this.Device.CurrentSource
                };

                if (this.CurrentSourceChangedCommand.CanExecute(null))
                {
                    this.CurrentSourceChangedCommand.Execute(args);
                }
            }
        }
    }
}
