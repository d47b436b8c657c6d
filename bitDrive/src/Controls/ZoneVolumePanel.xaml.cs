/*
 * A WPF templated control that shows one zone's volume slider and its mute and solo toggles, and
 * ties them to the output channels the zone refers to by key. Setting Zone runs OnZoneChanged,
 * which syncs the toggles from those channels, subscribes to each channel's PropertyChanged,
 * snapshots the zone into prevZone and enables or disables the toggles. A user edit raises
 * DataChanged with an old and a new object, then runs the matching relay command for the zone or
 * for each channel. All handlers share the isDataUpdating flag, so changes the control makes
 * itself are not taken as user edits. OutputChannels must be set before Zone and must hold every
 * key the zone refers to, because lookups use First, which throws when nothing matches.
 */
using CommandRequest;
using Culture;
using DataInterfaces;
using DataModels;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Controls
{
    /// <summary>
    /// Reports each edit through DataChanged as a before and after pair, separately from the
    /// command it then runs.
    /// </summary>
    public class ZoneVolumePanel : Control, INotifyDataChanged
    {
        #region INotifyDataChanged
        public event DataChangedEventHandler DataChanged;
        #endregion

        /// <summary>
        /// Snapshot used as the old value in volume DataChanged events. Its ZoneOutputChannelRefs
        /// are indexed in step with Zone's in the mute and solo loops, so that list must be at
        /// least as long as Zone's.
        /// </summary>
        private CZone prevZone;
        /// <summary>
        /// Raised while the control writes to toggles or channels itself, so the handlers those
        /// writes trigger return early.
        /// </summary>
        private bool isDataUpdating;

        #region Dependency properties
        /// <summary>
        /// Set only through the private setter from the language pack, and empty until then.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ZoneVolumePanel),
                new FrameworkPropertyMetadata(string.Empty));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty ZoneProperty =
             DependencyProperty.Register("Zone", typeof(DataModels.CZone), typeof(ZoneVolumePanel),
                 new PropertyMetadata(OnZoneChanged));

        public DataModels.CZone Zone
        {
            get
            {
                return (DataModels.CZone)GetValue(ZoneProperty);
            }

            // OnZoneChanged runs synchronously inside SetValue, so the flag is raised for the
            // whole callback. Bindings call SetValue directly and skip this setter, which is why
            // the callback raises the flag as well.
            set
            {
                isDataUpdating = true;
                SetValue(ZoneProperty, value);
                isDataUpdating = false;
            }
        }

        /// <summary>
        /// Returns early on a null zone or null ref list, leaving prevZone and existing
        /// subscriptions as they were.
        /// </summary>
        private static void OnZoneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = d as ZoneVolumePanel;

            if (panel.Zone == null)
            {
                return;
            }

            if (panel.Zone.ZoneOutputChannelRefs == null)
            {
                return;
            }

            // Keeps the caller's flag value: from the setter it stays true, and from a binding it
            // goes back to false.
            bool wasDataUpdating = panel.isDataUpdating;
            panel.isDataUpdating = true;
            panel.CheckZoneIsMute();
            panel.CheckZoneIsSolo();
            panel.isDataUpdating = wasDataUpdating;


            if (panel.Zone != null)
            {
                //Zone has changed so need to add property changed event to all the OutputChannels in it
                for (int i = 0; i < panel.Zone.ZoneOutputChannelRefs.Count; i++)
                {
                    // Subscribes to every channel the zone refers to, so later Mute or Solo
                    // changes made elsewhere re-sync the toggles.
                    panel.OutputChannels.First(x => x.Key == panel.Zone.ZoneOutputChannelRefs[i]).PropertyChanged += panel.OnDataModelPropertyChanged;
                }

                // Later volume events report this snapshot as the old state.
                panel.prevZone = (CZone)panel.Zone.Clone();
            }

            panel.DrawControl();
        }
        #endregion
        #region DependencyProperty OutputChannelsProperty
        /// <summary>
        /// The full channel list that zone refs are resolved against by Key.
        /// </summary>
        public static readonly DependencyProperty OutputChannelsProperty =
                    DependencyProperty.Register("OutputChannels", typeof(DataModels.COutputChannel[]),
                    typeof(ZoneVolumePanel));

        public DataModels.COutputChannel[] OutputChannels
        {
            get { return (DataModels.COutputChannel[])GetValue(OutputChannelsProperty); }
            set { SetValue(OutputChannelsProperty, value); }

        }
        #endregion DependencyProperty OutputChannelsProperty
        #region Language
        private ILanguagePack languagePack;

        /// <summary>
        /// Setting the pack refreshes the title and tooltips at once.
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get
            {

                return languagePack;
            }
            set
            {
                languagePack = value;
                SetStrings();
            }
        }
        #endregion Language
        #region Commands
        #region Relay
        /// <summary>
        /// Optional commands. Each one runs only when non-null and when CanExecute(null) returns
        /// true, so the argument is not passed to CanExecute.
        /// </summary>
        public RelayCommand<CommandArgsZoneVolume> VolumeChangedCommand { get; set; }
        public RelayCommand<CommandArgsOutputChannelMute> MuteChangedCommand { get; set; }
        public RelayCommand<CommandArgsOutputChannelSolo> SoloChangedCommand { get; set; }

        #endregion
        #endregion

        #region Control Parts
        /// <summary>
        /// Found by name in OnApplyTemplate. A part stays null if the template lacks it, and every
        /// use checks for that.
        /// </summary>
        private VolumeSlider PART_ZoneVolumeSlider;

        private ToggleButton PART_Mute;
        private ToggleButton PART_Solo;
        #endregion


        static ZoneVolumePanel()
        {
            // Points default style lookup at this type, so the theme style for ZoneVolumePanel
            // provides the template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoneVolumePanel), new FrameworkPropertyMetadata(typeof(ZoneVolumePanel)));
        }

        public ZoneVolumePanel()
        {
        }

        /// <summary>
        /// Wires the parts, then sets tooltips and enabled state. Toggle check states are not
        /// synced here. They are set only from OnZoneChanged or from channel property changes.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_ZoneVolumeSlider = Template.FindName("PART_ZoneVolumeSlider", this) as VolumeSlider;
            if (PART_ZoneVolumeSlider != null)
            {
                PART_ZoneVolumeSlider.ValueChanged += OnMainVolumeSlider_ValueChanged;
            }

            PART_Mute = Template.FindName("PART_Mute", this) as ToggleButton;
            if (PART_Mute != null)
            {
                // The toggles can be disabled for a zone with no channels, and their tooltips
                // still show.
                ToolTipService.SetShowOnDisabled(PART_Mute, true);
                // Checked and Unchecked share one handler, which reads IsChecked to get the new
                // state.
                PART_Mute.Checked += OnMute_CheckedChanged;
                PART_Mute.Unchecked += OnMute_CheckedChanged;
            }

            PART_Solo = Template.FindName("PART_Solo", this) as ToggleButton;
            if (PART_Solo != null)
            {
                ToolTipService.SetShowOnDisabled(PART_Solo, true);
                PART_Solo.Checked += OnSolo_CheckedChanged;
                PART_Solo.Unchecked += OnSolo_CheckedChanged;
            }

            SetToolTips();
            DrawControl();
        }

        private void SetStrings()
        {
            // Without a pack nothing changes, and Title keeps its current value.
            if (LanguagePack == null)
            {
                return;
            }

            Title = CultureManager.GetString(LanguagePack, "13.3");

            SetToolTips();
        }

        private void SetToolTips()
        {
            if (PART_Mute != null)
            {
                PART_Mute.ToolTip = CultureManager.GetString(LanguagePack, "100.16");
            }
            if (PART_Solo != null)
            {
                PART_Solo.ToolTip = CultureManager.GetString(LanguagePack, "100.17");
            }

        }

        /// <summary>
        /// Enables both toggles only when the zone has at least one channel ref. With zero refs
        /// both are disabled. With a null zone or null ref list the current state is kept.
        /// </summary>
        private void DrawControl()
        {

            if (Zone == null)
            {
                return;
            }

            if (Zone.ZoneOutputChannelRefs == null)
            {
                return;
            }

            if (Zone.ZoneOutputChannelRefs.Count > 0)
            {
                if (PART_Mute != null)
                {
                    PART_Mute.IsEnabled = true;
                }
                if (PART_Solo != null)
                {
                    PART_Solo.IsEnabled = true;
                }
            }
            else
            {
                if (PART_Mute != null)
                {
                    PART_Mute.IsEnabled = false;
                }
                if (PART_Solo != null)
                {
                    PART_Solo.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Checks Mute only if every referenced channel has a nonzero Mute, stopping at the first
        /// zero. For example, channels with Mute 1 and 0 give unchecked, and 1 and 1 give checked.
        /// Setting IsChecked fires Checked or Unchecked, so callers raise isDataUpdating first.
        /// </summary>
        private void CheckZoneIsMute()
        {
            if (Zone == null)
            {
                return;
            }

            if (Zone.ZoneOutputChannelRefs == null)
            {
                return;
            }

            if (PART_Mute == null)
            {
                return;
            }

            if (Zone.ZoneOutputChannelRefs.Count > 0)
            {
                bool allOcMuted = true;
                for (int i = 0; i < Zone.ZoneOutputChannelRefs.Count; i++)
                {
                    if (OutputChannels.First(x => x.Key == Zone.ZoneOutputChannelRefs[i]).Mute == 0)
                    {
                        allOcMuted = false;
                        break;
                    }
                }

                PART_Mute.IsChecked = allOcMuted;
            }
            else
            {
                PART_Mute.IsChecked = false;
            }
        }

        /// <summary>
        /// Same rule as CheckZoneIsMute, applied to Solo: any channel with Solo 0 leaves the toggle
        /// unchecked, and an empty ref list unchecks it.
        /// </summary>
        private void CheckZoneIsSolo()
        {
            if (Zone == null)
            {
                return;
            }

            if (Zone.ZoneOutputChannelRefs == null)
            {
                return;
            }

            if (PART_Solo == null)
            {
                return;
            }

            if (Zone.ZoneOutputChannelRefs.Count > 0)
            {
                bool allOcSolo = true;
                for (int i = 0; i < Zone.ZoneOutputChannelRefs.Count; i++)
                {
                    if (OutputChannels.First(x => x.Key == Zone.ZoneOutputChannelRefs[i]).Solo == 0)
                    {
                        allOcSolo = false;
                        break;
                    }
                }

                PART_Solo.IsChecked = allOcSolo;
            }
            else
            {
                PART_Solo.IsChecked = false;
            }


        }

        /// <summary>
        /// Reads Zone.Volume rather than the event's value, so it depends on the new volume already
        /// being stored in Zone. It does nothing until OnZoneChanged has made a prevZone snapshot.
        /// </summary>
        private void OnMainVolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isDataUpdating)
            {
                return;
            }

            if (Zone == null || prevZone == null)
            {
                return;
            }

            DataChanged?.Invoke(this, new DataChangedEventArgs(prevZone, Zone));
            // Moves the snapshot forward so the next event's old value is this one. For example,
            // 10 to 12 then 12 to 15 reports old 10 and then old 12.
            prevZone.Volume = Zone.Volume;

            if (VolumeChangedCommand != null)
            {
                CommandRequest.CommandArgsZoneVolume arg = new CommandRequest.CommandArgsZoneVolume();
                arg.ZoneRef = Zone.Key;
                arg.Volume = Zone.Volume;

                if (VolumeChangedCommand.CanExecute(null))
                {
                    VolumeChangedCommand.Execute(arg);
                }

            }
        }

        /// <summary>
        /// For each channel ref it snapshots the channel, writes the new Mute, raises DataChanged,
        /// copies the value to the channel that prevZone names at the same index and sends one
        /// command. The flag stays raised for the whole loop, so channel PropertyChanged events do
        /// not re-sync the toggle partway through.
        /// </summary>
        private void OnMute_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (isDataUpdating)
            {
                return;
            }

            if (Zone == null)
            {
                return;
            }

            if (Zone.ZoneOutputChannelRefs == null)
            {
                return;
            }

            isDataUpdating = true;

            for (int i = 0; i < Zone.ZoneOutputChannelRefs.Count; i++)
            {
                // The old value is a copy taken before the change, since both refs name the same
                // channel object.
                IData prevOutputChannel = OutputChannels.First(x => x.Key == prevZone.ZoneOutputChannelRefs[i]).Clone();
                // IsChecked is nullable, and a null state counts as unmuted (0).
                OutputChannels.First(x => x.Key == Zone.ZoneOutputChannelRefs[i]).Mute = (byte)(PART_Mute.IsChecked == true ? 1 : 0);
                DataChanged?.Invoke(this, new DataChangedEventArgs(prevOutputChannel, OutputChannels.First(x => x.Key == Zone.ZoneOutputChannelRefs[i])));
                // Keeps the channel that prevZone's ref names at this index on the same Mute as
                // the one Zone's ref names.
                OutputChannels.First(x => x.Key == prevZone.ZoneOutputChannelRefs[i]).Mute = OutputChannels.First(x => x.Key == Zone.ZoneOutputChannelRefs[i]).Mute;
                if (MuteChangedCommand != null)
                {
                    CommandRequest.CommandArgsOutputChannelMute arg = new CommandRequest.CommandArgsOutputChannelMute();
                    // One command per channel, so a zone with three channels sends three mute
                    // commands.
                    arg.OutputChannelRef = Zone.ZoneOutputChannelRefs[i];
                    arg.Mute = OutputChannels.First(x => x.Key == Zone.ZoneOutputChannelRefs[i]).Mute;

                    if (MuteChangedCommand.CanExecute(null))
                    {
                        MuteChangedCommand.Execute(arg);
                    }

                }
            }

            isDataUpdating = false;

        }

        /// <summary>
        /// Mirrors the mute handler for Solo, with the same per-channel snapshot, DataChanged
        /// event, prevZone copy and command.
        /// </summary>
        private void OnSolo_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (isDataUpdating)
            {
                return;
            }

            if (Zone == null)
            {
                return;
            }

            if (Zone.ZoneOutputChannelRefs == null)
            {
                return;
            }

            isDataUpdating = true;

            for (int i = 0; i < Zone.ZoneOutputChannelRefs.Count; i++)
            {
                IData prevOutputChannel = OutputChannels.First(x => x.Key == prevZone.ZoneOutputChannelRefs[i]).Clone();
                // A null IsChecked counts as solo off (0).
                OutputChannels.First(x => x.Key == Zone.ZoneOutputChannelRefs[i]).Solo = (byte)(PART_Solo.IsChecked == true ? 1 : 0);
                DataChanged?.Invoke(this, new DataChangedEventArgs(prevOutputChannel, OutputChannels.First(x => x.Key == Zone.ZoneOutputChannelRefs[i])));
                OutputChannels.First(x => x.Key == prevZone.ZoneOutputChannelRefs[i]).Solo = OutputChannels.First(x => x.Key == Zone.ZoneOutputChannelRefs[i]).Solo;
                if (SoloChangedCommand != null)
                {
                    CommandRequest.CommandArgsOutputChannelSolo arg = new CommandRequest.CommandArgsOutputChannelSolo();
                    arg.OutputChannelRef = Zone.ZoneOutputChannelRefs[i];
                    arg.Solo = OutputChannels.First(x => x.Key == Zone.ZoneOutputChannelRefs[i]).Solo;

                    if (SoloChangedCommand.CanExecute(null))
                    {
                        SoloChangedCommand.Execute(arg);
                    }

                }
            }

            isDataUpdating = false;

        }

        /// <summary>
        /// Runs for each channel subscribed in OnZoneChanged, and only "Mute" and "Solo" property
        /// names re-derive a toggle. For example, if channels A and B are both muted and B is
        /// unmuted elsewhere, the Mute toggle unchecks.
        /// </summary>
        private void OnDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (isDataUpdating)
            {
                return;
            }

            // Without the flag, the IsChecked change would run the toggle handler, which writes
            // the state back to every channel and sends commands.
            isDataUpdating = true;

            if (e.PropertyName == "Mute")
            {
                CheckZoneIsMute();
            }
            if (e.PropertyName == "Solo")
            {
                CheckZoneIsSolo();
            }

            isDataUpdating = false;

        }
    }
}
