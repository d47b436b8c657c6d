/*
 * Shows the output-channel tiles of a sound system in one of two templates and keeps the selected
 * tile in step with OutputPanel selections. In design mode, the tiles are ranked by loudspeaker
 * type and spread over ten WrapPanel areas by their Docking, around a vehicle view whose listener
 * position is stored per memory and zone. In the other mode, they are stacked in a single list.
 * Each template application, and each change to Items once the template is in place, empties every
 * area and rebuilds the layout from Items, then sets the title and tooltips from the language
 * pack. A click on a tile marks it selected and raises a static event with its channel number,
 * while selections raised by OutputPanel are applied back to the tiles through the dispatcher.
 */
using Culture;
using Extensions;
using Help;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Linq;
using System.Windows.Threading;
//#####################################################################################################################
namespace Controls
{
    public class SoundSystemPanel : Control, Culture.ILanguage
    {
        public const double PANEL_WIDTH = 432.0; //Largeur du panneau en pixels sans le cadre et sans le shadow
        public const double PANEL_HEIGHT = 312.0; //Hauteur du panneau en pixels sans le cadre et sans le shadow

        public static readonly DependencyProperty TitleProperty;
        public static readonly DependencyProperty IsDesignModeEnabledProperty;
        public static readonly DependencyProperty VehicleModelProperty;
        public static readonly DependencyProperty ListenerPositionXProperty;
        public static readonly DependencyProperty ListenerPositionYProperty;
        public static readonly DependencyProperty ItemsProperty;

        /// <summary>
        /// Has a private setter: only SetStrings writes it, choosing the text by mode.
        /// </summary>
        public string Title { get => (string)GetValue(TitleProperty); private set => SetValue(TitleProperty, value); }
        public bool IsDesignModeEnabled { get => (bool)GetValue(IsDesignModeEnabledProperty); set => SetValue(IsDesignModeEnabledProperty, value); }
        public int VehicleModel { get => (int)GetValue(VehicleModelProperty); set => SetValue(VehicleModelProperty, value); }
        /// <summary>
        /// In design mode this is bound two-way to the vehicle's listener position; list mode sets
        /// no binding.
        /// </summary>
        public double ListenerPositionX { get => (double)GetValue(ListenerPositionXProperty); set => SetValue(ListenerPositionXProperty, value); }
        public double ListenerPositionY { get => (double)GetValue(ListenerPositionYProperty); set => SetValue(ListenerPositionYProperty, value); }
        /// <summary>
        /// Created once in the constructor and not replaced here. Callers add or remove tiles in
        /// it, and the layout follows through the change handler.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<SoundSystemElement> Items { get => (System.Collections.ObjectModel.ObservableCollection<SoundSystemElement>)GetValue(ItemsProperty); private set => SetValue(ItemsProperty, value); }

        /// <summary>
        /// Changes to memory and to zone both reload the vehicle's listener position from Memories.
        /// The cast relies on the callback being registered only on this type.
        /// </summary>
        private static void OnCurrentMemoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = d as SoundSystemPanel;
            me.Refresh_SoundSystemVehicle_ListenerPosition();
        }


        private static void OnCurrentZoneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = d as SoundSystemPanel;
            me.Refresh_SoundSystemVehicle_ListenerPosition();
        }

        /// <summary>
        /// Gets or sets the language pack : contient les traductions à utiliser pour les labels du control
        /// </summary>
        private ILanguagePack languagePack;
        public ILanguagePack LanguagePack { get => languagePack; set { languagePack = value; SetStrings(); } }

        public static readonly DependencyProperty MemoriesProperty;
        /// <summary>
        /// Holds one entry per memory. CurrentMemory picks an entry with 1-based numbering, and
        /// each entry's MemoryZoneListeningPoint array holds one stored listening point per zone.
        /// </summary>
        public DataModels.CMemory[] Memories { get => (DataModels.CMemory[])GetValue(MemoriesProperty); set => SetValue(MemoriesProperty, value); }

        public static readonly DependencyProperty CurrentMemoryProperty;
        /// <summary>
        /// A 1-based memory number. The default 0 means no memory, and every lookup below skips it.
        /// </summary>
        public byte CurrentMemory { get => (byte)GetValue(CurrentMemoryProperty); set { SetValue(CurrentMemoryProperty, value); } }

        public static readonly DependencyProperty CurrentZoneProperty;
        /// <summary>
        /// A 1-based zone number within the current memory. A value of 0, or one past the
        /// MemoryZoneListeningPoint length, means no zone.
        /// </summary>
        public byte CurrentZone { get => (byte)GetValue(CurrentZoneProperty); set { SetValue(CurrentZoneProperty, value); } }

        /// <summary>
        /// Passed unchanged to HelpClicked when the help button is pressed.
        /// </summary>
        public HelpId HelpId { get; set; }
        private Grid PART_SoundSystemLayout;
        private StackPanel PART_SoundSystemList;
        private WrapPanel PART_TopLeft;
        private WrapPanel PART_TopCenter;
        private WrapPanel PART_TopRight;
        private WrapPanel PART_LeftUpper;
        private WrapPanel PART_RightUpper;
        private WrapPanel PART_LeftLower;
        private WrapPanel PART_RightLower;
        private WrapPanel PART_BottomLeft;
        private WrapPanel PART_BottomCenter;
        private WrapPanel PART_BottomRight;
        private SoundSystemVehicle PART_Vehicle;
        private ToggleButton PART_LinkToggleButton;
        private Button PART_ModeButton;
        private Button PART_HelpButton;
        private TextBlock PART_Title;

        /// <summary>
        /// True only while OnSelectedElementChanged raises the static selection event, so an
        /// OutputPanel selection that arrives synchronously during that call is not applied back
        /// here.
        /// </summary>
        private bool isSenderSoundSystemPanel;


        static SoundSystemPanel()
        {
            SoundSystemPanel.TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(SoundSystemPanel), new FrameworkPropertyMetadata(string.Empty));
            SoundSystemPanel.IsDesignModeEnabledProperty = DependencyProperty.Register("IsDesignModeEnabled", typeof(bool), typeof(SoundSystemPanel), new FrameworkPropertyMetadata());
            SoundSystemPanel.VehicleModelProperty = DependencyProperty.Register("VehicleModel", typeof(int), typeof(SoundSystemPanel), new FrameworkPropertyMetadata(0));
            SoundSystemPanel.ListenerPositionXProperty = DependencyProperty.Register("ListenerPositionX", typeof(double), typeof(SoundSystemPanel), new FrameworkPropertyMetadata());
            SoundSystemPanel.ListenerPositionYProperty = DependencyProperty.Register("ListenerPositionY", typeof(double), typeof(SoundSystemPanel), new FrameworkPropertyMetadata());
            SoundSystemPanel.ItemsProperty = DependencyProperty.Register("Items", typeof(System.Collections.ObjectModel.ObservableCollection<SoundSystemElement>), typeof(SoundSystemPanel));
            SoundSystemPanel.MemoriesProperty = DependencyProperty.Register("Memories", typeof(DataModels.CMemory[]), typeof(SoundSystemPanel), new FrameworkPropertyMetadata());
            SoundSystemPanel.CurrentMemoryProperty = DependencyProperty.Register("CurrentMemory", typeof(byte), typeof(SoundSystemPanel), new FrameworkPropertyMetadata(OnCurrentMemoryChanged));
            SoundSystemPanel.CurrentZoneProperty = DependencyProperty.Register("CurrentZone", typeof(byte), typeof(SoundSystemPanel), new FrameworkPropertyMetadata(OnCurrentZoneChanged));
            SoundSystemPanel.SoundSystemPanelSelectedOutputChannelChanged = null;

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SoundSystemPanel), new FrameworkPropertyMetadata(typeof(SoundSystemPanel)));
        }

        /// <summary>
        /// Pairs of channel number and loudspeaker type priority. They are rebuilt on each design
        /// layout and sorted by priority to set the order in which tiles are added.
        /// </summary>
        private List<KeyValuePair<byte, byte>> loudspeakersTypePriorityOrder = new List<KeyValuePair<byte, byte>>();
        public SoundSystemPanel() : base()
        {
            // The handler is attached before any tile is added, so every later addition reaches
            // Items_CollectionChanged.
            Items = new System.Collections.ObjectModel.ObservableCollection<SoundSystemElement>();
            Items.CollectionChanged += Items_CollectionChanged;

        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Makes bindings in the template resolve against the panel itself.
            DataContext = this;

            // The buttons and title are found first, so that SetStrings, called at the end of
            // SetupLayout, can put tooltips on them.
            SetupPanelLayout();
            SetupLayout();
            // Both events are static, so a selection in any OutputPanel and a listener move on any
            // SoundSystemVehicle reach this panel. The template is applied again on each design
            // mode switch, so the handlers are first removed and stay subscribed once.
            OutputPanel.OutputPanelSelectedOutputChannelChanged -= OutputPanel_SelectedOutputChannelChanged;
            OutputPanel.OutputPanelSelectedOutputChannelChanged += OutputPanel_SelectedOutputChannelChanged;
            SoundSystemVehicle.ListenerPositionChanged -= SoundSystemVehicle_ListenerPositionChanged;
            SoundSystemVehicle.ListenerPositionChanged += new SoundSystemVehicle.SelectedListenerPositionEventHandler(SoundSystemVehicle_ListenerPositionChanged);
        }

        private void SetupPanelLayout()
        {
            //Récupération des composants au nom défini
            PART_ModeButton = Template.FindName("PART_ModeButton", this) as Button;
            // Each template application creates a new button, so the Click handler is attached to
            // the new instance.
            if (PART_ModeButton != null)
                PART_ModeButton.Click += PART_ModeButton_Click;

            PART_HelpButton = Template.FindName("PART_HelpButton", this) as Button;
            if (PART_HelpButton != null)
            {
                // Lets the help tooltip show even when the button is disabled.
                ToolTipService.SetShowOnDisabled(PART_HelpButton, true);
                // Passes the button as sender, together with this panel's HelpId, to HelpClicked.
                PART_HelpButton.Click += (ls, le) => HelpClicked?.Invoke(ls, HelpId);
            }

            PART_Title = Template.FindName("PART_Title", this) as TextBlock;
        }


        /// <summary>
        /// Undoes the MouseLeftButtonDown subscriptions that SetupLayout makes, so a rebuild leaves
        /// each tile with a single handler.
        /// </summary>
        private void DetachAllItems()
        {
            foreach (var item in Items)
            {
                item.MouseLeftButtonDown -= OnSelectedElementChanged;
            }
        }

        private void SetupLayout()
        {
            //Release all pointers

            DetachAllItems();
            loudspeakersTypePriorityOrder.Clear();


            // A tile can have only one parent, so every area and the list are emptied before tiles
            // are added again. The fields are then nulled and looked up again in the current
            // template.
            PART_LeftUpper?.Children.Clear();
            PART_LeftUpper = null;

            PART_LeftLower?.Children.Clear();
            PART_LeftLower = null;

            PART_RightUpper?.Children.Clear();
            PART_RightUpper = null;

            PART_RightLower?.Children.Clear();
            PART_RightLower = null;

            PART_TopCenter?.Children.Clear();
            PART_TopCenter = null;

            PART_TopLeft?.Children.Clear();
            PART_TopLeft = null;

            PART_TopRight?.Children.Clear();
            PART_TopRight = null;

            PART_BottomCenter?.Children.Clear();
            PART_BottomCenter = null;

            PART_BottomLeft?.Children.Clear();
            PART_BottomLeft = null;

            PART_BottomRight?.Children.Clear();
            PART_BottomRight = null;

            PART_SoundSystemList?.Children.Clear();
            PART_SoundSystemList = null;

            //Recherche du layout du configurateur en fonction du template pris en compte (design ou standard)
            if (IsDesignModeEnabled)
            {
                // In the design template, all ten areas and the vehicle are looked up by name
                // inside the layout grid, which must exist in this template.
                PART_SoundSystemLayout = Template.FindName("PART_SoundSystemLayout", this) as Grid;
                PART_TopLeft = PART_SoundSystemLayout.FindName("PART_TopLeft") as WrapPanel;
                PART_TopCenter = PART_SoundSystemLayout.FindName("PART_TopCenter") as WrapPanel;
                PART_TopRight = PART_SoundSystemLayout.FindName("PART_TopRight") as WrapPanel;
                PART_LeftUpper = PART_SoundSystemLayout.FindName("PART_LeftUpper") as WrapPanel;
                PART_RightUpper = PART_SoundSystemLayout.FindName("PART_RightUpper") as WrapPanel;
                PART_LeftLower = PART_SoundSystemLayout.FindName("PART_LeftLower") as WrapPanel;
                PART_RightLower = PART_SoundSystemLayout.FindName("PART_RightLower") as WrapPanel;
                PART_BottomLeft = PART_SoundSystemLayout.FindName("PART_BottomLeft") as WrapPanel;
                PART_BottomCenter = PART_SoundSystemLayout.FindName("PART_BottomCenter") as WrapPanel;
                PART_BottomRight = PART_SoundSystemLayout.FindName("PART_BottomRight") as WrapPanel;
                PART_Vehicle = PART_SoundSystemLayout.FindName("PART_Vehicle") as SoundSystemVehicle;
                // The stored listening point can only be shown once the vehicle exists, so it is
                // pushed again when the vehicle raises Loaded.
                if (PART_Vehicle != null) PART_Vehicle.Loaded += PART_Vehicle_Loaded;

                // The binding is two-way, so a position set on either side is copied to the other.
                var bindingPxLp = new System.Windows.Data.Binding() { Source = PART_Vehicle, Path = new PropertyPath("ListenerPositionX"), Mode = BindingMode.TwoWay };
                SetBinding(SoundSystemPanel.ListenerPositionXProperty, bindingPxLp);

                var bindingPyLp = new System.Windows.Data.Binding() { Source = PART_Vehicle, Path = new PropertyPath("ListenerPositionY"), Mode = BindingMode.TwoWay };
                SetBinding(SoundSystemPanel.ListenerPositionYProperty, bindingPyLp);


                // Each tile's Number must parse as a byte, or Convert.ToByte throws.
                for (int i = 0; i < Items.Count; i++)
                {
                    loudspeakersTypePriorityOrder.Add(new KeyValuePair<byte, byte>(Convert.ToByte(Items[i].Number), COutputChannelExtension.GetOutputLoudspeakerTypePriorityOrder(Items[i].Pattern)));
                }


                // Sorts by ascending priority. For example, pairs (1,3), (2,1) and (3,2) sort to
                // channels 2, 3, 1, and the tiles are added to their areas in that order, so
                // within an area lower priority values come first.
                loudspeakersTypePriorityOrder.Sort((x, y) => x.Value.CompareTo(y.Value));
                //Affectation des SoundSystemElement à leur PART dans le layout des feux de positions
                for (int i = 0; i < Items.Count; i++)
                {
                    // Finds the first tile whose Number converts to the i-th channel in the sorted
                    // order.
                    SoundSystemElement item = Items.First(o => Convert.ToByte(o.Number) == loudspeakersTypePriorityOrder[i].Key);
                    //Mise en mode dessin
                    item.IsDesignModeEnabled = true;
                    //Récupération du pointeur sur la méthode qui change la sélection dans le panel en fonction de l'item sélectionné
                    item.MouseLeftButtonDown += OnSelectedElementChanged;
                    //Placement de l'item dans le layout en fonction de son Docking
                    switch (item.Docking)
                    {
                        // A tile whose Docking matches none of these cases, such as Unknown, stays
                        // subscribed and in design mode but is placed in no area.
                        case OutputChannelMapping.LeftUpper:
                            PART_LeftUpper.Children.Add(item);
                            break;
                        case OutputChannelMapping.LeftLower:
                            PART_LeftLower.Children.Add(item);
                            break;
                        case OutputChannelMapping.RightUpper:
                            PART_RightUpper.Children.Add(item);
                            break;
                        case OutputChannelMapping.RightLower:
                            PART_RightLower.Children.Add(item);
                            break;
                        case OutputChannelMapping.TopCenter:
                            PART_TopCenter.Children.Add(item);
                            break;
                        case OutputChannelMapping.TopLeft:
                            PART_TopLeft.Children.Add(item);
                            break;
                        case OutputChannelMapping.TopRight:
                            PART_TopRight.Children.Add(item);
                            break;
                        case OutputChannelMapping.BottomCenter:
                            PART_BottomCenter.Children.Add(item);
                            break;
                        case OutputChannelMapping.BottomLeft:
                            PART_BottomLeft.Children.Add(item);
                            break;
                        case OutputChannelMapping.BottomRight:
                            PART_BottomRight.Children.Add(item);
                            break;
                    }
                }
            }

            else
            {
                // In the list template, tiles are stacked in Items order with no ranking. The
                // StackPanel must exist in this template.
                PART_SoundSystemList = Template.FindName("PART_SoundSystemList", this) as StackPanel;
                foreach (SoundSystemElement item in Items)
                {
                    //Mise en mode configurateur
                    item.IsDesignModeEnabled = false;
                    //Récupération du pointeur sur la méthode qui change la sélection dans le panel en fonction de l'item sélectionné
                    item.MouseLeftButtonDown += OnSelectedElementChanged;
                    PART_SoundSystemList.Children.Add(item);
                }
            }

            // Runs after the rebuild, so the title and tooltips match the mode just laid out.
            SetStrings();
        }

        private void PART_Vehicle_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh_SoundSystemVehicle_ListenerPosition();
        }

        /// <summary>
        /// Because the event is static, a move on any vehicle arrives here. The new position is
        /// stored in the slot for the current memory and zone: for example, CurrentMemory 2 and
        /// CurrentZone 1 write Memories[1].MemoryZoneListeningPoint[0]. A zero or out-of-range
        /// number stores nothing.
        /// </summary>
        private void SoundSystemVehicle_ListenerPositionChanged(object sender, uint e)
        {
            if (PART_Vehicle != null && Memories != null && CurrentMemory > 0 && CurrentMemory <= Memories.Length && CurrentZone > 0 && CurrentZone <= Memories[CurrentMemory - 1].MemoryZoneListeningPoint.Length)
                Memories[CurrentMemory - 1].MemoryZoneListeningPoint[CurrentZone - 1] = e;
        }

        /// <summary>
        /// Uses the same 1-based guards as the store above, in the reverse direction: it reads the
        /// slot, assigns it to the vehicle and redraws the vehicle.
        /// </summary>
        private void Refresh_SoundSystemVehicle_ListenerPosition()
        {
            if (PART_Vehicle != null)
            {
                if (Memories != null && CurrentMemory > 0 && CurrentMemory <= Memories.Length)
                {
                    if (CurrentZone > 0 && CurrentZone <= Memories[CurrentMemory - 1].MemoryZoneListeningPoint.Length)
                    {
                        PART_Vehicle.ListenerPosition = Memories[CurrentMemory - 1].MemoryZoneListeningPoint[CurrentZone - 1];
                        PART_Vehicle.Refresh();
                    }
                }
            }
        }

        private void PART_ModeButton_Click(object sender, RoutedEventArgs e)
        {
            // Only flips the flag. The title and tooltips follow the next time SetupLayout runs.
            IsDesignModeEnabled = !IsDesignModeEnabled;
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Before the template is applied there are no areas to lay the tiles out in, and
            // OnApplyTemplate lays them out then.
            if (VisualChildrenCount == 0)
                return;
            SetupLayout();
        }

        private void OnSelectedElementChanged(object sender, EventArgs e)
        {
            isSenderSoundSystemPanel = true;
            if (Items != null)
            {
                foreach (SoundSystemElement item in Items)
                {
                    if (item == sender as SoundSystemElement)
                    {
                        item.IsSelected = true;
                        // Substring(0) returns the whole Number, which is converted to the channel
                        // index sent in the event.
                        var index = Convert.ToByte(item.Number.Substring(0));
                        // Raised from inside the loop, before the tiles after the clicked one are
                        // cleared.
                        SoundSystemPanelSelectedOutputChannelChanged?.Invoke(this, new SelectedOutputChannelEventArgs(index));
                    }
                    else item.IsSelected = false;
                }
            }

            isSenderSoundSystemPanel = false;
        }
        private void OutputPanel_SelectedOutputChannelChanged(object sender, SelectedOutputChannelEventArgs e)
        {
            if (isSenderSoundSystemPanel == false)
            {
                // Deferred at Background priority, so the tiles update after pending dispatcher
                // work. The flag is read when the event arrives, not when the update runs.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (Items != null)
                    {
                        // Index 0 selects nothing and leaves the current selection as it is.
                        if (e.SelectedOutputChannelIndex > 0)
                        {
                            foreach (SoundSystemElement item in Items)
                            {
                                // Matches by text, so index 3 selects only a tile numbered "3",
                                // not one numbered "03".
                                if (item.Number == e.SelectedOutputChannelIndex.ToString())
                                {
                                    item.IsSelected = true;
                                    item.Focus();
                                }
                                else item.IsSelected = false;
                            }
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Builds a tile's crossover label from a glyph and rounded frequencies. For example, Type
        /// 3 with 80.4 and 2500.0 Hz gives the Type 3 glyph followed by " 80 : 2500 Hz". Math.Round
        /// rounds halves to even, so 2.5 gives 2. A null crossover or an unknown Type returns an
        /// empty string.
        /// </summary>
        public static string GetItemCrossoverInfo(DataModels.CCrossover crossover)
        {
            var separator = string.Empty;
            if (crossover != null)
            {
                switch (crossover.Type)
                {
                    case 0: separator = "\xE900"; break;
                    case 1: separator = "\xE901 " + Math.Round(crossover.HighPassFrequency).ToString() + " Hz"; break;
                    case 2: separator = "\xE902 " + Math.Round(crossover.LowPassFrequency).ToString() + " Hz"; break;
                    case 3: separator = "\xE903 " + Math.Round(crossover.HighPassFrequency).ToString() + " : " + Math.Round(crossover.LowPassFrequency).ToString() + " Hz"; break;
                    default: break;
                }
            }
            return (separator);
        }

        public delegate void SelectedOutputChannelEventHandler(object sender, SelectedOutputChannelEventArgs e);
        /// <summary>
        /// Static, so every subscriber hears selections from every panel, and the event keeps its
        /// subscribers reachable until they unsubscribe.
        /// </summary>
        public static event SelectedOutputChannelEventHandler SoundSystemPanelSelectedOutputChannelChanged;
        public event HelpRequestEventHandler HelpClicked;
        //--------------------------------------------------------------------------------------------------------------
        //Méthodes----------------------------------------------------------------------------------------------------
        private void SetStrings()
        {
            // Without a pack, the title keeps its previous value and the tooltips are left
            // untouched.
            if (LanguagePack == null) return;
            if (IsDesignModeEnabled)
            {
                // The title key differs by mode, so the header reads differently in the design and
                // list layouts.
                Title = CultureManager.GetString(LanguagePack, "15.1");
            }
            else
            {
                Title = CultureManager.GetString(LanguagePack, "15.2");
            }
            SetToolTips();
        }

        private void SetToolTips()
        {
            if (PART_LinkToggleButton != null)
            {
                PART_LinkToggleButton.ToolTip = CultureManager.GetString(LanguagePack, "100.48");
            }
            if (PART_ModeButton != null)
            {
                // The mode button's tooltip uses a different key in each mode.
                if (IsDesignModeEnabled == true)
                {
                    PART_ModeButton.ToolTip = CultureManager.GetString(LanguagePack, "100.47");
                }
                else
                {
                    PART_ModeButton.ToolTip = CultureManager.GetString(LanguagePack, "100.46");
                }
            }
            if (PART_HelpButton != null)
            {
                PART_HelpButton.ToolTip = CultureManager.GetString(LanguagePack, "100.12");
            }
        }
    }
}
