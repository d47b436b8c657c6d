/*
 * Hosts an equalizer editor in a templated WPF control. Given a CEqualizer, it builds a type
 * selector from the equalizer's allowed types and shows a parametric view, a graphic view, an
 * empty panel or a reserved-type notice, chosen by Equalizer.Type. User actions edit the shared
 * CEqualizer in place: changing the type, toggling bypass, restoring defaults, pressing Delete on
 * a section, or editing inside a child view. Each action then raises DataChanged with the cloned
 * prevEqualizer as the old value, executes the matching relay command and, when OutputChannelLink
 * is nonzero, raises OutputChannelLinkEqualizerChanged. After that, prevEqualizer is synced with
 * CopyFrom. DrawControl discards and rebuilds the child view, so SetCommands must follow it to
 * hand SectionChangedCommand to the new view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using global::DataModels;

namespace Controls
{
    /// <summary>
    /// Templated equalizer panel that owns the child equalizer view for the current type and relays
    /// its edits outward as events and commands.
    /// </summary>
    public class EqualizerPanel : Control, Culture.ILanguage, Interfaces.IDestroyer, DataInterfaces.INotifyDataChanged
    {
        #region Property

        /// <summary>
        /// Read-only from outside; SetStrings fills it from the language pack, so it stays empty
        /// until LanguagePack is assigned.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(EqualizerPanel), new FrameworkPropertyMetadata(string.Empty));
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            private set => this.SetValue(TitleProperty, value);
        }//Title

        /// <summary>
        /// Items for the type selector. InitializeEqualizerTypesCollection replaces the whole
        /// collection each time a new Equalizer is applied, and SetStrings relabels the items in
        /// place.
        /// </summary>
        public static readonly DependencyProperty EqualizerTypesCollectionProperty = DependencyProperty.Register("EqualizerTypesCollection", typeof(ObservableCollection<EqualizerTypeItem>), typeof(EqualizerPanel), new PropertyMetadata());
        public ObservableCollection<EqualizerTypeItem> EqualizerTypesCollection
        {
            get => (ObservableCollection<EqualizerTypeItem>)GetValue(EqualizerTypesCollectionProperty);
            private set => this.SetValue(EqualizerTypesCollectionProperty, value);
        }//EqualizerTypesCollection

        /// <summary>
        /// The equalizer being edited. The panel and its child views mutate this same instance
        /// rather than a copy.
        /// </summary>
        public static readonly DependencyProperty EqualizerProperty = DependencyProperty.Register("Equalizer", typeof(CEqualizer), typeof(EqualizerPanel), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnEqualizerChanged)));
        public CEqualizer Equalizer
        {
            get => (CEqualizer)GetValue(EqualizerProperty);
            set
            {
                // The flag is raised only while this CLR setter runs. During that time the
                // handlers that check it return early, so the redraw triggered by the change
                // callback does not echo back as user edits. Values applied through bindings or
                // SetValue directly do not pass through here.
                isDataUpdating = true;
                SetValue(EqualizerProperty, value);
                isDataUpdating = false;
            }
        }//Equalizer
        /// <summary>
        /// Runs whenever Equalizer changes. It snapshots the new equalizer, rebuilds the type list
        /// and the child view, then rebinds the section command. The order matters: SetCommands can
        /// only reach the view that DrawControl has just created.
        /// </summary>
        private static void OnEqualizerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EqualizerPanel ownerView = d as EqualizerPanel;
            // The clone becomes the baseline that later DataChanged events report as the old
            // value. It is null when the new Equalizer is null.
            ownerView.prevEqualizer = (CEqualizer)ownerView.Equalizer?.Clone();

            ownerView.InitializeEqualizerTypesCollection();
            ownerView.DrawControl();
            ownerView.SetCommands();
        }//OnEqualizerChanged

        /// <summary>
        /// Channel list consulted only by SetExportButtonLayout. Replacing the array triggers a
        /// full redraw.
        /// </summary>
        public static readonly DependencyProperty OutputChannelsProperty = DependencyProperty.Register("OutputChannels", typeof(COutputChannel[]), typeof(EqualizerPanel), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnOutputChannelsChanged)));
        public COutputChannel[] OutputChannels
        {
            get => (COutputChannel[])GetValue(OutputChannelsProperty);
            set => SetValue(OutputChannelsProperty, value);
        }//OutputChannels
        /// <summary>
        /// DrawControl also recomputes the export button state, which is the part that depends on
        /// the channel list.
        /// </summary>
        private static void OnOutputChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EqualizerPanel).DrawControl();
        }//OnOutputChannelsChanged

        /// <summary>
        /// Registered as a dependency property, but the getter never reads its stored value. It
        /// asks whichever child view matches Equalizer.Type, and returns null for the none type,
        /// the reserved type, any other type, or when that view does not exist.
        /// </summary>
        public static readonly DependencyProperty SelectedSectionProperty = DependencyProperty.Register("SelectedSection", typeof(DataInterfaces.BiquadSection), typeof(EqualizerPanel), new FrameworkPropertyMetadata());
        public DataInterfaces.BiquadSection SelectedSection
        {
            get
            {
                switch (Equalizer?.Type)
                {
                    case 1://Parametric equalizer
                        return parametric_equalizer_view?.SelectedSection;
                    case 2://Graphic equalizer
                        return graphic_equalizer_view?.SelectedSection;
                    default:
                        return null;
                }
            }
        }//SelectedSection

        /// <summary>
        /// Nonzero means this panel is linked to other output channels. Every change path then also
        /// raises OutputChannelLinkEqualizerChanged, while zero suppresses that event.
        /// </summary>
        public static readonly DependencyProperty OutputChannelLinkProperty = DependencyProperty.Register("OutputChannelLink", typeof(byte), typeof(EqualizerPanel), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnLinkChanged)));
        public byte OutputChannelLink
        {
            get => (byte)GetValue(OutputChannelLinkProperty);
            set => SetValue(OutputChannelLinkProperty, value);
        }//OutputChannelLink
        /// <summary>
        /// A link change redraws the view and pushes the section command into the rebuilt child
        /// view.
        /// </summary>
        private static void OnLinkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EqualizerPanel ownerView = d as EqualizerPanel;
            ownerView.DrawControl();
            ownerView.SetCommands();
        }//OnLinkChanged

        /// <summary>
        /// Options for the link selector. The constructor seeds it with values 0 and 1, and
        /// SetToolTips assigns their tooltip text.
        /// </summary>
        public static readonly DependencyProperty OutputChannelLinkCollectionProperty = DependencyProperty.Register("OutputChannelLinkCollection", typeof(ObservableCollection<OutputChannelLinkItem>), typeof(EqualizerPanel), new PropertyMetadata());
        public ObservableCollection<OutputChannelLinkItem> OutputChannelLinkCollection
        {
            get => (ObservableCollection<OutputChannelLinkItem>)GetValue(OutputChannelLinkCollectionProperty);
            set => this.SetValue(OutputChannelLinkCollectionProperty, value);
        }//OutputChannelLinkCollection

        private CommandRequest.RelayCommand<CommandRequest.CommandArgsEqualizerSection> sectionChangedCommand;
        /// <summary>
        /// Assigning the command immediately forwards it to the current child view through
        /// SetCommands, so assignment order relative to Equalizer does not matter.
        /// </summary>
        public CommandRequest.RelayCommand<CommandRequest.CommandArgsEqualizerSection> SectionChangedCommand
        {
            get => sectionChangedCommand;
            set { sectionChangedCommand = value; SetCommands(); }
        }//SectionChangedCommand

        private CommandRequest.RelayCommand<CommandRequest.CommandArgsEqualizerType> typeChangedCommand;
        /// <summary>
        /// Executed after a type selection change with the equalizer's memory reference, channel
        /// reference and resulting type.
        /// </summary>
        public CommandRequest.RelayCommand<CommandRequest.CommandArgsEqualizerType> TypeChangedCommand
        {
            get => typeChangedCommand;
            set { typeChangedCommand = value; SetCommands(); }
        }//TypeChangedCommand

        private CommandRequest.RelayCommand<CommandRequest.CommandArgsEqualizerBypassRestore> bypassRestoreChangedCommand;
        /// <summary>
        /// Shared by the bypass toggle and the restore button; the BypassRestore field tells the
        /// two requests apart.
        /// </summary>
        public CommandRequest.RelayCommand<CommandRequest.CommandArgsEqualizerBypassRestore> BypassRestoreChangedCommand
        {
            get => bypassRestoreChangedCommand;
            set { bypassRestoreChangedCommand = value; SetCommands(); }
        }//BypassRestoreChangedCommand

        private Culture.ILanguagePack languagePack;
        /// <summary>
        /// Setting it re-localizes the title, type labels, reserved-type text and tooltips at once.
        /// </summary>
        public Culture.ILanguagePack LanguagePack
        {
            get => languagePack;
            set { languagePack = value; SetStrings(); }
        }//LanguagePack

        /// <summary>
        /// Passed as the event argument when the help button raises HelpClicked.
        /// </summary>
        public Help.HelpId HelpId { get; set; }
        #endregion

        #region Event
        /// <summary>
        /// Raised for every change with an old/new pair. The pair is either whole equalizers or a
        /// single section, depending on the path that changed it.
        /// </summary>
        public event DataInterfaces.DataChangedEventHandler DataChanged;
        /// <summary>
        /// Raised only when OutputChannelLink is nonzero, with the same arguments as the matching
        /// DataChanged.
        /// </summary>
        public event DataInterfaces.DataChangedEventHandler OutputChannelLinkEqualizerChanged;//Wire output channel link event.
        public event EventHandler ExportClicked;
        /// <summary>
        /// Forwarded from whichever child view reports a new current section.
        /// </summary>
        public event EventHandler CurrentSectionChanged;
        public event EventHandler EqualizerTypeChanged;
        public event Help.HelpRequestEventHandler HelpClicked;
        #endregion

        #region Identifier
        /// <summary>
        /// Last-reported state of the equalizer, used as the "old" side of change events. Every
        /// change path refreshes it with CopyFrom after notifying, so listeners see the prior
        /// values.
        /// </summary>
        private CEqualizer prevEqualizer = null;
        /// <summary>
        /// True only inside the Equalizer setter. Handlers return early while it is set.
        /// </summary>
        private bool isDataUpdating;
        #endregion

        #region Components
        /// <summary>
        /// Template parts found in OnApplyTemplate, and null until the template is applied. The two
        /// equalizer views and the reserved-type text block are instead created by DrawControl.
        /// </summary>
        private ComboBox PART_EqualizerType;
        private ToggleButton PART_EqualizerBypassToggleButton;
        private System.Windows.Controls.Button PART_EqualizerRestoreButton;
        private Grid PART_ContentGrid;
        private System.Windows.Controls.Button PART_ExportButton;
        private ParametricEqualizerView parametric_equalizer_view;
        private GraphicEqualizerView graphic_equalizer_view;
        private System.Windows.Controls.Button PART_HelpButton;
        private System.Windows.Controls.ComboBox PART_LinkComboBox;
        private TextBlock reservedStringTextBlock;
        #endregion

        #region Constructor
        static EqualizerPanel()
        {
            // Makes the control pick up its default style keyed on EqualizerPanel.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EqualizerPanel), new FrameworkPropertyMetadata(typeof(EqualizerPanel)));
        }//EqualizerPanel

        /// <summary>
        ///     Constructor.
        /// </summary>
        public EqualizerPanel()
        {
            // Seeded with link values 0 and 1. Their display text is empty here, and only their
            // tooltips are filled later by SetToolTips.
            OutputChannelLinkCollection = new ObservableCollection<OutputChannelLinkItem>();
            OutputChannelLinkCollection.Add(new OutputChannelLinkItem(0, string.Empty));
            OutputChannelLinkCollection.Add(new OutputChannelLinkItem(1, string.Empty));
        }//EqualizerPanel
        #endregion

        #region Methods
        /// <summary>
        /// Looks up the named template parts, hooks their events, then localizes tooltips and
        /// builds the content. Parts absent from the template are skipped, except where DrawControl
        /// uses them directly.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_EqualizerType = Template.FindName("PART_EqualizerType", this) as ComboBox;
            if (PART_EqualizerType != null)
            {
                PART_EqualizerType.SelectionChanged += PART_EqualizerType_SelectionChanged;
            }

            PART_EqualizerBypassToggleButton = Template.FindName("PART_EqualizerBypassToggleButton", this) as ToggleButton;
            if (PART_EqualizerBypassToggleButton != null)
            {
                // Lets tooltips still appear while DrawControl has disabled the button.
                ToolTipService.SetShowOnDisabled(PART_EqualizerBypassToggleButton, true);
                PART_EqualizerBypassToggleButton.Checked += PART_EqualizerBypassToggleButton_CheckedUnchecked;
                PART_EqualizerBypassToggleButton.Unchecked += PART_EqualizerBypassToggleButton_CheckedUnchecked;
            }

            PART_EqualizerRestoreButton = Template.FindName("PART_EqualizerRestoreButton", this) as System.Windows.Controls.Button;
            if (PART_EqualizerRestoreButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_EqualizerRestoreButton, true);
                PART_EqualizerRestoreButton.Click += PART_EqualizerRestoreButton_Click;
            }

            PART_ContentGrid = Template.FindName("PART_ContentGrid", this) as Grid;

            PART_ExportButton = Template.FindName("PART_ExportButton", this) as System.Windows.Controls.Button;
            if (PART_ExportButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_ExportButton, true);
                // The panel only raises ExportClicked; it performs no export itself.
                PART_ExportButton.Click += (ls, le) => { ExportClicked?.Invoke(this, new EventArgs()); };
            }

            PART_LinkComboBox = Template.FindName("PART_LinkComboBox", this) as ComboBox;
            if (PART_LinkComboBox != null)
            {
                ToolTipService.SetShowOnDisabled(PART_LinkComboBox, true);
            }

            PART_HelpButton = Template.FindName("PART_HelpButton", this) as System.Windows.Controls.Button;
            if (PART_HelpButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_HelpButton, true);
                // Sends the help button itself as sender, together with the configured HelpId.
                PART_HelpButton.Click += (ls, le) => { HelpClicked?.Invoke(ls, HelpId); };
            }

            // Delete-key handling for resetting the selected section lives in
            // EqualizerPanel_KeyDown.
            KeyDown += EqualizerPanel_KeyDown;
            SetToolTips();
            // The first draw happens here because DrawControl does nothing to the content until
            // PART_ContentGrid has been found.
            DrawControl();
            SetCommands();
        }//OnApplyTemplate

        /// <summary>
        /// Re-localizes visible text from the language pack and does nothing while it is null. Type
        /// items are matched by ItemValue (0, 1, 2), so entries with other values keep their
        /// current label.
        /// </summary>
        private void SetStrings()
        {
            if (LanguagePack == null)
            {
                return;
            }

            Title = Culture.CultureManager.GetString(LanguagePack, "4.1");

            if (EqualizerTypesCollection != null)
            {
                for (int i = 0; i < EqualizerTypesCollection.Count; i++)
                {
                    switch (EqualizerTypesCollection[i].ItemValue)
                    {
                        case 0:
                            EqualizerTypesCollection[i].ItemDisplay = Culture.CultureManager.GetString(LanguagePack, "4.2.1");
                            break;
                        case 1:
                            EqualizerTypesCollection[i].ItemDisplay = Culture.CultureManager.GetString(LanguagePack, "4.2.2");
                            break;
                        case 2:
                            EqualizerTypesCollection[i].ItemDisplay = Culture.CultureManager.GetString(LanguagePack, "4.2.3");
                            break;
                        default:
                            //Nothing to do
                            break;
                    }
                }
            }

            // The text block exists only after DrawControl has drawn the reserved type.
            if (reservedStringTextBlock != null)
            {
                reservedStringTextBlock.Text = Culture.CultureManager.GetString(LanguagePack, "4.2.9");
            }

            SetToolTips();
        }//SetStrings

        /// <summary>
        /// Assigns tooltips to the found parts and to each link option by value. Link values other
        /// than 0, 1, 2, 3 and 9 keep their current tooltip.
        /// </summary>
        private void SetToolTips()
        {
            if (PART_EqualizerBypassToggleButton != null)
            {
                PART_EqualizerBypassToggleButton.ToolTip = Culture.CultureManager.GetString(LanguagePack, "100.19");
            }
            if (PART_EqualizerRestoreButton != null)
            {
                PART_EqualizerRestoreButton.ToolTip = Culture.CultureManager.GetString(LanguagePack, "100.20");
            }
            if (PART_ExportButton != null)
            {
                PART_ExportButton.ToolTip = Culture.CultureManager.GetString(LanguagePack, "100.11");
            }
            if (PART_HelpButton != null)
            {
                PART_HelpButton.ToolTip = Culture.CultureManager.GetString(LanguagePack, "100.12");
            }
            if (OutputChannelLinkCollection != null)
            {
                for (int i = 0; i < OutputChannelLinkCollection.Count; i++)
                {
                    switch (OutputChannelLinkCollection[i].ItemValue)
                    {
                        case 0:
                            OutputChannelLinkCollection[i].ToolTipText = Culture.CultureManager.GetString(LanguagePack, "100.90");
                            break;
                        case 1:
                            OutputChannelLinkCollection[i].ToolTipText = Culture.CultureManager.GetString(LanguagePack, "100.91");
                            break;
                        case 2:
                            OutputChannelLinkCollection[i].ToolTipText = Culture.CultureManager.GetString(LanguagePack, "100.92");
                            break;
                        case 3:
                            OutputChannelLinkCollection[i].ToolTipText = Culture.CultureManager.GetString(LanguagePack, "100.93");
                            break;
                        case 9:
                            OutputChannelLinkCollection[i].ToolTipText = Culture.CultureManager.GetString(LanguagePack, "100.99");
                            break;
                        default:
                            //Nothing to do
                            break;
                    }//switch
                }//for
            }//if
        }//SetToolTips

        /// <summary>
        ///     Called when PART_EqualizerType selection changed.
        /// </summary>
        private void PART_EqualizerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing happens without an equalizer or while the Equalizer setter is applying a new
            // value.
            if (Equalizer == null || isDataUpdating)
            {
                return;
            }

            // The old child view is discarded before anything else. Its command is cleared first
            // so it cannot send section changes while it is torn down.
            if (parametric_equalizer_view != null)
            {
                parametric_equalizer_view.SectionChangedCommand = null;
                parametric_equalizer_view.Destroyer();
                parametric_equalizer_view = null;
            }

            if (graphic_equalizer_view != null)
            {
                graphic_equalizer_view.SectionChangedCommand = null;
                graphic_equalizer_view.Destroyer();
                graphic_equalizer_view = null;
            }

            // At this point Equalizer.Type already holds the newly chosen value; the No branch
            // below writes the previous one back. Switching to graphic asks for confirmation only
            // when some section has a non-default frequency or Q or is not type 1. Otherwise the
            // switch goes straight ahead.
            if (Equalizer.Type == 2 && NeedSectionsChange4GraphicEqualizer())//GEQ
            {
                if (DialogMessageBox.Show(Culture.CultureManager.GetString(LanguagePack, "4.0.1.1"), Culture.CultureManager.GetString(LanguagePack, "4.0.1"),
                    Culture.CultureManager.GetButtonsString(LanguagePack), DialogBase.DialogBaseVisibleButtons.YesNo, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this))
                    == DialogBase.DialogBaseResult.Yes)
                {
                    // Yes: sections are forced to graphic defaults. The full section array is then
                    // sent so the receiver holds the normalized sections before the type command
                    // below.
                    ParseSections4GraphicEqualizer();

                    if (SectionChangedCommand != null)
                    {
                        CommandRequest.CommandArgsEqualizerSection args = new CommandRequest.CommandArgsEqualizerSection()
                        {
                            MemoryRef = Equalizer.MemoryRef,
                            OutputChannelRef = Equalizer.OutputChannelRef,
                            Sections = Equalizer.Sections
                        };

                        if (SectionChangedCommand.CanExecute(null))
                        {
                            SectionChangedCommand.Execute(args);
                        }
                    }
                }
                else
                {
                    if (PART_EqualizerType != null)
                    {
                        // No: the handler is detached while the type and selector are set back to
                        // the removed item, so the revert does not re-enter this method. The steps
                        // after this block still run, using the restored type.
                        PART_EqualizerType.SelectionChanged -= PART_EqualizerType_SelectionChanged;
                    }
                    Equalizer.Type = ((EqualizerTypeItem)e.RemovedItems[0]).ItemValue;
                    PART_EqualizerType.SelectedValue = ((EqualizerTypeItem)e.RemovedItems[0]).ItemValue;
                    if (PART_EqualizerType != null)
                    {
                        PART_EqualizerType.SelectionChanged += PART_EqualizerType_SelectionChanged;
                    }
                }
            }

            // Rebuilds the child view for the resulting type and hands it the section command.
            DrawControl();
            SetCommands();

            EqualizerTypeChanged?.Invoke(this, new EventArgs());
            // Whole-equalizer notification: prevEqualizer still holds the state before this
            // change.
            DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevEqualizer, Equalizer));

            // The type request carries the equalizer's current type, which is the reverted value
            // if the user declined.
            if (TypeChangedCommand != null && !isDataUpdating)
            {
                CommandRequest.CommandArgsEqualizerType args = new CommandRequest.CommandArgsEqualizerType()
                {
                    MemoryRef = Equalizer.MemoryRef,
                    OutputChannelRef = Equalizer.OutputChannelRef,
                    Type = Equalizer.Type,
                };
                if (TypeChangedCommand.CanExecute(null))
                {
                    TypeChangedCommand.Execute(args);
                }
            }//if

            if (OutputChannelLink != 0)
            {
                OutputChannelLinkEqualizerChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevEqualizer, Equalizer));
            }

            // Syncing last makes the next change report this state as its old value.
            prevEqualizer.CopyFrom(Equalizer);
        }//PART_EqualizerType_SelectionChanged

        /// <summary>
        /// Handles both Checked and Unchecked. It reads Equalizer.Bypass as the state to send
        /// rather than the toggle's own IsChecked.
        /// </summary>
        private void PART_EqualizerBypassToggleButton_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (isDataUpdating)
            {
                return;
            }

            DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevEqualizer, Equalizer));

            if (BypassRestoreChangedCommand != null && !isDataUpdating)
            {
                CommandRequest.CommandArgsEqualizerBypassRestore args = new CommandRequest.CommandArgsEqualizerBypassRestore()
                {
                    MemoryRef = Equalizer.MemoryRef,
                    OutputChannelRef = Equalizer.OutputChannelRef,
                    BypassRestore = Equalizer.Bypass,
                };
                if (BypassRestoreChangedCommand.CanExecute(null))
                {
                    BypassRestoreChangedCommand.Execute(args);
                }
            }//if

            if (OutputChannelLink != 0)
            {
                OutputChannelLinkEqualizerChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevEqualizer, Equalizer));
            }

            prevEqualizer.CopyFrom(Equalizer);
        }//PART_EqualizerBypassToggleButton_CheckedUnchecked

        /// <summary>
        /// Builds selector items only for types 0, 1 and 2 listed in Equalizer.TypeMaskCollection,
        /// in that order. For example, a mask of {1, 2, 0xFF} yields two items, parametric and
        /// graphic. Labels come from the language pack at build time and are refreshed later by
        /// SetStrings.
        /// </summary>
        private void InitializeEqualizerTypesCollection()
        {
            if (Equalizer == null)
            {
                return;
            }

            EqualizerTypesCollection = new ObservableCollection<EqualizerTypeItem>();

            for (int i = 0; i < Equalizer.TypeMaskCollection.Length; i++)
            {
                switch (Equalizer.TypeMaskCollection[i])
                {
                    case 0:
                        EqualizerTypesCollection.Add(new EqualizerTypeItem(Equalizer.TypeMaskCollection[i], Culture.CultureManager.GetString(LanguagePack, "4.2.1")));
                        break;
                    case 1:
                        EqualizerTypesCollection.Add(new EqualizerTypeItem(Equalizer.TypeMaskCollection[i], Culture.CultureManager.GetString(LanguagePack, "4.2.2")));
                        break;
                    case 2:
                        EqualizerTypesCollection.Add(new EqualizerTypeItem(Equalizer.TypeMaskCollection[i], Culture.CultureManager.GetString(LanguagePack, "4.2.3")));
                        break;
                    default:
                        //Nothing to do.
                        break;
                }
            }//for
        }//InitializeEqualizerTypesCollection

        /// <summary>
        /// After confirmation, resets every section to defaults, recomputes the responses, redraws,
        /// and sends a restore request.
        /// </summary>
        private void PART_EqualizerRestoreButton_Click(object sender, RoutedEventArgs e)
        {
            if (isDataUpdating)
            {
                return;
            }

            if (DialogMessageBox.Show(Culture.CultureManager.GetString(LanguagePack, "4.0.1.2"), Culture.CultureManager.GetString(LanguagePack, "4.0.1"),
                Culture.CultureManager.GetButtonsString(LanguagePack), DialogBase.DialogBaseVisibleButtons.YesNo, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this))
                == DialogBase.DialogBaseResult.Yes)
            {
                // Child views are discarded first so none of them acts on sections while they are
                // being rewritten.
                if (parametric_equalizer_view != null)
                {
                    parametric_equalizer_view.SectionChangedCommand = null;
                    parametric_equalizer_view.Destroyer();
                    parametric_equalizer_view = null;
                }
                if (graphic_equalizer_view != null)
                {
                    graphic_equalizer_view.SectionChangedCommand = null;
                    graphic_equalizer_view.Destroyer();
                    graphic_equalizer_view = null;
                }

                // Parametric: section type 1 if the section allows it, otherwise the first allowed
                // type. Graphic: always type 1. Other equalizer types keep each section's type.
                // SetDefault and the recomputation run for every section regardless of type.
                for (int i = 0; i < Equalizer.Sections.Length; i++)
                {
                    if (Equalizer.Type == 1)
                    {
                        if (Equalizer.Sections[i].TypeMaskCollection.Contains<byte>(1))
                        {
                            Equalizer.Sections[i].Type = 1;
                        }
                        else
                        {
                            Equalizer.Sections[i].Type = Equalizer.Sections[i].TypeMaskCollection[0];
                        }
                    }
                    else if (Equalizer.Type == 2)
                    {
                        Equalizer.Sections[i].Type = 1;
                    }

                    // Synthesis comes before the per-section response, and the total response is
                    // evaluated only once every section is done, the same order used elsewhere in
                    // this class.
                    Equalizer.Sections[i].SetDefault();
                    Equalizer.Sections[i].Synthesis();
                    Equalizer.Sections[i].EvaluateFrequencyResponse();
                }
                Equalizer.EvaluateTotalFrequencyResponse();

                DrawControl();
                SetCommands();

                DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevEqualizer, Equalizer));

                if (BypassRestoreChangedCommand != null && !isDataUpdating)
                {
                    CommandRequest.CommandArgsEqualizerBypassRestore args = new CommandRequest.CommandArgsEqualizerBypassRestore()
                    {
                        MemoryRef = Equalizer.MemoryRef,
                        OutputChannelRef = Equalizer.OutputChannelRef,
                        BypassRestore = 0xFF,
                    };
                    if (BypassRestoreChangedCommand.CanExecute(null))
                    {
                        BypassRestoreChangedCommand.Execute(args);
                    }
                }//if

                if (OutputChannelLink != 0)
                {
                    OutputChannelLinkEqualizerChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevEqualizer, Equalizer));
                }

                prevEqualizer.CopyFrom(Equalizer);
            }
        }//PART_EqualizerRestoreButton_Click

        /// <summary>
        /// Enables export only if at least one other channel could receive the settings. The
        /// equalizer's own channel and disabled channels are excluded. For every channel with
        /// bridging on and a nonzero BridgeConfiguration, the channel key named by that
        /// configuration is excluded too; this bridge check runs even for the own or disabled
        /// channel.
        /// </summary>
        private void SetExportButtonLayout()
        {
            if (PART_ExportButton != null)
            {
                if (Equalizer == null || OutputChannels == null)//No available channels.
                {
                    PART_ExportButton.IsEnabled = false;
                    return;
                }

                // Example: keys 1 to 4, equalizer on 1, channel 2 disabled, channel 3 bridged with
                // configuration 4. Excluded keys are {1, 2, 4}, the count is 1 (channel 3), and
                // export is enabled.
                List<int> excludedOutputChannels = new List<int>();

                for (int i = 0; i < OutputChannels.Length; i++)
                {
                    if (OutputChannels[i].Key == Equalizer.OutputChannelRef)
                    {
                        excludedOutputChannels.Add(OutputChannels[i].Key);
                    }
                    else if (OutputChannels[i].IsEnabled == COutputChannel.OUTPUTCHANNEL_DISABLED)
                    {
                        excludedOutputChannels.Add(OutputChannels[i].Key);
                    }

                    if (OutputChannels[i].BridgeConfiguration != 0 && OutputChannels[i].Bridge == DataModels.COutputChannel.BRIDGE_ON)
                    {
                        excludedOutputChannels.Add(OutputChannels[i].BridgeConfiguration);
                    }
                }

                byte channelsCount = 0;

                for (int i = 0; i < OutputChannels.Length; i++)
                {
                    if (excludedOutputChannels.Contains(OutputChannels[i].Key) == false)
                    {
                        channelsCount += 1;
                    }
                }

                if (channelsCount > 0)
                {
                    PART_ExportButton.IsEnabled = true;
                    return;
                }

                PART_ExportButton.IsEnabled = false;
            }
        }//SetExportButtonLayout

        /// <summary>
        /// Delete resets the currently selected section to its defaults. Section keys are 1-based,
        /// hence Key - 1 as the array index.
        /// </summary>
        private void EqualizerPanel_KeyDown(object sender, KeyEventArgs e)
        {
            if (Equalizer != null && e.Key == Key.Delete)
            {
                switch (Equalizer.Type)
                {
                    case 1://Parametric equalizer
                        if (parametric_equalizer_view != null && parametric_equalizer_view.SelectedSection != null)
                        {
                            // Parametric reset restores type 1 plus default gain, frequency and Q,
                            // then re-synthesizes that section and recomputes the total response.
                            Equalizer.Sections[parametric_equalizer_view.SelectedSection.Key - 1].Type = 1;
                            Equalizer.Sections[parametric_equalizer_view.SelectedSection.Key - 1].Gain = Equalizer.Sections[parametric_equalizer_view.SelectedSection.Key - 1].DefaultGain;
                            Equalizer.Sections[parametric_equalizer_view.SelectedSection.Key - 1].Frequency = Equalizer.Sections[parametric_equalizer_view.SelectedSection.Key - 1].DefaultFrequency;
                            Equalizer.Sections[parametric_equalizer_view.SelectedSection.Key - 1].Q = Equalizer.Sections[parametric_equalizer_view.SelectedSection.Key - 1].DefaultQ;
                            Equalizer.Sections[parametric_equalizer_view.SelectedSection.Key - 1].Synthesis();
                            Equalizer.Sections[parametric_equalizer_view.SelectedSection.Key - 1].EvaluateFrequencyResponse();
                            Equalizer.EvaluateTotalFrequencyResponse();

                            // Reports only the affected section. The event and SendSections both
                            // read the old section from prevEqualizer before CopyFrom overwrites
                            // it.
                            DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevEqualizer.Sections[parametric_equalizer_view.SelectedSection.Key - 1], Equalizer.Sections[parametric_equalizer_view.SelectedSection.Key - 1]));
                            SendSections(new DataInterfaces.DataChangedEventArgs(prevEqualizer.Sections[parametric_equalizer_view.SelectedSection.Key - 1], Equalizer.Sections[parametric_equalizer_view.SelectedSection.Key - 1]));
                            prevEqualizer.Sections[parametric_equalizer_view.SelectedSection.Key - 1].CopyFrom(Equalizer.Sections[parametric_equalizer_view.SelectedSection.Key - 1]);
                        }
                        break;
                    case 2://Graphic equalizer.
                        if (graphic_equalizer_view != null && graphic_equalizer_view.SelectedSection != null)
                        {
                            // Graphic reset touches only gain, because graphic sections keep
                            // default frequency, Q and type 1.
                            Equalizer.Sections[graphic_equalizer_view.SelectedSection.Key - 1].Gain = Equalizer.Sections[graphic_equalizer_view.SelectedSection.Key - 1].DefaultGain;
                            Equalizer.Sections[graphic_equalizer_view.SelectedSection.Key - 1].Synthesis();
                            Equalizer.Sections[graphic_equalizer_view.SelectedSection.Key - 1].EvaluateFrequencyResponse();
                            Equalizer.EvaluateTotalFrequencyResponse();

                            DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevEqualizer.Sections[graphic_equalizer_view.SelectedSection.Key - 1], Equalizer.Sections[graphic_equalizer_view.SelectedSection.Key - 1]));
                            SendSections(new DataInterfaces.DataChangedEventArgs(prevEqualizer.Sections[graphic_equalizer_view.SelectedSection.Key - 1], Equalizer.Sections[graphic_equalizer_view.SelectedSection.Key - 1]));
                            prevEqualizer.Sections[graphic_equalizer_view.SelectedSection.Key - 1].CopyFrom(Equalizer.Sections[graphic_equalizer_view.SelectedSection.Key - 1]);
                        }
                        break;
                    default://No selected section.
                        break;
                }

            }//if
        }//EqualizerPanel_KeyDown

        /// <summary>
        /// Sends the whole section array through SectionChangedCommand. The link event gets the
        /// caller's old/new pair, which may describe a single section.
        /// </summary>
        private void SendSections(DataInterfaces.DataChangedEventArgs linkArgs)
        {
            if (SectionChangedCommand != null && SectionChangedCommand.CanExecute(null))
            {
                SectionChangedCommand.Execute(new CommandRequest.CommandArgsEqualizerSection()
                {
                    MemoryRef = Equalizer.MemoryRef,
                    OutputChannelRef = Equalizer.OutputChannelRef,
                    Sections = Equalizer.Sections
                });
            }

            if (OutputChannelLink != 0)
            {
                OutputChannelLinkEqualizerChanged?.Invoke(this, linkArgs);
            }
        }//SendSections

        /// <summary>
        ///     Draw control content.
        /// </summary>
        private void DrawControl()
        {
            SetExportButtonLayout();

            if (PART_ContentGrid != null)
            {
                // Clearing the grid and calling Destroyer drops the previous child view. A later
                // SetCommands is then needed to give the new one its command.
                PART_ContentGrid.Children.Clear();
                Destroyer();

                // A null Equalizer disables the type selector, bypass, restore and content. Export
                // has already been disabled by SetExportButtonLayout.
                if (Equalizer == null)
                {
                    PART_ContentGrid.IsEnabled = false;
                    PART_EqualizerType.IsEnabled = false;
                    PART_EqualizerBypassToggleButton.IsEnabled = false;
                    PART_EqualizerRestoreButton.IsEnabled = false;
                    return;
                }

                switch (Equalizer.Type)
                {
                    // Reserved type: everything is disabled and only a localized notice is shown.
                    // SetStrings keeps that notice's text up to date through
                    // reservedStringTextBlock.
                    case 0xFF://Reserved type.
                        PART_ContentGrid.IsEnabled = false;
                        PART_EqualizerType.IsEnabled = false;
                        PART_EqualizerBypassToggleButton.IsEnabled = false;
                        PART_EqualizerRestoreButton.IsEnabled = false;
                        PART_ExportButton.IsEnabled = false;

                        reservedStringTextBlock = new TextBlock
                        {
                            Margin = new Thickness(0),
                            Text = Culture.CultureManager.GetString(LanguagePack, "4.2.9"),
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            FontFamily = FontFamily,
                            FontSize = FontSize,
                            TextWrapping = TextWrapping.NoWrap,
                            TextTrimming = TextTrimming.CharacterEllipsis,
                            Foreground = (Brush)FindResource("Qualenia.LightGray.Foreground"),
                        };

                        PART_ContentGrid.Children.Add(reservedStringTextBlock);
                        break;
                    // None type: the controls stay usable so another type can be picked, but the
                    // content is just an empty panel.
                    case 0:// None type.
                        PART_ContentGrid.IsEnabled = true;
                        PART_EqualizerType.IsEnabled = true;
                        PART_EqualizerBypassToggleButton.IsEnabled = true;
                        PART_EqualizerRestoreButton.IsEnabled = true;

                        EmptyPanel emptyPanel = new EmptyPanel
                        {
                            Style = (Style)FindResource("Qualenia.EmptyPanelStyle")
                        };

                        PART_ContentGrid.Children.Add(emptyPanel);
                        break;
                    case 1://Parametric equalizer
                        PART_ContentGrid.IsEnabled = true;
                        PART_EqualizerType.IsEnabled = true;
                        PART_EqualizerBypassToggleButton.IsEnabled = true;
                        PART_EqualizerRestoreButton.IsEnabled = true;

                        // A new parametric view is built around the same Equalizer instance, so
                        // its edits change this panel's data directly.
                        parametric_equalizer_view = new ParametricEqualizerView
                        {
                            Equalizer = Equalizer,
                            GainTitle = "G [dB]",
                            FrequencyTitle = "f [Hz]",
                            Foreground = Foreground,
                            QTitle = "Q",
                            Style = (Style)FindResource("Qualenia.ParametricEqualizerViewStyle"),
                        };
                        parametric_equalizer_view.CurrentSectionChanged += ParametricEqualizerView_CurrentSectionChanged;

                        // Child edits are forwarded unchanged as this panel's DataChanged.
                        // prevEqualizer is then resynced, and link listeners are notified when
                        // linked.
                        parametric_equalizer_view.DataChanged += (ls, le) =>
                        {
                            if (isDataUpdating)
                            {
                                return;
                            }

                            DataChanged?.Invoke(this, le);
                            prevEqualizer.CopyFrom(Equalizer);

                            if (OutputChannelLink != 0)
                            {
                                OutputChannelLinkEqualizerChanged?.Invoke(this, le);
                            }
                        };

                        PART_ContentGrid.Children.Add(parametric_equalizer_view);
                        break;
                    case 2://Graphic equalizer.
                        PART_ContentGrid.IsEnabled = true;
                        PART_EqualizerType.IsEnabled = true;
                        PART_EqualizerBypassToggleButton.IsEnabled = true;
                        PART_EqualizerRestoreButton.IsEnabled = true;

                        // Graphic counterpart of the parametric case. The view is built on the
                        // same shared equalizer, with edits forwarded the same way.
                        graphic_equalizer_view = new GraphicEqualizerView
                        {
                            Equalizer = Equalizer,
                            Foreground = Foreground,
                            Style = (Style)FindResource("Qualenia.GraphicEqualizerViewStyle"),
                        };
                        graphic_equalizer_view.CurrentSectionChanged += GraphicEqualizerView_CurrentSectionChanged;

                        graphic_equalizer_view.DataChanged += (ls, le) =>
                        {
                            if (isDataUpdating)
                            {
                                return;
                            }

                            DataChanged?.Invoke(this, le);
                            prevEqualizer.CopyFrom(Equalizer);

                            if (OutputChannelLink != 0)
                            {
                                OutputChannelLinkEqualizerChanged?.Invoke(this, le);
                            }
                        };

                        PART_ContentGrid.Children.Add(graphic_equalizer_view);
                        break;
                    // Unknown types enable the controls but show no content.
                    default:
                        PART_ContentGrid.IsEnabled = true;
                        PART_EqualizerType.IsEnabled = true;
                        PART_EqualizerBypassToggleButton.IsEnabled = true;
                        PART_EqualizerRestoreButton.IsEnabled = true;
                        break;
                }//switch
            }//if
        }//DrawControl

        /// <summary>
        /// Re-raised with this panel as sender, so listeners need not know which child view is
        /// active.
        /// </summary>
        private void ParametricEqualizerView_CurrentSectionChanged(object sender, EventArgs e)
        {
            CurrentSectionChanged?.Invoke(this, new EventArgs());
        }//ParametricEqualizerView_CurrentSectionChanged

        private void GraphicEqualizerView_CurrentSectionChanged(object sender, EventArgs e)
        {
            CurrentSectionChanged?.Invoke(this, new EventArgs());
        }//GraphicEqualizerView_CurrentSectionChanged

        /// <summary>
        /// Passes SectionChangedCommand to the child view matching the current type. With no
        /// equalizer or a non-editor type it does nothing.
        /// </summary>
        private void SetCommands()
        {
            if (Equalizer == null)
            {
                return;
            }

            switch (Equalizer.Type)
            {
                case 1://Parametric equalizer
                    if (parametric_equalizer_view != null)
                    {
                        parametric_equalizer_view.SectionChangedCommand = SectionChangedCommand;
                    }
                    break;
                case 2://Graphic equalizer.
                    if (graphic_equalizer_view != null)
                    {
                        graphic_equalizer_view.SectionChangedCommand = SectionChangedCommand;
                    }
                    break;
                default:
                    //Nothing to do.
                    break;
            }//switch
        }//SetCommands

        /// <summary>
        ///     Check whether sections need change or not for Graphic Equalizer.
        /// </summary>
        private bool NeedSectionsChange4GraphicEqualizer()
        {
            for (int i = 0; i < Equalizer.Sections.Length; i++)
            {
                if (Equalizer.Sections[i].Frequency != Equalizer.Sections[i].DefaultFrequency)
                {
                    return true;
                }
                if (Equalizer.Sections[i].Q != Equalizer.Sections[i].DefaultQ)
                {
                    return true;
                }
                if (Equalizer.Sections[i].Type != 1)
                {
                    return true;
                }
            }//for

            return false;
        }//NeedSectionsChange4GraphicEqualizer

        /// <summary>
        /// Forces each section to default frequency, default Q and type 1. Gain is reset only when
        /// Q was off its default. Each changed section is re-synthesized and reported individually,
        /// with prevEqualizer synced per section; the total response is recomputed once, and only
        /// if anything changed.
        /// </summary>
        private void ParseSections4GraphicEqualizer()
        {
            bool changedFlag;
            bool hasChangedFlag = false;
            for (int i = 0; i < Equalizer.Sections.Length; i++)
            {
                changedFlag = false;
                if (Equalizer.Sections[i].Frequency != Equalizer.Sections[i].DefaultFrequency)
                {
                    Equalizer.Sections[i].Frequency = Equalizer.Sections[i].DefaultFrequency;
                    changedFlag = true;
                    hasChangedFlag = true;
                }
                if (Equalizer.Sections[i].Q != Equalizer.Sections[i].DefaultQ)
                {
                    Equalizer.Sections[i].Q = Equalizer.Sections[i].DefaultQ;
                    Equalizer.Sections[i].Gain = Equalizer.Sections[i].DefaultGain;
                    changedFlag = true;
                    hasChangedFlag = true;
                }
                if (Equalizer.Sections[i].Type != 1)
                {
                    Equalizer.Sections[i].Type = 1;
                    changedFlag = true;
                    hasChangedFlag = true;
                }

                if (changedFlag)
                {
                    Equalizer.Sections[i].Synthesis();
                    Equalizer.Sections[i].EvaluateFrequencyResponse();
                    DataChanged?.Invoke(this, new DataInterfaces.DataChangedEventArgs(prevEqualizer.Sections[i], Equalizer.Sections[i]));
                    prevEqualizer.Sections[i].CopyFrom(Equalizer.Sections[i]);
                }
            }//for

            if (hasChangedFlag)
            {
                Equalizer.EvaluateTotalFrequencyResponse();
            }
        }//ParseSections4GraphicEqualizer

        /// <summary>
        /// Recomputes only the export button state, without rebuilding the child view.
        /// </summary>
        public void Refresh()
        {
            SetExportButtonLayout();
        }//Refresh

        /// <summary>
        /// Tears down whichever child views exist and clears their commands. DrawControl calls it
        /// before building a new view.
        /// </summary>
        public void Destroyer()
        {
            if (parametric_equalizer_view != null)
            {
                parametric_equalizer_view.Destroyer();                      //Parametric equalizer.
                parametric_equalizer_view.CurrentSectionChanged -= ParametricEqualizerView_CurrentSectionChanged;
                parametric_equalizer_view.SectionChangedCommand = null;     //Parametric equalizer.
                parametric_equalizer_view = null;
            }
            if (graphic_equalizer_view != null)
            {
                graphic_equalizer_view.Destroyer();                         //Graphic equalizer.    
                graphic_equalizer_view.SectionChangedCommand = null;        //Graphic equalizer.
                graphic_equalizer_view = null;
            }
        }//Destroyer
        #endregion
    }//EqualizerPanel

}//Controls
