/*
 * Shows the opening page of the setup wizard. LoadPage switches the wizard's shared buttons to
 * Next and Cancel, hides the other two, and writes a localized introduction followed by the
 * device's tag and product code into ContentGrid. Wizard, LanguagePack and DeviceConfiguration
 * must be set before LoadPage runs, since it reads all three.
 */
using Culture;
using DeviceData;
using Link;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Controls.Wizard.CompleteSetup
{
    /// <summary>
    /// First page of every setup sequence: says what the wizard is about to do and for which
    /// device.
    /// </summary>
    public partial class CompleteSetup_P01_Start : UserControl, IWizardPage, ILanguage
    {
        #region Static Fields 

        /// <summary>
        /// Null by default; LoadPage dereferences it without a check, so it must be assigned before
        /// the page is loaded.
        /// </summary>
        public static readonly DependencyProperty WizardProperty = DependencyProperty.Register("Wizard", typeof(IWizard), typeof(CompleteSetup_P01_Start), new PropertyMetadata(null));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CompleteSetup_P01_Start), new PropertyMetadata(string.Empty));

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
                // Stored first so that SetStrings reads the new pack through the property; the
                // title changes only on this assignment.
                _languagePack = value;
                this.SetStrings();
            }
        }

        public LinkProtocol LinkProtocol { get; set; }

        public DeviceConfiguration DeviceConfiguration { get; set; }

        #endregion

        #region Constructor

        public CompleteSetup_P01_Start()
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

            // The title stays empty until a pack is assigned.
            this.Title = CultureManager.GetString(this.LanguagePack, "1.0");
        }

        #endregion

        #region IWizardPage Implementation

        /// <summary>
        /// Load Page
        /// </summary>
        public int LoadPage()
        {
            // Every command on this page can always run; whether a button responds depends on its
            // IsEnabled instead.
            bool CanExecuted(object x) => true;

            this.Wizard.Button1.Text = CultureManager.GetString(this.LanguagePack, "BTN_next");
            this.Wizard.Button1.IsVisible = true;
            this.Wizard.Button1.IsEnabled = true;
            this.Wizard.Button1.Command = new RelayCommand(CanExecuted,
                                                           p =>
                                                           {
                                                               DoNext();
                                                           });

            // The first page has no page before it.
            this.Wizard.Button2.Text = string.Empty;
            this.Wizard.Button2.IsVisible = false;
            this.Wizard.Button2.IsEnabled = false;
            this.Wizard.Button2.Command = null;

            // The buttons belong to the wizard and keep whatever the page shown before set. This
            // page therefore overwrites all four, Button3 included, even though it shows only two.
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

            // Cleared on every load, so returning to this page replaces the message instead of
            // adding a second one.
            if (this.ContentGrid != null)
            {
                this.ContentGrid.Children.Clear();
            }
            this.WriteMessage();

            // Always 0; nothing on this page reports a failure.
            return 0;
        }

        private void DoNext()
        {
            this.Wizard.GoToNextPage();
        }

        private void DoCancel()
        {
            this.Wizard.Cancel();
        }

        #endregion

        #region Privates

        /// <summary>
        /// The introduction, followed by the name and product code of the device being set up.
        /// </summary>
        void WriteMessage()
        {
            if (this.ContentGrid == null)
            {
                return;
            }

            string text = CultureManager.GetString(this.LanguagePack, "1.1");
            // Without a device, only the introduction is shown.
            if (this.DeviceConfiguration != null && this.DeviceConfiguration.Device != null)
            {
                // For example, a tag of "Drive A" and a product code of "X1" give the
                // introduction, a blank line, then "Drive A (X1)".
                text += "\n\n" + this.DeviceConfiguration.Device.Tag + " (" + this.DeviceConfiguration.Device.ProductCode + ")";
            }

            // Wraps, and trims at a word with an ellipsis when the text outgrows the grid.
            // TryFindResource returns null instead of throwing when the brush is missing.
            TextBlock tb = new TextBlock()
            {
                Text = text,
                Margin = new Thickness(4),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                TextTrimming = TextTrimming.WordEllipsis,
                TextWrapping = TextWrapping.Wrap,
            };
            this.ContentGrid.Children.Add(tb);
        }

        #endregion
    }
}
