/*
 * Lets the user choose which of the device's sources are in use, writing each click straight into
 * DeviceConfiguration.Sources. LoadPage rebuilds the layout and enables Next only when
 * CheckConfiguration finds a source in use. Each check box carries its source index in Tag. Its
 * handler updates that source, carries the change to the boxes before or after it, and rechecks
 * Next. Wizard, LanguagePack and DeviceConfiguration must be set before LoadPage runs.
 */
using Culture;
using DataModels;
using DeviceData;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Controls.Wizard.CompleteSetup
{
    /// <summary>
    /// Second page: which of the device's sources are in use. Each source gets a check box that
    /// sets its IsEnabled; the input configuration page that follows walks the sources in use.
    /// </summary>
    public partial class CompleteSetup_P02_Source : UserControl, IWizardPage, ILanguage
    {
        #region Static Fields 

        /// <summary>
        /// Null by default; LoadPage and the check box handler both use it without a check.
        /// </summary>
        public static readonly DependencyProperty WizardProperty = DependencyProperty.Register("Wizard", typeof(IWizard), typeof(CompleteSetup_P02_Source), new PropertyMetadata(null));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CompleteSetup_P02_Source), new PropertyMetadata(string.Empty));

        #endregion

        #region Fields

        private ILanguagePack _languagePack = null;

        #endregion

        #region Properties

        public IWizard Wizard
        {
            get { return (IWizard)GetValue(WizardProperty); }
            set { SetValue(WizardProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public ILanguagePack LanguagePack
        {
            get { return _languagePack; }
            set
            {
                _languagePack = value;
                // The title takes the pack's string for key "2.0" only when a pack is assigned.
                this.SetStrings();
            }
        }

        public DeviceConfiguration DeviceConfiguration { get; set; }

        #endregion

        #region Constructor

        public CompleteSetup_P02_Source()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Privates

        private void SetStrings()
        {
            if (this.LanguagePack == null)
            {
                return;
            }

            this.Title = CultureManager.GetString(this.LanguagePack, "2.0");
        }

        #endregion

        #region IWizardPage Implementation

        /// <summary>
        /// Load Page
        /// </summary>
        public int LoadPage()
        {
            // Every command can always run; Next is gated through Button1.IsEnabled instead.
            bool CanExecuted(object x) => true;

            this.Wizard.Button1.Text = CultureManager.GetString(this.LanguagePack, "BTN_next");
            this.Wizard.Button1.IsVisible = true;
            this.Wizard.Button1.IsEnabled = true;
            this.Wizard.Button1.Command = new RelayCommand(CanExecuted,
                                                           p =>
                                                           {
                                                               DoNext();
                                                           });

            this.Wizard.Button2.Text = CultureManager.GetString(this.LanguagePack, "BTN_back");
            this.Wizard.Button2.IsVisible = true;
            this.Wizard.Button2.IsEnabled = true;
            this.Wizard.Button2.Command = new RelayCommand(CanExecuted,
                                                           p =>
                                                           {
                                                               DoBack();
                                                           });

            this.Wizard.Button3.Text = string.Empty;
            this.Wizard.Button3.IsVisible = false;
            this.Wizard.Button3.IsEnabled = false;
            this.Wizard.Button3.Command = null;

            this.Wizard.Button4.Text = CultureManager.GetString(this.LanguagePack, "BTN_cancel");
            this.Wizard.Button4.IsVisible = true;
            this.Wizard.Button4.IsEnabled = true;
            this.Wizard.Button4.Command = new RelayCommand(CanExecuted,
                                                           p =>
                                                           {
                                                               DoCancel();
                                                           });

            // PlotPageLayout adds its rows on every load, so without clearing the row list would
            // grow each time the page is shown.
            if (this.ContentGrid != null)
            {
                this.ContentGrid.Children.Clear();
                this.ContentGrid.RowDefinitions.Clear();
            }
            this.PlotPageLayout();

            // Next needs at least one source in use.
            this.Wizard.Button1.IsEnabled = this.CheckConfiguration();

            // Always 0; the state of Next carries the page's verdict.
            return 0;
        }

        private void DoNext()
        {
            this.Wizard.GoToNextPage();
        }

        private void DoBack()
        {
            this.Wizard.GoToPreviousPage();
        }

        private void DoCancel()
        {
            this.Wizard.Cancel();
        }

        #endregion

        #region Privates

        /// <summary>
        /// The instruction text, then one check box per source. Sources the device marks as never
        /// available (254) are not shown; those marked always enabled (255) are shown checked and
        /// locked.
        /// </summary>
        private void PlotPageLayout()
        {
            if (this.ContentGrid == null)
            {
                return;
            }

            // Row 0 holds the instruction text and row 1 the check boxes, and both rows size to
            // their content.
            this.ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            TextBlock tb = new TextBlock()
            {
                Text = CultureManager.GetString(this.LanguagePack, "2.1"),
                Margin = new Thickness(4),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                TextWrapping = TextWrapping.Wrap,
            };
            Grid.SetRow(tb, 0);
            this.ContentGrid.Children.Add(tb);

            // With no configuration only the text is shown, and CheckConfiguration then keeps Next
            // disabled.
            if (this.DeviceConfiguration == null || this.DeviceConfiguration.Sources == null)
            {
                return;
            }

            StackPanel sourcesStackPanel = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(8, 8, 8, 0) };
            CSource[] sources = this.DeviceConfiguration.Sources;
            // The array index i goes into each box's Tag rather than the box's position in the
            // panel. Hidden sources leave gaps, and this still maps each box to the right entry.
            for (int i = 0; i < sources.Length; i++)
            {
                if (sources[i].IsEnabled == CSource.SOURCE_ALWAYS_DISABLED)
                {
                    continue;
                }

                // Every shown source that is not 0 appears checked, and a 255 source appears
                // checked but cannot be clicked.
                CheckBox sourceCheckBox = new CheckBox()
                {
                    Tag = i,
                    Content = sources[i].Tag,
                    IsChecked = sources[i].IsEnabled != CSource.SOURCE_DISABLED,
                    IsEnabled = sources[i].IsEnabled != CSource.SOURCE_ALWAYS_ENABLED,
                    Margin = new Thickness(4),
                    Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                    Style = (Style)TryFindResource("Qualenia.CheckBoxStyle"),
                };
                // Subscribed after IsChecked is set, so showing the stored state writes nothing.
                sourceCheckBox.Checked += SourceCheckBox_CheckedUnchecked;
                sourceCheckBox.Unchecked += SourceCheckBox_CheckedUnchecked;
                sourcesStackPanel.Children.Add(sourceCheckBox);
            }

            this.ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            Grid.SetRow(sourcesStackPanel, 1);
            this.ContentGrid.Children.Add(sourcesStackPanel);
        }

        private void SourceCheckBox_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox sourceCheckBox && this.DeviceConfiguration != null)
            {
                // Tag holds the boxed array index set in PlotPageLayout.
                int index = Convert.ToInt32(sourceCheckBox.Tag);
                CSource source = this.DeviceConfiguration.Sources[index];
                // A 255 source never reaches this line: its box is disabled, and the loop below
                // skips disabled boxes, so an always-enabled value is never overwritten.
                source.IsEnabled = (sourceCheckBox.IsChecked == true) ? (byte)TargetEnableStatus.Default : (byte)TargetEnableStatus.IsDisabled;

                // The input pages walk the sources in order and stop at the first one not in use, so
                // the sources in use stay in front: checking one checks those before it, unchecking
                // one unchecks those after it.
                foreach (CheckBox other in ((Panel)sourceCheckBox.Parent).Children.OfType<CheckBox>())
                {
                    // Setting other.IsChecked raises that box's own Checked or Unchecked event and
                    // re-enters this handler, which only moves further boxes the same way. A box
                    // already in the wanted state raises nothing, so the cascade ends. For
                    // example, with boxes 0 to 3 clear, checking 2 checks 0 and 1.
                    int otherIndex = Convert.ToInt32(other.Tag);
                    // For example, with all four boxes checked, unchecking 1 unchecks 2 and 3 and
                    // leaves 0. A locked box fails the IsEnabled test and keeps its state.
                    if (other.IsEnabled && ((sourceCheckBox.IsChecked == true) ? otherIndex < index : otherIndex > index))
                    {
                        other.IsChecked = sourceCheckBox.IsChecked;
                    }
                }

                // Rechecked after the cascade, because unchecking the first box clears every
                // clickable box after it.
                this.Wizard.Button1.IsEnabled = this.CheckConfiguration();
            }
        }

        /// <summary>
        /// True when at least one source is in use, that is neither off (0) nor never available
        /// (254).
        /// </summary>
        private bool CheckConfiguration()
        {
            if (this.DeviceConfiguration == null || this.DeviceConfiguration.Sources == null)
            {
                return false;
            }

            // For example, sources valued 0, 254 and 255 give true through the 255 source, while 0
            // and 254 alone give false.
            return this.DeviceConfiguration.Sources.Any(o => o.IsEnabled != CSource.SOURCE_DISABLED && o.IsEnabled != CSource.SOURCE_ALWAYS_DISABLED);
        }

        #endregion
    }
}
