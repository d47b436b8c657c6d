/*
 * Builds a one-page, A4-sized report of a device configuration and shows it in a document viewer
 * that can also print it. When the window loads, CreateFixedReport lays out a two-row header
 * (brand image, device tag, report name and the current date and time) above a content panel, then
 * places both on a FixedPage inside a FixedDocument and gives that document to ReportViewer.
 * CreateFixedReportContent fills the content panel from the configuration: first each source with
 * its input channels, then each zone with the output channels assigned to it, one 26-unit-high row
 * per channel. The print command sends that same document to a printer chosen in a dialog preset
 * to ISO A4. The configuration and report name are set once at construction and are only read
 * afterwards.
 */
using DeviceData;
using Extensions;
using DataModels;
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Printing;

using Controls;

namespace bitComposer
{
    /// <summary>
    /// Interaction logic for ReportWindow.xaml
    /// </summary>
    public partial class ReportWindow : Window
    {
        /// <summary>
        /// The configuration the report is built from. Both report-building methods read it when
        /// the window loads, and it is never replaced after construction.
        /// </summary>
        private readonly DeviceConfiguration deviceConfiguration;
        /// <summary>
        /// Text shown at the left of the second header row, under the brand image.
        /// </summary>
        private readonly string reportName;

        /// <summary>
        /// WPF measures in device-independent units of 1/96 inch, so 210 mm is 210 / 25.4 × 96 ≈
        /// 793.70 units. The FixedPage is given this width.
        /// </summary>
        private const double A4_WIDTH_IN_PX = 793.7007874015748; // 210 millimeters in pixels
        /// <summary>
        /// Likewise 297 / 25.4 × 96 ≈ 1122.52 units, which becomes the FixedPage height.
        /// </summary>
        private const double A4_HEIGHT_IN_PX = 1122.51968503937; // 297 millimeters in pixels
        /// <summary>
        /// The four 20-unit margins are applied together as the FixedPage margin. They are also
        /// subtracted to get the usable page width and height below.
        /// </summary>
        private const double A4_LEFT_MARGIN = 20;
        private const double A4_RIGHT_MARGIN = 20;
        private const double A4_TOP_MARGIN = 20;
        private const double A4_BOTTOM_MARGIN = 20;
        /// <summary>
        /// Usable width is 793.70 − 20 − 20 = 753.70. The header columns and every table row grid
        /// are sized from it, so it has to change together with the A4 width or the side margins.
        /// </summary>
        private const double A4_PAGE_WIDTH = 753.7007874015748;
        /// <summary>
        /// Usable height is 1122.52 − 20 − 20 = 1082.52. The content row below the 72-unit header
        /// gets 1082.52 − 72 = 1010.52 of it.
        /// </summary>
        private const double A4_PAGE_HEIGHT = 1082.51968503937;

        /// <summary>
        /// Takes the configuration and report title that the Loaded handlers use later. A null
        /// owner leaves Owner unchanged, because the coalesce writes back the current value. The
        /// fields are stored before InitializeComponent, and nothing is built until the window's
        /// Loaded event fires.
        /// </summary>
        public ReportWindow(DeviceConfiguration deviceConfiguration, string reportName, Window owner)
        {
            Owner = owner ?? Owner;
            this.deviceConfiguration = deviceConfiguration;
            this.reportName = reportName;

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds the report and assigns it to the viewer first, so that the height fit on the
            // next line acts on the new A4 page.
            CreateFixedReport();
            // Zooms the viewer so the whole page height is visible in the window.
            ReportViewer.FitToHeight();
        }

        /// <summary>
        /// Runs when the viewer is loaded. It searches the viewer's tree for the child named
        /// "CopyButton" and collapses it, so the Copy button is hidden and takes no toolbar space.
        /// </summary>
        private void DocumentViewer_Loaded(object sender, RoutedEventArgs e)
        {
            Button copyButton = Controls.Utils.FindChild<Button>(ReportViewer, "CopyButton");
            copyButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Assembles the whole report: a header grid and a content panel, stacked in a two-row
        /// grid, placed on a single FixedPage inside a new FixedDocument. Assigning the document at
        /// the end replaces whatever document the viewer showed before.
        /// </summary>
        private void CreateFixedReport()
        {
            // The header grid is centred in its row. Its two columns and two rows are set up just
            // below.
            Grid contentGrid = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // The left column takes what remains of the usable width after the 300-unit right
            // column: 753.70 − 300 = 453.70.
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(A4_PAGE_WIDTH - 300) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(300) });

            // Two rows of 36 units each make 72 units, which matches the fixed first row of
            // contentPages.
            contentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(36) });
            contentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(36) });

            // The brand image is loaded from a pack URI inside the application's resources. It
            // goes in the left column and, with no row set, in row 0. Its height of 36 fills that
            // row.
            Image brandImage = new Image
            {
                Height = 36,
                Source = new BitmapImage(new Uri("pack://application:,,,/bitDrive;component/Images/qualenia_sw_name.png")),
                HorizontalAlignment = HorizontalAlignment.Left,
            };

            Grid.SetColumn(brandImage, 0);
            contentGrid.Children.Add(brandImage);

            // The device tag goes at the upper right in 20-point type, right-aligned within its
            // 300-unit cell. FindResource throws if the brush key cannot be found in the window's
            // resource scope, which would stop the report from being built.
            Label deviceTagLabel = new Label
            {
                Width = 300,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                Content = deviceConfiguration.Device.Tag,
                FontSize = 20,
                Foreground = (Brush)FindResource("Qualenia.Highlighted.Background"),
                Background = Brushes.Transparent,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Right,
                VerticalContentAlignment = VerticalAlignment.Center
            };

            Grid.SetRow(deviceTagLabel, 0);
            Grid.SetColumn(deviceTagLabel, 1);
            contentGrid.Children.Add(deviceTagLabel);

            // The report title sits at the lower left in 12-point type. Its width matches the
            // 453.70-unit left column.
            Label reportNameLabel = new Label
            {
                Width = A4_PAGE_WIDTH - 300,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                Content = reportName,
                FontSize = 12,
                Foreground = (Brush)FindResource("Qualenia.Main.Background"),
                Background = Brushes.Transparent,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Center
            };

            Grid.SetRow(reportNameLabel, 1);
            Grid.SetColumn(reportNameLabel, 0);
            contentGrid.Children.Add(reportNameLabel);

            // The date and time use the current culture's long-date and short-time patterns,
            // joined by a space. The value is captured once, when the report is built, and does
            // not update while the window stays open.
            Label reportDateTimeLabel = new Label
            {
                Width = 300,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                Content = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToShortTimeString(),
                FontSize = 12,
                Foreground = (Brush)FindResource("Qualenia.Main.Background"),
                Background = Brushes.Transparent,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Right,
                VerticalContentAlignment = VerticalAlignment.Center
            };

            Grid.SetRow(reportDateTimeLabel, 1);
            Grid.SetColumn(reportDateTimeLabel, 1);
            contentGrid.Children.Add(reportDateTimeLabel);

            // add report header grid to the content grid
            Grid contentPages = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            // Row 0 holds the 72-unit header. Row 1 holds the table content and gets 1082.52 − 72
            // = 1010.52 units.
            contentPages.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(72) });
            contentPages.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(A4_PAGE_HEIGHT - 72) });
            Grid.SetRow(contentGrid, 0);
            contentPages.Children.Add(contentGrid);

            // create content panel to print 
            StackPanel contentInfo = new StackPanel();
            // The panel is filled with every source and zone block before it is placed in row 1.
            CreateFixedReportContent(ref contentInfo);
            Grid.SetRow(contentInfo, 1);
            contentPages.Children.Add(contentInfo);

            // The page is sized to the full A4 width and height, with the 20-unit margins around
            // its content.
            FixedPage printFixedPage = new FixedPage
            {
                Height = A4_HEIGHT_IN_PX,
                Width = A4_WIDTH_IN_PX,
                Margin = new Thickness(A4_LEFT_MARGIN, A4_TOP_MARGIN, A4_RIGHT_MARGIN, A4_BOTTOM_MARGIN)
            };

            printFixedPage.Children.Add(contentPages);
            // The FixedPage is attached to a PageContent through IAddChild, which is how a
            // PageContent is given its page in code. That single page is then added to a new
            // FixedDocument, so the report always has exactly one page.
            PageContent pageContent = new PageContent();
            ((IAddChild)pageContent).AddChild(printFixedPage);
            FixedDocument fixedDocument = new FixedDocument();
            fixedDocument.Pages.Add(pageContent);

            // Printing later uses this document's paginator, so what is printed is exactly what is
            // shown here.
            this.ReportViewer.Document = fixedDocument;

        }

        /// <summary>
        /// Appends blocks to contentPanel in array order: all sources first, then all zones. Each
        /// block is a bold 14-point title with a 10-unit top gap, followed by a header row and one
        /// 26-unit row per listed channel.
        /// </summary>
        private void CreateFixedReportContent(ref StackPanel contentPanel)
        {
            for (int index = 0; index < deviceConfiguration.Sources.Length; index++)
            {
                // Sources marked as always disabled are left out entirely. Every other state goes
                // on to be rendered.
                if (deviceConfiguration.Sources[index].IsEnabled != CSource.SOURCE_ALWAYS_DISABLED)
                {

                    // This vertical block holds the source title, the header row and the channel
                    // rows. It is switched to horizontal only for a disabled source.
                    StackPanel sourceInfo = new StackPanel
                    {
                        Orientation = Orientation.Vertical,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch
                    };
                    Label sourceTag = new Label
                    {
                        Margin = new Thickness(0, 10, 0, 0),
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        HorizontalContentAlignment = HorizontalAlignment.Left,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Content = deviceConfiguration.Sources[index].Tag,
                        FontSize = 14,
                        FontWeight = FontWeights.Bold
                    };
                    sourceInfo.Children.Add(sourceTag);

                    // For a disabled source, the title and an 80-unit state label are laid side by
                    // side, with no channel table. This block is added without the row-count check
                    // further down, so a disabled source always appears, even if it has no
                    // channels.
                    if (deviceConfiguration.Sources[index].IsEnabled == CSource.SOURCE_DISABLED)
                    {
                        sourceInfo.Orientation = Orientation.Horizontal;
                        Label sourceEnabled = new Label
                        {
                            Width = 80,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                            VerticalContentAlignment = VerticalAlignment.Bottom,
                            Content = deviceConfiguration.Sources[index].IsEnabled == CSource.SOURCE_DISABLED ? "DISABLE" : "ENABLE"
                        };
                        sourceInfo.Children.Add(sourceEnabled);
                        contentPanel.Children.Add(sourceInfo);

                        // Skips building the channel table for this disabled source.
                        continue;
                    }

                    // Header row with five fixed columns: 80 + 200 + 80 + 200 + 120 = 680 units.
                    // Each channel row repeats the same widths so the columns line up under the
                    // headings.
                    Grid sourceHeader = new Grid
                    {
                        Width = A4_PAGE_WIDTH,
                        Height = 26,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch
                    };

                    sourceHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80) });
                    sourceHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });
                    sourceHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80) });
                    sourceHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });
                    sourceHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(120) });

                    Label inputChannelKey = new Label
                    {
                        Width = 80,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Content = "CHANNEL"
                    };
                    Grid.SetColumn(inputChannelKey, 0);
                    sourceHeader.Children.Add(inputChannelKey);

                    Label inputChannelTag = new Label
                    {
                        Width = 200,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        HorizontalContentAlignment = HorizontalAlignment.Left,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Content = "DESCRIPTION"
                    };
                    Grid.SetColumn(inputChannelTag, 1);
                    sourceHeader.Children.Add(inputChannelTag);

                    Label inputChannelState = new Label
                    {
                        Width = 80,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        HorizontalContentAlignment = HorizontalAlignment.Left,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Content = "STATE"
                    };
                    Grid.SetColumn(inputChannelState, 2);
                    sourceHeader.Children.Add(inputChannelState);

                    Label inputChannelType = new Label
                    {
                        Width = 200,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        HorizontalContentAlignment = HorizontalAlignment.Left,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Content = "TYPE"
                    };
                    Grid.SetColumn(inputChannelType, 3);
                    sourceHeader.Children.Add(inputChannelType);

                    Label inputChannelSensitivity = new Label
                    {
                        Width = 120,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        HorizontalContentAlignment = HorizontalAlignment.Left,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Content = "SENSITIVITY"
                    };
                    Grid.SetColumn(inputChannelSensitivity, 4);
                    sourceHeader.Children.Add(inputChannelSensitivity);

                    sourceInfo.Children.Add(sourceHeader);

                    // Counts the rows actually added. The source block is added only when this
                    // count is above zero, so a source whose channels are all always disabled is
                    // omitted, even though its header was built.
                    int totalEnabled = 0;
                    for (int indexInputChannel = 0; indexInputChannel < deviceConfiguration.Sources[index].InputChannels.Length; indexInputChannel++)
                    {
                        // Input channels marked as always disabled get no row. Every other channel
                        // is listed.
                        if (deviceConfiguration.Sources[index].InputChannels[indexInputChannel].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED)
                        {
                            Grid sourceContent = new Grid
                            {
                                Width = A4_PAGE_WIDTH,
                                Height = 26,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch
                            };

                            sourceContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80) });
                            sourceContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });
                            sourceContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80) });
                            sourceContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });
                            sourceContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(120) });

                            // The first column shows the channel's Key, centred.
                            Label inputChannelKeyTag = new Label
                            {
                                Width = 80,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                HorizontalContentAlignment = HorizontalAlignment.Center,
                                VerticalContentAlignment = VerticalAlignment.Center,
                                Content = deviceConfiguration.Sources[index].InputChannels[indexInputChannel].Key
                            };
                            Grid.SetColumn(inputChannelKeyTag, 0);
                            sourceContent.Children.Add(inputChannelKeyTag);

                            Label inputChannelTagTag = new Label
                            {
                                Width = 200,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                HorizontalContentAlignment = HorizontalAlignment.Left,
                                VerticalContentAlignment = VerticalAlignment.Center,
                                Content = deviceConfiguration.Sources[index].InputChannels[indexInputChannel].Tag
                            };
                            Grid.SetColumn(inputChannelTagTag, 1);
                            sourceContent.Children.Add(inputChannelTagTag);

                            // Only INPUTCHANNEL_DISABLED reads "DISABLE". Any other state that
                            // passed the filter above reads "ENABLE".
                            Label inputChannelStateTag = new Label
                            {
                                Width = 80,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                HorizontalContentAlignment = HorizontalAlignment.Left,
                                VerticalContentAlignment = VerticalAlignment.Center,
                                Content = deviceConfiguration.Sources[index].InputChannels[indexInputChannel].IsEnabled == CInputChannel.INPUTCHANNEL_DISABLED ? "DISABLE" : "ENABLE"
                            };
                            Grid.SetColumn(inputChannelStateTag, 2);
                            sourceContent.Children.Add(inputChannelStateTag);

                            // The type text comes from the channel's own GetInputChannelType.
                            Label inputChannelTypeTag = new Label
                            {
                                Width = 200,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                HorizontalContentAlignment = HorizontalAlignment.Left,
                                VerticalContentAlignment = VerticalAlignment.Center,
                                Content = deviceConfiguration.Sources[index].InputChannels[indexInputChannel].GetInputChannelType()
                            };
                            Grid.SetColumn(inputChannelTypeTag, 3);
                            sourceContent.Children.Add(inputChannelTypeTag);

                            // A Sensitivity of byte.MaxValue means there is no value, and "n/a" is
                            // shown. Otherwise Sensitivity is used as an index into
                            // SensitivityScale, so it must lie within that array's bounds. The
                            // scale entry is shown with "V". When SensitivityFactor is above zero,
                            // " - " and the entry multiplied by the factor, also with "V", are
                            // appended. For example, an entry of 2 with a factor of 5 gives "2V -
                            // 10V", and with a factor of 0 gives "2V". The numbers are formatted
                            // with the current culture.
                            Label inputChannelSensitivityTag = new Label
                            {
                                Width = 120,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                HorizontalContentAlignment = HorizontalAlignment.Left,
                                VerticalContentAlignment = VerticalAlignment.Center,
                                Content = (deviceConfiguration.Sources[index].InputChannels[indexInputChannel].Sensitivity == byte.MaxValue) ? "n/a" : (deviceConfiguration.Sources[index].InputChannels[indexInputChannel].SensitivityScale[deviceConfiguration.Sources[index].InputChannels[indexInputChannel].Sensitivity].ToString() + "V" + ((deviceConfiguration.Sources[index].InputChannels[indexInputChannel].SensitivityFactor > 0) ? " - " + (deviceConfiguration.Sources[index].InputChannels[indexInputChannel].SensitivityScale[deviceConfiguration.Sources[index].InputChannels[indexInputChannel].Sensitivity] * deviceConfiguration.Sources[index].InputChannels[indexInputChannel].SensitivityFactor).ToString() + "V" : ""))

                            };
                            Grid.SetColumn(inputChannelSensitivityTag, 4);
                            sourceContent.Children.Add(inputChannelSensitivityTag);

                            sourceInfo.Children.Add(sourceContent);
                            totalEnabled++;
                        }
                    }

                    // A source with zero listed channels adds nothing to the report.
                    if (totalEnabled > 0)
                    {
                        contentPanel.Children.Add(sourceInfo);
                    }
                }
            }

            // A block is built for every zone: a bold title, then the header row. The block only
            // reaches the report if at least one output channel matches the zone.
            for (int index = 0; index < deviceConfiguration.Zones.Length; index++)
            {
                StackPanel zoneInfo = new StackPanel
                {
                    Orientation = Orientation.Vertical,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch
                };
                Label zoneTag = new Label
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Content = deviceConfiguration.Zones[index].Tag,
                    FontSize = 14,
                    FontWeight = FontWeights.Bold
                };
                zoneInfo.Children.Add(zoneTag);

                Grid zoneHeader = new Grid
                {
                    Width = A4_PAGE_WIDTH,
                    Height = 26,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch
                };

                // The zone tables use five columns of 80, 200, 80, 200 and 200 units. The channel
                // rows below repeat these widths so they line up under the headings.
                zoneHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80) });
                zoneHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });
                zoneHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80) });
                zoneHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });
                zoneHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });

                Label outputChannelKey = new Label
                {
                    Width = 80,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Content = "CHANNEL"
                };
                Grid.SetColumn(outputChannelKey, 0);
                zoneHeader.Children.Add(outputChannelKey);

                Label outputChannelTag = new Label
                {
                    Width = 200,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Content = "DESCRIPTION"
                };
                Grid.SetColumn(outputChannelTag, 1);
                zoneHeader.Children.Add(outputChannelTag);

                Label outputChannelState = new Label
                {
                    Width = 80,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Content = "STATE"
                };
                Grid.SetColumn(outputChannelState, 2);
                zoneHeader.Children.Add(outputChannelState);

                Label outputChannelName = new Label
                {
                    Width = 200,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Content = "NAME"
                };
                Grid.SetColumn(outputChannelName, 3);
                zoneHeader.Children.Add(outputChannelName);

                Label outputChannelType = new Label
                {
                    Width = 200,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Content = "TYPE"
                };
                Grid.SetColumn(outputChannelType, 4);
                zoneHeader.Children.Add(outputChannelType);

                zoneInfo.Children.Add(zoneHeader);

                int totalEnabled = 0;
                // Every zone scans the full output channel list, so the work grows with the number
                // of zones times the number of channels.
                for (int indexOutputChannel = 0; indexOutputChannel < deviceConfiguration.OutputChannels.Length; indexOutputChannel++)
                {
                    // A channel is listed under this zone only if all three conditions hold: the
                    // zone key from GetOutputChannelZoneKey matches this zone's Key, the channel
                    // is not BRIDGE_ON_SLAVE, and it is not always disabled.
                    if ((deviceConfiguration.OutputChannels[indexOutputChannel].GetOutputChannelZoneKey(deviceConfiguration.Zones) == deviceConfiguration.Zones[index].Key) && (deviceConfiguration.OutputChannels[indexOutputChannel].Bridge != COutputChannel.BRIDGE_ON_SLAVE) && (deviceConfiguration.OutputChannels[indexOutputChannel].IsEnabled != COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED))
                    {

                        Grid zoneContent = new Grid
                        {
                            Width = A4_PAGE_WIDTH,
                            Height = 26,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch
                        };

                        zoneContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80) });
                        zoneContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });
                        zoneContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80) });
                        zoneContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });
                        zoneContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });

                        // The number comes from ChannelHelper.OutputChannelNumber, given the
                        // channel's Key and the full channel list. The cell is tinted with a brush
                        // made from the channel's Paint.
                        Label outputChannelKeyTag = new Label
                        {
                            Width = 80,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            Content = ChannelHelper.OutputChannelNumber(deviceConfiguration.OutputChannels[indexOutputChannel].Key, deviceConfiguration.OutputChannels),
                            Background = PaintHelper.PaintToSolidBrush(deviceConfiguration.OutputChannels[indexOutputChannel].Paint)
                        };
                        Grid.SetColumn(outputChannelKeyTag, 0);
                        zoneContent.Children.Add(outputChannelKeyTag);

                        Label outputChannelTagTag = new Label
                        {
                            Width = 200,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Left,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            Content = deviceConfiguration.OutputChannels[indexOutputChannel].Tag
                        };
                        Grid.SetColumn(outputChannelTagTag, 1);
                        zoneContent.Children.Add(outputChannelTagTag);

                        // Only OUTPUTCHANNEL_DISABLED reads "DISABLE". Any other state that passed
                        // the filter reads "ENABLE".
                        Label outputChannelStateTag = new Label
                        {
                            Width = 80,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Left,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            Content = deviceConfiguration.OutputChannels[indexOutputChannel].IsEnabled == COutputChannel.OUTPUTCHANNEL_DISABLED ? "DISABLE" : "ENABLE"
                        };
                        Grid.SetColumn(outputChannelStateTag, 2);
                        zoneContent.Children.Add(outputChannelStateTag);

                        // The name is taken from the channel's position type, looked up against
                        // the configuration's Groups.
                        Label outputChannelNameTag = new Label
                        {
                            Width = 200,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Left,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            Content = deviceConfiguration.OutputChannels[indexOutputChannel].GetOutputChannelNameFromPositionType(deviceConfiguration.Groups)
                        };
                        Grid.SetColumn(outputChannelNameTag, 3);
                        zoneContent.Children.Add(outputChannelNameTag);

                        // The type text comes from the channel's own GetOutputChannelType.
                        Label outputChannelTypeTag = new Label
                        {
                            Width = 200,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Left,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            Content = deviceConfiguration.OutputChannels[indexOutputChannel].GetOutputChannelType()
                        };
                        Grid.SetColumn(outputChannelTypeTag, 4);
                        zoneContent.Children.Add(outputChannelTypeTag);

                        zoneInfo.Children.Add(zoneContent);
                        totalEnabled++;
                    }
                }

                // A zone with no matching output channels is left out of the report.
                if (totalEnabled > 0)
                {
                    contentPanel.Children.Add(zoneInfo);
                }
            }
        }

        /// <summary>
        /// Handles the print command: it offers a print dialog and then prints the document that is
        /// already in the viewer.
        /// </summary>
        private void PrintCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ThreadSafePrintDialog printDialog = new ThreadSafePrintDialog();
            // The media size is set before the dialog opens, so ISO A4 is preselected to match the
            // page this window builds.
            printDialog.PrintTicket.PageMediaSize = new System.Printing.PageMediaSize(System.Printing.PageMediaSizeName.ISOA4);

            // A false result (for example, when the user cancels) ends the handler without
            // printing.
            if (printDialog.ShowDialog(this) == false) return;

            // Prints through the viewer's document paginator, so the output is the single page
            // built in CreateFixedReport. The string is the print job's description.
            printDialog.PrintDocument(ReportViewer.Document.DocumentPaginator, "Device configuration report");
        }

    }
}
