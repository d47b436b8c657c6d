namespace Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Culture;
    using DataModels;

    /// <summary>
    /// Settings card for one source. It holds the name box, which is read-only while the enable
    /// switch is off, and the switch, which is hidden for IsEnabled 255.
    /// </summary>
    internal class SourceSettingsCluster : Control
    {
        /// <summary>
        /// SourceProperty -  Dependency Property, Bindable to Source
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
        DependencyProperty.Register(
            nameof(Source),
            typeof(CSource),
            typeof(SourceSettingsCluster),
            new FrameworkPropertyMetadata(OnInputChannelChanged));

        /// <summary>
        /// TitleProperty -  Dependency Property, Bindable to Title
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
                nameof(Title),
                typeof(string),
                typeof(SourceSettingsCluster),
                new FrameworkPropertyMetadata());

        /// <summary>
        /// TitleNameProperty -  Dependency Property, Bindable to TitleName
        /// </summary>
        public static readonly DependencyProperty TitleNameProperty =
            DependencyProperty.Register(
                nameof(TitleName),
                typeof(string),
                typeof(SourceSettingsCluster),
                new FrameworkPropertyMetadata());

        /// <summary>
        /// TitleIsEnabledProperty -  Dependency Property, Bindable to TitleIsEnabled
        /// </summary>
        public static readonly DependencyProperty TitleIsEnabledProperty =
            DependencyProperty.Register(
                nameof(TitleIsEnabled),
                typeof(string),
                typeof(SourceSettingsCluster),
                new FrameworkPropertyMetadata());

        /// <summary>
        /// languagePack member.
        /// </summary>
        private ILanguagePack languagePack;

        /// <summary>
        /// Gets the Name textBox part.
        /// </summary>
        public TextBox PART_NameTextBox;

        /// <summary>
        /// The IsEnabled title.
        /// </summary>
        private TextBlock PART_IsEnabledTitle;

        /// <summary>
        /// Gets the IsEnabled Toggle button part.
        /// </summary>
        public SwitchToggleButton PART_IsEnabledToggleButton;

        /// <summary>
        /// Initializes static members of the <see cref="SourceSettingsCluster" /> class.
        /// </summary>
        static SourceSettingsCluster()
        {
            // Points the default style lookup at this type, so the template that provides
            // PART_Name and the switch parts is found.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SourceSettingsCluster), new FrameworkPropertyMetadata(typeof(SourceSettingsCluster)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceSettingsCluster" /> class.
        /// </summary>
        public SourceSettingsCluster()
        {
        }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        public CSource Source
        {
            get { return (CSource)this.GetValue(SourceProperty); }
            set { this.SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// On source changed.
        /// </summary>
        /// <param name="d"> Dependency parameter. </param>
        /// <param name="e"> Event. </param>
        private static void OnInputChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on this type, so the cast always succeeds.
            var owner = d as SourceSettingsCluster;

            // Refresh the visibility at change.
            if (owner.PART_IsEnabledTitle is not null && owner.Source is not null)
            {
                // An IsEnabled of 255 hides the switch and its title, and every other value shows
                // them. DrawControl repeats this for parts found after Source was set.
                owner.PART_IsEnabledTitle.Visibility = owner.Source.IsEnabled == 255 ? Visibility.Collapsed : Visibility.Visible;
            }

            if (owner.PART_IsEnabledToggleButton is not null && owner.Source is not null)
            {
                owner.PART_IsEnabledToggleButton.Visibility = owner.Source.IsEnabled == 255 ? Visibility.Collapsed : Visibility.Visible;
            }

            // Set strings in current language.
            owner.SetStrings();

            // Draw the control.
            owner.DrawControl();
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            // Only SetStrings writes the three titles.
            private set { this.SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the title name.
        /// </summary>
        public string TitleName
        {
            get { return (string)this.GetValue(TitleNameProperty); }
            private set { this.SetValue(TitleNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the title of the enabled switch.
        /// </summary>
        public string TitleIsEnabled
        {
            get { return (string)this.GetValue(TitleIsEnabledProperty); }
            private set { this.SetValue(TitleIsEnabledProperty, value); }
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
                // This does nothing until Source is also set.
                this.SetStrings();
            }
        }

        /// <summary>
        /// The on apply template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Get reference.
            this.PART_NameTextBox = this.Template.FindName("PART_Name", this) as TextBox;

            // If the template has the toggle, it must also contain PART_Name, because the name box
            // is dereferenced below without a null check.
            this.PART_IsEnabledTitle = this.Template.FindName("PART_IsEnabledTitle", this) as TextBlock;
            this.PART_IsEnabledToggleButton = this.Template.FindName("PART_IsEnabledToggleButton", this) as SwitchToggleButton;
            if (this.PART_IsEnabledToggleButton is not null)
            {
                // Set control properties single scope
                this.PART_IsEnabledToggleButton.Checked += this.ToggleButtonChecked;
                this.PART_IsEnabledToggleButton.Unchecked += this.ToggleButtonUnchecked;
                // Only false makes the box read-only. A null (indeterminate) state leaves the name
                // editable.
                if (this.PART_IsEnabledToggleButton.IsChecked == false)
                {
                    this.PART_NameTextBox.IsReadOnly = true;
                }
                else
                {
                    this.PART_NameTextBox.IsReadOnly = false;
                }
            }

            // Replot everything
            this.DrawControl();
        }

        /// <summary>
        /// button flipped
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The RoutedEventArgs. </param>
        private void ToggleButtonChecked(object sender, RoutedEventArgs e)
        {
            // Set name textBox enabled.
            if ((sender as ToggleButton).IsChecked == true)
            {
                this.PART_NameTextBox.IsReadOnly = false;
            }
        }

        /// <summary>
        /// button flipped
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The RoutedEventArgs. </param>
        private void ToggleButtonUnchecked(object sender, RoutedEventArgs e)
        {
            // Set name textBox disabled.
            if ((sender as ToggleButton).IsChecked == false)
            {
                this.PART_NameTextBox.IsReadOnly = true;
            }
        }

        /// <summary>
        /// Set strings with current language.
        /// </summary>
        private void SetStrings()
        {
            // Check if the language pack is set
            if (this.LanguagePack is null || this.Source is null)
            {
                // Both values are needed. Whichever is assigned last fills in the strings.
                // SourcesSettingsPanel assigns LanguagePack before Source, so the Source callback
                // is the one that does it.
                return;
            }

            // Tuning control strings
            this.Title = CultureManager.GetString(this.LanguagePack, "12.2.1") + " " + this.Source.Key.ToString();
            this.TitleName = CultureManager.GetString(this.LanguagePack, "12.2.2");
            this.TitleIsEnabled = CultureManager.GetString(this.LanguagePack, "12.2.3");
        }

        /// <summary>
        /// Draw the user interface controls based on the
        /// source data.
        /// </summary>
        private void DrawControl()
        {
            // check if source not null.
            if (this.Source is not null)
            {
                // This covers the case where Source was set before the template parts existed, so
                // the visibility is applied once they are found.
                if (this.PART_IsEnabledTitle is not null)
                {
                    this.PART_IsEnabledTitle.Visibility = this.Source.IsEnabled == 255 ? Visibility.Collapsed : Visibility.Visible;
                }

                if (this.PART_IsEnabledToggleButton is not null)
                {
                    this.PART_IsEnabledToggleButton.Visibility = this.Source.IsEnabled == 255 ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }
    }
}
