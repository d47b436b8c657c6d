/*
 * Dialog window that runs the complete-setup wizard on configurations obtained through Clone and
 * records how it ended in TheWizardResult. On load it removes the title-bar close button, builds
 * the setup, adds the wizard control and starts it. The window then closes only through the
 * wizard's completion path or a confirmed cancel. Assigning LanguagePack sets the window title
 * through SetStrings.
 */
#region - Namespaces -
using Controls.Wizard.CompleteSetup;
using Culture;
using DeviceData;
using Link;
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
#endregion

namespace Controls.Wizard
{
    /// <summary>
    /// Interaction logic for WizardWindow.xaml
    /// </summary>
    public partial class WizardWindow : Window, ILanguage
    {
        #region - Properties -
        public LinkProtocol LinkProtocol { get; private set; }
        public DeviceConfiguration DeviceConfiguration { get; private set; }
        public AudioDeviceConfiguration AudioDeviceConfiguration { get; private set; }

        private ILanguagePack languagePack;

        /// <summary>
        /// Defaults to the current UI culture's three-letter ISO code, such as "eng" for English,
        /// and is passed to the setup on load.
        /// </summary>
        public string LanguageCode { get; set; } = CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName;

        public ILanguagePack LanguagePack
        {
            get
            {
                return this.languagePack;
            }
            set
            {
                this.languagePack = value;
                // Retitles the window as soon as a language pack is assigned; a null pack leaves
                // the title as it is.
                this.SetStrings();
            }
        }

        /// <summary>
        /// Read only when the window loads, so it must be set before then to reach the setup.
        /// </summary>
        private bool isUnitOfMeaseureInInch;
        public bool IsUnitOfMeaseureInInch
        {
            get
            {
                return this.isUnitOfMeaseureInInch;
            }
            set
            {
                this.isUnitOfMeaseureInInch = value;
            }
        }

        private WizardResult theWizardResult;
        public WizardResult TheWizardResult
        {
            get
            {
                return this.theWizardResult;
            }
            set
            {
                this.theWizardResult = value;
            }
        }

        private void SetStrings()
        {
            if (this.LanguagePack == null)
                return;

            this.Title = CultureManager.GetString(LanguagePack, "wiz.4.0.0");
        }
        #endregion

        #region - Enable/disable close button -

        /// <summary>
        /// Win32 index of the window style and the system-menu style bit; clearing that bit removes
        /// the close button along with the system menu.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        #endregion

        #region - Children -

        private WizardControl wizardControl = new WizardControl()
        {
            Margin = new Thickness(4),
        };

        #endregion

        #region - Constructor / destructor -

        public WizardWindow(LinkProtocol linkProtocol, DeviceConfiguration deviceConfiguration, AudioDeviceConfiguration audioDeviceConfiguration)
        {
            InitializeComponent();

            this.LinkProtocol = linkProtocol;
            // The wizard works on the objects returned by Clone, not on the caller's references.
            this.DeviceConfiguration = (DeviceConfiguration)deviceConfiguration.Clone();
            this.AudioDeviceConfiguration = (AudioDeviceConfiguration)audioDeviceConfiguration.Clone();
        }

        #endregion

        #region - Handlers -

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists once the window has loaded, which is why the style change
            // is made here.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            // Disable the close button
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);

            // The setup is assigned and the handler subscribed before Start, because Start reads
            // WizardSetup to build the step list and show the first page.
            wizardControl.WizardSetup = new WizardCompleteSetup(wizardControl, this.LinkProtocol, this.DeviceConfiguration, this.AudioDeviceConfiguration, this.LanguageCode, this.IsUnitOfMeaseureInInch);
            wizardControl.OnWizardEvent += WizardControl_OnWizardEvent;
            this.LayoutRoot.Children.Add(wizardControl);
            wizardControl.Start();
        }

        private void WizardControl_OnWizardEvent(object sender, WizardEventArgs e)
        {
            string title = CultureManager.GetString(this.LanguagePack, "wiz.4.0.0");

            // Completion and a confirmed cancel record the result, unsubscribe and close.
            // Answering No to the cancel prompt keeps the wizard open with the result unchanged. A
            // failure shows a message and records WizardFailed but leaves the window open.
            switch (e.ReturnCode)
            {
                case WizardResult.WizardCompleted:
                    this.TheWizardResult = WizardResult.WizardCompleted;
                    this.wizardControl.OnWizardEvent -= WizardControl_OnWizardEvent;
                    this.Close();
                    break;

                case WizardResult.WizardCanceled:
                    if (DialogMessageBox.Show(CultureManager.GetString(this.LanguagePack, "wiz.4.2.0"), title, CultureManager.GetButtonsString(this.LanguagePack), DialogBase.DialogBaseVisibleButtons.YesNo, DialogBase.DialogBaseButtonsPosition.Center, GetWindow(this)) == DialogBase.DialogBaseResult.Yes)
                    {
                        this.TheWizardResult = WizardResult.WizardCanceled;
                        this.wizardControl.OnWizardEvent -= WizardControl_OnWizardEvent;
                        this.Close();
                    }
                    break;

                case WizardResult.WizardFailed:
                    DialogMessageBox.Show(CultureManager.GetString(this.LanguagePack, "wiz.4.3.0"), title, CultureManager.GetButtonsString(this.LanguagePack), DialogBase.DialogBaseVisibleButtons.Ok, DialogBase.DialogBaseButtonsPosition.Center, GetWindow(this));
                    this.TheWizardResult = WizardResult.WizardFailed;
                    break;
            }
        }

        #endregion
    }
}
