/*
 * Shows one radio button per zone in Zones and keeps the checked button in step with the
 * CurrentZone byte property in both directions. Setting Zones rebuilds the buttons. Setting
 * CurrentZone checks the matching button, and a checked button writes its key back to CurrentZone
 * and raises ZoneSelectedChanged. Each button's Tag holds the zone key, which is unboxed as a
 * byte, so zone keys must be of type byte. The modify and help buttons from the template only
 * raise ModifyButtonClicked and HelpClicked, and the title and tooltips come from the language
 * pack.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Culture;
using DataModels;
using Help;

namespace Controls
{
    public class ZonePanel : Control, ILanguage
    {
        #region Properties

        #region Title
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register
            (
                "Title",
                typeof(string),
                typeof(ZonePanel),
                new FrameworkPropertyMetadata(string.Empty)
            );

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set { SetValue(TitleProperty, value); }
        }
        #endregion

        #region Zones
        public static readonly DependencyProperty ZonesProperty = DependencyProperty.Register
            (
                "Zones",
                typeof(CZone[]),
                typeof(ZonePanel),
                new FrameworkPropertyMetadata(OnZonesChanged)
            );

        public CZone[] Zones
        {
            get { return (CZone[])GetValue(ZonesProperty); }
            set { SetValue(ZonesProperty, value); }
        }

        private static void OnZonesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ZonePanel).DrawControl();
        }
        #endregion

        #region CurrentZone
        public static readonly DependencyProperty CurrentZoneProperty = DependencyProperty.Register
            (
                "CurrentZone",
                typeof(byte),
                typeof(ZonePanel),
                new FrameworkPropertyMetadata(OnCurrentZoneChanged)
            );

        public byte CurrentZone
        {
            get { return (byte)GetValue(CurrentZoneProperty); }
            set { SetValue(CurrentZoneProperty, value); }
        }

        /// <summary>
        /// Checking the matching button unchecks the others in the same panel. It also raises
        /// Checked, so OnChecked fires ZoneSelectedChanged even for a change made in code, provided
        /// that button was not already checked. If no key matches, the button that was checked
        /// stays checked.
        /// </summary>
        private static void OnCurrentZoneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZonePanel zp = d as ZonePanel;

            if (zp.PART_ContentPanel != null)
            {
                byte zone = (byte)e.NewValue;
                // The foreach casts every child to RadioButton, which holds because DrawControl
                // adds nothing else.
                foreach (RadioButton rb in zp.PART_ContentPanel.Children)
                {
                    // Unboxing with (byte) needs a boxed byte. A key stored as an int, such as 3,
                    // would throw InvalidCastException.
                    if ((byte)rb.Tag == zone)
                        rb.IsChecked = true;
                }
            }
        }
        #endregion
        #endregion
        #region Fields
        private ILanguagePack languagePack;
        #endregion

        #region Ctrl
        private StackPanel PART_ContentPanel;
        private Button PART_ModifyButton;
        private Button PART_HelpButton;
        #endregion

        #region Constructors
        static ZonePanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZonePanel), new FrameworkPropertyMetadata(
                typeof(ZonePanel)));
        }

        public ZonePanel()
        {
            // Zones starts out null, so no buttons are drawn until a zone array is assigned.
            Zones = null;
        }
        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_ContentPanel = Template.FindName("PART_ContentPanel", this) as StackPanel;

            PART_ModifyButton = Template.FindName("PART_ModifyButton", this) as Button;
            if (PART_ModifyButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_ModifyButton, true);
                // The panel is the sender, and the click's routed arguments are passed along.
                PART_ModifyButton.Click += (ls, le) => { ModifyButtonClicked?.Invoke(this, le); };
            }

            PART_HelpButton = Template.FindName("PART_HelpButton", this) as Button;
            if (PART_HelpButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_HelpButton, true);
                // The sender is the help button, and HelpId is read at click time.
                PART_HelpButton.Click += (ls, le) => { HelpClicked?.Invoke(ls, HelpId); };
            }

            // The parts did not exist earlier, so zones or a pack assigned before this point are
            // shown now.
            DrawControl();
            SetToolTips();
        }
        #endregion


        #region Methods

        #region Languages
        private void SetStrings()
        {
            // Without a pack the title keeps its previous text.
            if (LanguagePack == null)
                return;

            Title = CultureManager.GetString(LanguagePack, "13.1");

            SetToolTips();
        }

        private void SetToolTips()
        {
            if (PART_ModifyButton != null)
                PART_ModifyButton.ToolTip = CultureManager.GetString(LanguagePack, "100.10");

            if (PART_HelpButton != null)
                PART_HelpButton.ToolTip = CultureManager.GetString(LanguagePack, "100.12");
        }
        #endregion
        /// <summary>
        /// Refresh del controllo ZonePanel
        /// </summary>
        public void Refresh()
        {
            DrawControl();
        }

        /// <summary>
        /// All radio buttons are rebuilt, so the checked state comes from CurrentZone and is not
        /// carried over from the old buttons.
        /// </summary>
        private void DrawControl()
        {
            if (PART_ContentPanel == null)
                return;

            PART_ContentPanel.Children.Clear();

            if (Zones == null)
                return;

            for (int i = 0; i < Zones.Length; i++)
            {
                RadioButton radioButton = new RadioButton();

                radioButton.Tag = Zones[i].Key;
                // The key is the identity held in Tag; the zone's Tag text is the label shown.
                radioButton.Content = Zones[i].Tag;
                // No group name: the buttons are grouped by their shared parent panel, so checking
                // one unchecks the others.
                radioButton.GroupName = string.Empty;

                radioButton.Width = 72;
                radioButton.Height = 32;
                radioButton.Margin = new Thickness(2);
                radioButton.Foreground = this.Foreground;
                radioButton.FontFamily = this.FontFamily;
                radioButton.FontSize = this.FontSize;

                radioButton.Style = (Style)FindResource("Qualenia.LightRadioButtonStyle");

                // The button is checked before the handler below is attached, so drawing the
                // current zone does not raise ZoneSelectedChanged.
                if ((byte)radioButton.Tag == CurrentZone)
                    radioButton.IsChecked = true;

                radioButton.Checked += OnChecked;

                PART_ContentPanel.Children.Add(radioButton);
            }
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Writing back the value that caused the check leaves CurrentZone unchanged and triggers
        /// no callback, so the two handlers do not loop. On a click, the new value checks a button
        /// that is already checked, which raises no second Checked event.
        /// </summary>
        private void OnChecked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;

            CurrentZone = (byte)rb.Tag;

            ZoneSelectedChanged?.Invoke(this, new EventArgs());
        }
        #endregion

        #region ILanguage
        /// <summary>
        /// Setting the pack refreshes the title and tooltips at once.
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
        #endregion

        #region Events
        /// <summary>
        /// Handler dell'evento per la selezione di una zona
        /// </summary>
        public event EventHandler ZoneSelectedChanged;
        /// <summary>
        /// Handler dell'evento per la selezione del tasto modifica
        /// </summary>
        public event EventHandler ModifyButtonClicked;
        #endregion

        #region Help

        public HelpId HelpId { get; set; }
        public event HelpRequestEventHandler HelpClicked;
        #endregion
    }
}
