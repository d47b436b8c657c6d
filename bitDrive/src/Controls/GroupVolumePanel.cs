/*
 * Shows a set of groups in a combo box, lets the user pick one and adjust its volume, and reports
 * each volume change both as a DataChanged event and as a command. Setting Groups, applying the
 * template or calling Refresh rebuilds GroupsCollection from Groups and selects the first entry.
 * The selection handler then makes the matching CGroup the current Group. Each change of Group
 * stores a clone in prevGroup, which serves as the old value in DataChanged and is brought up to
 * date after every slider move. The group box tooltip lists the tags of the output channels the
 * current group refers to, looked up in OutputChannels.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DataModels;
using Culture;
using Help;
using DataInterfaces;
using CommandRequest;

namespace Controls
{
    public class GroupVolumePanel : Control, INotifyDataChanged
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(String), typeof(GroupVolumePanel), new FrameworkPropertyMetadata(String.Empty));

        public String Title
        {
            get => (String)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Assigning a new Groups array rebuilds the list shown in the box through OnGroupsChanged.
        /// </summary>
        public static readonly DependencyProperty GroupsProperty =
            DependencyProperty.Register("Groups", typeof(CGroup[]), typeof(GroupVolumePanel),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(OnGroupsChanged)));

        public CGroup[] Groups
        {
            get => (CGroup[])GetValue(GroupsProperty);
            set => SetValue(GroupsProperty, value);
        }

        /// <summary>
        /// The cast is unchecked because the property is registered with GroupVolumePanel as owner,
        /// so d is always one.
        /// </summary>
        private static void OnGroupsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as GroupVolumePanel;
            control.InitializeGroupsCollection();
        }

        /// <summary>
        /// Filled by InitializeGroupsCollection, which replaces the whole collection on each
        /// rebuild rather than clearing it.
        /// </summary>
        public static readonly DependencyProperty GroupsCollectionProperty =
            DependencyProperty.Register("GroupsCollection", typeof(ObservableCollection<GroupItem>), typeof(GroupVolumePanel),
                new PropertyMetadata());

        public ObservableCollection<GroupItem> GroupsCollection
        {
            get => (ObservableCollection<GroupItem>)GetValue(GroupsCollectionProperty);
            set => SetValue(GroupsCollectionProperty, value);
        }

        /// <summary>
        /// Registered under the name "CurrentGroup" while its CLR wrapper is called Group.
        /// </summary>
        public static readonly DependencyProperty CurrentGroupProperty =
            DependencyProperty.Register("CurrentGroup", typeof(CGroup), typeof(GroupVolumePanel),
                new PropertyMetadata(new PropertyChangedCallback(OnGroupChanged)));

        public CGroup Group
        {
            get => (CGroup)GetValue(CurrentGroupProperty);
            set => SetValue(CurrentGroupProperty, value);
        }

        /// <summary>
        /// Stores a clone of the new group as the baseline that OnGroupVolumeSlider_ValueChanged
        /// reports as the old value; a null Group gives a null prevGroup.
        /// </summary>
        private static void OnGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as GroupVolumePanel;
            control.prevGroup = (CGroup)control.Group?.Clone();
        }

        public static readonly DependencyProperty OutputChannelsProperty =
            DependencyProperty.Register("OutputChannels", typeof(COutputChannel[]), typeof(GroupVolumePanel),
                new PropertyMetadata());

        public COutputChannel[] OutputChannels
        {
            get => (COutputChannel[])GetValue(OutputChannelsProperty);
            set => SetValue(OutputChannelsProperty, value);
        }

        /// <summary>
        /// Optional; when null, volume changes are reported only through DataChanged.
        /// </summary>
        public RelayCommand<CommandArgsGroupVolume> VolumeChangedCommand { get; set; }

        private ILanguagePack languagePack;
        /// <summary>
        /// Setting a pack refreshes the tooltips of parts that already exist; parts found later get
        /// their text in OnApplyTemplate.
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get => languagePack;
            set
            {
                languagePack = value;
                SetStrings();
            }
        }

        public event DataChangedEventHandler DataChanged;
        private CGroup prevGroup;

        public HelpId HelpId { get; set; }

        public event EventHandler ModifyButtonClicked;
        public event HelpRequestEventHandler HelpClicked;

        private ComboBox PART_GroupBox;
        private Button PART_ModifyButton;
        private VolumeSlider PART_GroupVolumeSlider;
        private Button PART_HelpButton;

        static GroupVolumePanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GroupVolumePanel),
                new FrameworkPropertyMetadata(typeof(GroupVolumePanel)));
        }

        /// <summary>
        /// Null equals the property's default value, so this assignment does not raise
        /// OnGroupsChanged.
        /// </summary>
        public GroupVolumePanel() : base()
        {
            Groups = null;
        }

        /// <summary>
        /// Each part is optional: a missing or differently typed part leaves its field null and its
        /// feature inactive.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_GroupBox = Template.FindName("PART_GroupBox", this) as ComboBox;
            if (PART_GroupBox != null)
            {
                ToolTipService.SetShowOnDisabled(PART_GroupBox, true);
                PART_GroupBox.SelectionChanged += PART_GroupBox_SelectionChanged;
            }

            PART_ModifyButton = Template.FindName("PART_ModifyButton", this) as Button;
            if (PART_ModifyButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_ModifyButton, true);
                // Re-raises the click with this panel as sender, so listeners need not know about
                // the template's button.
                PART_ModifyButton.Click += (ls, le) => ModifyButtonClicked?.Invoke(this, le);
            }

            PART_GroupVolumeSlider = Template.FindName("PART_GroupVolumeSlider", this) as VolumeSlider;
            if (PART_GroupVolumeSlider != null)
                PART_GroupVolumeSlider.ValueChanged += OnGroupVolumeSlider_ValueChanged;

            PART_HelpButton = Template.FindName("PART_HelpButton", this) as Button;
            if (PART_HelpButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_HelpButton, true);
                // The help event carries the button as sender and this panel's HelpId.
                PART_HelpButton.Click += (ls, le) => HelpClicked?.Invoke(ls, this.HelpId);
            }

            SetToolTips();
            // Groups set before the template had no box to select the first one in.
            InitializeGroupsCollection();
        }

        /// <summary>
        /// Needed when the contents of the same Groups array change, since only assigning a
        /// different array triggers OnGroupsChanged.
        /// </summary>
        public void Refresh()
        {
            InitializeGroupsCollection();
        }

        private void SetStrings()
        {
            if (LanguagePack == null)
                return;
            SetToolTips();
        }

        /// <summary>
        /// Called from OnApplyTemplate without the null check that SetStrings makes, so
        /// LanguagePack may still be null here.
        /// </summary>
        private void SetToolTips()
        {
            if (PART_ModifyButton != null)
                PART_ModifyButton.ToolTip = CultureManager.GetString(LanguagePack, "100.10");
            if (PART_HelpButton != null)
                PART_HelpButton.ToolTip = CultureManager.GetString(LanguagePack, "100.12");

            UpdateGroupBoxToolTip();
        }

        /// <summary>
        /// Needs both the box and a current group. Sorts the group's GroupOutputChannelRefs in
        /// place, so the tooltip lists tags in ascending reference order and the group's own list
        /// stays sorted afterwards.
        /// </summary>
        private void UpdateGroupBoxToolTip()
        {
            if (PART_GroupBox != null && Group != null)
            {
                Group.GroupOutputChannelRefs.Sort();
                // With no references, the tooltip falls back to a localized text instead of a tag
                // list.
                if (Group.GroupOutputChannelRefs.Count > 0)
                {
                    var channelTagList = new String[Group.GroupOutputChannelRefs.Count];
                    for (Int32 i = 0; i < Group.GroupOutputChannelRefs.Count; i++)
                    {
                        // References are 1-based: a reference of 3 reads OutputChannels[2].
                        // Without OutputChannels every entry stays null, and string.Join writes
                        // null entries as empty strings.
                        if (OutputChannels != null)
                            channelTagList[i] = OutputChannels[Group.GroupOutputChannelRefs[i] - 1].Tag;
                    }
                    // One tag per line.
                    PART_GroupBox.ToolTip = string.Join("\n", channelTagList);
                }
                else
                    PART_GroupBox.ToolTip = CultureManager.GetString(LanguagePack, "100.45");
            }
        }

        /// <summary>
        /// Maps the box index straight onto Groups, which matches because GroupsCollection is built
        /// in Groups order. A SelectedIndex of -1, as when the selection is cleared, is ignored.
        /// </summary>
        private void PART_GroupBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Groups != null && PART_GroupBox.SelectedIndex >= 0)
            {
                // When this is a different group, OnGroupChanged takes a fresh snapshot into
                // prevGroup before the tooltip is rebuilt.
                Group = Groups[PART_GroupBox.SelectedIndex];
                UpdateGroupBoxToolTip();
            }
        }

        /// <summary>
        /// Reports the move as old and new group, then copies the volume into prevGroup, so the
        /// next event's old value is this event's new value. The volume is read from Group.Volume,
        /// not from the event arguments.
        /// </summary>
        private void OnGroupVolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            if (Group == null)
                return;

            DataChanged?.Invoke(this, new DataChangedEventArgs(prevGroup, Group));
            prevGroup.Volume = Group.Volume;

            if (VolumeChangedCommand != null)
            {
                // The group's Key is sent as GroupRef. The command runs only if CanExecute, asked
                // with null, allows it.
                var commandArg = new CommandArgsGroupVolume()
                {
                    GroupRef = Group.Key,
                    Volume = Group.Volume
                };
                if (VolumeChangedCommand.CanExecute(null))
                    VolumeChangedCommand.Execute(commandArg);
            }
        }

        /// <summary>
        /// Leaves the current GroupsCollection in place when Groups is null. Each GroupItem
        /// displays the group's Tag.
        /// </summary>
        private void InitializeGroupsCollection()
        {
            if (Groups != null)
            {
                GroupsCollection = new ObservableCollection<GroupItem>();

                for (Int32 i = 0; i < Groups.Length; i++)
                    GroupsCollection.Add(new GroupItem() { ItemValue = Groups[i], ItemDisplay = Groups[i].Tag });

                // Selecting index 0 lets the selection handler make Groups[0] the current Group.
                if (GroupsCollection.Count > 0 && PART_GroupBox != null)
                    PART_GroupBox.SelectedIndex = 0;
            }
        }
    }

    /// <summary>
    /// Pairs a group with the text shown for it in the box.
    /// </summary>
    public class GroupItem
    {
        public CGroup ItemValue { get; set; }
        public String ItemDisplay { get; set; }
    }
}
