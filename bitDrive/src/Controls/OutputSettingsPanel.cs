/*
 * Provides a templated WPF settings panel that edits one output channel: its name text, zone
 * membership, position name, loudspeaker model, bridge and enable state. When the speaker changes,
 * it also offers crossover defaults. The dependency property callbacks for OutputChannel, Zones,
 * Groups and Crossovers take cloned snapshots, and most of them redraw the zone and group
 * controls. OnApplyTemplate finds the template parts, hooks their events and fills the combo box
 * lists. User edits stay in the controls or in working copies until ApplyChanges. ApplyChanges
 * compares the controls with the snapshots, writes each difference into the shared model objects,
 * runs the matching relay command with a fixed pause after it, and raises DataChanged with old and
 * new values.
 */
using bitComposer;
using Catalogues;
using CommandRequest;
using Culture;
using DataInterfaces;
using DataModels;
using Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;


namespace Controls
{
    /// <summary>
    /// Implements ILanguage through the LanguagePack property and INotifyDataChanged through the
    /// DataChanged event. It overrides ApplyChanges from the base settings panel, and that method
    /// reads the template parts found in OnApplyTemplate.
    /// </summary>
    public class OutputSettingsPanel : SettingsPanelBase, ILanguage, INotifyDataChanged
    {
        /// <summary>
        /// (DependencyProperty) Output Channel
        /// </summary>
        public static readonly DependencyProperty OutputChannelProperty = DependencyProperty.Register(
            "OutputChannel", typeof(IOutputChannel), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata(OnOutputChannelChanged));
        /// <summary>
        /// (DependencyProperty) Output Channels
        /// </summary>
        public static readonly DependencyProperty OutputChannelsProperty = DependencyProperty.Register(
            "OutputChannels", typeof(COutputChannel[]), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Current Memory
        /// </summary>
        public static readonly DependencyProperty CurrentMemoryProperty = DependencyProperty.Register(
            "CurrentMemory", typeof(byte), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Memories
        /// </summary>
        public static readonly DependencyProperty MemoriesProperty = DependencyProperty.Register(
            "Memories", typeof(CMemory[]), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Crossovers
        /// </summary>
        public static readonly DependencyProperty CrossoversProperty = DependencyProperty.Register(
            "Crossovers", typeof(CCrossover[,]), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata(OnCrossoverChanged));
        /// <summary>
        /// (DependencyProperty) Zones
        /// </summary>
        public static readonly DependencyProperty ZonesProperty = DependencyProperty.Register(
            "Zones", typeof(CZone[]), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata(OnZonesChanged));
        /// <summary>
        /// (DependencyProperty) Groups
        /// </summary>
        public static readonly DependencyProperty GroupsProperty = DependencyProperty.Register(
            "Groups", typeof(CGroup[]), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata(OnGroupsChanged));
        /// <summary>
        /// (DependencyProperty) Output Channel Name Collection
        /// </summary>
        public static readonly DependencyProperty OutputChannelNameCollectionProperty = DependencyProperty.Register(
            "OutputChannelNameCollection", typeof(System.Collections.ObjectModel.ObservableCollection<ValueItem>), typeof(OutputSettingsPanel),
            new PropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Channels Name
        /// </summary>
        public static readonly DependencyProperty ChannelNameProperty = DependencyProperty.Register(
            "ChannelName", typeof(byte), typeof(OutputSettingsPanel),
            new PropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Loud Spker Types Collection
        /// </summary>
        public static readonly DependencyProperty LoudspeakerTypesCollectionProperty = DependencyProperty.Register(
            "LoudspeakerTypesCollection", typeof(System.Collections.ObjectModel.ObservableCollection<LoudspeakerTypeItem>), typeof(OutputSettingsPanel),
            new PropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Loud Spker Type
        /// </summary>
        public static readonly DependencyProperty LoudspeakerTypeProperty = DependencyProperty.Register(
            "LoudspeakerType", typeof(byte), typeof(OutputSettingsPanel),
            new PropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Filtered Loud Spker Model Collection
        /// </summary>
        public static readonly DependencyProperty FilteredLoudspeakerModelCollectionProperty = DependencyProperty.Register(
            "FilteredLoudspeakerModelCollection", typeof(System.Collections.ObjectModel.ObservableCollection<Catalogues.LoudspeakerModel>), typeof(OutputSettingsPanel),
            new PropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Loud Spker Model
        /// </summary>
        public static readonly DependencyProperty LoudspeakerModelProperty = DependencyProperty.Register(
            "LoudspeakerModel", typeof(LoudspeakerModel), typeof(OutputSettingsPanel),
            new PropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Sampling Frequency
        /// </summary>
        public static readonly DependencyProperty SamplingFrequencyProperty = DependencyProperty.Register(
            "SamplingFrequency", typeof(byte), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Title Name
        /// </summary>
        public static readonly DependencyProperty TitleNameProperty = DependencyProperty.Register(
            "TitleName", typeof(string), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Title Zones
        /// </summary>
        public static readonly DependencyProperty TitleZonesProperty = DependencyProperty.Register(
            "TitleZones", typeof(string), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Title Groups
        /// </summary>
        public static readonly DependencyProperty TitleGroupsProperty = DependencyProperty.Register(
            "TitleGroups", typeof(string), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Title Links
        /// </summary>
        public static readonly DependencyProperty TitleLinksProperty = DependencyProperty.Register(
            "TitleLinks", typeof(string), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Title Channel Name
        /// </summary>
        public static readonly DependencyProperty TitleOutputChannelNameProperty = DependencyProperty.Register(
            "TitleOutputChannelName", typeof(string), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Title Loudspeaker Type
        /// </summary>
        public static readonly DependencyProperty TitleLoudspakerTypeProperty = DependencyProperty.Register(
            "TitleLoudspeakerType", typeof(string), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Title Loudspeaker Model
        /// </summary>
        public static readonly DependencyProperty TitleLoudspakerModelProperty = DependencyProperty.Register(
            "TitleLoudspeakerModel", typeof(string), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Title Bridge
        /// </summary>
        public static readonly DependencyProperty TitleBridgeProperty = DependencyProperty.Register(
            "TitleBridge", typeof(string), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Title Info
        /// </summary>
        public static readonly DependencyProperty TitleInfoProperty = DependencyProperty.Register(
            "TitleInfo", typeof(string), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata());
        /// <summary>
        /// (DependencyProperty) Title Is Enabled
        /// </summary>
        public static readonly DependencyProperty TitleIsEnabledProperty = DependencyProperty.Register(
            "TitleIsEnabled", typeof(string), typeof(OutputSettingsPanel),
            new FrameworkPropertyMetadata());

        /// <summary>
        /// Backing field for LanguagePack. Assigning the property also refreshes the title strings
        /// through SetStrings.
        /// </summary>
        private ILanguagePack languagePack = null;
        /// <summary>
        /// Clone of the channel taken in OnOutputChannelChanged. It is the baseline for the info
        /// comparison in ApplyChanges and the old value in the channel DataChanged event, so the
        /// live channel can be edited in place.
        /// </summary>
        private COutputChannel prevOutputChannel = null;
        /// <summary>
        /// Per-zone clones taken in OnZonesChanged, in the same order as Zones. ApplyChanges pairs
        /// them with the live zones by index when it raises DataChanged.
        /// </summary>
        private CZone[] prevZones = null;
        /// <summary>
        /// Per-group clones in the same order as Groups. ApplyChanges compares them element by
        /// element with the recomputed groups and reports them as old values.
        /// </summary>
        private CGroup[] prevGroups = null;
        /// <summary>
        /// Clone of the crossover cell for the current memory and channel, taken when Crossovers is
        /// assigned. It serves as the old value of the crossover DataChanged event.
        /// </summary>
        private CCrossover prevCrossover = null;
        /// <summary>
        /// Stored by InitializeLoudspeakerTypesCollection together with LoudspeakerType when the
        /// channel info holds a defined type.
        /// </summary>
        private byte prevLoudspeakerType = 0;
        /// <summary>
        /// Position name found for the channel when the name list is built. ApplyChanges compares
        /// ChannelName with it to decide whether groups and crossover defaults need work.
        /// </summary>
        private byte prevOutputChannelName = 0;
        /// <summary>
        /// Model selected when the model list was built. It stays null when no filtered entry
        /// matched, and ApplyChanges compares Ids against it.
        /// </summary>
        private LoudspeakerModel prevLoudspeakerModel = null;
        /// <summary>
        /// Index into Zones and tmpZones of the zone radio button last checked. It is -1 until
        /// OnSelectedZoneChanged runs.
        /// </summary>
        private int indexCurrZone = -1;

        /// <summary>
        /// Template parts. Each one is null until OnApplyTemplate finds it by name, and it stays
        /// null when the template has no element of that name.
        /// </summary>
        private System.Windows.Controls.TextBox PART_OutputName = null;
        private Border PART_IsEnabledContent = null;
        private ToggleButton PART_IsEnabledToggleButton = null;
        private Border PART_ZonesContent = null;
        private Border PART_GroupsContent = null;
        private Border PART_LoudspeakerTypeContent = null;
        private Border PART_OutputChannelNameContent = null;
        private Border PART_LoudspeakerModelContent = null;
        private StackPanel PART_ContentPanelZones = null;
        private StackPanel PART_ContentPanelGroups = null;
        private Border PART_LinksContent = null;
        private System.Windows.Controls.Grid PART_ContentPanelLinks = null;
        private System.Windows.Controls.ComboBox PART_LoudspeakerType = null;
        private System.Windows.Controls.ComboBox PART_OutputChannelName = null;
        private System.Windows.Controls.ComboBox PART_LoudspeakerModel = null;
        private Border PART_BridgeContent = null;
        /// <summary>
        /// (public property) BridgeToggleButton
        /// </summary>
        public ToggleButton BridgeToggleButton = null;
        /// <summary>
        /// The info section and its text block. DrawControl fills the text from ReadChannelInfo,
        /// and SetLayout hides the section when the text is empty.
        /// </summary>
        private Border PART_InfoContent = null;
        private TextBlock PART_InfoText = null;

        /// <summary>
        /// Theme dictionary loaded in OnApplyTemplate. LoudspeakerTypeItem looks up its drawing
        /// brushes in it by key, so it must exist before the type list is built.
        /// </summary>
        private System.Windows.ResourceDictionary drawingsResourceDictionary;
        /// <summary>
        /// Full loudspeaker model catalogue. GetFilteredLoudspeakerModelCollection narrows it to
        /// the models matching the selected position name.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<LoudspeakerModel> LoudspeakerModelCollection = null;

        /// <summary>
        /// Working copy of the zones that only OnSelectedZoneChanged edits. Clicking zones
        /// therefore changes neither Zones nor prevZones before ApplyChanges.
        /// </summary>
        private CZone[] tmpZones = null;
        /// <summary>
        /// Set to true only after the model catalogue loaded and was filtered. It gates the model
        /// section layout, the model handling in the name handler and the model step in
        /// ApplyChanges.
        /// </summary>
        private bool showLoudspeakerModelControl = false;

        /// <summary>
        /// Current Output Channel
        /// </summary>
        public IOutputChannel OutputChannel
        {
            get { return (IOutputChannel)GetValue(OutputChannelProperty); }
            // Assigning a new channel runs OnOutputChannelChanged, which snapshots the channel and
            // redraws the zone and group controls.
            set { SetValue(OutputChannelProperty, value); }
        }

        /// <summary>
        /// WPF calls this after storing the new value, so control.OutputChannel already returns the
        /// new channel here. The cast to OutputSettingsPanel holds because the property is
        /// registered only on this type.
        /// </summary>
        private static void OnOutputChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputSettingsPanel control = d as OutputSettingsPanel;
            //Store channels for backward
            if (control.OutputChannel is COutputChannel)
                control.prevOutputChannel = ((COutputChannel)control.OutputChannel)?.Clone() as COutputChannel;
            
            // Redrawing rebuilds the zone and group controls for the new channel. It does not
            // refill the name, type or model combo box lists, which are built only in
            // OnApplyTemplate.
            control.DrawControl();
        }

        /// <summary>
        /// All Output Channels
        /// </summary>
        public COutputChannel[] OutputChannels
        {
            get { return (COutputChannel[])GetValue(OutputChannelsProperty); }
            // OutputChannels has no change callback. SetLayout indexes it with BridgeConfiguration
            // - 1, so position i is read as the channel whose key is i + 1.
            set { SetValue(OutputChannelsProperty, value); }
        }

        /// <summary>
        /// Current memory
        /// </summary>
        public byte CurrentMemory
        {
            get { return (byte)GetValue(CurrentMemoryProperty); }
            // CurrentMemory is 1-based and has no callback. Changing it does not retake
            // prevCrossover, which OnCrossoverChanged read using the memory that was current at
            // that time.
            set { SetValue(CurrentMemoryProperty, value); }
        }

        /// <summary>
        /// All memories
        /// </summary>
        public CMemory[] Memories
        {
            get { return (CMemory[])GetValue(MemoriesProperty); }
            // Memories is read only in ApplyChanges, to decide which other memories receive copied
            // crossover defaults.
            set { SetValue(MemoriesProperty, value); }
        }

        /// <summary>
        /// All crossovers
        /// </summary>
        public CCrossover[,] Crossovers
        {
            get { return (CCrossover[,])GetValue(CrossoversProperty); }
            // The crossover table is indexed [memory - 1, channel key - 1]. For example, memory 2
            // and channel key 3 address Crossovers[1, 2].
            set { SetValue(CrossoversProperty, value); }
        }

        /// <summary>
        /// The snapshot needs CurrentMemory and OutputChannel to be set before Crossovers. When the
        /// memory is 0 or the channel is missing, prevCrossover keeps its earlier value. When the
        /// cell itself is null, the ?. leaves prevCrossover null.
        /// </summary>
        private static void OnCrossoverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputSettingsPanel control = d as OutputSettingsPanel;
            //Store crossover for backward
            if (control.Crossovers != null
                && control.CurrentMemory > 0
                && control.OutputChannel != null)
                control.prevCrossover = control.Crossovers[
                    control.CurrentMemory - 1, 
                    control.OutputChannel.Key - 1]?.Clone() as CCrossover;
        }
        /// <summary>
        /// All zones
        /// </summary>
        public CZone[] Zones
        {
            get { return (CZone[])GetValue(ZonesProperty); }
            set { SetValue(ZonesProperty, value); }
        }

        /// <summary>
        /// Each zone is cloned twice, because the two copies serve separate roles. ApplyChanges
        /// edits the live Zones in place, so only a new Zones assignment resets both copies.
        /// </summary>
        private static void OnZonesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputSettingsPanel control = d as OutputSettingsPanel;
            //Store channels for backward
            control.tmpZones = new CZone[control.Zones.Length];
            control.prevZones = new CZone[control.Zones.Length];
            for (int i = 0; i < control.Zones.Length; i++)
            {
                // tmpZones gets the scratch clone for radio button clicks, and prevZones gets the
                // untouched baseline for DataChanged.
                control.tmpZones[i] = control.Zones[i].Clone() as CZone;
                control.prevZones[i] = control.Zones[i].Clone() as CZone;
            }

            // Redrawing creates one radio button per zone of the new array and rechecks the zone
            // that lists the current channel.
            control.DrawControl();
        }
        /// <summary>
        /// All groups
        /// </summary>
        public CGroup[] Groups
        {
            get { return (CGroup[])GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }

        /// <summary>
        /// prevGroups is given the same length and order as Groups. ApplyChanges relies on this
        /// when it compares entry ig with entry ig.
        /// </summary>
        private static void OnGroupsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputSettingsPanel control = d as OutputSettingsPanel;
            //Store channels for backward
            control.prevGroups = new CGroup[control.Groups.Length];
            for (int i = 0; i < control.Groups.Length; i++)
            {
                control.prevGroups[i] = control.Groups[i].Clone() as CGroup;
            }

            // Redrawing rebuilds the group check boxes, checking each group whose reference list
            // contains the channel key.
            control.DrawControl();
        }

        /// <summary>
        /// Output Channel Name Collection
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ValueItem> OutputChannelNameCollection
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<ValueItem>)GetValue(OutputChannelNameCollectionProperty); }
            set { SetValue(OutputChannelNameCollectionProperty, value); }
        }

        /// <summary>
        /// Channel Name
        /// </summary>
        public byte ChannelName
        {
            get { return (byte)GetValue(ChannelNameProperty); }
            // ChannelName has no change callback. The reactions to a new position name run from
            // the SelectionChanged handler of the name combo box.
            set { SetValue(ChannelNameProperty, value); }
        }

        /// <summary>
        /// Loudspeaker Types Collection
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<LoudspeakerTypeItem> LoudspeakerTypesCollection
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<LoudspeakerTypeItem>)GetValue(LoudspeakerTypesCollectionProperty); }
            set { SetValue(LoudspeakerTypesCollectionProperty, value); }
        }

        /// <summary>
        /// Loudspeaker Type
        /// </summary>
        public byte LoudspeakerType
        {
            get { return (byte)GetValue(LoudspeakerTypeProperty); }
            // InitializeLoudspeakerTypesCollection sets this from the channel info. The name
            // handler selects a type item in the combo box directly instead.
            set { SetValue(LoudspeakerTypeProperty, value); }
        }

        /// <summary>
        /// Filtered Loudspeaker Model Collection
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<LoudspeakerModel> FilteredLoudspeakerModelCollection
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<LoudspeakerModel>)GetValue(FilteredLoudspeakerModelCollectionProperty); }
            // Each GetFilteredLoudspeakerModelCollection call replaces the collection instead of
            // clearing it, so anything bound to it receives a new instance.
            set { SetValue(FilteredLoudspeakerModelCollectionProperty, value); }
        }

        /// <summary>
        /// Loudspeaker Model
        /// </summary>
        public LoudspeakerModel LoudspeakerModel
        {
            get { return (LoudspeakerModel)GetValue(LoudspeakerModelProperty); }
            // Written by the model combo box handler and by the name handler. The name handler
            // resets it to the catalogue entry with UNKNOWN_MODEL_ID.
            set { SetValue(LoudspeakerModelProperty, value); }
        }

        /// <summary>
        /// Sampling Frequency
        /// </summary>
        public byte SamplingFrequency
        {
            get { return (byte)GetValue(SamplingFrequencyProperty); }
            // Byte code that ReadChannelInfo converts to Hz with CDevice.GetSamplingFrequencyHz.
            // Half of that rate is the upper limit for the cut-frequency line.
            set { SetValue(SamplingFrequencyProperty, value); }
        }

        /// <summary>
        /// Name Title
        /// </summary>
        public string TitleName
        {
            get { return (string)GetValue(TitleNameProperty); }
            // All title properties have private setters, and SetStrings is their only writer.
            private set { SetValue(TitleNameProperty, value); }
        }

        /// <summary>
        /// Zones Title
        /// </summary>
        public string TitleZones
        {
            get { return (string)GetValue(TitleZonesProperty); }
            private set { SetValue(TitleZonesProperty, value); }
        }

        /// <summary>
        /// Groups Title
        /// </summary>
        public string TitleGroups
        {
            get { return (string)GetValue(TitleGroupsProperty); }
            private set { SetValue(TitleGroupsProperty, value); }
        }

        /// <summary>
        /// Links Title
        /// </summary>
        public string TitleLinks
        {
            get { return (string)GetValue(TitleLinksProperty); }
            private set { SetValue(TitleLinksProperty, value); }
        }

        /// <summary>
        /// Channel Name Title
        /// </summary>
        public string TitleOutputChannelName
        {
            get { return (string)GetValue(TitleOutputChannelNameProperty); }
            private set { SetValue(TitleOutputChannelNameProperty, value); }
        }

        /// <summary>
        /// Loudspeaker Type Title
        /// </summary>
        public string TitleLoudspeakerType
        {
            get { return (string)GetValue(TitleLoudspakerTypeProperty); }
            private set { SetValue(TitleLoudspakerTypeProperty, value); }
        }

        /// <summary>
        /// Loudspeaker Model Title
        /// </summary>
        public string TitleLoudspeakerModel
        {
            get { return (string)GetValue(TitleLoudspakerModelProperty); }
            private set { SetValue(TitleLoudspakerModelProperty, value); }
        }
        /// <summary>
        /// Bridge Title
        /// </summary>
        public string TitleBridge
        {
            get { return (string)GetValue(TitleBridgeProperty); }
            private set { SetValue(TitleBridgeProperty, value); }
        }
        /// <summary>
        /// Information Title
        /// </summary>
        public string TitleInfo
        {
            get { return (string)GetValue(TitleInfoProperty); }
            private set { SetValue(TitleInfoProperty, value); }
        }
        /// <summary>
        /// Is Enabled Title
        /// </summary>
        public string TitleIsEnabled
        {
            get { return (string)GetValue(TitleIsEnabledProperty); }
            private set { SetValue(TitleIsEnabledProperty, value); }
        }

        /// <summary>
        /// Language
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get { return languagePack; }
            // Assigning a pack refreshes the titles at once. The combo box item texts pick up the
            // language only when OnApplyTemplate rebuilds the lists.
            set { languagePack = value; SetStrings(); }
        }

        /// <summary>
        /// Tag Changed Command
        /// </summary>
        public RelayCommand<CommandArgsOutputChannelTag> TagChangedCommand { get; set; }

        /// <summary>
        /// Bridge Changed Command
        /// </summary>
        public RelayCommand<CommandArgsOutputChannelBridge> BridgeChangedCommand { get; set; }
        /// <summary>
        /// Groups Changed Command
        /// </summary>
        public RelayCommand<CommandArgsGroupOutputChannels> GroupsChangedCommand { get; set; }
        /// <summary>
        /// Zones Changed Command
        /// </summary>
        public RelayCommand<CommandArgsZoneOutputChannels> ZonesChangedCommand { get; set; }
        /// <summary>
        /// IsEnabled Changed Command
        /// </summary>
        public RelayCommand<CommandArgsOutputChannelIsEnabled> IsEnabledChangedCommand { get; set; }
        /// <summary>
        /// Information Changed Command
        /// </summary>
        public RelayCommand<CommandArgsOutputChannelInfo> InfoChangedCommand { get; set; }

        /// <summary>
        /// Crossover Changed Command
        /// </summary>
        public RelayCommand<CommandArgsCrossover> CrossoverChangedCommand { get; set; }

        /// <summary>
        /// Data Changed EventHandler
        /// </summary>
        public event DataChangedEventHandler DataChanged;
        /// <summary>
        /// Is Name Changed
        /// </summary>
        public bool IsNameChanged { get; private set; }
        /// <summary>
        /// Is Zones Changed
        /// </summary>
        public bool IsZonesChanged { get; private set; }
        /// <summary>
        /// Is Groups Changed
        /// </summary>
        public bool IsGroupsChanged { get; private set; }
        /// <summary>
        /// Is Bridge Changed
        /// </summary>
        public bool IsBridgeChanged { get; private set; }
        /// <summary>
        /// Is Enable Changed
        /// </summary>
        public bool IsEnableChanged { get; private set; }
        /// <summary>
        /// Is Information Changed
        /// </summary>
        public bool IsInfoChanged { get; private set; }
        /// <summary>
        /// Unlike the public flags, these two are used only inside ApplyChanges. A model change can
        /// start the crossover step, and a crossover change raises its own DataChanged event.
        /// </summary>
        private bool IsLoudspeakerModelChanged { get; set; }
        private bool IsCrossoverChanged { get; set; }

        /// <summary>
        /// Points the default style key at this type, so WPF looks up the OutputSettingsPanel
        /// template in the theme resources instead of using the base class style.
        /// </summary>
        static OutputSettingsPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OutputSettingsPanel), new FrameworkPropertyMetadata(typeof(OutputSettingsPanel)));
        }

        /// <summary>
        /// Initializes a new instance of the OutputSettingsPanel class.
        /// </summary>
        public OutputSettingsPanel()
        {
        }

        /// <summary>
        /// Is invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate.
        /// In simplest terms, this means the method is called just before a UI element displays in an application.
        /// For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The base call must run first, since it applies the template whose named parts are
            // looked up below.
            base.OnApplyTemplate();

            // Typing in the name box sets its foreground back to the white theme brush. This
            // undoes the orange that the name selection handler applies.
            PART_OutputName = Template.FindName("PART_Name", this) as System.Windows.Controls.TextBox;
            if (PART_OutputName != null)
                PART_OutputName.TextChanged += OnTextBoxTextChanged;

            // The zone and group panels receive the radio buttons and check boxes that DrawControl
            // creates. The Border parts are the sections whose visibility SetLayout switches.
            PART_ContentPanelZones = Template.FindName("PART_ContentPanelZones", this) as StackPanel;
            PART_ContentPanelGroups = Template.FindName("PART_ContentPanelGroups", this) as StackPanel;
            PART_ContentPanelLinks = Template.FindName("PART_ContentPanelLinks", this) as System.Windows.Controls.Grid;
            PART_ZonesContent = Template.FindName("PART_ZonesContent", this) as Border;
            PART_LinksContent = Template.FindName("PART_LinksContent", this) as Border;
            PART_GroupsContent = Template.FindName("PART_GroupsContent", this) as Border;
            PART_LoudspeakerTypeContent = Template.FindName("PART_LoudspeakerTypeContent", this) as Border;
            PART_OutputChannelNameContent = Template.FindName("PART_OutputChannelNameContent", this) as Border;
            PART_LoudspeakerModelContent = Template.FindName("PART_LoudspeakerModelContent", this) as Border;
            PART_BridgeContent = Template.FindName("PART_BridgeContent", this) as Border;
            PART_IsEnabledContent = Template.FindName("PART_IsEnabledContent", this) as Border;

            // BridgeToggleButton is public, so outside code can read its state. Both Checked and
            // Unchecked only rerun SetLayout.
            BridgeToggleButton = Template.FindName("BridgeToggleButton", this) as ToggleButton;
            if (BridgeToggleButton != null)
            {
                BridgeToggleButton.Checked += OnBridgeToggleButtonCheckedUnchecked;
                BridgeToggleButton.Unchecked += OnBridgeToggleButtonCheckedUnchecked;
            }
            // Handlers are attached to the name and model combo boxes here. The Initialize methods
            // detach and reattach them around their own programmatic changes.
            PART_LoudspeakerType = Template.FindName("PART_LoudspeakerType", this) as System.Windows.Controls.ComboBox;
            PART_OutputChannelName = Template.FindName("PART_OutputChannelName", this) as System.Windows.Controls.ComboBox;
            if (PART_OutputChannelName != null)
                PART_OutputChannelName.SelectionChanged += PART_OutputChannelName_SelectionChanged;
            PART_LoudspeakerModel = Template.FindName("PART_LoudspeakerModel", this) as System.Windows.Controls.ComboBox;
            if (PART_LoudspeakerModel != null)
                PART_LoudspeakerModel.SelectionChanged += PART_LoudspeakerModel_SelectionChanged;

            // The name box starts read-only when the enable toggle is unchecked and editable
            // otherwise. SetLayout keeps it in step later.
            PART_IsEnabledToggleButton = Template.FindName("PART_IsEnabledToggleButton", this) as ToggleButton;
            if (PART_IsEnabledToggleButton != null)
            {
                PART_IsEnabledToggleButton.Checked += OnIsEnabledToggleButtonCheckedUnchecked;
                PART_IsEnabledToggleButton.Unchecked += OnIsEnabledToggleButtonCheckedUnchecked;
                if (PART_IsEnabledToggleButton.IsChecked == false)
                    PART_OutputName.IsReadOnly = true;
                else
                    PART_OutputName.IsReadOnly = false;
            }

            PART_InfoContent = Template.FindName("PART_InfoContent", this) as Border;
            PART_InfoText = Template.FindName("PART_InfoText", this) as TextBlock;

            // Loads the drawing resources from a theme dictionary inside the executing assembly.
            // This must happen before InitializeLoudspeakerTypesCollection, whose items read their
            // brushes from it.
            drawingsResourceDictionary = new System.Windows.ResourceDictionary() { Source = new Uri("/" + System.Reflection.Assembly.GetExecutingAssembly().GetName()?.ToString()
                + ";component/Themes/QualeniaSoundSystem.xaml", UriKind.RelativeOrAbsolute) 
            };

            // The order matters. The name list sets ChannelName and prevOutputChannelName, and
            // InitializeLoudspeakerModelCollection then filters the models by that ChannelName.
            InitializeOutputChannelNameCollection();
            InitializeLoudspeakerTypesCollection();
            InitializeLoudspeakerModelCollection();

            // The final draw runs once every part is known. It fills the zone and group controls
            // and applies the visibility rules.
            DrawControl();
        }

        /// <summary>
        /// ApplyChanges
        /// </summary>
        public override void ApplyChanges()
        {
            // Returns when no channel is set. Otherwise each section compares a control or working
            // value with its snapshot and writes the change into the shared model. It then runs
            // the matching command when the command is set and CanExecute(null) allows it, and
            // pauses the calling thread for MainWindow.WAIT_DELAY_COMMAND_INMS after each
            // execution. IsGroupsChanged is cleared only when the position name changed; each
            // other flag is cleared at the start of its section.
            if (OutputChannel == null)
                return;

            //Check name changed
            IsNameChanged = false;
            // Compares the model tag with the text box as plain strings. The tag is written before
            // the message is built, so Key, TagLength and Tag are all read from the updated model.
            if (OutputChannel.Tag != PART_OutputName.Text)
            {
                OutputChannel.Tag = PART_OutputName.Text;
                //Check Command
                if (TagChangedCommand != null)
                {
                    CommandArgsOutputChannelTag msg = new CommandArgsOutputChannelTag()
                    {
                        OutputChannelRef = OutputChannel.Key,
                        TagLength = OutputChannel.TagLength,
                        Tag = OutputChannel.Tag
                    };
                    if (TagChangedCommand.CanExecute(null))
                    {
                        TagChangedCommand.Execute(msg);
                        // This pause follows every executed command in the method, spacing
                        // consecutive commands by the same delay.
                        System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    }
                }
                IsNameChanged = true;
            }

            //Check zone changed
            int prevZoneRef = 0;
            // prevZoneRef and currZoneRef keep the Key of the zone the channel left and the zone
            // it joined. Both stay 0 when no zone matched. bridgeOutputChannel remembers the
            // partner removed along with the channel so it can follow the channel into the new
            // zone.
            int currZoneRef = 0;
            COutputChannel bridgeOutputChannel = null;
            // Holds each zone touched by the move, without duplicates. One zone command is sent
            // per entry.
            List<CZone> changedZones = new List<CZone>();
            // uncheck current zone
            for (int indexZone = 0; indexZone < Zones.Length; indexZone++)
            {
                // Removes this channel's key from every zone that lists it. When the channel has a
                // bridge partner and the bridge is on, in the model or in the toggle, the
                // partner's key is removed from the same zone. The break after a match ends the
                // search in that zone at its first occurrence.
                for (int indexOutputChannelRef = 0; indexOutputChannelRef < Zones[indexZone].ZoneOutputChannelRefs.Count; indexOutputChannelRef++)
                {
                    if (Zones[indexZone].ZoneOutputChannelRefs[indexOutputChannelRef] == OutputChannel.Key)
                    {
                        Zones[indexZone].ZoneOutputChannelRefs.RemoveAt(indexOutputChannelRef);
                        if (OutputChannel.BridgeConfiguration != 0)
                        {
                            if (OutputChannel.Bridge != 0 || BridgeToggleButton.IsChecked == true)
                                for (int indexOutputChannelRef1 = 0; indexOutputChannelRef1 < Zones[indexZone].ZoneOutputChannelRefs.Count; indexOutputChannelRef1++)
                                {
                                    if (Zones[indexZone].ZoneOutputChannelRefs[indexOutputChannelRef1] == OutputChannel.BridgeConfiguration)
                                    {
                                        // Looks the partner up by key in OutputChannels. First
                                        // needs a match, and the found channel's key is added to
                                        // the chosen zone below.
                                        bridgeOutputChannel = OutputChannels.First(x => x.Key == Zones[indexZone].ZoneOutputChannelRefs[indexOutputChannelRef1]);
                                        Zones[indexZone].ZoneOutputChannelRefs.RemoveAt(indexOutputChannelRef1);
                                        break;
                                    }
                                }
                        }
                        prevZoneRef = Zones[indexZone].Key;
                        if (!changedZones.Contains(Zones[indexZone]))
                            changedZones.Add(Zones[indexZone]);
                        indexOutputChannelRef--;
                        break;
                    }
                }
            }
            // check zone selected
            foreach (object item in PART_ContentPanelZones.Children)
            {
                // Each radio button's Tag is the zone's index in Zones, set in DrawControl, not
                // the zone Key. The loop stops at the first checked button.
                RadioButton control = item as RadioButton;
                if (control != null)
                {
                    if (control.IsChecked == true)
                    {
                        int key = (int)control.Tag;
                        // Adds the channel, and its bridge partner under the same bridge condition
                        // as the removal above, so a bridged pair moves between zones together.
                        Zones[key].ZoneOutputChannelRefs.Add(OutputChannel.Key);
                        if (OutputChannel.BridgeConfiguration != 0)
                        {
                            if (OutputChannel.Bridge != 0 || BridgeToggleButton.IsChecked == true)
                                Zones[key].ZoneOutputChannelRefs.Add(bridgeOutputChannel.Key);
                        }
                        // When the chosen zone was also the one the channel left, it is already in
                        // changedZones and is not added twice.
                        currZoneRef = Zones[key].Key;
                        // Check wether bridged channels ware added
                        if (changedZones.Contains(Zones[key]))
                            break;
                        changedZones.Add(Zones[key]);
                        break;
                    }
                }
            }

            // Sorting keeps every zone's reference list ascending, so removing the channel and
            // adding it back to the same zone gives an identical list.
            for (int currz = 0; currz < Zones.Length; currz++)
                Zones[currz].ZoneOutputChannelRefs.Sort();

            IsZonesChanged = false;
            // Zone commands are sent only when the channel ends up in a different zone from the
            // one it left. For example, moving from the zone with Key 1 to the zone with Key 2
            // puts both zones in changedZones and sends two commands, each carrying its zone's
            // full sorted list. Choosing the same zone again sends none.
            if (prevZoneRef != currZoneRef && changedZones.Count > 0)
            {
                if (ZonesChangedCommand != null)
                {
                    foreach (var item in changedZones)
                    {
                        CommandArgsZoneOutputChannels msg = new CommandArgsZoneOutputChannels()
                        {
                            ZoneRef = item.Key,
                            OutputChannelsRefs = item.ZoneOutputChannelRefs
                        };
                        if (ZonesChangedCommand.CanExecute(null))
                        {
                            ZonesChangedCommand.Execute(msg);
                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                        }
                    }
                }
                IsZonesChanged = true;
            }

            //Check Groups Changed
            if (prevOutputChannelName != ChannelName)
            {
                // Set output channel groups
                COutputChannelExtension.SetOutputChannelGroupsLoudTypeFromName(
                    (COutputChannel)OutputChannel, (OutputChannelName)ChannelName,
                    Groups);
                // SetOutputChannelGroupsLoudTypeFromName has just edited Groups in place for the
                // new position name. Every group whose reference list differs element by element
                // from its snapshot gets its own command with the full list.
                List<CGroup> changedGroups = new List<CGroup>();
                for (int ig = 0; ig < Groups.Length; ig++)
                {
                    if (!prevGroups[ig].GroupOutputChannelRefs.SequenceEqual(
                        Groups[ig].GroupOutputChannelRefs))
                        changedGroups.Add(Groups[ig]);
                }

                IsGroupsChanged = false;
                if (changedGroups.Count > 0)
                {
                    if (GroupsChangedCommand != null)
                    {
                        foreach (var item in changedGroups)
                        {
                            CommandArgsGroupOutputChannels msg = new CommandArgsGroupOutputChannels()
                            {
                                GroupRef = item.Key,
                                OutputChannelsIndexes = item.GroupOutputChannelRefs
                            };
                            if (GroupsChangedCommand.CanExecute(null))
                            {
                                GroupsChangedCommand.Execute(msg);
                                System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                            }
                        }
                    }
                    IsGroupsChanged = true;
                }
            }
            // Check Loudspeaker Model Changed
            IsLoudspeakerModelChanged = false;
            // The model is written only while the model section is active, a model is selected,
            // and its Id differs from the initial one. A null prevLoudspeakerModel makes ?.Id
            // null, which counts as different unless the new Id is also null.
            if (showLoudspeakerModelControl && LoudspeakerModel != null &&
                prevLoudspeakerModel?.Id != LoudspeakerModel.Id)
            {
                COutputChannelExtension.SetOutputLoudspeakerModel(
                    (COutputChannel)OutputChannel, LoudspeakerModel.Id);
                IsLoudspeakerModelChanged = true;
            }

            //Check information changed
            IsInfoChanged = false;
            // Compares against the clone from OnOutputChannelChanged. The count check settles most
            // differences before the element-wise SequenceEqual runs.
            if (prevOutputChannel.Info.Count != OutputChannel.Info.Count
                || !prevOutputChannel.Info.SequenceEqual(OutputChannel.Info))
            {
                if (InfoChangedCommand != null)
                {
                    CommandArgsOutputChannelInfo msg = new CommandArgsOutputChannelInfo()
                    {
                        OutputChannelRef = OutputChannel.Key,
                        Info = OutputChannel.Info
                    };
                    if (InfoChangedCommand.CanExecute(null))
                    {
                        InfoChangedCommand.Execute(msg);
                        System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    }
                }
                IsInfoChanged = true;
            }

            //Check bridge changed
            IsBridgeChanged = false;
            // Bridge 0 and 1 are the two states tested here. For example, checking the toggle
            // while Bridge is 0 sets this channel to 1 and the channel with Key
            // BridgeConfiguration to 2, and unchecking sets both back to 0. Any other Bridge value
            // matches neither test and is left alone. Only this channel's bridge command is sent.
            if ((OutputChannel.Bridge == 0 && BridgeToggleButton.IsChecked == true)
                || (OutputChannel.Bridge == 1 && BridgeToggleButton.IsChecked == false))
            {
                OutputChannel.Bridge = BridgeToggleButton.IsChecked == true ? (byte)1 : (byte)0;
                OutputChannels.First(o => o.Key == OutputChannel.BridgeConfiguration).Bridge = BridgeToggleButton.IsChecked == true ? (byte)2 : (byte)0;
                if (BridgeChangedCommand != null)
                {
                    CommandArgsOutputChannelBridge msg = new CommandArgsOutputChannelBridge()
                    {
                        OutputChannelRef = OutputChannel.Key,
                        Bridge = OutputChannel.Bridge
                    };
                    if (BridgeChangedCommand.CanExecute(null))
                    {
                        BridgeChangedCommand.Execute(msg);
                        System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    }
                }
                IsBridgeChanged = true;
            }

            //Check enable changed
            IsEnableChanged = false;
            // Any nonzero IsEnabled counts as enabled. When the toggle disagrees with the model,
            // the value is written as exactly 1 or 0.
            if ((OutputChannel.IsEnabled == 0 && PART_IsEnabledToggleButton.IsChecked == true)
                || (OutputChannel.IsEnabled != 0 && PART_IsEnabledToggleButton.IsChecked == false))
            {
                OutputChannel.IsEnabled = PART_IsEnabledToggleButton.IsChecked == true ? (byte)1 : (byte)0;
                if (IsEnabledChangedCommand != null)
                {
                    CommandArgsOutputChannelIsEnabled msg = new CommandArgsOutputChannelIsEnabled()
                    {
                        OutputChannelRef = OutputChannel.Key,
                        IsEnabled = OutputChannel.IsEnabled
                    };
                    if (IsEnabledChangedCommand.CanExecute(null))
                    {
                        IsEnabledChangedCommand.Execute(msg);
                        System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                    }
                }
                IsEnableChanged = true;
            }

            // Check wether the crossover settings need to be changed
            IsCrossoverChanged = false;
            // Crossover defaults are offered only when the model or the position name changed, a
            // memory is selected, memories are known and the enable toggle is checked.
            if ((IsLoudspeakerModelChanged || prevOutputChannelName != ChannelName)
                && CurrentMemory > 0
                && Memories != null
                && PART_IsEnabledToggleButton.IsChecked == true)
            {
                // Reads the suggested lower and upper crossover frequencies with arguments 0 and
                // false. If both come back negative, the step ends without a dialog.
                COutputChannelExtension.GetOutputChannelCrossoverFrequencies(
                    (COutputChannel)OutputChannel, 0, false, out float lowerFc, out float upperFc);
                if (lowerFc >= 0 || upperFc >= 0)
                { 
                    COutputChannelExtension.GetInfoOutputChannelCutFrequency(
                        (COutputChannel)OutputChannel, out float minFc, out float maxFc);
                    // Switches both the WinForms and the WPF cursor to an arrow for the dialog.
                    // They are set back to the wait cursor right after it closes.
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                    Mouse.OverrideCursor = Cursors.Arrow;
                    string[] buttonNames = { 
                        Culture.CultureManager.GetString(LanguagePack, "10.0.1.7"), 
                        Culture.CultureManager.GetString(LanguagePack, "10.0.1.8"),
                        Culture.CultureManager.GetString(LanguagePack, "10.0.1.9")
                    };
                    // Shows a three-button dialog owned by Owner. Custom1 applies the defaults to
                    // the current memory, and Custom2 also copies them to the other memories. Any
                    // other result skips the rest of the crossover step.
                    DialogBase.DialogBaseResult result = DialogMessageBox.Show(
                        Culture.CultureManager.GetString(LanguagePack, "10.0.1.6"),
                        Culture.CultureManager.GetString(LanguagePack, "10.0.1"),
                        buttonNames, DialogBase.DialogBaseButtonsPosition.Center, Owner);
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    Mouse.OverrideCursor = Cursors.Wait;
                    if (result == DialogBase.DialogBaseResult.Custom1 
                        || result == DialogBase.DialogBaseResult.Custom2)
                    { 
                        // Edits the current cell and returns whether the defaults could be set.
                        // The step still goes on when ChannelName is 0 even if this returns false.
                        // For example, memory 1 and channel key 4 edit Crossovers[0, 3].
                        if (COutputChannelExtension.SetCrossoverDefaultFromFrequencies(
                            Crossovers[CurrentMemory - 1, OutputChannel.Key - 1],
                            lowerFc, upperFc, minFc, maxFc) || ChannelName == 0)
                        {
                            // When the name has just been changed to 0, the type becomes Flat if
                            // TypeMaskCollection allows it and otherwise the first allowed type.
                            // The name becomes None if NameMaskCollection allows it and otherwise
                            // the first allowed name.
                            if (prevOutputChannelName != ChannelName && ChannelName == 0)
                            { 
                                Crossovers[CurrentMemory - 1, OutputChannel.Key - 1].Type = Crossovers[CurrentMemory - 1, OutputChannel.Key - 1].TypeMaskCollection.Contains((byte)CCrossover.CrossoverTypes.Flat)
                                    ? (byte)CCrossover.CrossoverTypes.Flat : Crossovers[CurrentMemory - 1, OutputChannel.Key - 1].TypeMaskCollection[0];
                                Crossovers[CurrentMemory - 1, OutputChannel.Key - 1].Name = Crossovers[CurrentMemory - 1, OutputChannel.Key - 1].NameMaskCollection.Contains((byte)CCrossover.CrossoverNames.None)
                                    ? (byte)CCrossover.CrossoverNames.None : Crossovers[CurrentMemory - 1, OutputChannel.Key - 1].NameMaskCollection[0];
                            }
                            IsCrossoverChanged = true;
                            // Synthesis and then EvaluateFrequencyResponse recompute the cell from
                            // its new settings. Each copied memory below repeats both calls.
                            Crossovers[
                                CurrentMemory - 1, 
                                    OutputChannel.Key - 1].Synthesis();
                            Crossovers[
                                CurrentMemory - 1, 
                                    OutputChannel.Key - 1].EvaluateFrequencyResponse();

                            // copy to other memories
                            if (result == DialogBase.DialogBaseResult.Custom2)
                            {
                                // With Custom2, the current cell is copied into every other memory
                                // whose IsEnabled is neither MEMORY_ALWAYS_DISABLED nor
                                // MEMORY_DISABLED.
                                for (int indexMemory = 0;
                                    indexMemory < Memories.Length;
                                    indexMemory++)
                                {
                                    if (indexMemory != CurrentMemory - 1
                                        && Memories[indexMemory].IsEnabled != CMemory.MEMORY_ALWAYS_DISABLED
                                        && Memories[indexMemory].IsEnabled != CMemory.MEMORY_DISABLED)
                                    { 
                                        Crossovers[CurrentMemory - 1, OutputChannel.Key - 1].CopyTo(
                                            Crossovers[indexMemory, OutputChannel.Key - 1]);
                                        Crossovers[
                                            indexMemory,
                                                OutputChannel.Key - 1].Synthesis();
                                        Crossovers[
                                            indexMemory,
                                                OutputChannel.Key - 1].EvaluateFrequencyResponse();
                                    }
                                }
                            }

                            // Sends a crossover command for the current memory. With Custom2 it
                            // sends one for every memory index, in index order.
                            for (int indexMemory = 0;
                                    indexMemory < Memories.Length;
                                    indexMemory++)
                            {
                                if (indexMemory == CurrentMemory - 1
                                    || result == DialogBase.DialogBaseResult.Custom2)
                                {
                                    //Check Command
                                    if (CrossoverChangedCommand != null)
                                    {
                                        // The message carries every crossover field of the cell,
                                        // so the receiver gets the full state rather than only the
                                        // changed parts.
                                        CommandArgsCrossover msg = new CommandArgsCrossover()
                                        {
                                            MemoryRef = Crossovers[indexMemory, OutputChannel.Key - 1].MemoryRef,
                                            OutputChannelRef = Crossovers[indexMemory, OutputChannel.Key - 1].OutputChannelRef,
                                            Type = Crossovers[indexMemory, OutputChannel.Key - 1].Type,
                                            Name = Crossovers[indexMemory, OutputChannel.Key - 1].Name,
                                            HighPassOrder = Crossovers[indexMemory, OutputChannel.Key - 1].HighPassOrder,
                                            HighPassFrequency = Crossovers[indexMemory, OutputChannel.Key - 1].HighPassFrequency,
                                            LowPassOrder = Crossovers[indexMemory, OutputChannel.Key - 1].LowPassOrder,
                                            LowPassFrequency = Crossovers[indexMemory, OutputChannel.Key - 1].LowPassFrequency,
                                            InvertPhase = Crossovers[indexMemory, OutputChannel.Key - 1].InvertPhase,
                                            HighPassSections = Crossovers[indexMemory, OutputChannel.Key - 1].HighPassSections,
                                            LowPassSections = Crossovers[indexMemory, OutputChannel.Key - 1].LowPassSections
                                        };
                                        if (CrossoverChangedCommand.CanExecute(null))
                                        {
                                            CrossoverChangedCommand.Execute(msg);
                                            System.Threading.Thread.Sleep((int)MainWindow.WAIT_DELAY_COMMAND_INMS);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When the defaults could not be set and the name is not 0, an OK-only
                            // message owned by this control's window is shown instead. The wait
                            // cursor is restored after it.
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                            Mouse.OverrideCursor = Cursors.Arrow;
                            DialogMessageBox.Show(
                                Culture.CultureManager.GetString(LanguagePack, "10.0.1.10"),
                                Culture.CultureManager.GetString(LanguagePack, "10.0.1"),
                                Culture.CultureManager.GetButtonsString(LanguagePack),
                                DialogBase.DialogBaseVisibleButtons.Ok,
                                DialogBase.DialogBaseButtonsPosition.Center,
                                System.Windows.Window.GetWindow(this));

                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                            Mouse.OverrideCursor = Cursors.Wait;
                        }
                    }
                }
            }

            //Send data changed (backward compatibility)
            if (OutputChannel is COutputChannel)
            {
                // A single channel event covers tag, bridge, enable and info changes, with the
                // clone as old value. A model change or a position name change alone does not
                // raise it.
                if (IsNameChanged || IsBridgeChanged || IsEnableChanged || IsInfoChanged)
                    DataChanged?.Invoke(this, new DataChangedEventArgs(prevOutputChannel, OutputChannel as COutputChannel));
            }
            if (IsZonesChanged)
            {
                // When the zones changed, an event is raised for every zone, changed or not,
                // pairing each snapshot with the live zone at the same index.
                for (int i = 0; i < Zones.Length; i++)
                {
                    DataChanged?.Invoke(this, new DataChangedEventArgs(prevZones[i], Zones[i]));
                }
            }
            if (IsGroupsChanged)
            {
                // Groups follow the same pattern as zones: one event per group, pairing
                // prevGroups[i] with Groups[i].
                for (int i = 0; i < Groups.Length; i++)
                {
                    DataChanged?.Invoke(this, new DataChangedEventArgs(prevGroups[i], Groups[i]));
                }
            }
            if (IsCrossoverChanged)
            {
                // Uses the snapshot from OnCrossoverChanged as old value and the current memory's
                // live cell as new value.
                DataChanged?.Invoke(this, new DataChangedEventArgs(prevCrossover, 
                    Crossovers[CurrentMemory - 1, OutputChannel.Key - 1]));
            }
        }

        private void SetStrings()
        {
            // Without a language pack the titles keep whatever values they had.
            if (LanguagePack == null)
                return;

            TitleName = CultureManager.GetString(LanguagePack, "10.2.1");
            TitleZones = CultureManager.GetString(LanguagePack, "10.2.2");
            TitleGroups = CultureManager.GetString(LanguagePack, "10.2.3");
            TitleLinks = CultureManager.GetString(LanguagePack, "10.2.4");
            TitleBridge = CultureManager.GetString(LanguagePack, "10.2.5");
            TitleIsEnabled = CultureManager.GetString(LanguagePack, "10.2.6");
            TitleLoudspeakerType = CultureManager.GetString(LanguagePack, "10.2.7");
            TitleOutputChannelName = CultureManager.GetString(LanguagePack, "10.3");
            TitleLoudspeakerModel = CultureManager.GetString(LanguagePack, "10.2.8");
            TitleInfo = CultureManager.GetString(LanguagePack, "10.2.9");
        }

        /// <summary>
        /// Recomputes section visibility from the two toggles and the data. The enable section is
        /// hidden while the bridge toggle is checked, so the enable state cannot be changed on a
        /// bridged channel.
        /// </summary>
        private void SetLayout()
        { 
            if (PART_IsEnabledContent != null)
                PART_IsEnabledContent.Visibility = BridgeToggleButton.IsChecked == true ? Visibility.Hidden : Visibility.Visible;

            if (PART_ZonesContent != null)
            {
                // The zones section first follows the enable toggle. When Zones is set, the line
                // below overrides this, and visibility then depends only on there being more than
                // one zone.
                PART_ZonesContent.Visibility = PART_IsEnabledToggleButton.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                if (Zones != null)
                    PART_ZonesContent.Visibility = Zones.Length <= 1 ? Visibility.Collapsed : Visibility.Visible;
            }
            if (PART_GroupsContent != null)
                PART_GroupsContent.Visibility = PART_IsEnabledToggleButton.IsChecked == true ? Visibility.Collapsed : Visibility.Collapsed;
            if (PART_LinksContent != null)
                PART_LinksContent.Visibility = PART_IsEnabledToggleButton.IsChecked == true ? Visibility.Collapsed : Visibility.Collapsed;
            if (PART_LoudspeakerTypeContent != null)
                PART_LoudspeakerTypeContent.Visibility = PART_IsEnabledToggleButton.IsChecked == true ? Visibility.Collapsed : Visibility.Collapsed;
            if (PART_OutputChannelNameContent != null)
                PART_OutputChannelNameContent.Visibility = PART_IsEnabledToggleButton.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            // The model section is touched only when the model control is active. Otherwise it
            // keeps the visibility set by InitializeLoudspeakerModelCollection.
            if (PART_LoudspeakerModelContent != null && showLoudspeakerModelControl)
                PART_LoudspeakerModelContent.Visibility = PART_IsEnabledToggleButton.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            // The info section shows only for an enabled channel whose ReadChannelInfo text is
            // non-empty.
            if (PART_InfoContent != null)
                PART_InfoContent.Visibility = PART_IsEnabledToggleButton.IsChecked == true && PART_InfoText.Text != string.Empty
                    ? Visibility.Visible : Visibility.Collapsed;

            // The name box is read-only when the toggle is unchecked and editable when it is
            // checked. A null IsChecked leaves the read-only state as it was.
            if (PART_IsEnabledToggleButton != null)
            {
                if (PART_IsEnabledToggleButton.IsChecked == true)
                    PART_OutputName.IsReadOnly = false;
                else if (PART_IsEnabledToggleButton.IsChecked == false)
                    PART_OutputName.IsReadOnly = true;
            }

            if (PART_BridgeContent != null)
            {
                // The bridge section is hidden when there is no partner, the channel is disabled,
                // or the partner, read from index BridgeConfiguration - 1, is disabled. Otherwise
                // the first zone holding this channel decides: the section is visible only if that
                // zone also holds the partner's key. If no zone holds the channel, the visibility
                // is left as it was.
                if (OutputChannel.BridgeConfiguration == 0 ||
                    PART_IsEnabledToggleButton.IsChecked == false ||
                    OutputChannels[OutputChannel.BridgeConfiguration - 1].IsEnabled == COutputChannel.OUTPUTCHANNEL_DISABLED)
                    PART_BridgeContent.Visibility = Visibility.Hidden;
                else
                {
                    foreach (CZone item in Zones)
                    {
                        if (item.ZoneOutputChannelRefs.Contains(OutputChannel.Key))
                        {
                            if (item.ZoneOutputChannelRefs.Contains(OutputChannels[OutputChannel.BridgeConfiguration - 1].Key))
                                PART_BridgeContent.Visibility = Visibility.Visible;
                            else
                                PART_BridgeContent.Visibility = Visibility.Hidden;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the zone radio buttons and group check boxes from scratch on every call, then
        /// refreshes the info text and the layout.
        /// </summary>
        private void DrawControl()
        {
            RadioButton currRB = null;
            if (PART_ContentPanelZones != null)
            {
                PART_ContentPanelZones.Children.Clear();
                if (Zones != null
                    && OutputChannel != null)
                {
                    // One radio button per zone, with Tag set to the zone's index. ApplyChanges
                    // and OnSelectedZoneChanged use that index into Zones and tmpZones.
                    for (int index = 0; index < Zones.Length; index++)
                    {
                        RadioButton zoneControlItem = new RadioButton()
                        {
                            Tag = index,
                            Content = new TextBlock()
                            {
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                                Text = Zones[index].Tag
                            },
                            Margin = new Thickness(4),
                            FontFamily = FontFamily,
                            FontSize = FontSize,
                            Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground")
                        };
                        // Remembers the zone that lists this channel. If several zones list it,
                        // the last one wins.
                        if (Zones[index].ZoneOutputChannelRefs.IndexOf(OutputChannel.Key) > -1)
                            currRB = zoneControlItem;
                        // The Checked handler is attached before any button is checked, so
                        // checking currRB below also runs OnSelectedZoneChanged.
                        zoneControlItem.Checked += OnSelectedZoneChanged;
                        PART_ContentPanelZones.Children.Add(zoneControlItem);
                    }
                }
            }
            if (PART_ContentPanelGroups != null)
            {
                PART_ContentPanelGroups.Children.Clear();
                if (Groups != null
                    && OutputChannel != null)
                {
                    for (int index = 0; index < Groups.Length; index++)
                    {
                        CheckBox groupControlItem = new CheckBox()
                        {
                            Tag = index,
                            Content = new TextBlock()
                            {
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                                Text = Groups[index].Tag
                            },
                            Margin = new Thickness(4),
                            FontFamily = FontFamily,
                            FontSize = FontSize,
                            Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground")
                        };
                        // Groups whose reference list contains the channel key are shown checked.
                        if (Groups[index].GroupOutputChannelRefs.IndexOf(OutputChannel.Key) > -1)
                            groupControlItem.IsChecked = true;
                        PART_ContentPanelGroups.Children.Add(groupControlItem);
                    }
                }
            }
            // Checking only after all buttons exist lets OnSelectedZoneChanged update tmpZones and
            // the window height for the current zone. The panel gets its zone buttons before the
            // handler runs.
            if (currRB != null)
                currRB.IsChecked = true;

            if (PART_InfoText != null)
            {
                // Recomputes the info text on each draw, since it depends on the channel's type
                // and cut frequencies.
                PART_InfoText.Text = ReadChannelInfo();
            }

            // SetLayout runs last so it sees the new info text and the rebuilt zone buttons.
            SetLayout();
        }

        /// <summary>
        /// Moves this channel's key into the chosen zone in tmpZones only. Zones itself changes in
        /// ApplyChanges, which reads the radio buttons directly.
        /// </summary>
        private void OnSelectedZoneChanged(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            indexCurrZone = (int)rb.Tag;
            // uncheck previous selections
            foreach (var item in tmpZones)
                for (int i = 0; i < item.ZoneOutputChannelRefs.Count; i++)
                {
                    // When a key is removed, i-- keeps the index on the element that shifted into
                    // the freed slot, so every copy of the key is removed.
                    if (item.ZoneOutputChannelRefs[i] == OutputChannel.Key)
                    {
                        item.ZoneOutputChannelRefs.RemoveAt(i);
                        i--;
                    }
                }
            // set current
            tmpZones[indexCurrZone].ZoneOutputChannelRefs.Add(OutputChannel.Key);
            // Relayout so the bridge section reflects the new selection.
            SetLayout();
            // adjust window size
            double height = 400 + tmpZones[indexCurrZone].ZoneOutputChannelRefs.Count * 30;
            // Sets the height to 400 plus 30 for each channel in the chosen zone, capped at 800.
            // For example, 5 channels give 550, and 14 give 820, which is clipped to 800. The
            // window hosting this control is resized.
            if (height > 800) height = 800;
            System.Windows.Window.GetWindow(this).Height = height;
        }

        /// <summary>
        /// Builds up to two lines: the channel type name, unless it is Unknown or not a defined
        /// value, and one cut-frequency line. It returns an empty string when there is no channel.
        /// </summary>
        private string ReadChannelInfo()
        {
            string info = string.Empty;

            if (OutputChannel != null)
            {
                OutputChannelType type = ((COutputChannel)OutputChannel).GetOutputChannelType();
                // Only defined enum values are named. An undefined type leaves info empty, and the
                // type line is skipped.
                if (Enum.IsDefined(typeof(OutputChannelType), type))
                {
                    info = Enum.GetName(typeof(OutputChannelType), type);
                    if (info == OutputChannelType.Unknown.ToString())
                        info = string.Empty;
                }

                // Adds the localized label in front of the type name only when a name was found.
                if (info != string.Empty)
                    info = CultureManager.GetString(LanguagePack, "10.2.10") + ": " + info;

                COutputChannelExtension.GetInfoOutputChannelCutFrequency(
                        (COutputChannel)OutputChannel, out float minFc, out float maxFc);
                // A cut line is added only when minFc is above 0 or maxFc is below half the
                // sampling rate. For example, with 48000 Hz the limit is 24000. minFc 0 and maxFc
                // 300 take the first branch and show 300 Hz. minFc 80 and maxFc 300 take the third
                // branch, listing 300 Hz and then 80 Hz.
                if (minFc > 0 || maxFc < DataModels.CDevice.GetSamplingFrequencyHz(SamplingFrequency) / 2f)
                {
                    if (minFc <= 0 && maxFc > 0)
                    {
                        if (info != string.Empty)
                            info += "\n";
                        info += CultureManager.GetString(LanguagePack, "10.2.11") + ": " + maxFc.ToString() + " Hz";
                    }
                    else if (minFc > 0 && maxFc <= 0)
                    {
                        // The high-pass-only case has a positive minFc and no positive maxFc, and
                        // shows the minimum frequency alone.
                        if (info != string.Empty)
                            info += "\n";
                        info += CultureManager.GetString(LanguagePack, "10.2.12") + ": " + minFc.ToString() + " Hz";
                    }
                    else if (minFc > 0 && maxFc > 0)
                    {
                        if (info != string.Empty)
                            info += "\n";
                        info += CultureManager.GetString(LanguagePack, "10.2.13") + ": " + maxFc.ToString() + " Hz, " + minFc.ToString() + " Hz";
                    }
                }
            }
            return info;
        }

        private void PART_OutputChannelName_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Reacts to a new position name. It selects the matching loudspeaker type item,
            // refilters the model list and recolours the name box.
            if (sender is System.Windows.Controls.ComboBox)
            {
                var control = (System.Windows.Controls.ComboBox)sender;

                // Set Loudspeaker type
                OutputLoudspeakerType loudType =
                    COutputChannelExtension.GetOutputLoudspeakerTypeFromName((OutputChannelName)control.SelectedValue);
                // The type item is chosen only while the type section is visible and its list
                // exists. The item whose ItemValue equals the type mapped from the name is
                // selected.
                if (PART_LoudspeakerTypeContent != null
                    && PART_LoudspeakerTypeContent.Visibility == Visibility.Visible
                    && PART_LoudspeakerType != null
                    && LoudspeakerTypesCollection != null)
                {
                    foreach (LoudspeakerTypeItem item in LoudspeakerTypesCollection)
                    {
                        if (item.ItemValue == (byte)loudType)
                        {
                            PART_LoudspeakerType.SelectedItem = item;
                            break;
                        }
                    }
                }

                // Set Loudspeaker Model
                if (PART_LoudspeakerModelContent != null &&
                    PART_LoudspeakerModel != null && showLoudspeakerModelControl)
                {
                    GetFilteredLoudspeakerModelCollection((OutputChannelName)control.SelectedValue);
                    if (FilteredLoudspeakerModelCollection != null)
                    {
                        // Resets the model to the catalogue entry whose Id is UNKNOWN_MODEL_ID.
                        // First requires such an entry in the filtered list.
                        LoudspeakerModel = FilteredLoudspeakerModelCollection.First(o => o.Id == CataloguesHelper.UNKNOWN_MODEL_ID);
                    }
                    else
                        PART_LoudspeakerModel.SelectedValue = string.Empty;
                }

                // Change output name
                if (PART_OutputName != null)
                    PART_OutputName.Foreground = Brushes.Orange;
            }
        }

        private void PART_LoudspeakerModel_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Takes the selection only when exactly one item was added. A pure deselection leaves
            // LoudspeakerModel unchanged.
            if (sender is System.Windows.Controls.ComboBox)
            {
                var control = (System.Windows.Controls.ComboBox)sender;

                if (e.AddedItems.Count == 1)
                { 
                    LoudspeakerModel = (LoudspeakerModel)control.SelectedItem;
                }
            }
        }

        #region Data
        /// <summary>
        /// Helper class ComboboxItem
        /// </summary>
        public class ValueItem
        {
            /// <summary>
            /// Value Property
            /// </summary>
            public byte Value { get; private set; }
            /// <summary>
            /// Name Property
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// Initializes a new instance of the ValueItem class.
            /// </summary>
            /// <param name="value"></param>
            /// <param name="name"></param>
            public ValueItem(byte value, string name)
            {
                // Value holds an OutputChannelName cast to byte, and Name holds the localized
                // display text. Both are fixed after construction.
                Value = value;
                Name = name;
            }
        }
        /// <summary>
        /// Helper class LoudspeakerTypeItem
        /// </summary>
        public class LoudspeakerTypeItem : INotifyPropertyChanged
        {
            /// <summary>
            /// Value Property
            /// </summary>
            public byte ItemValue { get; set; }
            /// <summary>
            /// Display Property
            /// </summary>
            public DrawingBrush ItemDisplay { get; set; }
            /// <summary>
            /// Size Property
            /// </summary>
            public double ItemSize { get; set; }
            /// <summary>
            /// Toroltip Text Property
            /// </summary>
            public string ToolTipText
            {
                get { return toolTipText; }
                // The setter goes through SetField, so PropertyChanged fires only when the tooltip
                // text actually changes.
                set { SetField(ref toolTipText, value); }
            }
            private string toolTipText = "";

            /// <summary>
            /// Initializes a new instance of the LoudspeakerTypeItem class.
            /// </summary>
            /// <param name="value"></param>
            /// <param name="toolTipText"></param>
            /// <param name="drawingsResourceDictionary"></param>
            public LoudspeakerTypeItem(byte value, string toolTipText, System.Windows.ResourceDictionary drawingsResourceDictionary)
            {
                // value is an OutputLoudspeakerType cast to byte. The switch chooses a plan-view
                // drawing brush and a display size from it. For example, 5 gives the subwoofer
                // brush at size 100, and 1 gives the supertweeter brush at size 20.
                this.ItemValue = value;
                this.ToolTipText = toolTipText;

                // A value with no case, including 255, gets no brush and size 0. A key missing
                // from the dictionary would make the brush cast null.
                switch (value)
                {
                    case 0:
                        this.ItemDisplay = (DrawingBrush)drawingsResourceDictionary["FullrangePlanViewDrawingBrush"];
                        this.ItemSize = 70;
                        break;
                    case 5:
                        this.ItemDisplay = (DrawingBrush)drawingsResourceDictionary["SubwooferPlanViewDrawingBrush"];
                        this.ItemSize = 100;
                        break;
                    case 4:
                        this.ItemDisplay = (DrawingBrush)drawingsResourceDictionary["WooferPlanViewDrawingBrush"];
                        this.ItemSize = 80;
                        break;
                    case 3:
                        this.ItemDisplay = (DrawingBrush)drawingsResourceDictionary["MidrangePlanViewDrawingBrush"];
                        this.ItemSize = 50;
                        break;
                    case 2:
                        this.ItemDisplay = (DrawingBrush)drawingsResourceDictionary["TweeterPlanViewDrawingBrush"];
                        this.ItemSize = 30;
                        break;
                    case 1:
                        this.ItemDisplay = (DrawingBrush)drawingsResourceDictionary["SupertweeterPlanViewDrawingBrush"];
                        this.ItemSize = 20;
                        break;
                    case 6:
                        this.ItemDisplay = (DrawingBrush)drawingsResourceDictionary["WiderangePlanViewDrawingBrush"];
                        this.ItemSize = 70;
                        break;
                    case 255:
                    default:
                        this.ItemDisplay = null;
                        this.ItemSize = 0;
                        break;
                }
            }

            /// <summary>
            /// PropertyChanged event handler
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Raises PropertyChanged for the given property name when there are subscribers.
            /// </summary>
            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Assigns the value and raises PropertyChanged only when the value differs by the
            /// default equality comparer, then returns whether it changed. CallerMemberName fills
            /// in the calling property's name.
            /// </summary>
            protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            {
                if (EqualityComparer<T>.Default.Equals(field, value)) return false;
                field = value;
                OnPropertyChanged(propertyName);
                return true;
            }
        }
        #endregion
        #region Helpers
        private void InitializeOutputChannelNameCollection()
        {
            // A new empty collection is assigned before any checks, so bindings drop the old list
            // even when the parts or the channel are missing.
            OutputChannelNameCollection = new System.Collections.ObjectModel.ObservableCollection<ValueItem>();

            if (PART_OutputChannelNameContent == null 
                || PART_OutputChannelName == null)
                return;

            // Detached while the list and ChannelName are rebuilt, so these changes do not run the
            // selection handler, which would reset the model and recolour the name. It is
            // reattached at the end.
            PART_OutputChannelName.SelectionChanged -= PART_OutputChannelName_SelectionChanged;

            if (OutputChannel == null)
            {
                PART_OutputChannelName.Visibility = Visibility.Collapsed;
                return;
            }

            try
            {
                // The list starts with every position name. The filters below then remove entries
                // that do not apply to this channel.
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.NotConnected, CultureManager.GetString(LanguagePack, "10.3.1")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontLeftFullRange, CultureManager.GetString(LanguagePack, "10.3.2")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontLeftSuperTweeter, CultureManager.GetString(LanguagePack, "10.3.3")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontLeftTweeter, CultureManager.GetString(LanguagePack, "10.3.4")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontLeftMidRange, CultureManager.GetString(LanguagePack, "10.3.5")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontLeftWoofer, CultureManager.GetString(LanguagePack, "10.3.6")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontLeftWideRange, CultureManager.GetString(LanguagePack, "10.3.7")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontLeftCoaxial, CultureManager.GetString(LanguagePack, "10.3.8")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontLeftPassivecx2, CultureManager.GetString(LanguagePack, "10.3.9")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontLeftPassivecx3, CultureManager.GetString(LanguagePack, "10.3.10")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontRightFullRange, CultureManager.GetString(LanguagePack, "10.3.11")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontRightSuperTweeter, CultureManager.GetString(LanguagePack, "10.3.12")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontRightTweeter, CultureManager.GetString(LanguagePack, "10.3.13")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontRightMidRange, CultureManager.GetString(LanguagePack, "10.3.14")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontRightWoofer, CultureManager.GetString(LanguagePack, "10.3.15")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontRightWideRange, CultureManager.GetString(LanguagePack, "10.3.16")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontRightCoaxial, CultureManager.GetString(LanguagePack, "10.3.17")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontRightPassivecx2, CultureManager.GetString(LanguagePack, "10.3.18")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontRightPassivecx3, CultureManager.GetString(LanguagePack, "10.3.19")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontCenterFullRange, CultureManager.GetString(LanguagePack, "10.3.20")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontCenterTweeter, CultureManager.GetString(LanguagePack, "10.3.21")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontCenterMidRange, CultureManager.GetString(LanguagePack, "10.3.22")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontCenterWoofer, CultureManager.GetString(LanguagePack, "10.3.23")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontCenterWideRange, CultureManager.GetString(LanguagePack, "10.3.24")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontCenterCoaxial, CultureManager.GetString(LanguagePack, "10.3.25")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontCenterPassivecx2, CultureManager.GetString(LanguagePack, "10.3.26")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.FrontCenterPassivecx3, CultureManager.GetString(LanguagePack, "10.3.27")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearLeftFullRange, CultureManager.GetString(LanguagePack, "10.3.28")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearLeftTweeter, CultureManager.GetString(LanguagePack, "10.3.29")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearLeftMidRange, CultureManager.GetString(LanguagePack, "10.3.30")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearLeftWoofer, CultureManager.GetString(LanguagePack, "10.3.31")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearLeftWideRange, CultureManager.GetString(LanguagePack, "10.3.32")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearLeftCoaxial, CultureManager.GetString(LanguagePack, "10.3.33")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearLeftPassivecx2, CultureManager.GetString(LanguagePack, "10.3.34")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearLeftPassivecx3, CultureManager.GetString(LanguagePack, "10.3.35")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearRightFullRange, CultureManager.GetString(LanguagePack, "10.3.36")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearRightTweeter, CultureManager.GetString(LanguagePack, "10.3.37")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearRightMidRange, CultureManager.GetString(LanguagePack, "10.3.38")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearRightWoofer, CultureManager.GetString(LanguagePack, "10.3.39")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearRightWideRange, CultureManager.GetString(LanguagePack, "10.3.40")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearRightCoaxial, CultureManager.GetString(LanguagePack, "10.3.41")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearRightPassivecx2, CultureManager.GetString(LanguagePack, "10.3.42")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearRightPassivecx3, CultureManager.GetString(LanguagePack, "10.3.43")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearCenterFullRange, CultureManager.GetString(LanguagePack, "10.3.44")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearCenterTweeter, CultureManager.GetString(LanguagePack, "10.3.45")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearCenterMidRange, CultureManager.GetString(LanguagePack, "10.3.46")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearCenterWoofer, CultureManager.GetString(LanguagePack, "10.3.47")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearCenterWideRange, CultureManager.GetString(LanguagePack, "10.3.48")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearCenterCoaxial, CultureManager.GetString(LanguagePack, "10.3.49")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearCenterPassivecx2, CultureManager.GetString(LanguagePack, "10.3.50")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.RearCenterPassivecx3, CultureManager.GetString(LanguagePack, "10.3.51")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.SubwooferLeft, CultureManager.GetString(LanguagePack, "10.3.52")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.SubwooferRight, CultureManager.GetString(LanguagePack, "10.3.53")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.SubwooferCenter, CultureManager.GetString(LanguagePack, "10.3.54")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.SurroundFrontLeftWideRange, CultureManager.GetString(LanguagePack, "10.3.55")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.SurroundFrontRightWideRange, CultureManager.GetString(LanguagePack, "10.3.56")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.SurroundRearLeftWideRange, CultureManager.GetString(LanguagePack, "10.3.57")));
                OutputChannelNameCollection.Add(new ValueItem((byte)OutputChannelName.SurroundRearRightWideRange, CultureManager.GetString(LanguagePack, "10.3.58")));
            }
            catch { return; }
            // The name combo box is made visible only after the list was built without an
            // exception.
            PART_OutputChannelName.Visibility = Visibility.Visible;

            // Remove old informations
            if (OutputChannel.Info != null
                && OutputChannelNameCollection != null)
            { 
                COutputChannelExtension.GetInfoOutputChannelCutFrequency(
                    (COutputChannel)OutputChannel, out float minFc, out float maxFc);
                // When the channel's max cut is in (0, 500] and above its min cut, only
                // NotConnected and the three subwoofer names stay in the list. For example, minFc 0 and maxFc 300
                // leave those four. The loop runs backwards so that removing an item does not skip
                // the next one.
                if (maxFc > 0 && maxFc <= 500 && minFc < maxFc)
                { 
                    for (int i = OutputChannelNameCollection.Count - 1; i >= 0; i--)
                    {
                        if (OutputChannelNameCollection[i].Value != (byte)OutputChannelName.NotConnected
                            && OutputChannelNameCollection[i].Value != (byte)OutputChannelName.SubwooferLeft
                            && OutputChannelNameCollection[i].Value != (byte)OutputChannelName.SubwooferRight
                            && OutputChannelNameCollection[i].Value != (byte)OutputChannelName.SubwooferCenter)
                            OutputChannelNameCollection.Remove(OutputChannelNameCollection[i]);
                    }
                }
            }
            // Set information
            OutputChannelName name = ((COutputChannel)OutputChannel).GetOutputChannelNameFromPositionType(Groups);
            // The current name is derived from the channel position and Groups and stored twice:
            // as the bound value and as the baseline that ApplyChanges compares with.
            ChannelName = (byte)name;
            prevOutputChannelName = (byte)name;
            if (OutputChannels != null)
            { 
                // Removes names already held by other channels that are not always disabled, so
                // two channels cannot pick the same position. NotConnected is never removed here,
                // so it can be shared.
                foreach (IOutputChannel item in OutputChannels)
                {
                    if (item.Key != OutputChannel.Key &&
                        item.IsEnabled != COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED)
                    {
                        name = ((COutputChannel)item).GetOutputChannelNameFromPositionType(Groups);
                        if (OutputChannelNameCollection.Where(o => o.Value == (byte)name).Count() > 0 && (byte)name != (byte)OutputChannelName.NotConnected)
                            OutputChannelNameCollection.Remove(OutputChannelNameCollection.First(o => o.Value == (byte)name));
                    }
                }
            }
            PART_OutputChannelName.SelectionChanged += PART_OutputChannelName_SelectionChanged;
        }

        /// <summary>
        /// Builds eleven type items, each with its localized tooltip and brush, then selects the
        /// type stored in the channel info when it is a defined value.
        /// </summary>
        private void InitializeLoudspeakerTypesCollection()
        {
            LoudspeakerTypesCollection = new System.Collections.ObjectModel.ObservableCollection<LoudspeakerTypeItem>();

            // Without the type parts the list stays empty. Without a channel the type combo box is
            // collapsed.
            if (PART_LoudspeakerTypeContent == null || PART_LoudspeakerType == null)
                return;

            if (OutputChannel == null)
            {
                PART_LoudspeakerType.Visibility = Visibility.Collapsed;
                return;
            }

            PART_LoudspeakerType.Visibility = Visibility.Visible;
            LoudspeakerTypesCollection.Add(new LoudspeakerTypeItem((byte)OutputLoudspeakerType.Unknown, CultureManager.GetString(LanguagePack, "100.100.0"), drawingsResourceDictionary));
            LoudspeakerTypesCollection.Add(new LoudspeakerTypeItem((byte)OutputLoudspeakerType.Fullrange, CultureManager.GetString(LanguagePack, "100.100.1"), drawingsResourceDictionary));
            LoudspeakerTypesCollection.Add(new LoudspeakerTypeItem((byte)OutputLoudspeakerType.Subwoofer, CultureManager.GetString(LanguagePack, "100.100.2"), drawingsResourceDictionary));
            LoudspeakerTypesCollection.Add(new LoudspeakerTypeItem((byte)OutputLoudspeakerType.Woofer, CultureManager.GetString(LanguagePack, "100.100.3"), drawingsResourceDictionary));
            LoudspeakerTypesCollection.Add(new LoudspeakerTypeItem((byte)OutputLoudspeakerType.Midrange, CultureManager.GetString(LanguagePack, "100.100.5"), drawingsResourceDictionary));
            LoudspeakerTypesCollection.Add(new LoudspeakerTypeItem((byte)OutputLoudspeakerType.Tweeter, CultureManager.GetString(LanguagePack, "100.100.6"), drawingsResourceDictionary));
            LoudspeakerTypesCollection.Add(new LoudspeakerTypeItem((byte)OutputLoudspeakerType.Supertweeter, CultureManager.GetString(LanguagePack, "100.100.7"), drawingsResourceDictionary));
            LoudspeakerTypesCollection.Add(new LoudspeakerTypeItem((byte)OutputLoudspeakerType.Widerange, CultureManager.GetString(LanguagePack, "100.100.8"), drawingsResourceDictionary));
            LoudspeakerTypesCollection.Add(new LoudspeakerTypeItem((byte)OutputLoudspeakerType.Hornloaded, CultureManager.GetString(LanguagePack, "100.100.9"), drawingsResourceDictionary));
            LoudspeakerTypesCollection.Add(new LoudspeakerTypeItem((byte)OutputLoudspeakerType.Compressiondriver, CultureManager.GetString(LanguagePack, "100.100.10"), drawingsResourceDictionary));
            LoudspeakerTypesCollection.Add(new LoudspeakerTypeItem((byte)OutputLoudspeakerType.Passiveradiator, CultureManager.GetString(LanguagePack, "100.100.11"), drawingsResourceDictionary));

            if (OutputChannel.Info != null)
            { 
                OutputLoudspeakerType loudType = COutputChannelExtension.GetOutputLoudspeakerType((COutputChannel)OutputChannel);
                if (Enum.IsDefined(typeof(OutputLoudspeakerType), loudType))
                {
                    LoudspeakerType = (byte)loudType;
                    prevLoudspeakerType = (byte)loudType;
                }
            }
        }

        /// <summary>
        /// Returns early without changing anything when the channel or the model parts are missing.
        /// In that case showLoudspeakerModelControl stays false.
        /// </summary>
        private void InitializeLoudspeakerModelCollection()
        {
            if (OutputChannel == null ||
                PART_LoudspeakerModelContent == null ||
                PART_LoudspeakerModel == null)
                return;

            LoudspeakerModel loudspkModel = null;
            // When the channel has info but no model can be read from it, the model section is
            // hidden and stays inactive.
            if (OutputChannel.Info != null)
            {
                loudspkModel = COutputChannelExtension.GetOutputChannelLoudspeakerModel(
                    (COutputChannel)OutputChannel, CultureManager.GetString(LanguagePack, "10.2.8.1"));
                if (loudspkModel == null)
                {
                    PART_LoudspeakerModel.Visibility = Visibility.Hidden;
                    PART_LoudspeakerModelContent.Visibility = Visibility.Hidden;
                    showLoudspeakerModelControl = false;

                    return;
                }
            }

            LoudspeakerModelCollection = new System.Collections.ObjectModel.ObservableCollection<LoudspeakerModel>();
            try
            {
                // An error while loading the catalogue hides the model section instead of
                // propagating.
                LoudspeakerModelCollection = CataloguesHelper.GetLoudspeakerModelCatalog(
                    CultureManager.GetString(LanguagePack, "10.2.8.1"));
            }
            catch { 
                PART_LoudspeakerModel.Visibility = Visibility.Hidden; 
                PART_LoudspeakerModelContent.Visibility = Visibility.Hidden;
                showLoudspeakerModelControl = false;

                return;
            }

            // Filters by the ChannelName set during the name initialization, then marks the model
            // control as active.
            GetFilteredLoudspeakerModelCollection((OutputChannelName)ChannelName);
            showLoudspeakerModelControl = true;

            if (FilteredLoudspeakerModelCollection != null)
            {
                // The handler is detached so it does not run while the initial model is set.
                // prevLoudspeakerModel then records that initial model, or null when the stored
                // model is not in the filtered list.
                PART_LoudspeakerModel.SelectionChanged -= PART_LoudspeakerModel_SelectionChanged;
                if (LoudspeakerModelCollection != null && loudspkModel != null
                    && FilteredLoudspeakerModelCollection.Where(o => o.Id == loudspkModel.Id).Count() > 0)
                    LoudspeakerModel = loudspkModel;
                else
                    PART_LoudspeakerModel.SelectedValue = string.Empty;
                prevLoudspeakerModel = LoudspeakerModel;
                PART_LoudspeakerModel.SelectionChanged += PART_LoudspeakerModel_SelectionChanged;
            }
        }

        /// <summary>
        /// Rebuilds the filtered list. A placeholder model with a null Id and the localized label
        /// comes first, followed by catalogue models whose Type equals the type mapped from the
        /// name. Catalogue models of Unknown type are never listed. For example, a name that maps
        /// to Subwoofer yields the placeholder plus the Subwoofer models only.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<LoudspeakerModel> GetFilteredLoudspeakerModelCollection(OutputChannelName name)
        {
            FilteredLoudspeakerModelCollection = new System.Collections.ObjectModel.ObservableCollection<LoudspeakerModel>();
            FilteredLoudspeakerModelCollection.Add(new LoudspeakerModel(null, CultureManager.GetString(LanguagePack, "10.2.8.1")));
            OutputLoudspeakerType type = COutputChannelExtension.ChannelNameToLoudspeakerType(name);
            foreach (var item in LoudspeakerModelCollection)
            { 
                if (item.Type != OutputLoudspeakerType.Unknown)
                {
                    if (item.Type == type)
                        FilteredLoudspeakerModelCollection.Add(item);
                }
            }
            // Returns the collection it has just assigned to FilteredLoudspeakerModelCollection.
            return FilteredLoudspeakerModelCollection;
        }

        private void OnBridgeToggleButtonCheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // The bridge toggle controls whether the enable section is shown, so the layout must
            // be recomputed.
            SetLayout();
        }

        private void OnIsEnabledToggleButtonCheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // The enable toggle drives most section visibility and the name box read-only state.
            SetLayout();
        }

        private void OnTextBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Any edit of the name text replaces the orange highlight with the white foreground
            // resource.
            if (PART_OutputName != null)
                PART_OutputName.Foreground = (Brush)TryFindResource("Qualenia.White.Foreground");
        }

        #endregion
    }
}
