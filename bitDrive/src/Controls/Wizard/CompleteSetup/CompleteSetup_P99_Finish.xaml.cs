/*
 * Last page of the complete-setup wizard: it shows a localized closing message and wires the
 * wizard's shared buttons to finish, go back or cancel. Title is set from the language pack when
 * LanguagePack is assigned. LoadPage, called when the page is shown, reconfigures the four buttons
 * and rewrites the message into ContentGrid. Wizard must be set before LoadPage runs, because
 * every button step and every command goes through it.
 */
using Culture;
using Link;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace Controls.Wizard.CompleteSetup
{
    /// <summary>
    /// Logica di interazione per CompleteSetup_P99_Finish.xaml
    /// </summary>
    public partial class CompleteSetup_P99_Finish : UserControl, IWizardPage, ILanguage
    {
        #region Static Fields 

        /// <summary>
        /// The wizard host whose buttons and navigation this page drives; the wizard builder sets
        /// it when creating the page.
        /// </summary>
        public static readonly DependencyProperty WizardProperty = DependencyProperty.Register("Wizard", typeof(IWizard), typeof(CompleteSetup_P99_Finish), new PropertyMetadata(null));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CompleteSetup_P99_Finish), new PropertyMetadata(string.Empty));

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

        /// <summary>
        /// Assigning a pack updates Title at once; assigning null leaves Title unchanged.
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get { return _languagePack; }
            set
            {
                _languagePack = value;
                this.SetStrings();
            }
        }

        #endregion

        #region Constructor

        public CompleteSetup_P99_Finish()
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

            this.Title = CultureManager.GetString(this.LanguagePack, "99.0");
        }

        #endregion

        #region IWizardPage Implementation

        /// <summary>
        /// Load Page
        /// </summary>
        public int LoadPage()
        {
            // Every command built here can always execute, so whether a button works is governed
            // only by its IsEnabled flag.
            bool CanExecuted(object x) => true;

            this.Wizard.Button1.Text = CultureManager.GetString(this.LanguagePack, "BTN_done");
            this.Wizard.Button1.IsVisible = true;
            this.Wizard.Button1.IsEnabled = true;
            // Button1 finishes the wizard through Wizard.Done.
            this.Wizard.Button1.Command = new RelayCommand(CanExecuted,
                                                           p =>
                                                           {
                                                               DoDone();
                                                           });
            
            this.Wizard.Button2.Text = CultureManager.GetString(this.LanguagePack, "BTN_back");
            this.Wizard.Button2.IsVisible = true;
            this.Wizard.Button2.IsEnabled = true;
            this.Wizard.Button2.Command = new RelayCommand(CanExecuted,
                                                           p =>
                                                           {
                                                               DoBack();
                                                           });
            
            // Button3 is hidden, disabled and stripped of its command, so a command left there by
            // an earlier page cannot fire on this one.
            this.Wizard.Button3.Text =string.Empty;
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

            // Clearing first means that re-entering the page, for example after Back and then
            // forward again, shows the message once rather than twice.
            if (this.ContentGrid != null)
            {
                this.ContentGrid.Children.Clear();
            }
            this.WriteMessage();

            return 0;
        }

        private void DoDone()
        {
            this.Wizard.Done();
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
        /// Adds one TextBlock with text key 99.1. Wrapping is on, so the word-ellipsis trimming
        /// only cuts in when the wrapped text is taller than the space available.
        /// </summary>
        void WriteMessage()
        {
            if (this.ContentGrid == null)
            {
                return;
            }

            TextBlock tb = new TextBlock()
            {
                Text = CultureManager.GetString(this.LanguagePack, "99.1"),
                Margin = new Thickness(4),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground") ,
                TextTrimming = TextTrimming.WordEllipsis,
                TextWrapping = TextWrapping.Wrap,
            };
            this.ContentGrid.Children.Add(tb);
        }

        #endregion
    }
}
