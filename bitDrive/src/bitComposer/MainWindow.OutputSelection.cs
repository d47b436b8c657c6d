/*
 * Keeps the main window's output-channel selection and editors consistent with the device
 * configuration. When a level changes, the same signed change is pushed to the outputs linked to
 * it, according to the routing control's link mode. When a new output is selected, the crossover,
 * equalizer, delay and graph views are reloaded for it. RefreshOutputChannelSelected picks a valid
 * output to select and hands it to ChangeCurrentOutputChannel, which either sets the selection or
 * reruns the refresh directly. Switching the routing view between inputs and outputs turns the
 * per-output editors on or off.
 */
using Controls;
using Extensions;
using Interfaces;
using DataInterfaces;
using DataModels;
using DeviceData;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ShapeDrawing = System.Drawing.Drawing2D;

namespace bitComposer
{
    public partial class MainWindow : Window, IDestroyer
    {
        /// <summary>
        /// Adds the edited level's change (new minus old) to the same memory slot of each linked
        /// output. Example: the edited output goes from 5 to 8 and a linked output holds 10, so the
        /// linked output becomes 13. Levels are read as sbyte, so a stored byte of 250 counts as
        /// -6; adding +3 gives -3, which is stored back as 253.
        /// </summary>
        private void OnLevelChangedOutputChannelLink(object sender, DataChangedEventArgs e)
        {
            // The link mode chooses which outputs follow the edit: 1 is the twin, 2 is the front
            // at the same position, 3 is the front plus each member's twin, and 9 is every output.
            // Any other value, including 0, links nothing.
            var outChannelLink = IORoutingControl.OutputChannelLink;

            switch (outChannelLink)
            {
                case 1:
                    var level1 = e.NewData as CLevel;
                    var oldLevel1 = e.OldData as CLevel;

                    // Zone and group lookups use the current zone, which is 1-based like MemoryRef
                    // and channel Keys, hence the "- 1" on each index.
                    var optwin = deviceConfiguration.OutputChannels.GetOutputChannelTwin(level1.OutputChannelRef, deviceConfiguration.Zones[ZoneControl.CurrentZone - 1], deviceConfiguration.Groups);
                    if (optwin != null)
                    {
                        var twinRef = optwin.Key;
                        var dif1 = (sbyte)deviceConfiguration.Levels[level1.MemoryRef - 1, twinRef - 1].Level + ((sbyte)level1.Level - (sbyte)oldLevel1.Level);
                        deviceConfiguration.Levels[level1.MemoryRef - 1, twinRef - 1].Level = (byte)dif1;
                    }

                    break;
                case 2:
                    var level2 = e.NewData as CLevel;
                    var oldLevel2 = e.OldData as CLevel;

                    // Finds the edited output's position within its groups, then gets the outputs
                    // in the current zone's front at that position.
                    var position = deviceConfiguration.OutputChannels[level2.OutputChannelRef - 1].GetOutputChannelPosition(deviceConfiguration.Groups);
                    var front2 = deviceConfiguration.OutputChannels.GetOutputChannelFront(deviceConfiguration.Zones[ZoneControl.CurrentZone - 1], deviceConfiguration.Groups, position);
                    // Front entries can be null and are skipped. The edited output itself is
                    // excluded so it does not receive its own change twice.
                    for (var i = 0; i < front2.Length; ++i)
                        if (front2[i] != null && front2[i].Key != level2.OutputChannelRef)
                        {
                            var dif2 = (sbyte)deviceConfiguration.Levels[level2.MemoryRef - 1, front2[i].Key - 1].Level + ((sbyte)level2.Level - (sbyte)oldLevel2.Level);
                            deviceConfiguration.Levels[level2.MemoryRef - 1, front2[i].Key - 1].Level = (byte)dif2;
                        }

                    break;
                case 3:
                    var level3 = e.NewData as CLevel;
                    var oldLevel3 = e.OldData as CLevel;

                    var position3 = deviceConfiguration.OutputChannels[level3.OutputChannelRef - 1].GetOutputChannelPosition(deviceConfiguration.Groups);
                    var front3 = deviceConfiguration.OutputChannels.GetOutputChannelFront(deviceConfiguration.Zones[ZoneControl.CurrentZone - 1], deviceConfiguration.Groups, position3);
                    for (var i = 0; i < front3.Length; ++i)
                    {
                        if (front3[i] != null && front3[i].Key != level3.OutputChannelRef)
                        {
                            var dif3 = (sbyte)deviceConfiguration.Levels[level3.MemoryRef - 1, front3[i].Key - 1].Level + ((sbyte)level3.Level - (sbyte)oldLevel3.Level);
                            deviceConfiguration.Levels[level3.MemoryRef - 1, front3[i].Key - 1].Level = (byte)dif3;
                        }

                        // The twin lookup also runs for the edited output's own front entry, so
                        // the edited output's twin is updated even though the output itself was
                        // skipped above.
                        var twin3 = front3[i] != null ? deviceConfiguration.OutputChannels.GetOutputChannelTwin(front3[i].Key, deviceConfiguration.Zones[ZoneControl.CurrentZone - 1], deviceConfiguration.Groups) : null;
                        if (twin3 != null)
                        {
                            var dif4 = (sbyte)deviceConfiguration.Levels[level3.MemoryRef - 1, twin3.Key - 1].Level + ((sbyte)level3.Level - (sbyte)oldLevel3.Level);
                            deviceConfiguration.Levels[level3.MemoryRef - 1, twin3.Key - 1].Level = (byte)dif4;
                        }
                    }
                    break;
                case 9:
                    var level9 = e.NewData as CLevel;
                    var oldLevel9 = e.OldData as CLevel;

                    // Applies the change to every non-null output except the edited one, whatever
                    // its zone.
                    for (var i = 0; i < deviceConfiguration.OutputChannels.Length; ++i)
                        if (deviceConfiguration.OutputChannels[i] != null && deviceConfiguration.OutputChannels[i].Key != level9.OutputChannelRef)
                        {
                            var dif5 = (sbyte)deviceConfiguration.Levels[level9.MemoryRef - 1, deviceConfiguration.OutputChannels[i].Key - 1].Level + ((sbyte)level9.Level - (sbyte)oldLevel9.Level);
                            deviceConfiguration.Levels[level9.MemoryRef - 1, deviceConfiguration.OutputChannels[i].Key - 1].Level = (byte)dif5;
                        }
                    break;
                default:
                    break;
            }
        }

        private void OnOutputSelectionChanged(object sender, EventArgs e)
        {
            // Runs only for a real selection (a 1-based index above 0) whose output is not
            // disabled; otherwise the editors keep their current content.
            if (IORoutingControl.CurrentOutputChannel > 0 && deviceConfiguration.OutputChannels[IORoutingControl.CurrentOutputChannel - 1].IsEnabled != COutputChannel.OUTPUTCHANNEL_DISABLED)
            {
                // Pinpoints are removed before the data is reloaded and created again afterwards,
                // so the new ones are built for the newly selected output.
                DestroySectionsPinpoints();

                UpdateCrossoverData();
                UpdateEqualizerData();
                UpdateDelayData();
                UpdateGraph();
                UpdateGraphSettings();

                CreateSectionsPinpoints();
                // Brings the selected output's plot to the front of the graph.
                SetPlotOutputOnTop(IORoutingControl.CurrentOutputChannel - 1);
            }
        }

        private void ChangeCurrentOutputChannel(byte outputChannelIndex)
        {
            // When the index is unchanged, assigning it would leave the views as they are, so the
            // refresh is called directly instead.
            if (IORoutingControl.CurrentOutputChannel != outputChannelIndex)
                IORoutingControl.CurrentOutputChannel = outputChannelIndex;
            else
                OnOutputSelectionChanged(this, new EventArgs());
        }
        /// <summary>
        /// The current output stays selected only when it is in the current zone, is enabled, and
        /// no output with Bridge == 1 names it as its BridgeConfiguration; keepsSelection records
        /// that outcome.
        /// </summary>
        private void RefreshOutputChannelSelected()
        {
            bool keepsSelection = false;
            byte oc = 0;
            if (deviceConfiguration.Zones != null)
            {
                if (IORoutingControl.CurrentOutputChannel > 0 && deviceConfiguration.Zones[ZoneControl.CurrentZone - 1].ZoneOutputChannelRefs.Contains(deviceConfiguration.OutputChannels[IORoutingControl.CurrentOutputChannel - 1].Key)
                    && deviceConfiguration.OutputChannels[IORoutingControl.CurrentOutputChannel - 1].IsEnabled != COutputChannel.OUTPUTCHANNEL_DISABLED)
                {
                    keepsSelection = true;
                    for (int i = 0; i < deviceConfiguration.OutputChannels.Length; ++i)
                        if (deviceConfiguration.OutputChannels[i].Bridge == COutputChannel.BRIDGE_ON && deviceConfiguration.OutputChannels[i].BridgeConfiguration == IORoutingControl.CurrentOutputChannel)
                        {
                            keepsSelection = false;
                            break;
                        }
                }
            }

            // Falls back to the lowest-numbered output reference in the current zone that is
            // enabled and is not the BridgeConfiguration of any output with Bridge on. Example:
            // the zone holds refs {4, 2, 6}, output 2 is disabled and output 4 is bridged into, so
            // 6 is chosen.
            if (!keepsSelection)
            {
                oc = 0;
                // If there are no zones, or the current zone has no reference list, oc stays 0.
                // OnOutputSelectionChanged ignores 0, so nothing is refreshed in that case.
                if (deviceConfiguration.Zones != null && deviceConfiguration.Zones.Length != 0 && deviceConfiguration.Zones[ZoneControl.CurrentZone - 1].ZoneOutputChannelRefs != null)
                {
                    var zoneOutputChannelRefsSorted = deviceConfiguration.Zones[ZoneControl.CurrentZone - 1].ZoneOutputChannelRefs.OrderBy(o => o).ToList();
                    for (int i = 0; i < zoneOutputChannelRefsSorted.Count; ++i)
                    {
                        var channelRef = zoneOutputChannelRefsSorted[i];
                        // First throws InvalidOperationException if no output has this Key. An
                        // IsEnabled value of 0 is treated here as disabled.
                        if (deviceConfiguration.OutputChannels.First(x => x.Key == channelRef).IsEnabled == 0)
                            continue;

                        bool isBridged = false;
                        for (int k = 0; k < deviceConfiguration.OutputChannels.Length; ++k)
                            if (deviceConfiguration.OutputChannels[k].Bridge == COutputChannel.BRIDGE_ON && deviceConfiguration.OutputChannels[k].BridgeConfiguration == channelRef)
                            {
                                isBridged = true;
                                break;
                            }

                        if (!isBridged)
                        {
                            oc = channelRef;
                            break;
                        }
                    }
                }
            }
            else
                oc = IORoutingControl.CurrentOutputChannel;

            // The index passed on is either the kept selection or the chosen fallback; it is 0
            // when no output qualifies.
            ChangeCurrentOutputChannel(oc);
        }
        /// <summary>
        /// Only changes that come from a RadioButton are handled. Each editor is touched only when
        /// both its data and its control exist.
        /// </summary>
        private void OnIORoutingControlSelectionChanged(object sender, bool isOutputsSelected)
        {
            if (sender is RadioButton)
            {
                if (deviceConfiguration.Crossovers != null && CrossoverControl != null)
                {
                    // With outputs selected the crossover editor is usable at full opacity;
                    // otherwise it is disabled and dimmed to 0.6. The equalizer and delay editors
                    // below follow the same pattern.
                    if (isOutputsSelected)
                    {
                        CrossoverControl.IsEnabled = true;
                        CrossoverControl.Opacity = 1f;
                    }
                    else
                    {
                        CrossoverControl.IsEnabled = false;
                        CrossoverControl.Opacity = 0.6;
                    }
                }
                if (deviceConfiguration.Equalizers != null && EqualizerControl != null)
                {
                    if (isOutputsSelected)
                    {
                        EqualizerControl.IsEnabled = true;
                        EqualizerControl.Opacity = 1f;
                    }
                    else
                    {
                        EqualizerControl.IsEnabled = false;
                        EqualizerControl.Opacity = 0.6;
                    }
                }

                if (deviceConfiguration.Delays != null && DelayControl != null)
                {
                    if (isOutputsSelected)
                    {
                        DelayControl.IsEnabled = true;
                        DelayControl.Opacity = 1f;
                    }
                    else
                    {
                        DelayControl.IsEnabled = false;
                        DelayControl.Opacity = 0.6;
                    }
                }
            }
        }
    }
}
