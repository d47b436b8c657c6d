/*
 * These are the main window's toolbar and button handlers. They switch the monitor view off,
 * program the device after a validation prompt, and open the report, settings, audio settings,
 * help and info. They also reset the device to factory defaults. The file also holds the limits
 * for frequency, gain and the RTA scale, the file extensions, and the event-argument classes and
 * delegates for device upload, download, selection and telemetry. The handlers work through state
 * kept in other parts of MainWindow, such as deviceConfiguration, IORoutingControl, the culture
 * manager and the dialog helpers.
 */
using System;
using System.Windows;

using Controls;

using Culture;
using Interfaces;

using Link;

namespace bitComposer
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDestroyer
    {
        #region Main Window DataRouter to Controls

        /// <summary>
        /// Monitor is alternative view of spectrum.
        /// When Monitor is off the [RTA][A][R] combo enabled.
        /// </summary>
        private void MonitorToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // MonitorControl may be null; in that case only the graph and button states below are
            // updated.
            if (MonitorControl != null)
            {
                MonitorControl.ResetDravoNixHelper();

                // In the reduced output view, the monitor's resize toggle is unchecked before the
                // control is hidden.
                if (OutputPanel.IsOutputReducedView == true)
                {
                    MonitorControl.PART_GraphResizeToggleButton.IsChecked = false;
                }

                MonitorControl.Visibility = System.Windows.Visibility.Collapsed;
                // Clearing every bound input detaches the hidden monitor from the configuration
                // and commands. They stay null until something assigns them again.
                MonitorControl.LanguagePack = null;
                MonitorControl.Zone = null;
                MonitorControl.Sources = null;
                MonitorControl.OutputChannels = null;
                MonitorControl.Mixers = null;
                MonitorControl.Groups = null;
                MonitorControl.AudioDeviceConfiguration = null;
                MonitorControl.AudioAndGraphSettingsManager = null;
                MonitorControl.AudioDeviceMonitorProbeChangedCommand = null;
            }

            if (GraphControl != null)
            {
                // The graph replaces the monitor as the visible view.
                GraphControl.Visibility = System.Windows.Visibility.Visible;
            }

            AudioSettingsButton.IsEnabled = true;
            RtaToggleButton.IsEnabled = true;
        }

        #endregion

        #region Main Window (bitComposer) Event Handler functions

        private void ProgramDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            // Starts as Cancel, so any result not matched below ends in the plain return.
            var resultDialog = DialogBase.DialogBaseResult.Cancel;

            // With an empty validator report, a localized Yes/No confirmation is enough.
            if (ValidatorReportEmpty())
            {
                // No Warning or Error, can continue
                resultDialog = Controls.DialogMessageBox.Show(CultureManager.GetString(cultureManager.LanguagePack, "1.2.3"),
                                                    CultureManager.GetString(cultureManager.LanguagePack, "1.2.0"),
                                                    CultureManager.GetButtonsString(cultureManager.LanguagePack),
                                                    DialogBase.DialogBaseVisibleButtons.YesNo,
                                                    DialogBase.DialogBaseButtonsPosition.Center,
                                                    this);
            }
            else
            {
                // There are Warnings or Errors, I have to ask
                var buttons = new string[]
                {
                    CultureManager.GetString(cultureManager.LanguagePack, "91.0"),
                    CultureManager.GetString(cultureManager.LanguagePack,"92.0"),
                    CultureManager.GetString(cultureManager.LanguagePack,"95.0"),
                };

                // The three localized labels become custom buttons. Only the Custom1 and Custom3
                // results are acted on below.
                resultDialog = DialogMessageBox.Show(CultureManager.GetString(cultureManager.LanguagePack, "1.2.3"),
                                                      CultureManager.GetString(cultureManager.LanguagePack, "1.2.0"),
                                                      buttons,
                                                      DialogBase.DialogBaseButtonsPosition.Center,
                                                      this);
            }

            // Either Yes from the plain prompt or Custom1 from the warning prompt programs the
            // device.
            if (resultDialog == DialogBase.DialogBaseResult.Yes || resultDialog == DialogBase.DialogBaseResult.Custom1)
            {
                FinalizeDevice();
            }
            else if (resultDialog == DialogBase.DialogBaseResult.Custom3)
            {
                // Custom3 opens the validator panel instead of programming.
                OpenValidatorPanel();
            }
            else
            {
                return;
            }
        }

        private void ReportButton_Click(object sender, RoutedEventArgs e)
        {
            // The report gets the current configuration and file name and is owned by the window
            // that holds this control. ShowDialog blocks until the report closes.
            var report = new ReportWindow(deviceConfiguration, fileNameDeviceConfiguration, Window.GetWindow(this));
            report.ShowDialog();
            return;
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Saves the focused output channel before the settings handler can change it.
            byte IndexChannelFocus = IORoutingControl.CurrentOutputChannel;
            OnSettingsClicked(sender, e);

            // If the channel is unchanged, the same value is written back through the property
            // setter.
            if (IORoutingControl.CurrentOutputChannel == IndexChannelFocus)
            {
                IORoutingControl.CurrentOutputChannel = IndexChannelFocus;
            }
            RefreshOutputChannelSelected();

            // CurrentMemory and CurrentOutputChannel use 0 for none and count from 1, while
            // Equalizers is indexed from 0. For example, memory 2 and channel 3 read Equalizers[1,
            // 2]. Only an equalizer of Type 1 switches to the pinpoint layout for the selected
            // section.
            if (deviceConfiguration.Device.CurrentMemory > 0 &&
                IORoutingControl.CurrentOutputChannel > 0 &&
                deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].Type == 1)
            {
                SetLayoutSectionPinpoint(EqualizerControl.SelectedSection);
            }
        }

        private void AudioSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            OnAudioSettingsClicked(sender, e);
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens help for the current HelpId.
            ShowHelp(HelpId);
        }

        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            OnInfoClicked(sender, e);
        }

        private void ResetFactoryDefaultButton_Click(object sender, System.EventArgs e)
        {
            // Asks for localized confirmation before resetting to factory defaults.
            var yesOrNotDialog = DialogMessageBox.Show(CultureManager.GetString(cultureManager.LanguagePack, "17.0.1.1"),
                                                       CultureManager.GetString(cultureManager.LanguagePack, "17.0.1"),
                                                       CultureManager.GetButtonsString(cultureManager.LanguagePack),
                                                       DialogBase.DialogBaseVisibleButtons.YesNo,
                                                       DialogBase.DialogBaseButtonsPosition.Center,
                                                       this);

            // Only No stops here; any other result continues with the reset.
            if (yesOrNotDialog == DialogBase.DialogBaseResult.No)
            {
                // No nothing otheR
                return;
            }
            
            // A false result aborts the reset before the file name or views are touched.
            if (CheckChanges_Configuration() == false)
            {
                return;
            }

            // The reset configuration has no file, so the name is cleared and the title is
            // refreshed.
            fileNameDeviceConfiguration = "";
            UpdateTitle();

            // Unchecking the toggle raises its Unchecked event, which runs
            // MonitorToggleButton_Unchecked above.
            if (MonitorToggleButton.IsChecked == true)
            {
                MonitorToggleButton.IsChecked = false;
            }

            if (OutputPanel.IsOutputReducedView == true)
            {
                // Returns the graph's resize toggle to unchecked when the output panel is in
                // reduced view.
                GraphControl.PART_GraphResizeToggleButton.IsChecked = false;
            }

            // Sets the download-from-device layout to off before the reset command runs.
            SetDownloadFromDeviceLayout(false);

            // The reset command runs with a null parameter, and only when
            // CommandRequest_CanExecute allows it.
            if (this.CommandRequest_CanExecute(null) == true)
            {
                this.Command_ResetFactoryDefaultDevice(null);
            }

            // When a device is connected, its configuration is downloaded again after the reset.
            if (IsDeviceConnected == true)
            {
                DownloadFromDevice();
            }
        }
        #endregion

        #region Windows Functions

        /// <summary>
        /// Call this function to Toggle off unwanted Button from MainTooBar
        /// </summary>
        private void DisableMainWindowCloseButton()
        {
            // MF_BYCOMMAND | MF_GRAYED
            EnableMenuItem(GetSystemMenu(new System.Windows.Interop.WindowInteropHelper((Window)this).Handle, false), SC_CLOSE, 0x00000001);
        }

        /// <summary>
        /// Call this function to Toggle on wanted Button on MainTooBar
        /// </summary>
        private void EnableMainWindowCloseButton()
        {
            // MF_BYCOMMAND | MF_ENABLED
            EnableMenuItem(GetSystemMenu(new System.Windows.Interop.WindowInteropHelper((Window)this).Handle, false), SC_CLOSE, 0x00000000);
        }
        #endregion

        #region Constants and Properties

        /// <summary>
        /// RTA A range spans 50 dB, from -75 to -25.
        /// </summary>
        public const double MIN_DB_RTA_A = -75d;

        public const double MAX_DB_RTA_A = -25d;

        /// <summary>
        /// Vertical scale grid: 5 dB steps between -160 and 40 dB, giving 40 steps over 200 dB.
        /// </summary>
        private static double VERTICAL_SCALE_STEP_DB { get; } = 5d;

        private static double VERTICAL_SCALE_INF_LIM { get; } = -160d;

        private static double VERTICAL_SCALE_SUP_LIM { get; } = 40d;

        /// <summary>
        /// Extension for plot data files.
        /// </summary>
        public static readonly string PLOTDATA_FILE_EXT = "txt";

        public static readonly string CONFIGURATION_FILE_EXT = "cfg";

        /// <summary>
        /// Static initializers run in textual order, so CONFIGURATION_FILE_EXT is already set and
        /// this gives "noname.cfg". If it were declared below, Concat would treat the null as empty
        /// and give "noname.".
        /// </summary>
        private static readonly string DEFAULT_FILENAME = string.Concat("noname", ".", CONFIGURATION_FILE_EXT);

        /// <summary>
        /// Frequency limits cover 20 Hz to 20 kHz.
        /// </summary>
        public const float MIN_FREQUENCY = 20f;

        public const float MAX_FREQUENCY = 20000f;

        /// <summary>
        /// A high shelf starts no lower than 8 kHz, and a low shelf reaches no higher than 1 kHz.
        /// </summary>
        public static float MIN_FREQUENCY_HIGHSHELV { get; } = 8000f;

        public static float MAX_FREQUENCY_LOWSHELV { get; } = 1000f;

        /// <summary>
        /// Gain is limited to ±24 dB.
        /// </summary>
        public static double MIN_DB { get; } = -24d;

        public static double MAX_DB { get; } = 24d;

        /// <summary>
        /// Two opacity levels, 0.6 and full.
        /// </summary>
        public static double OPACITY_HALF { get; } = 0.6;

        public static double OPACITY_FULL { get; } = 1d;

        /// <summary>
        /// A byte holding a delay of 5 ms.
        /// </summary>
        public const byte WAIT_DELAY_COMMAND_INMS = 5;
        #endregion

        #region Event Args and Delegates

        /// <summary>
        /// Carries the link and the configuration for an upload. Private setters make both
        /// read-only after construction.
        /// </summary>
        public class UploadToDeviceEventArgs : EventArgs
        {
            public LinkProtocol LinkProtocol { get; private set; }

            public DeviceData.DeviceConfiguration DeviceConfiguration { get; private set; }

            public UploadToDeviceEventArgs(LinkProtocol linkProtocol, DeviceData.DeviceConfiguration deviceConfiguration)
            {
                LinkProtocol = linkProtocol;
                DeviceConfiguration = deviceConfiguration;
            }
        }

        /// <summary>
        /// Carries the device info and the link for a download request.
        /// </summary>
        public class DownloadFromDeviceEventArgs : EventArgs
        {
            public DeviceInfo Info { get; private set; }

            public LinkProtocol LinkProtocol { get; private set; }

            public DownloadFromDeviceEventArgs(DeviceInfo info, LinkProtocol linkProtocol)
            {
                Info = info;
                LinkProtocol = linkProtocol;
            }
        }

        /// <summary>
        /// Device telemetry values are reported as floats.
        /// </summary>
        public delegate void BatteryVoltageEventHandler(object sender, float batteryVoltage);

        public delegate void DeviceTemperatureEventHandler(object sender, float deviceTemperature);

        public delegate void DownloadFromDeviceRequestedEventHandler(object sender, DownloadFromDeviceEventArgs e);

        /// <summary>
        /// Clip state for inputs and outputs arrives as byte arrays.
        /// </summary>
        public delegate void InputsDigitalClipsEventHandler(object sender, byte[] digitalClips);

        public delegate void OutputsDigitalClipsEventHandler(object sender, byte[] digitalClips);

        /// <summary>
        /// Handler signature for upload requests that carry UploadToDeviceEventArgs.
        /// </summary>
        public delegate void UploadToDeviceRequestedEventHandler(object sender, UploadToDeviceEventArgs e);
        #endregion
    }

    /// <summary>
    /// Declared at namespace level rather than nested in MainWindow. It pairs a selected device's
    /// info with its link type.
    /// </summary>
    public class DeviceSelectEventArgs : EventArgs
    {
        public DeviceInfo Info { get; private set; }

        public DeviceLinkType LinkType { get; private set; }

        public DeviceSelectEventArgs(DeviceInfo info, DeviceLinkType linkType)
        {
            Info = info;
            LinkType = linkType;
        }
    }
}
