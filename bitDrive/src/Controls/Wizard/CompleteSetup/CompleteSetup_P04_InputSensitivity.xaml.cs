/*
 * Walks the configured sources one at a time and lets the user set the input sensitivity of each
 * input channel, either by picking a value from a per-channel combo box or by running an automatic
 * measurement on the device through LinkProtocol. LoadPage rebuilds the whole grid for the current
 * sourceIndex. DoNext and DoBack call it again while the neighbouring source qualifies, so one
 * page serves several sources before the wizard itself moves. While the page is shown, a one-shot
 * timer that is re-armed after every tick polls each channel's digital clip byte, and that byte
 * drives the clip LEDs through bindings. AutoSensitivityWorker pauses the polling, measures
 * channel by channel and writes results into the Sources model and the combo boxes. It shares the
 * terminateAutoSensMre flag with the Back button, so the user can stop a run between channels.
 */
using Culture;
using DataModels;
using Link;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Controls.Wizard.CompleteSetup
{
    public partial class CompleteSetup_P04_InputSensitivity : UserControl, IWizardPage, Culture.ILanguage
    {
        /// <summary>
        /// One combo box entry: ItemValue is the sensitivity index written to the device and
        /// ItemDisplay is the voltage text shown for it.
        /// </summary>
        protected class InputSensitivityItem
        {
            public byte ItemValue { get; set; }
            public string ItemDisplay { get; set; }
            /// <summary>
            /// The value is multiplied by the factor only when the channel is high level and the
            /// factor is non-zero; otherwise the raw scale value is used, rounded to one decimal
            /// and suffixed with V. For example, 1.26 with factor 2 on a high-level channel gives
            /// 2.52, shown as 2.5V, while a factor of 0 shows 1.3V.
            /// </summary>
            public InputSensitivityItem(byte index, float value, float factor, bool isHighLevel)
            {
                ItemValue = index;
                if (isHighLevel)
                    ItemDisplay = (factor != 0f) ? Math.Round((value * factor), 1).ToString() + "V" : Math.Round(value, 1).ToString() + "V";
                else
                    ItemDisplay = Math.Round(value, 1).ToString() + "V";
            }
        }

        /// <summary>
        /// Host wizard whose four shared buttons LoadPage rewires and whose page list
        /// InputChannelsType reads.
        /// </summary>
        public IWizard Wizard
        {
            get { return (IWizard)GetValue(WizardProperty); }
            set { SetValue(WizardProperty, value); }
        }
        public static readonly DependencyProperty WizardProperty = DependencyProperty.Register("Wizard", typeof(IWizard), typeof(CompleteSetup_P04_InputSensitivity), new PropertyMetadata(null));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CompleteSetup_P04_InputSensitivity), new PropertyMetadata(string.Empty));

        private Culture.ILanguagePack languagePack;
        /// <summary>
        /// Assigning a pack immediately refreshes Title, so the pack should be in place before the
        /// page is shown.
        /// </summary>
        public Culture.ILanguagePack LanguagePack
        {
            get { return languagePack; }
            set
            {
                languagePack = value;
                SetStrings();
            }
        }

        /// <summary>
        /// The page edits this model in place; assigning a new array rebuilds the per-channel
        /// auto-run flags.
        /// </summary>
        public DataModels.CSource[] Sources
        {
            get { return (DataModels.CSource[])GetValue(SourcesProperty); }
            set { SetValue(SourcesProperty, value); }
        }
        public static readonly DependencyProperty SourcesProperty = DependencyProperty.Register("Sources", typeof(DataModels.CSource[]), typeof(CompleteSetup_P04_InputSensitivity), new FrameworkPropertyMetadata(OnSourcesChanged));
        /// <summary>
        /// Replaces AutoSensitivityAlgoExecuted with one list per source, each holding a false flag
        /// for every input channel, so indexing [source][channel] is valid for every channel of
        /// every source. Any earlier results are discarded.
        /// </summary>
        private static void OnSourcesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompleteSetup_P04_InputSensitivity control = d as CompleteSetup_P04_InputSensitivity;

            control.AutoSensitivityAlgoExecuted = new List<bool>[control.Sources.Length];
            for (int i = 0; i < control.Sources.Length; i++)
            {
                control.AutoSensitivityAlgoExecuted[i] = new List<bool>();
                for (int j = 0; j < control.Sources[i].InputChannels.Length; j++)
                {
                    control.AutoSensitivityAlgoExecuted[i].Add(false);
                }
            }
        }

        // Identifies if the Auto sensitivity algorithm was successfully executed for each channel
        public List<bool>[] AutoSensitivityAlgoExecuted
        {
            // A flag becomes true when a measurement lands inside the scale or the user picks a
            // value by hand. PlotInputs uses it to decide whether to show the stored voltage again
            // when the page reloads.
            get { return (List<bool>[])GetValue(AutoSensitivityAlgoExecutedProperty); }
            set { SetValue(AutoSensitivityAlgoExecutedProperty, value); }
        }
        public static readonly DependencyProperty AutoSensitivityAlgoExecutedProperty = DependencyProperty.Register("AutoSensitivityAlgoExecuted", typeof(List<bool>[]), typeof(CompleteSetup_P05_MasterDelay_PolarityCheck), new FrameworkPropertyMetadata());

        private LinkProtocol linkProtocol;
        /// <summary>
        /// Device link used for measurements, for reading back channel settings, for sensitivity
        /// writes and for clip polling; each method that talks to the device checks it for null
        /// first.
        /// </summary>
        public LinkProtocol LinkProtocol
        {
            get { return linkProtocol; }
            set { linkProtocol = value; }
        }


        /// <summary>
        /// Index into Sources of the source currently displayed. It survives LoadPage calls and is
        /// moved by DoNext, DoBack and SetSourceIndex.
        /// </summary>
        private int sourceIndex;
        /// <summary>
        /// Whether the current source's front end is high level, read from the input configuration
        /// page; it decides whether voltages are multiplied by the channel's sensitivity factor.
        /// </summary>
        private bool isHighLevel;
        /// <summary>
        /// Combo box items keyed by every channel index of the current source, with null for
        /// channels that have no sensitivity scale.
        /// </summary>
        private Dictionary<int, ObservableCollection<InputSensitivityItem>> SensitivitiesCollections;
        /// <summary>
        /// One-shot timer that polls digital clip state. It is created in LoadPage and disposed
        /// whenever the page moves to another source or page.
        /// </summary>
        private Timer digitalClipRequestTimer;
        /// <summary>
        /// Delay in milliseconds before each clip poll; the next poll is armed only after the
        /// previous one finishes.
        /// </summary>
        private const int DIGITAL_CLIP_REQ_TIMEOUT_IN_MS = 250;
        /// <summary>
        /// Set by the Back button while an auto run is in progress; the worker checks it between
        /// channels and before showing each dialog.
        /// </summary>
        private bool terminateAutoSensMre;

        public CompleteSetup_P04_InputSensitivity()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing until a language pack is assigned.
        /// </summary>
        private void SetStrings()
        {
            if (LanguagePack == null)
                return;

            Title = Culture.CultureManager.GetString(LanguagePack, "4.0");
        }

        /// <summary>
        /// The order of calls matters. The source index must be valid before the front-end type is
        /// read, isHighLevel must be known before the combo items are built, and the grid must be
        /// cleared and given its two header rows before PlotInputs appends channel rows from row 2
        /// on. Returns 0 in every case.
        /// </summary>
        public int LoadPage()
        {
            // Local predicate that keeps every button command executable; enabling is handled
            // through IsEnabled instead.
            bool isTrue(object x) { return true; }

            Wizard.Button1.Text = Culture.CultureManager.GetString(LanguagePack, "BTN_next");
            Wizard.Button1.IsVisible = true;
            Wizard.Button1.IsEnabled = true;
            Wizard.Button1.Command = new RelayCommand(isTrue, (p) => { DoNext(); });

            Wizard.Button2.Text = Culture.CultureManager.GetString(LanguagePack, "BTN_start");
            Wizard.Button2.IsVisible = true;
            Wizard.Button2.IsEnabled = true;
            // Button2 starts the automatic measurement; UpdateButtons later relabels it busy and
            // then repeat.
            Wizard.Button2.Command = new RelayCommand(isTrue, (p) => { AutoSensitivityWorker(); });

            Wizard.Button3.Text = Culture.CultureManager.GetString(LanguagePack, "BTN_back");
            Wizard.Button3.IsVisible = true;
            Wizard.Button3.IsEnabled = true;
            // Button3 acts as Back here, but AutoSensitivityWorker temporarily turns it into the
            // stop button.
            Wizard.Button3.Command = new RelayCommand(isTrue, (p) =>  { DoBack(); } );

            Wizard.Button4.Text = Culture.CultureManager.GetString(LanguagePack, "BTN_cancel");
            Wizard.Button4.IsVisible = true;
            Wizard.Button4.IsEnabled = true;
            Wizard.Button4.Command = new RelayCommand(isTrue, (p) => { DoCancel(); });

            SetSourceIndex();
            InputChannelsType();
            InitSensitivitiesCollections();
            SetGrid();
            WriteMessage();
            PlotInputs();

            // Clears any stop request left over from an earlier run before polling starts.
            terminateAutoSensMre = false;

            // DoNext and DoBack dispose the previous timer before calling LoadPage again, so each
            // load creates a fresh one.
            CreateDigitalClipRequestTimer();
            StartDigitalClipRequestTimer();

            return 0;
        }

        /// <summary>
        /// Only the immediately following source is checked. If it exists, is not disabled or 0xFE,
        /// and has a channel with a sensitivity scale or digital clip, the page reloads for it;
        /// otherwise the wizard moves on, even if later sources would qualify. For example, with
        /// three sources and sourceIndex 0, a disabled source 1 sends the wizard to the next page
        /// without showing source 2.
        /// </summary>
        private void DoNext()
        {
            StoptDigitalClipRequestTimer();
            DestroyDigitalClipRequestTimer();

            sourceIndex++;
            if (((sourceIndex < Sources.Length) && (Sources[sourceIndex].IsEnabled != CSource.SOURCE_DISABLED) && (Sources[sourceIndex].IsEnabled != 0xFE) && ChannelsHaveSensitivity()))
                LoadPage();
            else
                Wizard.GoToNextPage();
        }
        /// <summary>
        /// Mirror of DoNext: only the immediately preceding source is checked, and an index of -1
        /// or a source that does not qualify sends the wizard to the previous page. SetSourceIndex
        /// clamps a left-over -1 or past-the-end index when the page is loaded again.
        /// </summary>
        private void DoBack()
        {
            StoptDigitalClipRequestTimer();
            DestroyDigitalClipRequestTimer();

            sourceIndex--;
            if (((sourceIndex >= 0) && (Sources[sourceIndex].IsEnabled != CSource.SOURCE_DISABLED) && (Sources[sourceIndex].IsEnabled != 0xFE) && ChannelsHaveSensitivity()))
                LoadPage();
            else
                Wizard.GoToPreviousPage();
        }
        /// <summary>
        /// The alert is shown first, so polling stops and the wizard cancels only after
        /// DialogMessageBox.Show returns.
        /// </summary>
        private void DoCancel()
        {
            WriteAlertStopTrack();

            StoptDigitalClipRequestTimer();
            DestroyDigitalClipRequestTimer();

            Wizard.Cancel();
        }

        /// <summary>
        /// Clears every row, column and child left from the previous source so LoadPage can run
        /// repeatedly. The three auto-sized columns fit their content and the last column takes the
        /// remaining width.
        /// </summary>
        private void SetGrid()
        {
            if (ContentGrid == null)
                return;

            ContentGrid.RowDefinitions.Clear();
            ContentGrid.ColumnDefinitions.Clear();
            ContentGrid.Children.Clear();
            // Channel                                   | Sensitivity  | DClip       | Level
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
        }

        /// <summary>
        /// Clamps sourceIndex into 0..Length-1. It then steps back one source if the clamped source
        /// is disabled, marked 0xFE, or has no channel with a sensitivity scale or digital clip. It
        /// steps back only once: with sourceIndex 5 and three sources the index becomes 2, and if
        /// source 2 does not qualify it becomes 1 whether or not source 1 qualifies.
        /// </summary>
        private void SetSourceIndex()
        {
            if (Sources != null)
            {
                if (sourceIndex >= Sources.Length)
                    sourceIndex = Sources.Length - 1;
                if (sourceIndex < 0)
                    sourceIndex = 0;

                if ((Sources[sourceIndex].IsEnabled == CSource.SOURCE_DISABLED) || (Sources[sourceIndex].IsEnabled == 0xFE) || !ChannelsHaveSensitivity())
                    sourceIndex--;
                if (sourceIndex < 0)
                    sourceIndex = 0;
            }
        }
        /// <summary>
        /// Looks at the source at sourceIndex rather than a parameter, so callers move the index
        /// before calling. Returns true when any channel has digital clip enabled or a non-empty
        /// sensitivity scale. Returns false for a disabled or 0xFE source, an index past the end,
        /// or a source with no such channel.
        /// </summary>
        private bool ChannelsHaveSensitivity()
        {
            bool hasNot = true;
            if ((sourceIndex < Sources.Length) && (Sources[sourceIndex].IsEnabled != CSource.SOURCE_DISABLED) && (Sources[sourceIndex].IsEnabled != 0xFE))
            {
                foreach (var input in Sources[sourceIndex].InputChannels)
                {
                    if ((input.DigitalClipEnabled != 0) || (input.SensitivityScale?.Length > 0))
                    {
                        hasNot = false;
                        break;
                    }
                }
            }
            return (!hasNot);
        }

        /// <summary>
        /// Reads the high-level setting of the matching front end from the wizard's third page,
        /// cast to the input configuration page. If that page, its Fronts or the index is
        /// unavailable, isHighLevel keeps the value from the previous load.
        /// </summary>
        private void InputChannelsType()
        {
            CompleteSetup_P03_InputConfiguration portalinputconfig_page = Wizard.WizardSetup.Pages[2] as CompleteSetup_P03_InputConfiguration;
            if (Sources != null && sourceIndex < Sources.Length && portalinputconfig_page != null && portalinputconfig_page.Fronts != null)
            {
                isHighLevel = portalinputconfig_page.Fronts[sourceIndex].IsHighLevel;
            }
        }

        /// <summary>
        /// Adds row 0 with the instruction text and row 1 with the current source's tag, both
        /// spanning all four columns; PlotInputs relies on these two rows already existing.
        /// </summary>
        private void WriteMessage()
        {
            if (ContentGrid == null || Sources == null)
                return;

            TextBlock tb = new TextBlock() { Text = Culture.CultureManager.GetString(LanguagePack, "4.1"), Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Left, Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"), TextWrapping = TextWrapping.Wrap };

            ContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(tb, 0);
            Grid.SetColumn(tb, 0);
            Grid.SetColumnSpan(tb, 4);
            ContentGrid.Children.Add(tb);

            if (Sources != null)
            {
                TextBlock outputName = new TextBlock() { Tag = sourceIndex, Text = Sources[sourceIndex].Tag.ToString(), FontSize = 20, Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(8, 8, 0, 0) };

                ContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(outputName, 1);
                Grid.SetColumn(outputName, 0);
                Grid.SetColumnSpan(outputName, 4);
                ContentGrid.Children.Add(outputName);
            }
        }

        /// <summary>
        /// Alert shown only on Cancel, with a single Ok button; its result is not used.
        /// </summary>
        private void WriteAlertStopTrack()
        {
            string msg = Culture.CultureManager.GetString(LanguagePack, "5.9");
            string caption = Culture.CultureManager.GetString(LanguagePack, "80.0");
            DialogMessageBox.Show(msg, caption, Culture.CultureManager.GetButtonsString(LanguagePack), DialogBase.DialogBaseVisibleButtons.Ok, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this));
        }


        /// <summary>
        /// Adds one row for each channel that is enabled, not 0xFE and has digital clip enabled, so
        /// channels without clip detection get no controls even though the auto run still measures
        /// them. Each row holds the name, a hidden voltage text named AutoSensitivity plus the
        /// one-based index, an LED named inputDigitalClipLed plus the zero-based index, and a combo
        /// box named inputSensitivityComboBox plus the zero-based index. Other methods find these
        /// controls by those names.
        /// </summary>
        private void PlotInputs()
        {
            if (Sources != null)
            {
                SetCursorWait();
                // row is incremented as each row is added and each control goes into row - 1, so
                // the first plotted channel lands in row 2 and the nth in row n + 1.
                int row = 2;
                for (int i = 0; i < Sources[sourceIndex].InputChannels.Length; i++)
                {
                    if ((Sources[sourceIndex].InputChannels[i].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED) && (Sources[sourceIndex].InputChannels[i].IsEnabled != 0xFE) && (Sources[sourceIndex].InputChannels[i].DigitalClipEnabled != 0))
                    {
                        ContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        row++;

                        TextBlock label = new TextBlock() { Tag = i, Text = Sources[sourceIndex].InputChannels[i].Tag.ToString(), Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 4, 4, 4), TextWrapping = TextWrapping.NoWrap, TextTrimming = TextTrimming.CharacterEllipsis };
                        TextBlock factor = new TextBlock() { Tag = i, Name = "AutoSensitivity" + (i + 1).ToString(), Text = string.Empty, Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"), Margin = new Thickness(16, 4, 4, 4), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, Visibility = Visibility.Hidden };

                        Grid.SetRow(label, row - 1);
                        Grid.SetColumn(label, 0);
                        ContentGrid.Children.Add(label);

                        Grid.SetRow(factor, row - 1);
                        Grid.SetColumn(factor, 1);
                        ContentGrid.Children.Add(factor);

                        // Restores the voltage text only for channels already measured or set by
                        // hand; the bounds checks cover a flag array built for a different Sources
                        // length.
                        if ((AutoSensitivityAlgoExecuted != null) && (sourceIndex < AutoSensitivityAlgoExecuted.Length) && (i < AutoSensitivityAlgoExecuted[sourceIndex].Count) && AutoSensitivityAlgoExecuted[sourceIndex][i])
                        {
                            if (isHighLevel && Sources[sourceIndex].InputChannels[i].SensitivityFactor != 0)
                            {
                                factor.Text = Math.Round(Sources[sourceIndex].InputChannels[i].SensitivityScale[(int)Sources[sourceIndex].InputChannels[i].Sensitivity] * Sources[sourceIndex].InputChannels[i].SensitivityFactor, 1).ToString() + "V";
                            }
                            else
                            {
                                factor.Text = Math.Round(Sources[sourceIndex].InputChannels[i].SensitivityScale[(int)Sources[sourceIndex].InputChannels[i].Sensitivity], 1).ToString() + "V";
                            }
                        }

                        ToggleButton dclipLed = new ToggleButton() { Tag = i, Name = "inputDigitalClipLed" + i.ToString(), Height = 14, Width = 14, Margin = new Thickness(16, 4, 4, 4), VerticalAlignment = VerticalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, HorizontalContentAlignment = HorizontalAlignment.Left, Foreground = Brushes.OrangeRed, Style = (Style)TryFindResource("Qualenia.LedToggleButtonStyle") };
                        // The LED's three bindings all use the channel model as DataContext.
                        // Visibility comes from DigitalClipEnabled; checked state and colour come
                        // from DigitalClip, which GetInputDigitalClip overwrites on each timer
                        // tick.
                        DataModels.ByteToVisibilityConverter r = new DataModels.ByteToVisibilityConverter();
                        Binding visibilityBinding = new Binding("DigitalClipEnabled");
                        visibilityBinding.Converter = r;
                        dclipLed.DataContext = Sources[sourceIndex].InputChannels[i];
                        dclipLed.SetBinding(System.Windows.UIElement.VisibilityProperty, visibilityBinding);
                        DataModels.DigitalClipToIsCheckedConverter s = new DataModels.DigitalClipToIsCheckedConverter();
                        Binding isCheckedBinding = new Binding("DigitalClip") { Mode = BindingMode.OneWay };
                        isCheckedBinding.Converter = s;
                        dclipLed.DataContext = Sources[sourceIndex].InputChannels[i];
                        dclipLed.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, isCheckedBinding);
                        DataModels.DigitalClipToBrushConverter t = new DataModels.DigitalClipToBrushConverter();
                        Binding foregroundBinding = new Binding("DigitalClip") { Mode = BindingMode.OneWay };
                        foregroundBinding.Converter = t;
                        dclipLed.DataContext = Sources[sourceIndex].InputChannels[i];
                        dclipLed.SetBinding(ToggleButton.ForegroundProperty, foregroundBinding);

                        Grid.SetRow(dclipLed, row - 1);
                        Grid.SetColumn(dclipLed, 2);
                        ContentGrid.Children.Add(dclipLed);

                        // SelectedValue matches the channel's Sensitivity against ItemValue, so
                        // the stored index preselects its item. The items come from the dictionary
                        // entry for channel i, which exists for every channel but is null when the
                        // channel has no scale.
                        ComboBox comboBox = new ComboBox()
                        {
                            Tag = i,
                            Name = "inputSensitivityComboBox" + i.ToString(),
                            ItemsSource = SensitivitiesCollections.First(o => o.Key == i).Value,
                            SelectedValuePath = "ItemValue",
                            DisplayMemberPath = "ItemDisplay",
                            SelectedValue = Sources[sourceIndex].InputChannels[i].Sensitivity,
                            Width = 100,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            HorizontalContentAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(16, 4, 4, 4),
                            Padding = new Thickness(2, 2, 2, 2),
                            Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                            Background = (Brush)TryFindResource("Qualenia.Main.Background"),
                            Style = (Style)TryFindResource("Qualenia.ComboBoxStyle")
                        };
                        // The handler is attached after the initializer has set SelectedValue, so
                        // the initial selection does not write a sensitivity back to the device.
                        comboBox.SelectionChanged += InputSensitivityComboBox_SelectionChanged;

                        Grid.SetRow(comboBox, row - 1);
                        Grid.SetColumn(comboBox, 3);
                        ContentGrid.Children.Add(comboBox);
                    }
                }

                // A final star-height row takes the remaining height and holds the red
                // finalWarningMessage text, which stays hidden until an auto run finishes without
                // being stopped.
                ContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
                row++;

                TextBlock msg = new TextBlock() { Name = "finalWarningMessage", Text = Culture.CultureManager.GetString(LanguagePack, "4.7"), Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Hidden };;
                Grid.SetRow(msg, row - 1);
                Grid.SetColumn(msg, 0);
                Grid.SetColumnSpan(msg, 4);
                ContentGrid.Children.Add(msg);

                SetCursorArrow();
            }
        }

        // Read Sensitivity Task
        private static async Task<Tuple<int, byte[]>> ReadSensitivityAsync(LinkProtocol linkProtocol, byte sourceKey, byte inputChannelKey)
        {
            // Runs the blocking AutoSensitivity call on a thread-pool thread so the UI thread
            // stays free while it waits. Returns its status together with the bytes it produced;
            // the caller treats status 0 as success and uses only the first byte.
            int retval = (int)(-1);
            byte[] sens = new byte[] { };
            await Task.Run(() =>
            {
                byte[] numberOfByte;
                retval = linkProtocol.AutoSensitivity(sourceKey, inputChannelKey, 1500, 120000, out numberOfByte);
                sens = numberOfByte;
            });
            return new Tuple<int, byte[]>(retval, sens);
        }

        // Auto Sensitivity
        private async void AutoSensitivityWorker()
        {
            // Entry point for the Start button. It runs on the UI thread and resumes there after
            // each await, so model and control updates between measurements need no marshalling.
            // Back becomes a stop button, the other buttons are disabled, and clip polling is
            // paused for the whole run and restarted at the end.
            terminateAutoSensMre = false;
            Wizard.Button3.Command = new RelayCommand((t) => { return true; }, (p) => { SetTerminateFlagAndButton(); });
            UpdateButtons(true);
            SetCursorWait();

            StoptDigitalClipRequestTimer();

            if ((LinkProtocol != null) && (Sources != null) && (sourceIndex < Sources.Length))
            {
                TextBlock finalWarningMessageText = FindChild<TextBlock>(ContentGrid, "finalWarningMessage");
                if (finalWarningMessageText != null)
                {
                    finalWarningMessageText.Visibility = Visibility.Hidden;
                }

                // Clears every shown voltage and disables the LEDs and combo boxes, which also
                // forces each channel's DigitalClip to all bits set until polling resumes.
                ResetAllTextBoxes(sourceIndex);
                DigitalClipLedsAndComboBoxesAreEnabled(false);

                for (int i = 0; i < Sources[sourceIndex].InputChannels.Length; i++)
                {
                    if (terminateAutoSensMre)
                        break;
                    if ((Sources[sourceIndex].InputChannels[i].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED) && (Sources[sourceIndex].InputChannels[i].IsEnabled != 0xFE))
                    {
                        // The flag is cleared before measuring, so a failed or rejected
                        // measurement leaves the channel marked as not executed.
                        AutoSensitivityAlgoExecuted[sourceIndex][i] = false;
                        ComboBox inputSensitivityComboBox = FindChild<ComboBox>(ContentGrid, "inputSensitivityComboBox" + i.ToString());
                        if (inputSensitivityComboBox != null)
                        {
                            // Detached while this channel is processed so the SelectedValue
                            // assignment further down does not send the sensitivity back to the
                            // device or set the flag. It is reattached after this channel whatever
                            // the outcome.
                            inputSensitivityComboBox.SelectionChanged -= InputSensitivityComboBox_SelectionChanged;
                        }
                        // 0xFE stays in place when the read returns a non-zero status; it then
                        // falls through to the last branch unless the scale has 254 or more
                        // entries.
                        byte[] channel_sensitivity_measures = new byte[1] { 0xFE };
                        // Only one measurement per channel is taken; the array and the loop hold a
                        // single slot.
                        for (int j = 0; j < 1; j++)
                        {
                            Tuple<int, byte[]> result = await ReadSensitivityAsync(LinkProtocol, Sources[sourceIndex].Key, Sources[sourceIndex].InputChannels[i].Key);
                            if (result.Item1 == 0)
                            {
                                channel_sensitivity_measures[j] = result.Item2[0];
                            }
                        }

                        // Picks the most frequent measured value and keeps the first one seen on a
                        // tie. With a single measurement the map holds one entry with count 1, so
                        // max1 is simply that byte: a measured 3 gives max1 = 3 and max2 = 1.
                        Dictionary<byte, byte> map = new Dictionary<byte, byte>();
                        foreach (byte m in channel_sensitivity_measures)
                        {
                            byte c;
                            map.TryGetValue(m, out c);
                            map[m] = (byte)(c + 1);
                        }
                        byte max1 = 0, max2 = 0;
                        foreach (KeyValuePair<byte, byte> pair in map)
                        {
                            if (pair.Value > max2)
                            {
                                max1 = pair.Key;
                                max2 = pair.Value;
                            }
                        }

                        bool stopRun = false;
                        // Four outcomes. Values 0 and 0xFF each read the channel back, restore its
                        // current Sensitivity and ask the user with a Yes/No dialog, each with its
                        // own message. Values from 1 up to the scale length are a result. Anything
                        // else reads back and asks with a third message.
                        if ((0x00 <= max1) && (max1 <= 0xFF))
                        {
                            if (max1 == 0x00)
                            {
                                byte _InputChannelIndex;
                                string _InputChannelTag;
                                uint _InputChannelFlags;
                                byte _InputChannelIsActive;
                                byte _InputChannelSensitivity;
                                float[] _InputChannelSensitivityScale;
                                float _InputChannelSensitivityFactor;
                                byte _InputChannelDigitalClipEnabled;
                                float _InputChannelDigitalClipThreshold;
                                List<byte> _InputChannelEqualizerBiquadsInUse;
                                // Reads the channel's stored settings back from the device and
                                // keeps only its sensitivity, so the model matches the device
                                // after a measurement that produced no scale index.
                                LinkProtocol.GetInputChannel(Sources[sourceIndex].Key, Sources[sourceIndex].InputChannels[i].Key, out _InputChannelIndex, out _InputChannelTag, out _InputChannelFlags, out _InputChannelIsActive, out _InputChannelDigitalClipEnabled, out _InputChannelSensitivityScale, out _InputChannelSensitivityFactor, out _InputChannelSensitivity, out _InputChannelDigitalClipThreshold, out _InputChannelEqualizerBiquadsInUse);
                                Sources[sourceIndex].InputChannels[i].Sensitivity = _InputChannelSensitivity;
                                // The dialog is skipped once a stop was requested, so stopping
                                // takes effect without another prompt.
                                if (!terminateAutoSensMre)
                                {
                                    SetCursorArrow();
                                    DialogBase.DialogBaseResult result = DialogMessageBox.Show(string.Format(Culture.CultureManager.GetString(LanguagePack, "4.4"), Sources[sourceIndex].InputChannels[i].Tag), Culture.CultureManager.GetString(LanguagePack, "80.0"), Culture.CultureManager.GetButtonsString(LanguagePack), DialogBase.DialogBaseVisibleButtons.YesNo, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this));
                                    // Any answer other than Yes stops measuring the rest of the
                                    // channels once this channel's handler is reattached. Yes
                                    // moves on to the next channel.
                                    if (result != DialogBase.DialogBaseResult.Yes)
                                    {
                                        stopRun = true;
                                    }
                                    SetCursorWait();
                                }
                            }
                            else if (max1 == 0xFF)
                            {
                                byte _InputChannelIndex;
                                string _InputChannelTag;
                                uint _InputChannelFlags;
                                byte _InputChannelIsActive;
                                byte _InputChannelSensitivity;
                                float[] _InputChannelSensitivityScale;
                                float _InputChannelSensitivityFactor;
                                byte _InputChannelDigitalClipEnabled;
                                float _InputChannelDigitalClipThreshold;
                                List<byte> _InputChannelEqualizerBiquadsInUse;
                                LinkProtocol.GetInputChannel(Sources[sourceIndex].Key, Sources[sourceIndex].InputChannels[i].Key, out _InputChannelIndex, out _InputChannelTag, out _InputChannelFlags, out _InputChannelIsActive, out _InputChannelDigitalClipEnabled, out _InputChannelSensitivityScale, out _InputChannelSensitivityFactor, out _InputChannelSensitivity, out _InputChannelDigitalClipThreshold, out _InputChannelEqualizerBiquadsInUse);
                                Sources[sourceIndex].InputChannels[i].Sensitivity = _InputChannelSensitivity;
                                if (!terminateAutoSensMre)
                                {
                                    SetCursorArrow();
                                    DialogBase.DialogBaseResult result = DialogMessageBox.Show(string.Format(Culture.CultureManager.GetString(LanguagePack, "4.3"), Sources[sourceIndex].InputChannels[i].Tag), Culture.CultureManager.GetString(LanguagePack, "80.0"), Culture.CultureManager.GetButtonsString(LanguagePack), DialogBase.DialogBaseVisibleButtons.YesNo, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this));
                                    if (result != DialogBase.DialogBaseResult.Yes)
                                    {
                                        stopRun = true;
                                    }
                                    SetCursorWait();
                                }
                            }
                            else if ((max1 >= 0x01) && (max1 <= Sources[sourceIndex].InputChannels[i].SensitivityScale?.Length))
                            {
                                Sources[sourceIndex].InputChannels[i].Sensitivity = (byte)(max1 - 1);
                                AutoSensitivityAlgoExecuted[sourceIndex][i] = true;
                                float sensitivity = Sources[sourceIndex].InputChannels[i].SensitivityScale[(int)max1 - 1];
                                UpdateTextBox(i, sensitivity);
                            }
                            else
                            {
                                byte _InputChannelIndex;
                                string _InputChannelTag;
                                uint _InputChannelFlags;
                                byte _InputChannelIsActive;
                                byte _InputChannelSensitivity;
                                float[] _InputChannelSensitivityScale;
                                float _InputChannelSensitivityFactor;
                                byte _InputChannelDigitalClipEnabled;
                                float _InputChannelDigitalClipThreshold;
                                List<byte> _InputChannelEqualizerBiquadsInUse;
                                LinkProtocol.GetInputChannel(Sources[sourceIndex].Key, Sources[sourceIndex].InputChannels[i].Key, out _InputChannelIndex, out _InputChannelTag, out _InputChannelFlags, out _InputChannelIsActive, out _InputChannelDigitalClipEnabled, out _InputChannelSensitivityScale, out _InputChannelSensitivityFactor, out _InputChannelSensitivity, out _InputChannelDigitalClipThreshold, out _InputChannelEqualizerBiquadsInUse);
                                Sources[sourceIndex].InputChannels[i].Sensitivity = _InputChannelSensitivity;
                                if (!terminateAutoSensMre)
                                {
                                    SetCursorArrow();
                                    DialogBase.DialogBaseResult result = DialogMessageBox.Show(string.Format(Culture.CultureManager.GetString(LanguagePack, "4.6"), Sources[sourceIndex].InputChannels[i].Tag), Culture.CultureManager.GetString(LanguagePack, "80.0"), Culture.CultureManager.GetButtonsString(LanguagePack), DialogBase.DialogBaseVisibleButtons.YesNo, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this));
                                    if (result != DialogBase.DialogBaseResult.Yes)
                                    {
                                        stopRun = true;
                                    }
                                    SetCursorWait();
                                }
                            }

                            // Moves the combo box to the new Sensitivity only when it is a valid
                            // item index; with the handler detached, this changes only the
                            // display.
                            if (inputSensitivityComboBox != null)
                            {
                                if ((SensitivitiesCollections != null) && (Sources[sourceIndex].InputChannels[i].Sensitivity < SensitivitiesCollections[i]?.Count))
                                {
                                    inputSensitivityComboBox.SelectedValue = Sources[sourceIndex].InputChannels[i].Sensitivity;
                                }
                            }
                        }

                        if (inputSensitivityComboBox != null)
                        {
                            inputSensitivityComboBox.SelectionChanged += InputSensitivityComboBox_SelectionChanged;
                        }
                        if (stopRun)
                            break;
                    }
                    if (terminateAutoSensMre)
                        break;
                }

                // The final warning appears after any run that ended without the stop flag,
                // including one cut short by a No answer.
                if ((finalWarningMessageText != null) && (terminateAutoSensMre == false))
                {
                    finalWarningMessageText.Visibility = Visibility.Visible;
                }
            }

            // Cleanup runs after every run, stopped or not: controls are re-enabled, polling
            // resumes, Start becomes Repeat and the cursor returns to the arrow.
            DigitalClipLedsAndComboBoxesAreEnabled(true);
            StartDigitalClipRequestTimer();
            UpdateButtons(false);
            SetCursorArrow();
            // A stopped run leaves the page through TerminateAutoSensitivityAdjust, which calls
            // DoBack; otherwise Back gets its normal command again.
            if (terminateAutoSensMre)
            {
                TerminateAutoSensitivityAdjust();
            }
            else
            {
                Wizard.Button3.Command = new RelayCommand((t) => { return true; }, (p) => { DoBack(); });
            }
        }

        /// <summary>
        /// Runs from the Back button during a run. It only sets the flag, so the measurement in
        /// progress finishes first. Back is disabled so it cannot be pressed twice, and its command
        /// is already reset to DoBack for when it is re-enabled.
        /// </summary>
        private void SetTerminateFlagAndButton()
        {
            terminateAutoSensMre = true;
            Dispatcher.Invoke(new Action(() => { Wizard.Button3.IsEnabled = false; Wizard.Button3.Command = new RelayCommand((t) => { return true; }, (p) => { DoBack(); }); }));
        }

        /// <summary>
        /// Clears the flag for the next run, re-enables Back and leaves through DoBack, which moves
        /// to the previous source or the previous wizard page.
        /// </summary>
        private void TerminateAutoSensitivityAdjust()
        {
            terminateAutoSensMre = false;
            Dispatcher.Invoke(new Action(() => { Wizard.Button3.IsEnabled = true; DoBack(); }));
        }

        /// <summary>
        /// Blanks the voltage text of each enabled, non-0xFE channel of the given source; the
        /// parameter hides the field of the same name.
        /// </summary>
        private void ResetAllTextBoxes(int sourceIndex)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                /// Inputs
                for (int i = 0; i < Sources[sourceIndex].InputChannels.Length; i++)
                {
                    if ((Sources[sourceIndex].InputChannels[i].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED) && (Sources[sourceIndex].InputChannels[i].IsEnabled != 0xFE))
                    {
                        TextBlock tb = FindChild<TextBlock>(ContentGrid, "AutoSensitivity" + (i + 1).ToString());
                        if (tb != null)
                        {
                            tb.Text = string.Empty;
                        }
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
        /// <summary>
        /// Formats the voltage the same way as InputSensitivityItem, multiplying by the channel's
        /// factor only for a high-level front end with a non-zero factor. The text goes into the
        /// AutoSensitivity control for the one-based channel number.
        /// </summary>
        private void UpdateTextBox(int inputIndex, float sensitivity)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                TextBlock tb = FindChild<TextBlock>(ContentGrid, "AutoSensitivity" + (inputIndex + 1).ToString());
                if (tb != null)
                {
                    if (isHighLevel && Sources[sourceIndex].InputChannels[inputIndex].SensitivityFactor != 0)
                    {
                        tb.Text = Math.Round((sensitivity * Sources[sourceIndex].InputChannels[inputIndex].SensitivityFactor), 1).ToString() + "V";
                    }
                    else
                    {
                        tb.Text = Math.Round(sensitivity, 1).ToString() + "V";
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Enables or disables every LED and combo box of the current source in one pass. Disabling
        /// also sets DigitalClip to 0b11111111 for each channel whose LED is found; the LED
        /// bindings show that until the next poll replaces it.
        /// </summary>
        private void DigitalClipLedsAndComboBoxesAreEnabled(bool areEnabled)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if ((Sources != null) && (sourceIndex < Sources.Length) && (Sources[sourceIndex].InputChannels != null))
                {
                    /// Inputs
                    for (int i = 0; i < Sources[sourceIndex].InputChannels.Length; i++)
                    {
                        if ((Sources[sourceIndex].InputChannels[i].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED) && (Sources[sourceIndex].InputChannels[i].IsEnabled != 0xFE))
                        {
                            ToggleButton dClipLed = FindChild<ToggleButton>(ContentGrid, "inputDigitalClipLed" + i.ToString());
                            ComboBox sensitivityComboBox = FindChild<ComboBox>(ContentGrid, "inputSensitivityComboBox" + i.ToString());

                            if (dClipLed != null)
                            {
                                dClipLed.IsEnabled = areEnabled;
                                if (!areEnabled)
                                {
                                    Sources[sourceIndex].InputChannels[i].DigitalClip = 0b11111111;
                                }
                            }
                            if (sensitivityComboBox != null)
                            {
                                sensitivityComboBox.IsEnabled = areEnabled;
                            }
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Handles a manual pick. The combo box Tag is the channel index; the picked item's
        /// ItemValue becomes Sensitivity and is written to the device, the channel is marked as
        /// set, and its voltage text is refreshed. Events with no added item, such as a cleared
        /// selection, are ignored.
        /// </summary>
        private void InputSensitivityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox)
            {
                ComboBox senderComboBox = (ComboBox)sender;
                if ((Sources != null) && (sourceIndex < Sources.Length) && (Sources[sourceIndex].InputChannels != null) && (SensitivitiesCollections != null) && ((int)senderComboBox.Tag < Sources[sourceIndex].InputChannels.Length) && (LinkProtocol != null) && (e.AddedItems.Count > 0))
                {
                    Sources[sourceIndex].InputChannels[(int)senderComboBox.Tag].Sensitivity = ((InputSensitivityItem)e.AddedItems[0]).ItemValue;
                    LinkProtocol.SetInputChannelSensitivity(Sources[sourceIndex].Key, Sources[sourceIndex].InputChannels[(int)senderComboBox.Tag].Key, (byte)Sources[sourceIndex].InputChannels[(int)senderComboBox.Tag].Sensitivity);
                    AutoSensitivityAlgoExecuted[sourceIndex][(int)senderComboBox.Tag] = true;
                    // Sensitivity can index SensitivityScale directly because each item was built
                    // with ItemValue equal to its scale position.
                    UpdateTextBox((int)senderComboBox.Tag, Sources[sourceIndex].InputChannels[(int)senderComboBox.Tag].SensitivityScale[(int)Sources[sourceIndex].InputChannels[(int)senderComboBox.Tag].Sensitivity]);
                }
            }
        }

        /// <summary>
        /// Switches Button2 between busy and repeat and toggles Next, Start and Cancel. Back is
        /// left alone because it serves as the stop button during a run.
        /// </summary>
        private void UpdateButtons(bool isStart)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (Wizard.Button2 != null)
                {
                    if (isStart)
                    {
                        Wizard.Button2.Text = Culture.CultureManager.GetString(LanguagePack, "BTN_busy");
                    }
                    else
                    {
                        Wizard.Button2.Text = Culture.CultureManager.GetString(LanguagePack, "BTN_repeat");
                    }
                }
                Wizard.Button1.IsEnabled = !isStart;
                Wizard.Button2.IsEnabled = !isStart;
                Wizard.Button4.IsEnabled = !isStart;
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Builds combo items for the current source, where item j carries ItemValue j and displays
        /// scale[j]. Every channel index gets a key, null when the channel has no scale, so
        /// PlotInputs can look up any channel. Display texts use isHighLevel as it stands at build
        /// time, which is why LoadPage calls InputChannelsType first.
        /// </summary>
        private void InitSensitivitiesCollections()
        {
            if ((Sources != null) && (sourceIndex < Sources.Length) && (Sources[sourceIndex].InputChannels != null))
            {
                SensitivitiesCollections = new Dictionary<int, ObservableCollection<InputSensitivityItem>>();
                for (int i = 0; i < Sources[sourceIndex].InputChannels.Length; i++)
                {
                    if (Sources[sourceIndex].InputChannels[i].SensitivityScale?.Length > 0)
                    {
                        ObservableCollection<InputSensitivityItem> inputSensitivityCollection = new ObservableCollection<InputSensitivityItem>();
                        for (int j = 0; j < Sources[sourceIndex].InputChannels[i].SensitivityScale.Length; j++)
                        {
                            inputSensitivityCollection.Add(new InputSensitivityItem((byte)j, Sources[sourceIndex].InputChannels[i].SensitivityScale[j], Sources[sourceIndex].InputChannels[i].SensitivityFactor, isHighLevel));
                        }
                        SensitivitiesCollections.Add(i, new ObservableCollection<InputSensitivityItem>(inputSensitivityCollection));
                    }
                    else
                    {
                        SensitivitiesCollections.Add(i, null);
                    }
                }
            }
        }

        #region Timer
        private void CreateDigitalClipRequestTimer()
        {
            // Created disarmed and with no period; each Start arms a single tick.
            digitalClipRequestTimer = new Timer(DigitalClipRequestTimerExpired, this, Timeout.Infinite, Timeout.Infinite);
        }
        private void StartDigitalClipRequestTimer()
        {
            if (digitalClipRequestTimer == null)
                return;

            // One-shot arm; the callback re-arms the timer only after its poll completes, so polls
            // never overlap.
            digitalClipRequestTimer.Change(DIGITAL_CLIP_REQ_TIMEOUT_IN_MS, Timeout.Infinite);
        }
        private void StoptDigitalClipRequestTimer()
        {
            if (digitalClipRequestTimer == null)
                return;

            // Disarms without disposing, so Start can arm it again.
            digitalClipRequestTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }
        private void DestroyDigitalClipRequestTimer()
        {
            if (digitalClipRequestTimer == null)
                return;

            // Disposed and cleared so later Start and Stop calls do nothing until LoadPage creates
            // a new timer.
            digitalClipRequestTimer.Dispose();
            digitalClipRequestTimer = null;
        }
        private void DigitalClipRequestTimerExpired(object stateInfo)
        {
            // Runs on a thread-pool thread. Invoke blocks until the poll has run on the UI thread
            // at Background priority, and only then is the next tick armed, leaving about 250 ms
            // between the end of one poll and the start of the next.
            Dispatcher.Invoke(new Action(() => { GetInputDigitalClip(); }), System.Windows.Threading.DispatcherPriority.Background);
            StartDigitalClipRequestTimer();
        }
        #endregion

        private void GetInputDigitalClip()
        {
            // Reads the clip state of each enabled, non-0xFE channel of the current source and
            // stores the first returned byte in DigitalClip, which the LED bindings show.
            if ((LinkProtocol != null) && (Sources != null) && (sourceIndex < Sources.Length) && (Sources[sourceIndex].InputChannels != null))
            {
                byte[] numberOfByte = new byte[1];
                for (int j = 0; j < Sources[sourceIndex].InputChannels.Length; j++)
                {
                    if ((Sources[sourceIndex].InputChannels[j].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED) && (Sources[sourceIndex].InputChannels[j].IsEnabled != 0xFE))
                    {
                        LinkProtocol.GetInputChannelDigitalClip(Sources[sourceIndex].Key, Sources[sourceIndex].InputChannels[j].Key, out numberOfByte);
                        Sources[sourceIndex].InputChannels[j].DigitalClip = numberOfByte[0];
                    }
                }
            }
        }

        private void SetCursorArrow()
        {
            // Sets both the Windows Forms cursor and the WPF override; the override stays on Arrow
            // rather than being cleared, until SetCursorWait replaces it.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void SetCursorWait()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            // Depth-first search of the visual tree below parent. Children that are not of type T
            // are searched recursively. A child of type T is returned if its Name starts with
            // childName, or unconditionally when childName is null or empty; a T that does not
            // match is not searched further. Matching is by prefix, so the first element in tree
            // order whose name begins with childName wins. Returns null for a null parent or when
            // nothing matches.
            if (parent == null) { return null; }

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child as T == null)
                {
                    foundChild = FindChild<T>(child, childName);

                    if (foundChild != null) { break; }
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;

                    if (frameworkElement != null && frameworkElement.Name.StartsWith(childName))
                    {
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }
    }
}
