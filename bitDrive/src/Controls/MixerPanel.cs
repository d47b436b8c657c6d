using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommandRequest;
using Culture;
using DataInterfaces;
using DataModels;
using Help;

namespace Controls
{
    /// <summary>
    /// The mixer of the current source: one column per output of the current zone (a
    /// MixerCluster, or a MixerBridgedCluster for a bridged pair, placed as the output panel places
    /// its strips), each with one send per input channel, and the input names beside the rows.
    /// Each edited send is reported through DataChanged and sent through ValueChangedCommand by
    /// its cluster.
    /// </summary>
    public class MixerPanel : Control, ILanguage, INotifyDataChanged
    {
        #region Dependency Properties Declaration

        public static readonly DependencyProperty InputChannelsProperty = DependencyProperty.Register("InputChannels", typeof(CInputChannel[]), typeof(MixerPanel), new FrameworkPropertyMetadata(OnDataChanged));

        public static readonly DependencyProperty OutputChannelsProperty = DependencyProperty.Register("OutputChannels", typeof(COutputChannel[]), typeof(MixerPanel), new FrameworkPropertyMetadata(OnDataChanged));

        public static readonly DependencyProperty CurrentSourceProperty = DependencyProperty.Register("CurrentSource", typeof(byte), typeof(MixerPanel), new FrameworkPropertyMetadata(OnDataChanged));

        public static readonly DependencyProperty ZonesProperty = DependencyProperty.Register("Zones", typeof(CZone[]), typeof(MixerPanel), new FrameworkPropertyMetadata(OnDataChanged));

        public static readonly DependencyProperty CurrentZoneProperty = DependencyProperty.Register("CurrentZone", typeof(byte), typeof(MixerPanel), new FrameworkPropertyMetadata(OnDataChanged));

        public static readonly DependencyProperty MixersProperty = DependencyProperty.Register("Mixers", typeof(CMixer[,]), typeof(MixerPanel), new FrameworkPropertyMetadata(OnDataChanged));

        #endregion

        #region Private Members Declaration

        private ILanguagePack languagePack;

        // Template Parts
        private StackPanel PART_InputChannelsPanel;
        private StackPanel PART_ContentPanel;
        private Button PART_HelpButton;

        #endregion

        #region Public Properties

        public CInputChannel[] InputChannels
        {
            get { return (CInputChannel[])GetValue(InputChannelsProperty); }
            set { SetValue(InputChannelsProperty, value); }
        }

        public COutputChannel[] OutputChannels
        {
            get { return (COutputChannel[])GetValue(OutputChannelsProperty); }
            set { SetValue(OutputChannelsProperty, value); }
        }

        /// <summary>
        /// 1-based, like the source keys. Mixers[CurrentSource - 1, output key - 1] is the mixer of
        /// an output.
        /// </summary>
        public byte CurrentSource
        {
            get { return (byte)GetValue(CurrentSourceProperty); }
            set { SetValue(CurrentSourceProperty, value); }
        }

        public CZone[] Zones
        {
            get { return (CZone[])GetValue(ZonesProperty); }
            set { SetValue(ZonesProperty, value); }
        }

        public byte CurrentZone
        {
            get { return (byte)GetValue(CurrentZoneProperty); }
            set { SetValue(CurrentZoneProperty, value); }
        }

        public CMixer[,] Mixers
        {
            get { return (CMixer[,])GetValue(MixersProperty); }
            set { SetValue(MixersProperty, value); }
        }

        public ILanguagePack LanguagePack
        {
            get { return languagePack; }
            set
            {
                languagePack = value;
                SetStrings();
            }
        }

        public HelpId HelpId { get; set; }

        /// <summary>
        /// Handed to every cluster, which sends each edited send through it.
        /// </summary>
        public RelayCommand<CommandArgsMixerSends> ValueChangedCommand { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Re-raised from the clusters: the previous and the edited mixer.
        /// </summary>
        public event DataChangedEventHandler DataChanged;

        public event HelpRequestEventHandler HelpClicked;

        #endregion

        static MixerPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MixerPanel), new FrameworkPropertyMetadata(typeof(MixerPanel)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_InputChannelsPanel = Template.FindName("PART_InputChannelsPanel", this) as StackPanel;
            PART_ContentPanel = Template.FindName("PART_ContentPanel", this) as StackPanel;
            PART_HelpButton = Template.FindName("PART_HelpButton", this) as Button;
            if (PART_HelpButton != null)
            {
                // HelpId is read at click time.
                PART_HelpButton.Click += (ls, le) => HelpClicked?.Invoke(ls, HelpId);
            }

            DrawControl();
            SetStrings();
        }

        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MixerPanel).DrawControl();
        }

        private void SetStrings()
        {
            if (PART_HelpButton != null && LanguagePack != null)
            {
                PART_HelpButton.ToolTip = CultureManager.GetString(LanguagePack, "100.12");
            }
        }

        /// <summary>
        /// Rebuilds the input names and one cluster per output of the current zone, in ascending
        /// key order. An output with IsEnabled 0xFE gets no column, and the partner of a bridged
        /// output is shown inside its primary's bridged column. Nothing is drawn until the source,
        /// zone and arrays are all set.
        /// </summary>
        private void DrawControl()
        {
            if (PART_ContentPanel == null)
            {
                return;
            }

            foreach (MixerCluster cluster in PART_ContentPanel.Children.OfType<MixerCluster>())
            {
                cluster.DataChanged -= OnClusterDataChanged;
            }
            PART_ContentPanel.Children.Clear();
            if (PART_InputChannelsPanel != null)
            {
                PART_InputChannelsPanel.Children.Clear();
            }

            if (CurrentSource == 0 || CurrentZone == 0 || InputChannels == null || OutputChannels == null || Zones == null || Mixers == null)
            {
                return;
            }

            if (PART_InputChannelsPanel != null)
            {
                // Same height, margins and visibility rule as the send editors of MixerCluster, so
                // each name stands level with its row.
                foreach (CInputChannel inputChannel in InputChannels)
                {
                    TextBlock name = new TextBlock
                    {
                        Text = inputChannel.Tag,
                        Height = 26,
                        Margin = new Thickness(6, 8, 6, 8),
                        VerticalAlignment = VerticalAlignment.Center,
                        Visibility = (inputChannel.IsEnabled == 254) ? Visibility.Hidden : ((inputChannel.IsEnabled == 0) ? Visibility.Collapsed : Visibility.Visible)
                    };
                    PART_InputChannelsPanel.Children.Add(name);
                }
            }

            List<byte> zoneOutputChannelsSorted = (from o in Zones[CurrentZone - 1].ZoneOutputChannelRefs orderby o select o).ToList();

            List<byte> outputChannelsToAvoid = new List<byte>();
            foreach (byte key in zoneOutputChannelsSorted)
            {
                COutputChannel outputChannel = OutputChannels.First(x => x.Key == key);
                if (outputChannel.IsEnabled == 0xFE)
                {
                    outputChannelsToAvoid.Add(key);
                }
                else if ((outputChannel.BridgeConfiguration != 0) && (outputChannel.Bridge != 0))
                {
                    outputChannelsToAvoid.Add(outputChannel.BridgeConfiguration);
                }
            }

            foreach (byte key in zoneOutputChannelsSorted)
            {
                if (outputChannelsToAvoid.Contains(key))
                {
                    continue;
                }

                COutputChannel outputChannel = OutputChannels.First(x => x.Key == key);
                MixerCluster cluster;
                if ((outputChannel.BridgeConfiguration != 0) && (outputChannel.Bridge != 0))
                {
                    cluster = new MixerBridgedCluster
                    {
                        OutputBridgedChannel = OutputChannels.FirstOrDefault(x => x.Key == outputChannel.BridgeConfiguration)
                    };
                }
                else
                {
                    cluster = new MixerCluster();
                }

                cluster.Name = "MixerCluster" + key.ToString();
                cluster.Margin = new Thickness(4, 0, 4, 0);
                cluster.FontFamily = FontFamily;
                cluster.FontSize = FontSize;
                cluster.Foreground = Foreground;
                cluster.LanguagePack = LanguagePack;
                cluster.ValueChangedCommand = ValueChangedCommand;
                cluster.InputChannels = InputChannels;
                cluster.OutputChannel = outputChannel;
                cluster.Mixer = Mixers[CurrentSource - 1, key - 1];
                cluster.DataChanged += OnClusterDataChanged;

                PART_ContentPanel.Children.Add(cluster);
            }
        }

        private void OnClusterDataChanged(object sender, DataChangedEventArgs e)
        {
            DataChanged?.Invoke(this, e);
        }
    }
}
