/*
 * Handles the role ("channel name") chosen for each amplifier output on this wizard page, and the
 * side effects of that choice. Each combo box, text block and switch for an output is found in
 * ContentGrid by a fixed name prefix followed by the output's index, and the channel-name combo
 * box also carries that index in its Tag. When a role changes, the handler records it, refreshes
 * that output's loudspeaker model list and bridge controls, and then updates every other output's
 * role list. A role taken by one output leaves the other lists, and a released role returns to
 * them in priority order. Helpers build localized role labels and load the car setups for the
 * connected device from XML catalogue files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Catalogues;
using DataModels;
using Culture;
using Controls.Wizard;
using Controls.Wizard.CompleteSetup;
using System.IO;
using System.Windows.Media.Animation;
using System.Xml;
using Extensions;



namespace Controls.Wizard.CompleteSetup
{
	/// <summary>
	/// Interaction logic for CompleteSetup_P06_OutputConfiguration.xaml
	/// </summary>
	public partial class CompleteSetup_P06_OutputConfiguration : UserControl, IWizardPage, ILanguage
	{
        // Methods

        private int CheckOutputIndex(int outputChannelIndexToCheck)
        {
            // Scans forward from the given index and returns the first output that is neither
            // always disabled nor bridged on the slave side. The starting index must already lie
            // inside Outputs, because it is read before any bound check. Example: with four
            // outputs, starting at 2, where output 2 is always disabled and output 3 is
            // bridge-on-slave, the scan passes the end and returns 0 without testing output 0.
            while (Outputs[outputChannelIndexToCheck].IsEnabled == COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED || Outputs[outputChannelIndexToCheck].Bridge == COutputChannel.BRIDGE_ON_SLAVE)
            {
                outputChannelIndexToCheck++;

                if (outputChannelIndexToCheck >= Outputs.Length)
                {
                    return 0;
                }
            }

            return outputChannelIndexToCheck;
        }

        /// <summary>
        /// The steps run in a fixed order: store the role, update the output, reset its label if it
        /// is unconnected, refill its model list, adjust bridging, sync the other outputs' role
        /// lists, and finally re-evaluate the wizard button. Tag must hold a boxed int, and
        /// SelectedValue must be a boxed byte, or the casts throw.
        /// </summary>
        private void OutputChannelNameComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While any of these collections is still null, a selection event is ignored
            // completely, so nothing is stored or synced.
            if (sender is ComboBox && Outputs != null && OutputChannelNames != null && Groups != null && OutputChannelNamesSortedLists != null)
            {
                ComboBox channelNameComboBox = (ComboBox)sender;

                if ((int)channelNameComboBox.Tag < Outputs.Length)
                {
                    OutputChannelNames[(int)channelNameComboBox.Tag] = (byte)channelNameComboBox.SelectedValue;
                    // The stored byte is cast back to the enum so the output's groups and loud
                    // type follow the newly chosen role.
                    Outputs[(int)channelNameComboBox.Tag].SetOutputChannelGroupsLoudTypeFromName((OutputChannelName)OutputChannelNames[(int)channelNameComboBox.Tag], Groups);
                    
                    if ((byte)channelNameComboBox.SelectedValue == (byte)OutputChannelName.NotConnected)
                    {
                        // An unconnected output gets a generic label: the language-pack entry 6.4
                        // followed by a one-based number taken from its name text block's Tag.
                        // Example: a text block whose Tag is "0" gives "<entry text> 1".
                        TextBlock nameTextBox = FindChild<TextBlock>(ContentGrid, "outputNameTextBlock" + ((int)channelNameComboBox.Tag).ToString());

                        if (nameTextBox != null)
                        {
                            Outputs[(int)channelNameComboBox.Tag].Tag = CultureManager.GetString(LanguagePack, "6.4") + " " + (Convert.ToInt32(nameTextBox.Tag) + 1).ToString();
                        }
                    }

                    // The model list is rebuilt for the new role. Selecting index 0 makes the
                    // first filtered model the current choice, and that raises
                    // LoudspeakerModelComboBox_SelectionChanged, which records it.
                    ComboBox channelNameToClean = FindChild<ComboBox>(ContentGrid, "loudspeakerModelComboBox" + channelNameComboBox.Tag.ToString());
                    channelNameToClean.ItemsSource = GetFilteredLoudspeakerModelCollection((OutputChannelName)((ValueItem)channelNameComboBox.SelectedItem).Value);
                    channelNameToClean.SelectedIndex = 0;

                    SwitchToggleButton bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + channelNameComboBox.Tag.ToString());
                    StackPanel bridgeStackPanel = FindChild<StackPanel>(ContentGrid, "bridgeStackPanel" + channelNameComboBox.Tag.ToString());

                    // The bridge controls are touched only if the bridge panel exists and the
                    // output supports bridging at all.
                    if (bridgeStackPanel != null && Outputs[(int)channelNameComboBox.Tag].BridgeConfiguration != COutputChannel.BRIDGE_NOT_AVAILABLE) // 2 canales bridged only
                    {
                        // For NotConnected, the switch is unchecked before the panel is disabled,
                        // so bridging is turned off rather than just locked in its current state.
                        if ((byte)channelNameComboBox.SelectedValue == (byte)OutputChannelName.NotConnected)
                        {
                            if(bridgeSwitchToggleButton != null)
                            {
                                if (bridgeSwitchToggleButton.IsChecked.Value)
                                {
                                    bridgeSwitchToggleButton.IsChecked = false;
                                }
                            }

                            bridgeStackPanel.IsEnabled = false;
                        }
                        else
                        {
                            // SelectedCarSetupId 0 matches the entry with no XML node that
                            // InitializeCarSetupCollection always adds first. Only in that case
                            // can the user change bridging. With a loaded car setup, both the
                            // panel and the switch are locked.
                            if(SelectedCarSetupId == 0)
                            {
                                bridgeStackPanel.IsEnabled = true;
                                bridgeSwitchToggleButton.IsEnabled = true;
                            }
                            else
                            {
                                bridgeStackPanel.IsEnabled = false;
                                bridgeSwitchToggleButton.IsEnabled = false;
                            }
                        }
                    }

                    // On a first selection there is no previous role, so RemovedItems is empty and
                    // the other outputs' lists are left unchanged.
                    if (e.RemovedItems.Count > 0)
                    {
                        UpdateOutputChannelNamesSortedLists(channelNameComboBox, (ValueItem)e.RemovedItems[0]);
                    }
                    

                    // The wizard button's enabled state is recomputed after every role change,
                    // whatever the outcome of the steps above.
                    Wizard.Button1.IsEnabled = CheckConfiguration();
                }
            }
        }

        /// <summary>
        /// Each other enabled output's list is found through OutputChannelNamesSortedLists by its
        /// output index. First throws if no entry has that key. The current combo box is excluded
        /// by comparing names. Examples: going from NotConnected to role A removes A from the other
        /// lists. Going from A to NotConnected puts A back. Going from A to B puts A back and
        /// removes B. NotConnected itself is never inserted or removed here, so it stays in every
        /// list. Nothing runs if the combo box has no selected item.
        /// </summary>
        private void UpdateOutputChannelNamesSortedLists(ComboBox currentChannelNameComboBox, ValueItem removedItem)
        {
            ValueItem selectedItem = (ValueItem)currentChannelNameComboBox.SelectedItem;

            if (selectedItem != null)
            {
                // Se remueve para todos los otros channelNameComboBox, en el caso que el seleccionado sea del enum "NotConnected", en caso contrario si iu en oms, se remueve, 
                // si el enum seleccionado es "NotConnected" , se inserta el removedItem. Y si este no es oms, se inserta en orden segun la prioridad. 
                // por ultimo hay que remover selectedItem del orden que corresponda en la otra lista sortedList. 
                for (int i = 0; i < Outputs.Length; ++i)
                {
                    // Always-disabled outputs have no list to keep in step. Outputs bridged on the
                    // slave side are still updated.
                    if (Outputs[i].IsEnabled != COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED)
                    {
                        ComboBox toUpdate_channelNameComboBox = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + i.ToString());

                        if (toUpdate_channelNameComboBox != null && toUpdate_channelNameComboBox.Name != currentChannelNameComboBox.Name)
                        {
                            // En el caso que el enum que se removio sea el NotConnected, es que se habilito uno antes deshabilitado lo que significa que se puede agregar. 
                            if (removedItem.Value == (byte)OutputChannelName.NotConnected)
                            {
                                // Removing an item that a list does not hold leaves that list
                                // unchanged.
                                OutputChannelNamesSortedLists.ToList().First(o => o.Key == i).Value.Remove(selectedItem);
                            }
                            else
                            {
                                // Si el enum seleccionado es el NotConnected, solo se habilitan para todas las otras listas, excepto para la de el comboBox iterado . 
                                if (selectedItem.Value == (byte)OutputChannelName.NotConnected)
                                {
                                    // The released role may still be refused for this output by
                                    // the cut-frequency rule in InsertItem_OrderSortedList.
                                    InsertItem_OrderSortedList(i, OutputChannelNamesSortedLists.ToList().First(o => o.Key == i).Value, removedItem);
                                }
                                else
                                {
                                    // En cambio cuando el enum selecionado no es el NotConnected, en el caso que el removedItem sea un oms, sera insertado, 
                                    // en el caso contrario sera eliminado. 
                                    InsertItem_OrderSortedList(i, OutputChannelNamesSortedLists.ToList().First(o => o.Key == i).Value, removedItem);

                                    // The insert runs before the remove. The released role and the
                                    // newly taken role are different items, so their order within
                                    // the list does not matter.
                                    OutputChannelNamesSortedLists.ToList().First(o => o.Key == i).Value.Remove(selectedItem);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps each list in ascending Priority order. Returns false only when the collection or
        /// the item is null. Returns true both when the item is inserted and when the cut-frequency
        /// rule keeps it out. The method does not check for duplicates, so an item that is already
        /// present is inserted a second time.
        /// </summary>
        private bool InsertItem_OrderSortedList(int outputIndex, ObservableCollection<ValueItem> collection, ValueItem item)
        {
            if (collection != null && item != null)
            {
                // Outputs whose info gives an upper cut above 0 and at most 500, with the lower
                // cut below it, take back only NotConnected and the three subwoofers.
                // Any other item is reported as handled but kept out of that list.
                if(outputIndex < Outputs.Length && Outputs[outputIndex].Info != null)
                {
                    // Both cut frequencies come from the output's Info. The rule below applies
                    // only when Info is present and the index is within Outputs.
                    Outputs[outputIndex].GetInfoOutputChannelCutFrequency(out float lowCut, out float highCut);
                    if(highCut > 0 && highCut <= 500)
                    {
                        if(lowCut < highCut)
                        {
                            if (item.Value != (byte)OutputChannelName.NotConnected &&
                                item.Value != (byte)OutputChannelName.SubwooferLeft &&
                                item.Value != (byte)OutputChannelName.SubwooferRight &&
                                item.Value != (byte)OutputChannelName.SubwooferCenter)
                            {
                                return true;
                            }
                        }
                    }
                }
                
                for (int i = 0; i < collection.Count; ++i)
                {
                    // The item goes in front of the first entry whose Priority is equal or
                    // greater, so it lands ahead of any equal priorities. Example: priorities [1,
                    // 3, 5] with a new item of priority 3 become [1, 3(new), 3, 5].
                    if (item.Priority <= collection[i].Priority)
                    {
                        collection.Insert(i, item);
                        return true;
                    }
                }

                // The item is appended when the list is empty or every existing priority is lower.
                // Example: priority 7 into [1, 3, 5] gives [1, 3, 5, 7].
                collection.Add(item);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Tag holds the output index. Only a change that adds exactly one item is handled, so a
        /// change that only clears the selection is ignored. The model id is always recorded in
        /// LoudspeakerModels, but it is pushed to the output only while the combo box is enabled. A
        /// disabled combo box therefore updates the page's record without changing the output.
        /// </summary>
        private void LoudspeakerModelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Outputs != null && LoudspeakerModelCollection != null)
            {
                ComboBox loudspeakerModelComboBox = (ComboBox)sender;

                if ((int)loudspeakerModelComboBox.Tag < Outputs.Length && e.AddedItems.Count == 1)
                {
                    LoudspeakerModels[(int)loudspeakerModelComboBox.Tag] = ((LoudspeakerModel)e.AddedItems[0]).Id;

                    if (loudspeakerModelComboBox.IsEnabled)
                    {
                        Outputs[(int)loudspeakerModelComboBox.Tag].SetOutputLoudspeakerModel(((LoudspeakerModel)loudspeakerModelComboBox.SelectedItem).Id);
                    }
                }
            }
        }

        private void ResetOutputChannelButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button && Outputs != null)
            {
                Button buttonSender = sender as Button;

                // The Tag range check keeps the name lookup within the outputs that actually
                // exist.
                if ((int)buttonSender.Tag >= 0 && (int)buttonSender.Tag < Outputs.Length)
                {
                    ComboBox channelNameComboBox = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + ((int)buttonSender.Tag).ToString());

                    if (channelNameComboBox != null)
                    {
                        // Setting SelectedValue raises OutputChannelNameComboBox_SelectionChanged,
                        // which releases the old role and turns bridging off. An output that is
                        // already NotConnected raises nothing.
                        channelNameComboBox.SelectedValue = (byte)OutputChannelName.NotConnected;
                    }
                }
            }
        }

        /// <summary>
        /// Each role reads its own language-pack entry for the current LanguagePack, so labels
        /// follow the active language. A role added to OutputChannelName without a matching case
        /// here is shown as an empty string.
        /// </summary>
        public string GetOutputChannelNameString(byte channelName)
		{
            switch (channelName)
			{
			// NotConnected shows its full text, and every other role shows the acronym part of its
			// text. An unknown value gives an empty string.
			case (byte)OutputChannelName.NotConnected:
                return CultureManager.GetString(LanguagePack, "6.3.1");

			case (byte)OutputChannelName.FrontLeftFullRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.2"));
				
			case (byte)OutputChannelName.FrontLeftSuperTweeter:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.3"));
				
			case (byte)OutputChannelName.FrontLeftTweeter:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.4"));
				
			case (byte)OutputChannelName.FrontLeftMidRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.5"));
				
			case (byte)OutputChannelName.FrontLeftWoofer:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.6"));
				
			case (byte)OutputChannelName.FrontLeftWideRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.7"));
				
			case (byte)OutputChannelName.FrontLeftCoaxial:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.8"));
				
			case (byte)OutputChannelName.FrontLeftPassivecx2:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.9"));
				
			case (byte)OutputChannelName.FrontLeftPassivecx3:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.10"));
				
			case (byte)OutputChannelName.FrontRightFullRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.11"));
				
			case (byte)OutputChannelName.FrontRightSuperTweeter:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.12"));
				
			case (byte)OutputChannelName.FrontRightTweeter:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.13"));
				
			case (byte)OutputChannelName.FrontRightMidRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.14"));
				
			case (byte)OutputChannelName.FrontRightWoofer:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.15"));
				
			case (byte)OutputChannelName.FrontRightWideRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.16"));
				
			case (byte)OutputChannelName.FrontRightCoaxial:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.17"));
				
			case (byte)OutputChannelName.FrontRightPassivecx2:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.18"));
				
			case (byte)OutputChannelName.FrontRightPassivecx3:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.19"));
				
			case (byte)OutputChannelName.FrontCenterFullRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.20"));
				
			case (byte)OutputChannelName.FrontCenterTweeter:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.21"));
				
			case (byte)OutputChannelName.FrontCenterMidRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.22"));
				
			case (byte)OutputChannelName.FrontCenterWoofer:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.23"));
				
			case (byte)OutputChannelName.FrontCenterWideRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.24"));
				
			case (byte)OutputChannelName.FrontCenterCoaxial:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.25"));
				
			case (byte)OutputChannelName.FrontCenterPassivecx2:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.26"));
				
			case (byte)OutputChannelName.FrontCenterPassivecx3:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.27"));
				
			case (byte)OutputChannelName.RearLeftFullRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.28"));
				
			case (byte)OutputChannelName.RearLeftTweeter:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.29"));
				
			case (byte)OutputChannelName.RearLeftMidRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.30"));
				
			case (byte)OutputChannelName.RearLeftWoofer:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.31"));
				
			case (byte)OutputChannelName.RearLeftWideRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.32"));
				
			case (byte)OutputChannelName.RearLeftCoaxial:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.33"));
				
			case (byte)OutputChannelName.RearLeftPassivecx2:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.34"));
				
			case (byte)OutputChannelName.RearLeftPassivecx3:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.35"));
				
			case (byte)OutputChannelName.RearRightFullRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.36"));
				
			case (byte)OutputChannelName.RearRightTweeter:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.37"));
				
			case (byte)OutputChannelName.RearRightMidRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.38"));
				
			case (byte)OutputChannelName.RearRightWoofer:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.39"));
				
			case (byte)OutputChannelName.RearRightWideRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.40"));
				
			case (byte)OutputChannelName.RearRightCoaxial:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.41"));
				
			case (byte)OutputChannelName.RearRightPassivecx2:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.42"));
				
			case (byte)OutputChannelName.RearRightPassivecx3:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.43"));
				
			case (byte)OutputChannelName.RearCenterFullRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.44"));
				
			case (byte)OutputChannelName.RearCenterTweeter:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.45"));
				
			case (byte)OutputChannelName.RearCenterMidRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.46"));
				
			case (byte)OutputChannelName.RearCenterWoofer:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.47"));
				
			case (byte)OutputChannelName.RearCenterWideRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.48"));
				
			case (byte)OutputChannelName.RearCenterCoaxial:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.49"));
				
			case (byte)OutputChannelName.RearCenterPassivecx2:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.50"));
				
			case (byte)OutputChannelName.RearCenterPassivecx3:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.51"));
                
			case (byte)OutputChannelName.SubwooferLeft:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.52"));
				
			case (byte)OutputChannelName.SubwooferRight:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.53"));

			case (byte)OutputChannelName.SubwooferCenter:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.54"));
				
			case (byte)OutputChannelName.SurroundFrontLeftWideRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.55"));
				
			case (byte)OutputChannelName.SurroundFrontRightWideRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.56"));
				
			case (byte)OutputChannelName.SurroundRearLeftWideRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.57"));
				
			case (byte)OutputChannelName.SurroundRearRightWideRange:
				return GetAcronym(CultureManager.GetString(LanguagePack, "6.3.58"));
				
			default:
				return string.Empty;
			}
		}

        /// <summary>
        /// Returns the first comma-, tab- or newline-separated part of a language-pack entry, with
        /// spaces trimmed. Example: "Front Left Tweeter, FLT" gives "Front Left Tweeter". Null or
        /// empty input gives an empty string.
        /// </summary>
        private string GetName(string dictionaryOutputChannelString)
        {
            if (!string.IsNullOrEmpty(dictionaryOutputChannelString))
            {
                string[] strings = dictionaryOutputChannelString.Split(new Char[] { ',', '\t', '\n' });

                if (strings != null && strings.Length > 0)
                {
                    return strings[0].Trim();
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Returns the second separated part, trimmed, or the whole trimmed text when there is no
        /// separator. Parts after the second are ignored. Examples: "Front Left Tweeter, FLT" gives
        /// "FLT", and "Tweeter" gives "Tweeter". "A,,B" gives an empty string, because the second
        /// part is empty.
        /// </summary>
        private string GetAcronym(string dictionaryOutputChannelString)
        {
            if (!string.IsNullOrEmpty(dictionaryOutputChannelString))
            {
                string[] strings = dictionaryOutputChannelString.Split(new Char[] { ',', '\t', '\n' });

                if (strings != null && strings.Length > 0)
                {
                    if (strings.Length > 1)
                    {
                        return strings[1].Trim();
                    }
                    else
                    {
                        return strings[0].Trim();
                    }
                    
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Rebuilds CarSetupCollection from scratch on each call, so any earlier entries are
        /// discarded.
        /// </summary>
        private void InitializeCarSetupCollection()
        {
            CarSetupCollection = new List<CarSetup>(); 
            // This id-0 entry with no XML node is always first, even when there is no device or no
            // catalogue file. The selection logic treats id 0 as the state where bridging stays
            // editable.
            CarSetupCollection.Add(new CarSetup(0, null));
            
            if(Device != null)
            {
                // Every .xml file in the Configurations folder under the catalogues path is read.
                // A file's root element must be named Models.
                string folderPath = Path.Combine(CataloguesHelper.CATALOGUES_PATH, "Configurations");

                // The empty catch swallows any exception: a missing folder, unreadable XML or a
                // missing node or attribute. The scan stops at that point, and the setups already
                // added are kept.
                try
                {
                    foreach (string filePath in Directory.EnumerateFiles(folderPath, "*.xml"))
                    {
                        XmlDocument itemContentXml = new XmlDocument();
                        string xmlContent = File.ReadAllText(filePath);
                        itemContentXml.LoadXml(xmlContent);

                        XmlNode modelsNode = itemContentXml.SelectSingleNode("Models");
                        for (int i = 0; i < modelsNode.ChildNodes.Count; i++)
                        {
                            XmlNode modelNode = modelsNode.ChildNodes[i];
                            // Every child of Models must carry a ProductCode attribute, because it
                            // is read before the node name is checked. A child without one throws,
                            // and the scan ends in the catch.
                            string productCode = modelNode.Attributes["ProductCode"].Value;

                            if (modelNode.Name == "Model" && productCode == Device.ProductCode)
                            {
                                for(int j = 0; j < modelNode.ChildNodes.Count; ++j)
                                {
                                    // Each child of a matching Model becomes a setup numbered from
                                    // 1. Numbering restarts at 1 for each matching Model, so two
                                    // matches produce duplicate ids. The byte cast wraps, so the
                                    // 256th child (j = 255) gets id 0.
                                    CarSetup carsSetup = new CarSetup((byte)(j + 1), modelNode.ChildNodes[j]);
                                    CarSetupCollection.Add(carsSetup);
                                }
                            }
                        }
                    }
                }
                catch { }
                
            }
        }

	}

}
