/*
 * Shows one editable row per group and writes edited tags back when ApplyChanges runs. Each row is
 * a label built from TitleGroups and the group's Key, beside a text box holding the group's Tag.
 * Setting Groups clones every group into prevGroups, a parallel array indexed like Groups, and
 * redraws the rows. Applying the template also redraws, since rows can only be built once
 * PART_Content is found. ApplyChanges finds each row's group through the index stored in its text
 * box's Tag; for every changed tag it updates the group, raises DataChanged with the snapshot as
 * old value, refreshes the snapshot and sends TagChangedCommand.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Culture;
using Help;
using CommandRequest;
using DataInterfaces;
using DataModels;

namespace Controls
{
    internal class GroupsSettingsPanel : SettingsPanelBase, ILanguage, INotifyDataChanged
    {
        public static readonly DependencyProperty GroupsProperty =
            DependencyProperty.Register("Groups", typeof(CGroup[]), typeof(GroupsSettingsPanel),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnGroupsChanged)));

        public CGroup[] Groups
        {
            get => (CGroup[])GetValue(GroupsProperty);
            set => SetValue(GroupsProperty, value);
        }

        /// <summary>
        /// A null Groups keeps the previous prevGroups but still clears the drawn rows.
        /// </summary>
        private static void OnGroupsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = d as GroupsSettingsPanel;
            if (panel.Groups != null)
            {
                panel.prevGroups = new CGroup[panel.Groups.Length];
                for (Int32 i = 0; i < panel.Groups.Length; i++)
                    panel.prevGroups[i] = (CGroup)panel.Groups[i].Clone();
            }

            panel.DrawControl();
        }

        public static readonly DependencyProperty TitleGroupsProperty =
            DependencyProperty.Register("TitleGroups", typeof(String), typeof(GroupsSettingsPanel),
                new FrameworkPropertyMetadata());

        /// <summary>
        /// The private setter means only SetStrings assigns it, from the language pack.
        /// </summary>
        public String TitleGroups
        {
            get => (String)GetValue(TitleGroupsProperty);
            private set => SetValue(TitleGroupsProperty, value);
        }

        private ILanguagePack languagePack;

        /// <summary>
        /// A new pack updates TitleGroups but not labels already drawn; those pick up the title at
        /// the next DrawControl.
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

        /// <summary>
        /// Optional; when null, tag edits are reported only through DataChanged.
        /// </summary>
        public RelayCommand<CommandArgsGroupTag> TagChangedCommand { get; set; }

        public event DataChangedEventHandler DataChanged;
        private CGroup[] prevGroups;

        static GroupsSettingsPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GroupsSettingsPanel),
                new FrameworkPropertyMetadata(typeof(GroupsSettingsPanel)));
        }

        public GroupsSettingsPanel() : base()
        {
        }

        /// <summary>
        /// Taken from the template part named PART_Content; it is null until the template is
        /// applied, and DrawControl does nothing while it is null.
        /// </summary>
        public StackPanel PART_ContentPanelGroups;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_ContentPanelGroups = Template.FindName("PART_Content", this) as StackPanel;

            DrawControl();
        }

        /// <summary>
        /// Needs the template applied, since it walks PART_ContentPanelGroups without a null check.
        /// Groups and prevGroups must still hold the entries the rows were drawn for, because
        /// indices come from the text boxes.
        /// </summary>
        public override void ApplyChanges()
        {
            foreach (UIElement uiElement in PART_ContentPanelGroups.Children)
            {
                Grid gridWrapper = uiElement as Grid;
                if (gridWrapper != null)
                {
                    // Each row holds exactly one TextBox, so the break after handling it,
                    // including the unchanged case, ends work on that row only.
                    foreach (TextBox textBox in gridWrapper.Children.OfType<TextBox>())
                    {
                        TextBox tb = textBox as TextBox;
                        if (tb != null)
                        {
                            // DrawControl stored the index as a boxed Int32; unboxing fails for
                            // any other type.
                            Int32 idx = (Int32)tb.Tag;

                            if (Groups[idx].Tag == tb.Text)
                                break;
                            Groups[idx].Tag = tb.Text;

                            // prevGroups[idx] still holds the tag from before this edit, so the
                            // event carries both the old and the new group.
                            DataChanged?.Invoke(this, new DataChangedEventArgs(prevGroups[idx], Groups[idx]));

                            prevGroups[idx].Tag = Groups[idx].Tag;

                            if (TagChangedCommand != null)
                            {
                                var commandArg = new CommandArgsGroupTag()
                                {
                                    GroupRef = Groups[idx].Key,
                                    TagLength = Groups[idx].TagLength,
                                    Tag = Groups[idx].Tag
                                };
                                if (TagChangedCommand.CanExecute(null))
                                {
                                    TagChangedCommand.Execute(commandArg);
                                    // Blocks the calling thread for
                                    // MainWindow.WAIT_DELAY_COMMAND_INMS after each tag sent, so
                                    // applying several changed tags waits once per tag.
                                    System.Threading.Thread.Sleep((Int32)bitComposer.MainWindow.WAIT_DELAY_COMMAND_INMS);
                                }
                            }
                            break;
                        }
                    }
                }
            }
        }

        private void SetStrings()
        {
            if (LanguagePack == null)
                return;

            TitleGroups = CultureManager.GetString(LanguagePack, "16.1.2");
        }

        /// <summary>
        /// Rebuilds all rows from scratch. Without the content panel it does nothing, and a null
        /// Groups leaves the panel empty. FindResource throws if one of the named brushes or styles
        /// is missing.
        /// </summary>
        private void DrawControl()
        {
            if (PART_ContentPanelGroups != null)
            {
                PART_ContentPanelGroups.Children.Clear();

                if (Groups != null)
                {
                    for (Int32 i = 0; i < Groups.Length; i++)
                    {
                        // The label is the title plus the key: a title of "Group" and Key 3 give
                        // "Group 3".
                        var textBlock = new TextBlock()
                        {
                            Margin = new Thickness(4.0),
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            Text = TitleGroups + " " + Groups[i].Key.ToString(),
                            FontFamily = this.FontFamily,
                            FontSize = this.FontSize,
                            Foreground = (Brush)FindResource("Qualenia.LightGray.Foreground")
                        };
                        textBlock.SetValue(Grid.ColumnProperty, 0);

                        // Tag = i links the box back to Groups[i] for ApplyChanges. MaxLength
                        // comes from the group's TagLength, so typed or pasted tags cannot exceed
                        // it.
                        var textBox = new TextBox()
                        {
                            Tag = i,
                            Margin = new Thickness(8.0, 4.0, 4.0, 4.0),
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalContentAlignment = HorizontalAlignment.Left,
                            FontFamily = this.FontFamily,
                            FontSize = this.FontSize,
                            Foreground = (Brush)FindResource("Qualenia.White.Foreground"),
                            Style = (Style)FindResource("Qualenia.TextBoxStyle"),
                            MaxLength = (Int32)Groups[i].TagLength,
                            Text = Groups[i].Tag
                        };
                        textBox.SetValue(Grid.ColumnProperty, 1);

                        Grid gridWrapper = new Grid();

                        // The label column sizes to its text, and the text box takes the remaining
                        // width.
                        ColumnDefinition colDef1 = new ColumnDefinition();
                        ColumnDefinition colDef2 = new ColumnDefinition();
                        colDef1.Width = new GridLength(1.0, GridUnitType.Auto);
                        colDef2.Width = new GridLength(1.0, GridUnitType.Star);

                        gridWrapper.ColumnDefinitions.Add(colDef1);
                        gridWrapper.ColumnDefinitions.Add(colDef2);

                        gridWrapper.Children.Add(textBlock);
                        gridWrapper.Children.Add(textBox);

                        PART_ContentPanelGroups.Children.Add(gridWrapper);
                    }
                }
            }
        }
    }
}
