/*
 * Applies a checked car speaker preset to the wizard page that names amplifier outputs, running
 * the whole update on the UI thread through the Dispatcher. The handler stores the preset Id in
 * SelectedCarSetupId. It then walks every entry of Outputs, finding each output's combo box,
 * bridge panel, bridge switch and reset button under ContentGrid by a name ending in that output's
 * index, and clears the name and locks or unlocks those controls. If OutputChannelUIPosition has
 * entries, it next visits 57 speaker slots of the preset in a fixed order. For each enabled slot
 * it maps the speaker's Key to an output index, writes the matching OutputChannelName byte into
 * that output's combo box and, for a bridged speaker, checks that output's bridge switch. Outputs,
 * OutputChannelUIPosition and the control names must share one index numbering, or the two phases
 * reach different controls.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Extensions;

namespace Controls.Wizard.CompleteSetup
{
    public partial class CompleteSetup_P06_OutputConfiguration : UserControl, IWizardPage, Culture.ILanguage
    {
        /// <summary>
        /// Handles a CarSetup being checked on this page. First it resets the channel-name combo
        /// box of every output. It then locks or frees each output's controls, depending on whether
        /// the preset lists any loudspeakers. Finally it writes each enabled speaker's channel name
        /// to the output its Key maps to, and checks the bridge switch of bridged ones.
        /// </summary>
        private void OnCarSetupChecked(object sender, EventArgs e)
        {
            // Invoke runs the body synchronously on the UI thread, as WPF requires for touching
            // these controls. It blocks the raising thread until every assignment below is done.
            // When the event is already raised on the UI thread, the body runs directly.
            Dispatcher.Invoke((Action)(() =>
            {
                // Because the cast uses as, the sender must be the CarSetup whose check fired. Any
                // other sender leaves carSetup null, and the next line throws before the try below
                // is reached.
                var carSetup = (sender as CarSetup);

                // The selected preset Id is recorded before any control is touched. It is
                // therefore kept even when the steps below return early or fail.
                SelectedCarSetupId = carSetup.Id;

                // index counts the speakers placed so far. It passes through CheckOutputIndex
                // before the first assignment and again after each one. The output a speaker lands
                // on does not come from index; it comes from the Key lookup in
                // OutputChannelUIPosition.
                int index = 0;
                // The loop visits every output, whether or not the preset uses it. Each control is
                // found by appending the output's zero-based index in Outputs to a fixed name
                // prefix, so the names in the XAML must end with that same index.
                for (var i = 0; i < Outputs.Length; ++i)
                {
                    // An output whose IsEnabled holds 254 is skipped entirely. Its name is not
                    // cleared, and its controls are neither locked nor unlocked.
                    if (Outputs[i].IsEnabled == DataModels.COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED)
                        continue;

                    // For i = 2 the name searched for is channelNameComboBox2. Each output that is
                    // not skipped above costs four such name lookups in ContentGrid on every
                    // preset check, and all of them finish before any speaker is placed.
                    var carriageName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + i.ToString());
                    // The bridge panel, switch and reset button of an output share the index
                    // suffix of its combo box.
                    var bridgeStackPanel = FindChild<StackPanel>(ContentGrid, "bridgeStackPanel" + i.ToString());
                    // The loop only enables or disables this switch. The speaker blocks below
                    // never reuse this reference; they look the switch up again by the mapped
                    // position, and those later lookups are the only places in the method that
                    // write IsChecked.
                    var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + i.ToString());
                    // The reset button depends only on the loudspeaker count. It is enabled when
                    // the count is zero and disabled otherwise, whatever name the output currently
                    // shows.
                    var resetOutputChannelButton = FindChild<Button>(ContentGrid, "resetOutputChannelButton" + i.ToString());

                    // Only a missing channel-name combo box skips the whole output. The other
                    // three controls are each handled on their own when FindChild returns null for
                    // one of them.
                    if (carriageName != null)
                    {
                        // Clearing to 0 before the preset is written means an output the new
                        // preset does not use loses the name left by the previous preset. A preset
                        // with Id 0 skips the clearing and keeps the names currently shown.
                        if (carSetup.Id != 0)
                            carriageName.SelectedValue = (byte)0;

                        // With no loudspeakers in the preset, every output is opened for manual
                        // editing. Combined with the clearing above, a nonzero Id with zero
                        // speakers leaves all outputs blank and editable.
                        if (carSetup.GetLoudspeakerCount() == 0)
                        {
                            // Enabling comes before the bridge check below, which reads what the
                            // clearing step just left. Example: for a preset with Id 4 and no
                            // speakers, SelectedValue was set to 0 a few lines up, so the check
                            // below finds 0 and disables the switch.
                            carriageName.IsEnabled = true;

                            // The panel is opened even when this output's switch ends up disabled
                            // below, so a blank output shows an enabled panel next to a disabled
                            // switch.
                            if (bridgeStackPanel != null)
                                bridgeStackPanel.IsEnabled = true;

                            // With Id 0 the clearing step is skipped, so the switch follows the
                            // name already showing. Example: if the previous preset left the byte
                            // 5 in this combo box, a preset with Id 0 and no speakers enables the
                            // switch; if it left 0 or null, the switch is disabled.
                            if (bridgeSwitchToggleButton != null)
                            {
                                // Unboxing to byte needs SelectedValue to hold a boxed byte; an
                                // int there throws, while a null counts as no name. This loop runs
                                // before the try below, so such an exception is not caught by it.
                                // The bridge switch can only be used once the channel has a
                                // nonzero name.
                                if (carriageName.SelectedValue == null || (byte)carriageName.SelectedValue == 0)
                                    bridgeSwitchToggleButton.IsEnabled = false;
                                else
                                    bridgeSwitchToggleButton.IsEnabled = true;
                            }

                            // The reset button is enabled on every output reached in this branch,
                            // including outputs whose name is blank and whose bridge switch was
                            // just disabled.
                            if (resetOutputChannelButton != null)
                                resetOutputChannelButton.IsEnabled = true;
                        }
                        else
                        {
                            // A preset that lists speakers locks all four controls of each output,
                            // so the user cannot change what the preset assigns. IsEnabled only
                            // blocks user input. The SelectedValue and IsChecked writes further
                            // down still take effect on these locked controls.
                            carriageName.IsEnabled = false;

                            // The lock applies to every output the loop reaches, including outputs
                            // that no speaker of the preset maps to. Once a preset with speakers
                            // is checked, none of the four controls stays open on any handled
                            // output.
                            if (bridgeStackPanel != null)
                                bridgeStackPanel.IsEnabled = false;

                            // The switch is disabled without changing its checked state, so a
                            // bridge already shown stays visible while locked.
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsEnabled = false;

                            // Within this method the reset button is enabled again only when a
                            // preset whose GetLoudspeakerCount returns 0 is checked.
                            if (resetOutputChannelButton != null)
                                resetOutputChannelButton.IsEnabled = false;
                        }
                    }
                }

                // Without a position map the method stops here. By this point the outputs have
                // already been cleared and locked or unlocked, but no speaker is assigned. A Count
                // of zero counts as an empty map and stops here too.
                if (OutputChannelUIPosition == null || OutputChannelUIPosition.Count <= 0)
                    return;

                // Everything from here to the end runs under one try with an empty catch, so the
                // first exception stops the remaining assignments without any message. The blocks
                // run in a fixed order, from the front super tweeters through the rear center
                // speakers to the center subwoofer. A failure early in that list therefore leaves
                // more of the preset unapplied than one near the end.
                try
                {
                    // The first CheckOutputIndex call gets index 0 and runs even when every
                    // speaker slot below is disabled. It sits inside the try, so anything it
                    // throws is swallowed and no speaker is placed. This call plus one per placed
                    // speaker in the first 56 slots means CheckOutputIndex runs at most 57 times
                    // per check.
                    index = CheckOutputIndex(index);

                    #region SuperTweeter

                    // Slot 1 of the 57 slots. Mode is held as a byte and compared with the Mode
                    // enum through a cast, so every value other than Disabled counts as enabled,
                    // and only Bridge adds the switch on top of the name.
                    if (carSetup.FrontLeftSuperTweeter.Mode != (byte)Mode.Disabled)
                    {
                        // First throws InvalidOperationException when OutputChannelUIPosition has
                        // no entry with this speaker's Key. The empty catch at the end swallows
                        // it, and every speaker block after this one is skipped. Names already
                        // written by earlier blocks stay in place. Every other lookup below
                        // behaves the same way.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontLeftSuperTweeter.Key).Value;
                        // position comes from the map, never from i or index. Example: if this
                        // speaker's Key maps to the Value 3, this finds channelNameComboBox3 and,
                        // when bridged, bridgeSwitchToggleButton3. Those are the same controls the
                        // loop above handled at i = 3.
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        // If two speakers map to the same position, the later block overwrites the
                        // name written by the earlier one. A null from FindChild for this name
                        // throws here, and the catch ends the run just as it does for a failed
                        // lookup.
                        channelName.SelectedValue = (byte)OutputChannelName.FrontLeftSuperTweeter;
                        // Only Mode.Bridge checks the switch; any other enabled mode names the
                        // channel without bridging. This method only ever writes true to
                        // IsChecked. A switch that was checked before therefore stays checked when
                        // the speaker now at that output is not bridged.
                        if (carSetup.FrontLeftSuperTweeter.Mode == (byte)Mode.Bridge)
                        {
                            // The switch is looked up at the same position as the name combo box,
                            // so a bridged speaker marks the switch of its own output. A missing
                            // switch is passed over without error, unlike a missing combo box.
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        // index grows by one only for a speaker that is actually placed. A
                        // disabled speaker leaves it unchanged.
                        index += 1;
                        // Nothing in this method reads index except CheckOutputIndex. It is
                        // incremented once per placed speaker, so after this block it has had
                        // exactly one increment if the front left super tweeter was placed and
                        // none if it was disabled.
                        index = CheckOutputIndex(index);
                    }

                    // In every pair the right side follows the left. The remaining blocks keep
                    // this order: left then right for front, rear, subwoofer and surround, then
                    // the single center speakers.
                    if (carSetup.FrontRightSuperTweeter.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 2. The right super tweeter has its own Key lookup, so it can land
                        // on any output, not necessarily next to the output of the left super
                        // tweeter.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontRightSuperTweeter.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        // As in every slot, the name is an OutputChannelName member cast to byte.
                        // The loop above also unboxes SelectedValue as a byte when it reads it
                        // back, so both phases treat the combo box values as bytes.
                        channelName.SelectedValue = (byte)OutputChannelName.FrontRightSuperTweeter;
                        // A bridged right super tweeter checks only the switch at its own
                        // position. The left speaker's switch keeps whatever the left block set,
                        // even when both speakers are bridged.
                        if (carSetup.FrontRightSuperTweeter.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region Tweeter

                    // Each block below repeats the super tweeter pattern with its own speaker and
                    // OutputChannelName. It skips a disabled speaker, looks up the position by Key,
                    // writes the name, checks the bridge switch for Mode.Bridge, and then advances
                    // index.
                    if (carSetup.FrontLeftTweeter.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 3. If no map entry has this Key, First throws here and slots 3
                        // through 57 are not applied, while any names that slots 1 and 2 wrote
                        // remain on their outputs.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontLeftTweeter.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        // This write does not consult Outputs. A speaker mapped to an output that
                        // the loop skipped as always disabled still writes its name into that
                        // output's combo box, if the control is found.
                        channelName.SelectedValue = (byte)OutputChannelName.FrontLeftTweeter;
                        if (carSetup.FrontLeftTweeter.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    if (carSetup.FrontRightTweeter.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 4. Each lookup runs First over OutputChannelUIPosition from its
                        // start. The lambda reads carSetup.FrontRightTweeter.Key again for every
                        // entry it tests, until one matches.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontRightTweeter.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontRightTweeter;
                        if (carSetup.FrontRightTweeter.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        // With slots 1 to 4 all enabled, index has had four increments by this
                        // point, each followed by a CheckOutputIndex call. Each disabled slot
                        // among them lowers that count by one.
                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region MidRange

                    // Slot 5. This block runs or not on this speaker's own Mode alone, not on
                    // whether the tweeter slots above were placed, so a preset can enable the
                    // front left midrange without any tweeter.
                    if (carSetup.FrontLeftMidRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontLeftMidRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontLeftMidRange;
                        if (carSetup.FrontLeftMidRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    if (carSetup.FrontRightMidRange.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 6. If more than one map entry has this Key, First takes the
                        // earliest in the map's enumeration order, and the later entries are never
                        // used.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontRightMidRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontRightMidRange;
                        if (carSetup.FrontRightMidRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region PassiveCX2

                    // Slot 7. The passive cx2 pair sits between midrange and passive cx3, and the
                    // rear and center sections repeat that same driver order.
                    if (carSetup.FrontLeftPassivecx2.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontLeftPassivecx2.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontLeftPassivecx2;
                        if (carSetup.FrontLeftPassivecx2.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    if (carSetup.FrontRightPassivecx2.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 8. Overwrite example: if FrontRightPassivecx2 and
                        // FrontRightMidRange both map to output 5, slot 6 writes
                        // FrontRightMidRange there first, and this slot replaces it with
                        // FrontRightPassivecx2.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontRightPassivecx2.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontRightPassivecx2;
                        if (carSetup.FrontRightPassivecx2.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region PassiveCX3

                    // Slot 9. A failure here or in any later slot keeps the names that slots 1 to
                    // 8 already wrote. Every output not yet reached keeps the value that the
                    // clearing step gave it.
                    if (carSetup.FrontLeftPassivecx3.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontLeftPassivecx3.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontLeftPassivecx3;
                        if (carSetup.FrontLeftPassivecx3.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    // Slot 10, the last of the front passive slots. The front woofer pair comes
                    // next.
                    if (carSetup.FrontRightPassivecx3.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontRightPassivecx3.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontRightPassivecx3;
                        if (carSetup.FrontRightPassivecx3.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region Woofer

                    // Slot 11. The lookup runs only for an enabled speaker, so a disabled front
                    // left woofer whose Key is absent from the map cannot end the run.
                    if (carSetup.FrontLeftWoofer.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontLeftWoofer.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontLeftWoofer;
                        // Example: a front left woofer in Mode.Bridge whose Key maps to 6 writes
                        // FrontLeftWoofer into channelNameComboBox6 and then sets
                        // bridgeSwitchToggleButton6 to checked.
                        if (carSetup.FrontLeftWoofer.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    if (carSetup.FrontRightWoofer.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 12. The Key lookup and the name write are separate steps. When the
                        // combo box at the mapped position is missing, the lookup has already
                        // succeeded, and the run ends at the write instead.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontRightWoofer.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontRightWoofer;
                        if (carSetup.FrontRightWoofer.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region WideRange

                    // Slot 13. The wide range pair follows the woofers and comes before the full
                    // range pair.
                    if (carSetup.FrontLeftWideRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontLeftWideRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontLeftWideRange;
                        if (carSetup.FrontLeftWideRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    if (carSetup.FrontRightWideRange.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 14. If the front left wide range speaker is disabled, this block
                        // still runs on its own Mode, so one side of a pair can be placed without
                        // the other.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontRightWideRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontRightWideRange;
                        if (carSetup.FrontRightWideRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region FullRange

                    // Slot 15. Full range comes after wide range here, and the rear and center
                    // sections keep the same order.
                    if (carSetup.FrontLeftFullRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontLeftFullRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontLeftFullRange;
                        if (carSetup.FrontLeftFullRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    // Slot 16. A missing Key here loses slots 16 through 57, while slots 1 to 15
                    // keep what they wrote.
                    if (carSetup.FrontRightFullRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontRightFullRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontRightFullRange;
                        if (carSetup.FrontRightFullRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region Coaxial

                    // Slot 17, the first coaxial slot and the second to last front left or right
                    // slot.
                    if (carSetup.FrontLeftCoaxial.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontLeftCoaxial.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontLeftCoaxial;
                        if (carSetup.FrontLeftCoaxial.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    // Slot 18, the last front slot. Its name, FrontRightCoaxial, is written after
                    // every other front name, so it wins on any output shared with an earlier
                    // front speaker.
                    if (carSetup.FrontRightCoaxial.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontRightCoaxial.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontRightCoaxial;
                        if (carSetup.FrontRightCoaxial.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        // After slot 18 every front left and right speaker has been handled. The
                        // rear section that follows has 16 slots, two fewer than the front because
                        // it has no super tweeter pair.
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region Rear

                    #region RearTweeter

                    // Rear speakers follow the full front set, in the same driver order from
                    // tweeter to coaxial. There is no rear super tweeter block.
                    if (carSetup.RearLeftTweeter.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 19, the first rear slot. Rear names are written only after all 18
                        // front slots. A failure among the front slots leaves each rear output
                        // that no front speaker named with the value the clearing step gave it,
                        // which is 0 for a nonzero Id.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearLeftTweeter.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearLeftTweeter;
                        if (carSetup.RearLeftTweeter.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    if (carSetup.RearRightTweeter.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 20. Rear speakers carry their own Keys, so the map places them
                        // independently of the front speakers of the same driver type.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearRightTweeter.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearRightTweeter;
                        if (carSetup.RearRightTweeter.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region RearMidRange

                    // Slot 21. Example: if RearLeftMidRange and FrontLeftMidRange map to the same
                    // output, slot 5 writes there first, and this slot leaves RearLeftMidRange as
                    // the final name.
                    if (carSetup.RearLeftMidRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearLeftMidRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearLeftMidRange;
                        if (carSetup.RearLeftMidRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    // Slot 22. The bridge check below reads this speaker's Mode again, so the same
                    // Bridge value both names the channel and checks the switch.
                    if (carSetup.RearRightMidRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearRightMidRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearRightMidRange;
                        if (carSetup.RearRightMidRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region RearPassiveCX2

                    // Slot 23, the first rear passive cx2 slot, in the same place in the driver
                    // order as slot 7 in the front section.
                    if (carSetup.RearLeftPassivecx2.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearLeftPassivecx2.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearLeftPassivecx2;
                        if (carSetup.RearLeftPassivecx2.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    // Slot 24. The name written is RearRightPassivecx2, never the front member,
                    // even when the Key maps to an output a front speaker already used.
                    if (carSetup.RearRightPassivecx2.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearRightPassivecx2.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearRightPassivecx2;
                        if (carSetup.RearRightPassivecx2.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region RearPassiveCX3

                    // Slot 25. A failure in this block leaves outputs still waiting for slots 25
                    // to 57 with the value set by the clearing step.
                    if (carSetup.RearLeftPassivecx3.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearLeftPassivecx3.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearLeftPassivecx3;
                        if (carSetup.RearLeftPassivecx3.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    // Slot 26, the last rear passive slot, before the rear woofer pair.
                    if (carSetup.RearRightPassivecx3.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearRightPassivecx3.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearRightPassivecx3;
                        if (carSetup.RearRightPassivecx3.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region RearWoofer

                    // Slot 27. Example: if the RearLeftWoofer Key is missing from the map, slots
                    // 27 through 57 are skipped, and slots 1 to 26 keep the names they wrote.
                    if (carSetup.RearLeftWoofer.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearLeftWoofer.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearLeftWoofer;
                        if (carSetup.RearLeftWoofer.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    // Slot 28. A bridged rear right woofer checks the switch at its mapped output
                    // even when that output's switch was disabled by the loop above.
                    if (carSetup.RearRightWoofer.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearRightWoofer.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearRightWoofer;
                        if (carSetup.RearRightWoofer.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region RearWideRange

                    // Slot 29, the first rear wide range slot. It runs only on this speaker's own
                    // Mode.
                    if (carSetup.RearLeftWideRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearLeftWideRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearLeftWideRange;
                        if (carSetup.RearLeftWideRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    // Slot 30. As in every block, this speaker's position is found by a fresh scan
                    // of OutputChannelUIPosition; nothing is cached from earlier slots.
                    if (carSetup.RearRightWideRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearRightWideRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearRightWideRange;
                        if (carSetup.RearRightWideRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region RearFullRange

                    // Slot 31, the first rear full range slot, in the same place in the order as
                    // slot 15 in the front section.
                    if (carSetup.RearLeftFullRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearLeftFullRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearLeftFullRange;
                        if (carSetup.RearLeftFullRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    // Slot 32. Example: a RearRightFullRange mapped to output 7 writes its name
                    // into channelNameComboBox7 and, when bridged, checks
                    // bridgeSwitchToggleButton7.
                    if (carSetup.RearRightFullRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearRightFullRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearRightFullRange;
                        if (carSetup.RearRightFullRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region RearCoaxial

                    // Slot 33, the first rear coaxial slot.
                    if (carSetup.RearLeftCoaxial.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearLeftCoaxial.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearLeftCoaxial;
                        if (carSetup.RearLeftCoaxial.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    // Slot 34, the last rear slot. A failure here loses only the rear right
                    // coaxial and everything after it.
                    if (carSetup.RearRightCoaxial.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearRightCoaxial.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearRightCoaxial;
                        if (carSetup.RearRightCoaxial.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        // After this block the 34 front and rear slots are done. Only the
                        // subwoofer, surround and center slots remain.
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #endregion

                    #region Subwoofer

                    // The left and right subwoofers come after every front and rear speaker.
                    // SubwooferCenter is handled separately, as the very last block.
                    if (carSetup.SubwooferLeft.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 35. The left subwoofer is placed only after every front and rear
                        // speaker, so it overwrites any of their names on a shared output.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.SubwooferLeft.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.SubwooferLeft;
                        if (carSetup.SubwooferLeft.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    if (carSetup.SubwooferRight.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 36. The right subwoofer is looked up by its own Key, separately
                        // from the left one.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.SubwooferRight.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.SubwooferRight;
                        if (carSetup.SubwooferRight.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        // With every slot from 1 to 36 enabled, index has had 36 increments here.
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region Surround

                    #region FrontSurround

                    // Surround speakers run as the front pair, then the rear pair.
                    if (carSetup.SurroundFrontLeft.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 37, the first surround slot.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.SurroundFrontLeft.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        // The preset property is SurroundFrontLeft, and the name written is
                        // SurroundFrontLeftWideRange. The other three surround blocks pair their
                        // properties with WideRange names in the same way.
                        channelName.SelectedValue = (byte)OutputChannelName.SurroundFrontLeftWideRange;
                        if (carSetup.SurroundFrontLeft.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    if (carSetup.SurroundFrontRight.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 38. Its name is SurroundFrontRightWideRange, written to the output
                        // that this speaker's Key maps to.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.SurroundFrontRight.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.SurroundFrontRightWideRange;
                        if (carSetup.SurroundFrontRight.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region RearSurround

                    if (carSetup.SurroundRearLeft.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 39, the first rear surround slot. A failure here keeps both front
                        // surround names.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.SurroundRearLeft.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.SurroundRearLeftWideRange;
                        if (carSetup.SurroundRearLeft.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    if (carSetup.SurroundRearRight.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 40, the last surround slot, before the center sections.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.SurroundRearRight.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.SurroundRearRightWideRange;
                        if (carSetup.SurroundRearRight.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #endregion

                    #region CenterFront

                    #region FrontCenterTweeter

                    // Center speakers have no left/right pair, so each driver type has a single
                    // block. The front center set has no super tweeter block.
                    if (carSetup.FrontCenterTweeter.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 41, the first center slot. Center slots are visited after all 40
                        // left, right and surround slots.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontCenterTweeter.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        // Example: if FrontCenterTweeter maps to the same output as
                        // FrontLeftTweeter, slot 3 writes there first, and this slot leaves
                        // FrontCenterTweeter as the final name.
                        channelName.SelectedValue = (byte)OutputChannelName.FrontCenterTweeter;
                        if (carSetup.FrontCenterTweeter.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region FrontCenterMidRange

                    // Slot 42. It is placed on its own Key and Mode, whether or not the front
                    // center tweeter above was placed.
                    if (carSetup.FrontCenterMidRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontCenterMidRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontCenterMidRange;
                        if (carSetup.FrontCenterMidRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region FrontCenterPassiveCX2

                    // Slot 43, the front center passive cx2, in the same place in the driver order
                    // as in the front and rear sections.
                    if (carSetup.FrontCenterPassivecx2.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontCenterPassivecx2.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontCenterPassivecx2;
                        if (carSetup.FrontCenterPassivecx2.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region FrontCenterPassiveCX3

                    // Slot 44. A missing Key here loses slots 44 to 57, while the first 43 slots
                    // keep their names.
                    if (carSetup.FrontCenterPassivecx3.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontCenterPassivecx3.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontCenterPassivecx3;
                        if (carSetup.FrontCenterPassivecx3.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region FrontCenterWoofer

                    // Slot 45, the front center woofer.
                    if (carSetup.FrontCenterWoofer.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontCenterWoofer.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontCenterWoofer;
                        if (carSetup.FrontCenterWoofer.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region FrontCenterWideRange

                    // Slot 46. As elsewhere, only Mode.Bridge adds the switch, and any other
                    // enabled Mode writes just the name.
                    if (carSetup.FrontCenterWideRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontCenterWideRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontCenterWideRange;
                        if (carSetup.FrontCenterWideRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region FrontCenterFullRange

                    // Slot 47, the front center full range.
                    if (carSetup.FrontCenterFullRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontCenterFullRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontCenterFullRange;
                        if (carSetup.FrontCenterFullRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region FrontCenterCoaxial

                    // Slot 48, the last front center slot. The rear center set begins after it.
                    if (carSetup.FrontCenterCoaxial.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.FrontCenterCoaxial.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.FrontCenterCoaxial;
                        if (carSetup.FrontCenterCoaxial.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #endregion

                    #region CenterRear

                    #region RearCenterTweeter

                    // The rear center set uses the same driver order as the front center set.
                    if (carSetup.RearCenterTweeter.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 49, the first rear center slot, written after every front center
                        // name.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearCenterTweeter.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearCenterTweeter;
                        if (carSetup.RearCenterTweeter.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region RearCenterMidrange

                    // Slot 50. The property read here is RearCenterMidRange, and
                    // OutputChannelName.RearCenterMidRange is the name written.
                    if (carSetup.RearCenterMidRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearCenterMidRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearCenterMidRange;
                        if (carSetup.RearCenterMidRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region RearCenterPassiveCX2

                    // Slot 51, the rear center passive cx2.
                    if (carSetup.RearCenterPassivecx2.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearCenterPassivecx2.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearCenterPassivecx2;
                        if (carSetup.RearCenterPassivecx2.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region RearCenterPassiveCX3

                    // Slot 52. A failure here keeps every name from slots 1 to 51.
                    if (carSetup.RearCenterPassivecx3.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearCenterPassivecx3.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearCenterPassivecx3;
                        if (carSetup.RearCenterPassivecx3.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region RearCenterWoofer

                    // Slot 53, the rear center woofer.
                    if (carSetup.RearCenterWoofer.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearCenterWoofer.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearCenterWoofer;
                        if (carSetup.RearCenterWoofer.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region RearCenterWideRange

                    // Slot 54. It is looked up by its own Key, so it can share an output with the
                    // front center wide range and replace that name.
                    if (carSetup.RearCenterWideRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearCenterWideRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearCenterWideRange;
                        if (carSetup.RearCenterWideRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region RearCenterFullRange

                    // Slot 55, the rear center full range.
                    if (carSetup.RearCenterFullRange.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearCenterFullRange.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearCenterFullRange;
                        if (carSetup.RearCenterFullRange.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #region RearCenterCoaxial

                    // Slot 56, the last block that advances index.
                    if (carSetup.RearCenterCoaxial.Mode != (byte)Mode.Disabled)
                    {
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.RearCenterCoaxial.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        channelName.SelectedValue = (byte)OutputChannelName.RearCenterCoaxial;
                        if (carSetup.RearCenterCoaxial.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }

                        index += 1;
                        // This is the last CheckOutputIndex call. With all 56 slots before
                        // SubwooferCenter enabled, index has had 56 increments at this point.
                        index = CheckOutputIndex(index);
                    }

                    #endregion

                    #endregion

                    #region CenterSubwoofer

                    #region SubwooferCenter

                    // This last block does not advance index, since no assignment follows it.
                    // Reaching the end of the try means every enabled speaker in the preset was
                    // placed.
                    if (carSetup.SubwooferCenter.Mode != (byte)Mode.Disabled)
                    {
                        // Slot 57, the last slot. Its Key lookup still throws into the empty catch
                        // when no entry matches, but no later slot is lost by that.
                        var position = OutputChannelUIPosition.First(o => o.Key == carSetup.SubwooferCenter.Key).Value;
                        var channelName = FindChild<ComboBox>(ContentGrid, "channelNameComboBox" + position.ToString());
                        // A failure in this last block loses only the center subwoofer, and the
                        // names from all 56 earlier slots remain.
                        channelName.SelectedValue = (byte)OutputChannelName.SubwooferCenter;
                        // Bridging still applies here. Because the block ends without an index
                        // update, a bridged center subwoofer changes only its name and its switch.
                        if (carSetup.SubwooferCenter.Mode == (byte)Mode.Bridge)
                        {
                            var bridgeSwitchToggleButton = FindChild<SwitchToggleButton>(ContentGrid, "bridgeSwitchToggleButton" + position.ToString());
                            if (bridgeSwitchToggleButton != null)
                                bridgeSwitchToggleButton.IsChecked = true;
                        }
                    }

                    #endregion

                    #endregion
                }
                catch { }
            }));
        }
    }
}
