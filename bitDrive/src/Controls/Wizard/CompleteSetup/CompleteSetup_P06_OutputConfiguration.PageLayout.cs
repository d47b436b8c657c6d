/*
 * Builds the output-configuration page's content at run time inside ContentGrid, in three rows: a
 * legend of colour and speaker symbols, a scrollable strip of car setups, and a scrollable grid
 * with one row per configurable output. Each output row holds a label, its channel type, a
 * channel-name combo, a loudspeaker-model combo, a bridge area and a reset button, all wired to
 * handlers kept elsewhere in the class. The method reads shared state: Outputs,
 * OutputChannelNames, OutputChannelNamesSortedLists, LoudspeakerModels, CarSetupCollection and
 * SelectedCarSetupId. That state must be filled before PlotPageLayout runs, and
 * OutputChannelUIPosition and the name lists are changed as rows are built. After the build, a
 * one-shot LayoutUpdated handler gives focus to the checked car setup.
 */
namespace Controls.Wizard.CompleteSetup
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    using Catalogues;
    using Extensions;
    using Culture;

    /// <summary>
    /// Interaction logic for CompleteSetup_P06_OutputConfiguration.xaml
    /// </summary>
    public partial class CompleteSetup_P06_OutputConfiguration : UserControl, IWizardPage, ILanguage
    {
        #region - Methods -

        /// <summary>
        /// Does nothing unless both Outputs and ContentGrid exist. The three row definitions it
        /// appends are meant to be rows 1, 2 and 3, which holds only if ContentGrid has exactly one
        /// row before the call. Grid.SetRow with an index past the last defined row puts the
        /// element in the last row. Calling the method a second time would add more rows and
        /// subscribe the handlers again.
        /// </summary>
        private void PlotPageLayout()
        {
            if (Outputs != null)
            {
                if (ContentGrid != null)
                {
                    // Legenda
                    ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                    // The legend pairs four symbols with localized labels, each "= " plus a
                    // LanguagePack string: an orange-red square, a green square, a passive two-way
                    // speaker and a coaxial speaker.
                    StackPanel legendaStackPanel = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Stretch, Margin = new Thickness(8, 8, 8, 0) };

                    // when not active
                    Rectangle DisabledOutputRectangle = new Rectangle() { Width = 20, Height = 20, Fill = Brushes.OrangeRed, Visibility = Visibility.Visible, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };

                    legendaStackPanel.Children.Add(DisabledOutputRectangle);

                    TextBlock disabledOutputTextBlock = new TextBlock() { Text = "= " + CultureManager.GetString(LanguagePack, "6.2.2"), Margin = new Thickness(4, 4, 16, 4), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"), TextWrapping = TextWrapping.Wrap };

                    legendaStackPanel.Children.Add(disabledOutputTextBlock);

                    // when active
                    Rectangle EnabledOutputRectangle = new Rectangle() { Width = 20, Height = 20, Fill = Brushes.Green, Visibility = Visibility.Visible, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };

                    legendaStackPanel.Children.Add(EnabledOutputRectangle);

                    TextBlock enabledOutputTextBlock = new TextBlock() { Text = "= " + CultureManager.GetString(LanguagePack, "6.2.5"), Margin = new Thickness(4, 4, 16, 4), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"), TextWrapping = TextWrapping.Wrap };

                    legendaStackPanel.Children.Add(enabledOutputTextBlock);

                    // when active passive2ways
                    CarSetup passiveTwoWaysCarSetup = new CarSetup(0, null);
                    // The throwaway CarSetup built just above is used only as a source of size and
                    // brush resources, so this symbol looks the same as the speakers drawn inside
                    // the car setups. The (double) casts throw if a resource is missing or is not
                    // a double.
                    Speaker PassiveTwoWaysSpeaker = new Speaker()
                    {
                        Width = (double)passiveTwoWaysCarSetup.Resources["Passivecx2Width"],
                        Height = (double)passiveTwoWaysCarSetup.Resources["Passivecx2Height"],
                        BackColor = passiveTwoWaysCarSetup.Resources["Passivecx2Brush"] as SolidColorBrush,
                        ForeColor = passiveTwoWaysCarSetup.Resources["BridgeStrokeBrush"] as SolidColorBrush,
                        Mode = 1,
                        Visibility = Visibility.Visible,
                        Pattern = OutputLoudspeakerType.Passivecx2,
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center
                    };

                    legendaStackPanel.Children.Add(PassiveTwoWaysSpeaker);

                    TextBlock enabledPassiveTwoWaysTextBlock = new TextBlock() { Text = "= " + CultureManager.GetString(LanguagePack, "6.2.3"), Margin = new Thickness(4, 4, 16, 4), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"), TextWrapping = TextWrapping.Wrap };

                    legendaStackPanel.Children.Add(enabledPassiveTwoWaysTextBlock);

                    // when active coaxial
                    CarSetup coaxialCarSetup = new CarSetup(0, null);
                    // Same pattern as the passive two-way symbol, but the width and height both
                    // come from the single CoaxialSize resource, so the symbol is square.
                    Speaker CoaxialSpeaker = new Speaker()
                    {
                        Width = (double)coaxialCarSetup.Resources["CoaxialSize"],
                        Height = (double)coaxialCarSetup.Resources["CoaxialSize"],
                        BackColor = coaxialCarSetup.Resources["CoaxialBrush"] as SolidColorBrush,
                        ForeColor = coaxialCarSetup.Resources["BridgeStrokeBrush"] as SolidColorBrush,
                        Mode = 1,
                        Visibility = Visibility.Visible,
                        Pattern = OutputLoudspeakerType.Coaxial,
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center
                    };

                    legendaStackPanel.Children.Add(CoaxialSpeaker);

                    TextBlock EnabledCoaxialTextBlock = new TextBlock() { Text = "= " + CultureManager.GetString(LanguagePack, "6.2.4"), Margin = new Thickness(4, 4, 16, 4), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"), TextWrapping = TextWrapping.Wrap };

                    legendaStackPanel.Children.Add(EnabledCoaxialTextBlock);

                    // The legend goes into row 1, the first of the rows this method appends.
                    Grid.SetRow(legendaStackPanel, 1);
                    Grid.SetColumn(legendaStackPanel, 0);

                    ContentGrid.Children.Add(legendaStackPanel);

                    ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                    // Thin bordered frame around a scroll viewer that holds the car setups side by
                    // side. The horizontal scroll bar appears only when they do not fit.
                    Border carSetupBorder = new Border()
                    {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        BorderBrush = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                        BorderThickness = new Thickness(0.5),
                        Margin = new Thickness(8, 8, 8, 8),
                        Padding = new Thickness(0, 4, 0, 4)
                    };

                    ScrollViewer carSetupScrollViewer = new ScrollViewer()
                    {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                    };

                    StackPanel carSetupStackPanel = new StackPanel()
                    {
                        Orientation = Orientation.Horizontal,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch
                    };
                    
                    // Each CarSetup is placed straight into the new panel. A WPF element can have
                    // only one parent, so these items must not already sit in another panel.
                    for (int i = 0; i < CarSetupCollection.Count; i++)
                    {
                        // The "carConfiguration" + i name is the key the LayoutUpdated handler
                        // uses to look the control up again. The names and the lookup must stay in
                        // step.
                        CarSetupCollection[i].RadioButtonName = "carConfiguration" + i.ToString();
                        CarSetupCollection[i].GroupName = "OutputConfiguration";
                        // The setup is checked only when its Id equals SelectedCarSetupId. All of
                        // them share the group name "OutputConfiguration" set on the line above.
                        CarSetupCollection[i].IsChecked = SelectedCarSetupId == CarSetupCollection[i].Id;
                        CarSetupCollection[i].Foreground = (Brush)TryFindResource("Qualenia.White.Foreground");
                        CarSetupCollection[i].Margin = new Thickness(2);
                        CarSetupCollection[i].CarSetupCheckedEvent += OnCarSetupChecked;

                        carSetupStackPanel.Children.Add(CarSetupCollection[i]);
                    }

                    carSetupScrollViewer.Content = carSetupStackPanel;

                    carSetupBorder.Child = carSetupScrollViewer;

                    Grid.SetRow(carSetupBorder, 2);
                    Grid.SetColumn(carSetupBorder, 0);

                    ContentGrid.Children.Add(carSetupBorder);

                    // The outputs grid takes the Star row, so it gets all height left over after
                    // the legend and car setup rows.
                    ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                    ScrollViewer outputChannelScrollViewer = new ScrollViewer()
                    {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                        Margin = new Thickness(8, 8, 8, 8)
                    };

                    Grid.SetRow(outputChannelScrollViewer, 3);
                    Grid.SetColumn(outputChannelScrollViewer, 0);

                    ContentGrid.Children.Add(outputChannelScrollViewer);

                    Grid outputChannelGrid = new Grid()
                    {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch
                    };

                    outputChannelScrollViewer.Content = outputChannelGrid;

                    // Six columns, in order: label (90), channel type (Auto), channel-name combo
                    // (200), loudspeaker combo (200), bridge area (150), reset button (rest of the
                    // width).
                    outputChannelGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(90) });
                    outputChannelGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                    outputChannelGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });
                    outputChannelGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });
                    outputChannelGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(150) });
                    outputChannelGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                    // rowCounter counts only the outputs that get a row, while i is the output
                    // index. Example: with outputs 0, 1 and 2 where output 1 is skipped, output 2
                    // lands in grid row 1 with the label number 2 but keeps the suffix 2 in its
                    // control names.
                    int rowCounter = 0;
                    for (int i = 0; i < Outputs.Length; i++)
                    {
                        // Outputs marked OUTPUTCHANNEL_ALWAYS_DISABLED get no grid row, no label
                        // number and no OutputChannelUIPosition entry.
                        if (Outputs[i].IsEnabled == DataModels.COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED)
                            // not configurable = not present into compactConfiguration
                            continue;

                        outputChannelGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                        // The label's Tag holds the grid row, but the combos, bridge panel and
                        // reset button below carry the output index i in their Tags.
                        TextBlock outputNameTextBlock = new TextBlock()
                        {
                            Tag = rowCounter,
                            Name = "outputNameTextBlock" + i.ToString(),
                            Text = CultureManager.GetString(LanguagePack, "6.4") + " " + (rowCounter + 1),
                            Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            TextAlignment = TextAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(4, 4, 4, 4),
                            TextWrapping = TextWrapping.WrapWithOverflow
                        };

                        Grid.SetRow(outputNameTextBlock, rowCounter);
                        Grid.SetColumn(outputNameTextBlock, 0);

                        outputChannelGrid.Children.Add(outputNameTextBlock);

                        OutputChannelType outputChannelType = Outputs[i].GetOutputChannelType();

                        // The type text is added only when the value is a defined enum member with
                        // a non-empty name other than Unknown. Otherwise column 1 stays empty for
                        // that row.
                        if (Enum.IsDefined(typeof(OutputChannelType), outputChannelType))
                        {
                            string outputChannelTypeString = Enum.GetName(typeof(OutputChannelType), outputChannelType);

                            if (!string.IsNullOrEmpty(outputChannelTypeString))
                            {
                                if (outputChannelTypeString != OutputChannelType.Unknown.ToString())
                                {
                                    TextBlock outputChannelTypeTextBlock = new TextBlock()
                                    {
                                        Tag = rowCounter,
                                        Name = "outputChannelTypeTextBlock" + i.ToString(),
                                        Text = "(" + outputChannelTypeString + ")",
                                        Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                                        HorizontalAlignment = HorizontalAlignment.Stretch,
                                        TextAlignment = TextAlignment.Left,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Margin = new Thickness(4, 4, 8, 4),
                                        TextWrapping = TextWrapping.WrapWithOverflow,
                                        FontSize = 10
                                    };

                                    Grid.SetRow(outputChannelTypeTextBlock, rowCounter);
                                    Grid.SetColumn(outputChannelTypeTextBlock, 1);

                                    outputChannelGrid.Children.Add(outputChannelTypeTextBlock);
                                }
                            }
                        }

                        // SHORTCUT save UI index
                        OutputChannelUIPosition.Add(new KeyValuePair<byte, int>(Outputs[i].Key, i));

                        // First throws InvalidOperationException if OutputChannelNamesSortedLists
                        // has no entry whose Key equals i. OutputChannelNames[i] must match one
                        // item's Value, or SelectedValue stays null and the cast to
                        // OutputChannelName further down throws. The combo can be edited only
                        // while SelectedCarSetupId is 0.
                        ComboBox channelNameComboBox = new ComboBox()
                        {
                            Tag = i,
                            Name = "channelNameComboBox" + i.ToString(),
                            ItemsSource = OutputChannelNamesSortedLists.First(o => o.Key == i).Value,
                            SelectedValuePath = "Value",
                            DisplayMemberPath = "Name",
                            SelectedValue = OutputChannelNames[i],
                            IsEnabled = SelectedCarSetupId == 0,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(4, 4, 4, 4),
                            Padding = new Thickness(2, 2, 2, 2),
                            Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                            Background = (Brush)TryFindResource("Qualenia.Main.Background"),
                            Style = (Style)TryFindResource("Qualenia.ComboBoxStyle")
                        };

                        // The handler is attached after SelectedValue is set, so setting up the
                        // initial selection does not run it.
                        channelNameComboBox.SelectionChanged += OutputChannelNameComboBox_SelectionChanged;

                        Grid.SetRow(channelNameComboBox, rowCounter);
                        Grid.SetColumn(channelNameComboBox, 2);

                        outputChannelGrid.Children.Add(channelNameComboBox);

                        // A name other than NotConnected is removed from every other output's list, so
                        // each name can be picked only once. The position j is compared with the
                        // output index i, so the sorted lists are expected to hold one entry per
                        // output, in output order. Removal happens while rows are built, so an
                        // output's list also loses names taken by outputs built after it.
                        if ((OutputChannelName)channelNameComboBox.SelectedValue != OutputChannelName.NotConnected)
                        {
                            for (int j = 0; j < OutputChannelNamesSortedLists.Count; j++)
                            {
                                if (j != i)
                                {
                                    if (OutputChannelNamesSortedLists.ElementAt(j).Value != null)
                                    {
                                        OutputChannelNamesSortedLists.ElementAt(j).Value.Remove((ValueItem)channelNameComboBox.SelectedItem);
                                    }
                                }
                            }
                        }

                        // A null model means this output has no loudspeaker choice. The combo
                        // below is then hidden and disabled. Visibility.Hidden, unlike Collapsed,
                        // keeps its cell's space, so the columns stay aligned.
                        LoudspeakerModel loudspeakerModel = Outputs[i].GetOutputChannelLoudspeakerModel(CultureManager.GetString(LanguagePack, "6.1.1"));

                        // The model list is filtered by the channel name that was just selected,
                        // so it is fixed for the name the row starts with.
                        ComboBox loudspeakerModelComboBox = new ComboBox()
                        {
                            Tag = i,
                            Name = "loudspeakerModelComboBox" + i.ToString(),
                            ItemsSource = GetFilteredLoudspeakerModelCollection((OutputChannelName)channelNameComboBox.SelectedValue),
                            SelectedValuePath = "Id",
                            DisplayMemberPath = "Name",
                            IsEnabled = loudspeakerModel != null,
                            Visibility = loudspeakerModel != null ? Visibility.Visible : Visibility.Hidden,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(8, 4, 4, 4),
                            Padding = new Thickness(2, 2, 2, 2),
                            Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                            Background = (Brush)TryFindResource("Qualenia.Main.Background"),
                            Style = (Style)TryFindResource("Qualenia.ComboBoxStyle")
                        };

                        // With no stored model, the first item of the filtered list is selected.
                        // Otherwise the item whose Id equals LoudspeakerModels[i] is selected, and
                        // none is selected if no Id matches. Both happen before the handler is
                        // attached, so neither runs it.
                        if (string.IsNullOrEmpty(LoudspeakerModels[i]))
                        {
                            loudspeakerModelComboBox.SelectedIndex = 0;
                        }
                        else
                            loudspeakerModelComboBox.SelectedValue = LoudspeakerModels[i];

                        loudspeakerModelComboBox.SelectionChanged += LoudspeakerModelComboBox_SelectionChanged;

                        Grid.SetRow(loudspeakerModelComboBox, rowCounter);
                        Grid.SetColumn(loudspeakerModelComboBox, 3);

                        outputChannelGrid.Children.Add(loudspeakerModelComboBox);

                        // Column 4 holds one of two things. For an output with no bridge partner,
                        // or whose partner has IsEnabled 254, it shows a text block that starts
                        // empty and is filled below if another output bridges onto this one.
                        // Otherwise it shows a label and an on/off switch.
                        StackPanel bridgeStackPanel = new StackPanel()
                        {
                            Tag = i,
                            Name = "bridgeStackPanel" + i.ToString(),
                            Orientation = Orientation.Horizontal,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(0, 0, 0, 0)
                        };

                        // Display BridgeSlave message or BridgeMaster+SlaveButton
                        TextBlock bridgeSlaveDescriptionTextBlock = null;
                        // BridgeConfiguration is used as a 1-based output position: the partner is
                        // read at Outputs[BridgeConfiguration - 1]. The || short-circuits, so that
                        // index is read only when BridgeConfiguration is not 0. The comparison
                        // with Key further down agrees with this lookup only if each output's Key
                        // equals its index plus one.
                        if ((Outputs[i].BridgeConfiguration == 0) || (Outputs[Outputs[i].BridgeConfiguration - 1].IsEnabled == 254))
                        {
                            bridgeSlaveDescriptionTextBlock = new TextBlock()
                            {
                                Tag = i,
                                Name = "bridgeSlaveDescriptionTextBlock" + i.ToString(),
                                Text = string.Empty,
                                Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                                Background = Brushes.Transparent,
                                VerticalAlignment = VerticalAlignment.Center,
                                HorizontalAlignment = HorizontalAlignment.Left,
                                Margin = new Thickness(8, 4, 4, 4)
                            };

                            bridgeStackPanel.Children.Add(bridgeSlaveDescriptionTextBlock);
                        }
                        else
                        {
                            TextBlock bridgeTextBlock = new TextBlock()
                            {
                                Tag = i,
                                Name = "bridgeTextBlock" + i.ToString(),
                                Text = CultureManager.GetString(LanguagePack, "6.2"),
                                Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                                VerticalAlignment = VerticalAlignment.Center,
                                HorizontalAlignment = HorizontalAlignment.Left,
                                Margin = new Thickness(8, 4, 4, 4)
                            };

                            // Like the combos and the reset button, the switch can be used only
                            // while SelectedCarSetupId is 0.
                            SwitchToggleButton bridgeToggleButton = new SwitchToggleButton()
                            {
                                Tag = i,
                                Name = "bridgeSwitchToggleButton" + i.ToString(),
                                IsEnabled = SelectedCarSetupId == 0,
                                Width = 48,
                                Height = 24,
                                Margin = new Thickness(8, 2, 2, 2),
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Style = (Style)TryFindResource("Qualenia.OnOffToggleButtonStyle"),
                            };

                            // The switch starts on only when a partner is set and Bridge is not
                            // BRIDGE_OFF.
                            if ((Outputs[i].BridgeConfiguration != 0) && (Outputs[i].Bridge != DataModels.COutputChannel.BRIDGE_OFF))
                                bridgeToggleButton.IsChecked = true;

                            // Checked and Unchecked share one handler. Both are attached after
                            // IsChecked is set, so the initial state does not run it.
                            bridgeToggleButton.Checked += OnBridgeToggleButton_CheckedUnchecked;
                            bridgeToggleButton.Unchecked += OnBridgeToggleButton_CheckedUnchecked;

                            // keep readability missing Master
                            bridgeStackPanel.IsEnabled =
                                ((OutputChannelName)OutputChannelNames[i] != OutputChannelName.NotConnected) &&
                                (Outputs[Outputs[i].BridgeConfiguration - 1].IsEnabled != 254);


                            bridgeStackPanel.Children.Add(bridgeTextBlock);
                            bridgeStackPanel.Children.Add(bridgeToggleButton);
                        }

                        // The reset button can be used only while SelectedCarSetupId is 0. A row
                        // found below to be bridged onto by another output disables it again.
                        Button resetOutputChannelButton = new Button()
                        {
                            Tag = i,
                            Name = "resetOutputChannelButton" + i.ToString(),
                            IsEnabled = SelectedCarSetupId == 0,
                            Width = 26,
                            Height = 26,
                            Margin = new Thickness(8, 0, 0, 0),
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Center,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            ToolTip = CultureManager.GetString(LanguagePack, "6.6"),
                            Foreground = (Brush)TryFindResource("Qualenia.LightGray.Foreground"),
                            Background = (Brush)TryFindResource("Qualenia.Main.Background"),
                            Style = (Style)TryFindResource("Qualenia.RestoreButtonStyle")
                        };

                        resetOutputChannelButton.Click += ResetOutputChannelButton_Click;

                        // if it's a Master but standBy the code below show the SlaveMessage
                        // if it's a Slave standalone show the message
                        if ((Outputs[i].BridgeConfiguration != 0) ? Outputs[i].Bridge == DataModels.COutputChannel.BRIDGE_ON : false)
                        {
                            // A master keeps its bridge panel usable even when its channel name is
                            // NotConnected, overriding the name test applied when the switch was created.
                            bridgeStackPanel.IsEnabled = true;
                        }
                        else if (Outputs[i].BridgeConfiguration == 0)
                        {
                            // IF it's an existing MASTER, THEN I have to block user inputs on top
                            for (int s = 0; s < Outputs.Length; s++)
                            {
                                // Looks for any output whose BridgeConfiguration equals this
                                // output's Key and whose bridge is on, and stops at the first
                                // match. Since BridgeConfiguration is 0 here, the earlier branch
                                // created bridgeSlaveDescriptionTextBlock, so it is not null.
                                if ((Outputs[s].BridgeConfiguration == Outputs[i].Key) ? Outputs[s].Bridge == DataModels.COutputChannel.BRIDGE_ON : false)
                                {
                                    // The row's own channel-name and loudspeaker combos are hidden
                                    // but keep their space. Its choices are then driven by the
                                    // output that bridges onto it.
                                    channelNameComboBox.Visibility = Visibility.Hidden;
                                    loudspeakerModelComboBox.Visibility = Visibility.Hidden;

                                    bridgeStackPanel.IsEnabled = true;
                                    // rowCounter is appended, not rowCounter + 1. A row labeled 4
                                    // (rowCounter 3) therefore shows 3, the label number of the
                                    // row just above it.
                                    bridgeSlaveDescriptionTextBlock.Text = CultureManager.GetString(LanguagePack, "6.2.1") + " " + rowCounter;

                                    resetOutputChannelButton.IsEnabled = false;

                                    break;
                                }
                            }
                        }

                        Grid.SetRow(bridgeStackPanel, rowCounter);
                        Grid.SetColumn(bridgeStackPanel, 4);

                        outputChannelGrid.Children.Add(bridgeStackPanel);

                        Grid.SetRow(resetOutputChannelButton, rowCounter);
                        Grid.SetColumn(resetOutputChannelButton, 5);

                        outputChannelGrid.Children.Add(resetOutputChannelButton);

                        // Advanced only for rows that were built, so grid rows stay contiguous.
                        rowCounter++;
                    }

                    // Layout loaded fire CarSetup.RadioButtonSelected
                    this.LayoutUpdated += CompleteSetup_P06_OutputConfiguration_LayoutUpdated;
                }
            }
        }

        #endregion - Methods -

        #region - Events Handlers -

        /// <summary>
        /// LayoutUpdated fires on every layout pass of the element tree, not just once. The handler
        /// therefore unsubscribes itself, so focus is moved only after the first pass that follows
        /// PlotPageLayout.
        /// </summary>
        private void CompleteSetup_P06_OutputConfiguration_LayoutUpdated(object sender, EventArgs e)
        {
            if (CarSetupCollection != null)
            {
                for (int i = 0; i < CarSetupCollection.Count; i++)
                {
                    // Looks the radio button up by the "carConfiguration" + i name that
                    // PlotPageLayout gave each CarSetup. A null result is skipped.
                    RadioButton carConfigurationRadioButton = FindChild<RadioButton>(ContentGrid, "carConfiguration" + i.ToString());

                    if (carConfigurationRadioButton != null)
                    {
                        // Only the first checked button gets focus, which brings keyboard focus to
                        // the car setup chosen by SelectedCarSetupId. If none is checked, focus is
                        // left alone.
                        if (carConfigurationRadioButton.IsChecked == true)
                        {
                            carConfigurationRadioButton.Focus();
                            break;
                        }
                    }
                }
            }

            // Removed even when nothing was focused or CarSetupCollection is null, so the handler
            // never runs a second time.
            this.LayoutUpdated -= CompleteSetup_P06_OutputConfiguration_LayoutUpdated;
        }

        #endregion - Events Handlers -
    }
}
