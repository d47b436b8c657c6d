using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Culture;
using DataModels;
using DravoNix;
using Link;
using Settings;

namespace bitComposer
{
    /// <summary>
    /// The program's start. It loads the settings, the language and the audio engine helper, shows
    /// the splash window, opens the device chosen there, downloads its configuration and opens the
    /// main window with it; then it answers the main window's upload and download requests and
    /// shuts down when the main window closes.
    /// </summary>
    public class App : Application
    {
        public static readonly string BRAND_NAME = AssemblyHelper.GetTrademark(Assembly.GetExecutingAssembly());
        public static readonly string APP_NAME = AssemblyHelper.GetProduct(Assembly.GetExecutingAssembly());
        public static readonly string TITLE = AssemblyHelper.GetTitle(Assembly.GetExecutingAssembly());
        public static readonly string VERSION = AssemblyHelper.GetAssemblyVersion(Assembly.GetExecutingAssembly());
        public const string BIT_DRIVE_WINDOWS_PRODUCT_CODE = "bitDrive.windows";

        /// <summary>
        /// Settings, models, templates and catalogues: the roaming application data folder, in a
        /// subfolder named by the trademark and then the product, as CataloguesHelper has it.
        /// </summary>
        public static readonly string APPDATA_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), BRAND_NAME, APP_NAME);
        public static readonly string DOCUMENTS_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), BRAND_NAME, APP_NAME);
        /// <summary>
        /// The audio engine: aw.engine.dll with its drivers/ and filters/ beside the program.
        /// </summary>
        public static readonly string AUDIO_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dravonix");
        /// <summary>
        /// The data shipped with the program, copied into APPDATA_PATH on the first run.
        /// </summary>
        private static readonly string DATA_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        public static HttpClient client = new HttpClient();

        private SettingsManager settingsManager;
        private CultureManager cultureManager;
        private DravoNixHelper dravoNixHelper;
        private QualeniaSplashWindow splashWindow;
        private MainWindow mainWindow;
        private LinkProtocol linkProtocol;

        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/bitDrive;component/Themes/Application.xaml", UriKind.Relative) });
            CopyShippedData(DATA_PATH, APPDATA_PATH);

            settingsManager = new SettingsManager();
            settingsManager.LoadSettings();
            cultureManager = new CultureManager();
            cultureManager.LanguageCode = settingsManager.LanguageCode;
            cultureManager.IsUnitOfMeaseureInInch = settingsManager.IsUnitOfMeaseureInInch;
            dravoNixHelper = new DravoNixHelper(AUDIO_PATH);

            splashWindow = new QualeniaSplashWindow(settingsManager, cultureManager);
            splashWindow.DeviceSelectEvent += SplashWindow_DeviceSelect;
            splashWindow.ApplicationExitEvent += (sender, args) => Shutdown();
            splashWindow.Show();
        }

        /// <summary>
        /// Copies every shipped file that the application data folder does not hold yet; files
        /// already there, and changed by the user, stay as they are.
        /// </summary>
        private static void CopyShippedData(string source, string target)
        {
            if (!Directory.Exists(source))
                return;

            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string targetFile = Path.Combine(target, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
                if (!File.Exists(targetFile))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                    File.Copy(file, targetFile);
                }
            }
        }

        private async void SplashWindow_DeviceSelect(object sender, DeviceSelectEventArgs e)
        {
            DeviceLink deviceLink;
            switch (e.LinkType)
            {
                case DeviceLinkType.UsbLink: deviceLink = new UsbDeviceLink(); break;
                case DeviceLinkType.SerialLink: deviceLink = new SerialDeviceLink(); break;
                case DeviceLinkType.NetworkLink: deviceLink = new NetworkDeviceLink(); break;
                default: deviceLink = new OfflineDeviceLink(); break;
            }
            LinkProtocol link = new LinkProtocol(deviceLink);

            splashWindow.SetDownloadLayout(true);
            DownloadFromDevice download = new DownloadFromDevice(e.Info, link, splashWindow);
            download.ProgressChanged += (s, percentage) => splashWindow.SetProgress(percentage);
            await Task.Run(() => download.RunAndWait(Timeout.Infinite));

            if (download.ReturnCode != 0 || download.Configuration == null)
            {
                splashWindow.SetDownloadLayout(false);
                link.Dispose();
                // A device that would not open is taken as busy (held by another program).
                if (download.ReturnCode == (int)LinkProtocol.ERR_CODE.MISMATCH_PROTOCOL)
                    splashWindow.ConfigurationMismatch();
                else if (download.ReturnCode == -1)
                    splashWindow.CommunicationBusyDevice();
                else
                    splashWindow.CommunicationError();
                return;
            }

            linkProtocol = link;
            mainWindow = new MainWindow(linkProtocol, download.Configuration, download.AudioConfiguration, settingsManager, dravoNixHelper, cultureManager);
            mainWindow.UploadToDeviceRequested += MainWindow_UploadToDeviceRequested;
            mainWindow.DownloadFromDeviceRequested += MainWindow_DownloadFromDeviceRequested;
            mainWindow.OnMainWindowClose += MainWindow_OnMainWindowClose;
            MainWindow = mainWindow;
            mainWindow.Show();
            splashWindow.Close();
        }

        /// <summary>
        /// The main window goes on after its upload and download requests as if the work were done
        /// (it restarts the ping, marks the device connected, resets the progress): so each request
        /// returns when the work has ended, while the dispatcher keeps running to show its progress.
        /// </summary>
        private void MainWindow_UploadToDeviceRequested(object sender, MainWindow.UploadToDeviceEventArgs e)
        {
            linkProtocol = e.LinkProtocol;
            mainWindow.SetUploadToDeviceLayout(true);
            UploadToDevice upload = new UploadToDevice(e.LinkProtocol, e.DeviceConfiguration, mainWindow);
            upload.ProgressChanged += (s, percentage) => mainWindow.SetProgress(percentage);
            WaitWithDispatcher(() => upload.RunAndWait(Timeout.Infinite));
            mainWindow.SetProgress(0);
            mainWindow.SetUploadToDeviceLayout(false);

            if (upload.ReturnCode == 0)
                mainWindow.UploadToDeviceCompleted(e.DeviceConfiguration);
            else
                mainWindow.CommunicationError();
        }

        private void MainWindow_DownloadFromDeviceRequested(object sender, MainWindow.DownloadFromDeviceEventArgs e)
        {
            linkProtocol = e.LinkProtocol;
            mainWindow.SetDownloadFromDeviceLayout(true);
            DownloadFromDevice download = new DownloadFromDevice(e.Info, e.LinkProtocol, mainWindow);
            download.ProgressChanged += (s, percentage) => mainWindow.SetProgress(percentage);
            WaitWithDispatcher(() => download.RunAndWait(Timeout.Infinite));
            mainWindow.SetProgress(0);
            mainWindow.SetDownloadFromDeviceLayout(false);

            if (download.ReturnCode == 0 && download.Configuration != null)
                mainWindow.DownloadFromDeviceCompleted(download.Configuration, download.AudioConfiguration);
            else
                mainWindow.CommunicationError();
        }

        /// <summary>
        /// Runs the work on the thread pool and returns when it has ended, running the
        /// dispatcher's queue (progress reports, rendering) meanwhile.
        /// </summary>
        private static void WaitWithDispatcher(Func<bool> work)
        {
            DispatcherFrame frame = new DispatcherFrame();
            Task.Run(work).ContinueWith(task => frame.Continue = false);
            Dispatcher.PushFrame(frame);
        }

        private void MainWindow_OnMainWindowClose(object sender, EventArgs e)
        {
            Shutdown();
        }

        /// <summary>
        /// The link's worker thread keeps the process alive until the link is disposed, so the
        /// last link opened is closed and disposed here, whichever way the program ends.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (linkProtocol != null)
            {
                if (linkProtocol.Connection.IsOpen)
                    linkProtocol.Connection.CloseDevice();
                linkProtocol.Dispose();
                linkProtocol = null;
            }
            base.OnExit(e);
        }

        /// <summary>
        /// Starts a new instance of the program and ends this one.
        /// </summary>
        public void RestartApplication()
        {
            System.Diagnostics.Process.Start(Assembly.GetExecutingAssembly().Location);
            Shutdown();
        }
    }
}
