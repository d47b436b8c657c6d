/*
 * Drives a startup window that lets the user pick a device over USB, serial, network or offline,
 * and shows a news feed beside it. OnApplyTemplate labels the four connection radio buttons and
 * starts two threads: one rebuilds the device list, the other loads the feed. A one-shot
 * System.Threading.Timer, re-armed after each tick, repeats the device refresh every few seconds.
 * Pressing a device item stops the timer, and releasing it raises DeviceSelectEvent with the
 * item's DeviceInfo and link type. Closing the window stops the timer and waits for both threads;
 * only the close button also raises ApplicationExitEvent.
 */
using System;
using System.Net.Http;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Xml;
using System.ServiceModel.Syndication;
using System.Reflection;
using Culture;

namespace bitComposer
{
    public partial class QualeniaSplashWindow : Window
    {
        /// <summary>
        /// Auto-refresh period in milliseconds for the device list; it is copied into
        /// refreshDeviceListTimeoutInMs, and a value of 0 there turns auto-refresh off in
        /// StartTimer.
        /// </summary>
        private const int REFRESH_DEVICE_LIST_TIMEOUT_IN_MS = 3000;

        #region PROPERTIES
        public string SplashSoftwareVersion { get => Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        #endregion

        #region VARIABLES

        /// <summary>
        /// Stored as ushort, so any period set here must stay within 0..65535 ms; 3000 fits.
        /// </summary>
        private ushort refreshDeviceListTimeoutInMs = REFRESH_DEVICE_LIST_TIMEOUT_IN_MS;
        /// <summary>
        /// These four strings are written into both the radio buttons' Name and each device item's
        /// Name, and PART_ConnectionTypeRadioButton_Checked relies on the two matching to decide
        /// which items stay visible.
        /// </summary>
        private string Usb_ConnectionType = "Usb";
        private string Serial_ConnectionType = "Serial";
        private string Network_ConnectionType = "Network";
        private string Offline_ConnectionType = "Offline";
        private string urlFeedsRSS = "https://news.example/feed/?post_type=news";
        /// <summary>
        /// Starts at DateTimeOffset.MinValue, so the first feed whose LastUpdatedTime is later than
        /// that is drawn; the feed is redrawn only when it reports a newer time than the one stored
        /// here.
        /// </summary>
        private DateTimeOffset feedsRSSLastUpdatedTime;
        /// <summary>
        /// Serial, network and offline devices are listed only when their ProductCode starts with
        /// this prefix (ordinal-style, case-sensitive, invariant culture); USB devices are filtered
        /// by PID instead.
        /// </summary>
        private readonly string QUALENIA_PRODUCT_CODE_PREFIX = "66755";
        /// <summary>
        /// Worker threads for the device list and the feed; threadDeviceList is replaced by
        /// RefreshDeviceList each time a new refresh starts, and both are joined on close.
        /// </summary>
        private Thread threadDeviceList = null;
        private Thread threadFeedsRSS = null;
        /// <summary>
        /// Created disarmed in the constructor; DestroyTimer sets it to null, after which
        /// StartTimer, StopTimer and the device press handler do nothing.
        /// </summary>
        private Timer refreshDeviceListTimer = null;
        private Settings.SettingsManager settingsManager;
        private Culture.CultureManager cultureManager;
        #endregion

        #region DELEGATES

        /// <summary>
        /// ApplicationExitEvent delegate event raised when user Closes the Splash Window
        /// </summary>
        public EventHandler ApplicationExitEvent;

        /// <summary>
        /// DeviceSelect delegate event raised when user selects a device from the device list
        /// </summary>
        public DeviceSelectEventHandler DeviceSelectEvent;

        #endregion

        #region CONSTRUCTOR
        public QualeniaSplashWindow(Settings.SettingsManager sm, Culture.CultureManager cm)
        {
            // The template parts used below must exist before the timer is armed, since a tick
            // leads to RefreshDevicesListWorker, which reads them.
            InitializeComponent();
            settingsManager = sm;
            cultureManager = cm;
            // Due time and period both Infinite, so the timer is created idle and fires nothing
            // until StartTimer calls Change.
            refreshDeviceListTimer = new Timer(RefreshDeviceListTimerExpired, this, Timeout.Infinite, Timeout.Infinite);
            // Arms the first one-shot tick refreshDeviceListTimeoutInMs from now; with the default
            // that is 3000 ms.
            StartTimer();
        }
        #endregion

        public void SetProgress(double percentage)
        {
            // Invoke marshals the update to the UI thread and makes the calling thread wait until
            // the value is set, so any thread reporting download progress may call this.
            this.Dispatcher.Invoke(() => {
                PART_ProgressBar.Value = percentage;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// While a download runs (enable true) the progress area is shown and device choice is
        /// blocked by disabling the connection controls and the refresh button; passing false
        /// reverses both.
        /// </summary>
        public void SetDownloadLayout(bool enable)
        {
            this.Dispatcher.Invoke(() => {
                ProgressGrid.Visibility = enable ? Visibility.Visible : Visibility.Collapsed;
            }, System.Windows.Threading.DispatcherPriority.Normal);

            this.Dispatcher.Invoke(() => {
                PART_ConnectionsManagement.IsEnabled = !enable;
                // The refresh button is checked for null because it may be absent from the
                // template, while PART_ConnectionsManagement is used directly.
                if (PART_RefreshButton != null)
                {
                    PART_RefreshButton.IsEnabled = !enable;
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        public void CommunicationError()
        {
            // All three error dialogs share the title key "1.3.0" and differ only in the message
            // key; the owner is this window and the calling thread waits until Invoke returns.
            this.Dispatcher.Invoke(() => {
                Controls.DialogMessageBox.Show(
                    CultureManager.GetString(cultureManager.LanguagePack, "1.3.4"),
                    CultureManager.GetString(cultureManager.LanguagePack, "1.3.0"),
                    CultureManager.GetButtonsString(cultureManager.LanguagePack),
                    Controls.DialogBase.DialogBaseVisibleButtons.Ok,
                    Controls.DialogBase.DialogBaseButtonsPosition.Center,
                    this);
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        public void CommunicationBusyDevice()
        {
            // Same dialog layout as CommunicationError, with the message key "1.3.6".
            this.Dispatcher.Invoke(() => {
                Controls.DialogMessageBox.Show(
                    CultureManager.GetString(cultureManager.LanguagePack, "1.3.6"),
                    CultureManager.GetString(cultureManager.LanguagePack, "1.3.0"),
                    CultureManager.GetButtonsString(cultureManager.LanguagePack),
                    Controls.DialogBase.DialogBaseVisibleButtons.Ok,
                    Controls.DialogBase.DialogBaseButtonsPosition.Center,
                    this);
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        public void ConfigurationMismatch()
        {
            // Same dialog layout as CommunicationError, with the message key "1.3.2".
            this.Dispatcher.Invoke(() => {
                Controls.DialogMessageBox.Show(
                    CultureManager.GetString(cultureManager.LanguagePack, "1.3.2"),
                    CultureManager.GetString(cultureManager.LanguagePack, "1.3.0"),
                    CultureManager.GetButtonsString(cultureManager.LanguagePack),
                    Controls.DialogBase.DialogBaseVisibleButtons.Ok,
                    Controls.DialogBase.DialogBaseButtonsPosition.Center,
                    this);
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        #region PROTECTED

        /// <summary>
        /// Builds the window's visible labels once the template is applied, then wires events and
        /// starts the first device refresh and the feed load. Every text falls back to a fixed
        /// English string when no CultureManager was supplied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Clears any items already present so the worker started below fills the list from
            // empty.
            PART_DeviceList.Children.Clear();

            // Renaming the radio buttons here to the connection-type strings is what lets device
            // items, named the same way, be matched to their button.
            SetRadioButtonContentName(PART_UsbRadioButton, Usb_ConnectionType, "USB", "QualeniaSplash.UsbDrawing");
            SetRadioButtonContentName(PART_SerialRadioButton, Serial_ConnectionType, "SERIAL", "QualeniaSplash.SerialDrawing");
            SetRadioButtonContentName(PART_NetworkRadioButton, Network_ConnectionType, "NETWORK", "QualeniaSplash.NetworkDrawing");
            SetRadioButtonContentName(PART_OfflineRadioButton, Offline_ConnectionType, "OFFLINE", "QualeniaSplash.OfflineDrawing");

            if (PART_SelectDeviceTextBlock != null)
            {
                if (cultureManager != null)
                {
                    PART_SelectDeviceTextBlock.Text = CultureManager.GetString(cultureManager.LanguagePack, "0.0.1");
                }
                else
                {
                    PART_SelectDeviceTextBlock.Text = "Select device";
                }
            }

            if (PART_FeedRSSTextBlock != null)
            {
                if (cultureManager != null)
                {
                    PART_FeedRSSTextBlock.Text = CultureManager.GetString(cultureManager.LanguagePack, "0.0.2");
                }
                else
                {
                    PART_FeedRSSTextBlock.Text = "Blog feed:";
                }
            }

            if (PART_RefreshButton != null)
            {
                // Lets the tooltip still show while SetDownloadLayout has disabled the button
                // during a download.
                ToolTipService.SetShowOnDisabled(PART_RefreshButton, true);
                if (cultureManager != null)
                {
                    PART_RefreshButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "0.1.1");
                }
                else
                {
                    PART_RefreshButton.ToolTip = "Refresh device list";
                }
            }

            if (PART_CloseButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_CloseButton, true);
                if (cultureManager != null)
                {
                    PART_CloseButton.ToolTip = CultureManager.GetString(cultureManager.LanguagePack, "0.1.2");
                }
                else
                {
                    PART_CloseButton.ToolTip = "Close";
                }
            }

            // Hooks the window's Closed event so that closing by any means, not only the close
            // button, stops the timer and joins the threads.
            this.Closed += SplashWindow_Closed;
            // USB is checked before the Checked handlers are attached, so this initial selection
            // does not start an extra refresh on top of the worker started below.
            PART_UsbRadioButton.IsChecked = true;
            PART_UsbRadioButton.Checked += PART_ConnectionTypeRadioButton_Checked;
            PART_SerialRadioButton.Checked += PART_ConnectionTypeRadioButton_Checked;
            PART_NetworkRadioButton.Checked += PART_ConnectionTypeRadioButton_Checked;
            PART_OfflineRadioButton.Checked += PART_ConnectionTypeRadioButton_Checked;

            // Both threads are created as STA; this is also where threadDeviceList first becomes
            // non-null, which RefreshDeviceList and the timer tick depend on. A failure to start
            // either thread is shown to the user in a message box.
            try
            {
                threadDeviceList = new Thread(new ThreadStart(RefreshDevicesListWorker));
                threadDeviceList.SetApartmentState(ApartmentState.STA);
                threadDeviceList.Start();

                threadFeedsRSS = new Thread(new ThreadStart(RefreshFeedsRSSWorker));
                threadFeedsRSS.SetApartmentState(ApartmentState.STA);
                threadFeedsRSS.Start();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message + " - " + exc.Data.ToString());
            }
        }

        #endregion

        #region PRIVATE

        #region EVENT

        #region BUTTON

        /// <summary>
        /// Runs when any connection radio button becomes checked: items whose Name equals the
        /// checked button's Name are shown and the rest collapsed, then a new refresh is requested.
        /// </summary>
        private void PART_ConnectionTypeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if ((PART_DeviceList != null) &&
                (sender is RadioButton))
            {
                RadioButton radioButton = ((RadioButton)sender);

                // The foreach casts every child to TextBlock, so PART_DeviceList is expected to
                // hold only the TextBlocks the worker adds.
                foreach (TextBlock textBlock in PART_DeviceList.Children)
                {
                    if (textBlock.Name == radioButton.Name)
                    {
                        textBlock.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        textBlock.Visibility = Visibility.Collapsed;
                    }
                }
                // RefreshDeviceList starts a worker only if none is running; if one is already
                // running this choice is shown only at the next timer tick or manual refresh.
                RefreshDeviceList();
            }
        }

        /// <summary>
        /// Replaces a radio button's content with a horizontal icon-plus-label panel and sets its
        /// Name to the given connection type. A null button is skipped, and both resource keys must
        /// exist because FindResource throws when a key is missing.
        /// </summary>
        private void SetRadioButtonContentName(RadioButton radioButton, string connectionType, string radioButton_text, string radioButton_icon_drawing)
        {
            if (radioButton == null)
            {
                return;
            }

            StackPanel radioButtonContent = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };

            Label radioButtonIcon = new Label
            {
                Width = 22,
                Height = 22,
                Padding = new Thickness(0),
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Foreground = (Brush)this.FindResource("QualeniaSplash.Window.White"),
                Style = (Style)this.FindResource(radioButton_icon_drawing)
            };

            TextBlock radioButtonText = new TextBlock
            {
                Text = radioButton_text,
                Margin = new Thickness(4, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Foreground = (Brush)this.FindResource("QualeniaSplash.Window.White")
            };

            radioButtonContent.Children.Add(radioButtonIcon);
            radioButtonContent.Children.Add(radioButtonText);

            // This Name is the key PART_ConnectionTypeRadioButton_Checked compares with device
            // item names.
            radioButton.Name = connectionType;
            radioButton.Content = radioButtonContent;
        }
        #endregion

        #region DRAGGING

        /// <summary>
        /// Attached as PreviewMouseLeftButtonDown on every device item, so it runs on press, before
        /// the item's MouseLeftButtonUp selection handler. It interrupts a running refresh, cancels
        /// pending requests on the shared HttpClient and stops the timer, so a refresh cannot clear
        /// and rebuild the list between press and release.
        /// </summary>
        private void DeviceItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (((sender as TextBlock) != null) &&
                (refreshDeviceListTimer != null))
            {
                // Interrupt only raises ThreadInterruptedException when the worker blocks or
                // waits; RefreshDevicesListWorker catches that exception and ends without error.
                if (threadDeviceList.IsAlive == true)
                {
                    threadDeviceList.Interrupt();
                }
                // cancel pending timeout http requests to avoid exceptions
                if (App.client != null)
                {
                    App.client.CancelPendingRequests();
                }
                // Once DestroyTimer has run, refreshDeviceListTimer is null and the whole block is
                // skipped.
                StopTimer();
            }
        }

        /// <summary>
        /// On release over a USB item it stops the timer, marks the item highlighted, and raises
        /// DeviceSelectEvent with the item's DeviceInfo and the USB link type.
        /// </summary>
        private void UsbItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (((sender as TextBlock) != null))
            {
                StopTimer();
                (sender as TextBlock).Background = (Brush)this.FindResource("QualeniaSplash.Window.Highlighted");
                // Tag holds the DeviceInfo the worker stored when it built the item, so the cast
                // matches only items created by RefreshDevicesListWorker.
                Link.DeviceInfo deviceInfo= (Link.DeviceInfo)((sender as TextBlock).Tag);
                DeviceSelectEvent?.Invoke(this, new DeviceSelectEventArgs(deviceInfo, Link.DeviceLinkType.UsbLink));
            }
        }

        /// <summary>
        /// Same steps as UsbItem_MouseLeftButtonUp, reporting the serial link type.
        /// </summary>
        private void SerialItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (((sender as TextBlock) != null))
            {
                StopTimer();
                (sender as TextBlock).Background = (Brush)this.FindResource("QualeniaSplash.Window.Highlighted");
                Link.DeviceInfo deviceInfo = (Link.DeviceInfo)((sender as TextBlock).Tag);
                DeviceSelectEvent?.Invoke(this, new DeviceSelectEventArgs(deviceInfo, Link.DeviceLinkType.SerialLink));
            }
        }

        /// <summary>
        /// Same steps as UsbItem_MouseLeftButtonUp, reporting the network link type.
        /// </summary>
        private void NetworkItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (((sender as TextBlock) != null))
            {
                StopTimer();
                (sender as TextBlock).Background = (Brush)this.FindResource("QualeniaSplash.Window.Highlighted");
                Link.DeviceInfo deviceInfo = (Link.DeviceInfo)((sender as TextBlock).Tag);
                DeviceSelectEvent?.Invoke(this, new DeviceSelectEventArgs(deviceInfo, Link.DeviceLinkType.NetworkLink));
            }
        }

        /// <summary>
        /// Same steps as UsbItem_MouseLeftButtonUp, reporting the offline link type.
        /// </summary>
        private void OfflineItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (((sender as TextBlock) != null))
            {
                StopTimer();
                (sender as TextBlock).Background = (Brush)this.FindResource("QualeniaSplash.Window.Highlighted");
                Link.DeviceInfo deviceInfo = (Link.DeviceInfo)((sender as TextBlock).Tag);
                DeviceSelectEvent?.Invoke(this, new DeviceSelectEventArgs(deviceInfo, Link.DeviceLinkType.OfflineLink));
            }
        }

        #endregion

        #region TIMER

        /// <summary>
        /// Arms a single tick rather than a periodic timer; RefreshDeviceListTimerExpired arms the
        /// next one after its refresh returns, so ticks never overlap. Calling it again restarts
        /// the countdown from the full period.
        /// </summary>
        private void StartTimer()
        {
            if (refreshDeviceListTimer == null)
            {
                return;
            }

            // A period of 0 means no auto-refresh, so the timer is left disarmed instead of firing
            // immediately.
            if (refreshDeviceListTimeoutInMs == 0)
            {
                StopTimer();
            }
            else
            {
                refreshDeviceListTimer.Change(refreshDeviceListTimeoutInMs, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Invoke waits until RefreshDeviceList has run on the UI
        /// thread at Background priority, and only then is the next tick armed, giving one refresh
        /// request per period plus its own run time.
        /// </summary>
        private void RefreshDeviceListTimerExpired(Object stateInfo)
        {
            // update devicelist with auto refresh
            this.Dispatcher.Invoke(() => {
                RefreshDeviceList();
            }, System.Windows.Threading.DispatcherPriority.Background);
            StartTimer();
        }

        /// <summary>
        /// Disarms without disposing, so StartTimer can arm the same timer again later.
        /// </summary>
        private void StopTimer()
        {
            if (refreshDeviceListTimer == null)
            {
                return;
            }

            refreshDeviceListTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Disposes the timer and drops the reference, so later timer calls return early; the close
        /// handlers call StopTimer first.
        /// </summary>
        private void DestroyTimer()
        {
            if (refreshDeviceListTimer == null)
            {
                return;
            }

            refreshDeviceListTimer.Dispose();
            refreshDeviceListTimer = null;
        }

        #endregion

        #endregion

        /// <summary>
        /// Starts a new STA worker only when the previous one has finished, so repeated requests
        /// from the timer, F5, the refresh button or a radio change collapse into one running
        /// refresh. threadDeviceList must already have been created by OnApplyTemplate.
        /// </summary>
        private void RefreshDeviceList()
        {
            if (threadDeviceList.IsAlive == false)
            {
                threadDeviceList = new Thread(new ThreadStart(RefreshDevicesListWorker));
                threadDeviceList.SetApartmentState(ApartmentState.STA);
                threadDeviceList.Start();
            }
        }

        /// <summary>
        /// Rebuilds the device list for the checked connection type. The whole rebuild, device
        /// queries included, runs inside one Dispatcher.Invoke at Send priority, so it executes on
        /// the UI thread while this thread waits for it.
        /// </summary>
        private void RefreshDevicesListWorker()
        {
            if (PART_DeviceList == null)
            {
                return;
            }

            try
            {
            // Catches ThreadInterruptedException, thrown when DeviceItem_MouseLeftButtonDown or a
            // close handler interrupts this thread while it waits for the Invoke.
            this.Dispatcher.Invoke(() => {
                // Clears every item first, including those of other connection types, so after a
                // refresh the list holds only devices of the checked type.
                PART_DeviceList.Children.Clear();

                //*********************** USB ***********************
                if (PART_UsbRadioButton.IsChecked == true)
                {
                    try
                    {
                        // Each connection block has its own empty catch, so a failing query leaves
                        // that type's list empty and the window keeps running.
                        UsbLink.DeviceReport[] devices = UsbLink.UsbHidLink.GetAvailableDeviceList(new UsbLink.ByteArray(Link.DeviceInfo.Query), Link.UsbDeviceLink.TELRETOR_VID);

                        if (devices != null)
                        {
                            // Items get a " (UniqueDeviceIdentifier)" suffix when devices.Length >
                            // 1, which counts every report returned, including those later skipped
                            // by the PID test.
                            for (int i = 0; i < devices.Length; i++)
                            {
                                //Look for Product ID in deviceAddress
                                string pidValue = Array.Find<string>(devices[i].deviceAddress.ToLower().Split('\\', '&'), o => o.Contains("pid_"));
                                
                                //if pidValue contains PID value truncate pid_ prefix and use it
                                if (!string.IsNullOrEmpty(pidValue) && (pidValue.Length >= 8))
                                {
                                    // The PID field is found by lower-casing the address and
                                    // splitting on '\' and '&'. For example, the segment
                                    // "pid_1a2b" is 8 long and becomes "1a2b". A shorter segment
                                    // such as "pid_12" stays whole, so the hex parse below throws
                                    // and the device is dropped.
                                    pidValue = pidValue.Substring(4, 4);
                                }

                                // An address with no "pid_" segment gets a null pidValue and
                                // produces no item at all.
                                if (!string.IsNullOrEmpty(pidValue))
                                {
                                    try
                                    {
                                        //if device PID is not contained in the mask we need, drop it
                                        UInt16 pid = (UInt16)(Convert.ToUInt16(pidValue, 16) & Link.UsbDeviceLink.QUALENIA_AF_BIT_PID_MASK_DONT_CARE_BIT);
                                        // Example: "1a2b" parses to 0x1A2B, which is ANDed with
                                        // the don't-care mask; the device is kept only if the
                                        // result equals the expected PID constant.
                                        if (pid != Link.UsbDeviceLink.QUALENIA_AF_BIT_PID_MASK)
                                        {
                                            continue;
                                        }
                                    }
                                    catch
                                    {
                                        //receiving crap in the PID field... let's drop it
                                        continue;
                                    }
                                   
                                    //Process received DeviceManifest
                                    Link.DeviceInfo info = new Link.DeviceInfo(devices[i].deviceAddress, devices[i].reportData.GetArray());

                                    // Name carries the connection type so radio changes can show
                                    // or hide the item, Tag carries the DeviceInfo read back by
                                    // the click handlers, and Text shows the device's Tag.
                                    TextBlock newDeviceItem = new TextBlock();
                                    newDeviceItem.Name = Usb_ConnectionType; //it is "Usb"
                                    newDeviceItem.Text = info.Tag;
                                    newDeviceItem.Tag = info;
                                    newDeviceItem.FontSize = 20;
                                    newDeviceItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    newDeviceItem.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                    newDeviceItem.Margin = new Thickness(0, 1, 0, 1);
                                    newDeviceItem.Padding = new Thickness(20, 2, 0, 2);
                                    newDeviceItem.TextTrimming = TextTrimming.CharacterEllipsis;
                                    newDeviceItem.Foreground = (Brush)this.FindResource("QualeniaSplash.Window.White");

                                    if (devices.Length > 1)
                                    {
                                        newDeviceItem.Text += " (" + info.UniqueDeviceIdentifier + ")";
                                    }

                                    // Each item gets its own Style with an IsMouseOver trigger, so
                                    // the highlight brush appears while the pointer is over it.
                                    Setter setter = new Setter(TextBlock.BackgroundProperty, (Brush)this.FindResource("QualeniaSplash.Window.Highlighted"));
                                    Trigger trigger = new Trigger { Property = TextBlock.IsMouseOverProperty, Value = true };
                                    trigger.Setters.Add(setter);
                                    Style style = new Style();
                                    style.Triggers.Add(trigger);
                                    newDeviceItem.Style = style;

                                    // Release selects the device; the preview press handler below
                                    // runs first and stops background refreshes.
                                    newDeviceItem.MouseLeftButtonUp += UsbItem_MouseLeftButtonUp;
                                    newDeviceItem.PreviewMouseLeftButtonDown += DeviceItem_MouseLeftButtonDown;

                                    PART_DeviceList.Children.Add(newDeviceItem);

                                    if (PART_UsbRadioButton.IsChecked == false)
                                    {
                                        newDeviceItem.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                //*********************** Serial ***********************
                if (PART_SerialRadioButton.IsChecked == true)
                {
                    try
                    {
                        // The query bytes and manifest size, together with the serial port
                        // parameters from SerialDeviceLink, are passed straight through; the
                        // returned manifests are decoded into DeviceInfo below.
                        Link.DeviceManifest[] devices = Link.SerialLink.GetAvailableDeviceList(Link.DeviceInfo.Query, Link.DeviceInfo.ManifestSize, Link.SerialDeviceLink.BAUDRATE, Link.SerialDeviceLink.DATABITS, Link.SerialDeviceLink.PARITY, Link.SerialDeviceLink.STOPBITS, Link.SerialDeviceLink.HANDSHAKE, Link.SerialDeviceLink.ENCODING);
                       
                        if (devices != null)
                        {
                            for (int i = 0; i < devices.Length; i++)
                            {
                                Link.DeviceInfo info = new Link.DeviceInfo(devices[i].DeviceAddress, devices[i].Manifest);

                                // Only devices whose product code begins with the prefix constant
                                // are listed; the rest are silently skipped.
                                if (info.ProductCode.StartsWith(QUALENIA_PRODUCT_CODE_PREFIX, false, System.Globalization.CultureInfo.InvariantCulture))
                                {
                                    TextBlock newDeviceItem = new TextBlock();
                                    newDeviceItem.Name = Serial_ConnectionType;
                                    newDeviceItem.Text = info.Tag;
                                    newDeviceItem.Tag = info;
                                    newDeviceItem.FontSize = 20;
                                    newDeviceItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    newDeviceItem.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                    newDeviceItem.Margin = new Thickness(0, 1, 0, 1);
                                    newDeviceItem.Padding = new Thickness(20, 2, 0, 2);
                                    newDeviceItem.TextTrimming = TextTrimming.CharacterEllipsis;
                                    newDeviceItem.Foreground = (Brush)this.FindResource("QualeniaSplash.Window.White");

                                    if (devices.Length > 1)
                                    {
                                        newDeviceItem.Text += " (" + info.UniqueDeviceIdentifier + ")";
                                    }

                                    Setter setter = new Setter(TextBlock.BackgroundProperty, (Brush)this.FindResource("QualeniaSplash.Window.Highlighted"));
                                    Trigger trigger = new Trigger { Property = TextBlock.IsMouseOverProperty, Value = true };
                                    trigger.Setters.Add(setter);
                                    Style style = new Style();
                                    style.Triggers.Add(trigger);
                                    newDeviceItem.Style = style;

                                    // Same item layout as USB, with serial handlers and the serial
                                    // Name.
                                    newDeviceItem.MouseLeftButtonUp += SerialItem_MouseLeftButtonUp;
                                    newDeviceItem.PreviewMouseLeftButtonDown += DeviceItem_MouseLeftButtonDown;

                                    PART_DeviceList.Children.Add(newDeviceItem);

                                    if (PART_SerialRadioButton.IsChecked == false)
                                    {
                                        newDeviceItem.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                //*********************** NETWORK ***********************
                if (PART_NetworkRadioButton.IsChecked == true)
                {
                    try
                    {
                        // Queries network devices with the query bytes; the second argument is
                        // passed through unchanged.
                        Link.RemoteDeviceReport[] devices = Link.NetworkDeviceLink.GetAvailableDeviceList(new Link.SmartByteArray(Link.DeviceInfo.Query), 50);

                        if (devices != null)
                        {
                            for (int i = 0; i < devices.Length; i++)
                            {
                                // The address joins the local interface address and the device
                                // address with "|"; when LocalAddress is null the ?. gives null,
                                // which concatenates as empty, so the address starts with "|".
                                Link.DeviceInfo info = new Link.DeviceInfo(devices[i].LocalAddress?.ToString() + "|" + devices[i].Device.GetAddress(), devices[i].ReportData.GetArray());

                                if (info.ProductCode.StartsWith(QUALENIA_PRODUCT_CODE_PREFIX, false, System.Globalization.CultureInfo.InvariantCulture))
                                {
                                    TextBlock newDeviceItem = new TextBlock();
                                    newDeviceItem.Name = Network_ConnectionType;
                                    newDeviceItem.Text = info.Tag;
                                    newDeviceItem.Tag = info;
                                    newDeviceItem.FontSize = 20;
                                    newDeviceItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    newDeviceItem.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                    newDeviceItem.Margin = new Thickness(0, 1, 0, 1);
                                    newDeviceItem.Padding = new Thickness(20, 2, 0, 2);
                                    newDeviceItem.TextTrimming = TextTrimming.CharacterEllipsis;
                                    newDeviceItem.Foreground = (Brush)this.FindResource("QualeniaSplash.Window.White");

                                    if (devices.Length > 1)
                                    {
                                        newDeviceItem.Text += " (" + info.UniqueDeviceIdentifier + ")";
                                    }

                                    Setter setter = new Setter(TextBlock.BackgroundProperty, (Brush)this.FindResource("QualeniaSplash.Window.Highlighted"));
                                    Trigger trigger = new Trigger { Property = TextBlock.IsMouseOverProperty, Value = true };
                                    trigger.Setters.Add(setter);
                                    Style style = new Style();
                                    style.Triggers.Add(trigger);
                                    newDeviceItem.Style = style;

                                    // Same item layout as USB, with network handlers and the
                                    // network Name.
                                    newDeviceItem.MouseLeftButtonUp += NetworkItem_MouseLeftButtonUp;
                                    newDeviceItem.PreviewMouseLeftButtonDown += DeviceItem_MouseLeftButtonDown;

                                    PART_DeviceList.Children.Add(newDeviceItem);

                                    if (PART_NetworkRadioButton.IsChecked == false)
                                    {
                                        newDeviceItem.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                //*********************** OFFLINE ***********************
                if (PART_OfflineRadioButton.IsChecked == true)
                {
                    try
                    {
                        // Offline devices come back as USB-style DeviceReport records and are
                        // decoded the same way as USB reports, but with the product-code filter
                        // instead of the PID test.
                        UsbLink.DeviceReport[] devices = Link.OfflineDeviceLink.GetAvailableDeviceList();

                        if (devices != null)
                        {
                            for (int i = 0; i < devices.Length; i++)
                            {
                                Link.DeviceInfo info = new Link.DeviceInfo(devices[i].deviceAddress, devices[i].reportData.GetArray());

                                if (info.ProductCode.StartsWith(QUALENIA_PRODUCT_CODE_PREFIX, false, System.Globalization.CultureInfo.InvariantCulture))
                                {
                                    TextBlock newDeviceItem = new TextBlock();
                                    newDeviceItem.Name = Offline_ConnectionType;
                                    newDeviceItem.Text = info.Tag;
                                    newDeviceItem.Tag = info;
                                    newDeviceItem.FontSize = 20;
                                    newDeviceItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    newDeviceItem.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                    newDeviceItem.Margin = new Thickness(0, 1, 0, 1);
                                    newDeviceItem.Padding = new Thickness(20, 2, 0, 2);
                                    newDeviceItem.TextTrimming = TextTrimming.CharacterEllipsis;
                                    newDeviceItem.Foreground = (Brush)this.FindResource("QualeniaSplash.Window.White");

                                    // Unlike the other three types, offline items never get the
                                    // unique-identifier suffix, even when several are listed.
                                    Setter setter = new Setter(TextBlock.BackgroundProperty, (Brush)this.FindResource("QualeniaSplash.Window.Highlighted"));
                                    Trigger trigger = new Trigger { Property = TextBlock.IsMouseOverProperty, Value = true };
                                    trigger.Setters.Add(setter);
                                    Style style = new Style();
                                    style.Triggers.Add(trigger);
                                    newDeviceItem.Style = style;

                                    newDeviceItem.MouseLeftButtonUp += OfflineItem_MouseLeftButtonUp;
                                    newDeviceItem.PreviewMouseLeftButtonDown += DeviceItem_MouseLeftButtonDown;

                                    PART_DeviceList.Children.Add(newDeviceItem);

                                    if (PART_OfflineRadioButton.IsChecked == false)
                                    {
                                        newDeviceItem.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }

                    }
                    catch
                    {
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Send);
            }
            catch (ThreadInterruptedException)
            {
            }
        }

        /// <summary>
        /// Downloads the feed with the shared App.client, parses it as a syndication feed, and
        /// rebuilds the feed panel on the UI thread only if the feed reports a newer
        /// LastUpdatedTime. Nothing happens when App.client is null, and any failure, such as
        /// cancellation by the close handlers, ends in the catch below.
        /// </summary>
        private async void RefreshFeedsRSSWorker()
        {
            if (App.client != null)
            {
                try
                {
                    HttpResponseMessage response = await App.client.GetAsync(urlFeedsRSS);
                    // A non-success HTTP status throws here, so no partial feed is parsed.
                    response.EnsureSuccessStatusCode();

                    // SyndicationFeed.Load accepts RSS 2.0 or Atom 1.0 from the reader.
                    XmlReader reader = XmlReader.Create(await response.Content.ReadAsStreamAsync());
                    SyndicationFeed feedsRSS = SyndicationFeed.Load(reader);

                    // A feed that reports no update time keeps the default value, compares equal
                    // to the stored MinValue and is never drawn.
                    if (feedsRSSLastUpdatedTime < feedsRSS.LastUpdatedTime)
                    {
                        feedsRSSLastUpdatedTime = feedsRSS.LastUpdatedTime;

                        this.Dispatcher.Invoke(() => {
                            PART_ContentFeedsRSS.Children.Clear();

                            foreach (SyndicationItem item in feedsRSS.Items)
                            {
                                // The first link of each item is used; an item without links
                                // throws here, the exception passes out of Invoke to the catch
                                // below, and items already added stay on screen.
                                Hyperlink link = new Hyperlink
                                {
                                    NavigateUri = item.Links[0].Uri,
                                    Foreground = (Brush)this.FindResource("QualeniaSplash.Window.White")
                                };
                                link.Inlines.Add(item.Title.Text);
                                link.RequestNavigate += (ss, ee) =>
                                {
                                    // Clicking the link hands the URI string to Process.Start,
                                    // which opens it outside this window.
                                    System.Diagnostics.Process.Start(ee.Uri.ToString());
                                };

                                TextBlock feedsRSSItMessage = new TextBlock
                                {
                                    Margin = new Thickness(8, 4, 4, 4),
                                    VerticalAlignment = VerticalAlignment.Center,
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    FontFamily = this.FontFamily,
                                    FontSize = this.FontSize,
                                    Foreground = (Brush)this.FindResource("QualeniaSplash.Window.White")
                                };
                                // Only the first category is shown, as a "Name: " prefix before
                                // the title link.
                                if (item.Categories.Count > 0)
                                {
                                    feedsRSSItMessage.Inlines.Add(item.Categories[0].Name + ": ");
                                }
                                feedsRSSItMessage.Inlines.Add(link);

                                PART_ContentFeedsRSS.Children.Add(feedsRSSItMessage);
                            }
                        }, System.Windows.Threading.DispatcherPriority.Normal);
                    }
                }
                catch (Exception e)
                {
                    // Failures are written only to the console; the feed panel keeps whatever it
                    // showed before.
                    Console.WriteLine("\nException Caught!");
                    Console.WriteLine("Message :{0} ", e.Message);
                }
            }
        }

        /// <summary>
        /// Refreshes now and restarts the countdown, which also re-arms auto-refresh after a device
        /// press had stopped it.
        /// </summary>
        private void PART_RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshDeviceList();
            StartTimer();
        }

        /// <summary>
        /// F5 refreshes the list but, unlike the refresh button, does not re-arm a stopped timer.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                RefreshDeviceList();
            }
        }

        #region CLOSURE

        /// <summary>
        /// Order matters here. The timer is stopped and disposed first so no tick can start a new
        /// worker. The device worker is then interrupted and joined, HTTP requests are cancelled before the feed
        /// thread is joined, and the exit event is raised last.
        /// </summary>
        private void PART_Close_Click(object sender, RoutedEventArgs e)
        {
            StopTimer();
            DestroyTimer();
            if ((threadDeviceList != null) && (threadDeviceList.IsAlive == true))
            {
                threadDeviceList.Interrupt();
                threadDeviceList.Join();
            }
            // cancel pending timeout http requests to avoid exceptions
            if (App.client != null)
            {
                App.client.CancelPendingRequests();
            }
            if ((threadFeedsRSS != null) && (threadFeedsRSS.IsAlive == true))
            {
                threadFeedsRSS.Join();
            }
            ApplicationExitEvent?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Runs the same shutdown sequence as PART_Close_Click for every way the window closes, but
        /// does not raise ApplicationExitEvent. When the close button already ran it, the timer is
        /// null and the threads are no longer alive, so each step here is skipped.
        /// </summary>
        private void SplashWindow_Closed(object sender, EventArgs e)
        {
            StopTimer();
            DestroyTimer();
            if ((threadDeviceList != null) && (threadDeviceList.IsAlive == true))
            {
                threadDeviceList.Interrupt();
                threadDeviceList.Join();
            }
            // cancel pending timeout http requests to avoid exceptions
            if (App.client != null)
            {
                App.client.CancelPendingRequests();
            }
            if ((threadFeedsRSS != null) && (threadFeedsRSS.IsAlive == true))
            {
                threadFeedsRSS.Join();
            }
        }
        #endregion

        #endregion
    }
}
