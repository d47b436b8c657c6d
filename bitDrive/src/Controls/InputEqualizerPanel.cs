/*
 * Edits the equalizer of one input channel at a time inside a templated WPF control.
 * OnApplyTemplate wires the optional template parts, builds one radio button per enabled channel
 * and picks a starting channel, whose equalizer becomes SelectedInputEqualizer. Each change of
 * that property snapshots it into prevInputEqualizer, rebuilds the type list, and recreates a
 * parametric view, graphic view or empty panel in the content grid before handing the view the
 * section command. Most user edits raise DataChanged with the snapshot as the old state, copy the
 * edited state into the snapshot, and send the change through a RelayCommand carrying SourceRef
 * and InputChannelRef. The isDataUpdating flag is set while InputEqualizers or
 * SelectedInputEqualizer is assigned through their setters, and the handlers use it to ignore
 * events caused by that assignment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CommandRequest;

namespace Controls
{
    /// <summary>
    /// Takes its template from the style keyed by its own type, set in the static constructor.
    /// Every part lookup in OnApplyTemplate is optional. DrawEqualizerControl, however, uses the
    /// type, bypass and restore parts whenever the content grid part is present.
    /// </summary>
    public class InputEqualizerPanel : Control, Culture.ILanguage, Interfaces.IDestroyer, DataInterfaces.INotifyDataChanged
    {
        /// <summary>
        /// Has a private setter and is filled only by SetStrings from language key 31.1, so it
        /// stays empty until a LanguagePack is assigned.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(InputEqualizerPanel), new FrameworkPropertyMetadata
                (
                string.Empty
                ));
        public string Title { get => (string)GetValue(TitleProperty); private set => SetValue(TitleProperty, value); }

        /*
        ================================================
        InputChannels
        ================================================
        */

        private byte currentInputChannel;
        /// <summary>
        /// Zero-based index into InputChannels, not a channel Key. SelectedSection turns it into an
        /// InputChannelRef by adding one. Writing it here changes no selection;
        /// UpdateCurrentInputChannelAndSelectedInputEqualizer sets both the index and the matching
        /// equalizer.
        /// </summary>
        public byte CurrentInputChannel { get => currentInputChannel; set => currentInputChannel = value; }

        /*
        ================================================
        InputEqualizerTypes
        ================================================
        */

        public static readonly DependencyProperty InputEqualizerTypesCollectionProperty = DependencyProperty.Register(
            "InputEqualizerTypesCollection", typeof(ObservableCollection<InputEqualizerTypeItem>), typeof(InputEqualizerPanel), new PropertyMetadata());
        /// <summary>
        /// InitializeEqualizerTypesCollection replaces this collection with a new instance on every
        /// selection change, so it only ever offers the types listed in the selected equalizer's
        /// TypeMaskCollection.
        /// </summary>
        public ObservableCollection<InputEqualizerTypeItem> InputEqualizerTypesCollection { get => (ObservableCollection<InputEqualizerTypeItem>)GetValue(InputEqualizerTypesCollectionProperty); private set => SetValue(InputEqualizerTypesCollectionProperty, value); }
        public static readonly DependencyProperty InputEqualizersProperty = DependencyProperty.Register(
            "InputEqualizers", typeof(List<DataModels.CInputEqualizer>), typeof(InputEqualizerPanel), new FrameworkPropertyMetadata
            (
                default(List<DataModels.CInputEqualizer>)    
            ));
        /// <summary>
        /// Raises isDataUpdating only while SetValue runs. No change callback is registered for
        /// this property, so a new list takes effect only in later code that reads it, such as the
        /// next selection change or export.
        /// </summary>
        public List<DataModels.CInputEqualizer> InputEqualizers { get => (List<DataModels.CInputEqualizer>)GetValue(InputEqualizersProperty); set { isDataUpdating = true; SetValue(InputEqualizersProperty, value); isDataUpdating = false; }  }
        public static readonly DependencyProperty SelectedInputEqualizerProperty = DependencyProperty.Register(
            "SelectedInputEqualizer", typeof(DataModels.CInputEqualizer), typeof(InputEqualizerPanel), new FrameworkPropertyMetadata
            (
                new PropertyChangedCallback(OnSelectedInputEqualizerChanged)
            ));
        /// <summary>
        /// WPF runs OnSelectedInputEqualizerChanged synchronously inside SetValue, so the whole
        /// rebuild happens with isDataUpdating true, and combo box, toggle and view events fired
        /// during it are ignored. A binding writes the dependency property directly and bypasses
        /// this wrapper, so in that case the flag stays false.
        /// </summary>
        public DataModels.CInputEqualizer SelectedInputEqualizer { get => (DataModels.CInputEqualizer)GetValue(SelectedInputEqualizerProperty); set { isDataUpdating = true; SetValue(SelectedInputEqualizerProperty, value); isDataUpdating = false; } }
        /// <summary>
        /// Rebuilds the panel for a new selection in a fixed order: snapshot, type list, redraw,
        /// commands. SetCommands must come after DrawEqualizerControl, because the views it fills
        /// in are created there.
        /// </summary>
        private static void OnSelectedInputEqualizerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InputEqualizerPanel panel = d as InputEqualizerPanel;

            // This clone is the baseline that later DataChanged events report as the old state. It
            // becomes null when the selection is cleared.
            panel.prevInputEqualizer = panel.SelectedInputEqualizer?.Clone() as DataModels.CInputEqualizer;

            // The type list is rebuilt before drawing so the combo box only offers the type codes
            // this equalizer allows.
            panel.InitializeEqualizerTypesCollection();

            bool index_is_disabled = false;
            if (panel.InputEqualizers != null && panel.SelectedInputEqualizer != null)
            {
                foreach(var eq in panel.InputEqualizers)
                {
                    if(eq.InputChannelRef == panel.currentInputChannel + 1)
                    {
                        index_is_disabled = true;
                        panel.Foreground = Brushes.White;
                        break;
                    }
                }
            }

            if(!index_is_disabled)
            {
                panel.Foreground = Brushes.White;
            }

            panel.DrawEqualizerControl();

            panel.SetCommands();
        }
        public static readonly DependencyProperty InputChannelsProperty = DependencyProperty.Register(
            "InputChannels", typeof(DataModels.CInputChannel[]), typeof(InputEqualizerPanel), new FrameworkPropertyMetadata
            (
                default(DataModels.CInputChannel[])
            ));
        public DataModels.CInputChannel[] InputChannels { get => (DataModels.CInputChannel[])GetValue(InputChannelsProperty); set => SetValue(InputChannelsProperty, value); }
        public static readonly DependencyProperty SelectedSectionProperty = DependencyProperty.Register(
            "SelectedSection", typeof(DataInterfaces.BiquadSection), typeof(InputEqualizerPanel), new FrameworkPropertyMetadata
            (
                default(DataInterfaces.BiquadSection)
            ));
        public DataInterfaces.BiquadSection SelectedSection
        {
            get
            {
                // Looks up the equalizer whose InputChannelRef equals CurrentInputChannel plus
                // one. For example, index 0 matches ref 1. Type 1 reads the section from the
                // parametric view and type 2 from the graphic view. Any other type, no match, or a
                // view that is not built gives null.
                switch (InputEqualizers.Find(x => x.InputChannelRef.Equals(CurrentInputChannel + 1))?.Type)
                {
                    case 1:
                        return parametric_input_equalizer_view?.SelectedSection;
                    case 2:
                        return graphic_input_equalizer_view?.SelectedSection;
                }
                return null;
            }
        }
        private byte samplingFrequency;
        public byte SamplingFrequency { get => samplingFrequency; set => samplingFrequency = value; }
        public Window Owner { get; set; }
        private RelayCommand<CommandArgsInputEqualizerSection> sectionChangedCommand;
        /// <summary>
        /// The setter immediately pushes the command into whichever view is currently built. A
        /// command assigned after the template has been applied therefore still reaches the
        /// existing view.
        /// </summary>
        public RelayCommand<CommandArgsInputEqualizerSection> SectionChangedCommand { get => sectionChangedCommand; set { sectionChangedCommand = value; SetCommands(); } }
        /// <summary>
        /// Both TypeChangedCommand and BypassRestoreChangedCommand are tested with CanExecute(null)
        /// and then executed with a filled argument object. When one is null, the matching send is
        /// skipped without notice.
        /// </summary>
        public RelayCommand<CommandArgsInputEqualizerType> TypeChangedCommand { get; set; }
        public RelayCommand<CommandArgsInputEqualizerBypassRestore> BypassRestoreChangedCommand { get; set; }
        /// <summary>
        /// Raised with an old and a new object, either a whole equalizer or a single section. Each
        /// raise is followed by copying the new state into prevInputEqualizer, so the next event's
        /// old state is this event's new state.
        /// </summary>
        public event DataInterfaces.DataChangedEventHandler DataChanged;

        private Culture.ILanguagePack languagePack;
        public Culture.ILanguagePack LanguagePack
        {
            get => languagePack;
            // Assigning a pack refreshes the title, the type item labels and the tooltips at once.
            set
            {
                languagePack = value;
                SetStrings();
            }
        }

        /// <summary>
        /// Snapshot used as the old side of every DataChanged event. The order matters: raise the
        /// event first, then CopyFrom the current state; swapping the two would report identical
        /// old and new values.
        /// </summary>
        private DataModels.CInputEqualizer prevInputEqualizer;

        private Grid equalizerInputChannelsGrid;
        private Grid PART_InputSelectionContentGrid;

        private ComboBox PART_EqualizerType;
        private ToggleButton PART_EqualizerBypassToggleButton;
        private Button PART_EqualizerRestoreButton;
        private Grid PART_ContentGrid;
        private Button PART_ExportButton;

        /// <summary>
        /// After DrawEqualizerControl at most one of these is non-null, because Destroyer clears
        /// both before the view for the current type is built.
        /// </summary>
        private ParametricInputEqualizerView parametric_input_equalizer_view;
        private GraphicInputEqualizerView graphic_input_equalizer_view;

        private Button PART_HelpButton;
        public Help.HelpId HelpId { get; set; }
        public event Help.HelpRequestEventHandler HelpClicked;

        /// <summary>
        /// Holds the most recent export dialog; each click of the export button replaces it.
        /// </summary>
        private DialogBase dialogBase;
        /// <summary>
        /// Set only by the InputEqualizers and SelectedInputEqualizer setters around SetValue.
        /// Handlers check it to skip events caused by those programmatic assignments.
        /// </summary>
        private bool isDataUpdating;

        static InputEqualizerPanel()
        {
            // Makes the control look up its default style under its own type, which supplies the
            // PART_ elements found in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InputEqualizerPanel), new FrameworkPropertyMetadata(typeof(InputEqualizerPanel)));
        }

        public InputEqualizerPanel()
        {

        }

        /// <summary>
        /// Each part is looked up by name and wired only if present. After that, DrawControl builds
        /// the channel list, the channel update selects an equalizer (which triggers the change
        /// callback and a redraw), and SetCommands and SetToolTips run last.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_InputSelectionContentGrid = GetTemplateChild("PART_InputSelectionContentGrid") as Grid;

            PART_EqualizerType = GetTemplateChild("PART_EqualizerType") as ComboBox;
            if (PART_EqualizerType != null)
            {
                PART_EqualizerType.SelectionChanged += PART_EqualizerType_SelectionChanged;
            }

            PART_EqualizerBypassToggleButton = GetTemplateChild("PART_EqualizerBypassToggleButton") as ToggleButton;
            if (PART_EqualizerBypassToggleButton != null)
            {
                // Tooltips on these buttons stay visible while the buttons are disabled, which
                // DrawEqualizerControl and SetExportButtonLayout do when there is no data or no
                // export target.
                ToolTipService.SetShowOnDisabled(PART_EqualizerBypassToggleButton, true);
                PART_EqualizerBypassToggleButton.Checked += PART_EqualizerBypassToggleButton_CheckedUnchecked;
                PART_EqualizerBypassToggleButton.Unchecked += PART_EqualizerBypassToggleButton_CheckedUnchecked;
            }

            PART_EqualizerRestoreButton = GetTemplateChild("PART_EqualizerRestoreButton") as Button;
            if (PART_EqualizerRestoreButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_EqualizerRestoreButton, true);
                PART_EqualizerRestoreButton.Click += PART_EqualizerRestoreButton_Click;
            }

            PART_ContentGrid = GetTemplateChild("PART_ContentGrid") as Grid;

            PART_ExportButton = GetTemplateChild("PART_ExportButton") as Button;
            if(PART_ExportButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_ExportButton, true);
                PART_ExportButton.Click += PART_ExportButton_Clicked;
            }

            PART_HelpButton = GetTemplateChild("PART_HelpButton") as Button;
            if (PART_HelpButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_HelpButton, true);
                // Forwards the button as sender together with the configured HelpId; nothing else
                // happens here.
                PART_HelpButton.Click += (ls, le) => { HelpClicked?.Invoke(ls, HelpId); };
            }

            // Delete presses bubbling up from focused children, such as the channel radio buttons,
            // reach this handler.
            KeyDown += EqualizerPanel_KeyDown;

            DrawControl();

            // Starts from the stored index, which may move to the first enabled channel if the
            // stored one is disabled.
            UpdateCurrentInputChannelAndSelectedInputEqualizer(currentInputChannel);

            SetCommands();

            SetToolTips();
        }

        /// <summary>
        /// Does nothing until a pack is set. Only items with codes 0, 1 and 2 get a label; other
        /// codes are left as they are.
        /// </summary>
        private void SetStrings()
        {
            if (LanguagePack == null) return;

            Title = Culture.CultureManager.GetString(LanguagePack, "31.1");
            if (InputEqualizerTypesCollection != null)
            {
                for (int i = 0; i < InputEqualizerTypesCollection.Count; i++)
                {
                    switch (InputEqualizerTypesCollection[i].ItemValue)
                    {
                        case 0:
                            InputEqualizerTypesCollection[i].ItemDisplay = Culture.CultureManager.GetString(LanguagePack, "31.2.1");
                            break;
                        case 1:
                            InputEqualizerTypesCollection[i].ItemDisplay = Culture.CultureManager.GetString(LanguagePack, "31.2.2");
                            break;
                        case 2:
                            InputEqualizerTypesCollection[i].ItemDisplay = Culture.CultureManager.GetString(LanguagePack, "31.2.3");
                            break;
                        default:
                            break;
                    }
                }
            }

            SetToolTips();
        }

        /// <summary>
        /// Called both from OnApplyTemplate and from SetStrings, so tooltips appear whichever of
        /// template and language pack arrives last.
        /// </summary>
        private void SetToolTips()
        {
            if (PART_EqualizerBypassToggleButton != null) PART_EqualizerBypassToggleButton.ToolTip = Culture.CultureManager.GetString(LanguagePack, "100.19");
            if (PART_EqualizerRestoreButton != null) PART_EqualizerRestoreButton.ToolTip = Culture.CultureManager.GetString(LanguagePack, "100.20");

            if (PART_ExportButton != null) PART_ExportButton.ToolTip = Culture.CultureManager.GetString(LanguagePack, "100.11");

            if (PART_HelpButton != null) PART_HelpButton.ToolTip = Culture.CultureManager.GetString(LanguagePack, "100.12");
        }

        /// <summary>
        /// The code treats SelectedInputEqualizer.Type as already holding the newly chosen type,
        /// because the No branch restores it from RemovedItems. Events during programmatic updates,
        /// or with no selection, are ignored.
        /// </summary>
        private void PART_EqualizerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedInputEqualizer == null || isDataUpdating) return;
            // Confirmation is only needed when switching to graphic and some section is off its
            // default frequency or Q, or is not a bell. Otherwise the sections can be kept as they
            // are.
            if (SelectedInputEqualizer.Type == (byte)DataModels.EqualizerType.Graphic && NeedSectionsChange4GraphicEqualizer())
            {
                if (DialogMessageBox.Show(Culture.CultureManager.GetString(LanguagePack, "4.0.1.1"), Culture.CultureManager.GetString(LanguagePack, "4.0.1"), Culture.CultureManager.GetButtonsString(LanguagePack), DialogBase.DialogBaseVisibleButtons.YesNo, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this)) == DialogBase.DialogBaseResult.Yes)
                {
                    // Detaches the section command from the view built for the previous type
                    // before the sections are rewritten; SetCommands further down attaches it to
                    // the newly drawn view.
                    if (prevInputEqualizer != null)
                    {
                        if (prevInputEqualizer.Type == (byte)DataModels.EqualizerType.Parametric && parametric_input_equalizer_view != null)
                            parametric_input_equalizer_view.SectionChangedCommand = null;
                        else if (prevInputEqualizer.Type == (byte)DataModels.EqualizerType.Graphic && graphic_input_equalizer_view != null)
                            graphic_input_equalizer_view.SectionChangedCommand = null;
                    }

                    // Resets the sections and raises a DataChanged per changed section, then sends
                    // every section in one section command.
                    ParseSections4GraphicEqualizer();
                    SendSections();

                }
                else
                {
                    // The handler is unhooked while the old type is written back to both the model
                    // and the combo box, so the revert does not re-enter this method. It is hooked
                    // again afterwards.
                    if (PART_EqualizerType != null)
                        PART_EqualizerType.SelectionChanged -= PART_EqualizerType_SelectionChanged;
                    SelectedInputEqualizer.Type = ((InputEqualizerTypeItem)e.RemovedItems[0]).ItemValue;
                    PART_EqualizerType.SelectedValue = ((InputEqualizerTypeItem)e.RemovedItems[0]).ItemValue;
                    if (PART_EqualizerType != null)
                        PART_EqualizerType.SelectionChanged += PART_EqualizerType_SelectionChanged;
                }
            }

            // Runs on both answers. After a No, the view is redrawn for the restored type, and the
            // type command below sends that restored type.
            DrawEqualizerControl();
            SetCommands();
            // Reports the whole equalizer as changed and then syncs the snapshot, so later section
            // events compare against the post-switch state.
            DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevInputEqualizer, SelectedInputEqualizer));
            prevInputEqualizer.CopyFrom(SelectedInputEqualizer);

            // The type command goes out after the DataChanged event and after any section command
            // sent in the Yes branch.
            if (TypeChangedCommand != null && !isDataUpdating)
            {
                CommandArgsInputEqualizerType commandArgsInputEqualizerType = new CommandArgsInputEqualizerType
                {
                    SourceRef = SelectedInputEqualizer.SourceRef,
                    InputChannelRef = SelectedInputEqualizer.InputChannelRef,
                    Type = SelectedInputEqualizer.Type
                };
                if (TypeChangedCommand.CanExecute(null))
                {
                    TypeChangedCommand.Execute(commandArgsInputEqualizerType);
                }
            }
        }

        /// <summary>
        /// Raises DataChanged, syncs the snapshot and then sends the equalizer's Bypass value with
        /// the channel's SourceRef and InputChannelRef. Events during programmatic updates are
        /// ignored.
        /// </summary>
        private void PART_EqualizerBypassToggleButton_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (isDataUpdating) return;
            DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevInputEqualizer, SelectedInputEqualizer));
            prevInputEqualizer.CopyFrom(SelectedInputEqualizer);

            if (BypassRestoreChangedCommand != null && !isDataUpdating)
            {
                CommandArgsInputEqualizerBypassRestore commandArgsInputEqualizerBypassRestore = new CommandArgsInputEqualizerBypassRestore
                {
                    SourceRef = SelectedInputEqualizer.SourceRef,
                    InputChannelRef = SelectedInputEqualizer.InputChannelRef,
                    BypassRestore = SelectedInputEqualizer.Bypass
                };
                if (BypassRestoreChangedCommand.CanExecute(null))
                {
                    BypassRestoreChangedCommand.Execute(commandArgsInputEqualizerBypassRestore);
                }
            }
        }

        /// <summary>
        /// Builds one item per allowed code in TypeMaskCollection, in mask order, and skips codes
        /// other than 0, 1 and 2. For example, a mask of {0, 2} gives two items with labels 31.2.1
        /// and 31.2.3.
        /// </summary>
        private void InitializeEqualizerTypesCollection()
        {
            if (SelectedInputEqualizer == null) return;
            InputEqualizerTypesCollection = new ObservableCollection<InputEqualizerTypeItem>();
            for (int i = 0; i < SelectedInputEqualizer.TypeMaskCollection.Length; i++)
            {
                switch (SelectedInputEqualizer.TypeMaskCollection[i])
                {
                    case 0:
                        InputEqualizerTypesCollection.Add(new InputEqualizerTypeItem(SelectedInputEqualizer.TypeMaskCollection[i], Culture.CultureManager.GetString(LanguagePack, "31.2.1")));
                        break;
                    case 1:
                        InputEqualizerTypesCollection.Add(new InputEqualizerTypeItem(SelectedInputEqualizer.TypeMaskCollection[i], Culture.CultureManager.GetString(LanguagePack, "31.2.2")));
                        break;
                    case 2:
                        InputEqualizerTypesCollection.Add(new InputEqualizerTypeItem(SelectedInputEqualizer.TypeMaskCollection[i], Culture.CultureManager.GetString(LanguagePack, "31.2.3")));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// After a Yes to the confirmation, every section is reset to defaults. The change is
        /// reported and then announced through the bypass/restore command.
        /// </summary>
        private void PART_EqualizerRestoreButton_Click(object sender, RoutedEventArgs e)
        {
            if (isDataUpdating) return;
            if (DialogMessageBox.Show(Culture.CultureManager.GetString(LanguagePack, "4.0.1.2"), Culture.CultureManager.GetString(LanguagePack, "4.0.1"), Culture.CultureManager.GetButtonsString(LanguagePack), DialogBase.DialogBaseVisibleButtons.YesNo, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this)) == DialogBase.DialogBaseResult.Yes)
            {
                // The current view loses its section command while the sections are rewritten, and
                // SetCommands restores it once all of them are done.
                RemoveCommands();
                
                for(int i = 0; i < SelectedInputEqualizer.Sections.Length; i++)
                {
                    // A parametric section becomes a bell if its mask allows one, otherwise its
                    // first allowed type. A graphic section always becomes a bell. For any other
                    // equalizer type the section type is left unchanged.
                    if (SelectedInputEqualizer.Type == (byte)DataModels.EqualizerType.Parametric)
                    {
                        if(SelectedInputEqualizer.Sections[i].TypeMaskCollection.Contains((byte)DataModels.BiquadType.Bell))
                        {
                            SelectedInputEqualizer.Sections[i].Type = (byte)DataModels.BiquadType.Bell;
                        }
                        else
                        {
                            SelectedInputEqualizer.Sections[i].Type = SelectedInputEqualizer.Sections[i].TypeMaskCollection[0];
                        }
                    }
                    else if(SelectedInputEqualizer.Type == (byte)DataModels.EqualizerType.Graphic)
                    {
                        SelectedInputEqualizer.Sections[i].Type = (byte)DataModels.BiquadType.Bell;
                    }
                    // Defaults are applied after the type is chosen, and Synthesis then recomputes
                    // the section from the new values.
                    SelectedInputEqualizer.Sections[i].SetDefault();
                    SelectedInputEqualizer.Sections[i].Synthesis();
                }

                SetCommands();

                DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevInputEqualizer, SelectedInputEqualizer));
                // After the whole-equalizer event, one section event follows: for the selected
                // section (Key is one-based, so Key 3 maps to index 2), or for the last section
                // when none is selected.
                if (SelectedSection != null)
                {
                    DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevInputEqualizer.Sections[SelectedSection.Key - 1], SelectedSection));
                }
                else
                {
                    DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevInputEqualizer.Sections.Last(), SelectedInputEqualizer.Sections.Last()));
                }

                prevInputEqualizer.CopyFrom(SelectedInputEqualizer);

                // No section command is sent here. Only the bypass/restore command goes out,
                // carrying 0xFF in place of the Bypass value.
                if (BypassRestoreChangedCommand != null)
                {
                    CommandArgsInputEqualizerBypassRestore commandArgsInputEqualizerBypassRestore = new CommandArgsInputEqualizerBypassRestore
                    {
                        SourceRef = SelectedInputEqualizer.SourceRef,
                        InputChannelRef = SelectedInputEqualizer.InputChannelRef,
                        BypassRestore = 0xFF
                    };
                    if (BypassRestoreChangedCommand.CanExecute(null))
                    {
                        BypassRestoreChangedCommand.Execute(commandArgsInputEqualizerBypassRestore);
                    }
                }
            }
        }

        /// <summary>
        /// Enables export only when at least one channel could receive a copy. With no selection,
        /// equalizer list or channel list, the button is disabled.
        /// </summary>
        private void SetExportButtonLayout()
        {
            if (PART_ExportButton != null)
            {
                if (SelectedInputEqualizer == null || InputEqualizers == null || InputChannels == null)
                {
                    PART_ExportButton.IsEnabled = false;
                    return;
                }

                // A channel is excluded if it is the selected one (its Key equals the selected
                // InputChannelRef) or it is disabled. A channel's Key can be added twice; this is
                // harmless because the list is only used with Contains.
                List<int> invalid_eqindex_list = new List<int>();
                for (int i = 0; i < InputChannels.Length; i++)
                {
                    if (InputChannels[i].Key == SelectedInputEqualizer.InputChannelRef)
                    {
                        invalid_eqindex_list.Add(InputChannels[i].Key);
                    }
                    else if(InputChannels[i].IsEnabled == DataModels.CInputChannel.INPUTCHANNEL_DISABLED
                        || InputChannels[i].IsEnabled == DataModels.CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED)
                    {
                        invalid_eqindex_list.Add(InputChannels[i].Key);
                    }

                    // A channel is also excluded when no equalizer matches both its Key and its
                    // SourceRef.
                    if(!InputEqualizers.Exists(o => o.InputChannelRef == InputChannels[i].Key
                        && o.SourceRef == InputChannels[i].SourceRef))
                    {
                        invalid_eqindex_list.Add(InputChannels[i].Key);
                    }
                }

                // Counts channels that were never excluded. For example, with keys 1 to 4, key 1
                // selected, key 2 disabled and key 3 without an equalizer, only key 4 counts, so
                // the button is enabled.
                byte badData2Check = 0;
                for (int i = 0; i < InputChannels.Length; i++)
                {
                    if (!invalid_eqindex_list.Contains(InputChannels[i].Key))
                    {
                        badData2Check++;
                    }
                }

                if (badData2Check > 0)
                {
                    PART_ExportButton.IsEnabled = true;
                }
                else
                {
                    PART_ExportButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Shows a copy dialog listing every valid target channel. On OK, the current channel's
        /// equalizer is copied into each ticked target and sent to it.
        /// </summary>
        private void PART_ExportButton_Clicked(object sender, RoutedEventArgs e)
        {
            int indexCurrentInput = CurrentInputChannel;
            
            List<int> invalid_eqindex_list = new List<int>();

            // The current channel is excluded here by its array position, while
            // SetExportButtonLayout compares Key with InputChannelRef. The other two exclusion
            // rules are the same.
            for (int i = 0; i < InputChannels.Length; i++)
            {
                // skip self
                if(i == indexCurrentInput)
                {
                    invalid_eqindex_list.Add(InputChannels[i].Key);
                }
                else if(InputChannels[i].IsEnabled == DataModels.CInputChannel.INPUTCHANNEL_DISABLED
                    || InputChannels[i].IsEnabled == DataModels.CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED) // skip the one is disabled
                {
                    invalid_eqindex_list.Add(InputChannels[i].Key);
                }

                if (!InputEqualizers.Exists(o => o.InputChannelRef == InputChannels[i].Key
                    && o.SourceRef == InputChannels[i].SourceRef))
                {
                    invalid_eqindex_list.Add(InputChannels[i].Key);
                }
            }

            // Each listed destination uses the channel's Tag as its label.
            List<CopyElement> dests = new List<CopyElement>();
            for (int i = 0; i < InputChannels.Length; i++)
            {
                if (!invalid_eqindex_list.Contains(InputChannels[i].Key))
                {
                    // The CopyElement tag holds the channel's array position. The OK handler uses
                    // that position to look up the channel and then its equalizer.
                    dests.Add(new CopyElement(i, InputChannels[i].Tag, uint.MaxValue, false));
                }
            }

            // The source entry is built the same way, from the current index and that channel's
            // Tag.
            CopyPanel copyPanel = new CopyPanel()
            {
                Style = (Style)TryFindResource("Qualenia.CopyPanelStyle"),
                LanguagePack = LanguagePack,
                SourceCopy = new CopyElement(indexCurrentInput, InputChannels[indexCurrentInput].Tag, uint.MaxValue, false),
                DestinationsCopy = dests.ToArray(),
            };
            dialogBase = new DialogBase
            {
                MaxWidth = 240,
                MaxHeight = 320,
                Autosize = DialogBase.AutosizeType.AutosizeBoth,
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.OkCancel,
                DialogBaseButtonsText = Culture.CultureManager.GetButtonsString(LanguagePack),
                IsToolTip = true,
                DialogContent = copyPanel
            };
            // The source and the destinations are found by matching each channel's Key against
            // the equalizers' InputChannelRef.
            dialogBase.OkEvent += (lo, le) =>
            {
                // The source equalizer is found by Key alone. If none exists, the handler returns
                // before any cursor change.
                DataModels.CInputEqualizer source = InputEqualizers.Find(o => o.InputChannelRef == InputChannels[indexCurrentInput].Key);
                if (source == null) return;

                // Both the Windows Forms cursor and the WPF override cursor show a wait cursor
                // until the loop ends.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                for (int i = 0; i < dests.Count; i++)
                {
                    if (dests[i].IsSelected)
                    { 
                        // Each ticked entry's tag is turned back into a channel index, and the
                        // target equalizer must match both that channel's Key and its SourceRef.
                        DataModels.CInputEqualizer dest = InputEqualizers.Find(o => o.InputChannelRef == InputChannels[(int)dests[i].Tag].Key
                            && o.SourceRef == InputChannels[(int)dests[i].Tag].SourceRef);
                        // Only a successful CopyTo leads to Synthesis and sending. The send result
                        // is not checked, so a failed send does not stop the remaining
                        // destinations.
                        if (source.CopyTo(dest))
                        {
                            dest.Synthesis();
                            SendInputEqualizerCommands(dest);
                            // Blocks for the fixed command delay after each sent destination, so N
                            // successful copies wait N times that delay.
                            System.Threading.Thread.Sleep((int) bitComposer.MainWindow.WAIT_DELAY_COMMAND_INMS);
                        }
                    }
                }

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                Mouse.OverrideCursor = null;
            };

            dialogBase.Show();
        }

        /// <summary>
        /// Sends type, then bypass, then sections, and stops at the first result that is not
        /// ERROR_OK. It returns -1 when the section command is missing or cannot execute.
        /// </summary>
        private int SendInputEqualizerCommands(DataModels.CInputEqualizer equalizerDest)
        {
            // Starts as ERROR_OK, so skipped type and bypass steps do not count as failures.
            int UpdateResult = (int)Link.LinkProtocol.ERR_CODE.ERROR_OK;
            // Each of the first two steps runs only when its command exists, isDataUpdating is
            // false and CanExecute passes; otherwise it is skipped and the next step runs.
            if (TypeChangedCommand != null && !isDataUpdating)
            {
                CommandArgsInputEqualizerType commandArgsInputEqualizerType = new CommandArgsInputEqualizerType
                {
                    SourceRef = equalizerDest.SourceRef,
                    InputChannelRef = equalizerDest.InputChannelRef,
                    Type = equalizerDest.Type
                };
                if (TypeChangedCommand.CanExecute(null))
                {
                    UpdateResult = TypeChangedCommand.Execute(commandArgsInputEqualizerType);
                    if(UpdateResult != (int)Link.LinkProtocol.ERR_CODE.ERROR_OK)
                    {
                        return UpdateResult;
                    }
                }
            }

            if (BypassRestoreChangedCommand != null && !isDataUpdating)
            {
                CommandArgsInputEqualizerBypassRestore commandArgsInputEqualizerBypassRestore = new CommandArgsInputEqualizerBypassRestore
                {
                    SourceRef = equalizerDest.SourceRef,
                    InputChannelRef = equalizerDest.InputChannelRef,
                    BypassRestore = equalizerDest.Bypass
                };
                if (BypassRestoreChangedCommand.CanExecute(null))
                {
                    UpdateResult = BypassRestoreChangedCommand.Execute(commandArgsInputEqualizerBypassRestore);
                    if (UpdateResult != (int)Link.LinkProtocol.ERR_CODE.ERROR_OK)
                    {
                        return UpdateResult;
                    }
                }
            }

            // The section step always ends the method: it returns the section command's result
            // whatever it is. When that step cannot run, the method returns -1 even if the earlier
            // steps succeeded.
            if (SectionChangedCommand != null)
            {
                CommandArgsInputEqualizerSection commandArgsInputEqualizerSection = new CommandArgsInputEqualizerSection
                {
                    SourceRef = equalizerDest.SourceRef,
                    InputChannelRef = equalizerDest.InputChannelRef,
                    Sections = equalizerDest.Sections
                };
                if (SectionChangedCommand.CanExecute(null))
                {
                    UpdateResult = SectionChangedCommand.Execute(commandArgsInputEqualizerSection);
                    return UpdateResult;
                }
            }

            return -1;
        }

        /// <summary>
        /// Delete resets only the selected section. Section Keys are one-based, so Key 3 edits
        /// Sections[2]. With no selected section, nothing happens.
        /// </summary>
        private void EqualizerPanel_KeyDown(object sender, KeyEventArgs e)
        {
            if (this != null && SelectedInputEqualizer != null && e.Key == Key.Delete)
            {
                switch (SelectedInputEqualizer.Type)
                {
                    case (byte)DataModels.EqualizerType.Parametric:
                        if(parametric_input_equalizer_view != null && parametric_input_equalizer_view.SelectedSection != null)
                        {
                            // In parametric mode the section becomes a bell with default gain,
                            // frequency and Q. Its own response and the total response are then
                            // recomputed before anything is reported or sent.
                            SelectedInputEqualizer.Sections[parametric_input_equalizer_view.SelectedSection.Key - 1].Type = (byte)DataModels.BiquadType.Bell;
                            SelectedInputEqualizer.Sections[parametric_input_equalizer_view.SelectedSection.Key - 1].Gain = SelectedInputEqualizer.Sections[parametric_input_equalizer_view.SelectedSection.Key - 1].DefaultGain;
                            SelectedInputEqualizer.Sections[parametric_input_equalizer_view.SelectedSection.Key - 1].Frequency = SelectedInputEqualizer.Sections[parametric_input_equalizer_view.SelectedSection.Key - 1].DefaultFrequency;
                            SelectedInputEqualizer.Sections[parametric_input_equalizer_view.SelectedSection.Key - 1].Q = SelectedInputEqualizer.Sections[parametric_input_equalizer_view.SelectedSection.Key - 1].DefaultQ;
                            SelectedInputEqualizer.Sections[parametric_input_equalizer_view.SelectedSection.Key - 1].Synthesis();
                            SelectedInputEqualizer.Sections[parametric_input_equalizer_view.SelectedSection.Key - 1].EvaluateFrequencyResponse();
                            SelectedInputEqualizer.EvaluateTotalFrequencyResponse();
                            DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevInputEqualizer.Sections[parametric_input_equalizer_view.SelectedSection.Key - 1], SelectedInputEqualizer.Sections[parametric_input_equalizer_view.SelectedSection.Key - 1]));
                            SendSections();
                            prevInputEqualizer.Sections[parametric_input_equalizer_view.SelectedSection.Key - 1].CopyFrom(SelectedInputEqualizer.Sections[parametric_input_equalizer_view.SelectedSection.Key - 1]);
                        }
                        break;

                    case (byte)DataModels.EqualizerType.Graphic:
                        if (graphic_input_equalizer_view != null && graphic_input_equalizer_view.SelectedSection != null)
                        {
                            // In graphic mode only the gain returns to its default; frequency, Q
                            // and type stay as they are.
                            SelectedInputEqualizer.Sections[graphic_input_equalizer_view.SelectedSection.Key - 1].Gain = SelectedInputEqualizer.Sections[graphic_input_equalizer_view.SelectedSection.Key - 1].DefaultGain;
                            SelectedInputEqualizer.Sections[graphic_input_equalizer_view.SelectedSection.Key - 1].Synthesis();
                            SelectedInputEqualizer.Sections[graphic_input_equalizer_view.SelectedSection.Key - 1].EvaluateFrequencyResponse();
                            SelectedInputEqualizer.EvaluateTotalFrequencyResponse();
                            DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevInputEqualizer.Sections[graphic_input_equalizer_view.SelectedSection.Key - 1], SelectedInputEqualizer.Sections[graphic_input_equalizer_view.SelectedSection.Key - 1]));
                            SendSections();
                            prevInputEqualizer.Sections[graphic_input_equalizer_view.SelectedSection.Key - 1].CopyFrom(SelectedInputEqualizer.Sections[graphic_input_equalizer_view.SelectedSection.Key - 1]);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Sends all sections of the selected equalizer in one command, not just the changed one.
        /// Nothing is sent when the command is missing or CanExecute fails.
        /// </summary>
        private void SendSections()
        {
            if (SectionChangedCommand != null && SectionChangedCommand.CanExecute(null))
            {
                SectionChangedCommand.Execute(new CommandArgsInputEqualizerSection()
                {
                    SourceRef = SelectedInputEqualizer.SourceRef,
                    InputChannelRef = SelectedInputEqualizer.InputChannelRef,
                    Sections = SelectedInputEqualizer.Sections
                });
            }
        }//SendSections
        
        /// <summary>
        /// Builds the channel list only while its grid is still empty. Once children exist, later
        /// calls leave the list untouched and only redraw the equalizer area.
        /// </summary>
        private void DrawControl()
        {
            // The Clear runs on a grid already known to be empty. If the data is missing, the grid
            // is disabled and stays empty, so a later call can still build the list.
            if (PART_InputSelectionContentGrid != null && PART_InputSelectionContentGrid.Children.Count <= 0)
            {
                PART_InputSelectionContentGrid.Children.Clear();
                if (InputEqualizers != null && InputChannels != null)
                {
                    PART_InputSelectionContentGrid.IsEnabled = true;

                    ScrollViewer scrollViewer = new ScrollViewer
                    {
                        Margin = new Thickness(2, 2, 2, 2),
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                    };
                    equalizerInputChannelsGrid = new Grid
                    {
                        Margin = new Thickness(0, 0, 0, 0)
                    };
                    equalizerInputChannelsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

                    // Counts drawn buttons so rows are packed without gaps. For example, with
                    // channel 0 enabled, 1 disabled and 2 enabled, the rows are 0 and 1 with tags
                    // 0 and 2.
                    int drawedIndex = 0;
                    for (int i = 0; i < InputChannels.Length; i++)
                    {
                        if (InputChannels[i].IsEnabled != DataModels.CInputChannel.INPUTCHANNEL_DISABLED
                            && InputChannels[i].IsEnabled != DataModels.CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED)
                        {
                            drawedIndex++;
                            equalizerInputChannelsGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                            // Tag holds the array index, not the Key;
                            // EqualizerSectionRadiobutton_Checked passes it on as the new channel
                            // index. The label is the Key, two spaces, then the channel's Tag.
                            RadioButton radioButton = new RadioButton
                            {
                                Tag = i,
                                Content = InputChannels[i].Key.ToString() + "  " + InputChannels[i].Tag.ToString(),
                                FontSize = FontSize,
                                FontWeight = FontWeights.Bold,
                                HorizontalAlignment = HorizontalAlignment.Left,
                                Padding = new Thickness(4, 8, 4, 8),
                                Margin = new Thickness(8),
                                Foreground = Brushes.White,
                                Background = Brushes.Transparent,
                                BorderBrush = (Brush)TryFindResource("Qualenia.Highlighted.Background"),
                                BorderThickness = new Thickness(0),
                                Style = (Style)TryFindResource("Qualenia.LightRadioButtonStyle"),
                                DataContext = this,
                                GroupName = "input_channel_radiobutton"
                            };
                            // The initial check is set before Checked is subscribed, so building
                            // the list does not fire a channel change. The shared GroupName keeps
                            // only one button checked.
                            if (i == CurrentInputChannel)
                            {
                                radioButton.IsChecked = true;
                            }
                            radioButton.Checked += EqualizerSectionRadiobutton_Checked;
                            Grid.SetRow(radioButton, drawedIndex-1);
                            Grid.SetColumn(radioButton, 0);
                            equalizerInputChannelsGrid.Children.Add(radioButton);
                        }
                    }

                    // The scroll viewer is added only when at least one channel is enabled. With
                    // all channels disabled, the grid stays empty and enabled.
                    if (drawedIndex > 0)
                    {
                        scrollViewer.Content = equalizerInputChannelsGrid;
                        PART_InputSelectionContentGrid.Children.Add(scrollViewer);
                    }
                }
                else
                {
                    PART_InputSelectionContentGrid.IsEnabled = false;
                }
            }

            DrawEqualizerControl();
        }

        /// <summary>
        /// Redraws the equalizer area from scratch: refreshes the export button state, tears down
        /// the old views, then builds the content for the current type. Views are created without a
        /// section command, so callers follow this with SetCommands.
        /// </summary>
        private void DrawEqualizerControl()
        {
            SetExportButtonLayout();
            if (PART_ContentGrid != null)
            {
                PART_ContentGrid.Children.Clear();
                // Clearing the grid does not release the views, so Destroyer detaches their
                // handlers and commands and drops the references.
                Destroyer();
                // With no data, the content grid and the type, bypass and restore controls are
                // disabled and nothing is drawn.
                if (InputEqualizers == null || SelectedInputEqualizer == null)
                {
                    PART_ContentGrid.IsEnabled = false;
                    PART_EqualizerType.IsEnabled = false;
                    PART_EqualizerBypassToggleButton.IsEnabled = false;
                    PART_EqualizerRestoreButton.IsEnabled = false;
                    return;
                }
                else
                {
                    PART_ContentGrid.IsEnabled = true;
                    PART_EqualizerType.IsEnabled = true;
                    PART_EqualizerBypassToggleButton.IsEnabled = true;
                    PART_EqualizerRestoreButton.IsEnabled = true;
                }

                // A disabled equalizer shows an empty panel. Codes outside the three handled cases
                // leave the grid empty.
                switch (SelectedInputEqualizer.Type)
                {
                    case (byte)DataModels.EqualizerType.Disabled:
                        EmptyPanel emptyPanel = new EmptyPanel()
                        {
                            Style = (Style)TryFindResource("Qualenia.EmptyPanelStyle")
                        };
                        PART_ContentGrid.Children.Add(emptyPanel);
                        break;

                    case (byte)DataModels.EqualizerType.Parametric:
                        // The view receives the selected equalizer and the panel's Foreground,
                        // which OnSelectedInputEqualizerChanged sets to white.
                        parametric_input_equalizer_view = new ParametricInputEqualizerView()
                        {
                            InputEqualizer = SelectedInputEqualizer,
                            GainTitle = "G [dB]",
                            FrequencyTitle = "f [Hz]",
                            Foreground = Foreground,
                            QTitle = "Q",
                            Style = (Style)TryFindResource("Qualenia.ParametricInputEqualizerViewStyle")
                        };
                        parametric_input_equalizer_view.CurrentSectionChanged += ParametricInputEqualizerView_CurrentSectionChanged;
                        // Edits inside the view are forwarded as the panel's own DataChanged and
                        // then synced into the snapshot. Events during programmatic updates are
                        // dropped.
                        parametric_input_equalizer_view.DataChanged += (ls, le) =>
                        {
                            if (isDataUpdating) return;
                            DataChanged?.Invoke(this, le);
                            prevInputEqualizer.CopyFrom(SelectedInputEqualizer);
                        };
                        PART_ContentGrid.Children.Add(parametric_input_equalizer_view);
                        break;

                    case (byte)DataModels.EqualizerType.Graphic:
                        graphic_input_equalizer_view = new GraphicInputEqualizerView()
                        {
                            InputEqualizer = SelectedInputEqualizer,
                            Foreground = Foreground,
                            Style = (Style)TryFindResource("Qualenia.GraphicInputEqualizerViewStyle")
                        };
                        graphic_input_equalizer_view.CurrentSectionChanged += GraphicInputEqualizerView_CurrentSectionChanged;
                        graphic_input_equalizer_view.DataChanged += (ls, le) =>
                        {
                            if (isDataUpdating) return;
                            DataChanged?.Invoke(this, le);
                            prevInputEqualizer.CopyFrom(SelectedInputEqualizer);
                        };
                        PART_ContentGrid.Children.Add(graphic_input_equalizer_view);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Focusing the button keeps keyboard focus inside the panel for the Delete handler. The
        /// button's Tag, an int array index, becomes the new channel index.
        /// </summary>
        private void EqualizerSectionRadiobutton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton)
            {
                ((RadioButton)sender).Focus();
                UpdateCurrentInputChannelAndSelectedInputEqualizer((byte)(int)((RadioButton)sender)?.Tag);
            }
        }

        /// <summary>
        /// Selects a channel and its equalizer. An enabled index is used as given. A disabled index
        /// falls back to the first enabled channel. An index past the end, or no enabled channel,
        /// clears the selection. With no channel list, nothing changes.
        /// </summary>
        private void UpdateCurrentInputChannelAndSelectedInputEqualizer(byte inputChannelIndex)
        {
            bool found = false;
            if (InputChannels != null)
            {
                if (inputChannelIndex < InputChannels.Length)
                {
                    if (InputChannels[inputChannelIndex].IsEnabled != DataModels.CInputChannel.INPUTCHANNEL_DISABLED
                        && InputChannels[inputChannelIndex].IsEnabled != DataModels.CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED)
                    {
                        CurrentInputChannel = inputChannelIndex;
                        found = true;
                    }
                    else // find first available input
                    {
                        // For example, a request for index 1 with channels 0 and 1 disabled and
                        // channel 2 enabled moves the selection to 2.
                        for (int i = 0; i < InputChannels.Length; i++)
                        {
                            if (InputChannels[i].IsEnabled != DataModels.CInputChannel.INPUTCHANNEL_DISABLED
                                && InputChannels[i].IsEnabled != DataModels.CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED)
                            {
                                CurrentInputChannel = (byte)i;
                                found = true;
                                break;
                            }
                        }
                    }
                }
                // Setting SelectedInputEqualizer here goes through the flagged setter, so the
                // change callback redraws the panel with isDataUpdating set.
                if (!found)
                {
                    SelectedInputEqualizer = null;
                    return;
                }

                found = false;
                if (InputEqualizers != null)
                {

                    foreach (DataModels.CInputEqualizer eq in InputEqualizers)
                    {
                        // Uses the first equalizer whose InputChannelRef equals the channel's Key.
                        // SourceRef is not compared here, unlike in the export code.
                        if (eq.InputChannelRef == InputChannels[currentInputChannel].Key)
                        {
                            found = true;
                            SelectedInputEqualizer = eq;
                            break;
                        }
                    }
                }
                if (!found)
                {
                    SelectedInputEqualizer = null;
                }
            }
        }

        private void ParametricInputEqualizerView_CurrentSectionChanged(object sender, EventArgs e)
        {
        }
        private void GraphicInputEqualizerView_CurrentSectionChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Gives SectionChangedCommand to the view that matches the current type. Disabled and
        /// other types get nothing, and a view that has not been built yet is skipped.
        /// </summary>
        private void SetCommands()
        {
            if (SelectedInputEqualizer == null) return;

            switch (SelectedInputEqualizer.Type)
            {
                case (byte)DataModels.EqualizerType.Parametric:
                    if (parametric_input_equalizer_view != null)
                        parametric_input_equalizer_view.SectionChangedCommand = SectionChangedCommand;
                    break;
                case (byte)DataModels.EqualizerType.Graphic:
                    if (graphic_input_equalizer_view != null)
                        graphic_input_equalizer_view.SectionChangedCommand = SectionChangedCommand;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The counterpart of SetCommands: it clears the command on the view of the current type so
        /// that view has no command while the sections are rewritten.
        /// </summary>
        private void RemoveCommands()
        {
            if (SelectedInputEqualizer == null) return;

            switch (SelectedInputEqualizer.Type)
            {
                case (byte)DataModels.EqualizerType.Parametric:
                    if (parametric_input_equalizer_view != null)
                        parametric_input_equalizer_view.SectionChangedCommand = null;
                    break;
                case (byte)DataModels.EqualizerType.Graphic:
                    if (graphic_input_equalizer_view != null)
                        graphic_input_equalizer_view.SectionChangedCommand = null;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns true as soon as any section differs from its default frequency or its default Q,
        /// or is not a bell. Gain is not checked, so sections whose only change is gain pass
        /// without a prompt.
        /// </summary>
        private bool NeedSectionsChange4GraphicEqualizer()
        {
            for (int i = 0; i < SelectedInputEqualizer.Sections.Length; i++)
            {
                if (SelectedInputEqualizer.Sections[i].Frequency != SelectedInputEqualizer.Sections[i].DefaultFrequency)
                    return true;
                if (SelectedInputEqualizer.Sections[i].Q != SelectedInputEqualizer.Sections[i].DefaultQ)
                    return true;
                if (SelectedInputEqualizer.Sections[i].Type != (byte)DataModels.BiquadType.Bell)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Moves each section back to the fixed graphic layout: default frequency, default Q and
        /// bell type. Gain is reset only together with Q, so a section that was off only in
        /// frequency or type keeps its gain.
        /// </summary>
        private void ParseSections4GraphicEqualizer()
        {
            bool needSynthesis;
            bool isChanged = false;
            for (int i = 0; i < SelectedInputEqualizer.Sections.Length; i++)
            {
                needSynthesis = false;
                if (SelectedInputEqualizer.Sections[i].Frequency != SelectedInputEqualizer.Sections[i].DefaultFrequency)
                {
                    SelectedInputEqualizer.Sections[i].Frequency = SelectedInputEqualizer.Sections[i].DefaultFrequency;
                    needSynthesis = true;
                    isChanged = true;
                }
                if (SelectedInputEqualizer.Sections[i].Q != SelectedInputEqualizer.Sections[i].DefaultQ)
                {
                    SelectedInputEqualizer.Sections[i].Q = SelectedInputEqualizer.Sections[i].DefaultQ;
                    SelectedInputEqualizer.Sections[i].Gain = SelectedInputEqualizer.Sections[i].DefaultGain;
                    needSynthesis = true;
                    isChanged = true;
                }
                if (SelectedInputEqualizer.Sections[i].Type != (byte)DataModels.BiquadType.Bell)
                {
                    SelectedInputEqualizer.Sections[i].Type = (byte)DataModels.BiquadType.Bell;
                    needSynthesis = true;
                    isChanged = true;
                }
                if (needSynthesis)
                {
                    SelectedInputEqualizer.Sections[i].Synthesis();
                    // Only sections that actually changed are synthesized, reported and copied
                    // into the snapshot, one DataChanged per section.
                    DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevInputEqualizer.Sections[i], SelectedInputEqualizer.Sections[i]));
                    prevInputEqualizer.Sections[i].CopyFrom(SelectedInputEqualizer.Sections[i]);
                }
            }
        }

        /// <summary>
        /// Tears down both views: each view's own Destroyer runs, its section-change handler is
        /// removed, its command is cleared, and the field is nulled. Afterwards SelectedSection,
        /// SetCommands and RemoveCommands see no view until DrawEqualizerControl builds one.
        /// </summary>
        public void Destroyer()
        {
            if (parametric_input_equalizer_view != null)
            {
                parametric_input_equalizer_view.Destroyer();
                parametric_input_equalizer_view.CurrentSectionChanged -= ParametricInputEqualizerView_CurrentSectionChanged;
                parametric_input_equalizer_view.SectionChangedCommand = null;
                parametric_input_equalizer_view = null;
            }
            if (graphic_input_equalizer_view != null)
            {
                graphic_input_equalizer_view.Destroyer();
                graphic_input_equalizer_view.CurrentSectionChanged -= GraphicInputEqualizerView_CurrentSectionChanged;
                graphic_input_equalizer_view.SectionChangedCommand = null;
                graphic_input_equalizer_view = null;
            }
        }
    }
}
