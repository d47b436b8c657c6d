/*
 * Implements one setup wizard page that configures the output channels, keeping its settings in
 * dependency properties read and written through GetValue and SetValue. When OnOutputsChanged
 * runs, it rebuilds the per-output name and loudspeaker model arrays to match the length of
 * Outputs. LoadPage must run before the page is used: it wires the wizard's four buttons to this
 * page's handlers, rebuilds the content grid header, fills the selection collections and plots the
 * layout. Next writes the mixer, channel name and crossover settings, then checks crossover
 * frequencies, and moves on only if that check leaves no warning.
 */
using Catalogues;
using Culture;
using DataModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Controls.Wizard.CompleteSetup
{
    public partial class CompleteSetup_P06_OutputConfiguration : UserControl,
                                                                  IWizardPage,
                                                                  ILanguage
    {

        private ILanguagePack languagePack;

        private ObservableCollection<ValueItem> OutputChannelNameCollection;
        private SortedList<int, ObservableCollection<ValueItem>> OutputChannelNamesSortedLists;
        private ObservableCollection<LoudspeakerModel> LoudspeakerModelCollection;
        private List<CarSetup> CarSetupCollection;

        /// <summary>
        /// Pairs a byte key with an int; LoadPage replaces it with an empty list on every load
        /// before the layout is plotted.
        /// </summary>
        private List<KeyValuePair<byte, int>> OutputChannelUIPosition;

        private List<OutputCrossoverFront> OutputCrossoverFronts;
        /// <summary>
        /// Warnings gathered by the crossover frequency check; DoNext stays on this page whenever
        /// the list is non-null and holds at least one entry.
        /// </summary>
        private List<string> OutputChannelCrossoverWarning;

        private const float WideRanges_Small_LowLimit = 200f;//200Hz
        private const float MidRange_MinimumBandwidth = 2500f;//2500Hz

        public IWizard Wizard
        {
            get
            {
                return (IWizard)GetValue(WizardProperty);
            }
            set
            {
                SetValue(WizardProperty, value);
            }
        }

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }



        /////////////////
        //  LANGUAGE   //
        /////////////////
        public ILanguagePack LanguagePack
        {
            get
            {
                return languagePack;
            }
            // Assigning a pack refreshes Title at once; a null pack is stored but leaves Title
            // unchanged, because SetStrings returns early.
            set
            {
                languagePack = value;
                SetStrings();
            }
        }



        /////////////////
        //  SETTINGS   //
        /////////////////
        public CDevice Device
        {
            get
            {
                return (CDevice)GetValue(DeviceProperty);

            }
            set
            {
                SetValue(DeviceProperty, value);
            }
        }

        public COutputChannel[] Outputs
        {
            get
            {
                return (COutputChannel[])GetValue(OutputsProperty);

            }
            set
            {
                SetValue(OutputsProperty, value);
            }
        }

        public byte[] OutputChannelNames
        {
            get
            {
                return (byte[])GetValue(OutputChannelNamesProperty);
            }
            // Only this class can replace the array, but callers that read it get the array itself
            // and can change its elements in place.
            private set
            {
                SetValue(OutputChannelNamesProperty, value);
            }
        }
        /// <summary>
        /// Replaces both per-output arrays with new ones of Outputs.Length, so with 8 outputs each
        /// array gets 8 slots, every name index is set to 0 and every model is set to the
        /// catalogue's unknown model id. Any names or models chosen for the previous outputs are
        /// discarded.
        /// </summary>
        private static void OnOutputsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompleteSetup_P06_OutputConfiguration c = d as CompleteSetup_P06_OutputConfiguration;

            c.OutputChannelNames = new byte[c.Outputs.Length];
            c.LoudspeakerModels = new string[c.Outputs.Length];

            for (int i = 0; i < c.Outputs.Length; i++)
            {
                c.OutputChannelNames[i] = (byte)0;
                c.LoudspeakerModels[i] = CataloguesHelper.UNKNOWN_MODEL_ID;
            }
        }

        public string[] LoudspeakerModels
        {
            get
            {
                return (string[])GetValue(LoudspeakerModelsProperty);
            }
            private set
            {
                SetValue(LoudspeakerModelsProperty, value);
            }
        }

        public CSource[] Sources
        {
            get
            {
                return (CSource[])GetValue(SourcesProperty);
            }
            set
            {
                SetValue(SourcesProperty, value);
            }
        }

        public CMixer[,] Mixers
        {
            get
            {
                return (CMixer[,])GetValue(MixersProperty);
            }
            set
            {
                SetValue(MixersProperty, value);
            }
        }

        public CCrossover[,] Crossovers
        {
            get
            {
                return (CCrossover[,])GetValue(CrossoversProperty);
            }
            set
            {
                SetValue(CrossoversProperty, value);
            }
        }

        public CMemory[] Memories
        {
            get
            {
                return (CMemory[])GetValue(MemoriesProperty);
            }
            set
            {
                SetValue(MemoriesProperty, value);
            }
        }

        public CGroup[] Groups
        {
            get
            {
                return (CGroup[])GetValue(GroupsProperty);
            }
            set
            {
                SetValue(GroupsProperty, value);
            }
        }

        public byte SelectedCarSetupId
        {
            get
            {
                return (byte)GetValue(SelectedCarSetupIdProperty);
            }
            set
            {
                SetValue(SelectedCarSetupIdProperty, value);
            }
        }

        public CompleteSetup_P06_OutputConfiguration()
        {
            InitializeComponent();
        }

        private void SetStrings()
        {
            if (LanguagePack == null)
            {
                return;
            }

            Title = CultureManager.GetString(LanguagePack, "6.0");
        }

        public int LoadPage()
        {
            // Shared can-execute predicate that makes each wizard command below always executable,
            // so button availability on this page is set only through IsEnabled.
            bool isTrue(object x)
            {
                return true;
            }

            SetCursorArrow();

            Wizard.Button1.Text = CultureManager.GetString(LanguagePack, "BTN_next");
            Wizard.Button1.IsVisible = true;
            // Enabled only for now; the end of LoadPage overwrites it with the result of
            // CheckConfiguration.
            Wizard.Button1.IsEnabled = true;
            Wizard.Button1.Command = new RelayCommand(isTrue, (p) => { this.DoNext(); });

            Wizard.Button2.Text = CultureManager.GetString(LanguagePack, "BTN_back");
            Wizard.Button2.IsVisible = true;
            Wizard.Button2.IsEnabled = true;
            Wizard.Button2.Command = new RelayCommand(isTrue, (p) => { this.DoBack(); });

            // Button3 has no role on this page: it is hidden, disabled and given no command.
            Wizard.Button3.Text = string.Empty;
            Wizard.Button3.IsVisible = false;
            Wizard.Button3.IsEnabled = false;
            Wizard.Button3.Command = null;

            Wizard.Button4.Text = CultureManager.GetString(LanguagePack, "BTN_cancel");
            Wizard.Button4.IsVisible = true;
            Wizard.Button4.IsEnabled = true;
            Wizard.Button4.Command = new RelayCommand(isTrue, (p) => { this.DoCancel(); });

            // Rows, columns and children are cleared first, so calling LoadPage again does not
            // stack extra headers. The grid ends with one star-width column and one auto-height
            // row that holds the wrapped intro text for key "6.1".
            if (this.ContentGrid != null)
            {
                this.ContentGrid.RowDefinitions.Clear();
                this.ContentGrid.ColumnDefinitions.Clear();
                this.ContentGrid.Children.Clear();
                this.ContentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
                this.ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                TextBlock textBlock = new TextBlock() { Text = CultureManager.GetString(this.LanguagePack, "6.1"), Margin = new Thickness(4.0), VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Left, Foreground = (System.Windows.Media.Brush)this.TryFindResource("Qualenia.LightGray.Foreground"), TextWrapping = TextWrapping.Wrap };
                Grid.SetRow(textBlock, 0);
                Grid.SetColumn(textBlock, 0);
                this.ContentGrid.Children.Add(textBlock);
            }

            // Starts empty on each load, so entries from an earlier visit to the page do not carry
            // over.
            OutputChannelUIPosition = new List<KeyValuePair<byte, int>>();

            InitializeOutputChannelNameCollection();
            InitializeLoudspeakerModelCollection();
            InitializeCarSetupCollection();
            PlotPageLayout();
            // Next is enabled only after the collections are filled and the layout is plotted,
            // using the outcome of CheckConfiguration.
            Wizard.Button1.IsEnabled = CheckConfiguration();
            // The result is always 0.
            return 0;
        }


        private void DoNext()
        {
            // Settings are written before the frequency check, so they stay applied even when a
            // warning keeps the wizard on this page.
            SetMixer();
            SetChannelName();
            SetCrossovers();

            CheckCrossoverFrequenciesByFront();

            // A null warning list is treated like an empty one and lets the wizard advance.
            if (OutputChannelCrossoverWarning != null && OutputChannelCrossoverWarning.Count > 0)
            {
                return;
            }

            Wizard.GoToNextPage();
        }

        private void DoBack()
        {
            Wizard.GoToPreviousPage();
        }

        private void DoCancel()
        {
            Wizard.Cancel();
        }
    }
}
