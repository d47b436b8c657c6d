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
        /// This builds the full role list in a fixed order, then one list per output channel keyed
        /// by its position in Outputs. The first ValueItem argument is the role value and is not
        /// contiguous. The last argument is the position in this list.
        /// </summary>
        private void InitializeOutputChannelNameCollection()
        {
            OutputChannelNameCollection = new ObservableCollection<ValueItem>();

            try
            {
                ///////////
                // 0 //
                ///////////
                System.String _0 = CultureManager.GetString(LanguagePack, "6.3.1");
                OutputChannelNameCollection.Add(new ValueItem(0, GetName(_0), 0));
                ///////////
                // 1 //
                ///////////
                System.String _1 = CultureManager.GetString(LanguagePack, "6.3.2");
                OutputChannelNameCollection.Add(new ValueItem(16, GetName(_1), 1));
                ///////////
                // 2 //
                ///////////
                System.String _2 = CultureManager.GetString(LanguagePack, "6.3.3");
                OutputChannelNameCollection.Add(new ValueItem(17, GetName(_2), 2));
                ///////////
                // 3 //
                ///////////
                System.String _3 = CultureManager.GetString(LanguagePack, "6.3.4");
                OutputChannelNameCollection.Add(new ValueItem(18, GetName(_3), 3));
                ///////////
                // 4 //
                ///////////
                System.String _4 = CultureManager.GetString(LanguagePack, "6.3.5");
                OutputChannelNameCollection.Add(new ValueItem(19, GetName(_4), 4));
                ///////////
                // 5 //
                ///////////
                System.String _5 = CultureManager.GetString(LanguagePack, "6.3.6");
                OutputChannelNameCollection.Add(new ValueItem(20, GetName(_5), 5));
                ///////////
                // 6 //
                ///////////
                System.String _6 = CultureManager.GetString(LanguagePack, "6.3.7");
                OutputChannelNameCollection.Add(new ValueItem(22, GetName(_6), 6));
                ///////////
                // 7 //
                ///////////
                System.String _7 = CultureManager.GetString(LanguagePack, "6.3.8");
                OutputChannelNameCollection.Add(new ValueItem(23, GetName(_7), 7));
                ///////////
                // 8 //
                ///////////
                System.String _8 = CultureManager.GetString(LanguagePack, "6.3.9");
                OutputChannelNameCollection.Add(new ValueItem(24, GetName(_8), 8));
                ///////////
                // 9 //
                ///////////
                System.String _9 = CultureManager.GetString(LanguagePack, "6.3.10");
                OutputChannelNameCollection.Add(new ValueItem(25, GetName(_9), 9));
                ///////////
                // 10 //
                ///////////
                System.String _10 = CultureManager.GetString(LanguagePack, "6.3.11");
                OutputChannelNameCollection.Add(new ValueItem(32, GetName(_10), 10));
                ///////////
                // 11 //
                ///////////
                System.String _11 = CultureManager.GetString(LanguagePack, "6.3.12");
                OutputChannelNameCollection.Add(new ValueItem(33, GetName(_11), 11));
                ///////////
                // 12 //
                ///////////
                System.String _12 = CultureManager.GetString(LanguagePack, "6.3.13");
                OutputChannelNameCollection.Add(new ValueItem(34, GetName(_12), 12));
                ///////////
                // 13 //
                ///////////
                System.String _13 = CultureManager.GetString(LanguagePack, "6.3.14");
                OutputChannelNameCollection.Add(new ValueItem(35, GetName(_13), 13));
                ///////////
                // 14 //
                ///////////
                System.String _14 = CultureManager.GetString(LanguagePack, "6.3.15");
                OutputChannelNameCollection.Add(new ValueItem(36, GetName(_14), 14));
                ///////////
                // 15 //
                ///////////
                System.String _15 = CultureManager.GetString(LanguagePack, "6.3.16");
                OutputChannelNameCollection.Add(new ValueItem(38, GetName(_15), 15));
                ///////////
                // 16 //
                ///////////
                System.String _16 = CultureManager.GetString(LanguagePack, "6.3.17");
                OutputChannelNameCollection.Add(new ValueItem(39, GetName(_16), 16));
                ///////////
                // 17 //
                ///////////
                System.String _17 = CultureManager.GetString(LanguagePack, "6.3.18");
                OutputChannelNameCollection.Add(new ValueItem(40, GetName(_17), 17));
                ///////////
                // 18 //
                ///////////
                System.String _18 = CultureManager.GetString(LanguagePack, "6.3.19");
                OutputChannelNameCollection.Add(new ValueItem(41, GetName(_18), 18));
                ///////////
                // 19 //
                ///////////
                System.String _19 = CultureManager.GetString(LanguagePack, "6.3.20");
                OutputChannelNameCollection.Add(new ValueItem(48, GetName(_19), 19));
                ///////////
                // 20 //
                ///////////
                System.String _20 = CultureManager.GetString(LanguagePack, "6.3.21");
                OutputChannelNameCollection.Add(new ValueItem(50, GetName(_20), 20));
                ///////////
                // 21 //
                ///////////
                System.String _21 = CultureManager.GetString(LanguagePack, "6.3.22");
                OutputChannelNameCollection.Add(new ValueItem(51, GetName(_21), 21));
                ///////////
                // 22 //
                ///////////
                System.String _22 = CultureManager.GetString(LanguagePack, "6.3.23");
                OutputChannelNameCollection.Add(new ValueItem(52, GetName(_22), 22));
                ///////////
                // 23 //
                ///////////
                System.String _23 = CultureManager.GetString(LanguagePack, "6.3.24");
                OutputChannelNameCollection.Add(new ValueItem(54, GetName(_23), 23));
                ///////////
                // 24 //
                ///////////
                System.String _24 = CultureManager.GetString(LanguagePack, "6.3.25");
                OutputChannelNameCollection.Add(new ValueItem(55, GetName(_24), 24));
                ///////////
                // 25 //
                ///////////
                System.String _25 = CultureManager.GetString(LanguagePack, "6.3.26");
                OutputChannelNameCollection.Add(new ValueItem(56, GetName(_25), 25));
                ///////////
                // 26 //
                ///////////
                System.String _26 = CultureManager.GetString(LanguagePack, "6.3.27");
                OutputChannelNameCollection.Add(new ValueItem(57, GetName(_26), 26));
                ///////////
                // 27 //
                ///////////
                System.String _27 = CultureManager.GetString(LanguagePack, "6.3.28");
                OutputChannelNameCollection.Add(new ValueItem(64, GetName(_27), 27));
                ///////////
                // 28 //
                ///////////
                System.String _28 = CultureManager.GetString(LanguagePack, "6.3.29");
                OutputChannelNameCollection.Add(new ValueItem(66, GetName(_28), 28));
                ///////////
                // 29 //
                ///////////
                System.String _29 = CultureManager.GetString(LanguagePack, "6.3.30");
                OutputChannelNameCollection.Add(new ValueItem(67, GetName(_29), 29));
                ///////////
                // 30 //
                ///////////
                System.String _30 = CultureManager.GetString(LanguagePack, "6.3.31");
                OutputChannelNameCollection.Add(new ValueItem(68, GetName(_30), 30));
                ///////////
                // 31 //
                ///////////
                System.String _31 = CultureManager.GetString(LanguagePack, "6.3.32");
                OutputChannelNameCollection.Add(new ValueItem(70, GetName(_31), 31));
                ///////////
                // 32 //
                ///////////
                System.String _32 = CultureManager.GetString(LanguagePack, "6.3.33");
                OutputChannelNameCollection.Add(new ValueItem(71, GetName(_32), 32));
                ///////////
                // 33 //
                ///////////
                System.String _33 = CultureManager.GetString(LanguagePack, "6.3.34");
                OutputChannelNameCollection.Add(new ValueItem(72, GetName(_33), 33));
                ///////////
                // 34 //
                ///////////
                System.String _34 = CultureManager.GetString(LanguagePack, "6.3.35");
                OutputChannelNameCollection.Add(new ValueItem(73, GetName(_34), 34));
                ///////////
                // 35 //
                ///////////
                System.String _35 = CultureManager.GetString(LanguagePack, "6.3.36");
                OutputChannelNameCollection.Add(new ValueItem(80, GetName(_35), 35));
                ///////////
                // 36 //
                ///////////
                System.String _36 = CultureManager.GetString(LanguagePack, "6.3.37");
                OutputChannelNameCollection.Add(new ValueItem(82, GetName(_36), 36));
                ///////////
                // 37 //
                ///////////
                System.String _37 = CultureManager.GetString(LanguagePack, "6.3.38");
                OutputChannelNameCollection.Add(new ValueItem(83, GetName(_37), 37));
                ///////////
                // 38 //
                ///////////
                System.String _38 = CultureManager.GetString(LanguagePack, "6.3.39");
                OutputChannelNameCollection.Add(new ValueItem(84, GetName(_38), 38));
                ///////////
                // 39 //
                ///////////
                System.String _39 = CultureManager.GetString(LanguagePack, "6.3.40");
                OutputChannelNameCollection.Add(new ValueItem(86, GetName(_39), 39));
                ///////////
                // 40 //
                ///////////
                System.String _40 = CultureManager.GetString(LanguagePack, "6.3.41");
                OutputChannelNameCollection.Add(new ValueItem(87, GetName(_40), 40));
                ///////////
                // 41 //
                ///////////
                System.String _41 = CultureManager.GetString(LanguagePack, "6.3.42");
                OutputChannelNameCollection.Add(new ValueItem(88, GetName(_41), 41));
                ///////////
                // 42 //
                ///////////
                System.String _42 = CultureManager.GetString(LanguagePack, "6.3.43");
                OutputChannelNameCollection.Add(new ValueItem(89, GetName(_42), 42));
                ///////////
                // 43 //
                ///////////
                System.String _43 = CultureManager.GetString(LanguagePack, "6.3.44");
                OutputChannelNameCollection.Add(new ValueItem(96, GetName(_43), 43));
                ///////////
                // 44 //
                ///////////
                System.String _44 = CultureManager.GetString(LanguagePack, "6.3.45");
                OutputChannelNameCollection.Add(new ValueItem(98, GetName(_44), 44));
                ///////////
                // 45 //
                ///////////
                System.String _45 = CultureManager.GetString(LanguagePack, "6.3.46");
                OutputChannelNameCollection.Add(new ValueItem(99, GetName(_45), 45));
                ///////////
                // 46 //
                ///////////
                System.String _46 = CultureManager.GetString(LanguagePack, "6.3.47");
                OutputChannelNameCollection.Add(new ValueItem(100, GetName(_46), 46));
                ///////////
                // 47 //
                ///////////
                System.String _47 = CultureManager.GetString(LanguagePack, "6.3.48");
                OutputChannelNameCollection.Add(new ValueItem(102, GetName(_47), 47));
                ///////////
                // 48 //
                ///////////
                System.String _48 = CultureManager.GetString(LanguagePack, "6.3.49");
                OutputChannelNameCollection.Add(new ValueItem(103, GetName(_48), 48));
                ///////////
                // 49 //
                ///////////
                System.String _49 = CultureManager.GetString(LanguagePack, "6.3.50");
                OutputChannelNameCollection.Add(new ValueItem(104, GetName(_49), 49));
                ///////////
                // 50 //
                ///////////
                System.String _50 = CultureManager.GetString(LanguagePack, "6.3.51");
                OutputChannelNameCollection.Add(new ValueItem(105, GetName(_50), 50));
                ///////////
                // 51 //
                ///////////
                System.String _51 = CultureManager.GetString(LanguagePack, "6.3.52");
                OutputChannelNameCollection.Add(new ValueItem(117, GetName(_51), 51));
                ///////////
                // 52 //
                ///////////
                System.String _52 = CultureManager.GetString(LanguagePack, "6.3.53");
                OutputChannelNameCollection.Add(new ValueItem(133, GetName(_52), 52));
                ///////////
                // 53 //
                ///////////
                System.String _53 = CultureManager.GetString(LanguagePack, "6.3.54");
                OutputChannelNameCollection.Add(new ValueItem(149, GetName(_53), 53));
                ///////////
                // 54 //
                ///////////
                System.String _54 = CultureManager.GetString(LanguagePack, "6.3.55");
                OutputChannelNameCollection.Add(new ValueItem(166, GetName(_54), 54));
                ///////////
                // 55 //
                ///////////
                System.String _55 = CultureManager.GetString(LanguagePack, "6.3.56");
                OutputChannelNameCollection.Add(new ValueItem(182, GetName(_55), 55));
                ///////////
                // 56 //
                ///////////
                System.String _56 = CultureManager.GetString(LanguagePack, "6.3.57");
                OutputChannelNameCollection.Add(new ValueItem(198, GetName(_56), 56));
                ///////////
                // 57 //
                ///////////
                System.String _57 = CultureManager.GetString(LanguagePack, "6.3.58");
                OutputChannelNameCollection.Add(new ValueItem(214, GetName(_57), 57));

                /////////////////
                // FILTER LIST //
                /////////////////

                OutputChannelNamesSortedLists = new SortedList<int, ObservableCollection<ValueItem>>();

                // When Outputs is null, the sorted list is created but left empty.
                if (Outputs != null)
                    for (int i = 0; i < Outputs.Length; i++)
                    {
                        if (Outputs[i].IsEnabled == 254)
                        {
                            // A channel whose IsEnabled is 254 gets a null entry rather than a
                            // list. Readers of OutputChannelNamesSortedLists must handle null.
                            OutputChannelNamesSortedLists.Add(i, null);
                        }
                        else
                        {
                            // Each channel gets its own copy, so filtering one channel's list
                            // never changes another's or the master collection.
                            OutputChannelNamesSortedLists.Add(i, new ObservableCollection<ValueItem>(OutputChannelNameCollection));

                            // FILTRO
                            if (Outputs[i].Info != null)
                            {
                                COutputChannelExtension.GetInfoOutputChannelCutFrequency(Outputs[i], out Single fCutLow, out Single fCutHi);
                                // Only channels whose high cut is above 0 and at most 500, with
                                // the low cut below it, get the reduced list. For example, low 20
                                // and high 120 is reduced, high 0 keeps the full list, and high
                                // 800 keeps the full list.
                                if (fCutHi > 0 && fCutHi <= 500 && fCutLow < fCutHi)
                                {
                                    ObservableCollection<ValueItem> lst = new ObservableCollection<ValueItem>(OutputChannelNameCollection);
                                    // The loop walks backwards so that removing an item does not
                                    // shift the next one past the index.
                                    for (int j = lst.Count - 1; j >= 0; j--)
                                    {
                                        // Only the values 0, 117, 133 and 149 stay offered to such
                                        // a channel. Any value added here must also exist in
                                        // OutputChannelNameCollection.
                                        if (lst[j].Value != 0 && lst[j].Value != 117 && lst[j].Value != 133 && lst[j].Value != 149)
                                        {
                                            lst.Remove(lst[j]);
                                        }
                                    }
                                    // SortedList.Add throws ArgumentException on an existing key,
                                    // so the full list added above is removed first.
                                    OutputChannelNamesSortedLists.Remove(i);
                                    OutputChannelNamesSortedLists.Add(i, new ObservableCollection<ValueItem>(lst));
                                }
                            }
                        }
                    }
            }
            catch
            {
                // Any exception ends the method here, leaving both collections only as far as they
                // were built.
                return;
            }
        }

        private void InitializeLoudspeakerModelCollection()
        {
            try
            {
                // The "6.1.1" text passed to the catalog is the same one used for the first entry
                // of every filtered model list.
                LoudspeakerModelCollection = CataloguesHelper.GetLoudspeakerModelCatalog(CultureManager.GetString(LanguagePack, "6.1.1"));
            }
            catch
            {
                // On failure, LoudspeakerModelCollection keeps whatever value it had before.
                return;
            }
        }

        /////////////

        private void OnBridgeToggleButton_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            Int32 index;
            if (sender is SwitchToggleButton)
            {
                // The toggle's Tag holds the zero-based output index. IsChecked.Value throws if
                // the toggle is in the indeterminate state.
                index = Convert.ToInt32(((SwitchToggleButton)sender).Tag);
                Byte onOff = ((SwitchToggleButton)sender).IsChecked.Value ? (Byte)1 : (Byte)0;
                if (index >= Outputs.Length)
                    return;
                // A BridgeConfiguration of 0 makes the handler return before the master's Bridge
                // is touched.
                if (Outputs[index].BridgeConfiguration == 0)
                    return;
                TextBlock _TextBlock = FindChild<TextBlock>(ContentGrid, $"outputNameTextBlock{index}");
                // The master's Bridge is set before the partner lookup, so it changes even when no
                // partner is found below.
                Outputs[index].Bridge = onOff;
                COutputChannel bridgeSlave = null;
                try
                {
                    // The partner is the channel whose Key equals the master's
                    // BridgeConfiguration. First throws when none exists, and the handler then
                    // returns.
                    bridgeSlave = Outputs.First(x => x.Key == Outputs[index].BridgeConfiguration);
                }
                catch
                {
                    return;
                }
                // A partner whose IsEnabled is 254 keeps its controls and Bridge value unchanged.
                if (bridgeSlave.IsEnabled != 254)
                {
                    // Key is one-based while control names and Outputs positions are zero-based.
                    // For example, Key 4 gives i = 3. This relies on Outputs[Key - 1] being the
                    // same channel as bridgeSlave.
                    Int32 i = bridgeSlave.Key - 1;
                    TextBlock _TextBlock2 = FindChild<TextBlock>(ContentGrid, $"outputNameTextBlock{i}");
                    ComboBox _ComboBox1 = FindChild<ComboBox>(ContentGrid, $"channelNameComboBox{i}");
                    ComboBox _ComboBox2 = FindChild<ComboBox>(ContentGrid, $"loudspeakerModelComboBox{i}");
                    TextBlock _TextBlock3 = FindChild<TextBlock>(ContentGrid, $"bridgeSlaveDescriptionTextBlock{i}");
                    Button _Button1 = FindChild<Button>(ContentGrid, $"resetOutputChannelButton{i}");
                    // All four controls are required to change the partner. The reset button is
                    // optional and is only handled when present.
                    if (_TextBlock2 != null && _ComboBox1 != null && _ComboBox2 != null && _TextBlock3 != null)
                    {
                        if (onOff == 1)
                        {
                            // The partner is marked with 2, while the master holds 1.
                            Outputs[i].Bridge = 2;
                            // The partner's role is forced to value 0 and its group loudspeaker
                            // type is updated to match before the combo boxes are reset.
                            OutputChannelNames[i] = 0;
                            COutputChannelExtension.SetOutputChannelGroupsLoudTypeFromName(bridgeSlave, (OutputChannelName)OutputChannelNames[i], Groups);
                            _ComboBox1.SelectedValue = OutputChannelNames[i];
                            _ComboBox2.SelectedIndex = 0;
                            //
                            Outputs[i].Tag = $"{CultureManager.GetString(LanguagePack, "6.4")} {Convert.ToInt32(_TextBlock2.Tag) + 1}";
                            _TextBlock2.Text = Outputs[i].Tag;
                            _ComboBox1.Visibility = Visibility.Hidden;
                            _ComboBox2.Visibility = Visibility.Hidden;
                            // The description names the master channel by its one-based number
                            // taken from the master's label Tag.
                            _TextBlock3.Text = $"{CultureManager.GetString(LanguagePack, "6.2.1")} {Convert.ToInt32(_TextBlock.Tag) + 1}";
                            if (_Button1 != null)
                            {
                                _Button1.IsEnabled = false;
                            }
                        }
                        else
                        {
                            // onOff is only ever 0 or 1, so this branch always runs when the
                            // channel is not bridged.
                            if (onOff == 0)
                            {
                                Outputs[i].Bridge = 0;
                                _ComboBox1.Visibility = Visibility.Visible;
                                // The model combo box reappears only if it is enabled; otherwise
                                // it stays hidden.
                                if (_ComboBox2.IsEnabled)
                                {
                                    _ComboBox2.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    _ComboBox2.Visibility = Visibility.Hidden;
                                }
                                _TextBlock3.Text = string.Empty;
                                if (_Button1 != null)
                                {
                                    _Button1.IsEnabled = true;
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
            // The first entry is always the model with a null first argument and the "6.1.1" text,
            // so the list is never empty. Catalog models of Unknown type are never offered. Only
            // models whose type matches the role's loudspeaker type follow.
            List<LoudspeakerModel> result = new List<LoudspeakerModel>();
            result.Add(new LoudspeakerModel(null, CultureManager.GetString(LanguagePack, "6.1.1")));
            OutputLoudspeakerType loudspeakerType = COutputChannelExtension.ChannelNameToLoudspeakerType(name);
            // LoudspeakerModelCollection must not be null here, or the foreach throws.
            foreach (LoudspeakerModel item in LoudspeakerModelCollection)
            {
                if (item.Type != OutputLoudspeakerType.Unknown)
                {
                    if (item.Type == loudspeakerType)
                    {
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This is a depth-first search that yields each matching element before its descendants.
        /// The child count is read again on every pass of the loop.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                Int32 i = 0;
                while (i < VisualTreeHelper.GetChildrenCount(depObj))
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                    Int32 nextValue = i + 1;
                    i = nextValue;
                }
            }
        }
        public static T FindChild<T>(DependencyObject parent, string childName)
           where T : DependencyObject
        {
            // A null parent, or no match anywhere below it, gives null.
            if (parent == null) return null;

            T foundChild = null;

            Int32 childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (Int32 i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T t)
                {
                    // With a null or empty name, the first element of type T found is returned.
                    if (string.IsNullOrEmpty(childName))
                    {
                        foundChild = t;
                        break;
                    }
                    else
                    {
                        // The name is matched with StartsWith, so "channelNameComboBox1" also
                        // matches "channelNameComboBox10" to "channelNameComboBox19". The first
                        // match in traversal order wins.
                        if (child is FrameworkElement frameworkElement && frameworkElement.Name.StartsWith(childName))
                        {
                            foundChild = (T)child;
                            break;
                        }
                    }
                }
                else
                {
                    // The search only goes into children that are not of type T. If an element of
                    // type T does not match the name, the search does not look inside it.
                    foundChild = FindChild<T>(child, childName);

                    if (foundChild != null) break;
                }
            }

            return foundChild;
        }

        #endregion
    }
}
