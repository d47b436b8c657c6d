/*
 * Shows the data of device feature 161 in a templated WPF control: hardware and firmware versions,
 * serial number, software name and a table of input channel names with sensitivities.
 * OnApplyTemplate looks up the named template parts and calls DrawControl, which copies values
 * from the FeatureAdsMaestroAr model into those parts. The refresh button reads the raw feature
 * bytes through LinkProtocol and parses them at fixed offsets into a new model. It then stores
 * that model in FeatureAdsMaestroAr and redraws. Title strings come from LanguagePack, and drawing
 * happens only once both the model is set and the template has been applied.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DataModels;
using DeviceData;
using Culture;
using System.Windows.Media.Effects;

namespace Controls.Feature
{
    /// <summary>
    /// Implements ILanguage so a caller can hand it a language pack; its look comes from the
    /// default style keyed on this type.
    /// </summary>
    class FeatureAdsMaestroArPanel : Control, ILanguage
    {
        #region DependencyProperties

        /// <summary>
        /// Caption properties read by the template; each starts as an empty string and is filled by
        /// SetStrings, so they stay empty until a non-null LanguagePack is assigned.
        /// </summary>
        public static readonly DependencyProperty AdsMaestroArEnabledTitleProperty       = DependencyProperty.Register("AdsMaestroArEnabledTitle"     ,typeof(string), typeof(FeatureAdsMaestroArPanel), new FrameworkPropertyMetadata(string.Empty));
        public static readonly DependencyProperty AdsMaestroArHwVersionTitleProperty     = DependencyProperty.Register("AdsMaestroArHwVersionTitle"   ,typeof(string), typeof(FeatureAdsMaestroArPanel), new FrameworkPropertyMetadata(string.Empty));
        public static readonly DependencyProperty AdsMaestroArFwVersionTitleProperty     = DependencyProperty.Register("AdsMaestroArFwVersionTitle"   ,typeof(string), typeof(FeatureAdsMaestroArPanel), new FrameworkPropertyMetadata(string.Empty));
        public static readonly DependencyProperty AdsMaestroArSerialNumberTitleProperty  = DependencyProperty.Register("AdsMaestroArSerialNumberTitle",typeof(string), typeof(FeatureAdsMaestroArPanel), new FrameworkPropertyMetadata(string.Empty));        
        public static readonly DependencyProperty AdsMaestroArSoftwareNameTitleProperty  = DependencyProperty.Register("AdsMaestroArSoftwareNameTitle" ,typeof(string), typeof(FeatureAdsMaestroArPanel), new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Holds the parsed feature model. It is registered without a change callback, so assigning
        /// it does not redraw; the values appear on the next DrawControl call, which
        /// OnApplyTemplate and the refresh handler make.
        /// </summary>
        public static readonly DependencyProperty FeatureAdsMaestroArProperty            = DependencyProperty.Register("FeatureAdsMaestroAr",typeof(CFeatureAdsMaestroAr), typeof(FeatureAdsMaestroArPanel), new FrameworkPropertyMetadata());

        #endregion

        #region Fields

        private ILanguagePack _languagePack;

        #endregion

        #region Template Parts

        /// <summary>
        /// Template parts are found by name in OnApplyTemplate; any part absent from the template
        /// stays null, and DrawControl skips the matching section.
        /// </summary>
        private Grid PART_ContentGrid;

        private TextBlock PART_HwVersionTextBlock;
        private TextBlock PART_FwVersionTextBlock;
        private TextBlock PART_SerialNumberTextBlock;
        private TextBlock PART_SoftwareNameTextBlock;

        private Grid PART_InputChannelsGrid;

        private Button PART_RefreshPanelButton;

        #endregion

        #region Properties

        /// <summary>
        /// The setter is private: only SetStrings writes the captions, while bindings can still
        /// read them.
        /// </summary>
        public string AdsMaestroArEnabledTitle
        {
            get { return (string)GetValue(AdsMaestroArEnabledTitleProperty); }
            private set { SetValue(AdsMaestroArEnabledTitleProperty, value); }
        }

        public string AdsMaestroArHwVersionTitle
        {
            get { return (string)GetValue(AdsMaestroArHwVersionTitleProperty); }
            private set { SetValue(AdsMaestroArHwVersionTitleProperty, value); }
        }

        public string AdsMaestroArFwVersionTitle
        {
            get { return (string)GetValue(AdsMaestroArFwVersionTitleProperty); }
            private set { SetValue(AdsMaestroArFwVersionTitleProperty, value); }
        }

        public string AdsMaestroArSerialNumberTitle
        {
            get { return (string)GetValue(AdsMaestroArSerialNumberTitleProperty); }
            private set { SetValue(AdsMaestroArSerialNumberTitleProperty, value); }
        }

        public string AdsMaestroArSoftwareNameTitle
        {
            get { return (string)GetValue(AdsMaestroArSoftwareNameTitleProperty); }
            private set { SetValue(AdsMaestroArSoftwareNameTitleProperty, value); }
        }

        public CFeatureAdsMaestroAr FeatureAdsMaestroAr
        {
            get { return (CFeatureAdsMaestroAr)GetValue(FeatureAdsMaestroArProperty); }
            set { SetValue(FeatureAdsMaestroArProperty, value); }
        }

        /// <summary>
        /// Assigning a pack refreshes the captions at once through SetStrings; assigning null keeps
        /// the current captions, since SetStrings returns early.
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

        /// <summary>
        /// Used only by the refresh button; while it is null, clicking refresh does nothing.
        /// </summary>
        public Link.LinkProtocol LinkProtocol { get; set; }

        #endregion

        #region Constructor

        static FeatureAdsMaestroArPanel()
        {
            // Points the default style key at this type so the control picks up the theme style
            // and template that supply the PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FeatureAdsMaestroArPanel), new FrameworkPropertyMetadata(typeof(FeatureAdsMaestroArPanel)));
        }

        public FeatureAdsMaestroArPanel()
        {
        }

        #endregion

        #region Override

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName with an as-cast yields null instead of throwing when a part is absent or of
            // another type, which is why every later use checks for null.
            this.PART_ContentGrid = this.Template.FindName("PART_ContentGrid", this) as Grid;

            this.PART_HwVersionTextBlock                = this.Template.FindName("PART_HwVersionTextBlock"     , this) as TextBlock;
            this.PART_FwVersionTextBlock                = this.Template.FindName("PART_FwVersionTextBlock"     , this) as TextBlock;
            this.PART_SerialNumberTextBlock             = this.Template.FindName("PART_SerialNumberTextBlock"  , this) as TextBlock;
            this.PART_SoftwareNameTextBlock             = this.Template.FindName("PART_SoftwareNameTextBlock"  , this) as TextBlock;

            this.PART_InputChannelsGrid = this.Template.FindName("PART_InputChannelsGrid", this) as Grid;

            this.PART_RefreshPanelButton = this.Template.FindName("PART_RefreshPanelButton", this) as Button;
            if (this.PART_RefreshPanelButton != null)
            {
                // Keeps the button's tooltip showing even while the button is disabled.
                ToolTipService.SetShowOnDisabled(this.PART_RefreshPanelButton, true);
                // The handler is attached to whatever button the current template supplies; if the
                // template is applied again, the new button gets its own subscription.
                this.PART_RefreshPanelButton.Click += new RoutedEventHandler(this.RefreshPanelButton_Click);
            }

            // Draws right away, so a model assigned before the template was applied shows up as
            // soon as the parts exist.
            this.DrawControl();
        }

        #endregion

        #region Privates

        private void SetStrings()
        {
            if (this.LanguagePack == null)
            {
                return;
            }

            // Only the enabled caption is localized, through key fea.2.2.2; the four field
            // captions are fixed English text whatever the pack.
            this.AdsMaestroArEnabledTitle       = CultureManager.GetString(this.LanguagePack, "fea.2.2.2");
            this.AdsMaestroArHwVersionTitle     = "HW ver.";
            this.AdsMaestroArFwVersionTitle     = "FW ver.";
            this.AdsMaestroArSerialNumberTitle  = "Serial No.";
            this.AdsMaestroArSoftwareNameTitle  = "SW name";
        }

        private void DrawControl()
        {
            // Both the model and the root content grid must be present; if either is missing,
            // nothing is drawn and earlier text stays as it was.
            if ((this.FeatureAdsMaestroAr != null) && (this.PART_ContentGrid != null))
            {
                // Versions, serial and name are written only when Enabled equals exactly 1; any
                // other value leaves these blocks with their previous text. Versions render as
                // major.minor, e.g. major 2 and minor 5 give 2.5.
                if ((this.PART_HwVersionTextBlock != null) && (this.FeatureAdsMaestroAr.Enabled == 1))
                {
                    this.PART_HwVersionTextBlock.Text = this.FeatureAdsMaestroAr.HardwareVersionMajor.ToString()
                                                        + "."
                                                        + this.FeatureAdsMaestroAr.HardwareVersionMinor.ToString();
                }
                if ((this.PART_FwVersionTextBlock != null) && (this.FeatureAdsMaestroAr.Enabled == 1))
                {
                    this.PART_FwVersionTextBlock.Text = this.FeatureAdsMaestroAr.FirmwareVersionMajor.ToString()
                                                        + "."
                                                        + this.FeatureAdsMaestroAr.FirmwareVersionMinor.ToString();
                }
                if ((this.PART_SerialNumberTextBlock != null) && (this.FeatureAdsMaestroAr.Enabled == 1))
                {
                    // The serial is stored as signed bytes. Each one is reinterpreted as a byte
                    // (so -1 becomes 255), and the whole fixed-length array is decoded as ASCII,
                    // where bytes above 127 become '?' and zero padding is kept as NUL characters.
                    byte[] b = new byte[this.FeatureAdsMaestroAr.SerialNumber.Length];
                    for (int i = 0; i < this.FeatureAdsMaestroAr.SerialNumber.Length; i++)
                    {
                        b[i] = (byte)this.FeatureAdsMaestroAr.SerialNumber[i];
                    }

                    this.PART_SerialNumberTextBlock.Text = Encoding.ASCII.GetString(b);
                }
                if ((this.PART_SoftwareNameTextBlock != null) && (this.FeatureAdsMaestroAr.Enabled == 1))
                {
                    // Same conversion as the serial number, applied to the software name array.
                    byte[] b = new byte[this.FeatureAdsMaestroAr.SoftwareName.Length];
                    for (int i = 0; i < this.FeatureAdsMaestroAr.SoftwareName.Length; i++)
                    {
                        b[i] = (byte)this.FeatureAdsMaestroAr.SoftwareName[i];
                    }

                    this.PART_SoftwareNameTextBlock.Text = Encoding.ASCII.GetString(b);
                }
                if (this.PART_InputChannelsGrid != null)
                {
                    // In the refresh parser a null channel array means the buffer ended after the
                    // fixed header, so the table is hidden instead of built.
                    if (this.FeatureAdsMaestroAr.InputChannels != null)
                    {
                        // The grid is rebuilt from scratch on every draw. Clearing children,
                        // columns and rows first keeps a refresh from stacking a second table
                        // under the first.
                        this.PART_InputChannelsGrid.Children.Clear();
                        this.PART_InputChannelsGrid.ColumnDefinitions.Clear();
                        this.PART_InputChannelsGrid.RowDefinitions.Clear();

                        // Two equal-width star columns: names are right-aligned in the left one
                        // and sensitivities left-aligned in the right one, so the pairs meet at
                        // the centre line.
                        this.PART_InputChannelsGrid.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        });
                        this.PART_InputChannelsGrid.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        });

                        // One auto-height row per channel; row i holds channel i, and both of its
                        // TextBlocks keep i in their Tag.
                        for (int i = 0; i < this.FeatureAdsMaestroAr.InputChannels.Length; i++)
                        {
                            this.PART_InputChannelsGrid.RowDefinitions.Add(new RowDefinition()
                            {
                                Height = GridLength.Auto
                            });

                            // The brush is looked up with TryFindResource, so a missing resource
                            // gives a null foreground rather than an exception.
                            var tb1 = new TextBlock()
                            {
                                Tag = i,
                                Text = this.FeatureAdsMaestroAr.InputChannels[i].Name.ToString(),
                                FontFamily = this.FontFamily,
                                FontSize = this.FontSize,
                                Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                                HorizontalAlignment = HorizontalAlignment.Right,
                                VerticalAlignment = VerticalAlignment.Center,
                                Margin = new Thickness(0, 4, 10, 4),
                            };
                            Grid.SetRow(tb1, i);
                            Grid.SetColumn(tb1, 0);
                            this.PART_InputChannelsGrid.Children.Add(tb1);

                            // Sensitivity is rounded to one decimal and suffixed with V, e.g. 1.26
                            // becomes 1.3V; ToString uses the current culture, so the decimal
                            // separator can be a comma.
                            var tb2 = new TextBlock()
                            {
                                Tag = i,
                                Text = System.Math.Round(this.FeatureAdsMaestroAr.InputChannels[i].Sensitivity, 1).ToString() + "V",
                                FontFamily = this.FontFamily,
                                FontSize = this.FontSize,
                                Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                                HorizontalAlignment = HorizontalAlignment.Left,
                                VerticalAlignment = VerticalAlignment.Center,
                                Margin = new Thickness(10, 4, 0, 4),
                            };
                            Grid.SetRow(tb2, i);
                            Grid.SetColumn(tb2, 1);
                            this.PART_InputChannelsGrid.Children.Add(tb2);
                        }
                    }
                    else
                    {
                        this.PART_InputChannelsGrid.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void RefreshPanelButton_Click(object sender, RoutedEventArgs e)
        {
            // GetFeatureData reports success with 0. Any other result, or a null LinkProtocol,
            // leaves the model and the display unchanged.
            if ((this.LinkProtocol != null) && (this.LinkProtocol.GetFeatureData(161, 
                                                                                 out ushort bufferLength, 
                                                                                 out byte[] memory) == 0))
            {
                // The fetched data replaces the model only when one already exists; with
                // FeatureAdsMaestroAr null, the bytes read are dropped.
                if (this.FeatureAdsMaestroAr != null)
                {
                    // Parses a fixed layout: six single bytes at offsets 0 to 5 (hardware major
                    // and minor, firmware major and minor, enabled, reserved), then 16 serial
                    // bytes at 6 to 21 and 32 name bytes at 22 to 53. This part therefore needs at
                    // least 54 bytes.
                    int index = 0;

                    byte hardwareVersionMajor = memory[index++];
                    byte hardwareVersionMinor = memory[index++];
                    byte firmwareVersionMajor = memory[index++];
                    byte firmwareVersionMinor = memory[index++];
                    byte enabled = memory[index++];
                    byte reserverd1 = memory[index++];

                    sbyte[] serialNumber = new sbyte[16];
                    for (int i = 0; i < 16; i++)
                    {
                        serialNumber[i] = (sbyte)memory[index++];
                    }

                    sbyte[] softwareName = new sbyte[32];
                    for (int i = 0; i < 32; i++)
                    {
                        softwareName[i] = (sbyte)memory[index++];
                    }

                    CFeatureAdsMaestroArInputChannel[] inputChannels = null;
                    // Channel data is read only when bytes remain past offset 54. It then reads 8
                    // blocks of 24 bytes each (20 name bytes and a 4-byte float) ending at offset
                    // 246, so a buffer longer than 54 bytes must reach 246.
                    if (memory.Length > index)
                    {
                        inputChannels = new CFeatureAdsMaestroArInputChannel[8];

                        for (int i = 0; i < 8; i++)
                        {
                            byte[] inputNameTmp = new byte[20];
                            for (int j = 0; j < 20; j++)
                            {
                                inputNameTmp[j] = memory[index++];
                            }

                            // The sensitivity comes from the four bytes right after the name;
                            // index is advanced by 4 by hand because it is passed to the converter
                            // by value.
                            float inputSensitivity = EndianBitConverter.ToSingle(memory, index);
                            index = index + 4;

                            // The 20 name bytes are decoded as ASCII as they are, padding
                            // included.
                            inputChannels[i] = new CFeatureAdsMaestroArInputChannel(Encoding.ASCII.GetString(inputNameTmp), inputSensitivity);
                        }
                    }

                    // A new model object is built instead of editing the old one, so the
                    // dependency property value changes and bindings on FeatureAdsMaestroAr see
                    // it.
                    this.FeatureAdsMaestroAr = new CFeatureAdsMaestroAr(hardwareVersionMajor,
                                                                        hardwareVersionMinor,
                                                                        firmwareVersionMajor,
                                                                        firmwareVersionMinor,
                                                                        enabled,
                                                                        reserverd1,
                                                                        serialNumber,
                                                                        softwareName,
                                                                        inputChannels);

                    // The redraw is explicit because setting the property does not trigger
                    // drawing.
                    this.DrawControl();
                }
            }
        }

        #endregion
    }
}
