/*
 * Lets the user edit the name of each zone in Zones and, on ApplyChanges, writes the edits back
 * and passes each one to TagChangedCommand, one zone at a time. Setting Zones clones every zone
 * into prevZones, which keeps the values from before the edit so that DataChanged can report both
 * old and new. DrawControl builds one grid per zone with a label, a caption and a text box. The
 * text box's Tag is the zone's array index, which ApplyChanges uses to reach Zones and prevZones.
 * The labels use TitleZones and the pack text current at draw time.
 */
using System.Windows.Media;
using System.Windows;
using System.Linq;

using System.Windows.Controls;
using System.Windows.Shapes;
using Culture;
using DataInterfaces;
using DataModels;
using CommandRequest;
using System.Threading;

namespace Controls
{
    class ZonesSettingsPanel : SettingsPanelBase, ILanguage, INotifyDataChanged
    {
        #region Properties

        #region Zones
        public static readonly DependencyProperty ZonesProperty = DependencyProperty.Register
            (
                "Zones",
                typeof(CZone[]),
                typeof(ZonesSettingsPanel),
                new FrameworkPropertyMetadata(OnZonesChanged)
            );

        public CZone[] Zones
        {
            get { return (CZone[])GetValue(ZonesProperty); }
            set { SetValue(ZonesProperty, value); }
        }

        /// <summary>
        /// Cloning rather than copying references keeps later edits to Zones out of prevZones. If
        /// Zones becomes null, prevZones keeps its earlier copies.
        /// </summary>
        private static void OnZonesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZonesSettingsPanel panel = d as ZonesSettingsPanel;

            if (panel.Zones != null)
            {
                // Index i of prevZones matches index i of Zones, which is the index stored in each
                // text box's Tag.
                panel.prevZones = new CZone[panel.Zones.Length];
                for (int i = 0; i < panel.Zones.Length; i++)
                    panel.prevZones[i] = (CZone)panel.Zones[i].Clone();
            }

            panel.DrawControl();
        }
        #endregion
        #region TitleZones
        public static readonly DependencyProperty TitleZonesProperty = DependencyProperty.Register
            (
                "TitleZones",
                typeof(string),
                typeof(ZonesSettingsPanel),
                new FrameworkPropertyMetadata()
            );

        /// <summary>
        /// Used as the prefix of every zone label; only SetStrings sets it.
        /// </summary>
        public string TitleZones
        {
            get { return (string)GetValue(TitleZonesProperty); }
            private set { SetValue(TitleZonesProperty, value); }
        }
        #endregion
        #endregion

        #region Fields 

        private ILanguagePack languagePack;
        /// <summary>
        /// Holds the zone values as last reported. Each entry is updated after its DataChanged
        /// event, so handlers receive the old value alongside the new one.
        /// </summary>
        private CZone[] prevZones;
        
        #endregion

        #region Ctrl
        /// <summary>
        /// Found under the template name "PART_Content", not under this field's name.
        /// </summary>
        public StackPanel PART_ContentPanelZones;
        #endregion

        #region Commands
        /// <summary>
        /// When this is null or cannot execute, ApplyChanges still updates Zones and raises
        /// DataChanged but issues no command.
        /// </summary>
        public RelayCommand<CommandArgsZoneTag> TagChangedCommand { get; set; }
        #endregion

        #region Constructors
        static ZonesSettingsPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZonesSettingsPanel), new FrameworkPropertyMetadata(
                typeof(ZonesSettingsPanel)));
        }

        public ZonesSettingsPanel() : base()
        {
        }
        #endregion

        #region Overrides
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_ContentPanelZones = this.Template.FindName("PART_Content", this) as StackPanel;

            DrawControl();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Every zone is written back and reported, even when its text did not change.
        /// </summary>
        public override void ApplyChanges()
        {
            foreach (UIElement element in PART_ContentPanelZones.Children)
            {
                Grid g = element as Grid;

                if (g != null)
                {
                    // Each grid holds a single TextBox, so each break below only ends this inner
                    // loop and moves on to the next zone.
                    foreach (TextBox tb in g.Children.OfType<TextBox>())
                    {
                        TextBox textBox = tb as TextBox;

                        if (textBox != null)
                        {
                            // This is the int index set in DrawControl; unboxing requires exactly
                            // an int.
                            int zone = (int)textBox.Tag;
                            Zones[zone].Tag = textBox.Text;

                            // Raised before prevZones is updated, so the event carries both the
                            // old and the new value.
                            DataChanged?.Invoke(this, new DataChangedEventArgs(prevZones[zone], Zones[zone]));

                            prevZones[zone].Tag = Zones[zone].Tag;
      
                            if (TagChangedCommand == null)
                                break;

                            CommandArgsZoneTag args = new CommandArgsZoneTag()
                            {
                                ZoneRef = Zones[zone].Key,
                                TagLength = Zones[zone].TagLength,
                                Tag = Zones[zone].Tag
                            };

                            // When the command refuses, this zone's command is skipped, but later
                            // zones are still tried.
                            if (!TagChangedCommand.CanExecute(null))
                            {
                                break;
                            }

                            TagChangedCommand.Execute(args);

                            // Blocks the calling thread after each command. With three zones,
                            // ApplyChanges waits three times WAIT_DELAY_COMMAND_INMS in total, and
                            // on the UI thread the window stops responding meanwhile.
                            Thread.Sleep((int)bitComposer.MainWindow.WAIT_DELAY_COMMAND_INMS);

                            break;
                        }
                    }
                }
            }
        }


        #region Languages
        /// <summary>
        /// No redraw happens here, so labels already built keep the old title until Zones changes
        /// or the template is reapplied.
        /// </summary>
        private void SetStrings()
        {
            if (LanguagePack == null)
                return;

            TitleZones = CultureManager.GetString(LanguagePack, "13.2.1");
        }
        #endregion

        /// <summary>
        /// Rebuilds one grid per zone from scratch, which discards any unapplied text in the old
        /// text boxes.
        /// </summary>
        private void DrawControl()
        {
            if (PART_ContentPanelZones == null)
                return;

            PART_ContentPanelZones.Children.Clear();

            if (Zones == null)
                return;

            for (int i = 0; i < Zones.Length; i++)
            {
                TextBlock zone = new TextBlock();

                zone.Margin = new Thickness(4);
                zone.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                zone.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                // With TitleZones "Zone" and key 2, the label reads "Zone 2"; if no pack has been
                // set, it reads " 2".
                zone.Text = this.TitleZones + " " + Zones[i].Key.ToString();
                zone.FontFamily = FontFamily;
                zone.FontSize = FontSize;
                zone.Foreground = (Brush)FindResource("Qualenia.LightGray.Foreground");

                TextBlock nameTxt = new TextBlock();

                nameTxt.Margin = new Thickness(0, 0, 10, 0);
                nameTxt.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                nameTxt.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                nameTxt.Text = CultureManager.GetString(LanguagePack, "13.2.2");
                nameTxt.FontFamily = FontFamily;
                nameTxt.FontSize = FontSize;
                nameTxt.Foreground = (Brush)FindResource("Qualenia.LightGray.Foreground");

                TextBox name = new TextBox();

                // The index, not the key, is stored so ApplyChanges can address both Zones and
                // prevZones.
                name.Tag = i;
                name.Margin = new Thickness(8);
                name.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                name.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                name.FontFamily = FontFamily;
                name.FontSize = FontSize;
                name.Foreground = (Brush)FindResource("Qualenia.White.Foreground");
                name.Style = (Style)FindResource("Qualenia.TextBoxStyle");
                // Limits typed text to TagLength, the same length that is sent with the command.
                name.MaxLength = Zones[i].TagLength;
                name.Text = Zones[i].Tag;

                Rectangle separator = new Rectangle();

                separator.Margin = new Thickness(0, 8, 0, 8);
                separator.Height = 0.1;

                separator.Fill = (Brush)FindResource("Qualenia.White.Foreground");
                separator.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                Grid g = new Grid();

                RowDefinition hr1 = new RowDefinition();
                RowDefinition hr2 = new RowDefinition();

                ColumnDefinition wc1 = new ColumnDefinition();
                ColumnDefinition wc2 = new ColumnDefinition();
                ColumnDefinition wc3 = new ColumnDefinition();

                // Two auto-height rows, one for the fields and one for the separator, over columns
                // sized 1:1:2.
                hr1.Height = new GridLength(1, GridUnitType.Auto);
                hr2.Height = new GridLength(1, GridUnitType.Auto);

                wc1.Width = new GridLength(1, GridUnitType.Star);
                wc2.Width = new GridLength(1, GridUnitType.Star);
                wc3.Width = new GridLength(2, GridUnitType.Star);


                g.RowDefinitions.Add(hr1);
                g.RowDefinitions.Add(hr2);

                g.ColumnDefinitions.Add(wc1);
                g.ColumnDefinitions.Add(wc2);
                g.ColumnDefinitions.Add(wc3);

                Grid.SetRow(zone, 0);
                Grid.SetColumn(zone, 0);
                g.Children.Add(zone);

                Grid.SetRow(nameTxt, 0);
                Grid.SetColumn(nameTxt, 1);
                g.Children.Add(nameTxt);
                
                Grid.SetRow(name, 0);
                Grid.SetColumn(name, 2);
                g.Children.Add(name);

                Grid.SetRow(separator, 1);
                Grid.SetColumn(separator, 0);
                // The separator spans all three columns under the fields.
                Grid.SetColumnSpan(separator, 3);
                g.Children.Add(separator);

                PART_ContentPanelZones.Children.Add(g);
            }
        }
        #endregion
        #region ILanguage
        /// <summary>
        /// Setting the pack updates TitleZones only; existing labels are not redrawn.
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
        /// Raised once per zone on ApplyChanges, with the earlier copy and the current zone.
        /// </summary>
        public event DataChangedEventHandler DataChanged;
        #endregion
    }
}
