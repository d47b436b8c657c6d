/*
 * Hosts three child panels from its template, an input monitor, an input equalizer panel and an
 * input delays panel, and hands each of them the data, commands, language pack and sampling
 * frequency it was given. Nearly all of the work happens once, in OnApplyTemplate. It looks up the
 * named parts, chains this control's HelpClicked and DataChanged handlers onto the children, and
 * enables or disables each content grid. It then pushes values down in a fixed order. None of the
 * dependency properties here has a change callback, so values set after the template is applied
 * stay on this control and reach the children only if the template is applied again.
 */
using Culture;
using DataInterfaces;
using DataModels;
using DeviceData;
using Help;
using Interfaces;
using Settings;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Controls
{
    /// <summary>
    /// Implements ILanguage, IDestroyer and INotifyDataChanged mostly by forwarding to its child
    /// panels. Its own visible text is the title and the two tab captions.
    /// </summary>
    public class InputAdvancedSettingsPanel : System.Windows.Controls.Control, ILanguage, IDestroyer, INotifyDataChanged
    {
        /// <summary>
        /// Read-only from outside. It keeps its default of null until SetStrings runs with a
        /// language pack present.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TitleProperty = System.Windows.DependencyProperty.Register("Title", typeof(string), typeof(InputAdvancedSettingsPanel),
            new System.Windows.FrameworkPropertyMetadata());

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Sources decides whether DrawControl does anything at all. Together with InputEqualizers,
        /// it also decides which input channels the equalizer and delays panels list.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SourcesProperty = System.Windows.DependencyProperty.Register("Sources", typeof(CSource[]), typeof(InputAdvancedSettingsPanel),
            new System.Windows.FrameworkPropertyMetadata());

        public CSource[] Sources
        {
            get { return (CSource[])GetValue(SourcesProperty); }
            set { SetValue(SourcesProperty, value); }
        }

        /// <summary>
        /// Used twice: as a filter when building the channel list, and as the list handed to the
        /// equalizer panel. When it is null, the channel list and the monitor panel's sources,
        /// outputs and mixers are all left unset, and the equalizer grid is disabled.
        /// </summary>
        public static readonly System.Windows.DependencyProperty InputEqualizersProperty = System.Windows.DependencyProperty.Register("InputEqualizers", typeof(List<CInputEqualizer>),
            typeof(InputAdvancedSettingsPanel), new System.Windows.FrameworkPropertyMetadata());

        public List<CInputEqualizer> InputEqualizers
        {
            get { return (List<CInputEqualizer>)GetValue(InputEqualizersProperty); }
            set { SetValue(InputEqualizersProperty, value); }
        }

        /// <summary>
        /// The delays panel receives this same list instance, so changes made there, such as the
        /// restore that sets DelayInSamples to 0, are also seen through this property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty InputDelaysProperty = System.Windows.DependencyProperty.Register("InputDelays", typeof(List<CInputDelay>),
            typeof(InputAdvancedSettingsPanel), new System.Windows.FrameworkPropertyMetadata());

        public List<CInputDelay> InputDelays
        {
            get { return (List<CInputDelay>)GetValue(InputDelaysProperty); }
            set { SetValue(InputDelaysProperty, value); }
        }

        /// <summary>
        /// Only forwarded to the monitor panel, and only from inside the block that requires both
        /// Sources and InputEqualizers to be non-null.
        /// </summary>
        public static readonly System.Windows.DependencyProperty OutputChannelsProperty = System.Windows.DependencyProperty.Register("OutputChannels", typeof(COutputChannel[]),
            typeof(InputAdvancedSettingsPanel), new System.Windows.FrameworkPropertyMetadata());

        public COutputChannel[] OutputChannels
        {
            get { return (COutputChannel[])GetValue(OutputChannelsProperty); }
            set { SetValue(OutputChannelsProperty, value); }
        }

        /// <summary>
        /// Same path as OutputChannels: reaches the monitor panel only when Sources and
        /// InputEqualizers are both set.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MixersProperty = System.Windows.DependencyProperty.Register("Mixers", typeof(CMixer[,]), typeof(InputAdvancedSettingsPanel),
            new System.Windows.FrameworkPropertyMetadata());

        public CMixer[,] Mixers
        {
            get { return (CMixer[,])GetValue(MixersProperty); }
            set { SetValue(MixersProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty ZoneProperty = System.Windows.DependencyProperty.Register("Zone", typeof(CZone), typeof(InputAdvancedSettingsPanel),
            new System.Windows.PropertyMetadata());

        public CZone Zone
        {
            get { return (CZone)GetValue(ZoneProperty); }
            set { SetValue(ZoneProperty, value); }
        }

        /// <summary>
        /// Forwarded to the monitor panel only when it is a memory key (above 0). Otherwise
        /// the monitor panel keeps whatever key it already had.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CurrentMemoryKeyProperty = System.Windows.DependencyProperty.Register("CurrentMemoryKey", typeof(byte),
    typeof(InputAdvancedSettingsPanel), new System.Windows.PropertyMetadata());
        public byte CurrentMemoryKey
        {
            get { return (byte)GetValue(CurrentMemoryKeyProperty); }
            set { SetValue(CurrentMemoryKeyProperty, value); }
        }

        /// <summary>
        /// The command properties are plain properties that SetCommands copies to the children
        /// once, so they must be assigned before the template is applied.
        /// </summary>
        public CommandRequest.RelayCommand<CommandRequest.CommandArgsInputEqualizerSection> SectionChangedCommand { get; set; }

        public CommandRequest.RelayCommand<CommandRequest.CommandArgsInputEqualizerType> TypeChangedCommand { get; set; }

        /// <summary>
        /// Given to the equalizer panel as its BypassRestoreChangedCommand.
        /// </summary>
        public CommandRequest.RelayCommand<CommandRequest.CommandArgsInputEqualizerBypassRestore> BypassRestoreInputChangedCommand { get; set; }

        public CommandRequest.RelayCommand<CommandRequest.CommandArgsInputDelayInSample> DelayInSamplesCommand { get; set; }

        /// <summary>
        /// Given to the monitor panel, not to the equalizer panel, despite sitting beside the input
        /// bypass command.
        /// </summary>
        public CommandRequest.RelayCommand<CommandRequest.CommandArgsEqualizerBypassRestore> BypassRestoreOutputChangedCommand { get; set; }

        /// <summary>
        /// Besides being forwarded, it controls the monitor grid. That grid is enabled only when
        /// this value and its AudioDeviceMonitor are both non-null.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AudioDeviceConfigurationProperty = System.Windows.DependencyProperty.Register(
    "AudioDeviceConfiguration", typeof(AudioDeviceConfiguration), typeof(InputAdvancedSettingsPanel), new System.Windows.FrameworkPropertyMetadata());

        public AudioDeviceConfiguration AudioDeviceConfiguration
        {
            get { return (AudioDeviceConfiguration)GetValue(AudioDeviceConfigurationProperty); }
            set { SetValue(AudioDeviceConfigurationProperty, value); }
        }

        public CommandRequest.RelayCommand<CommandRequest.CommandArgsAudioDeviceMonitorProbe> AudioDeviceMonitorProbeChangedCommand { get; set; }


        public static readonly System.Windows.DependencyProperty AudioAndGraphSettingsManagerProperty = System.Windows.DependencyProperty.Register(
    "AudioAndGraphSettingsManager", typeof(AudioAndGraphSettingsManager), typeof(InputAdvancedSettingsPanel), new System.Windows.FrameworkPropertyMetadata());

        public AudioAndGraphSettingsManager AudioAndGraphSettingsManager
        {
            get { return (AudioAndGraphSettingsManager)GetValue(AudioAndGraphSettingsManagerProperty); }
            set { SetValue(AudioAndGraphSettingsManagerProperty, value); }
        }

        /// <summary>
        /// Never raised by this class itself. OnApplyTemplate adds the handlers attached at that
        /// moment to the equalizer and delays panels, so only subscribers attached before then
        /// receive their notifications.
        /// </summary>
        public event DataChangedEventHandler DataChanged;

        private ILanguagePack languagePack;
        /// <summary>
        /// Setting this does nothing by itself. The pack reaches the title, the tab captions and
        /// the children only through OnApplyTemplate.
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get { return languagePack; }
            set { languagePack = value; }
        }

        private byte samplingFrequency;
        /// <summary>
        /// Stored only. It is copied to the equalizer and delays panels in SetSamplingFrequency
        /// during OnApplyTemplate.
        /// </summary>
        public byte SamplingFrequency
        {
            get { return samplingFrequency; }
            set { samplingFrequency = value; }
        }

        /// <summary>
        /// Subscribe before the template is applied. The handlers present at that moment are what
        /// the child panels' help buttons will call.
        /// </summary>
        public event HelpRequestEventHandler HelpClicked;

        /// <summary>
        /// Template parts looked up by name. Any of them may be null when the template lacks that
        /// name, and each use here checks for that.
        /// </summary>
        private System.Windows.Controls.Grid PART_AudioMonitorContentGrid;
        private System.Windows.Controls.Grid PART_EqualizerContentGrid;
        private System.Windows.Controls.Grid PART_DelaysContentGrid;
        private System.Windows.Controls.TextBlock PART_EqualizerTabTextBox;
        private System.Windows.Controls.TextBlock PART_DelaysTabTextBox;
        //Input monitor panel.
        private MonitorPanel PART_InputMonitorPanel;
        //Equalizer panel.
        private InputEqualizerPanel PART_InputEqualizerPanel;
        //Delays panel.
        private InputDelaysPanel PART_InputDelaysPanel;

        /// <summary>
        /// Makes WPF look up the default style keyed by this type. The template that supplies the
        /// PART_ names comes from there.
        /// </summary>
        static InputAdvancedSettingsPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InputAdvancedSettingsPanel),
                new FrameworkPropertyMetadata(typeof(InputAdvancedSettingsPanel)));
        }

        /// <summary>
        /// Parts must be found and handlers chained before the Set* calls, because each Set* skips
        /// children that are null. The delays panel gets InputChannels before InputDelays and
        /// redraws on each assignment; it builds clusters only once both are present.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_AudioMonitorContentGrid = GetTemplateChild("PART_AudioMonitorContentGrid") as System.Windows.Controls.Grid;

            PART_EqualizerTabTextBox = GetTemplateChild("PART_EqualizerTabTextBox") as System.Windows.Controls.TextBlock;

            PART_DelaysTabTextBox = GetTemplateChild("PART_DelaysTabTextBox") as System.Windows.Controls.TextBlock;

            PART_EqualizerContentGrid = GetTemplateChild("PART_EqualizerContentGrid") as System.Windows.Controls.Grid;

            PART_DelaysContentGrid = GetTemplateChild("PART_DelaysContentGrid") as System.Windows.Controls.Grid;


            PART_InputMonitorPanel = GetTemplateChild("PART_InputMonitorPanel") as MonitorPanel;
            if (PART_InputMonitorPanel != null)
            {
                // The monitor's mode and visibility settings are applied on its Loaded event
                // rather than here.
                PART_InputMonitorPanel.Loaded += PART_InputMonitorPanel_Loaded;

                // Adds this control's HelpClicked delegate as it is right now. If nothing is
                // attached yet, nothing is forwarded, and handlers added later are not passed on.
                PART_InputMonitorPanel.HelpClicked += HelpClicked;
            }

            PART_InputEqualizerPanel = GetTemplateChild("PART_InputEqualizerPanel") as InputEqualizerPanel;
            if (PART_InputEqualizerPanel != null)
            {
                PART_InputEqualizerPanel.HelpClicked += HelpClicked;

                // Chained the same way as HelpClicked: the child's data changes go straight to
                // this control's subscribers at the time of this call.
                PART_InputEqualizerPanel.DataChanged += DataChanged;
            }

            PART_InputDelaysPanel = GetTemplateChild("PART_InputDelaysPanel") as InputDelaysPanel;
            if (PART_InputDelaysPanel != null)
            {
                PART_InputDelaysPanel.HelpClicked += HelpClicked;

                PART_InputDelaysPanel.DataChanged += DataChanged;
            }

            // Runs before any data is pushed down; it only reads this control's own properties.
            DrawControl();

            SetSourcesInputsOutputsMixers();

            SetInputEqualizers();

            SetInputDelays();

            SetLanguagePack();

            SetAudioDeviceConfigAndElectricSettings();

            SetSamplingFrequency();

            SetCommands();

            SetStrings();

        }

        /// <summary>
        /// Without a language pack, the title and the two tab captions keep their current values.
        /// </summary>
        private void SetStrings()
        {
            if (LanguagePack == null)
            {
                return;
            }

            Title = CultureManager.GetString(LanguagePack, "32.0");

            if (PART_EqualizerTabTextBox != null)
            {
                PART_EqualizerTabTextBox.Text = CultureManager.GetString(LanguagePack, "31.1.1");
            }

            if (PART_DelaysTabTextBox != null)
            {
                PART_DelaysTabTextBox.Text = CultureManager.GetString(LanguagePack, "31.4.1");
            }
        }

        /// <summary>
        /// Builds the channel list from enabled sources, keeping only enabled channels that have a
        /// matching equalizer, meaning one whose SourceRef equals the source Key and whose
        /// InputChannelRef equals the channel Key. For example, a source with three enabled
        /// channels and equalizers for just the first and third yields two channels. Nothing is
        /// forwarded at all unless Sources and InputEqualizers are both non-null.
        /// </summary>
        private void SetSourcesInputsOutputsMixers()
        {

            if ((Sources != null) && (InputEqualizers != null))
            {
                List<CInputChannel> listInputChannels = new List<CInputChannel>();
                for (int s = 0; s < Sources.Length; s++)
                {
                    if ((Sources[s].IsEnabled != CSource.SOURCE_DISABLED) &&
                        (Sources[s].IsEnabled != CSource.SOURCE_ALWAYS_DISABLED))
                    {
                        for (int ic = 0; ic < Sources[s].InputChannels.Length; ic++)
                        {
                            if ((Sources[s].InputChannels[ic].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED) &&
                                (Sources[s].InputChannels[ic].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED))
                            {
                                for (int t = 0; t < InputEqualizers.Count; t++)
                                {
                                    if ((InputEqualizers[t].SourceRef == Sources[s].Key) &&
                                        (InputEqualizers[t].InputChannelRef == Sources[s].InputChannels[ic].Key))
                                    {
                                        listInputChannels.Add((CInputChannel)Sources[s].InputChannels[ic]);

                                        // Stops at the first matching equalizer, so a channel is
                                        // added once even if several equalizers match it.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                if (PART_InputEqualizerPanel != null)
                {
                    // Each of the two panels gets its own array made by a separate ToArray call.
                    PART_InputEqualizerPanel.InputChannels = listInputChannels.ToArray();
                }

                if (PART_InputDelaysPanel != null)
                {
                    PART_InputDelaysPanel.InputChannels = listInputChannels.ToArray();
                }

                // Each assignment below is skipped when its value is null or zero, so the monitor
                // panel keeps what it already holds.
                if (PART_InputMonitorPanel != null)
                {
                    if (Sources != null)
                    {
                        PART_InputMonitorPanel.Sources = Sources;
                    }

                    if (OutputChannels != null)
                    {
                        PART_InputMonitorPanel.OutputChannels = OutputChannels;
                    }

                    if (Mixers != null)
                    {
                        PART_InputMonitorPanel.Mixers = Mixers;
                    }

                    if (CurrentMemoryKey > 0)
                    {
                        PART_InputMonitorPanel.CurrentMemoryKey = CurrentMemoryKey;
                    }
                }
            }
        }

        /// <summary>
        /// Skipped when InputEqualizers is null, leaving the equalizer panel's own list in place.
        /// </summary>
        private void SetInputEqualizers()
        {
            if ((PART_InputEqualizerPanel != null) && (InputEqualizers != null))
            {
                PART_InputEqualizerPanel.InputEqualizers = InputEqualizers;
            }
        }

        /// <summary>
        /// Setting this on the delays panel makes it rebuild its clusters, now that InputChannels
        /// was given to it just before.
        /// </summary>
        private void SetInputDelays()
        {
            if ((PART_InputDelaysPanel != null) && (InputDelays != null))
            {
                PART_InputDelaysPanel.InputDelays = InputDelays;
            }
        }

        /// <summary>
        /// Null values are skipped, so the monitor panel keeps its earlier configuration and
        /// settings manager.
        /// </summary>
        private void SetAudioDeviceConfigAndElectricSettings()
        {
            if (PART_InputMonitorPanel != null)
            {
                if (AudioDeviceConfiguration != null)
                {
                    PART_InputMonitorPanel.AudioDeviceConfiguration = AudioDeviceConfiguration;
                }

                if (AudioAndGraphSettingsManager != null)
                {
                    PART_InputMonitorPanel.AudioAndGraphSettingsManager = AudioAndGraphSettingsManager;
                }
            }
        }

        /// <summary>
        /// On the delays panel, this assignment also applies the pack to its clusters and refreshes
        /// its title and tooltips.
        /// </summary>
        private void SetLanguagePack()
        {
            if (PART_InputEqualizerPanel != null)
            {
                PART_InputEqualizerPanel.LanguagePack = languagePack;
            }

            if (PART_InputDelaysPanel != null)
            {
                PART_InputDelaysPanel.LanguagePack = LanguagePack;
            }

            if (PART_InputMonitorPanel != null)
            {
                PART_InputMonitorPanel.LanguagePack = languagePack;
            }
        }

        /// <summary>
        /// Maps this control's commands onto the child names. On the delays panel, the assignment
        /// also pushes the command into every existing cluster.
        /// </summary>
        private void SetCommands()
        {
            if (PART_InputEqualizerPanel != null)
            {
                PART_InputEqualizerPanel.SectionChangedCommand = SectionChangedCommand;

                PART_InputEqualizerPanel.TypeChangedCommand = TypeChangedCommand;

                PART_InputEqualizerPanel.BypassRestoreChangedCommand = BypassRestoreInputChangedCommand;
            }

            if (PART_InputDelaysPanel != null)
            {
                PART_InputDelaysPanel.DelayInSamplesCommand = DelayInSamplesCommand;
            }

            if (PART_InputMonitorPanel != null)
            {
                PART_InputMonitorPanel.AudioDeviceMonitorProbeChangedCommand = AudioDeviceMonitorProbeChangedCommand;

                PART_InputMonitorPanel.BypassRestoreOutputChangedCommand = BypassRestoreOutputChangedCommand;
            }
        }

        /// <summary>
        /// The delays panel's setter passes the frequency to each cluster it has already built.
        /// </summary>
        private void SetSamplingFrequency()
        {
            if (PART_InputEqualizerPanel != null)
            {
                PART_InputEqualizerPanel.SamplingFrequency = SamplingFrequency;
            }

            if (PART_InputDelaysPanel != null)
            {
                PART_InputDelaysPanel.SamplingFrequency = SamplingFrequency;
            }
        }

        /// <summary>
        /// Returns early when Sources is null, so the grids then keep whatever IsEnabled the
        /// template gives them. Otherwise each grid is enabled only when its data is present.
        /// </summary>
        private void DrawControl()
        {
            if (Sources == null)
            {
                return;
            }

            if (PART_AudioMonitorContentGrid != null)
            {
                if (AudioDeviceConfiguration != null)
                {
                    PART_AudioMonitorContentGrid.IsEnabled = (AudioDeviceConfiguration.AudioDeviceMonitor == null) ? false : true;
                }
                else
                {
                    PART_AudioMonitorContentGrid.IsEnabled = false;
                }
            }

            if (PART_EqualizerContentGrid != null)
            {
                PART_EqualizerContentGrid.IsEnabled = (InputEqualizers == null) ? false : true;
            }

            if (PART_DelaysContentGrid != null)
            {
                PART_DelaysContentGrid.IsEnabled = (InputDelays == null) ? false : true;
            }
        }

        /// <summary>
        /// The monitor panel is reset through ResetDravoNixHelper, while the other two panels get
        /// their own Destroyer.
        /// </summary>
        public void Destroyer()
        {
            if (PART_InputMonitorPanel != null)
            {
                PART_InputMonitorPanel.ResetDravoNixHelper();
            }

            if (PART_InputEqualizerPanel != null)
            {
                PART_InputEqualizerPanel.Destroyer();
            }

            if (PART_InputDelaysPanel != null)
            {
                PART_InputDelaysPanel.Destroyer();
            }
        }

        /// <summary>
        /// Fixes the monitor in Input mode and hides its mode, probe and graph-resize controls.
        /// Loaded fires each time the panel enters the visual tree, so these settings are applied
        /// again every time.
        /// </summary>
        private void PART_InputMonitorPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (PART_InputMonitorPanel != null)
            {
                PART_InputMonitorPanel.ModeToSelect = (byte)MonitorPanel.Mode.Input;
                PART_InputMonitorPanel.ModeVisibility = Visibility.Hidden;
                PART_InputMonitorPanel.MonitorProbesVisibility = Visibility.Hidden;
                PART_InputMonitorPanel.GraphResizeButtonVisibility = Visibility.Hidden;
            }
        }
    }
}
