/*
 * Shows and edits one memory's settings: a name box, an on/off toggle and a list of source
 * checkboxes, all taken from named parts of the control's template. Memory and Sources are
 * dependency properties, and changing either one rebuilds the source list through DrawControl.
 * Changing Memory or LanguagePack also refreshes the localized title strings through SetStrings,
 * which does nothing until both are set. OnApplyTemplate finds the parts, hooks the toggle and
 * draws once; before that the part fields are null and DrawControl skips them. The toggle decides
 * whether the name can be edited and whether the sources are shown, and a memory IsEnabled of 255
 * hides the toggle and greys out the checkboxes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DataModels;
using Culture;
using CommandRequest;

namespace Controls
{
    //--------------------
    // class MemorySettingsCluster
    //--------------------
    internal class MemorySettingsCluster : Control
    {
        //--------------------
        // Define bindable properties
        //--------------------
        public static readonly DependencyProperty MemoryProperty =
            DependencyProperty.Register("Memory", typeof(CMemory), typeof(MemorySettingsCluster),
            new FrameworkPropertyMetadata(OnMemoryChanged));
        /// <summary>
        /// Changing the sources only redraws, because none of the title strings depend on them.
        /// </summary>
        public static readonly DependencyProperty SourcesProperty =
            DependencyProperty.Register("Sources", typeof(CSource[]), typeof(MemorySettingsCluster),
            new FrameworkPropertyMetadata(OnSourcesChanged));
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(MemorySettingsCluster),
            new FrameworkPropertyMetadata());
        public static readonly DependencyProperty TitleNameProperty =
            DependencyProperty.Register("TitleName", typeof(string), typeof(MemorySettingsCluster),
            new FrameworkPropertyMetadata());
        public static readonly DependencyProperty TitleIsEnabledProperty =
            DependencyProperty.Register("TitleIsEnabled", typeof(string), typeof(MemorySettingsCluster),
            new FrameworkPropertyMetadata());
        public static readonly DependencyProperty TitleSourcesProperty =
            DependencyProperty.Register("TitleSources", typeof(string), typeof(MemorySettingsCluster),
            new FrameworkPropertyMetadata());

        //--------------------
        // Declare local variable
        //--------------------
        private ILanguagePack languagePack;
        /// <summary>
        /// Filled from the template part "PART_Name"; its IsReadOnly follows the toggle, so the
        /// name can only be edited while the toggle is checked.
        /// </summary>
        public TextBox NameTextBox = null!;
        public SwitchToggleButton PART_IsEnabledToggleButton = null!;
        private TextBlock PART_IsEnabledTitle = null!;
        private TextBlock PART_SourcesTitle = null!;
        public StackPanel PART_ContentPanelSources = null!;

        //--------------------
        // Memory: CMemory
        //--------------------
        public CMemory Memory
        {
            get => (CMemory)GetValue(MemoryProperty);
            set => SetValue(MemoryProperty, value);
        }
        //--------------------
        // Call back: OnMemoryChanged
        //--------------------
        private static void OnMemoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on this type, so the cast gives this control;
            // SetStrings runs first so the title shows the new Memory.Key before the list is
            // rebuilt.
            MemorySettingsCluster control = d as MemorySettingsCluster;
            control!.SetStrings();
            control.DrawControl();
        }

        //--------------------
        // Property: Sources
        //--------------------
        public CSource[] Sources
        {
            get => (CSource[])GetValue(SourcesProperty);
            set => SetValue(SourcesProperty, value);
        }
        //--------------------
        // Call back: OnSourcesChanged
        //--------------------
        private static void OnSourcesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MemorySettingsCluster control = d as MemorySettingsCluster;
            control!.DrawControl();
        }

        //--------------------
        // Title String Property: Title
        //--------------------
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            // The setter is private because the title strings are computed only by SetStrings from
            // the language pack.
            private set => SetValue(TitleProperty, value);
        }
        //--------------------
        // Title String Property: TitleName
        //--------------------
        public string TitleName
        {
            get => (string)GetValue(TitleNameProperty);
            private set => SetValue(TitleNameProperty, value);
        }
        //--------------------
        // Title String Property: TitleIsEnabled
        //--------------------
        public string TitleIsEnabled
        {
            get => (string)GetValue(TitleIsEnabledProperty);
            private set => SetValue(TitleIsEnabledProperty, value);
        }
        //--------------------
        // Title String Property: TitleSources
        //--------------------
        public string TitleSources
        {
            get => (string)GetValue(TitleSourcesProperty);
            private set => SetValue(TitleSourcesProperty, value);
        }

        //--------------------
        // ILanguagePack: LanguagePack
        //--------------------
        public ILanguagePack LanguagePack
        {
            get => languagePack;
            // Setting the pack refreshes the titles at once, but SetStrings returns early until
            // Memory is also set.
            set { languagePack = value; SetStrings(); }
        }

        //--------------------
        // Class constructors
        //--------------------
        static MemorySettingsCluster()
        {
            // Gives this type its own default style key, so WPF looks up a template keyed by
            // MemorySettingsCluster.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MemorySettingsCluster), new FrameworkPropertyMetadata(typeof(MemorySettingsCluster)));
        }

        //--------------------
        // Default class constructor
        //--------------------
        public MemorySettingsCluster() : base() { }

        //--------------------
        // Function triggered after complete XAML initialization
        //--------------------
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // General
            NameTextBox = Template.FindName("PART_Name", this) as TextBox;

            // Title
            PART_IsEnabledTitle = Template.FindName("PART_IsEnabledTitle", this) as TextBlock;
            PART_IsEnabledToggleButton = Template.FindName("PART_IsEnabledToggleButton", this) as SwitchToggleButton;

            //Sources
            PART_SourcesTitle = Template.FindName("PART_SourcesTitle", this) as TextBlock;
            PART_ContentPanelSources = Template.FindName("PART_ContentPanelSources", this) as StackPanel;

            // The toggle part is optional; when it exists, the name starts read-only only if
            // IsChecked is exactly false, so an indeterminate (null) state leaves it editable.
            if (PART_IsEnabledToggleButton != null)
            {
                PART_IsEnabledToggleButton.Checked += ToggleButtonChecked;
                PART_IsEnabledToggleButton.Unchecked += ToggleButtonUnchecked;

                if (PART_IsEnabledToggleButton.IsChecked == false)
                    NameTextBox.IsReadOnly = true;
                else
                    NameTextBox.IsReadOnly = false;
            }

            // Call the event callback
            DrawControl();
        }

        private void ToggleButtonChecked(object sender, RoutedEventArgs e)
        {
            // Acts only if the button really is checked, then unlocks the name and redraws so the
            // source list is shown and rebuilt.
            if ((sender as ToggleButton)!.IsChecked == true)
            {
                NameTextBox.IsReadOnly = false;
                DrawControl();
            }
        }

        private void ToggleButtonUnchecked(object sender, RoutedEventArgs e)
        {
            // Mirror of the checked handler: locks the name and redraws, which hides the title and
            // the source list.
            if ((sender as ToggleButton)!.IsChecked == false)
            { 
                NameTextBox.IsReadOnly = true;
                DrawControl();
            }
        }

        //--------------------
        // Function to set string
        //--------------------
        private void SetStrings()
        {
            // The main title includes Memory.Key, so both are required; on an early return the
            // previous strings stay as they were.
            if ((LanguagePack == null) || (Memory == null)) return;

            // If "8.4.1" resolves to the text T and Memory.Key is 3, the title becomes "T 3".
            Title = CultureManager.GetString(LanguagePack, "8.4.1")
                    + " " + Memory.Key.ToString();
            TitleName = CultureManager.GetString(LanguagePack, "8.4.2");
            TitleIsEnabled = CultureManager.GetString(LanguagePack, "8.4.3");
            TitleSources = CultureManager.GetString(LanguagePack, "8.4.4");
        }

        //--------------------
        // Function to draw the control
        //--------------------
        private void DrawControl()
        {
            // Nothing changes until both Memory and Sources are set, so children from an earlier
            // draw stay in place until then.
            if ((Memory != null) && (Sources != null))
            {
                // An IsEnabled of 255 collapses the toggle and its title, so they also give up
                // their layout space.
                if (PART_IsEnabledTitle != null)
                    PART_IsEnabledTitle.Visibility = (Memory.IsEnabled == 255 ? Visibility.Collapsed : Visibility.Visible);
                if (PART_IsEnabledToggleButton != null)
                    PART_IsEnabledToggleButton.Visibility = (Memory.IsEnabled == 255 ? Visibility.Collapsed : Visibility.Visible);


                if ((PART_SourcesTitle != null) && (PART_ContentPanelSources != null))
                {
                    // Clears before rebuilding so that repeated draws don't stack duplicate rows,
                    // and enables the panel again because an earlier pass with IsEnabled 255 may
                    // have disabled it.
                    PART_ContentPanelSources.Children.Clear();
                    PART_ContentPanelSources.IsEnabled = true;

                    // Without a toggle part the panel is left empty and its visibility is not
                    // changed.
                    if (PART_IsEnabledToggleButton != null)
                    {
                        if (PART_IsEnabledToggleButton.IsChecked == false)
                        {
                            // Hidden rather than Collapsed, so the area keeps its size while the
                            // toggle is off.
                            PART_SourcesTitle.Visibility = Visibility.Hidden;
                            PART_ContentPanelSources.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            PART_SourcesTitle.Visibility = Visibility.Visible;
                            PART_ContentPanelSources.Visibility = Visibility.Visible;

                            // Each source that gets drawn adds a label followed by a checkbox, so
                            // the panel's children alternate label and checkbox in source order.
                            for (int i = 0; i < Sources.Length; i++)
                            {
                                // Sources marked SOURCE_ALWAYS_DISABLED get no controls and no
                                // slot at all.
                                if (Sources[i].IsEnabled != CSource.SOURCE_ALWAYS_DISABLED)
                                {
                                    // The label's Tag holds the array index i, while the
                                    // checkbox's Tag holds the source's Key as an int, so a
                                    // checkbox maps back to a source key rather than to a
                                    // position.
                                    TextBlock sourceTextBlock = new TextBlock
                                    {
                                        Tag = i,
                                        Text = Sources[i].Tag.ToString(),
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Margin = new Thickness(8, 0, 0, 0)
                                    };

                                    CheckBox sourceCheckBox = new CheckBox
                                    {
                                        Tag = (int)Sources[i].Key,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                        Height = 18,
                                        Width = 18,
                                        Margin = new Thickness(4, 4, 4, 4),
                                        Style = (Style)TryFindResource("Qualenia.CheckBoxStyle")
                                    };

                                    // Ticked only when the memory's reference list holds this
                                    // source's key and the source is not SOURCE_DISABLED; a null
                                    // reference list leaves every box unticked.
                                    if ((Memory.MemorySourceRefs != null) && (Memory.MemorySourceRefs!.Contains(Sources[i].Key))
                                        && (Sources[i].IsEnabled != CSource.SOURCE_DISABLED))
                                        sourceCheckBox.IsChecked = true;

                                    // Disabled sources still add hidden controls so the later rows
                                    // stay in the same places, unlike always-disabled ones, which
                                    // are skipped.
                                    if (Sources[i].IsEnabled == CSource.SOURCE_DISABLED)
                                    {
                                        sourceTextBlock.Visibility = Visibility.Hidden;
                                        sourceCheckBox.Visibility = Visibility.Hidden;
                                    }

                                    PART_ContentPanelSources.Children.Add(sourceTextBlock);
                                    PART_ContentPanelSources.Children.Add(sourceCheckBox);

                                    // When the memory's IsEnabled is 255, the whole panel is
                                    // disabled as soon as one source is drawn, and each checkbox
                                    // is also disabled and shown at half opacity.
                                    if (Memory.IsEnabled == 255)
                                    {
                                        PART_ContentPanelSources.IsEnabled = false;
                                        sourceCheckBox.IsEnabled = false;
                                        sourceCheckBox.Opacity = 0.5;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
