/*
 * A WPF templated control that shows one DRCC feature record: a serial number, brightness and
 * sleep-mode controls, and one row per slot where the user picks a function and a color.
 * OnApplyTemplate finds the PART_ elements, builds the function and color lists and draws the slot
 * rows. User edits are written into the FeatureDrcc model and sent as field writes through
 * FeatureFieldChangedCommand; each write's offset holds NetworkAddress in the high byte and a
 * field number in the low byte. Reset sends a reset write, waits, reads the feature data back over
 * LinkProtocol and redraws from the matching device record. The isDataUpdating flag stops a model
 * replacement from being sent back as commands, and the per-slot function lists stay in step so
 * that a function chosen in one slot is taken out of the other slots' lists.
 */
using CommandRequest;
using DataModels;
using Culture;
using static Controls.DialogBase;
using Link;
using DataInterfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Controls.Feature
{
    /// <summary>
    /// Implements ILanguage so that assigning LanguagePack re-reads titles and tooltips. The visual
    /// layout comes from the default style chosen in the static constructor, and that style's
    /// template is expected to supply the PART_ elements that OnApplyTemplate looks up by name.
    /// </summary>
    internal class FeatureDrccCluster : Control, ILanguage
    {
        #region DepedencyProperty

        /// <summary>
        /// The feature model being edited. Slot, brightness and sleep-mode edits go into this
        /// object in place before being sent, and Reset replaces it with a newly parsed instance.
        /// No change callback is registered, so assigning a new value does not redraw the rows by
        /// itself.
        /// </summary>
        public static readonly DependencyProperty FeatureDrccProperty = DependencyProperty.Register("FeatureDrcc", typeof(CFeatureDRCC), typeof(FeatureDrccCluster), new FrameworkPropertyMetadata());
        public CFeatureDRCC FeatureDrcc { get => (CFeatureDRCC)GetValue(FeatureDrccProperty); set => SetValue(FeatureDrccProperty, value); }

        /// <summary>
        /// High byte of every field offset sent to the device. When it is 0, the find, finalize,
        /// brightness, sleep and slot paths skip the command, so edits stay in the local model
        /// only.
        /// </summary>
        public static readonly DependencyProperty NetworkAddressProperty = DependencyProperty.Register("NetworkAddress", typeof(byte), typeof(FeatureDrccCluster), new FrameworkPropertyMetadata());
        public byte NetworkAddress { get => (byte)GetValue(NetworkAddressProperty); set => SetValue(NetworkAddressProperty, value); }

        /// <summary>
        /// The four title properties have private setters and are filled only by SetStrings, so
        /// they stay null until a LanguagePack is assigned.
        /// </summary>
        public static readonly DependencyProperty SerialNumberTitleProperty = DependencyProperty.Register("SerialNumberTitle", typeof(string), typeof(FeatureDrccCluster), new FrameworkPropertyMetadata());
        public string SerialNumberTitle { get => (string)GetValue(SerialNumberTitleProperty); private set => SetValue(SerialNumberTitleProperty, value); }

        public static readonly DependencyProperty FirmwareVersionTitleProperty = DependencyProperty.Register("FirmwareVersionTitle", typeof(string), typeof(FeatureDrccCluster), new FrameworkPropertyMetadata());
        public string FirmwareVersionTitle { get => (string)GetValue(FirmwareVersionTitleProperty); private set => SetValue(FirmwareVersionTitleProperty, value); }

        public static readonly DependencyProperty BrightnessTitleProperty = DependencyProperty.Register("BrightnessTitle", typeof(string), typeof(FeatureDrccCluster), new FrameworkPropertyMetadata());
        public string BrightnessTitle { get => (string)GetValue(BrightnessTitleProperty); private set => SetValue(BrightnessTitleProperty, value); }

        public static readonly DependencyProperty SleepModeTitleProperty = DependencyProperty.Register("SleepModeTitle", typeof(string), typeof(FeatureDrccCluster), new FrameworkPropertyMetadata());
        public string SleepModeTitle { get => (string)GetValue(SleepModeTitleProperty); private set => SetValue(SleepModeTitleProperty, value); }

        /// <summary>
        /// Device, UserTuning, Groups and Zones decide which entries
        /// InitializeFunctionNameCollection offers. That list is rebuilt only in OnApplyTemplate
        /// and after a reset, so later changes to these properties show up only at one of those
        /// points.
        /// </summary>
        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register("Device", typeof(CDevice), typeof(FeatureDrccCluster), new FrameworkPropertyMetadata());
        public CDevice Device { get => (CDevice)GetValue(DeviceProperty); set => SetValue(DeviceProperty, value); }

        public static readonly DependencyProperty SourcesProperty = DependencyProperty.Register("Sources", typeof(CSource[]), typeof(FeatureDrccCluster), new FrameworkPropertyMetadata());
        public CSource[] Sources { get => (CSource[])GetValue(SourcesProperty); set => SetValue(SourcesProperty, value); }

        public static readonly DependencyProperty MemoriesProperty = DependencyProperty.Register("Memories", typeof(CMemory[]), typeof(FeatureDrccCluster), new FrameworkPropertyMetadata());
        public CMemory[] Memories { get => (CMemory[])GetValue(MemoriesProperty); set => SetValue(MemoriesProperty, value); }

        public static readonly DependencyProperty GroupsProperty = DependencyProperty.Register("Groups", typeof(CGroup[]), typeof(FeatureDrccCluster), new FrameworkPropertyMetadata());
        public CGroup[] Groups { get => (CGroup[])GetValue(GroupsProperty); set => SetValue(GroupsProperty, value); }

        public static readonly DependencyProperty ZonesProperty = DependencyProperty.Register("Zones", typeof(CZone[]), typeof(FeatureDrccCluster), new FrameworkPropertyMetadata());
        public CZone[] Zones { get => (CZone[])GetValue(ZonesProperty); set => SetValue(ZonesProperty, value); }

        public static readonly DependencyProperty UserTuningProperty = DependencyProperty.Register("UserTuning", typeof(CUserTuning), typeof(FeatureDrccCluster), new FrameworkPropertyMetadata());
        public CUserTuning UserTuning { get => (CUserTuning)GetValue(UserTuningProperty); set => SetValue(UserTuningProperty, value); }

        #endregion DepedencyProperty

        #region ILanguage

        private ILanguagePack languagePack;
        /// <summary>
        /// Setting the pack refreshes the titles and tooltips at once. The slot labels and function
        /// names drawn by DrawControl are not redrawn here.
        /// </summary>
        public ILanguagePack LanguagePack { get => languagePack; set { languagePack = value; SetStrings(); } }

        #endregion ILanguage

        /// <summary>
        /// Low-byte field numbers: 0 is the find field, 3 the brightness/sleep pair (slot fields
        /// follow from 4), and 255 the finalize/reset field. The handlers below write these same
        /// values as literals.
        /// </summary>
        private const byte FIND_DRCC_FIELD_OFFSET = 0;
        private const byte BRIGHTNESS_FIELD_OFFSET = 3;
        private const byte FINALIZE_RESET_DRCC_FIELD_OFFSET = 255;

        private TextBlock PART_SerialNumberTextBlock;
        private Button PART_FindDrccButton;
        private LevelSlider PART_BrightnessSlider;
        private SwitchToggleButton PART_SleepModeToggleButton;
        private Grid PART_ContentFunctions;
        private Button PART_FinalizeDrccButton;
        private Button PART_ResetDrccButton;

        /// <summary>
        /// True while FeatureDrcc is being replaced after a reset. Every change handler returns
        /// early while it is set, so bindings that react to the new model do not send commands back
        /// to the device.
        /// </summary>
        private bool isDataUpdating;

        static FeatureDrccCluster()
        {
            // Points the default style key at this type so the theme style for it, and with that
            // style the template holding the PART_ elements, is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FeatureDrccCluster), new FrameworkPropertyMetadata(typeof(FeatureDrccCluster)));
        }

        public FeatureDrccCluster() : base() { }

        /// <summary>
        /// Any PART_ element may be missing; event handlers are attached only to the parts that
        /// exist. The function and color lists must be built before DrawControl, which draws no
        /// slot rows while either list is null. Tooltips are set last because the buttons exist
        /// only from this point.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Cluster
            PART_SerialNumberTextBlock = Template.FindName("PART_SerialNumberTextBlock", this) as TextBlock;
            {
                PART_FindDrccButton = Template.FindName("PART_FindDrccButton", this) as Button;
                if (PART_FindDrccButton != null)
                {
                    // Lets the tooltip appear even when the button is disabled.
                    ToolTipService.SetShowOnDisabled(PART_FindDrccButton, true);
                    PART_FindDrccButton.Click += FindDrccButton_Click;
                }

                PART_BrightnessSlider = Template.FindName("PART_BrightnessSlider", this) as LevelSlider;
                if (PART_BrightnessSlider != null)
                {
                    PART_BrightnessSlider.ValueChanged += BrightnessSlider_ValueChanged;
                }

                PART_SleepModeToggleButton = Template.FindName("PART_SleepModeToggleButton", this) as SwitchToggleButton;
                if (PART_SleepModeToggleButton != null)
                {
                    PART_SleepModeToggleButton.Checked += SleepModeToggleButton_CheckedUnchecked;
                    PART_SleepModeToggleButton.Unchecked += SleepModeToggleButton_CheckedUnchecked;
                }

                // Container for the per-slot rows. Without it DrawControl draws nothing, and the
                // selection handlers cannot find any color boxes.
                PART_ContentFunctions = Template.FindName("PART_ContentFunctions", this) as Grid;
            }
            {
                PART_FinalizeDrccButton = Template.FindName("PART_FinalizeDrccButton", this) as Button;
                if (PART_FinalizeDrccButton != null)
                {
                    ToolTipService.SetShowOnDisabled(PART_FinalizeDrccButton, true);
                    PART_FinalizeDrccButton.Click += FinalizeDrccButton_Click;
                }

                PART_ResetDrccButton = Template.FindName("PART_ResetDrccButton", this) as Button;
                if (PART_ResetDrccButton != null)
                {
                    ToolTipService.SetShowOnDisabled(PART_ResetDrccButton, true);
                    PART_ResetDrccButton.Click += ResetDrccButton_Click;
                }
            }

            // Builds the per-slot function lists from the current FeatureDrcc, Device, UserTuning,
            // Groups and Zones; DrawControl reads these lists by slot index.
            InitializeFunctionNameCollection();
            InitializeFunctionColorCollection();

            DrawControl();

            SetToolTips();
        }

        #region Event

        /// <summary>
        /// Writes a single byte 1 to field 0 of this address. Example: NetworkAddress 2 gives
        /// offset 2 &lt;&lt; 8 = 0x0200. Nothing is sent while NetworkAddress is 0.
        /// </summary>
        private void FindDrccButton_Click(object sender, RoutedEventArgs e)
        {
            if (NetworkAddress != 0)
            {
                SendFeatureFieldChanged((ushort)(NetworkAddress << 8), new List<byte>() { 1 });
            }
        }

        /// <summary>
        /// Writes byte 1 to field 0xFF, the same field Reset writes with 0. For NetworkAddress 2
        /// the offset is 0x0200 + 0xFF = 0x02FF. Which dialog appears depends on the result of
        /// SendFeatureFieldChanged: 0 shows one message, and any other value shows the other. That
        /// includes -1 when no command could run.
        /// </summary>
        private void FinalizeDrccButton_Click(object sender, RoutedEventArgs e)
        {
            if (NetworkAddress != 0)
            {
                int result = SendFeatureFieldChanged((ushort)((NetworkAddress << 8) + 0xFF), new List<byte>() { 1 });
                if (result == 0)
                {
                    DialogMessageBox.Show(CultureManager.GetString(LanguagePack, "fea.2.3.8"), CultureManager.GetString(LanguagePack, "fea.2.3.6"), CultureManager.GetButtonsString(LanguagePack), DialogBaseVisibleButtons.Ok, DialogBaseButtonsPosition.Center, Window.GetWindow(this));
                }
                else
                {
                    DialogMessageBox.Show(CultureManager.GetString(LanguagePack, "fea.2.3.9"), CultureManager.GetString(LanguagePack, "fea.2.3.6"), CultureManager.GetButtonsString(LanguagePack), DialogBaseVisibleButtons.Ok, DialogBaseButtonsPosition.Center, Window.GetWindow(this));
                }
            }
        }

        /// <summary>
        /// Asks for confirmation and writes byte 0 to field 0xFF. It then reads the whole feature
        /// back, replaces FeatureDrcc with the record whose UID matches the current one, and
        /// redraws the rows. Unlike the other handlers, it still goes on to the readback when
        /// NetworkAddress is 0; only the write is skipped.
        /// </summary>
        private void ResetDrccButton_Click(object sender, RoutedEventArgs e)
        {
            // Only an explicit No cancels; any other dialog result goes on with the reset.
            if (DialogMessageBox.Show(CultureManager.GetString(LanguagePack, "fea.2.3.7"), CultureManager.GetString(LanguagePack, "fea.2.3.6"), CultureManager.GetButtonsString(LanguagePack), DialogBaseVisibleButtons.YesNo, DialogBaseButtonsPosition.Center, Window.GetWindow(this)) == DialogBaseResult.No)
            {
                return;
            }

            // Sets both the Windows Forms and the WPF wait cursor; both are put back to the arrow
            // at the end of the method.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            Mouse.OverrideCursor = Cursors.Wait;

            if (NetworkAddress != 0)
            {
                SendFeatureFieldChanged((ushort)((NetworkAddress << 8) + 0xFF), new List<byte>() { 0 });
            }

            // Blocks the UI thread for one second between the reset write and the readback, so the
            // data is read only after that pause.
            Thread.Sleep(1000);
            if (LinkProtocol != null)
            {
                ushort featureKey;
                byte[] data;
                // The readback is parsed only when GetFeatureData returns 0. Otherwise FeatureDrcc
                // and the rows stay as they were.
                if (LinkProtocol.GetFeatureData((byte)DataModels.CFeature.FeatureType.DRCC, out featureKey, out data) == 0)
                {
                    int offset = 0;
                    // Layout: one find-field byte, then one count byte (slotsNumber, which counts
                    // device records). Each record then holds 8 UID bytes, 16 serial bytes, 4
                    // firmware version bytes, brightness, sleep mode, a slot count and 5 bytes per
                    // slot. Example: a record with 2 slots takes 8 + 16 + 4 + 3 + 2 × 5 = 41
                    // bytes.
                    byte findDrccField = data[offset++];
                    byte slotsNumber = data[offset++];
                    for (int i = 0; i < slotsNumber; ++i)
                    {
                        byte[] UID = new byte[8];
                        byte[] serialNumber = new byte[16];
                        Version firmwareVersion;
                        byte brightness, sleepMode, slotsNumberPerDevice;
                        Slot[] slots;

                        for (int j = 0; j < 8; ++j)
                        {
                            UID[j] = data[offset++];
                        }
                        for (int j = 0; j < 16; ++j)
                        {
                            serialNumber[j] = data[offset++];
                        }
                        // The four version bytes are read in order as major, minor, build and
                        // revision.
                        firmwareVersion = new Version(data[offset], data[offset + 1], data[offset + 2], data[offset + 3]);
                        offset += 4;
                        brightness = data[offset++];
                        sleepMode = data[offset++];
                        slotsNumberPerDevice = data[offset++];
                        slots = new Slot[slotsNumberPerDevice];
                        for (int j = 0; j < slotsNumberPerDevice; ++j)
                        {
                            slots[j] = new Slot();
                            slots[j].SetFunctionId(data[offset++]);
                            // Each slot color arrives as R, G, B, A, the same order the slot
                            // handlers send. Color.FromArgb takes alpha first, so data[offset + 3]
                            // is its first argument.
                            slots[j].SetFunctionColor(Color.FromArgb(data[offset + 3], data[offset + 0], data[offset + 1], data[offset + 2]));
                            offset += 4;
                        }

                        // A record is taken only when its UID is not all zero bytes and equals the
                        // UID of the FeatureDrcc currently shown. Records for other devices are
                        // parsed only to move the offset forward.
                        if (!UID.SequenceEqual(new byte[8]) && UID.SequenceEqual(FeatureDrcc.DeviceUid))
                        {
                            // This block must not trigger value changed command
                            isDataUpdating = true;
                            // The new model is assigned while the flag is set, so slider or toggle
                            // changes driven by bindings do not send the values just read back to
                            // the device.
                            FeatureDrcc = new CFeatureDRCC(findDrccField, UID, serialNumber, firmwareVersion, brightness, sleepMode, slots);
                            isDataUpdating = false;

                            // The function lists are rebuilt before drawing because the new model
                            // may have a different slot count, and DrawControl looks up one list
                            // per slot index.
                            InitializeFunctionNameCollection();
                            DrawControl();

                            // Stops at the first matching record; any later records are left
                            // unparsed.
                            break;
                        }
                    }
                }
            }

            // Restores both cursors on the normal path, whether or not a matching record was
            // found.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Sends the Brightness and SleepMode bytes of FeatureDrcc as a two-byte write to field 3.
        /// The bytes are read from the model, not from the event's new value. Example:
        /// NetworkAddress 2 gives offset 0x0203 with data { Brightness, SleepMode }.
        /// </summary>
        private void BrightnessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isDataUpdating)
            {
                return;
            }

            if (FeatureDrcc != null && NetworkAddress != 0)
            {
                SendFeatureFieldChanged((ushort)((NetworkAddress << 8) + 0x03), new List<byte>() { FeatureDrcc.Brightness, FeatureDrcc.SleepMode });
            }
        }

        /// <summary>
        /// Shares field 3 with the brightness slider, so a change to either control rewrites both
        /// bytes. Both Checked and Unchecked are routed here.
        /// </summary>
        private void SleepModeToggleButton_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (isDataUpdating)
            {
                return;
            }

            if (FeatureDrcc != null && NetworkAddress != 0)
            {
                SendFeatureFieldChanged((ushort)((NetworkAddress << 8) + 0x03), new List<byte>() { FeatureDrcc.Brightness, FeatureDrcc.SleepMode });
            }
        }

        #endregion Event

        #region Culture

        /// <summary>
        /// Does nothing when there is no pack. The serial-number and firmware titles are fixed
        /// text; the brightness and sleep-mode titles come from the pack.
        /// </summary>
        private void SetStrings()
        {
            if (LanguagePack == null)
            {
                return;
            }

            SerialNumberTitle = "Serial No.";
            FirmwareVersionTitle = "FW ver.";
            BrightnessTitle = CultureManager.GetString(LanguagePack, "fea.2.3.1.0");
            SleepModeTitle = CultureManager.GetString(LanguagePack, "fea.2.3.1.1");

            SetToolTips();
        }

        /// <summary>
        /// Each button may still be null if the template has not been applied yet. OnApplyTemplate
        /// calls this again once the parts exist, so tooltips end up set whichever comes first, the
        /// language or the template.
        /// </summary>
        private void SetToolTips()
        {
            if (PART_FindDrccButton != null)
            {
                PART_FindDrccButton.ToolTip = CultureManager.GetString(LanguagePack, "fea.2.3.3");
            }
            if (PART_FinalizeDrccButton != null)
            {
                PART_FinalizeDrccButton.ToolTip = CultureManager.GetString(LanguagePack, "fea.2.3.4");
            }
            if (PART_ResetDrccButton != null)
            {
                PART_ResetDrccButton.ToolTip = CultureManager.GetString(LanguagePack, "fea.2.3.5");
            }
        }

        #endregion Culture

        #region Draw

        /// <summary>
        /// Rebuilds the slot grid from scratch. It clears the grid and, if FeatureDrcc is set,
        /// writes the serial number and adds one row per slot with a label, a function combo box
        /// and a color combo box. A second pass takes each slot's selected non-zero function out of
        /// the other slots' lists. When FeatureDrcc is null, the grid stays empty and the serial
        /// text keeps its previous value.
        /// </summary>
        private void DrawControl()
        {
            if (PART_ContentFunctions != null)
            {
                // Rows, columns and children are all cleared, so a redraw after a reset starts
                // from an empty grid.
                PART_ContentFunctions.Children.Clear();
                PART_ContentFunctions.RowDefinitions.Clear();
                PART_ContentFunctions.ColumnDefinitions.Clear();

                if (FeatureDrcc != null)
                {
                    if (PART_SerialNumberTextBlock != null)
                    {
                        // Decodes the first 16 serial bytes as UTF-8; any zero bytes stay in the
                        // string as NUL characters.
                        PART_SerialNumberTextBlock.Text = Encoding.UTF8.GetString(FeatureDrcc.SerialNumber, 0, 16);
                    }

                    // Slot rows need both lists, which stay null until the two Initialize methods
                    // have run. FunctionNameSortedList keeps its earlier value if building the
                    // name list fails.
                    if (FeatureDrcc.Slots != null && FunctionNameSortedList != null && FunctionColorCollection != null)
                    {
                        // Three auto-sized columns: label, function and color.
                        PART_ContentFunctions.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                        PART_ContentFunctions.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                        PART_ContentFunctions.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

                        for (int i = 0; i < FeatureDrcc.Slots.Length; ++i)
                        {
                            PART_ContentFunctions.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                            // Tag holds the slot index that the selection handlers use to find the
                            // slot; the visible label numbers slots from 1.
                            TextBlock functionTextBlock = new TextBlock() { Tag = i, Text = CultureManager.GetString(LanguagePack, "fea.2.3.2") + " " + (i + 1) };
                            functionTextBlock.Margin = new Thickness(4);
                            functionTextBlock.Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground");
                            functionTextBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
                            functionTextBlock.TextAlignment = TextAlignment.Left;
                            functionTextBlock.VerticalAlignment = VerticalAlignment.Center;
                            functionTextBlock.TextWrapping = TextWrapping.WrapWithOverflow;
                            Grid.SetColumn(functionTextBlock, 0);
                            Grid.SetRow(functionTextBlock, i);
                            PART_ContentFunctions.Children.Add(functionTextBlock);

                            // The items come from this slot's own list in FunctionNameSortedList.
                            // The box selects the item whose FunctionItem.Value equals the slot's
                            // function id, and shows no selection if no item has that value. The
                            // name carries the slot index so FindChild can find the box later.
                            ComboBox functionNameComboBox = new ComboBox() { Tag = i, Name = "functionNameComboBox" + i,
                                ItemsSource = FunctionNameSortedList.First(o => o.Key == i).Value,
                                SelectedValuePath = "Value", DisplayMemberPath = "Name", SelectedValue = FeatureDrcc.Slots[i].GetFunctionId(),
                                IsEnabled = true, Height = 24, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 4, 0, 4),
                                Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"), Background = (Brush)TryFindResource("Qualenia.Main.Background"), Style = (Style)TryFindResource("Qualenia.ComboBoxStyle")
                            };
                            Grid.SetColumn(functionNameComboBox, 1);
                            Grid.SetRow(functionNameComboBox, i);
                            PART_ContentFunctions.Children.Add(functionNameComboBox);

                            // Selects the ColorItem whose Key, the packed 24-bit RGB value, equals
                            // the value GetFunctionColorRGB returns for the slot. A slot color
                            // outside the listed colors leaves the box with no selection.
                            ComboBox functionColorPickerComboBox = new ComboBox() { Tag = i, Name = "functionColorPickerComboBox" + i,
                                ItemsSource = FunctionColorCollection,
                                SelectedValuePath = "Key", SelectedValue = FeatureDrcc.Slots[i].GetFunctionColorRGB(),
                                IsEnabled = true, Height = 24, HorizontalAlignment = HorizontalAlignment.Left, HorizontalContentAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 4, 0, 4),
                                Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"), Background = (Brush)TryFindResource("Qualenia.Main.Background"), Style = (Style)TryFindResource("Qualenia.ComboBoxStyle")
                            };
                            // Each color item is drawn as a 20 × 20 swatch whose background is
                            // bound to ColorItem.Value through ColorToSolidBrushConverter; no text
                            // is shown.
                            DataTemplate comboBoxItemTemplate = new DataTemplate();
                            comboBoxItemTemplate.DataType = typeof(ColorItem);

                            FrameworkElementFactory stackPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
                            stackPanelFactory.Name = "colorStackPanelFactory";
                            stackPanelFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

                            FrameworkElementFactory borderFactory = new FrameworkElementFactory(typeof(Border));
                            borderFactory.SetBinding(Border.BackgroundProperty, new Binding("Value") { Converter = new ColorToSolidBrushConverter() });
                            borderFactory.SetValue(HeightProperty, 20.0);
                            borderFactory.SetValue(WidthProperty, 20.0);
                            borderFactory.SetValue(MarginProperty, new Thickness(4, 1, 4, 1));
                            stackPanelFactory.AppendChild(borderFactory);
                            comboBoxItemTemplate.VisualTree = stackPanelFactory;

                            functionColorPickerComboBox.ItemTemplate = comboBoxItemTemplate;
                            Grid.SetColumn(functionColorPickerComboBox, 2);
                            Grid.SetRow(functionColorPickerComboBox, i);
                            PART_ContentFunctions.Children.Add(functionColorPickerComboBox);

                            // Function id 0 means no function, so the color box is hidden for such
                            // slots. A null SelectedValue (an id not in the list) leaves the box
                            // visible.
                            if (functionNameComboBox.SelectedValue != null && (byte)functionNameComboBox.SelectedValue == 0)
                            {
                                functionColorPickerComboBox.Visibility = Visibility.Collapsed;
                            }

                            // Handlers are attached only after the first SelectedValue is set, so
                            // building the rows sends nothing to the device.
                            functionNameComboBox.SelectionChanged += FunctionNameComboBox_SelectionChanged;
                            functionColorPickerComboBox.SelectionChanged += FunctionColorPickerComboBox_SelectionChanged;
                        }

                        // Update sorted list
                        for (int i = 0; i < FeatureDrcc.Slots.Length; ++i)
                        {
                            // Keys run from 0 to Slots.Length - 1, so index equals i. It marks
                            // this slot's own list, which keeps its selection.
                            int index = FunctionNameSortedList.IndexOfKey(i);
                            // FindChild matches by name prefix and searches rows in the order they
                            // were added. Slot 1 is therefore found before slot 10, even though
                            // both names start with functionNameComboBox1.
                            ComboBox functionNameComboBox = FindChild<ComboBox>(PART_ContentFunctions, "functionNameComboBox" + i);
                            if (functionNameComboBox != null && functionNameComboBox.SelectedItem != null && ((FunctionItem)functionNameComboBox.SelectedItem).Value != 0)
                            {
                                for (int j = 0; j < FunctionNameSortedList.Count; ++j)
                                {
                                    if (j != index && FunctionNameSortedList.ElementAt(j).Value != null)
                                    {
                                        // All lists hold the same FunctionItem instances copied
                                        // from FunctionNameCollection, so removing by reference
                                        // takes the selected entry out of every other slot's list.
                                        // Example: if slot 0 selects id 0x51, that item disappears
                                        // from the lists of slot 1 and up.
                                        FunctionNameSortedList.ElementAt(j).Value.Remove(((FunctionItem)functionNameComboBox.SelectedItem));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the new function id in the slot given by Tag and updates the other slots' lists.
        /// It then hides or shows the color box and sends the slot's five bytes to the device.
        /// </summary>
        private void FunctionNameComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isDataUpdating)
            {
                return;
            }

            if (sender is ComboBox)
            {
                ComboBox currentFunctionNameComboBox = sender as ComboBox;
                // Tag was set to the slot index in DrawControl; combo boxes whose index is beyond
                // the current slot count are ignored.
                if (FeatureDrcc != null && FeatureDrcc.Slots != null && (int)currentFunctionNameComboBox.Tag < FeatureDrcc.Slots.Length)
                {
                    FeatureDrcc.Slots[(int)currentFunctionNameComboBox.Tag].SetFunctionId((byte)currentFunctionNameComboBox.SelectedValue);
                    // RemovedItems is empty when there was no previous selection, and then no
                    // other slot's list is changed.
                    if (e.RemovedItems.Count > 0)
                    {
                        UpdateFunctionNameSortedList(currentFunctionNameComboBox, (FunctionItem)e.RemovedItems[0]);
                    }

                    ComboBox functionColorPickerComboBox = FindChild<ComboBox>(PART_ContentFunctions, "functionColorPickerComboBox" + (int)currentFunctionNameComboBox.Tag);
                    if (functionColorPickerComboBox != null)
                    {
                        if ((byte)currentFunctionNameComboBox.SelectedValue == 0)
                        {
                            functionColorPickerComboBox.Visibility = Visibility.Collapsed;
                            // Choosing id 0 also sets the slot color to fully transparent black,
                            // so the bytes sent below are 0, 0, 0, 0 after the id.
                            FeatureDrcc.Slots[(int)currentFunctionNameComboBox.Tag].SetFunctionColor(new ColorItem(Color.FromArgb(0, 0x00, 0x00, 0x00)).Value);
                        }
                        else
                        {
                            functionColorPickerComboBox.Visibility = Visibility.Visible;
                        }
                    }

                    if (NetworkAddress != 0)
                    {
                        List<byte> dataFieldToSend = new List<byte>();
                        dataFieldToSend.Add(FeatureDrcc.Slots[(int)currentFunctionNameComboBox.Tag].GetFunctionId());
                        Color functionColor = FeatureDrcc.Slots[(int)currentFunctionNameComboBox.Tag].GetFunctionColor();
                        dataFieldToSend.Add(functionColor.R);
                        dataFieldToSend.Add(functionColor.G);
                        dataFieldToSend.Add(functionColor.B);
                        dataFieldToSend.Add(functionColor.A);
                        // Slot n is written to field 3 + n + 1 as id, R, G, B, A. Example:
                        // NetworkAddress 2 and slot index 1 give 0x0200 + 3 + 1 + 1 = 0x0205.
                        SendFeatureFieldChanged((ushort)((NetworkAddress << 8) + 0x03 + ((int)currentFunctionNameComboBox.Tag) + 1), dataFieldToSend);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the picked color in the slot and sends the same five-byte record to the same slot
        /// field as the function handler, so the id and color always go to the device together.
        /// </summary>
        private void FunctionColorPickerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isDataUpdating)
            {
                return;
            }

            if (sender is ComboBox)
            {
                ComboBox functionColorPickerComboBox = sender as ComboBox;
                if (FeatureDrcc != null && FeatureDrcc.Slots != null && (int)functionColorPickerComboBox.Tag < FeatureDrcc.Slots.Length)
                {
                    FeatureDrcc.Slots[(int)functionColorPickerComboBox.Tag].SetFunctionColor(((ColorItem)functionColorPickerComboBox.SelectedItem).Value);

                    if (NetworkAddress != 0)
                    {
                        List<byte> dataFieldToSend = new List<byte>();
                        dataFieldToSend.Add(FeatureDrcc.Slots[(int)functionColorPickerComboBox.Tag].GetFunctionId());
                        Color functionColor = FeatureDrcc.Slots[(int)functionColorPickerComboBox.Tag].GetFunctionColor();
                        dataFieldToSend.Add(functionColor.R);
                        dataFieldToSend.Add(functionColor.G);
                        dataFieldToSend.Add(functionColor.B);
                        dataFieldToSend.Add(functionColor.A);
                        SendFeatureFieldChanged((ushort)((NetworkAddress << 8) + 0x03 + ((int)functionColorPickerComboBox.Tag) + 1), dataFieldToSend);
                    }
                }
            }
        }

        #endregion Draw

        #region Collection

        /// <summary>
        /// One entry of the function lists. Index is its position when FunctionNameCollection was
        /// built and sets the order when an entry is put back. Value is the function id stored in
        /// the slot and sent to the device. Name is the text the combo box displays.
        /// </summary>
        private class FunctionItem
        {
            public byte Index { get; private set; }
            public byte Value { get; private set; }
            public string Name { get; private set; }

            public FunctionItem(byte index, byte value, string name)
            {
                Index = index;
                Value = value;
                Name = name;
            }

            /// <summary>
            /// Null or empty names are ignored, so the entry keeps its existing name.
            /// </summary>
            public void SetName(string name)
            {
                if (!String.IsNullOrEmpty(name))
                {
                    Name = name;
                }
            }
        }

        /// <summary>
        /// One choice in the color combo box; Key is the property that SelectedValuePath points at.
        /// </summary>
        private class ColorItem
        {
            public int Key { get; private set; }
            public Color Value { get; private set; }

            public ColorItem(int key, Color value)
            {
                Key = key;
                Value = value;
            }

            public ColorItem(Color value)
            {
                // Packs R, G and B into an int and ignores alpha. Example: R 0xFF, G 0x80, B 0x00
                // gives 0xFF0000 | 0x8000 | 0x00 = 0xFF8000 = 16744448.
                Key = (value.R << 16) | (value.G << 8) | value.B;
                Value = value;
            }
        }

        /// <summary>
        /// Master function list built from the current inputs.
        /// </summary>
        private ObservableCollection<FunctionItem> FunctionNameCollection;
        /// <summary>
        /// One copy of the master list per slot index. Each copy holds the same item instances and
        /// shrinks or grows as other slots pick or release functions.
        /// </summary>
        private SortedList<int, ObservableCollection<FunctionItem>> FunctionNameSortedList;
        /// <summary>
        /// Shared by every color combo box and never filtered per slot.
        /// </summary>
        private ObservableCollection<ColorItem> FunctionColorCollection;

        /// <summary>
        /// Entries and ids: 0x00 always; 0x51, 0x62 and 0x63 when Device is set; 0x74 when
        /// UserTuning is set; from 0x91 one per group, up to eight; from 0xD1 one per zone, up to
        /// four. Names are then refined from tags and group kinds, and finally one copy is made per
        /// slot.
        /// </summary>
        private void InitializeFunctionNameCollection()
        {
            FunctionNameCollection = new ObservableCollection<FunctionItem>();

            int index = 0;
            try
            {
                // index counts entries as they are added, so each FunctionItem.Index records its
                // position. Entries removed later leave gaps, which InsertItem_OrderSortedList
                // handles because it only compares indices.
                FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0x00, CultureManager.GetString(LanguagePack, "fea.2.3.2.0")));

                // Option functions
                if (Device != null)
                {
                    FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0x51, CultureManager.GetString(LanguagePack, "fea.2.3.2.1")));
                    FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0x62, CultureManager.GetString(LanguagePack, "fea.2.3.2.2")));
                    FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0x63, CultureManager.GetString(LanguagePack, "fea.2.3.2.3")));
                }
                if (UserTuning != null)
                {
                    FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0x74, CultureManager.GetString(LanguagePack, "fea.2.3.2.4")));
                }
                if (Groups != null)
                {
                    int groupIndex = 0;
                    // Each of the eight checks adds the next group id only while groups remain. So
                    // 3 groups add 0x91, 0x92 and 0x93, named with numbers 1 to 3, and groups past
                    // the eighth get no entry.
                    if (groupIndex < Groups.Length)
                    {
                        FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0x91, string.Format(CultureManager.GetString(LanguagePack, "fea.2.3.2.10"), (groupIndex + 1).ToString())));
                        groupIndex++;
                    }
                    if (groupIndex < Groups.Length)
                    {
                        FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0x92, string.Format(CultureManager.GetString(LanguagePack, "fea.2.3.2.10"), (groupIndex + 1).ToString())));
                        groupIndex++;
                    }
                    if (groupIndex < Groups.Length)
                    {
                        FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0x93, string.Format(CultureManager.GetString(LanguagePack, "fea.2.3.2.10"), (groupIndex + 1).ToString())));
                        groupIndex++;
                    }
                    if (groupIndex < Groups.Length)
                    {
                        FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0x94, string.Format(CultureManager.GetString(LanguagePack, "fea.2.3.2.10"), (groupIndex + 1).ToString())));
                        groupIndex++;
                    }
                    if (groupIndex < Groups.Length)
                    {
                        FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0x95, string.Format(CultureManager.GetString(LanguagePack, "fea.2.3.2.10"), (groupIndex + 1).ToString())));
                        groupIndex++;
                    }
                    if (groupIndex < Groups.Length)
                    {
                        FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0x96, string.Format(CultureManager.GetString(LanguagePack, "fea.2.3.2.10"), (groupIndex + 1).ToString())));
                        groupIndex++;
                    }
                    if (groupIndex < Groups.Length)
                    {
                        FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0x97, string.Format(CultureManager.GetString(LanguagePack, "fea.2.3.2.10"), (groupIndex + 1).ToString())));
                        groupIndex++;
                    }
                    if (groupIndex < Groups.Length)
                    {
                        FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0x98, string.Format(CultureManager.GetString(LanguagePack, "fea.2.3.2.10"), (groupIndex + 1).ToString())));
                        groupIndex++;
                    }
                }
                if (Zones != null)
                {
                    // Zones follow the same pattern, capped at the four ids 0xD1 to 0xD4.
                    int zoneIndex = 0;
                    if (zoneIndex < Zones.Length)
                    {
                        FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0xD1, string.Format(CultureManager.GetString(LanguagePack, "fea.2.3.2.20"), (zoneIndex + 1).ToString())));
                        zoneIndex++;
                    }
                    if (zoneIndex < Zones.Length)
                    {
                        FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0xD2, string.Format(CultureManager.GetString(LanguagePack, "fea.2.3.2.20"), (zoneIndex + 1).ToString())));
                        zoneIndex++;
                    }
                    if (zoneIndex < Zones.Length)
                    {
                        FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0xD3, string.Format(CultureManager.GetString(LanguagePack, "fea.2.3.2.20"), (zoneIndex + 1).ToString())));
                        zoneIndex++;
                    }
                    if (zoneIndex < Zones.Length)
                    {
                        FunctionNameCollection.Add(new FunctionItem((byte)(index++), 0xD4, string.Format(CultureManager.GetString(LanguagePack, "fea.2.3.2.20"), (zoneIndex + 1).ToString())));
                        zoneIndex++;
                    }
                }

                // If the feature is already initialized, update its function names
                if (UserTuning != null && !String.IsNullOrEmpty(UserTuning.Tag))
                {
                    try
                    {
                        // First throws when no entry has the id. The empty catch lets renaming
                        // skip that entry without dropping the rest of the list.
                        FunctionNameCollection.First(o => o.Value == 0x74).SetName(String.Format(CultureManager.GetString(languagePack, "fea.2.3.2.5"), UserTuning.Tag));
                    }
                    catch { }
                }
                if (Groups != null)
                {
                    byte[] groupVolumesIds = new byte[] { 0x91, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98 };
                    for (int i = 0; i < Groups.Length && i < groupVolumesIds.Length; ++i)
                    {
                        // Groups of Key 4 or 5 keep their entry and get a name with the group's
                        // tag. Every other group's entry is removed, so only those two kinds can
                        // be assigned to a slot.
                        if (Groups[i].Key == 4) // Single Full
                        {
                            try
                            {
                                FunctionNameCollection.First(o => o.Value == groupVolumesIds[i]).SetName(String.Format(CultureManager.GetString(languagePack, "fea.2.3.2.11"), Groups[i].Tag));
                            }
                            catch { }
                        }
                        else if (Groups[i].Key == 5) // Single Rear
                        {
                            try
                            {
                                FunctionNameCollection.First(o => o.Value == groupVolumesIds[i]).SetName(String.Format(CultureManager.GetString(languagePack, "fea.2.3.2.12"), Groups[i].Tag));
                            }
                            catch { }
                        }
                        else
                        {
                            try
                            {
                                FunctionNameCollection.Remove(FunctionNameCollection.First(o => o.Value == groupVolumesIds[i]));
                            }
                            catch { }
                        }
                    }
                }
                if (Zones != null)
                {
                    byte[] zoneVolumesIds = new byte[] { 0xD1, 0xD2, 0xD3, 0xD4 };
                    for (int i = 0; i < Zones.Length && i < zoneVolumesIds.Length; ++i)
                    {
                        // Zones without a tag keep the numbered name given above.
                        if (!String.IsNullOrEmpty(Zones[i].Tag))
                        {
                            try
                            {
                                FunctionNameCollection.First(o => o.Value == zoneVolumesIds[i]).SetName(String.Format(CultureManager.GetString(languagePack, "fea.2.3.2.30"), Zones[i].Tag));
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { return; }

            // Reached only when building the master list did not throw. The outer catch returns
            // earlier and leaves the previous FunctionNameSortedList in place.
            FunctionNameSortedList = new SortedList<int, ObservableCollection<FunctionItem>>();
            if (FeatureDrcc != null && FeatureDrcc.Slots != null)
            {
                for (int i = 0; i < FeatureDrcc.Slots.Length; ++i)
                {
                    // Each copy is a new collection over the same FunctionItem objects. Removals
                    // in one slot therefore touch neither FunctionNameCollection nor other slots,
                    // while reference equality across lists still holds.
                    FunctionNameSortedList.Add(i, new ObservableCollection<FunctionItem>(FunctionNameCollection));
                }
            }
        }

        /// <summary>
        /// Eleven fixed opaque colors (alpha 0xFF); every slot's color box shows this same list.
        /// </summary>
        private void InitializeFunctionColorCollection()
        {
            FunctionColorCollection = new ObservableCollection<ColorItem>();

            try
            {
                FunctionColorCollection.Add(new ColorItem(Color.FromArgb(0xFF, 0xFF, 0x80, 0x00)));
                FunctionColorCollection.Add(new ColorItem(Color.FromArgb(0xFF, 0xFF, 0xFF, 0x00)));
                FunctionColorCollection.Add(new ColorItem(Color.FromArgb(0xFF, 0xC0, 0xFF, 0x00)));
                FunctionColorCollection.Add(new ColorItem(Color.FromArgb(0xFF, 0x00, 0xFF, 0x00)));
                FunctionColorCollection.Add(new ColorItem(Color.FromArgb(0xFF, 0x00, 0xFF, 0xC0)));
                FunctionColorCollection.Add(new ColorItem(Color.FromArgb(0xFF, 0x00, 0xFF, 0xFF)));
                FunctionColorCollection.Add(new ColorItem(Color.FromArgb(0xFF, 0x00, 0x80, 0xFF)));
                FunctionColorCollection.Add(new ColorItem(Color.FromArgb(0xFF, 0x00, 0x00, 0xFF)));
                FunctionColorCollection.Add(new ColorItem(Color.FromArgb(0xFF, 0x80, 0x00, 0xFF)));
                FunctionColorCollection.Add(new ColorItem(Color.FromArgb(0xFF, 0xFF, 0x00, 0xFF)));
                FunctionColorCollection.Add(new ColorItem(Color.FromArgb(0xFF, 0xFF, 0x40, 0xC0)));
            }
            catch { return; }
        }

        /// <summary>
        /// Keeps the other slots' lists in step after this slot moves from removedItem to its new
        /// selection. There are three cases. From id 0, the new item is taken out of the other
        /// lists. To id 0, the old item is put back into them in Index order. Between two non-zero
        /// ids, the old item is put back and the new one taken out. The id 0 entry itself is never
        /// taken out.
        /// </summary>
        private void UpdateFunctionNameSortedList(ComboBox currentFunctionNameComboBox, FunctionItem removedItem)
        {
            FunctionItem selectedItem = (FunctionItem)currentFunctionNameComboBox.SelectedItem;
            if (selectedItem != null)
            {
                for (int i = 0; i < FeatureDrcc.Slots.Length; ++i)
                {
                    ComboBox functionNameComboBox = FindChild<ComboBox>(PART_ContentFunctions, "functionNameComboBox" + i);
                    // Skips the combo box that raised the change, found by comparing names, so its
                    // own list is left untouched.
                    if (functionNameComboBox != null && functionNameComboBox.Name != currentFunctionNameComboBox.Name)
                    {
                        if (removedItem.Value == 0)
                        {
                            // The other slots' lists are found by key i, which is also the slot
                            // index in the combo box name.
                            FunctionNameSortedList.First(o => o.Key == i).Value.Remove(selectedItem);
                        }
                        else if (selectedItem.Value == 0)
                        {
                            InsertItem_OrderSortedList(FunctionNameSortedList.First(o => o.Key == i).Value, removedItem);
                        }
                        else
                        {
                            InsertItem_OrderSortedList(FunctionNameSortedList.First(o => o.Key == i).Value, removedItem);
                            FunctionNameSortedList.First(o => o.Key == i).Value.Remove(selectedItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts before the first entry whose Index is greater than or equal to the item's,
        /// keeping each list in master-list order. Example: indices [0, 1, 3] with item 2 inserted
        /// give [0, 1, 2, 3]; an item beyond all indices is appended. Returns false only for a null
        /// collection or item, and does not check for duplicates.
        /// </summary>
        private bool InsertItem_OrderSortedList(ObservableCollection<FunctionItem> collection, FunctionItem item)
        {
            if (collection != null && item != null)
            {
                for (int i = 0; i < collection.Count; ++i)
                {
                    if (item.Index <= collection[i].Index)
                    {
                        collection.Insert(i, item);
                        return true;
                    }
                }
                collection.Add(item);
                return true;
            }

            return false;
        }

        #endregion Collection

        #region Object Tree

        /// <summary>
        /// Depth-first search of the visual tree. It returns the first T whose Name starts with
        /// childName, or the first T of any name when childName is null or empty. Returns null when
        /// nothing matches or parent is null.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) { return null; }
            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                // The search descends only into children that are not T. A T whose name does not
                // match is skipped together with everything beneath it.
                if (child as T == null)
                {
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null) break;
                }
                else
                {
                    if (!String.IsNullOrEmpty(childName))
                    {
                        FrameworkElement frameworkElement = child as FrameworkElement;
                        // A prefix match, not equality: for a prefix such as
                        // functionNameComboBox1, the first element in tree order whose name starts
                        // with it is returned.
                        if (frameworkElement != null && frameworkElement.Name.StartsWith(childName))
                        {
                            foundChild = child as T;
                            break;
                        }
                    }
                    else
                    {
                        foundChild = child as T;
                        break;
                    }
                }
            }

            return foundChild;
        }

        /// <returns>
        /// 0 if command has been sent
        /// -1 if data was not valid or command was not executable
        /// </returns>
        private int SendFeatureFieldChanged(ushort networkAddress_setupOffset, List<byte> dataFieldToSend)
        {
            // Stays -1 when FeatureDrcc, the data or the command is missing, or when the command
            // cannot execute. Otherwise it is whatever the command's Execute returns.
            int result = -1;
            if (FeatureDrcc != null && dataFieldToSend != null && FeatureFieldChangedCommand != null)
            {
                // The offset holds the network address in its high byte and the field number in
                // its low byte. DataLength is the byte count, for example 2 for the
                // brightness/sleep pair and 5 for a slot.
                CommandArgsFeatureSetField feature = new CommandArgsFeatureSetField()
                {
                    FeatureKey = FeatureDrcc.Key,
                    Offset = networkAddress_setupOffset,
                    DataLength = (ushort)dataFieldToSend.Count,
                    Data = dataFieldToSend.ToArray()
                };

                if (FeatureFieldChangedCommand.CanExecute(null))
                {
                    result = FeatureFieldChangedCommand.Execute(feature);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the whole DRCC data block from the model: the device UID, brightness, sleep mode,
        /// slot count, and five bytes per slot (id, R, G, B, A). It hands this block to
        /// FeatureDataChangedCommand. Unlike the layout parsed in Reset, it carries no find byte,
        /// record count, serial number or firmware version. The command's result is not returned.
        /// </summary>
        private void SendFeatureDataChanged()
        {
            if (FeatureDrcc == null) { return; }

            List<byte> featureDataField = new List<byte>();
            featureDataField.AddRange(FeatureDrcc.DeviceUid);
            featureDataField.Add(FeatureDrcc.Brightness);
            featureDataField.Add(FeatureDrcc.SleepMode);
            featureDataField.Add((byte)FeatureDrcc.Slots.Length);
            for (int i = 0; i < FeatureDrcc.Slots.Length; ++i)
            {
                featureDataField.Add(FeatureDrcc.Slots[i].GetFunctionId());
                featureDataField.Add(FeatureDrcc.Slots[i].GetFunctionColor().R);
                featureDataField.Add(FeatureDrcc.Slots[i].GetFunctionColor().G);
                featureDataField.Add(FeatureDrcc.Slots[i].GetFunctionColor().B);
                featureDataField.Add(FeatureDrcc.Slots[i].GetFunctionColor().A);
            }

            if (FeatureDrcc != null && FeatureDataChangedCommand != null)
            {
                CommandArgsFeatureSetData feature = new CommandArgsFeatureSetData()
                {
                    FeatureKey = FeatureDrcc.Key,
                    DataLength = (ushort)(featureDataField.Count),
                    Data = featureDataField.ToArray()
                };

                if (FeatureDataChangedCommand.CanExecute(null))
                {
                    FeatureDataChangedCommand.Execute(feature);
                }
            }
        }

        /// <summary>
        /// Set by the owner. When it is null, every field write returns -1, and Finalize then shows
        /// its failure message.
        /// </summary>
        public RelayCommand<CommandArgsFeatureSetField> FeatureFieldChangedCommand { get; set; }
        public RelayCommand<CommandArgsFeatureSetData> FeatureDataChangedCommand { get; set; }
        /// <summary>
        /// Used only by Reset to read the feature back. When it is null, Reset still sends its
        /// write (if NetworkAddress is not 0) but leaves the model and rows unchanged.
        /// </summary>
        public LinkProtocol LinkProtocol { get; set; }

        #endregion Object Tree
    }
}
