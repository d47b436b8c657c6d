/*
 * Builds the data shown by the output-configuration wizard page and keeps its controls in step
 * when channels are bridged. InitializeOutputChannelNameCollection fills one master list of
 * localized channel names, then derives one list per output from it: null for outputs that are
 * always disabled, and a short list for outputs whose cut frequencies fit the low-band test. The
 * bridge toggle handler writes the Bridge state into the Outputs array and finds the partner
 * channel's controls by name prefix through FindChild. It then hides or restores those controls
 * and sets the partner's label. GetFilteredLoudspeakerModelCollection narrows the loudspeaker
 * catalog to the type mapped from a channel name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Catalogues;
using Culture;
using DataModels;
using Extensions;

namespace Controls.Wizard.CompleteSetup
{
    /// <summary>
    /// Logica di interazione per CompleteSetup_P06_OutputConfiguration.xaml
    /// </summary>
    public partial class CompleteSetup_P06_OutputConfiguration : UserControl, IWizardPage, ILanguage
    {
        #region Private methods

        /// <summary>
        /// Builds the master channel-name list, then one list per output from it. Each ValueItem
        /// takes a code value, a localized name from LanguagePack (keys "6.3.1" to "6.3.58") and a
        /// running position from 0 to 57, which matches the banner number above each entry. The
        /// code values are not contiguous, so position and value must not be confused.
        /// </summary>
        private void InitializeOutputChannelNameCollection()
        {
            // A new collection replaces any earlier one, so each call reads the current
            // LanguagePack strings again rather than appending duplicates.
            OutputChannelNameCollection = new ObservableCollection<ValueItem>();

            // Any exception in the block below is swallowed by the catch at the end. The lists are
            // then left as far as they had been built.
            try
            {
                ///////////
                // 0 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(0, GetName(CultureManager.GetString(LanguagePack, "6.3.1")), 0));
                ///////////
                // 1 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(16, GetName(CultureManager.GetString(LanguagePack, "6.3.2")), 1));
                ///////////
                // 2 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(17, GetName(CultureManager.GetString(LanguagePack, "6.3.3")), 2));
                ///////////
                // 3 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(18, GetName(CultureManager.GetString(LanguagePack, "6.3.4")), 3));
                ///////////
                // 4 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(19, GetName(CultureManager.GetString(LanguagePack, "6.3.5")), 4));
                ///////////
                // 5 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(20, GetName(CultureManager.GetString(LanguagePack, "6.3.6")), 5));
                ///////////
                // 6 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(22, GetName(CultureManager.GetString(LanguagePack, "6.3.7")), 6));
                ///////////
                // 7 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(23, GetName(CultureManager.GetString(LanguagePack, "6.3.8")), 7));
                ///////////
                // 8 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(24, GetName(CultureManager.GetString(LanguagePack, "6.3.9")), 8));
                ///////////
                // 9 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(25, GetName(CultureManager.GetString(LanguagePack, "6.3.10")), 9));
                ///////////
                // 10 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(32, GetName(CultureManager.GetString(LanguagePack, "6.3.11")), 10));
                ///////////
                // 11 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(33, GetName(CultureManager.GetString(LanguagePack, "6.3.12")), 11));
                ///////////
                // 12 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(34, GetName(CultureManager.GetString(LanguagePack, "6.3.13")), 12));
                ///////////
                // 13 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(35, GetName(CultureManager.GetString(LanguagePack, "6.3.14")), 13));
                ///////////
                // 14 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(36, GetName(CultureManager.GetString(LanguagePack, "6.3.15")), 14));
                ///////////
                // 15 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(38, GetName(CultureManager.GetString(LanguagePack, "6.3.16")), 15));
                ///////////
                // 16 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(39, GetName(CultureManager.GetString(LanguagePack, "6.3.17")), 16));
                ///////////
                // 17 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(40, GetName(CultureManager.GetString(LanguagePack, "6.3.18")), 17));
                ///////////
                // 18 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(41, GetName(CultureManager.GetString(LanguagePack, "6.3.19")), 18));
                ///////////
                // 19 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(48, GetName(CultureManager.GetString(LanguagePack, "6.3.20")), 19));
                ///////////
                // 20 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(50, GetName(CultureManager.GetString(LanguagePack, "6.3.21")), 20));
                ///////////
                // 21 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(51, GetName(CultureManager.GetString(LanguagePack, "6.3.22")), 21));
                ///////////
                // 22 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(52, GetName(CultureManager.GetString(LanguagePack, "6.3.23")), 22));
                ///////////
                // 23 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(54, GetName(CultureManager.GetString(LanguagePack, "6.3.24")), 23));
                ///////////
                // 24 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(55, GetName(CultureManager.GetString(LanguagePack, "6.3.25")), 24));
                ///////////
                // 25 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(56, GetName(CultureManager.GetString(LanguagePack, "6.3.26")), 25));
                ///////////
                // 26 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(57, GetName(CultureManager.GetString(LanguagePack, "6.3.27")), 26));
                ///////////
                // 27 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(64, GetName(CultureManager.GetString(LanguagePack, "6.3.28")), 27));
                ///////////
                // 28 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(66, GetName(CultureManager.GetString(LanguagePack, "6.3.29")), 28));
                ///////////
                // 29 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(67, GetName(CultureManager.GetString(LanguagePack, "6.3.30")), 29));
                ///////////
                // 30 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(68, GetName(CultureManager.GetString(LanguagePack, "6.3.31")), 30));
                ///////////
                // 31 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(70, GetName(CultureManager.GetString(LanguagePack, "6.3.32")), 31));
                ///////////
                // 32 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(71, GetName(CultureManager.GetString(LanguagePack, "6.3.33")), 32));
                ///////////
                // 33 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(72, GetName(CultureManager.GetString(LanguagePack, "6.3.34")), 33));
                ///////////
                // 34 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(73, GetName(CultureManager.GetString(LanguagePack, "6.3.35")), 34));
                ///////////
                // 35 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(80, GetName(CultureManager.GetString(LanguagePack, "6.3.36")), 35));
                ///////////
                // 36 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(82, GetName(CultureManager.GetString(LanguagePack, "6.3.37")), 36));
                ///////////
                // 37 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(83, GetName(CultureManager.GetString(LanguagePack, "6.3.38")), 37));
                ///////////
                // 38 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(84, GetName(CultureManager.GetString(LanguagePack, "6.3.39")), 38));
                ///////////
                // 39 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(86, GetName(CultureManager.GetString(LanguagePack, "6.3.40")), 39));
                ///////////
                // 40 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(87, GetName(CultureManager.GetString(LanguagePack, "6.3.41")), 40));
                ///////////
                // 41 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(88, GetName(CultureManager.GetString(LanguagePack, "6.3.42")), 41));
                ///////////
                // 42 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(89, GetName(CultureManager.GetString(LanguagePack, "6.3.43")), 42));
                ///////////
                // 43 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(96, GetName(CultureManager.GetString(LanguagePack, "6.3.44")), 43));
                ///////////
                // 44 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(98, GetName(CultureManager.GetString(LanguagePack, "6.3.45")), 44));
                ///////////
                // 45 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(99, GetName(CultureManager.GetString(LanguagePack, "6.3.46")), 45));
                ///////////
                // 46 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(100, GetName(CultureManager.GetString(LanguagePack, "6.3.47")), 46));
                ///////////
                // 47 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(102, GetName(CultureManager.GetString(LanguagePack, "6.3.48")), 47));
                ///////////
                // 48 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(103, GetName(CultureManager.GetString(LanguagePack, "6.3.49")), 48));
                ///////////
                // 49 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(104, GetName(CultureManager.GetString(LanguagePack, "6.3.50")), 49));
                ///////////
                // 50 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(105, GetName(CultureManager.GetString(LanguagePack, "6.3.51")), 50));
                ///////////
                // 51 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(117, GetName(CultureManager.GetString(LanguagePack, "6.3.52")), 51));
                ///////////
                // 52 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(133, GetName(CultureManager.GetString(LanguagePack, "6.3.53")), 52));
                ///////////
                // 53 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(149, GetName(CultureManager.GetString(LanguagePack, "6.3.54")), 53));
                ///////////
                // 54 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(166, GetName(CultureManager.GetString(LanguagePack, "6.3.55")), 54));
                ///////////
                // 55 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(182, GetName(CultureManager.GetString(LanguagePack, "6.3.56")), 55));
                ///////////
                // 56 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(198, GetName(CultureManager.GetString(LanguagePack, "6.3.57")), 56));
                ///////////
                // 57 //
                ///////////
                OutputChannelNameCollection.Add(new ValueItem(214, GetName(CultureManager.GetString(LanguagePack, "6.3.58")), 57));

                /////////////////
                // FILTER LIST //
                /////////////////

                OutputChannelNamesSortedLists = new SortedList<int, ObservableCollection<ValueItem>>();

                // When Outputs is null, only the master list is built and the sorted list stays
                // empty.
                if (Outputs != null)
                    for (int i = 0; i < Outputs.Length; i++)
                    {
                        // Outputs flagged as always disabled get a null entry rather than no
                        // entry, so every index from 0 to Outputs.Length - 1 is present as a key.
                        if (Outputs[i].IsEnabled == COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED)
                        {
                            // Readers of OutputChannelNamesSortedLists must treat a null value as
                            // "no choices" for that output.
                            OutputChannelNamesSortedLists.Add(i, null);
                        }
                        else
                        {
                            // Each enabled output gets its own copy, so removing items for one
                            // output never alters the master list or another output's list.
                            OutputChannelNamesSortedLists.Add(i, new ObservableCollection<ValueItem>(OutputChannelNameCollection));

                            // FILTRO
                            if (Outputs[i].Info != null)
                            {
                                // The low and high cut frequencies are read from the channel's
                                // Info through out parameters.
                                COutputChannelExtension.GetInfoOutputChannelCutFrequency(Outputs[i], out Single fCutLow, out Single fCutHi);
                                // The list is narrowed only for a valid band with its top at or
                                // below 500. For example, low 20 and high 200 narrows the list.
                                // High 0, or high 800, keeps the full list, and so does low 300
                                // with high 200.
                                if (fCutHi > 0 && fCutHi <= 500 && fCutLow < fCutHi)
                                {
                                    // The narrowed list starts again from a fresh copy of the
                                    // master list, not from the copy added for this index above.
                                    ObservableCollection<ValueItem> lst = new ObservableCollection<ValueItem>(OutputChannelNameCollection);
                                    // The loop walks backwards so that removing item j does not
                                    // shift items that are still to be visited.
                                    for (int j = lst.Count - 1; j >= 0; j--)
                                    {
                                        // Only the entries with values 0, 117, 133 and 149
                                        // survive, so a restricted output offers four choices.
                                        if (lst[j].Value != 0 && lst[j].Value != 117 && lst[j].Value != 133 && lst[j].Value != 149)
                                        {
                                            // The call removes the item at j by value. That is the
                                            // same item, because each ValueItem object appears
                                            // once in the list.
                                            lst.Remove(lst[j]);
                                        }
                                    }
                                    // SortedList.Add throws on an existing key, so the full-list
                                    // entry for i is removed before the narrowed one is added.
                                    OutputChannelNamesSortedLists.Remove(i);
                                    OutputChannelNamesSortedLists.Add(i, new ObservableCollection<ValueItem>(lst));
                                }
                            }
                        }
                    }
            }
            catch
            {
                // On failure, outputs after the failing index get no key at all. This differs from
                // the null entry used for disabled outputs.
                return;
            }
        }

        /// <summary>
        /// Loads the loudspeaker catalog and passes it the localized "6.1.1" text.
        /// GetFilteredLoudspeakerModelCollection uses the same key for its placeholder entry.
        /// </summary>
        private void InitializeLoudspeakerModelCollection()
        {
            try
            {
                LoudspeakerModelCollection = CataloguesHelper.GetLoudspeakerModelCatalog(CultureManager.GetString(LanguagePack, "6.1.1"));
            }
            catch
            {
                // On failure the previous LoudspeakerModelCollection is kept unchanged, and it may
                // still be null.
                return;
            }
        }

        /////////////

        private void OnBridgeToggleButton_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // Handles both Checked and Unchecked. The button's Tag holds the master output's
            // position in Outputs, and the button's state is copied to the master and its bridge
            // partner.
            Int32 index;
            // Senders of any other type are ignored.
            if (sender is SwitchToggleButton)
            {
                index = Convert.ToInt32(((SwitchToggleButton)sender).Tag);
                // Checked becomes 1 and unchecked becomes 0. This byte is stored directly as the
                // master's Bridge value.
                Byte onOff = ((SwitchToggleButton)sender).IsChecked.Value ? (Byte)1 : (Byte)0;
                // Out-of-range positions are ignored. The check covers only the upper bound.
                if (index >= Outputs.Length)
                    return;
                // A BridgeConfiguration of 0 means the output has no partner, so there is nothing
                // to update.
                if (Outputs[index].BridgeConfiguration == 0)
                    return;
                // Looks up the master's name label by prefix. Its Tag is used below to number the
                // master in the partner's description.
                TextBlock masterNameTextBlock = FindChild<TextBlock>(ContentGrid, $"outputNameTextBlock{index}");
                // The master's Bridge is written before the partner is looked up. If the lookup
                // fails, the master keeps the new state while the partner does not.
                Outputs[index].Bridge = onOff;
                COutputChannel bridgeSlave = null;
                try
                {
                    // BridgeConfiguration holds the partner's Key. First throws when no output has
                    // that Key, and the catch below turns that into an early return.
                    bridgeSlave = Outputs.First(x => x.Key == Outputs[index].BridgeConfiguration);
                }
                catch
                {
                    return;
                }
                // A partner whose IsEnabled is 254 keeps its controls and Bridge state as they
                // are.
                if (bridgeSlave.IsEnabled != 254)
                {
                    // Keys are one-based while control suffixes and array positions are
                    // zero-based. For example, a partner with Key 3 uses index 2, so Outputs[2]
                    // and the controls ending in 2 are changed. This relies on each output sitting
                    // at position Key - 1.
                    Int32 i = bridgeSlave.Key - 1;
                    // Each partner control is found by name prefix within ContentGrid, using the
                    // same suffix.
                    TextBlock partnerNameTextBlock = FindChild<TextBlock>(ContentGrid, $"outputNameTextBlock{i}");
                    ComboBox partnerChannelNameComboBox = FindChild<ComboBox>(ContentGrid, $"channelNameComboBox{i}");
                    ComboBox partnerLoudspeakerModelComboBox = FindChild<ComboBox>(ContentGrid, $"loudspeakerModelComboBox{i}");
                    TextBlock partnerDescriptionTextBlock = FindChild<TextBlock>(ContentGrid, $"bridgeSlaveDescriptionTextBlock{i}");
                    Button partnerResetButton = FindChild<Button>(ContentGrid, $"resetOutputChannelButton{i}");
                    // The reset button is optional. The other four controls must all be found, or
                    // nothing on the partner changes.
                    if (partnerNameTextBlock != null && partnerChannelNameComboBox != null && partnerLoudspeakerModelComboBox != null && partnerDescriptionTextBlock != null)
                    {
                        // Bridging on turns the partner into a slave. It is forced to the first
                        // name, the first loudspeaker model and a fixed label, and its editors are
                        // hidden.
                        if (onOff == 1)
                        {
                            Outputs[i].Bridge = COutputChannel.BRIDGE_ON_SLAVE;
                            // Name value 0 is the first entry of the master name list. It is also
                            // one of the four values kept in restricted lists, so it stays
                            // selectable there.
                            OutputChannelNames[i] = 0;
                            // The groups and loudspeaker type are recalculated from the forced
                            // name before the combo box is updated.
                            COutputChannelExtension.SetOutputChannelGroupsLoudTypeFromName(bridgeSlave, (OutputChannelName)OutputChannelNames[i], Groups);
                            // Setting SelectedValue and SelectedIndex may raise the combo boxes'
                            // own selection handlers.
                            partnerChannelNameComboBox.SelectedValue = OutputChannelNames[i];
                            partnerLoudspeakerModelComboBox.SelectedIndex = 0;
                            //
                            Outputs[i].Tag = $"{CultureManager.GetString(LanguagePack, "6.4")} {Convert.ToInt32(partnerNameTextBlock.Tag) + 1}";
                            partnerNameTextBlock.Text = Outputs[i].Tag;
                            partnerChannelNameComboBox.Visibility = Visibility.Hidden;
                            partnerLoudspeakerModelComboBox.Visibility = Visibility.Hidden;
                            // Labels show one-based numbers made from the zero-based Tag. A master
                            // whose Tag is 0 is shown as 1.
                            partnerDescriptionTextBlock.Text = $"{CultureManager.GetString(LanguagePack, "6.2.1")} {Convert.ToInt32(masterNameTextBlock.Tag) + 1}";
                            if (partnerResetButton != null)
                            {
                                // The reset button is disabled so that a slave cannot be reset on
                                // its own while bridged.
                                partnerResetButton.IsEnabled = false;
                            }
                        }
                        else
                        {
                            // Bridging off makes the editors visible again. The name, model and
                            // label forced while bridged are not restored here.
                            if (onOff == 0)
                            {
                                Outputs[i].Bridge = COutputChannel.BRIDGE_OFF;
                                partnerChannelNameComboBox.Visibility = Visibility.Visible;
                                // The model combo box is shown only if it is enabled, so an output
                                // that had no model choice stays hidden.
                                if (partnerLoudspeakerModelComboBox.IsEnabled)
                                {
                                    partnerLoudspeakerModelComboBox.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    partnerLoudspeakerModelComboBox.Visibility = Visibility.Hidden;
                                }
                                // The slave description is cleared. Any text set while bridged
                                // would otherwise stay under the visible editors.
                                partnerDescriptionTextBlock.Text = string.Empty;
                                if (partnerResetButton != null)
                                {
                                    partnerResetButton.IsEnabled = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /////////////

        private List<LoudspeakerModel> GetFilteredLoudspeakerModelCollection(OutputChannelName name)
        {
            // Returns a new list with a placeholder first and then the catalog models whose type
            // matches the channel name's loudspeaker type.
            List<LoudspeakerModel> result = new List<LoudspeakerModel>();
            // The placeholder has a null first argument and the "6.1.1" text, so index 0 always
            // holds the "no model" choice.
            result.Add(new LoudspeakerModel(null, CultureManager.GetString(LanguagePack, "6.1.1")));
            // The channel name is mapped to a loudspeaker type once, before the loop.
            OutputLoudspeakerType loudspeakerType = COutputChannelExtension.ChannelNameToLoudspeakerType(name);
            foreach (LoudspeakerModel item in LoudspeakerModelCollection)
            {
                // Catalog entries of Unknown type are never offered. If the name maps to Unknown,
                // the result is only the placeholder.
                if (item.Type != OutputLoudspeakerType.Unknown)
                {
                    if (item.Type == loudspeakerType)
                    {
                        // Matching items keep the catalog's order.
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Lazily yields every descendant of depObj that is a T, in depth-first order with each
        /// parent before its children. A null root yields an empty sequence.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                Int32 i = 0;
                // The child count is read again on each pass rather than cached.
                while (i < VisualTreeHelper.GetChildrenCount(depObj))
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    // The child is yielded if it is a T, and its own subtree is still searched
                    // afterwards.
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // Recursion depth follows the depth of the visual tree.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                    Int32 nextValue = i + 1;
                    i = nextValue;
                }
            }
        }
        /// <summary>
        /// Depth-first search for the first descendant of type T. With a null or empty childName,
        /// the first T found is returned. Otherwise, the first T whose Name starts with childName
        /// is returned.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName)
           where T : DependencyObject
        {
            // A null parent gives null rather than an exception.
            if (parent == null) return null;

            T foundChild = null;

            // Only the visual tree is searched, so controls not yet loaded or templated into it
            // are not found.
            Int32 childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (Int32 i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                // A child that is a T is tested but never searched into. A T whose name does not
                // match hides any matching T below it.
                if (child is T t)
                {
                    if (string.IsNullOrEmpty(childName))
                    {
                        foundChild = t;
                        break;
                    }
                    else
                    {
                        // The match is on prefix, not equality. For example,
                        // "channelNameComboBox1" also matches "channelNameComboBox12", whichever
                        // comes first in tree order.
                        if (child is FrameworkElement frameworkElement && frameworkElement.Name.StartsWith(childName))
                        {
                            foundChild = (T)child;
                            break;
                        }
                    }
                }
                else
                {
                    // Children that are not T are searched recursively, and the first hit in a
                    // subtree ends the loop.
                    foundChild = FindChild<T>(child, childName);

                    if (foundChild != null) break;
                }
            }

            // Returns null when nothing matched. Callers check for null, as the bridge handler
            // does for the partner controls.
            return foundChild;
        }

        #endregion
    }
}
