/*
 * A WPF templated control that picks the group with Key 5 from its Groups array as SubGroup and
 * shows its frame only when such a group exists. When the template's slider changes, it raises
 * DataChanged with the stored earlier copy and the current group, syncs that copy's volume, then
 * runs VolumeChangedCommand with the group key and volume. Setting LanguagePack fills Title from
 * the culture strings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DataInterfaces;
using Culture;
using DataModels;
using CommandRequest;

namespace Controls
{
    public class SubVolumePanel : Control, ILanguage, INotifyDataChanged
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(SubVolumePanel), new FrameworkPropertyMetadata(string.Empty));
        /// <summary>
        /// Each change of Groups runs FindSubGroup.
        /// </summary>
        public static readonly DependencyProperty GroupsProperty = DependencyProperty.Register("Groups", typeof(CGroup[]), typeof(SubVolumePanel), new FrameworkPropertyMetadata(OnGroupsChanged));

        public static readonly DependencyProperty SubGroupProperty = DependencyProperty.Register
        (
            "SubGroup",
            typeof(CGroup),
            typeof(SubVolumePanel),
            new PropertyMetadata(OnSubGroupChanged)
        );

        private ILanguagePack languagePack;
        /// <summary>
        /// Holds the result of SubGroup.Clone() taken when SubGroup is set, and acts as the old
        /// value passed to DataChanged.
        /// </summary>
        private CGroup prevSubGroup;

        private Border PART_Frame;
        private VolumeSlider PART_SubVolumeSlider;

        public event DataChangedEventHandler DataChanged;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set { SetValue(TitleProperty, value); }
        }

        public CGroup[] Groups
        {
            get { return (CGroup[])GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }

        private static void OnGroupsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SubVolumePanel).FindSubGroup();
        }

        public CGroup SubGroup
        {
            get { return (CGroup)GetValue(SubGroupProperty); }
            set { SetValue(SubGroupProperty, value); }
        }

        /// <summary>
        /// Refreshes the stored copy whenever SubGroup is replaced; a null SubGroup leaves the copy
        /// null.
        /// </summary>
        private static void OnSubGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SubVolumePanel).prevSubGroup = ((d as SubVolumePanel).SubGroup?.Clone()) as CGroup;
        }

        public RelayCommand<CommandArgsGroupVolume> VolumeChangedCommand { get; set; }

        public ILanguagePack LanguagePack
        {
            get { return languagePack; }
            set
            {
                languagePack = value;
                SetStrings();
            }
        }

        static SubVolumePanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SubVolumePanel), new FrameworkPropertyMetadata(typeof(SubVolumePanel)));
        }

        public SubVolumePanel()
        {
            this.Groups = null;
        }

        private void SetStrings()
        {
            if (LanguagePack == null) return;

            // Title comes from the entry "7.2" of the pack. With no pack, Title keeps its earlier
            // value, which is empty by default.
            Title = CultureManager.GetString(LanguagePack, "7.2");
            SetToolTips();     
        }

        private void SetToolTips()
        {            
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Either part may be absent from the template, so both are null-checked before use.
            PART_Frame = Template.FindName("PART_Frame", this) as Border;
            PART_SubVolumeSlider = Template.FindName("PART_SubVolumeSlider", this) as VolumeSlider;
            if (PART_SubVolumeSlider != null)
            {
                PART_SubVolumeSlider.ValueChanged += OnSubVolumeSlider_ValueChanged;
            }
            SetToolTips();
        }

        private void OnSubVolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider changes are ignored while no sub group has been found.
            if (SubGroup == null) return;

            // The event fires before the copy is updated, so handlers receive the earlier volume
            // in the first argument.
            DataChanged?.Invoke(this, new DataChangedEventArgs(prevSubGroup, SubGroup));

            // Keeps the copy in step, so the next change reports this volume as the old one.
            prevSubGroup.Volume = SubGroup.Volume;

            if (VolumeChangedCommand != null)
            {
                CommandArgsGroupVolume args = new CommandArgsGroupVolume()
                {
                    GroupRef = SubGroup.Key,
                    Volume = SubGroup.Volume
                };
                // CanExecute is asked with null rather than with args.
                if (VolumeChangedCommand.CanExecute(null))
                {
                    VolumeChangedCommand.Execute(args);
                }
            }
        }

        private void FindSubGroup()
        {
            // A null Groups array changes nothing: SubGroup and the frame's visibility stay as
            // they were.
            if (Groups != null)
            {
                // If several groups have Key 5, Array.Find takes the first one.
                if (Array.Exists(Groups, (o) => o.Key == 5))
                {
                    this.SubGroup = Array.Find(Groups, (o) => o.Key == 5);
                    if (PART_Frame != null)
                        PART_Frame.Visibility = Visibility.Visible;
                }
                else
                {
                    this.SubGroup = null;
                    if (PART_Frame != null)
                        PART_Frame.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
