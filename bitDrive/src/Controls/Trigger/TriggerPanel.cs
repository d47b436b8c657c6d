/*
 * A WPF control for viewing and editing a device's triggers. A column of radio buttons, one per
 * trigger slot, chooses which trigger is shown. A two-column grid beside it holds that trigger's
 * enable switch, action, action parameter and release time. Setting Triggers clones each non-null
 * entry into a private working copy and redraws, and every edit from the drawn controls lands only
 * in that copy. The offered actions and parameters come from the Sources, Memories, Features,
 * Device and UserTuning properties when the lists are built. ApplyChanges matches copy entries to
 * the bound triggers by key, raises DataChanged for each difference, writes it back and executes
 * the data and enable relay commands.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using CommandRequest;
using Culture;
using DataModels;
using DataInterfaces;

namespace Controls.Trigger
{
    /// <summary>
    ///     Trigger Panel Control
    /// </summary>
    internal class TriggerPanel : System.Windows.Controls.Control, ILanguage, INotifyDataChanged
    {
        #region Properties

        // Triggers property
        public static readonly DependencyProperty TriggersProperty =
            DependencyProperty.Register("Triggers", typeof(CTrigger[]), typeof(TriggerPanel), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnTriggerChanged)));
        /// <summary>
        /// Working copy of the bound triggers, rebuilt by OnTriggerChanged. Every UI handler edits
        /// this array, and only ApplyChanges pushes differences back into Triggerss. It always has
        /// the bound array's length, so a control's zero-based Tag indexes the same slot in both
        /// arrays.
        /// </summary>
        private CTrigger[] triggersCopy;
        /// <summary>
        /// CLR wrapper for TriggersProperty. Assigning a new array runs OnTriggerChanged and
        /// redraws. Writing into elements of the returned array, as ApplyChanges does, calls no
        /// setter and leaves the working copy as it is.
        /// </summary>
        public CTrigger[] Triggerss
        {
            get
            {
                return (CTrigger[])GetValue(TriggersProperty);
            }

            set
            {
                // Goes through SetValue, so the property system runs OnTriggerChanged. Assigning
                // the same array reference again is not a change and does not rebuild the copy.
                SetValue(TriggersProperty, value);
            }
        }

        /// <summary>
        ///     Triggers change callback [private static member function].
        /// </summary>
        private static void OnTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on TriggerPanel, so the cast yields the control
            // whose property changed.
            TriggerPanel thisControl = d as TriggerPanel;
            // A null array clears the working copy and returns without redrawing. Every later draw
            // and handler then does nothing, because all of them require a non-null copy.
            if (thisControl.Triggerss == null)
            {
                thisControl.triggersCopy = null;
                return;
            }
            // The copy has the same length as the bound array. A null entry is left null at the
            // same index, so slot indices and radio button tags stay aligned.
            thisControl.triggersCopy = new CTrigger[thisControl.Triggerss.Length];
            for (int i = 0; i < thisControl.Triggerss.Length; i++)
            {
                // The two input subtypes are tested before the general case, so each entry is
                // cloned through its own type. Cloning keeps UI edits away from the bound objects
                // until ApplyChanges compares and copies them back.
                if (thisControl.Triggerss[i] is CTriggerGpHiIn)
                {
                    thisControl.triggersCopy[i] = (CTriggerGpHiIn)((CTriggerGpHiIn)thisControl.Triggerss[i]).Clone();
                }
                else if (thisControl.Triggerss[i] is CTriggerGpLoIn)
                {
                    thisControl.triggersCopy[i] = (CTriggerGpLoIn)((CTriggerGpLoIn)thisControl.Triggerss[i]).Clone();
                }
                else if (thisControl.Triggerss[i] != null)
                {
                    thisControl.triggersCopy[i] = (CTrigger)thisControl.Triggerss[i].Clone();
                }
            }
            // Rebuilds the radio list and the selected trigger's editors from the fresh copy.
            // Before OnApplyTemplate has found the template parts, this draws nothing.
            thisControl.DrawControl();
        }

        // Sources property
        public static readonly DependencyProperty SourcesProperty =
            DependencyProperty.Register("Sources", typeof(CSource[]), typeof(TriggerPanel), new FrameworkPropertyMetadata());
        /// <summary>
        /// Sources, Memories, Features, UserTuning and Device have no change callback. They are
        /// read only when the action and parameter lists are built, so a new value shows after the
        /// next redraw or action change.
        /// </summary>
        public CSource[] Sources
        {
            get
            {
                return (CSource[])GetValue(SourcesProperty);
            }

            set
            {
                SetValue(SourcesProperty, value);
            }
        }

        // Memories property
        public static readonly DependencyProperty MemoriesProperty =
            DependencyProperty.Register("Memories", typeof(CMemory[]), typeof(TriggerPanel), new FrameworkPropertyMetadata());
        public CMemory[] Memories
        {
            get
            {
                return (CMemory[])GetValue(MemoriesProperty);
            }

            set
            {
                SetValue(MemoriesProperty, value);
            }
        }

        // Features property
        public static readonly DependencyProperty FeaturesProperty =
            DependencyProperty.Register("Features", typeof(CFeature[]), typeof(TriggerPanel), new FrameworkPropertyMetadata());
        public CFeature[] Features
        {
            get
            {
                return (CFeature[])GetValue(FeaturesProperty);
            }

            set
            {
                SetValue(FeaturesProperty, value);
            }
        }

        // UserTuning property
        public static readonly DependencyProperty UserTuningProperty =
            DependencyProperty.Register("UserTuning", typeof(CUserTuning), typeof(TriggerPanel), new FrameworkPropertyMetadata());
        public CUserTuning UserTuning
        {
            get
            {
                return (CUserTuning)GetValue(UserTuningProperty);
            }

            set
            {
                SetValue(UserTuningProperty, value);
            }
        }

        // Device property
        public static readonly DependencyProperty DeviceProperty =
            DependencyProperty.Register("Device", typeof(CDevice), typeof(TriggerPanel), new FrameworkPropertyMetadata());
        public CDevice Device
        {
            get
            {
                return (CDevice)GetValue(DeviceProperty);
            }

            set
            {
                SetValue(DeviceProperty, value);
            }
        }

        // LanguagePack inherited from ILanguage interface
        private ILanguagePack languagePack;
        /// <summary>
        /// Setting a language pack reapplies the warning text at once. The editor labels built in
        /// DrawSelectedTriggerControl take the language only on their next redraw.
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get { return this.languagePack; }
            set
            {
                this.languagePack = value;
                SetStrings();
            }
        }

        // DataChanged inherited from INotifyDataChanged interface
        public event DataChangedEventHandler DataChanged;

        // Selectet trigger
        public byte SelectedTrigger
        {
            // 1-based, so value 1 selects triggersCopy[0]. Setting it does not redraw. The radio
            // buttons, DrawSelectedTriggerControl and both list builders read it.
            get { return selectedTrigger; }
            set { selectedTrigger = value; }
        }

        // Device connection state
        private bool isOnlineDevice;
        /// <summary>
        /// Read when the editors are drawn and when the enable switch toggles, to decide whether
        /// the warning message shows. Changing it alone does not update the warning.
        /// </summary>
        public bool IsOnlineDevice
        {
            get { return isOnlineDevice; }
            set { isOnlineDevice = value; }
        }

        /// <summary>
        ///     Set TriggerData relay command.
        /// </summary>
        public RelayCommand<CommandArgsTriggerSetData> TriggerDataChangedCommand { get; set; }

        /// <summary>
        ///     Set TriggerIsEnabled relay command.
        /// </summary>
        public RelayCommand<CommandArgsTriggerIsEnabled> TriggerIsEnabledChangedCommand { get; set; }

        #endregion // Properties

        #region Fields

        // Selected trigger
        private byte selectedTrigger = 1;

        // UI Stuff
        private Grid PART_TriggerList;
        /// <summary>
        /// Template parts resolved in OnApplyTemplate. Any of them may be null if the template
        /// lacks it, and each use checks for null first.
        /// </summary>
        private Grid PART_TriggerContent;
        private TextBlock PART_WarningMessage;

        // Collections
        private ObservableCollection<ValueItem<byte>> TriggerActionCollection;
        /// <summary>
        /// Both option collections are replaced with new instances, not cleared, on each rebuild. A
        /// combo keeps the old instance until its ItemsSource is assigned again.
        /// </summary>
        private ObservableCollection<ValueItem<byte[]>> TriggerParameterCollection;

        // UI stuff
        private ComboBox parameterCombo;

        // Drawing controls state
        private bool isDrawingControls;

        #endregion // Fields

        #region Constructors

        /// <summary>
        ///     Create a new instance of TriggerPanel class.
        /// </summary>
        public TriggerPanel()
        {
            // The working copy starts empty, so nothing is drawn until Triggers is set.
            triggersCopy = null;
        }

        /// <summary>
        ///     Static constructor for dependency properties.
        /// </summary>
        static TriggerPanel()
        {
            // Makes WPF look up this control's default template by its own type key.
            // OnApplyTemplate expects that template to contain the named parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TriggerPanel),
                new FrameworkPropertyMetadata(typeof(TriggerPanel)));
        }

        #endregion // Constructors

        #region Private Member Functions

        /// <summary>
        ///     Apply style.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Get elements
            this.PART_TriggerList = (this.Template.FindName("PART_TriggerList", this) as Grid);
            // FindName returns null when the name is absent, and the as-cast gives null for an
            // element of another type.
            this.PART_TriggerContent = (this.Template.FindName("PART_TriggerContent", this) as Grid);
            // Once all parts are known, the following DrawControl draws any triggers set before
            // the template existed, and SetStrings then fills the warning text.
            this.PART_WarningMessage = (this.Template.FindName("PART_WarningMessage", this) as TextBlock);

            // Initial draw control
            DrawControl();

            // Update string
            SetStrings();
        }

        /// <summary>
        ///     Set control strings with current language.
        /// </summary>
        private void SetStrings()
        {
            // Without a language pack no text is set. Assigning LanguagePack later runs this
            // method again.
            if (this.LanguagePack == null)
                return;

            // Before the template is applied the warning part is null, and only the tooltips are
            // refreshed.
            if (PART_WarningMessage != null)
                PART_WarningMessage.Text = CultureManager.GetString(this.LanguagePack, "trg.1.9.0");

            // Runs on every language change, after the warning text is set.
            SetToolTips();
        }

        /// <summary>
        ///     Set tooltips
        /// </summary>
        private void SetToolTips()
        {
        }

        /// <summary>
        ///     Draw all needed controls according to current selections.
        /// </summary>
        private void DrawControl()
        {
            // Create trigger elements collection
            CreateTriggerElementsCollection();

            // Draw the selected trigger panel
            DrawSelectedTriggerControl();
        }

        /// <summary>
        ///     Create trigger elements collection.
        /// </summary>
        private void CreateTriggerElementsCollection()
        {
            // Needs both the working copy and the list part, so nothing is drawn before the
            // template is applied or while Triggers is null.
            if (triggersCopy != null &&
                PART_TriggerList != null)
            {
                // Clear all
                PART_TriggerList.Children.Clear();

                // We need a single column
                var columnDef = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) };
                // A single Auto-width column holds every button in column 0.
                this.PART_TriggerList.ColumnDefinitions.Add(columnDef);

                // Create all radio buttons with labels
                string labelText = string.Empty;
                // One Auto-height row and one radio button per slot of the copy, with the row
                // index equal to the slot index.
                for (int ix = 0; ix < triggersCopy.Length; ix++)
                {
                    var rowDef = new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) };
                    this.PART_TriggerList.RowDefinitions.Add(rowDef);

                    // Triggers of either input subtype are labelled with their pin label, and any
                    // other trigger shows its key as text.
                    if (triggersCopy[ix] is CTriggerGpHiIn)
                    {
                        labelText = ((CTriggerGpHiIn)triggersCopy[ix]).PinLabel;
                    }
                    else if (triggersCopy[ix] is CTriggerGpLoIn)
                    {
                        labelText = ((CTriggerGpLoIn)triggersCopy[ix]).PinLabel;
                    }
                    else if (triggersCopy[ix] != null)
                    {
                        labelText = triggersCopy[ix].Key.ToString();
                    }

                    // Tag holds the zero-based slot index, which the Checked handler turns back
                    // into the 1-based SelectedTrigger. The shared GroupName lets only one button
                    // in the list be checked at a time.
                    RadioButton btn = new RadioButton
                    {
                        Tag = ix,
                        Content = labelText,
                        FontSize = FontSize,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Padding = new Thickness(4, 8, 4, 8),
                        Margin = new Thickness(8),
                        Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                        Background = System.Windows.Media.Brushes.Transparent,
                        BorderBrush = (Brush)TryFindResource("Qualenia.Highlighted.Background"),
                        BorderThickness = new Thickness(0),
                        Style = (Style)TryFindResource("Qualenia.LightRadioButtonStyle"),
                        DataContext = this,
                        GroupName = "trigger_radiobuttons"
                    };
                    // The handler is attached before IsChecked is set below. Checking the selected
                    // button therefore raises Checked and draws its editors during this loop,
                    // before DrawControl draws them again.
                    btn.Checked += TriggerRadioButton_Checked;

                    Grid.SetRow(btn, ix);
                    Grid.SetColumn(btn, 0);
                    this.PART_TriggerList.Children.Add(btn);

                    // The zero-based Tag is compared with the 1-based selection. With
                    // SelectedTrigger 2, the button tagged 1 (the second row) is checked.
                    if (this.SelectedTrigger == ((int)btn.Tag + 1))
                        btn.IsChecked = true;
                }
            }
        }

        /// <summary>
        ///     Handle the TriggerRadioButton Checked event.
        /// </summary>
        private void TriggerRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Tag 0 becomes SelectedTrigger 1, Tag 1 becomes 2, and so on.
            if (sender is RadioButton)
            {
                // The selection is stored before the redraw, because DrawSelectedTriggerControl
                // and InitializeTriggerActionCollection both read it.
                this.SelectedTrigger = (byte)((int)((RadioButton)sender)?.Tag + 1);
            }
            // Redraw selected trigger control
            DrawSelectedTriggerControl();
        }

        /// <summary>
        ///     Draw the selected trigger panel.
        /// </summary>
        private void DrawSelectedTriggerControl()
        {
            // Converts the 1-based selection to an array index. The content is drawn only if that
            // index lies within the copy and holds a trigger; otherwise only the empty rows and
            // columns remain.
            int selectedTrigger = this.SelectedTrigger - 1;
            // Also needs the content part. Without it the previous content is neither cleared nor
            // redrawn.
            if ((triggersCopy != null) &&
                (PART_TriggerContent != null))
            {
                // While this flag is set, InitializeTriggerParameterCollection preselects the
                // trigger's stored parameter instead of the first option. It reaches that code
                // through the action combo's SelectedValue assignment further down, via
                // ActionCombo_SelectionChanged.
                this.isDrawingControls = true;

                // Clear all
                PART_TriggerContent.RowDefinitions.Clear();
                // All rows, columns and controls of the previously shown trigger are removed, so
                // each selection builds a fresh set with fresh handlers.
                PART_TriggerContent.ColumnDefinitions.Clear();
                PART_TriggerContent.Children.Clear();

                // Set columns definitions
                ColumnDefinition columnDef1 = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
                // Two equal star columns: labels sit right-aligned in column 0 and editors
                // left-aligned in column 1.
                ColumnDefinition columnDef2 = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
                this.PART_TriggerContent.ColumnDefinitions.Add(columnDef1);
                this.PART_TriggerContent.ColumnDefinitions.Add(columnDef2);

                // Set row definitions
                RowDefinition rowDef1 = new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) };
                // Four Auto rows, for the enable switch, action, parameter and release time in
                // that order.
                this.PART_TriggerContent.RowDefinitions.Add(rowDef1);
                rowDef1 = new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) };
                this.PART_TriggerContent.RowDefinitions.Add(rowDef1);
                rowDef1 = new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) };
                this.PART_TriggerContent.RowDefinitions.Add(rowDef1);
                rowDef1 = new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) };
                this.PART_TriggerContent.RowDefinitions.Add(rowDef1);

                if (selectedTrigger < triggersCopy.Length && triggersCopy[selectedTrigger] != null)
                {
                    // Initialize action collection
                    InitializeTriggerActionCollection();

                    // Draw and store the "IsEnabled" TextBlock
                    TextBlock enableTextBlock = new
                                TextBlock()
                    {
                        Tag = selectedTrigger,
                        Text = CultureManager.GetString(this.LanguagePack, "trg.1.1.0"),
                        Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0,0,10,0)
                    };
                    Grid.SetRow(enableTextBlock, 0);
                    Grid.SetColumn(enableTextBlock, 0);
                    this.PART_TriggerContent.Children.Add(enableTextBlock);

                    // Draw and store the "Enabled" SwitchToggleButton
                    SwitchToggleButton enabledSwitch = new SwitchToggleButton
                    {
                        Tag = selectedTrigger,
                        Width= 50,
                        Margin= new Thickness(8),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Center,
                        Style = (Style)TryFindResource("Qualenia.OnOffToggleButtonStyle"),
                        IsEnabled = true
                    };
                    // Any non-zero IsEnabled shows as on. The state is set before the Checked and
                    // Unchecked handlers are attached, so drawing writes nothing back to the copy.
                    if (triggersCopy[selectedTrigger].IsEnabled != 0)
                    {
                        enabledSwitch.IsChecked = true;
                    }
                    else
                    {
                        // Trigger is off
                        enabledSwitch.IsChecked = false;
                    }
                    // Attached before the visibility delegates added further down, so the copy's
                    // IsEnabled is updated first when the user toggles the switch.
                    enabledSwitch.Checked += SwitchToggleButton_CheckedUnchecked;
                    enabledSwitch.Unchecked += SwitchToggleButton_CheckedUnchecked;
                    Grid.SetRow(enabledSwitch, 0);
                    Grid.SetColumn(enabledSwitch, 1);
                    this.PART_TriggerContent.Children.Add(enabledSwitch);

                    // Draw and store the "Action" TextBlock
                    TextBlock actionTextBlock = new
                                TextBlock()
                    {
                        Tag = selectedTrigger,
                        Text = CultureManager.GetString(this.LanguagePack, "trg.1.2.0"),
                        Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0, 0, 10, 0),
                        Visibility = enabledSwitch.IsChecked == true ?
                                     Visibility.Visible :
                                     Visibility.Collapsed
                    };
                    Grid.SetRow(actionTextBlock, 1);
                    Grid.SetColumn(actionTextBlock, 0);
                    this.PART_TriggerContent.Children.Add(actionTextBlock);

                    // Draw and store the "Action" ComboBox
                    ComboBox actionCombo = new ComboBox
                    {
                        Tag = selectedTrigger,
                        ItemsSource = this.TriggerActionCollection,
                        SelectedValuePath = "Value",
                        DisplayMemberPath = "Name",
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(8),
                        Padding = new Thickness(4, 8, 4, 8),
                        MaxWidth = 200,
                        Height = 30,
                        Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                        Background = (Brush)TryFindResource("Qualenia.Main.Background"),
                        Style = (Style)TryFindResource("Qualenia.ComboBoxStyle"),
                        Visibility = enabledSwitch.IsChecked == true ?
                                     Visibility.Visible :
                                     Visibility.Collapsed
                    };
                    // Writes the action into the copy and rebuilds the parameter list. It is
                    // attached before the visibility delegate and before SelectedValue is
                    // assigned, so the initial assignment already runs it.
                    actionCombo.SelectionChanged += ActionCombo_SelectionChanged;
                    Grid.SetRow(actionCombo, 1);
                    Grid.SetColumn(actionCombo, 1);
                    this.PART_TriggerContent.Children.Add(actionCombo);

                    // Draw and store the "Parameter" TextBlock
                    TextBlock parameterTextBlock = new
                                TextBlock()
                    {
                        Tag = selectedTrigger,
                        Text = CultureManager.GetString(this.LanguagePack, "trg.1.3.0"),
                        Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0, 0, 10, 0),
                        Visibility = enabledSwitch.IsChecked == true ?
                                     Visibility.Visible :
                                     Visibility.Collapsed
                    };
                    Grid.SetRow(parameterTextBlock, 2);
                    Grid.SetColumn(parameterTextBlock, 0);
                    this.PART_TriggerContent.Children.Add(parameterTextBlock);

                    // Draw and store the "Parameter" ComboBox
                    this.parameterCombo = new ComboBox
                    {
                        Tag = selectedTrigger,
                        ItemsSource = this.TriggerParameterCollection,
                        SelectedValuePath = "Value",
                        DisplayMemberPath = "Name",
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(8),
                        Padding = new Thickness(4, 8, 4, 8),
                        MaxWidth = 200,
                        Height = 30,
                        Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                        Background = (Brush)TryFindResource("Qualenia.Main.Background"),
                        Style = (Style)TryFindResource("Qualenia.ComboBoxStyle"),
                        Visibility = enabledSwitch.IsChecked == true ?
                                     Visibility.Visible :
                                     Visibility.Collapsed
                    };
                    // Kept in a field because InitializeTriggerParameterCollection replaces its
                    // ItemsSource and selection. Each redraw points the field at the newly built
                    // combo.
                    this.parameterCombo.SelectionChanged += ParameterCombo_SelectionChanged;
                    Grid.SetRow(this.parameterCombo, 2);
                    Grid.SetColumn(this.parameterCombo, 1);
                    this.PART_TriggerContent.Children.Add(this.parameterCombo);

                    // Draw and store the "ReleaseTime" TextBlock
                    TextBlock releaseTimeTextBlock = new
                                TextBlock()
                    {
                        Tag = selectedTrigger,
                        Text = CultureManager.GetString(this.LanguagePack, "trg.1.4.0"),
                        Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0, 0, 10, 0),
                        Visibility = enabledSwitch.IsChecked == true ?
                                     Visibility.Visible :
                                     Visibility.Collapsed
                    };
                    Grid.SetRow(releaseTimeTextBlock, 3);
                    Grid.SetColumn(releaseTimeTextBlock, 0);
                    this.PART_TriggerContent.Children.Add(releaseTimeTextBlock);

                    // Draw and store the "ReleaseTime" NumericTextBox
                    StackPanel timePanel = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        HorizontalAlignment = HorizontalAlignment.Left, 
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    // Release time editor with no decimal places. Its value is limited to the
                    // ushort range by NumericTtextBoxTime_ValueChanged. Its style uses
                    // FindResource, which throws when the key is missing, while the
                    // TryFindResource calls elsewhere return null.
                    NumericTextBox numericTextBoxTime = new
                        NumericTextBox()
                    {
                        Tag = selectedTrigger,
                        Margin = new Thickness(8),
                        Padding = new Thickness(4, 8, 4, 8),
                        Width = 70,
                        Height = 30,
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        IsLogarithmic = false,
                        DecimalPlaces = 0,
                        Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                        Style = (Style)FindResource("Qualenia.NumericTextBoxStyle"),
                        Visibility = enabledSwitch.IsChecked == true ?
                                     Visibility.Visible :
                                     Visibility.Collapsed
                    };

                    // Draw and store the "MS" TextBlock
                    TextBlock uOmText = new TextBlock()
                    {
                        Margin = new Thickness(4, 0, 0, 0),
                        Padding = new Thickness(0),
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Text = "(ms)",
                        FontFamily = FontFamily,
                        FontSize = FontSize,
                        Foreground = (Brush)FindResource("Qualenia.LightGray.Foreground"),
                        Visibility = enabledSwitch.IsChecked == true ?
                                     Visibility.Visible :
                                     Visibility.Collapsed
                    };

                    // Show or hide the other controls depending on the selected action
                    actionCombo.SelectionChanged += delegate (object ls, SelectionChangedEventArgs le)
                    {
                        // No action or trigger disabled?
                        if ((byte)actionCombo.SelectedValue == 0 || enabledSwitch.IsChecked == false)
                        {
                            // Yes: hide the other stuff
                            parameterTextBlock.Visibility = Visibility.Collapsed;
                            // Runs after ActionCombo_SelectionChanged. Action 0 or a switch that
                            // is off collapses the parameter and release time rows together, and
                            // any other action shows all of them.
                            this.parameterCombo.Visibility = Visibility.Collapsed;
                            releaseTimeTextBlock.Visibility = Visibility.Collapsed;
                            numericTextBoxTime.Visibility = Visibility.Collapsed;
                            uOmText.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            // No: show the other stuff
                            parameterTextBlock.Visibility = Visibility.Visible;
                            this.parameterCombo.Visibility = Visibility.Visible;
                            releaseTimeTextBlock.Visibility = Visibility.Visible;
                            numericTextBoxTime.Visibility = Visibility.Visible;
                            uOmText.Visibility = Visibility.Visible;
                        }
                    };

                    // Set action and release time values
                    if (triggersCopy[selectedTrigger] is CTriggerGpHiIn)
                    {
                        // The release time is set before its ValueChanged handler is attached, so
                        // it is not written back. Assigning the action raises SelectionChanged:
                        // ActionCombo_SelectionChanged stores the same action, and for a non-zero
                        // action rebuilds the parameters and reselects the stored one, since
                        // isDrawingControls is set. The visibility delegate then shows or hides
                        // the rows.
                        numericTextBoxTime.Value = ((CTriggerGpHiIn)triggersCopy[selectedTrigger]).ReleaseTimeInMs;
                        actionCombo.SelectedValue = ((CTriggerGpHiIn)triggersCopy[selectedTrigger]).Action;
                    }
                    else if (triggersCopy[selectedTrigger] is CTriggerGpLoIn)
                    {
                        // Same steps as for the high-input subtype, read through the low-input
                        // type.
                        numericTextBoxTime.Value = ((CTriggerGpLoIn)triggersCopy[selectedTrigger]).ReleaseTimeInMs;
                        actionCombo.SelectedValue = ((CTriggerGpLoIn)triggersCopy[selectedTrigger]).Action;
                    }
                    else if (triggersCopy[selectedTrigger] != null)
                    {
                        // Other trigger types have no release time, so the time box and its unit
                        // label are hidden and hold 0.
                        numericTextBoxTime.Value = 0;
                        numericTextBoxTime.Visibility = Visibility.Collapsed;
                        uOmText.Visibility = Visibility.Collapsed;
                        actionCombo.SelectedValue = 0;
                    }
                    // Attached only now, so user edits update the copy but the initial value does
                    // not.
                    numericTextBoxTime.ValueChanged += NumericTtextBoxTime_ValueChanged;

                    // Add time box and unit label to the panel
                    timePanel.Children.Add(numericTextBoxTime);
                    timePanel.Children.Add(uOmText);

                    // The box and its unit label share row 3, column 1 through this panel.
                    Grid.SetRow(timePanel, 3);
                    Grid.SetColumn(timePanel, 1);
                    this.PART_TriggerContent.Children.Add(timePanel);

                    // Set visibility
                    if (this.PART_WarningMessage != null)
                    {
                        // The warning shows only for an enabled trigger on an online device, and
                        // is hidden in every other case.
                        if (enabledSwitch.IsChecked == true && this.IsOnlineDevice)
                        {
                            this.PART_WarningMessage.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.PART_WarningMessage.Visibility = Visibility.Collapsed;
                        }
                    }

                    // Set visibility depending on switch state
                    enabledSwitch.Checked += delegate (object ls, RoutedEventArgs le)
                    {
                        // On enable the action row always reappears. The other rows follow the
                        // current action and stay hidden when nothing or action 0 is selected.
                        actionTextBlock.Visibility = Visibility.Visible;
                        actionCombo.Visibility = Visibility.Visible;

                        Visibility paramVisibility = Visibility.Visible;
                        // No action selected?
                        if (actionCombo.SelectedValue == null || (byte)actionCombo.SelectedValue == 0)
                        {
                            // Yes: hide the other stuff
                            paramVisibility = Visibility.Collapsed;
                        }
                        else
                        {
                            // No: show the other stuff
                            paramVisibility = Visibility.Visible;
                        }
                        parameterTextBlock.Visibility = paramVisibility;
                        this.parameterCombo.Visibility = paramVisibility;
                        releaseTimeTextBlock.Visibility = paramVisibility;
                        numericTextBoxTime.Visibility = paramVisibility;
                        uOmText.Visibility = paramVisibility;

                        // Set warning message visibility
                        if (this.PART_WarningMessage != null &&
                            this.IsOnlineDevice)
                        {
                            // The warning is shown only when the device is online.
                            this.PART_WarningMessage.Visibility = Visibility.Visible;
                        }
                    };
                    // Disabling hides every row except the switch itself. The copy's IsEnabled has
                    // already been cleared by SwitchToggleButton_CheckedUnchecked, which was
                    // attached first.
                    enabledSwitch.Unchecked += delegate (object ls, RoutedEventArgs le)
                    {
                        // Hide action
                        actionTextBlock.Visibility = Visibility.Collapsed;
                        actionCombo.Visibility = Visibility.Collapsed;

                        // Hide parameter
                        parameterTextBlock.Visibility = Visibility.Collapsed;
                        this.parameterCombo.Visibility = Visibility.Collapsed;

                        // Hide release time
                        releaseTimeTextBlock.Visibility = Visibility.Collapsed;
                        numericTextBoxTime.Visibility = Visibility.Collapsed;
                        uOmText.Visibility = Visibility.Collapsed;

                        // Set warning message visibility
                        if (this.PART_WarningMessage != null &&
                            this.IsOnlineDevice)
                        {
                            this.PART_WarningMessage.Visibility = Visibility.Collapsed;
                        }
                    };
                }

                // Clear draw flags
                this.isDrawingControls = false;
            }
        }

        /// <summary>
        ///     Handle the ToggleButton Checked event.
        /// </summary>
        private void SwitchToggleButton_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // Writes the switch state into the copy only. The bound trigger and the device change
            // when ApplyChanges runs.
            if (sender is SwitchToggleButton &&
                triggersCopy != null)
            {
                SwitchToggleButton btn = (SwitchToggleButton)sender;
                // Tag is the zero-based slot set in DrawSelectedTriggerControl, and tags at or
                // past the copy's length are ignored.
                if ((int)btn.Tag < triggersCopy.Length)
                {
                    // Checked stores 1, and unchecked or an indeterminate (null) state stores 0.
                    triggersCopy[(int)btn.Tag].IsEnabled = (btn.IsChecked == true) ? (byte)1 : (byte)0;
                }
            }
        }

        /// <summary>
        ///     Handle the ComboBox SelectionChanged event.
        /// </summary>
        private void ActionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the chosen action in the copy and, for a non-zero action, rebuilds the
            // parameter options.
            if (sender is ComboBox &&
                triggersCopy != null)
            {
                ComboBox combo = (ComboBox)sender;
                if ((int)combo.Tag < triggersCopy.Length)
                {
                    if (triggersCopy[(int)combo.Tag] is CTriggerGpHiIn)
                    {
                        ((CTriggerGpHiIn)triggersCopy[(int)combo.Tag]).Action = (byte)combo.SelectedValue;
                    }
                    else if (triggersCopy[(int)combo.Tag] is CTriggerGpLoIn)
                    {
                        ((CTriggerGpLoIn)triggersCopy[(int)combo.Tag]).Action = (byte)combo.SelectedValue;
                    }
                    else if (triggersCopy[(int)combo.Tag] != null)
                    {
                        // Other trigger types have no action field, so no parameter list is built
                        // for them.
                        return;
                    }

                    // Action 0 leaves the previous parameter list in place, and the visibility
                    // delegate collapses the rows that show it.
                    if ((byte)combo.SelectedValue != (byte)0)
                    {
                        // Initialize trigger parameter collection
                        this.InitializeTriggerParameterCollection((byte)combo.SelectedValue);
                    }
                }
            }
        }

        /// <summary>
        ///     Initialize Trigger action collection.
        /// </summary>
        private void InitializeTriggerActionCollection()
        {
            // Reset source collection
            this.TriggerActionCollection = new ObservableCollection<ValueItem<byte>>();

            // The collection is replaced first, so every early return leaves an empty list rather
            // than the previous trigger's actions.
            if (triggersCopy == null)
                return;

            // SelectedTrigger is 1-based, so a value above the length lies past the copy. For
            // example, 3 with two triggers returns an empty list.
            if (this.SelectedTrigger > triggersCopy.Length)
                return;

            // Get bitmask of actions
            byte[] bitmask_actions = new byte[0];
            // ActionCollection lists the action codes this trigger supports. Other trigger types
            // support none, so their list stays empty.
            if (triggersCopy[this.SelectedTrigger - 1] is CTriggerGpHiIn)
            {
                bitmask_actions = ((CTriggerGpHiIn)triggersCopy[this.SelectedTrigger - 1]).ActionCollection;
            }
            else if (triggersCopy[this.SelectedTrigger - 1] is CTriggerGpLoIn)
            {
                bitmask_actions = ((CTriggerGpLoIn)triggersCopy[this.SelectedTrigger - 1]).ActionCollection;
            }
            else if (triggersCopy[this.SelectedTrigger - 1] != null)
            {
                bitmask_actions = new byte[0];
            }

            // Check if there are the right number of enums
            try
            {
                // The names and values of TriggerAction are compared first, and unequal counts
                // return with an empty list.
                string[] names = Enum.GetNames(typeof(CTrigger.TriggerAction));
                Array values = Enum.GetValues(typeof(CTrigger.TriggerAction));
                if (names.Length != values.Length)
                {
                    return;
                }

                // Search enums
                for (int ix = 0; ix < bitmask_actions.Length; ix++)
                {
                    // Search the exact enum
                    int index = Array.IndexOf((byte[])values, bitmask_actions[ix]);
                    // The values array is looked up as bytes to find the code. Codes not defined
                    // in TriggerAction give -1 and are skipped. A code listed twice adds two
                    // entries, and entries keep the order of ActionCollection.
                    if (index >= 0)
                    {
                        // Found: append to collection as Value element
                        switch (bitmask_actions[ix])
                        {
                            case (byte)CTrigger.TriggerAction.NO_ACTION:
                                this.TriggerActionCollection.Add(new ValueItem<byte>((byte)values.GetValue(index), CultureManager.GetString(this.LanguagePack, "trg.1.2.1")));
                                break;

                            // Changing source needs more than one source, so with one or none it
                            // is not offered.
                            case (byte)CTrigger.TriggerAction.SOURCE_CHANGE:
                                if (this.Sources != null)
                                {
                                    if (this.Sources.Length > 1)
                                    {
                                        this.TriggerActionCollection.Add(new ValueItem<byte>((byte)values.GetValue(index), CultureManager.GetString(this.LanguagePack, "trg.1.2.2")));
                                    }
                                }
                                break;

                            // Changing memory likewise needs more than one memory.
                            case (byte)CTrigger.TriggerAction.MEMORY_CHANGE:
                                if (this.Memories != null)
                                {
                                    if (this.Memories.Length > 1)
                                    {
                                        this.TriggerActionCollection.Add(new ValueItem<byte>((byte)values.GetValue(index), CultureManager.GetString(this.LanguagePack, "trg.1.2.3")));
                                    }
                                }
                                break;

                            // One feature is enough for the feature action.
                            case (byte)CTrigger.TriggerAction.FEATURE_ENABLE:
                                if (this.Features != null)
                                {
                                    if (this.Features.Length >= 1)
                                    {
                                        this.TriggerActionCollection.Add(new ValueItem<byte>((byte)values.GetValue(index), CultureManager.GetString(this.LanguagePack, "trg.1.2.4")));
                                    }
                                }
                                break;

                            // Volume is offered only with a device, whose range
                            // InitializeTriggerParameterCollection reads.
                            case (byte)CTrigger.TriggerAction.VOLUME_CHANGE:
                                if (this.Device != null)
                                {
                                    this.TriggerActionCollection.Add(new ValueItem<byte>((byte)values.GetValue(index), CultureManager.GetString(this.LanguagePack, "trg.1.2.5")));
                                }
                                break;

                            // Offered whenever a user tuning object is set.
                            case (byte)CTrigger.TriggerAction.USERTUNING_ENABLE:
                                if (this.UserTuning != null)
                                {
                                    this.TriggerActionCollection.Add(new ValueItem<byte>((byte)values.GetValue(index), CultureManager.GetString(this.LanguagePack, "trg.1.2.6")));
                                }
                                break;
                        }
                    }
                }
            }
            catch
            {
                // Any exception while building ends the method quietly, keeping the items added so
                // far.
                return;
            }
        }

        /// <summary>
        ///     Handle the Parameter ComboBox SelectionChanged event.
        /// </summary>
        private void ParameterCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the chosen parameter bytes in the copy. A null selection is ignored, which
            // happens while ItemsSource is replaced or when no option matched.
            if (sender is ComboBox &&
                triggersCopy != null)
            {
                ComboBox combo = (ComboBox)sender;
                if ((int)combo.Tag < triggersCopy.Length && combo.SelectedValue != null)
                {
                    if (triggersCopy[(int)combo.Tag] is CTriggerGpHiIn)
                    {
                        ((CTriggerGpHiIn)triggersCopy[(int)combo.Tag]).ActionParameter = (byte[])combo.SelectedValue;
                        return;
                    }
                    else if(triggersCopy[(int)combo.Tag] is CTriggerGpLoIn)
                    {
                        ((CTriggerGpLoIn)triggersCopy[(int)combo.Tag]).ActionParameter = (byte[])combo.SelectedValue;
                        return;
                    }
                    else if (triggersCopy[(int)combo.Tag] != null)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        ///     Initialize Trigger parameter collection.
        /// </summary>
        private void InitializeTriggerParameterCollection(byte selectedAction)
        {
            // Reset source collection
            this.TriggerParameterCollection = new ObservableCollection<ValueItem<byte[]>>();

            // Choose based on selected action
            switch(selectedAction)
            {
                // Source
                case (byte)CTrigger.TriggerAction.SOURCE_CHANGE:
                    // Each source that is neither disabled nor always disabled becomes one option:
                    // a one-byte array holding its key, named by its Tag.
                    if (this.Sources != null)
                    {
                        for (int ix = 0; ix < this.Sources.Length; ix++)
                        {
                            if (this.Sources[ix].IsEnabled != CSource.SOURCE_DISABLED &&
                                this.Sources[ix].IsEnabled != CSource.SOURCE_ALWAYS_DISABLED)
                            {
                                this.TriggerParameterCollection.Add(
                                    new ValueItem<byte[]>(
                                        new byte[] { this.Sources[ix].Key },
                                        this.Sources[ix].Tag
                                    )
                                );
                            }
                        }   
                    }
                    break;

                // Memory
                case (byte)CTrigger.TriggerAction.MEMORY_CHANGE:
                    // Memories follow the same rule as sources: one option per enabled memory,
                    // holding its key.
                    if (this.Memories != null)
                    {
                        for (int ix = 0; ix < this.Memories.Length; ix++)
                        {
                            if (this.Memories[ix].IsEnabled != CMemory.MEMORY_DISABLED &&
                                this.Memories[ix].IsEnabled != CMemory.MEMORY_ALWAYS_DISABLED)
                            {
                                this.TriggerParameterCollection.Add(
                                    new ValueItem<byte[]>(
                                        new byte[] { this.Memories[ix].Key },
                                        this.Memories[ix].Tag
                                    )
                                );
                            }
                        }
                    }
                    break;

                // Bass
                case (byte)CTrigger.TriggerAction.FEATURE_ENABLE:
                    // One option per feature. Three known keys keep their own code and label, and
                    // any other key adds a single zero byte with a shared label.
                    if (this.Features != null)
                    {
                        for (int ix = 0; ix < this.Features.Length; ix++)
                        {
                            switch (this.Features[ix].Key)
                            {
                                case 0x01:
                                    this.TriggerParameterCollection.Add(
                                        new ValueItem<byte[]>(
                                            new byte[] { 0x01 },
                                            CultureManager.GetString(this.LanguagePack, "fea.2.1.0")
                                        )
                                    );
                                    break;

                                case 0xA1:
                                    this.TriggerParameterCollection.Add(
                                        new ValueItem<byte[]>(
                                            new byte[] { 0xA1 },
                                            CultureManager.GetString(this.LanguagePack, "fea.2.2.0")
                                        )
                                    );
                                    break;

                                case 0x81:
                                    this.TriggerParameterCollection.Add(
                                        new ValueItem<byte[]>(
                                            new byte[] { 0x81 },
                                            CultureManager.GetString(this.LanguagePack, "fea.2.5.0")
                                        )
                                    );
                                    break;

                                default:
                                    this.TriggerParameterCollection.Add(
                                        new ValueItem<byte[]>(
                                            new byte[1],
                                            CultureManager.GetString(this.LanguagePack, "fea.2.9.9")
                                        )
                                    );
                                    break;
                            }
                        }
                    }
                    break;

                // Volume
                case (byte)CTrigger.TriggerAction.VOLUME_CHANGE:
                    // One option per 0.5 dB step from the device minimum up to the maximum, each
                    // storing the step converted back to a byte. For example, a range that
                    // converts to -3 and -2 dB gives -3, -2.5 and -2 dB.
                    if (this.Device != null)
                    {
                        // Max volume to byte
                        byte maxVolume = this.Device.MaximumVolume;

                        // Min volume to byte
                        byte minVolume = this.Device.MinimumVolume;

                        // For each dB...
                        for (float dB = VolumeHelper.FromByteTodB(minVolume);
                                   dB <= VolumeHelper.FromByteTodB(maxVolume);
                                   dB += 0.5f)
                        {
                            // The label uses the current culture's number format, so its decimal
                            // separator can differ between systems.
                            this.TriggerParameterCollection.Add(
                                new ValueItem<byte[]>(
                                    new byte[] { VolumeHelper.FromdBToByte(dB) },
                                    dB.ToString() + " dB"
                                )
                            );
                        }
                    }
                    break;

                // UserTuning
                case (byte)CTrigger.TriggerAction.USERTUNING_ENABLE:
                    // Two fixed options, a zero byte and then 0x01, so a first-item default picks
                    // the zero byte.
                    if (this.UserTuning != null)
                    {
                        // UserTuning not active
                        this.TriggerParameterCollection.Add(
                            new ValueItem<byte[]>(
                                new byte[1],
                                CultureManager.GetString(this.LanguagePack, "trg.1.1.1")
                            )
                        );

                        // UserTuning active
                        this.TriggerParameterCollection.Add(
                            new ValueItem<byte[]>(
                                new byte[] { 0x01 },
                                CultureManager.GetString(this.LanguagePack, "trg.1.1.0")
                            )
                        );
                    }
                    break;

                // None: do nothing
                case (byte)CTrigger.TriggerAction.NO_ACTION:
                    // Action 0 adds no options.
                    break;
            }

            // Really drawing controls?
            byte[] selectedParameter = new byte[0];
            // The stored parameter is reselected only during a draw. When the user picks a new
            // action, the first option is chosen instead, and ParameterCombo_SelectionChanged
            // writes it into the copy.
            if (this.isDrawingControls)
            {
                // Indexes the trigger being drawn, which is the one SelectedTrigger points at.
                if (triggersCopy[this.SelectedTrigger - 1] is CTriggerGpHiIn)
                {
                    selectedParameter = ((CTriggerGpHiIn)triggersCopy[this.SelectedTrigger - 1]).ActionParameter;
                }
                else if (triggersCopy[this.SelectedTrigger - 1] is CTriggerGpLoIn)
                {
                    selectedParameter = ((CTriggerGpLoIn)triggersCopy[this.SelectedTrigger - 1]).ActionParameter;
                }
            }

            // Update parameter combo
            if (this.parameterCombo != null)
            {
                // Replacing ItemsSource drops the old selection before the new one is set.
                this.parameterCombo.ItemsSource = TriggerParameterCollection;
                if (selectedParameter.Length > 0)
                {
                    // Matched by content with SequenceEqual, because every option holds a new
                    // array. With no match the selection is null, and the copy keeps its stored
                    // parameter.
                    this.parameterCombo.SelectedItem = this.TriggerParameterCollection.FirstOrDefault(
                        o => o.Value.SequenceEqual(selectedParameter)
                    );
                }
                else
                {
                    // Picks the first option, or null for an empty list. A non-null pick raises
                    // SelectionChanged and is stored in the copy.
                    this.parameterCombo.SelectedItem = this.TriggerParameterCollection.FirstOrDefault();
                }
            }
        }

        /// <summary>
        ///     Handle the numericTextBoxTime ValueChanged event.
        /// </summary>
        private void NumericTtextBoxTime_ValueChanged(object sender, double value)
        {
            // Limits the value to 0..65535, the range of the ushort release time, and stores it in
            // the copy.
            if ((sender is NumericTextBox) &&
                (triggersCopy != null))
            {
                NumericTextBox textBox = (NumericTextBox)sender;
                // Detached while limiting, so the corrected value does not re-enter this method.
                // For example, 70000 becomes 65535 and -5 becomes 0.
                textBox.ValueChanged -= NumericTtextBoxTime_ValueChanged;

                if (textBox.Value > 65535)
                    textBox.Value = 65535;
                else if (textBox.Value < 0)
                    textBox.Value = 0;

                // Reattached before the value is stored, so later edits are still handled.
                textBox.ValueChanged += NumericTtextBoxTime_ValueChanged;

                if ((int)textBox.Tag < triggersCopy.Length)
                {
                    // The cast to ushort drops any fraction, so 12.7 is stored as 12.
                    if (triggersCopy[(int)textBox.Tag] is CTriggerGpHiIn)
                    {
                        ((CTriggerGpHiIn)triggersCopy[(int)textBox.Tag]).ReleaseTimeInMs = (ushort)textBox.Value;
                        return;
                    }
                    else if (triggersCopy[(int)textBox.Tag] is CTriggerGpLoIn)
                    {
                        ((CTriggerGpLoIn)triggersCopy[(int)textBox.Tag]).ReleaseTimeInMs = (ushort)textBox.Value;
                        return;
                    }
                    else if (triggersCopy[(int)textBox.Tag] != null)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        ///     Trigger button state changed relay command.
        /// </summary>
        private void TriggerIsEnabledChanged(CTrigger trigger)
        {
            // Sends the trigger's key and IsEnabled through the relay command. Nothing is sent
            // without a trigger or command, or when CanExecute(null) returns false; CanExecute is
            // asked with null rather than the argument.
            if ((trigger != null) &&
                (this.TriggerIsEnabledChangedCommand != null))
            {
                CommandArgsTriggerIsEnabled arg = new CommandArgsTriggerIsEnabled();
                arg.TriggerKey = trigger.Key;
                arg.IsEnabled = trigger.IsEnabled;
                if (this.TriggerIsEnabledChangedCommand.CanExecute(null))
                {
                    this.TriggerIsEnabledChangedCommand.Execute(arg);
                }
            }
        }

        /// <summary>
        ///     Trigger data changed relay command.
        /// </summary>
        private void TriggerDataChanged(CTrigger trigger)
        {
            // Packs an input trigger's action, parameter and release time into the command
            // argument. Other trigger types return without executing.
            if ((trigger != null) &&
                (this.TriggerDataChangedCommand != null))
            {
                CommandArgsTriggerSetData arg = null;
                if (trigger is CTriggerGpHiIn)
                {
                    // DataLength is 1 + parameter length + 1 + 2, so a one-byte parameter gives 5
                    // and a two-byte one gives 6.
                    ushort dataLength = (ushort)(1 +
                                ((CTriggerGpHiIn)trigger).ActionParameter.Length +
                                1 +
                                2);
                    arg = new CommandArgsTriggerSetData();
                    arg.TriggerKey = ((CTriggerGpHiIn)trigger).Key;
                    arg.DataLength = dataLength;
                    arg.Action = (byte)((CTriggerGpHiIn)trigger).Action;
                    // The parameter length is cast to byte, so lengths from 256 up wrap around in
                    // this field.
                    arg.ActionParameterLength = (byte)((CTriggerGpHiIn)trigger).ActionParameter.Length;
                    arg.ActionParameter = ((CTriggerGpHiIn)trigger).ActionParameter;
                    arg.ReleaseTimeInMs = ((CTriggerGpHiIn)trigger).ReleaseTimeInMs;
                }
                else if (trigger is CTriggerGpLoIn)
                {
                    ushort dataLength = (ushort)(1 +
                                ((CTriggerGpLoIn)trigger).ActionParameter.Length +
                                1 +
                                2);
                    arg = new CommandArgsTriggerSetData();
                    arg.TriggerKey = ((CTriggerGpLoIn)trigger).Key;
                    arg.DataLength = dataLength;
                    arg.Action = (byte)((CTriggerGpLoIn)trigger).Action;
                    arg.ActionParameterLength = (byte)((CTriggerGpLoIn)trigger).ActionParameter.Length;
                    arg.ActionParameter = ((CTriggerGpLoIn)trigger).ActionParameter;
                    arg.ReleaseTimeInMs = ((CTriggerGpLoIn)trigger).ReleaseTimeInMs;
                }
                else
                {
                    return;
                }
                // Checked with null, as for the enable command.
                if (this.TriggerDataChangedCommand.CanExecute(null))
                {
                    this.TriggerDataChangedCommand.Execute(arg);
                }
            }
        }

        #endregion // Private Member Functions

        #region Internal Member Functions

        /// <summary>
        ///     Method to apply details panel changes.
        /// </summary>
        public void ApplyChanges()
        {
            // Fill triggers collection
            if ((Triggerss != null) &&
                (triggersCopy != null))
            {
                // Pairs each bound trigger with the first copy entry of the same key. Null entries
                // on either side are skipped.
                for (int ixKey = 0; ixKey < Triggerss.Length; ixKey++)
                {
                    for (int ixKeyCopy = 0; ixKeyCopy < triggersCopy.Length; ixKeyCopy++)
                    {
                        if (Triggerss[ixKey] != null && triggersCopy[ixKeyCopy] != null &&
                            Triggerss[ixKey].Key == triggersCopy[ixKeyCopy].Key)
                        {
                            bool isEnabledChanged = false;
                            // The enable state is compared for every trigger type, and the data
                            // fields below only for the two input subtypes.
                            if (Triggerss[ixKey].IsEnabled != triggersCopy[ixKeyCopy].IsEnabled)
                            {
                                // DataChanged receives the bound trigger and its copy before the
                                // bound value is overwritten, so handlers can compare old and new.
                                this.DataChanged?.Invoke(this,
                                            new DataChangedEventArgs(Triggerss[ixKey], triggersCopy[ixKeyCopy]));
                                // Only IsEnabled is copied here. Its command is sent after any
                                // data command below.
                                Triggerss[ixKey].IsEnabled = triggersCopy[ixKeyCopy].IsEnabled;
                                isEnabledChanged = true;
                            }

                            // Action, parameter bytes (compared by content) and release time are
                            // checked, with the copy entry cast to the bound entry's subtype.
                            if (Triggerss[ixKey] is CTriggerGpHiIn)
                            {
                                if (((CTriggerGpHiIn)Triggerss[ixKey]).Action !=
                                    ((CTriggerGpHiIn)triggersCopy[ixKeyCopy]).Action ||
                                    !((CTriggerGpHiIn)Triggerss[ixKey]).ActionParameter.SequenceEqual(((CTriggerGpHiIn)triggersCopy[ixKeyCopy]).ActionParameter) ||
                                    ((CTriggerGpHiIn)Triggerss[ixKey]).ReleaseTimeInMs !=
                                     ((CTriggerGpHiIn)triggersCopy[ixKeyCopy]).ReleaseTimeInMs)
                                {
                                    // A trigger whose enable state and data both changed raises
                                    // DataChanged twice, once for each.
                                    this.DataChanged?.Invoke(this,
                                                new DataChangedEventArgs(Triggerss[ixKey], triggersCopy[ixKeyCopy]));
                                    // A fresh clone goes into the bound slot, so later UI edits
                                    // again stay separate. Assigning into the array bypasses the
                                    // Triggers setter, so OnTriggerChanged does not run and the
                                    // copy is not rebuilt.
                                    Triggerss[ixKey] = (CTriggerGpHiIn)((CTriggerGpHiIn)triggersCopy[ixKeyCopy]).Clone();
                                    // The data command receives the new clone in the slot.
                                    TriggerDataChanged(Triggerss[ixKey]);
                                }
                            }
                            else if (Triggerss[ixKey] is CTriggerGpLoIn)
                            {
                                // Same comparison for the low-input subtype.
                                if (((CTriggerGpLoIn)Triggerss[ixKey]).Action !=
                                    ((CTriggerGpLoIn)triggersCopy[ixKeyCopy]).Action ||
                                    !((CTriggerGpLoIn)Triggerss[ixKey]).ActionParameter.SequenceEqual(((CTriggerGpLoIn)triggersCopy[ixKeyCopy]).ActionParameter) ||
                                    ((CTriggerGpLoIn)Triggerss[ixKey]).ReleaseTimeInMs !=
                                     ((CTriggerGpLoIn)triggersCopy[ixKeyCopy]).ReleaseTimeInMs)
                                {
                                    this.DataChanged?.Invoke(this,
                                                new DataChangedEventArgs(Triggerss[ixKey], triggersCopy[ixKeyCopy]));
                                    // Same replacement and data command for the low-input subtype.
                                    Triggerss[ixKey] = (CTriggerGpLoIn)((CTriggerGpLoIn)triggersCopy[ixKeyCopy]).Clone();
                                    TriggerDataChanged(Triggerss[ixKey]);
                                }
                            }

                            // The enable command is sent last, with whatever object now sits in
                            // the slot. Its IsEnabled already equals the copy's.
                            if (isEnabledChanged)
                            {
                                TriggerIsEnabledChanged(Triggerss[ixKey]);
                            }
                            // Stops at the first key match, so a second copy entry with the same
                            // key is never compared.
                            break;
                        }
                    }
                }
            }
        }
   
        #endregion // Internal Member Functions

        #region Class ValueItem (Nested Class)

        // This is a simple customized class that provide enough structure to easy handle all kind of needs.
        protected class ValueItem<T>
        {
            /// <summary>
            /// Named by SelectedValuePath in both combos. For parameters it is the byte array
            /// written into ActionParameter.
            /// </summary>
            public T Value { get; private set; }

            /// <summary>
            /// Shown in the combos through DisplayMemberPath.
            /// </summary>
            public string Name { get; private set; }

            public ValueItem(T value, string name)
            {
                this.Value = value;
                this.Name = name;
            }
        }	

        #endregion // Class ValueItem (Nested Class)
    }
}
