/*
 * Shows the output channels of one zone as cluster controls inside a StackPanel and passes what
 * the user does on them back to the rest of the application. Setting Zones or CurrentZone rebuilds
 * a filtered list of the zone's channels and then redraws. DrawControl reads Zones,
 * OutputChannels, Levels, CurrentMemory and the shared static reduced-view flag, and picks one of
 * four cluster types for each channel: bridged or not, full or reduced view. Clusters get the
 * panel's commands, language pack and link mode when they are created, and later changes to those
 * reach existing clusters through the matching setters. Cluster events come back through
 * OnIsSelectedChanged, OnModifyButtonClicked and forwarding lambdas, which raise the panel's own
 * events. Nothing is drawn until OnApplyTemplate has found PART_ContentPanel in the template.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Controls
{
    /// <summary>
    /// Templated WPF control whose template has to supply a StackPanel named PART_ContentPanel.
    /// Until that is found, every method that draws or updates the clusters returns without doing
    /// anything.
    /// </summary>
    public class OutputPanel :
        Control,
        Culture.ILanguage,
        Interfaces.IDestroyer,
        DataInterfaces.INotifyDataChanged
    {
        #region Properties
        #region Dependency
        /// <summary>
        /// Title has an empty-string default. Because its setter is private, it changes only when
        /// SetStrings reads it from the language pack.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
                "Title",
                typeof(string),
                typeof(OutputPanel),
                new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Ottiene o imposta il titolo mostrato sul control.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Backing field for the selected channel key. The setter below writes it, and
        /// OnIsSelectedChanged also writes it directly so that the selection and focus loop is
        /// skipped.
        /// </summary>
        private byte currentOutputChannel;
        /// <summary>
        /// Ottiene o imposta il canale di uscita corrente.
        /// </summary>
        public byte CurrentOutputChannel
        {
            get
            {
                return currentOutputChannel;
            }
            // The value is stored before the template check. A key set early is therefore kept,
            // and Refresh can select it once clusters exist.
            set
            {
                currentOutputChannel = value;
                if (PART_ContentPanel == null)
                {
                    return;
                }
                // Scans the children in panel order, which is ascending key order after
                // DrawControl. It stops at the first cluster of any of the four types whose
                // OutputChannel.Key equals the value. If no cluster matches, for example because
                // the key was filtered out of this zone, no cluster is touched.
                foreach (var uc in PART_ContentPanel.Children)
                {
                    if (uc is OutputCluster)
                    {
                        var c = uc as OutputCluster;
                        if (c != null && c.OutputChannel.Key == currentOutputChannel)
                        {
                            // Setting IsSelected may raise the cluster's IsSelectedChanged, which
                            // OnIsSelectedChanged handles by writing the backing field rather than
                            // calling this setter. The loop therefore does not re-enter itself.
                            c.IsSelected = true;
                            c.Focus();
                            break;
                        }
                    }
                    else if (uc is OutputBridgedCluster)
                    {
                        var c = uc as OutputBridgedCluster;
                        if (c != null && c.OutputChannel.Key == currentOutputChannel)
                        {
                            c.IsSelected = true;
                            c.Focus();
                            break;
                        }
                    }
                    else if (uc is OutputReducedCluster)
                    {
                        var c = uc as OutputReducedCluster;
                        if (c != null && c.OutputChannel.Key == currentOutputChannel)
                        {
                            c.IsSelected = true;
                            c.Focus();
                            break;
                        }
                    }
                    else if (uc is OutputBridgedReducedCluster)
                    {
                        var c = uc as OutputBridgedReducedCluster;
                        if (c != null && c.OutputChannel.Key == currentOutputChannel)
                        {
                            c.IsSelected = true;
                            c.Focus();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Full channel table, searched by Key in DrawControl, CreateOutputChannelsFilteredList and
        /// the SoundSystemPanel handler. It has no change callback, so replacing it does not redraw
        /// until Zones, CurrentZone or IsDistanceInInches changes or Refresh is called.
        /// </summary>
        public static readonly DependencyProperty OutputChannelsProperty =
            DependencyProperty.Register(
                "OutputChannels",
                typeof(DataModels.COutputChannel[]),
                typeof(OutputPanel));
        /// <summary>
        /// Ottiene o imposta gli outputs channels.
        /// </summary>
        public DataModels.COutputChannel[] OutputChannels
        {
            get { return (DataModels.COutputChannel[])GetValue(OutputChannelsProperty); }
            set { SetValue(OutputChannelsProperty, value); }
        }

        /// <summary>
        /// Read as Levels[CurrentMemory - 1, key - 1], with both memory and key counted from 1. For
        /// memory 2 and channel key 5, the cluster receives Levels[1, 4]. Assigning this property
        /// does not redraw by itself.
        /// </summary>
        public static readonly DependencyProperty LevelsProperty =
            DependencyProperty.Register(
                "Levels",
                typeof(DataModels.CLevel[,]),
                typeof(OutputPanel));
        /// <summary>
        /// Ottiene o imposta i livelli di output.
        /// </summary>
        public DataModels.CLevel[,] Levels
        {
            get { return (DataModels.CLevel[,])GetValue(LevelsProperty); }
            set { SetValue(LevelsProperty, value); }
        }

        public static readonly DependencyProperty ZonesProperty =
            DependencyProperty.Register(
                "Zones",
                typeof(DataModels.CZone[]),
                typeof(OutputPanel),
                new FrameworkPropertyMetadata(
                    new PropertyChangedCallback(OnZonesChanged)));
        /// <summary>
        /// Ottiene o imposta le zones of the aplciation.
        /// </summary>
        public DataModels.CZone[] Zones
        {
            get { return (DataModels.CZone[])GetValue(ZonesProperty); }
            set { SetValue(ZonesProperty, value); }
        }
        /// <summary>
        /// Rebuilds the filtered list first and then redraws. Both steps read Zones[CurrentZone -
        /// 1], so a Zones array shorter than CurrentZone makes this callback throw
        /// IndexOutOfRangeException.
        /// </summary>
        private static void OnZonesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputPanel panel = d as OutputPanel;
            panel.CreateOutputChannelsFilteredList();
            panel.DrawControl();
        }

        /// <summary>
        /// CurrentZone is a 1-based index into Zones, and its byte default of 0 means no zone. In
        /// that case DrawControl leaves the panel empty and the filtered list keeps its previous
        /// contents.
        /// </summary>
        public static readonly DependencyProperty CurrentZoneProperty =
            DependencyProperty.Register(
                "CurrentZone",
                typeof(byte),
                typeof(OutputPanel),
                new FrameworkPropertyMetadata(
                    new PropertyChangedCallback(OnCurrentZoneChanged)));
        /// <summary>
        /// Ottiene o imposta l'indice zona corrente.
        /// </summary>
        public byte CurrentZone
        {
            get { return (byte)GetValue(CurrentZoneProperty); }
            set { SetValue(CurrentZoneProperty, value); }
        }
        /// <summary>
        /// Same sequence as for Zones: filter first, then draw, so both steps see the same zone
        /// index.
        /// </summary>
        private static void OnCurrentZoneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputPanel panel = d as OutputPanel;
            panel.CreateOutputChannelsFilteredList();
            panel.DrawControl();
        }

        public static readonly DependencyProperty CurrentSourceProperty =
            DependencyProperty.Register(
                "CurrentSource",
                typeof(byte),
                typeof(OutputPanel),
                new FrameworkPropertyMetadata(
                    new PropertyChangedCallback(OnCurrentSourceChanged)));
        /// <summary>
        /// Ottiene o imposta l'indice di sorgente corrente.
        /// </summary>
        public byte CurrentSource
        {
            get { return (byte)GetValue(CurrentSourceProperty); }
            set { SetValue(CurrentSourceProperty, value); }
        }
        private static void OnCurrentSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// CurrentMemory is a 1-based memory index, and DrawControl draws nothing while it is 0.
        /// Each cluster receives the value when it is built, so a new value reaches the clusters
        /// only on the next redraw, for example through Refresh.
        /// </summary>
        public static readonly DependencyProperty CurrentMemoryProperty =
            DependencyProperty.Register(
                "CurrentMemory",
                typeof(byte),
                typeof(OutputPanel),
                new FrameworkPropertyMetadata(
                    new PropertyChangedCallback(OnCurrentMemoryChanged)));
        /// <summary>
        /// Ottiene o imposta l'indice di memoria corrente.
        /// </summary>
        public byte CurrentMemory
        {
            get { return (byte)GetValue(CurrentMemoryProperty); }
            set { SetValue(CurrentMemoryProperty, value); }
        }
        private static void OnCurrentMemoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty SourcesProperty =
            DependencyProperty.Register(
                "Sources",
                typeof(DataModels.CSource[]),
                typeof(OutputPanel));
        /// <summary>
        /// Ottiene o imposta le sorgenti del canale di uscita corrente.
        /// </summary>
        public DataModels.CSource[] Sources
        {
            get { return (DataModels.CSource[])GetValue(SourcesProperty); }
            set { SetValue(SourcesProperty, value); }
        }

        /// <summary>
        /// Defaults to false. A change redraws everything, because the value is handed to the
        /// non-reduced clusters only when they are created; reduced clusters never receive it.
        /// </summary>
        public static readonly DependencyProperty IsDistanceInInchesProperty =
            DependencyProperty.Register(
                "IsDistanceInInches",
                typeof(bool),
                typeof(OutputPanel),
                new FrameworkPropertyMetadata(false,
                    new PropertyChangedCallback(OnIsDistanceInInchesChanged)));
        /// <summary>
        /// Ottiene o imposta se la distanza è in pollici o in centimetri.
        /// </summary>
        public bool IsDistanceInInches
        {
            get { return (bool)GetValue(IsDistanceInInchesProperty); }
            set { SetValue(IsDistanceInInchesProperty, value); }
        }
        private static void OnIsDistanceInInchesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OutputPanel)d).DrawControl();
        }

        public static readonly DependencyProperty SamplingFrequencyProperty =
            DependencyProperty.Register(
                "SamplingFrequency",
                typeof(byte),
                typeof(OutputPanel),
                new FrameworkPropertyMetadata());
        /// <summary>
        /// Ottiene o imposta la frequenza di campionamento.
        /// </summary>
        public byte SamplingFrequency
        {
            get { return (byte)GetValue(SamplingFrequencyProperty); }
            set { SetValue(SamplingFrequencyProperty, value); }
        }

        /// <summary>
        /// Public and static, so the flag is shared by every OutputPanel and can be written through
        /// the field as well as the property. Neither path redraws, so a change shows only after
        /// the next DrawControl.
        /// </summary>
        public static bool isOutputReducedView = false;
        /// <summary>
        /// Ottiene o imposta se l'output panel è in reduced view.
        /// </summary>
        public static bool IsOutputReducedView
        {
            get { return isOutputReducedView; }
            set { isOutputReducedView = value; }
        }
        #endregion

        #region Ambient
        private Culture.ILanguagePack languagePack;
        /// <summary>
        /// Ottiene o imposta il pacchetto delle stringhe.
        /// </summary>
        public Culture.ILanguagePack LanguagePack
        {
            get
            {
                return languagePack;
            }
            // Assigning a pack reloads Title at once and hands the pack to the existing clusters
            // through SetStrings. A null pack is stored, but SetStrings then leaves Title and the
            // clusters as they were.
            set
            {
                languagePack = value;
                SetStrings();
            }
        }

        public static readonly DependencyProperty OutputChannelLinkProperty =
            DependencyProperty.Register(
                "OutputChannelLink",
                typeof(OutputChannelLinkType),
                typeof(OutputPanel),
                new FrameworkPropertyMetadata(
                    new PropertyChangedCallback(OnLinkChanged)));
        /// <summary>
        /// Ottiene o imposta se è attiva la modalità link tra i canali.
        /// </summary>
        public OutputChannelLinkType OutputChannelLink
        {
            get { return (OutputChannelLinkType)GetValue(OutputChannelLinkProperty); }
            set { SetValue(OutputChannelLinkProperty, value); }
        }
        /// <summary>
        /// Passes the new mode only to OutputBridgedCluster and OutputCluster children. The two
        /// reduced cluster types never receive a link mode, here or in DrawControl. Before the
        /// template is applied, the value is kept and used when DrawControl builds the clusters.
        /// </summary>
        private static void OnLinkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputPanel panel = d as OutputPanel;
            if (panel.PART_ContentPanel != null)
            {
                foreach (OutputBridgedCluster item in panel.PART_ContentPanel.Children.OfType<OutputBridgedCluster>())
                {
                    item.OutputChannelLink = panel.OutputChannelLink;
                }
                foreach (OutputCluster item in panel.PART_ContentPanel.Children.OfType<OutputCluster>())
                {
                    item.OutputChannelLink = panel.OutputChannelLink;
                }
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each of the three command setters stores its command and then reassigns all three
        /// commands to every existing cluster through SetCommands. Clusters created later take the
        /// commands directly in DrawControl.
        /// </summary>
        private CommandRequest.RelayCommand<CommandRequest.CommandArgsLevel> volumeChangedCommand;
        /// <summary>
        /// Ottiene o imposta il command associato all'evento di cambiamento di livello del canale di uscita.
        /// </summary>
        public CommandRequest.RelayCommand<CommandRequest.CommandArgsLevel> VolumeChangedCommand
        {
            get
            {
                return volumeChangedCommand;
            }
            set
            {
                volumeChangedCommand = value;
                SetCommands();
            }
        }

        private CommandRequest.RelayCommand<CommandRequest.CommandArgsOutputChannelMute> muteChangedCommand;
        /// <summary>
        /// Ottiene o imposta il command associato all'evento di cambiamento del mute di canale di uscita.
        /// </summary>
        public CommandRequest.RelayCommand<CommandRequest.CommandArgsOutputChannelMute> MuteChangedCommand
        {
            get
            {
                return muteChangedCommand;
            }
            set
            {
                muteChangedCommand = value;
                SetCommands();
            }
        }

        private CommandRequest.RelayCommand<CommandRequest.CommandArgsOutputChannelSolo> soloChangedCommand;
        /// <summary>
        /// Ottiene o imposta il command associato all'evento di cambiamento del solo di canale di uscita.
        /// </summary>
        public CommandRequest.RelayCommand<CommandRequest.CommandArgsOutputChannelSolo> SoloChangedCommand
        {
            get
            {
                return soloChangedCommand;
            }
            set
            {
                soloChangedCommand = value;
                SetCommands();
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Evento scatenato in seguito ai cambiamenti operati dall'utente di un qualsiasi parametro.
        /// </summary>
        public event DataInterfaces.DataChangedEventHandler DataChanged;
        #endregion
        #endregion

        /// <summary>
        /// Ottiene o imposta l'identificatore dell'help associato al control.
        /// </summary>
        public Help.HelpId HelpId
        {
            get;
            set;
        }

        #region Events
        /// <summary>
        /// Evento scatenato in seguito ad un cambiamento di selezione di canale d'uscita.
        /// </summary>
        public event EventHandler OutputSelectedChanged;

        /// <summary>
        /// Raised by OnModifyButtonClicked, with the panel as sender and the channel of the cluster
        /// whose modify button was pressed.
        /// </summary>
        public delegate void OutputSettingsClickedEventHandler(object sender, OutputSettingsClickedEventArgs e);
        /// <summary>
        /// Evento scatenato quando si richiede la modifica delle impostazione di un canale d'uscita.
        /// </summary>
        public event OutputSettingsClickedEventHandler OutputSettingsClicked;

        /// <summary>
        /// Static event raised by every OutputPanel instance from OnIsSelectedChanged with the
        /// newly selected key. Subscribers hear from all panels and can tell them apart only by the
        /// sender.
        /// </summary>
        public delegate void SelectedOutputChannelEventHandler(object sender, SelectedOutputChannelEventArgs e);
        /// <summary>
        /// Evento scatenato quando viene riceuvuto il comando di cambio output channel.
        /// </summary>
        public static event SelectedOutputChannelEventHandler OutputPanelSelectedOutputChannelChanged;

        /// <summary>
        /// Evento lanciato quando viene cambiato uno dei parametri in modalità link canali.
        /// </summary>
        public event DataInterfaces.DataChangedEventHandler OutputChannelLinkLevelChanged;
        #endregion

        #region Private
        /// <summary>
        /// Sets the default style key to OutputPanel, so WPF finds this control's default style and
        /// template by its type. That template is where PART_ContentPanel has to come from.
        /// </summary>
        static OutputPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(OutputPanel),
                new FrameworkPropertyMetadata(typeof(OutputPanel)));
        }

        /// <summary>
        /// Holds the clusters. It is found in OnApplyTemplate and is null until then, and every
        /// method that touches clusters checks it first.
        /// </summary>
        private StackPanel PART_ContentPanel;
        /// <summary>
        /// Channels of the current zone that remain after CreateOutputChannelsFilteredList drops
        /// excluded ones. It is null until the first rebuild and is used only to decide whether an
        /// external selection belongs to this panel.
        /// </summary>
        private List<DataModels.COutputChannel> outputChannelsFilteredList;

        /// <summary>
        /// Crea un output panel.
        /// </summary>
        public OutputPanel()
        {
            Zones = null;
            // Subscribes to a static event, so that event keeps a reference to this panel for as
            // long as the handler stays attached.
            SoundSystemPanel.SoundSystemPanelSelectedOutputChannelChanged += SoundSystemPanel_SelectedOutputChannelChanged;
        }

        /// <summary>
        /// Disegna il control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName returns null when the template has no element of that name, and the as cast
            // also gives null for an element that is not a StackPanel. Either way the panel stays
            // empty.
            PART_ContentPanel = Template.FindName("PART_ContentPanel", this) as StackPanel;

            // The current pack goes to any children present, and Refresh then builds the clusters
            // and reselects the stored channel. SetCommands afterwards reassigns the current
            // commands to all the new clusters.
            SetToolTips();
            Refresh();
            SetCommands();
        }

        /// <summary>
        /// DrawControl throws away and recreates every cluster, so the selected key is read first
        /// and assigned back afterwards. The assignment runs the CurrentOutputChannel setter, which
        /// selects and focuses the new cluster with that key.
        /// </summary>
        public void Refresh()
        {
            byte index = CurrentOutputChannel;
            DrawControl();
            CurrentOutputChannel = index;
        }

        /// <summary>
        /// Imposta le stringhe per la lingua selezionata.
        /// </summary>
        private void SetStrings()
        {
            if (LanguagePack == null)
            {
                return;
            }
            // Title is the language pack entry with key "10.1", read through
            // CultureManager.GetString. SetToolTips then hands the same pack to each existing
            // cluster.
            Title = Culture.CultureManager.GetString(LanguagePack, "10.1");
            SetToolTips();
        }

        /// <summary>
        /// Imposta i tooltip degli elementi figli.
        /// </summary>
        private void SetToolTips()
        {
            // Localized texts reach the clusters only through their LanguagePack property, so each
            // of the four cluster types is updated in turn. Nothing happens before the template is
            // applied.
            if (PART_ContentPanel != null)
            {
                foreach (OutputBridgedCluster item in PART_ContentPanel.Children.OfType<OutputBridgedCluster>())
                {
                    item.LanguagePack = LanguagePack;
                }
                foreach (OutputCluster item in PART_ContentPanel.Children.OfType<OutputCluster>())
                {
                    item.LanguagePack = LanguagePack;
                }
                foreach (OutputReducedCluster item in PART_ContentPanel.Children.OfType<OutputReducedCluster>())
                {
                    item.LanguagePack = LanguagePack;
                }
                foreach (OutputBridgedReducedCluster item in PART_ContentPanel.Children.OfType<OutputBridgedReducedCluster>())
                {
                    item.LanguagePack = LanguagePack;
                }
            }
        }

        /// <summary>
        /// Disegna il control.
        /// </summary>
        private void DrawControl()
        {
            // Rebuilds the panel from scratch. Clusters are added only when a zone is selected,
            // Zones and Levels are set and a memory is selected. If any of these is missing, the
            // panel is left empty.
            if (PART_ContentPanel != null)
            {
                // The old clusters are removed before any check runs, so the panel also ends up
                // empty when a later condition fails.
                PART_ContentPanel.Children.Clear();
                Destroyer();

                // CurrentZone counts from 1, so CurrentZone 2 reads Zones[1].
                if (CurrentZone > 0)
                {
                    if (Zones != null)
                    {
                        if (Levels != null)
                        {
                            if (CurrentMemory > 0)
                            {
                                // Sorting the zone's references puts the clusters in ascending key
                                // order, whatever order the zone stores them in. A key listed
                                // twice in the zone stays twice in the sorted list and yields two
                                // clusters.
                                List<byte> zonesOutputChannelsListSorted =
                                    (from o in Zones[CurrentZone - 1].ZoneOutputChannelRefs
                                     orderby o
                                     select o).ToList();
                                // First pass over the zone builds two exclusion lists. A channel
                                // whose IsEnabled equals 0xFE excludes itself. A bridged channel,
                                // meaning BridgeConfiguration and Bridge are both nonzero,
                                // excludes the key held in its BridgeConfiguration, so the partner
                                // appears only inside the bridged cluster. Example: sorted refs
                                // {3, 4, 5}, with channel 3 having BridgeConfiguration 4 and
                                // Bridge 1, give the list {4}, and clusters are built for 3 and 5.
                                List<byte> bridgesToAvoidInputPrimary = new List<byte>();
                                List<byte> bridgesToAvoidInputSecondary = new List<byte>();
                                for (int i = 0; i < zonesOutputChannelsListSorted.Count; i++)
                                {
                                    // First throws InvalidOperationException when no entry in
                                    // OutputChannels has the referenced key, so every zone
                                    // reference must exist in the channel table.
                                    DataModels.COutputChannel primary =
                                        OutputChannels.First(x => x.Key == zonesOutputChannelsListSorted[i]);
                                    // Only 0xFE excludes a channel here.
                                    // CreateOutputChannelsFilteredList also excludes 0x00, so the
                                    // two lists can differ for such a channel.
                                    if (primary.IsEnabled == 0xFE)
                                    {
                                        bridgesToAvoidInputPrimary.Add(primary.Key);
                                    }
                                    else if ((primary.BridgeConfiguration != 0) && (primary.Bridge != 0))
                                    {
                                        bridgesToAvoidInputSecondary.Add(primary.BridgeConfiguration);
                                    }
                                }
                                // Second pass creates one cluster for each channel that survives.
                                // The four blocks below cover the four combinations of bridged or
                                // not and reduced view or not, and exactly one of them matches
                                // each channel.
                                for (int i = 0; i < zonesOutputChannelsListSorted.Count; i++)
                                {
                                    if (!bridgesToAvoidInputPrimary.Contains(zonesOutputChannelsListSorted[i]) &&
                                        !bridgesToAvoidInputSecondary.Contains(zonesOutputChannelsListSorted[i]))
                                    {
                                        DataModels.COutputChannel ch =
                                            OutputChannels.First(x => x.Key == zonesOutputChannelsListSorted[i]);
                                        // Bridged channel in the full view: the partner is looked
                                        // up and both channels go into one OutputBridgedCluster.
                                        if ((ch.BridgeConfiguration != 0) && (ch.Bridge != 0) && (!isOutputReducedView))
                                        {
                                            //primary
                                            DataModels.COutputChannel secondary = null;
                                            // The partner is looked for only among this zone's
                                            // channels. If BridgeConfiguration names a key outside
                                            // the zone, secondary stays null and the cluster is
                                            // built without a bridged channel.
                                            foreach (byte outputChannelRef in zonesOutputChannelsListSorted)
                                            {
                                                DataModels.COutputChannel candidate =
                                                    OutputChannels.First(x => x.Key == outputChannelRef);
                                                if (candidate.Key == ch.BridgeConfiguration)
                                                {
                                                    secondary = candidate;
                                                    break;
                                                }
                                            }
                                            // Name is a fixed prefix plus the key, so key 7 gives
                                            // "OutputCluster7". Tag holds what
                                            // ChannelHelper.OutputChannelNumber returns for the
                                            // key, and font and foreground come from the panel.
                                            // FindResource throws if the style key cannot be
                                            // resolved. Level is the cell for the current memory
                                            // and this channel's key.
                                            OutputBridgedCluster cluster = new OutputBridgedCluster()
                                            {
                                                Name = "OutputCluster" + ch.Key.ToString(),
                                                Tag = DataModels.ChannelHelper.OutputChannelNumber(ch.Key, OutputChannels),
                                                Margin = new Thickness(4, 0, 4, 0),
                                                Padding = new Thickness(2, 0, 2, 0),
                                                FontFamily = this.FontFamily,
                                                FontSize = this.FontSize,
                                                Foreground = this.Foreground,
                                                VerticalAlignment = VerticalAlignment.Center,
                                                IsDistanceInInches = this.IsDistanceInInches,
                                                Style =
                                                (Style)this.FindResource("Qualenia.OutputClusterStyle"),
                                                LanguagePack = LanguagePack,
                                                OutputChannelLink = OutputChannelLink,
                                                VolumeChangedCommand = VolumeChangedCommand,
                                                MuteChangedCommand = MuteChangedCommand,
                                                SoloChangedCommand = SoloChangedCommand,
                                                CurrentMemory = CurrentMemory,
                                                OutputChannel = ch,
                                                OutputBridgedChannel = secondary,
                                                Level = Levels[CurrentMemory - 1, (ch.Key - 1)]
                                            };
                                            // ApplyTemplate runs before SetRange and before the
                                            // cluster joins the panel. The cluster's template
                                            // therefore exists when the range from the channel's
                                            // MinimumVolume and MaximumVolume is applied.
                                            cluster.ApplyTemplate();
                                            cluster.SetRange(false, ch.MinimumVolume, ch.MaximumVolume);
                                            // Selection and modify-button events go to named
                                            // methods, which Destroyer can detach. The lambdas
                                            // re-raise DataChanged with the panel as sender and
                                            // OutputChannelLinkLevelChanged with the cluster as
                                            // sender.
                                            cluster.IsSelectedChanged += OnIsSelectedChanged;
                                            cluster.ModifyButtonClicked += OnModifyButtonClicked;
                                            cluster.DataChanged += (object ls, DataInterfaces.DataChangedEventArgs le) =>
                                            {
                                                DataChanged?.Invoke(this, le);
                                            };
                                            cluster.OutputChannelLinkLevelChanged += (object ls, DataInterfaces.DataChangedEventArgs le) =>
                                            {
                                                OutputChannelLinkLevelChanged?.Invoke(cluster, le);
                                            };
                                            // Clusters are added in sorted key order, which is the
                                            // order the CurrentOutputChannel setter scans.
                                            PART_ContentPanel.Children.Add(cluster);
                                        }
                                        else if ((ch.BridgeConfiguration == 0) || (ch.Bridge == 0))
                                        {
                                            // Non-bridged channel in the full view. The outer
                                            // condition is the exact negation of the bridged test,
                                            // so in the reduced view this branch adds nothing and
                                            // the next block takes the channel.
                                            if (!isOutputReducedView)
                                            {
                                                OutputCluster cluster = new OutputCluster()
                                                {
                                                    Name = "OutputCluster" + ch.Key.ToString(),
                                                    Tag = DataModels.ChannelHelper.OutputChannelNumber(ch.Key, OutputChannels),
                                                    Margin = new Thickness(4, 0, 4, 0),
                                                    Padding = new Thickness(2, 0, 2, 0),
                                                    FontFamily = this.FontFamily,
                                                    FontSize = this.FontSize,
                                                    Foreground = this.Foreground,
                                                    VerticalAlignment = VerticalAlignment.Center,
                                                    IsDistanceInInches = this.IsDistanceInInches,
                                                    Style =
                                                    (Style)this.FindResource("Qualenia.OutputClusterStyle"),
                                                    LanguagePack = LanguagePack,
                                                    OutputChannelLink = OutputChannelLink,
                                                    VolumeChangedCommand = VolumeChangedCommand,
                                                    MuteChangedCommand = MuteChangedCommand,
                                                    SoloChangedCommand = SoloChangedCommand,
                                                    CurrentMemory = CurrentMemory,
                                                    OutputChannel = ch,
                                                    Level = Levels[CurrentMemory - 1, (ch.Key - 1)]
                                                };
                                                // Same setup as the bridged cluster: template first,
                                                // then range, then handlers, then insertion into the
                                                // panel.
                                                cluster.ApplyTemplate();
                                                cluster.SetRange(false, ch.MinimumVolume, ch.MaximumVolume);
                                                cluster.IsSelectedChanged += OnIsSelectedChanged;
                                                cluster.ModifyButtonClicked += OnModifyButtonClicked;
                                                cluster.DataChanged += (object ls, DataInterfaces.DataChangedEventArgs le) =>
                                                {
                                                    DataChanged?.Invoke(this, le);
                                                };
                                                cluster.OutputChannelLinkLevelChanged += (object ls, DataInterfaces.DataChangedEventArgs le) =>
                                                {
                                                    OutputChannelLinkLevelChanged?.Invoke(cluster, le);
                                                };
                                                PART_ContentPanel.Children.Add(cluster);
                                            }
                                        }

                                        // Reduced view of a non-bridged channel.
                                        // OutputReducedCluster uses its own style and receives no
                                        // link mode, distance unit or volume range. It forwards
                                        // only DataChanged, not link-level changes.
                                        if ((ch.BridgeConfiguration == 0) || (ch.Bridge == 0))
                                        {
                                            if (isOutputReducedView)
                                            {
                                                OutputReducedCluster cluster = new OutputReducedCluster()
                                                {
                                                    Name = "OutputCluster" + ch.Key.ToString(),
                                                    Tag = DataModels.ChannelHelper.OutputChannelNumber(ch.Key, OutputChannels),
                                                    Margin = new Thickness(4, 0, 4, 0),
                                                    Padding = new Thickness(2, 0, 2, 0),
                                                    FontFamily = this.FontFamily,
                                                    FontSize = this.FontSize,
                                                    Foreground = this.Foreground,
                                                    VerticalAlignment = VerticalAlignment.Center,
                                                    Style =
                                                    (Style)this.FindResource("Qualenia.OutputReducedClusterStyle"),
                                                    LanguagePack = LanguagePack,
                                                    VolumeChangedCommand = VolumeChangedCommand,
                                                    MuteChangedCommand = MuteChangedCommand,
                                                    SoloChangedCommand = SoloChangedCommand,
                                                    CurrentMemory = CurrentMemory,
                                                    OutputChannel = ch,
                                                    Level = Levels[CurrentMemory - 1, (ch.Key - 1)]
                                                };
                                                cluster.ApplyTemplate();
                                                cluster.IsSelectedChanged += OnIsSelectedChanged;
                                                cluster.ModifyButtonClicked += OnModifyButtonClicked;
                                                cluster.DataChanged += (object ls, DataInterfaces.DataChangedEventArgs le) =>
                                                {
                                                    DataChanged?.Invoke(this, le);
                                                };
                                                PART_ContentPanel.Children.Add(cluster);
                                            }
                                        }

                                        // Bridged channel in the reduced view. The partner search
                                        // matches the full bridged case, and like the other
                                        // reduced cluster it gets no link mode, range or
                                        // link-level forwarding.
                                        if (ch.BridgeConfiguration != 0 && ch.Bridge != 0 && isOutputReducedView)
                                        {
                                            DataModels.COutputChannel secondary = null;
                                            foreach (byte outputChannelRef in zonesOutputChannelsListSorted)
                                            {
                                                DataModels.COutputChannel candidate =
                                                    OutputChannels.First(x => x.Key == outputChannelRef);
                                                if (candidate.Key == ch.BridgeConfiguration)
                                                {
                                                    secondary = candidate;
                                                    break;
                                                }
                                            }
                                            OutputBridgedReducedCluster cluster = new OutputBridgedReducedCluster()
                                            {
                                                Name = "OutputCluster" + ch.Key.ToString(),
                                                Tag = DataModels.ChannelHelper.OutputChannelNumber(ch.Key, OutputChannels),
                                                Margin = new Thickness(4, 0, 4, 0),
                                                Padding = new Thickness(2, 0, 2, 0),
                                                FontFamily = this.FontFamily,
                                                FontSize = this.FontSize,
                                                Foreground = this.Foreground,
                                                VerticalAlignment = VerticalAlignment.Center,
                                                Style =
                                                (Style)this.FindResource("Qualenia.OutputReducedClusterStyle"),
                                                LanguagePack = LanguagePack,
                                                VolumeChangedCommand = VolumeChangedCommand,
                                                MuteChangedCommand = MuteChangedCommand,
                                                SoloChangedCommand = SoloChangedCommand,
                                                CurrentMemory = CurrentMemory,
                                                OutputChannel = ch,
                                                OutputBridgedChannel = secondary,
                                                Level = Levels[CurrentMemory - 1, (ch.Key - 1)]
                                            };
                                            cluster.ApplyTemplate();
                                            cluster.IsSelectedChanged += OnIsSelectedChanged;
                                            cluster.ModifyButtonClicked += OnModifyButtonClicked;
                                            cluster.DataChanged += (object ls, DataInterfaces.DataChangedEventArgs le) =>
                                            {
                                                DataChanged?.Invoke(this, le);
                                            };
                                            PART_ContentPanel.Children.Add(cluster);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reassigns all three commands to every cluster of each type, so a null command also
        /// replaces any earlier one. Before the template is applied it returns at once.
        /// </summary>
        private void SetCommands()
        {
            if (PART_ContentPanel == null)
            {
                return;
            }

            foreach (OutputBridgedCluster item in PART_ContentPanel.Children.OfType<OutputBridgedCluster>())
            {
                item.VolumeChangedCommand = this.VolumeChangedCommand;
                item.MuteChangedCommand = this.MuteChangedCommand;
                item.SoloChangedCommand = this.SoloChangedCommand;

            }
            foreach (OutputCluster item in PART_ContentPanel.Children.OfType<OutputCluster>())
            {
                item.VolumeChangedCommand = this.VolumeChangedCommand;
                item.MuteChangedCommand = this.MuteChangedCommand;
                item.SoloChangedCommand = this.SoloChangedCommand;
            }
            foreach (OutputReducedCluster item in PART_ContentPanel.Children.OfType<OutputReducedCluster>())
            {
                item.VolumeChangedCommand = this.VolumeChangedCommand;
                item.MuteChangedCommand = this.MuteChangedCommand;
                item.SoloChangedCommand = this.SoloChangedCommand;
            }
            foreach (OutputBridgedReducedCluster item in PART_ContentPanel.Children.OfType<OutputBridgedReducedCluster>())
            {
                item.VolumeChangedCommand = this.VolumeChangedCommand;
                item.MuteChangedCommand = this.MuteChangedCommand;
                item.SoloChangedCommand = this.SoloChangedCommand;
            }
        }
        /// <summary>
        /// Rebuilds the filtered list using rules close to DrawControl's but not identical. A
        /// channel is dropped when IsEnabled is 0x00 or 0xFE, and a partner key is dropped only
        /// when Bridge equals 1 rather than any nonzero value. With CurrentZone 0 or Zones null,
        /// the previous list stays as it was.
        /// </summary>
        private void CreateOutputChannelsFilteredList()
        {
            if (CurrentZone > 0)
            {
                if (Zones != null)
                {
                    List<byte> outputChannelsSorted =
                        (from o in Zones[CurrentZone - 1].ZoneOutputChannelRefs
                         orderby o
                         select o).ToList();
                    List<byte> bridgedChannelsToAvoid = new List<byte>();
                    for (int i = 0; i < outputChannelsSorted.Count; i++)
                    {
                        // As in DrawControl, First throws when a zone reference has no matching
                        // key in OutputChannels.
                        DataModels.COutputChannel ch =
                            OutputChannels.First(x => x.Key == outputChannelsSorted[i]);
                        if (ch.IsEnabled == 0x00 || ch.IsEnabled == 0xFE)
                        {
                            bridgedChannelsToAvoid.Add(outputChannelsSorted[i]);
                        }
                        else if ((ch.BridgeConfiguration != 0) && (ch.Bridge == 1))
                        {
                            bridgedChannelsToAvoid.Add(ch.BridgeConfiguration);
                        }
                    }
                    // A fresh list is built on each rebuild, so entries from an earlier zone never
                    // carry over.
                    outputChannelsFilteredList = new List<DataModels.COutputChannel>();
                    for (int i = 0; i < outputChannelsSorted.Count; i++)
                    {
                        if (!bridgedChannelsToAvoid.Contains(outputChannelsSorted[i]))
                        {
                            DataModels.COutputChannel ch =
                                OutputChannels.First(x => x.Key == outputChannelsSorted[i]);
                            outputChannelsFilteredList.Add(ch);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the backing field directly instead of calling the CurrentOutputChannel setter, so
        /// the cluster is not reselected or refocused. A sender of any other type leaves the field
        /// unchanged, but both events are still raised.
        /// </summary>
        private void OnIsSelectedChanged(object sender, EventArgs e)
        {
            if (sender is OutputCluster)
            {
                currentOutputChannel = ((OutputCluster)sender).OutputChannel.Key;
            }
            else if (sender is OutputBridgedCluster)
            {
                currentOutputChannel = ((OutputBridgedCluster)sender).OutputChannel.Key;
            }
            else if (sender is OutputReducedCluster)
            {
                currentOutputChannel = ((OutputReducedCluster)sender).OutputChannel.Key;
            }
            else if (sender is OutputBridgedReducedCluster)
            {
                currentOutputChannel = ((OutputBridgedReducedCluster)sender).OutputChannel.Key;
            }
            // The instance event carries no data, so listeners read CurrentOutputChannel. The
            // static event carries the key for listeners outside this panel.
            OutputSelectedChanged?.Invoke(this, new EventArgs());
            OutputPanelSelectedOutputChannelChanged?.Invoke(this, new SelectedOutputChannelEventArgs(currentOutputChannel));
        }

        /// <summary>
        /// Reacts only when the sender is a SoundSystemPanel and the key is above 0. The work is
        /// posted at Background priority on this panel's dispatcher, so it runs later on the UI
        /// thread rather than inside the call that raised the event.
        /// </summary>
        private void SoundSystemPanel_SelectedOutputChannelChanged(object sender, SelectedOutputChannelEventArgs e)
        {
            if (sender is SoundSystemPanel && e.SelectedOutputChannelIndex > 0)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    // Array.Find returns null when no channel has the key, and the membership test
                    // then fails. A key that exists in the table but is not in the filtered list
                    // is also ignored, so only channels in this panel's zone list are selected.
                    if (outputChannelsFilteredList != null && outputChannelsFilteredList.Contains(Array.Find<DataModels.COutputChannel>(OutputChannels, (DataModels.COutputChannel o) => { return o.Key == e.SelectedOutputChannelIndex; })))
                    {
                        // Going through the setter selects and focuses the matching cluster, when
                        // one exists.
                        CurrentOutputChannel = e.SelectedOutputChannelIndex;
                    }
                    else if (Zones != null)
                    {
                        foreach (DataModels.CZone zone in Zones)
                        {
                        }
                    }

                    // Without a content panel, the setter above selects nothing and no cluster
                    // raises IsSelectedChanged, so OutputSelectedChanged is raised here instead.
                    if (PART_ContentPanel == null)
                    {
                        OutputSelectedChanged?.Invoke(this, new EventArgs());
                    }
                }));
            }
        }
        /// <summary>
        /// Maps whichever cluster type raised the click to its OutputChannel and raises
        /// OutputSettingsClicked with the panel as sender. A sender of any other type is ignored.
        /// </summary>
        private void OnModifyButtonClicked(object sender, EventArgs e)
        {
            if (sender is OutputCluster)
            {
                OutputCluster item = sender as OutputCluster;
                OutputSettingsClicked?.Invoke(this, new OutputSettingsClickedEventArgs(item.OutputChannel));
            }
            else if (sender is OutputBridgedCluster)
            {
                OutputBridgedCluster item = sender as OutputBridgedCluster;
                OutputSettingsClicked?.Invoke(this, new OutputSettingsClickedEventArgs(item.OutputChannel));
            }
            else if (sender is OutputReducedCluster)
            {
                OutputReducedCluster item = sender as OutputReducedCluster;
                OutputSettingsClicked?.Invoke(this, new OutputSettingsClickedEventArgs(item.OutputChannel));
            }
            else if (sender is OutputBridgedReducedCluster)
            {
                OutputBridgedReducedCluster item = sender as OutputBridgedReducedCluster;
                OutputSettingsClicked?.Invoke(this, new OutputSettingsClickedEventArgs(item.OutputChannel));
            }
        }

        /// <summary>
        /// Asks with a Yes/No message box. Answering No sets Cancel and stops the closing, and any
        /// other answer lets it go ahead.
        /// </summary>
        private void OnDialogBaseClosing(object sender, CancelEventArgs e)
        {
            if (MessageBox.Show("Chiudere le impostazioni?", "AVVISO",
                MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Clears the three commands and detaches the selection and modify handlers on each cluster
        /// currently in PART_ContentPanel. It iterates over ToList snapshots, leaves the clusters
        /// in the panel, and does nothing before the template is applied.
        /// </summary>
        public void Destroyer()
        {
            if (PART_ContentPanel != null)
            {
                List<OutputCluster> clusterList = PART_ContentPanel.Children.OfType<OutputCluster>().ToList();
                if (clusterList != null)
                {
                    foreach (OutputCluster item in clusterList)
                    {
                        item.VolumeChangedCommand = null;
                        item.MuteChangedCommand = null;
                        item.SoloChangedCommand = null;
                        item.IsSelectedChanged -= OnIsSelectedChanged;
                        item.ModifyButtonClicked -= OnModifyButtonClicked;
                    }
                }

                List<OutputReducedCluster> clusterReducedList = PART_ContentPanel.Children.OfType<OutputReducedCluster>().ToList();
                if (clusterReducedList != null)
                {
                    foreach (OutputReducedCluster item in clusterReducedList)
                    {
                        item.VolumeChangedCommand = null;
                        item.MuteChangedCommand = null;
                        item.SoloChangedCommand = null;
                        item.IsSelectedChanged -= OnIsSelectedChanged;
                        item.ModifyButtonClicked -= OnModifyButtonClicked;
                    }
                }

                List<OutputBridgedCluster> clusterBridgedList = PART_ContentPanel.Children.OfType<OutputBridgedCluster>().ToList();
                if (clusterBridgedList != null)
                {
                    foreach (OutputBridgedCluster item in clusterBridgedList)
                    {
                        item.VolumeChangedCommand = null;
                        item.MuteChangedCommand = null;
                        item.SoloChangedCommand = null;
                        item.IsSelectedChanged -= OnIsSelectedChanged;
                        item.ModifyButtonClicked -= OnModifyButtonClicked;
                    }
                }

                List<OutputBridgedReducedCluster> clusterBridgedReducedList = PART_ContentPanel.Children.OfType<OutputBridgedReducedCluster>().ToList();
                if (clusterBridgedReducedList != null)
                {
                    foreach (OutputBridgedReducedCluster item in clusterBridgedReducedList)
                    {
                        item.VolumeChangedCommand = null;
                        item.MuteChangedCommand = null;
                        item.SoloChangedCommand = null;
                        item.IsSelectedChanged -= OnIsSelectedChanged;
                        item.ModifyButtonClicked -= OnModifyButtonClicked;
                    }
                }
            }
        }
        #endregion
    }
}
