/*
 * A WPF templated control that lets the user pick an input channel, choose the equalizer type for
 * it, bypass or restore it, and copy its settings to other channels. Setting InputEqualizers or
 * InputChannels runs callbacks that pick a valid 1-based current channel and its matching
 * CInputEqualizer. Selecting that equalizer rebuilds the type list, redraws the content area with
 * a parametric view, a graphic view or an empty panel, and hands SectionChangedCommand to
 * whichever view was created. User actions raise DataChanged with the prevInputEqualizer snapshot
 * and the edited equalizer, refresh the snapshot, and send device commands through the
 * RelayCommand properties. The isDataUpdating flag stays set while data is pushed in from outside,
 * so handlers triggered by those assignments return without raising events or sending commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CommandRequest;
using Culture;
using DataInterfaces;
using DataModels;
using Help;
using Interfaces;
using Link;

namespace Controls.Wizard.CompleteSetup
{
    /// <summary>
    /// Visual parts are located by name in OnApplyTemplate, and a part missing from the template is
    /// left null. Most code skips null parts, but DrawControl expects the type combo box and the
    /// bypass and restore buttons to exist once the content grid has been found.
    /// </summary>
    public class InputEqualizerWizardPanel : Control, ILanguage, IDestroyer, INotifyDataChanged
    {
        /// <summary>
        /// Items for the type combo box, rebuilt from the selected equalizer's type mask. The
        /// setter is private, so only this control replaces the collection.
        /// </summary>
        public static readonly DependencyProperty InputEqualizerTypesCollectionProperty = DependencyProperty.Register("InputEqualizerTypesCollection", typeof(ObservableCollection<InputEqualizerTypeItem>), typeof(InputEqualizerWizardPanel), new PropertyMetadata());
        /// <summary>
        /// Each of the three callbacks below runs on a change of value. A new InputEqualizers list
        /// reselects the equalizer for the current channel. A new SelectedInputEqualizer rebuilds
        /// the type list and redraws. A new InputChannels array revalidates the current channel and
        /// redraws.
        /// </summary>
        public static readonly DependencyProperty InputEqualizersProperty = DependencyProperty.Register("InputEqualizers", typeof(List<CInputEqualizer>), typeof(InputEqualizerWizardPanel), new FrameworkPropertyMetadata(OnInputEqualizersChanged));
        public static readonly DependencyProperty SelectedInputEqualizerProperty = DependencyProperty.Register("SelectedInputEqualizer", typeof(CInputEqualizer), typeof(InputEqualizerWizardPanel), new FrameworkPropertyMetadata(OnSelectedInputEqualizerChanged));
        public static readonly DependencyProperty InputChannelsProperty = DependencyProperty.Register("InputChannels", typeof(CInputChannel[]), typeof(InputEqualizerWizardPanel), new FrameworkPropertyMetadata(OnInputChannelsChanged));
        public static readonly DependencyProperty SelectedSectionProperty = DependencyProperty.Register("SelectedSection", typeof(BiquadSection), typeof(InputEqualizerWizardPanel), new FrameworkPropertyMetadata());

        static InputEqualizerWizardPanel()
        {
            // Makes the control look up its default template by its own type; that template
            // supplies the named PART_ elements found in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InputEqualizerWizardPanel), new FrameworkPropertyMetadata(typeof(InputEqualizerWizardPanel)));
        }

        // current input
        private byte currentInputChannel = 1;

        /// <summary>
        /// Snapshot of the selected equalizer, cloned when it is chosen. Each DataChanged event
        /// passes it as the previous state, and CopyFrom then brings it up to date, so the next
        /// event reports only the changes since the last one. Handlers call CopyFrom on it
        /// directly, so it must be non-null whenever an equalizer is selected.
        /// </summary>
        private CInputEqualizer prevInputEqualizer;

        /// <summary>
        /// Set while InputEqualizers or SelectedInputEqualizer is being assigned. The combo box,
        /// bypass, restore and child-view handlers return early while it is true, so changes pushed
        /// in from outside do not echo back as DataChanged events or device commands.
        /// </summary>
        private bool isDataUpdating;

        public InputEqualizerWizardPanel()
        {
        }

        /// <summary>
        /// 1-based channel number, where 0 means no channel is available. The setter always stores
        /// the value, but it only restyles the selector once the template has been applied and the
        /// selector grid has been built.
        /// </summary>
        public byte CurrentInputChannel
        {
            get
            {
                return currentInputChannel;
            }
            set
            {
                currentInputChannel = value;

                // update selected channel
                if (PART_InputSelectionContentGrid == null)
                {
                    // Before the template is applied there is nothing to restyle; OnApplyTemplate
                    // reassigns the property later to catch up.
                    return;
                }

                if (PART_InputSelectionContentGrid.Children.Count > 0)
                {
                    // The selector grid holds a single Border built by DrawControl. That Border
                    // wraps a ScrollViewer whose Grid holds one Border per enabled channel.
                    Border border = PART_InputSelectionContentGrid.Children.OfType<Border>().ToList().ElementAt(0);

                    if (border == null)
                    {
                        return;
                    }

                    ScrollViewer scrollViewer = border.Child as ScrollViewer;

                    if (scrollViewer == null)
                    {
                        return;
                    }

                    Grid grid = scrollViewer.Content as Grid;

                    if (grid == null)
                    {
                        return;
                    }

                    // Each channel Border carries its 0-based index into InputChannels as its Tag.
                    // A value of 3 therefore gives the checked style to the Border whose Tag is 2,
                    // and every other Border gets the unchecked style.
                    foreach (Border b in grid.Children.OfType<Border>().ToList())
                    {
                        if (value == ((int)(b.Tag) + 1))
                        {
                            b.Style = (Style)FindResource("Qualenia.BorderClusterCheckedParametricEqualizerStyle");
                        }
                        else
                        {
                            b.Style = (Style)FindResource("Qualenia.BorderClusterUncheckedParametricEqualizerStyle");
                        }
                    }
                }
            }
        }

        public ObservableCollection<InputEqualizerTypeItem> InputEqualizerTypesCollection
        {
            get
            {
                return (ObservableCollection<InputEqualizerTypeItem>)GetValue(InputEqualizerTypesCollectionProperty);
            }
            private set
            {
                SetValue(InputEqualizerTypesCollectionProperty, value);
            }
        }

        public List<CInputEqualizer> InputEqualizers
        {
            get
            {
                return (List<CInputEqualizer>)GetValue(InputEqualizersProperty);
            }
            set
            {
                isDataUpdating = true;
                // The guard covers OnInputEqualizersChanged and everything it triggers
                // synchronously, including the reselection and redraw.
                SetValue(InputEqualizersProperty, value);
                isDataUpdating = false;
            }
        }

        private static void OnInputEqualizersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InputEqualizerWizardPanel p = d as InputEqualizerWizardPanel;
            // Clones the equalizer whose InputChannelRef equals the current channel to use as the
            // baseline. The result is null when the list is null or has no such entry.
            // UpdateInputEqualizerData then selects the equalizer, and a changed selection clones
            // the baseline again.
            p.prevInputEqualizer = (CInputEqualizer)p.InputEqualizers?.Find(x => x.InputChannelRef.Equals(p.CurrentInputChannel))?.Clone();
            p.UpdateInputEqualizerData();
        }

        public CInputEqualizer SelectedInputEqualizer
        {
            get
            {
                return (CInputEqualizer)GetValue(SelectedInputEqualizerProperty);
            }
            set
            {
                isDataUpdating = true;
                // Assigning the instance that is already selected raises no change callback, so no
                // redraw or snapshot happens in that case.
                SetValue(SelectedInputEqualizerProperty, value);
                isDataUpdating = false;
            }
        }

        private static void OnSelectedInputEqualizerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InputEqualizerWizardPanel p = d as InputEqualizerWizardPanel;
            (d as InputEqualizerWizardPanel).prevInputEqualizer = (CInputEqualizer)(d as InputEqualizerWizardPanel).SelectedInputEqualizer?.Clone();
            p.InitializeEqualizerTypesCollection();
            p.DrawControl();
            p.SetCommands();
        }

        public CInputChannel[] InputChannels
        {
            get
            {
                return (CInputChannel[])GetValue(InputChannelsProperty);
            }
            set
            {
                SetValue(InputChannelsProperty, value);
            }
        }

        private static void OnInputChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InputEqualizerWizardPanel p = d as InputEqualizerWizardPanel;

            // check the current input channel value and if value is out of range update with the first input channel available enabled
            if ((p.InputChannels != null) && (p.CurrentInputChannel > p.InputChannels.Length))
            {
                // Only a current channel beyond the array length is replaced here; an in-range but
                // disabled channel is handled later by UpdateInputEqualizerData. Example: current
                // 8 with four channels, channel 1 disabled and channel 2 enabled, ends with 2. If
                // no channel is enabled it stays 0.
                p.CurrentInputChannel = 0; // not any channel available

                for (int i = 0; i < p.InputChannels.Length; i++)
                {
                    if ((p.InputChannels[i].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED) && (p.InputChannels[i].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED))
                    {
                        p.CurrentInputChannel = (byte)(i + 1);

                        break;
                    }
                }
            }

            // Redraws even when the channel is unchanged, so the export button state and the
            // content follow the new channel array. The channel selector itself is only built
            // while its grid is empty.
            p.DrawControl();
        }

        public BiquadSection SelectedSection
        {
            get
            {
                // Looks up the equalizer of the current channel, so InputEqualizers must be
                // non-null when this is read. Type 1 reads the parametric view's section and type
                // 2 the graphic view's. Any other type, or a missing equalizer, gives null.
                switch (InputEqualizers.Find(x => x.InputChannelRef.Equals(CurrentInputChannel))?.Type)
                {
                    case 1:
                        return parametric_input_equalizer_view?.SelectedSection;
                    case 2:
                        return graphic_input_equalizer_view?.SelectedSection;
                    default:
                        break;
                }

                return null;
            }
        }

        private RelayCommand<CommandArgsInputEqualizerSection> sectionChangedCommand;

        public RelayCommand<CommandArgsInputEqualizerSection> SectionChangedCommand
        {
            get
            {
                return sectionChangedCommand;

            }
            set
            {
                sectionChangedCommand = value;
                // A new command is also passed to the child view currently shown, so replacing it
                // takes effect without a redraw.
                SetCommands();
            }
        }

        /// <summary>
        /// Sent with the equalizer's type when the user changes it, and as the first step when
        /// settings are copied to another channel.
        /// </summary>
        public RelayCommand<CommandArgsInputEqualizerType> TypeChangedCommand { get; set; }

        /// <summary>
        /// Sent with the Bypass value when the toggle changes, with the fixed value 255 after a
        /// restore, and as the second step when settings are copied.
        /// </summary>
        public RelayCommand<CommandArgsInputEqualizerBypassRestore> BypassRestoreChangedCommand { get; set; }

        /// <summary>
        /// Raised with the previous and current state after each user edit.
        /// ParseSections4GraphicEqualizer raises it once per changed section rather than once per
        /// equalizer.
        /// </summary>
        public event DataChangedEventHandler DataChanged;


        private ILanguagePack languagePack = null;

        public ILanguagePack LanguagePack
        {
            get
            {
                return languagePack;
            }
            set
            {
                languagePack = value;
                // SetStrings relabels the existing combo items and tooltips, so a language change
                // does not rebuild the list.
                SetStrings();
            }
        }

        private LinkProtocol linkProtocol;

        public LinkProtocol LinkProtocol
        {
            get
            {
                return linkProtocol;
            }
            set
            {
                linkProtocol = value;
            }
        }

        /// <summary>
        /// Holds the channel selector cells. The two view fields further down hold the child view
        /// currently shown, and Destroyer clears them before each redraw.
        /// </summary>
        private Grid equalizer_sections_container = null;
        private Grid PART_InputSelectionContentGrid = null;
        private ComboBox PART_EqualizerType = null;
        private ToggleButton PART_EqualizerBypassToggleButton = null;
        private Button PART_EqualizerRestoreButton = null;
        private Grid PART_ContentGrid = null;
        private Button PART_ExportButton = null;
        private ParametricInputEqualizerView parametric_input_equalizer_view = null;
        private GraphicInputEqualizerView graphic_input_equalizer_view = null;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_InputSelectionContentGrid = Template.FindName("PART_InputSelectionContentGrid", this) as Grid;

            PART_EqualizerType = Template.FindName("PART_EqualizerType", this) as ComboBox;

            if (PART_EqualizerType != null)

                PART_EqualizerType.SelectionChanged += PART_EqualizerType_SelectionChanged;

            PART_EqualizerBypassToggleButton = Template.FindName("PART_EqualizerBypassToggleButton", this) as ToggleButton;

            if (PART_EqualizerBypassToggleButton != null)
            {
                // Tooltips show on disabled controls because DrawControl disables the bypass and
                // restore buttons whenever no equalizer or channel is selected.
                ToolTipService.SetShowOnDisabled(PART_EqualizerBypassToggleButton, true);

                PART_EqualizerBypassToggleButton.Checked += PART_EqualizerBypassToggleButton_CheckedUnchecked;

                PART_EqualizerBypassToggleButton.Unchecked += PART_EqualizerBypassToggleButton_CheckedUnchecked;
            }

            PART_EqualizerRestoreButton = Template.FindName("PART_EqualizerRestoreButton", this) as Button;

            if (PART_EqualizerRestoreButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_EqualizerRestoreButton, true);

                PART_EqualizerRestoreButton.Click += PART_EqualizerRestoreButton_Click;
            }


            PART_ContentGrid = Template.FindName("PART_ContentGrid", this) as Grid;

            PART_ExportButton = Template.FindName("PART_ExportButton", this) as Button;

            if (PART_ExportButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_ExportButton, true);

                PART_ExportButton.Click += PART_ExportButton_Clicked;
            }


            PART_HelpButton = Template.FindName("PART_HelpButton", this) as Button;

            if (PART_HelpButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_HelpButton, true);

                PART_HelpButton.Click += (ls, le) =>
                {
                    // Forwards this control's HelpId to listeners of HelpClicked.
                    HelpClicked?.Invoke(ls, this.HelpId);
                };

            }

            // The property callbacks may have fired before the template parts existed, when they
            // could only skip the visual work. DrawControl and SetCommands therefore run again
            // here.
            DrawControl();

            SetCommands();

            SetToolTips();

            //force update current channel
            CurrentInputChannel = CurrentInputChannel;
        }

        /// <summary>
        /// Labels are matched by item value, not by position, so the order taken from the type mask
        /// is kept. Values 0, 1 and 2 each get their own language key; any other value keeps its
        /// label.
        /// </summary>
        private void SetStrings()
        {
            if (LanguagePack == null)
            {
                return;
            }

            // combobox equalizer types
            if (InputEqualizerTypesCollection != null)
            {
                for (int i = 0; i < InputEqualizerTypesCollection.Count; i++)
                {
                    switch (InputEqualizerTypesCollection[i].ItemValue)
                    {
                        case (byte)0:
                            InputEqualizerTypesCollection[i].ItemDisplay = CultureManager.GetString(LanguagePack, "5.4.1");
                            break;
                        case (byte)1:
                            InputEqualizerTypesCollection[i].ItemDisplay = CultureManager.GetString(LanguagePack, "5.4.2");
                            break;
                        case (byte)2:
                            InputEqualizerTypesCollection[i].ItemDisplay = CultureManager.GetString(LanguagePack, "5.4.3");
                            break;
                        default:
                            break;
                    }
                }
            }

            SetToolTips();
        }

        /// <summary>
        /// Each tooltip is read from the language pack by key, and parts absent from the template
        /// are skipped.
        /// </summary>
        private void SetToolTips()
        {
            // bypass
            if (PART_EqualizerBypassToggleButton != null)
            {
                PART_EqualizerBypassToggleButton.ToolTip = CultureManager.GetString(LanguagePack, "5.4.4");
            }

            // restore
            if (PART_EqualizerRestoreButton != null)
            {
                PART_EqualizerRestoreButton.ToolTip = CultureManager.GetString(LanguagePack, "5.4.5");
            }

            // export
            if (PART_ExportButton != null)
            {
                PART_ExportButton.ToolTip = CultureManager.GetString(LanguagePack, "5.4.6");
            }

            // help
            if (PART_HelpButton != null)
            {
                PART_HelpButton.ToolTip = CultureManager.GetString(LanguagePack, "5.4.7");
            }
        }


        /// <summary>
        /// By the time this runs, SelectedInputEqualizer.Type already holds the new selection,
        /// which is why declining the prompt restores the old type from RemovedItems[0]. Selections
        /// made with no equalizer selected, or while isDataUpdating is set, are ignored.
        /// </summary>
        private void PART_EqualizerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedInputEqualizer == null || isDataUpdating)
            {
                return;
            }

            if (SelectedInputEqualizer.Type == (byte)EqualizerType.EqMasterGraphicEq)
            {
                // The prompt appears only when switching to the graphic type and some section's
                // frequency, Q or filter type differs from the graphic defaults. Otherwise the
                // sections are kept and the switch goes ahead without asking.
                if (NeedSectionsChange4GraphicEqualizer())
                {
                    // ask if import secions to graphic equalizer clusters

                    if (DialogMessageBox.Show(CultureManager.GetString(LanguagePack, "5.5.2"),
                                              CultureManager.GetString(LanguagePack, "5.5.1"),
                                              CultureManager.GetButtonsString(LanguagePack),
                                              DialogBase.DialogBaseVisibleButtons.YesNo,
                                              DialogBase.DialogBaseButtonsPosition.Center,
                                              Window.GetWindow(this)
                                              ) == DialogBase.DialogBaseResult.Yes)
                    {
                        // Resets the sections in place and raises one DataChanged per changed
                        // section. The whole section set is then sent to the device below.
                        ParseSections4GraphicEqualizer();

                        if (SectionChangedCommand != null)
                        {
                            CommandArgsInputEqualizerSection cmd = new CommandArgsInputEqualizerSection()
                            {
                                SourceRef = SelectedInputEqualizer.SourceRef,
                                InputChannelRef = SelectedInputEqualizer.InputChannelRef,
                                Sections = SelectedInputEqualizer.Sections
                            };

                            // The result of the section command is not checked; the flow continues
                            // to the redraw and the type command either way.
                            if (SectionChangedCommand.CanExecute(null))
                            {
                                // send command
                                if (SectionChangedCommand.Execute(cmd) != 0)
                                {
                                    // do nothing
                                }
                            }
                        }
                    }
                    else
                    {
                        // Declining puts the previous type back and returns before any redraw,
                        // DataChanged event or command, so the device keeps the old type. This
                        // relies on a previous item having been selected in the combo box.
                        SelectedInputEqualizer.Type = ((InputEqualizerTypeItem)e.RemovedItems[0]).ItemValue;
                        return;
                    }
                }
            }

            // The redraw creates the view for the new type and SetCommands wires it. The current
            // channel is reassigned afterwards to reapply the selector styles.
            DrawControl();

            SetCommands();

            //force update current channel
            CurrentInputChannel = CurrentInputChannel;

            // prevInputEqualizer still carries the old type here, so listeners receive the state
            // before and after the type change.
            DataChanged?.Invoke(this, new DataChangedEventArgs(prevInputEqualizer, SelectedInputEqualizer));

            prevInputEqualizer.CopyFrom(SelectedInputEqualizer);

            if (TypeChangedCommand != null && !isDataUpdating)
            {
                // send command

                CommandArgsInputEqualizerType cmd = new CommandArgsInputEqualizerType()
                {
                    SourceRef = SelectedInputEqualizer.SourceRef,
                    InputChannelRef = SelectedInputEqualizer.InputChannelRef,
                    Type = SelectedInputEqualizer.Type
                };

                if (TypeChangedCommand.CanExecute(null))
                {
                    TypeChangedCommand.Execute(cmd);
                }
            }
        }

        /// <summary>
        /// Reports the bypass change against the snapshot and sends the equalizer's Bypass value.
        /// It relies on an equalizer being selected, since DrawControl keeps the toggle disabled
        /// otherwise.
        /// </summary>
        private void PART_EqualizerBypassToggleButton_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (isDataUpdating)
            {
                return;
            }

            DataChanged?.Invoke(this, new DataChangedEventArgs(prevInputEqualizer, SelectedInputEqualizer));

            prevInputEqualizer.CopyFrom(SelectedInputEqualizer);

            if (BypassRestoreChangedCommand != null && !isDataUpdating)
            {
                // send command

                CommandArgsInputEqualizerBypassRestore cmd = new CommandArgsInputEqualizerBypassRestore()
                {
                    SourceRef = SelectedInputEqualizer.SourceRef,
                    InputChannelRef = SelectedInputEqualizer.InputChannelRef,
                    BypassRestore = SelectedInputEqualizer.Bypass
                };

                if (BypassRestoreChangedCommand.CanExecute(null))
                {
                    BypassRestoreChangedCommand.Execute(cmd);
                }
            }
        }


        /// <summary>
        /// A new collection is assigned on each selection, and mask entries other than 0, 1 and 2
        /// get no item. Example: a mask of {0, 1} yields two items and no graphic choice.
        /// </summary>
        private void InitializeEqualizerTypesCollection()
        {
            //TYPEMASK 
            //0 = BYPASS/OFF
            //1 =  PEQ 
            //2 = GEQ 

            if (SelectedInputEqualizer == null)
            {
                return;
            }

            InputEqualizerTypesCollection = new ObservableCollection<InputEqualizerTypeItem>();

            for (int i = 0; i < SelectedInputEqualizer.TypeMaskCollection.Length; i++)
            {
                switch (SelectedInputEqualizer.TypeMaskCollection[i])
                {
                    case (byte)0:
                        InputEqualizerTypesCollection.Add(new InputEqualizerTypeItem(SelectedInputEqualizer.TypeMaskCollection[i], CultureManager.GetString(LanguagePack, "5.4.1")));
                        break;
                    case (byte)1:
                        InputEqualizerTypesCollection.Add(new InputEqualizerTypeItem(SelectedInputEqualizer.TypeMaskCollection[i], CultureManager.GetString(LanguagePack, "5.4.2")));
                        break;
                    case (byte)2:
                        InputEqualizerTypesCollection.Add(new InputEqualizerTypeItem(SelectedInputEqualizer.TypeMaskCollection[i], CultureManager.GetString(LanguagePack, "5.4.3")));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// After confirmation, every section is reset. Parametric sections take the first filter
        /// type in their own type mask and graphic sections become Peaking. SetDefault and
        /// Synthesis then apply the defaults and recompute each section. A bypass-type equalizer
        /// keeps its section types and only gets SetDefault and Synthesis.
        /// </summary>
        private void PART_EqualizerRestoreButton_Click(object sender, RoutedEventArgs e)
        {
            if (isDataUpdating)
            {
                return;
            }

            if (DialogMessageBox.Show(CultureManager.GetString(LanguagePack, "5.5.3"),
                                      CultureManager.GetString(LanguagePack, "5.5.1"),
                                      CultureManager.GetButtonsString(LanguagePack),
                                      DialogBase.DialogBaseVisibleButtons.YesNo,
                                      DialogBase.DialogBaseButtonsPosition.Center,
                                      Window.GetWindow(this)
                                      ) == DialogBase.DialogBaseResult.Yes)
            {
                if ((SelectedInputEqualizer.Type == (byte)EqualizerType.EqMasterParametricEq) && (parametric_input_equalizer_view != null))
                {
                    // The active view's section command is removed for the reset loop and given
                    // back afterwards, so the view holds no section command while the sections are
                    // rewritten.
                    parametric_input_equalizer_view.SectionChangedCommand = null;
                }
                else if ((SelectedInputEqualizer.Type == (byte)EqualizerType.EqMasterGraphicEq) && (graphic_input_equalizer_view != null))
                {
                    graphic_input_equalizer_view.SectionChangedCommand = null;
                }

                for (int j = 0; j < SelectedInputEqualizer.Sections.Length; j++)
                {
                    if (SelectedInputEqualizer.Type == (byte)EqualizerType.EqMasterParametricEq)
                    {
                        SelectedInputEqualizer.Sections[j].Type = SelectedInputEqualizer.Sections[j].TypeMaskCollection[0];
                    }
                    else if (SelectedInputEqualizer.Type == (byte)EqualizerType.EqMasterGraphicEq)
                    {
                        SelectedInputEqualizer.Sections[j].Type = (byte)BiquadType.Peaking;
                    }

                    SelectedInputEqualizer.Sections[j].SetDefault();

                    SelectedInputEqualizer.Sections[j].Synthesis();
                }

                if ((SelectedInputEqualizer.Type == (byte)EqualizerType.EqMasterParametricEq) && (parametric_input_equalizer_view != null))
                {
                    parametric_input_equalizer_view.SectionChangedCommand = SectionChangedCommand;
                }
                else if ((SelectedInputEqualizer.Type == (byte)EqualizerType.EqMasterGraphicEq) && (graphic_input_equalizer_view != null))
                {
                    graphic_input_equalizer_view.SectionChangedCommand = SectionChangedCommand;
                }

                DataChanged?.Invoke(this, new DataChangedEventArgs(prevInputEqualizer, SelectedInputEqualizer));

                prevInputEqualizer.CopyFrom(SelectedInputEqualizer);

                if (BypassRestoreChangedCommand != null)
                {
                    CommandArgsInputEqualizerBypassRestore cmd = new CommandArgsInputEqualizerBypassRestore()
                    {
                        SourceRef = SelectedInputEqualizer.SourceRef,
                        InputChannelRef = SelectedInputEqualizer.InputChannelRef,
                        BypassRestore = 255
                    };

                    if (BypassRestoreChangedCommand.CanExecute(null))
                    {
                        BypassRestoreChangedCommand.Execute(cmd);
                    }
                }
            }
        }


        /// <summary>
        /// Enables export only when at least one enabled channel other than the selected one
        /// exists. Example: four channels keyed 1 to 4, channel 1 selected and channel 3 disabled.
        /// Keys 1 and 3 are excluded, two destinations remain, and the button is enabled.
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

                List<int> those = new List<int>();

                for (int i = 0; i < InputChannels.Length; i++)
                {
                    if (InputChannels[i].Key == SelectedInputEqualizer.InputChannelRef)
                    {
                        those.Add(InputChannels[i].Key);
                    }
                    else if ((InputChannels[i].IsEnabled == CInputChannel.INPUTCHANNEL_DISABLED) || (InputChannels[i].IsEnabled == CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED))
                    {
                        those.Add(InputChannels[i].Key);
                    }
                }

                byte destCount = 0;

                for (int i = 0; i < InputChannels.Length; i++)
                {
                    if (!those.Contains(InputChannels[i].Key))
                    {
                        destCount++;
                    }
                }

                if (destCount > 0)
                {
                    PART_ExportButton.IsEnabled = true;
                }
                else
                {
                    PART_ExportButton.IsEnabled = false;
                }
            }
        }

        private DialogBase dialogBase = null;

        private void PART_ExportButton_Clicked(object sender, RoutedEventArgs e)
        {

            // Equalizers and channels are indexed in parallel: InputEqualizers[i] is paired with
            // InputChannels[i]. The source is the entry at CurrentInputChannel - 1.
            int indexCurrentInput = CurrentInputChannel - 1;

            List<int> those = new List<int>();

            for (int i = 0; i < InputEqualizers.Count; i++)
            {
                if (i == indexCurrentInput)
                {
                    those.Add(InputEqualizers.ElementAt(i).InputChannelRef);
                }
                else if ((InputChannels[i].IsEnabled == CInputChannel.INPUTCHANNEL_DISABLED) || (InputChannels[i].IsEnabled == CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED))
                {
                    those.Add(InputEqualizers.ElementAt(i).InputChannelRef);
                }
            }

            List<CopyElement> dests = new List<CopyElement>();

            for (int i = 0; i < InputEqualizers.Count; i++)
            {
                if (!those.Contains(InputEqualizers.ElementAt(i).InputChannelRef))
                {
                    // Each destination keeps its list index i, which is read back from Tag later
                    // to find the target equalizer. The source and disabled channels are left out
                    // by their InputChannelRef.
                    dests.Add(new CopyElement(i, InputChannels[i].Tag, InputChannels[i].Paint, false));
                }
            }


            // The copy panel shows the source channel and the candidate destinations. The user's
            // choices are read back from each CopyElement's IsSelected when OK is pressed.
            CopyPanel copypanel = new CopyPanel()
            {
                Style = (Style)FindResource("Qualenia.CopyPanelStyle"),
                LanguagePack = LanguagePack,
                SourceCopy = new CopyElement(indexCurrentInput, InputChannels[indexCurrentInput].Tag, InputChannels[indexCurrentInput].Paint, false),
                DestinationsCopy = dests.ToArray()
            };


            dialogBase = new DialogBase()
            {
                MaxWidth = 240,
                MaxHeight = 320,
                Autosize = DialogBase.AutosizeType.AutosizeBoth,
                DialogBaseButtonsText = CultureManager.GetButtonsString(LanguagePack),
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = true,
                DialogContent = copypanel
            };

            // Runs only on OK. Each selected destination receives a copy of the source. When
            // CopyTo reports success, the destination is recomputed and its type, bypass and
            // sections are sent, with a fixed pause after each one. Both the WinForms and the WPF
            // wait cursors are set around the loop and reset after it.
            dialogBase.OkEvent += (lo, le) =>
            {
                CInputEqualizer src = InputEqualizers.ElementAt(indexCurrentInput);

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                Mouse.OverrideCursor = Cursors.Wait;                

                for (int i = 0; i < dests.Count; i++)
                {
                    if (dests[i].IsSelected)
                    {
                        CInputEqualizer dst = InputEqualizers.ElementAt((int)dests[i].Tag);

                        if (src.CopyTo(dst))
                        {
                            dst.Synthesis();
                            SendInputEqualizerCommands(dst);

                            // The pause length comes from the main window's command delay constant
                            // and spaces out the commands sent to successive destinations.
                            System.Threading.Thread.Sleep((int)bitComposer.MainWindow.WAIT_DELAY_COMMAND_INMS);
                        }
                    }
                }

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                Mouse.OverrideCursor = null;
            };

            dialogBase.Show();
        }

        /// <summary>
        /// Sends the type, then the bypass, then the sections of one equalizer. It stops at the
        /// first nonzero result from the type or bypass command, and a command that is null or
        /// cannot execute is skipped. The return value is the section command's result, or -1 when
        /// that command is null or cannot execute. Callers in this control ignore it.
        /// </summary>
        private int SendInputEqualizerCommands(CInputEqualizer equalizerDest)
        {
            if (TypeChangedCommand != null && !isDataUpdating)
            {
                // send command
                CommandArgsInputEqualizerType type_cmd = new CommandArgsInputEqualizerType()
                {
                    SourceRef = equalizerDest.SourceRef,
                    InputChannelRef = equalizerDest.InputChannelRef,
                    Type = equalizerDest.Type
                };

                if (TypeChangedCommand.CanExecute(null))
                {
                    int res = TypeChangedCommand.Execute(type_cmd);

                    if (res != 0)
                    {
                        return res;
                    }
                }
            }

            if (BypassRestoreChangedCommand != null && !isDataUpdating)
            {
                // send command
                CommandArgsInputEqualizerBypassRestore bypass_cmd = new CommandArgsInputEqualizerBypassRestore()
                {
                    SourceRef = equalizerDest.SourceRef,
                    InputChannelRef = equalizerDest.InputChannelRef,
                    BypassRestore = equalizerDest.Bypass
                };

                if (BypassRestoreChangedCommand.CanExecute(null))
                {
                    int res = BypassRestoreChangedCommand.Execute(bypass_cmd);

                    if (res != 0)
                    {
                        return res;
                    }
                }
            }


            if (SectionChangedCommand != null)
            {
                CommandArgsInputEqualizerSection cmd = new CommandArgsInputEqualizerSection()
                {
                    SourceRef = equalizerDest.SourceRef,
                    InputChannelRef = equalizerDest.InputChannelRef,
                    Sections = equalizerDest.Sections
                };

                if (SectionChangedCommand.CanExecute(null))
                {
                    // send command
                    return SectionChangedCommand.Execute(cmd);
                }
            }

            return -1;
        }

        /// <summary>
        /// Rebuilds the visual state from the current properties: the export button state, the
        /// channel selector and the content area. The selector is built only while its grid is
        /// empty. The content area is always cleared, and the previous child view is torn down
        /// before a new one is created for the selected type.
        /// </summary>
        private void DrawControl()
        {
            // export button layout
            SetExportButtonLayout();


            if (PART_InputSelectionContentGrid != null)
            {
                if (PART_InputSelectionContentGrid.Children.Count == 0)
                {
                    PART_InputSelectionContentGrid.Children.Clear();

                    if ((InputEqualizers != null) && (InputChannels != null))
                    {
                        PART_InputSelectionContentGrid.IsEnabled = true;

                        Border border = new Border()
                        {
                            Margin = new Thickness(0),
                            BorderThickness = new Thickness(1.0),
                            BorderBrush = (Brush)FindResource("Qualenia.Highlighted.Background"),
                            Background = (Brush)FindResource("Qualenia.Highlighted.Background")
                        };

                        ScrollViewer scrollViewer = new ScrollViewer()
                        {
                            Margin = new Thickness(0, 0, 0, 0),
                            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                        };

                        equalizer_sections_container = new Grid()
                        {
                            Margin = new Thickness(0, 0, 0, 0)
                        };

                        equalizer_sections_container.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                        int columnsCount = 0;

                        for (int i = 0; i < InputChannels.Length; i++)
                        {
                            if ((InputChannels[i].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED) && (InputChannels[i].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED))
                            {
                                columnsCount++;

                                equalizer_sections_container.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

                                // The Tag is the index into InputChannels, not the column, so gaps
                                // left by disabled channels are kept. Example: channel 0 disabled
                                // and channels 1 and 2 enabled gives Tags 1 and 2 in columns 0 and
                                // 1.
                                RadioButton radioButton = new RadioButton()
                                {
                                    Tag = i,
                                    Content = InputChannels[i].Tag,
                                    FontSize = this.FontSize,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    Padding = new Thickness(2, 0, 2, 0),
                                    Margin = new Thickness(4.0, 2.0, 4.0, 2.0),
                                    Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground"),
                                    Background = Brushes.Transparent,
                                    BorderBrush = (Brush)FindResource("Qualenia.Highlighted.Background"),
                                    BorderThickness = new Thickness(0.0),
                                    Style = (Style)this.FindResource("Qualenia.LightRadioButtonStyle"),
                                    DataContext = this,
                                    GroupName = "input_channel_radiobutton"
                                };

                                Border innerBorder = new Border()
                                {
                                    Tag = i,
                                    Child = radioButton
                                };

                                // Selection is handled on the Border's PreviewMouseUp, which reads
                                // the same Tag, rather than through the RadioButton's checked
                                // state.
                                innerBorder.PreviewMouseUp += InputChannelRadioButton_MouseUp;

                                Grid.SetRow(innerBorder, 0);
                                Grid.SetColumn(innerBorder, columnsCount - 1);

                                equalizer_sections_container.Children.Add(innerBorder);
                            }
                        }

                        // With no enabled channel nothing is added, so the grid stays empty and
                        // the next DrawControl call tries to build the selector again.
                        if (columnsCount > 0)
                        {
                            scrollViewer.Content = equalizer_sections_container;
                            border.Child = scrollViewer;

                            PART_InputSelectionContentGrid.Children.Add(border);
                        }
                    }
                    else
                    {
                        PART_InputSelectionContentGrid.IsEnabled = false;
                    }
                }
            }

            if (PART_ContentGrid != null)
            {
                PART_ContentGrid.Children.Clear();

                // Unwires the previous view before a new one is created, so at most one view holds
                // handlers and the section command at a time.
                Destroyer();

                if ((InputEqualizers == null) || (SelectedInputEqualizer == null))
                {
                    PART_ContentGrid.IsEnabled = false;

                    PART_EqualizerType.IsEnabled = false;
                    PART_EqualizerBypassToggleButton.IsEnabled = false;
                    PART_EqualizerRestoreButton.IsEnabled = false;

                    return;
                }

                // Channel 0 means no enabled channel was found, and the editor is disabled in that
                // case.
                if (CurrentInputChannel <= 0)
                {
                    PART_ContentGrid.IsEnabled = false;

                    PART_EqualizerType.IsEnabled = false;
                    PART_EqualizerBypassToggleButton.IsEnabled = false;
                    PART_EqualizerRestoreButton.IsEnabled = false;

                    return;
                }


                PART_ContentGrid.IsEnabled = true;

                PART_EqualizerType.IsEnabled = true;
                PART_EqualizerBypassToggleButton.IsEnabled = true;
                PART_EqualizerRestoreButton.IsEnabled = true;


                // The type decides what is shown. Bypass shows an empty panel; parametric and
                // graphic each create a view given SelectedInputEqualizer. Any other type leaves
                // the content area empty.
                switch (SelectedInputEqualizer.Type)
                {
                    case (byte)EqualizerType.EqBypass:
                        {
                            EmptyPanel emptyPanel = new EmptyPanel()
                            {
                                Style = (Style)FindResource("Qualenia.EmptyPanelStyle")
                            };

                            PART_ContentGrid.Children.Add(emptyPanel);

                            break;
                        }
                    case (byte)EqualizerType.EqMasterParametricEq:
                        {                          
                            parametric_input_equalizer_view = new ParametricInputEqualizerView()
                            {
                                InputEqualizer = SelectedInputEqualizer,
                                GainTitle = "G [dB]",
                                FrequencyTitle = "f [Hz]",
                                Foreground = this.Foreground,
                                QTitle = "Q",
                                Style = (Style)FindResource("Qualenia.ParametricInputEqualizerViewStyle")
                            };

                            parametric_input_equalizer_view.CurrentSectionChanged += ParametricInputEqualizerView_CurrentSectionChanged;

                            // Forwards the view's own DataChanged arguments unchanged, then
                            // refreshes the snapshot from the selected equalizer. This keeps
                            // prevInputEqualizer in step with edits made inside the view.
                            parametric_input_equalizer_view.DataChanged += (ls, le) =>
                            {
                                if (isDataUpdating)
                                {
                                    return;
                                }

                                DataChanged?.Invoke(this, le);

                                prevInputEqualizer.CopyFrom(SelectedInputEqualizer);
                            };

                            PART_ContentGrid.Children.Add(parametric_input_equalizer_view);

                            break;
                        }
                    case (byte)EqualizerType.EqMasterGraphicEq:
                        {
                            graphic_input_equalizer_view = new GraphicInputEqualizerView()
                            {
                                InputEqualizer = SelectedInputEqualizer,
                                Foreground = this.Foreground,
                                Style = (Style)FindResource("Qualenia.GraphicInputEqualizerViewStyle")
                            };

                            graphic_input_equalizer_view.CurrentSectionChanged += GraphicInputEqualizerView_CurrentSectionChanged;

                            graphic_input_equalizer_view.DataChanged += (ls, le) =>
                            {
                                if (isDataUpdating)
                                {
                                    return;
                                }


                                DataChanged?.Invoke(this, le);

                                prevInputEqualizer.CopyFrom(SelectedInputEqualizer);
                            };

                            PART_ContentGrid.Children.Add(graphic_input_equalizer_view);

                            break;
                        }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the backing field rather than the property, so no restyle happens yet.
        /// UpdateInputEqualizerData validates the channel and then assigns the property, which
        /// restyles the selector. Example: Tag 2 selects channel 3.
        /// </summary>
        private void InputChannelRadioButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border)
                currentInputChannel = (byte)((int)((Border)sender)?.Tag + 1);

            UpdateInputEqualizerData();
        }

        /// <summary>
        /// Chooses a valid channel and selects its equalizer. Channel 0, or no equalizers, clears
        /// the selection. A channel beyond the array becomes 1. A disabled channel is replaced by
        /// the first enabled one, and if none is enabled the selection is cleared. InputChannels
        /// must be set whenever InputEqualizers is. Example: channel 5 with four channels becomes
        /// 1; if channel 1 is disabled and channel 2 enabled, channel 2 is selected.
        /// </summary>
        private void UpdateInputEqualizerData()
        {
            byte currentChannel = this.CurrentInputChannel;

            if ((InputEqualizers == null) || (currentChannel == 0))
            {
                Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground");

                SelectedInputEqualizer = null;

                return;
            }

            if (currentChannel > InputChannels.Length)
            {
                currentChannel = 1;
            }

            bool isChannelValid = true;

            if ((InputChannels[currentChannel - 1].IsEnabled == CInputChannel.INPUTCHANNEL_DISABLED) || (InputChannels[currentChannel - 1].IsEnabled == CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED))
            {
                isChannelValid = false;

                for (int i = 0; i < InputChannels.Length; i++)
                {
                    if ((InputChannels[i].IsEnabled != CInputChannel.INPUTCHANNEL_DISABLED) && (InputChannels[i].IsEnabled != CInputChannel.INPUTCHANNEL_ALWAYS_DISABLED))
                    {
                        currentChannel = (byte)(i + 1);
                        isChannelValid = true;

                        break;
                    }
                }
            }

            if (isChannelValid)
            {
                // Assigning the property, even with an unchanged value, restyles the selector
                // buttons.
                CurrentInputChannel = currentChannel;
            }
            else
            {
                Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground");

                SelectedInputEqualizer = null;

                return;
            }

            bool found = false;

            // The loop does not stop at a match, so if several equalizers share the channel the
            // last one is selected. The text colour follows the channel's paint, and gray marks
            // the case with no selection.
            foreach (CInputEqualizer item in InputEqualizers)
            {
                if (item.InputChannelRef == currentChannel)
                {
                    found = true;

                    Foreground = InputChannels[currentChannel - 1].Paint.PaintToSolidBrush();

                    // Selecting a different equalizer runs OnSelectedInputEqualizerChanged, which
                    // takes the snapshot, rebuilds the type list and redraws.
                    SelectedInputEqualizer = item;
                }
            }

            if (!found)
            {
                Foreground = (Brush)this.FindResource("Qualenia.LightGray.Foreground");

                SelectedInputEqualizer = null;
            }
        }


        /// <summary>
        /// Kept as named handlers so Destroyer can unsubscribe them; they take no action.
        /// </summary>
        private void ParametricInputEqualizerView_CurrentSectionChanged(object sender, EventArgs e)
        {
        }

        private void GraphicInputEqualizerView_CurrentSectionChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Passes SectionChangedCommand to the view that matches the selected type. Nothing is
        /// wired for a bypass type or when no equalizer is selected.
        /// </summary>
        private void SetCommands()
        {
            if (SelectedInputEqualizer == null)
            {
                return;
            }

            switch (SelectedInputEqualizer.Type)
            {
                case (byte)EqualizerType.EqMasterParametricEq:
                    {
                        if (parametric_input_equalizer_view != null)
                        {
                            parametric_input_equalizer_view.SectionChangedCommand = SectionChangedCommand;
                        }
                    }
                    break;
                case (byte)EqualizerType.EqMasterGraphicEq:
                    {
                        if (graphic_input_equalizer_view != null)
                        {
                            graphic_input_equalizer_view.SectionChangedCommand = SectionChangedCommand;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns true as soon as any section has a non-default frequency, a non-default Q, or a
        /// type other than Peaking. Gain is not compared, and an equalizer with no sections returns
        /// false.
        /// </summary>
        private bool NeedSectionsChange4GraphicEqualizer()
        {
            for (int i = 0; i < SelectedInputEqualizer.Sections.Length; i++)
            {
                if (SelectedInputEqualizer.Sections[i].Frequency != SelectedInputEqualizer.Sections[i].DefaultFrequency)
                {
                    return true;
                }

                if (SelectedInputEqualizer.Sections[i].Q != SelectedInputEqualizer.Sections[i].DefaultQ)
                {
                    return true;
                }

                if (SelectedInputEqualizer.Sections[i].Type != (byte)BiquadType.Peaking)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Brings each section to graphic defaults in place: the frequency goes to its default, Q
        /// goes to its default, and the type becomes Peaking. Gain is reset only when Q differed,
        /// so a section with the default Q but a moved frequency keeps its gain. Each changed
        /// section is recomputed, reported in its own DataChanged with the matching section of
        /// prevInputEqualizer, and then copied into that snapshot.
        /// </summary>
        private void ParseSections4GraphicEqualizer()
        {
            bool changed;

            bool changedEqualizer = false;

            for (int i = 0; i < SelectedInputEqualizer.Sections.Length; i++)
            {
                changed = false;

                if (SelectedInputEqualizer.Sections[i].Frequency != SelectedInputEqualizer.Sections[i].DefaultFrequency)
                {
                    SelectedInputEqualizer.Sections[i].Frequency = SelectedInputEqualizer.Sections[i].DefaultFrequency;
                    changed = true;
                    changedEqualizer = true;
                }


                if (SelectedInputEqualizer.Sections[i].Q != SelectedInputEqualizer.Sections[i].DefaultQ)
                {
                    SelectedInputEqualizer.Sections[i].Q = SelectedInputEqualizer.Sections[i].DefaultQ;
                    SelectedInputEqualizer.Sections[i].Gain = SelectedInputEqualizer.Sections[i].DefaultGain;

                    changed = true;
                    changedEqualizer = true;
                }


                if (SelectedInputEqualizer.Sections[i].Type != (byte)BiquadType.Peaking)
                {
                    SelectedInputEqualizer.Sections[i].Type = (byte)BiquadType.Peaking;

                    changed = true;
                    changedEqualizer = true;
                }


                if (changed)
                {
                    SelectedInputEqualizer.Sections[i].Synthesis();

                    DataChanged?.Invoke(this, new DataChangedEventArgs(prevInputEqualizer.Sections[i], SelectedInputEqualizer.Sections[i]));

                    prevInputEqualizer.Sections[i].CopyFrom(SelectedInputEqualizer.Sections[i]);
                }
            }
        }

        /// <summary>
        /// Detaches the child views. Each view tears itself down and loses its section-changed
        /// handler and command, and its field is cleared so that SelectedSection and SetCommands
        /// see no view. Called on every redraw and through IDestroyer.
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

        #region Help

        /// <summary>
        /// Passed along with HelpClicked when the help button is clicked.
        /// </summary>
        public HelpId HelpId { get; set; }
        public event HelpRequestEventHandler HelpClicked;
        private Button PART_HelpButton = null;
        #endregion
    }
}
