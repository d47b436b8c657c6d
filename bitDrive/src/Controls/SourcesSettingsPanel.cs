namespace Controls
{
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using bitComposer;
    using CommandRequest;
    using Culture;
    using DataInterfaces;
    using DataModels;

    /// <summary>
    /// Implements the Sources Setting panel.
    /// </summary>
    public class SourcesSettingsPanel : SettingsPanelBase, ILanguage, INotifyDataChanged
    {
        /// <summary>
        /// Sources
        /// </summary>
        public static readonly DependencyProperty SourcesProperty =
        DependencyProperty.Register(
            nameof(Sources),
            typeof(CSource[]),
            typeof(SourcesSettingsPanel),
            new FrameworkPropertyMetadata(OnSourcesChanged));

        /// <summary>
        /// Sources title.
        /// </summary>
        public static readonly DependencyProperty TitleSourceProperty =
            DependencyProperty.Register(
                "TitleSource",
                typeof(string),
                typeof(SourcesSettingsPanel),
                new FrameworkPropertyMetadata());

        /// <summary>
        /// The language pack.
        /// </summary>
        private ILanguagePack languagePack;

        /// <summary>
        /// Previous sources data.
        /// </summary>
        private CSource[] prevSources;

        /// <summary>
        /// Content panel.
        /// </summary>
        public StackPanel PART_ContentPanel;

        /// <summary>
        /// Initializes static members of the <see cref="SourcesSettingsPanel" /> class.
        /// </summary>
        static SourcesSettingsPanel()
        {
            // Points the default style lookup at this type, so the template that holds
            // PART_ContentPanel is used.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SourcesSettingsPanel), new FrameworkPropertyMetadata(typeof(SourcesSettingsPanel)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SourcesSettingsPanel" /> class.
        /// </summary>
        public SourcesSettingsPanel()
        {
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
            var owner = d as SourcesSettingsPanel;

            // Create backup.
            if (owner.Sources is not null)
            {
                // Every new array resets the backups and the change flags to the new length. A
                // null array leaves the previous arrays in place.
                owner.prevSources = new CSource[owner.Sources.Length];
                owner.IsNameChanged = new bool[owner.Sources.Length];
                owner.IsEnableChanged = new bool[owner.Sources.Length];
                for (var index = 0; index < owner.Sources.Length; index++)
                {
                    // prevSources runs parallel to Sources by index. A null element throws
                    // NullReferenceException here.
                    owner.prevSources[index] = (CSource)owner.Sources[index].Clone();
                    owner.IsNameChanged[index] = false;
                    owner.IsEnableChanged[index] = false;
                }
            }

            // Refresh panel.
            owner.DrawControl();
        }

        /// <summary>
        /// Gets or sets the title source.
        /// </summary>
        public string TitleSource
        {
            get { return (string)this.GetValue(TitleSourceProperty); }
            private set { this.SetValue(TitleSourceProperty, value); }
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
                this.SetStrings();
            }
        }

        /// <summary>
        /// Gets or sets the converter to receive the Source Tag changed.
        /// </summary>
        public RelayCommand<CommandArgsSourceTag> TagChangedCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the converter to receive the Source IsEnable changed.
        /// </summary>
        public RelayCommand<CommandArgsSourceIsEnabled> IsEnabledChangedCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the command to receive the delay in samples change.
        /// </summary>
        public RelayCommand<CommandArgsDelayInSample> SamplesChangedCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the command to receive the delay correction change.
        /// </summary>
        public RelayCommand<CommandArgsDelayCorrection> CorrectionChangedCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the data changed event handler.
        /// </summary>
        public event DataChangedEventHandler DataChanged;

        /// <summary>
        /// Gets if Source name is changed.
        /// </summary>
        public bool[] IsNameChanged
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets if Source isEnable visibility is changed.
        /// </summary>
        public bool[] IsEnableChanged
        {
            get;
            private set;
        }

        /// <summary>
        /// The on apply template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Get reference
            this.PART_ContentPanel = this.Template.FindName("PART_ContentPanel", this) as StackPanel;

            this.DrawControl();
        }

        /// <summary>
        /// Apply any changes made to textbox controls to the
        /// variables.
        /// </summary>
        public override void ApplyChanges()
        {
            // Must run on the UI thread, because it reads the cluster controls. PART_ContentPanel
            // is not null-checked here, so the template must already have been applied.
            foreach (var child in this.PART_ContentPanel.Children)
            {
                var cluster = (child as FrameworkElement) as SourceSettingsCluster;
                if (cluster is not null)
                {
                    // Tag changed.
                    var k = (int)cluster.Tag;
                    // Each flag is reset here, so it reflects only this call.
                    this.IsNameChanged[k] = false;
                    if (cluster.PART_NameTextBox.Text != this.Sources[k].Tag)
                    {
                        // An edited name is taken only while the switch is on. Otherwise the typed
                        // text is ignored.
                        if (cluster.PART_IsEnabledToggleButton.IsChecked == true)
                        {
                            this.Sources[k].Tag = cluster.PART_NameTextBox.Text;

                            if (this.TagChangedCommand is not null)
                            {
                                var args = new CommandArgsSourceTag
                                {
                                    SourceRef = this.Sources[k].Key,
                                    TagLength = this.Sources[k].TagLength,
                                    Tag = this.Sources[k].Tag,
                                };

                                if (this.TagChangedCommand.CanExecute(null))
                                {
                                    this.TagChangedCommand.Execute(args);
                                    // This blocks the calling UI thread after every command it
                                    // sends. Example: renaming two sources and switching one off
                                    // waits three times.
                                    Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                                }
                            }

                            this.IsNameChanged[k] = true;
                        }
                    }

                    // IsEnable change.
                    this.IsEnableChanged[k] = false;
                    // Any nonzero IsEnabled counts as on, but a change always writes exactly 1 or
                    // 0. A source at 255 with the switch on is left as it is.
                    if ((cluster.PART_IsEnabledToggleButton.IsChecked == true && this.Sources[k].IsEnabled == CSource.SOURCE_DISABLED) || (cluster.PART_IsEnabledToggleButton.IsChecked == false && this.Sources[k].IsEnabled != CSource.SOURCE_DISABLED))
                    {
                        // Update data and send command
                        if (cluster.PART_IsEnabledToggleButton.IsChecked == true)
                        {
                            this.Sources[k].IsEnabled = CSource.SOURCE_ENABLED;
                        }
                        else
                        {
                            this.Sources[k].IsEnabled = CSource.SOURCE_DISABLED;
                        }

                        if (this.IsEnabledChangedCommand is not null)
                        {
                            var args = new CommandArgsSourceIsEnabled
                            {
                                SourceRef = this.Sources[k].Key,
                                IsEnabled = this.Sources[k].IsEnabled,
                            };

                            if (this.IsEnabledChangedCommand.CanExecute(null))
                            {
                                this.IsEnabledChangedCommand.Execute(args);
                                Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                            }
                        }

                        this.IsEnableChanged[k] = true;
                    }

                    // Update if changed.
                    if (this.IsNameChanged[k] || this.IsEnableChanged[k])
                    {
                        // Send data changed event.
                        this.DataChanged?.Invoke(this, new DataChangedEventArgs(this.prevSources[k], this.Sources[k]));

                        // Update prev data.
                        this.prevSources[k].Tag = this.Sources[k].Tag;
                    }
                }
            }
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

            // Title bar
            this.TitleSource = CultureManager.GetString(this.LanguagePack, "12.2.1");
        }

        /// <summary>
        /// Draws the control.
        /// </summary>
        private void DrawControl()
        {
            // A rebuild discards any names typed but not yet applied, because the clusters are
            // replaced.
            if (this.PART_ContentPanel is not null)
            {
                // Clear the contents.
                this.PART_ContentPanel.Children.Clear();
                if (this.Sources is not null)
                {
                    for (var index = 0; index < this.Sources.Length; index++)
                    {
                        // Check if disabled by Amp version.
                        if (this.Sources[index].IsEnabled == CSource.SOURCE_ALWAYS_DISABLED)
                        {
                            continue;
                        }

                        // Tag holds the position in Sources that ApplyChanges reads back.
                        // LanguagePack is set before Source so the cluster's Source callback can
                        // build its strings.
                        var cluster = new SourceSettingsCluster
                        {
                            Tag = index,
                            Margin = new Thickness(4),
                            LanguagePack = this.LanguagePack,
                            Style = (Style)this.FindResource("Qualenia.SourceSettingsClusterStyle"),
                            Source = this.Sources[index],
                        };
                        this.PART_ContentPanel.Children.Add(cluster);
                    }
                }
            }
        }
    }
}
