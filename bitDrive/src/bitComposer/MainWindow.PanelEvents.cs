/*
 * Event handlers of the main window react to changes in the equalizer, delay, memory, zone and
 * source panels. They keep deviceConfiguration, the graphs and the command channel to the device
 * in step. Per-output data live in two-dimensional arrays indexed [CurrentMemory - 1, channel -
 * 1], so memory and channel numbers are 1-based. Linked channels get mirrored equalizer edits or
 * shifted delay corrections. The two export handlers open a CopyPanel dialog in the shared
 * dialogBase field, and on OK they copy settings and send commands with pauses between them. Every
 * command goes out only when CommandRequest_CanExecute allows it, but the local data change is
 * kept either way.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Printing;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Numerics;
using System.Threading;
using Interfaces;
using DataModels;
using Extensions;
using DataInterfaces;
using Controls;
using System.Text;
using System.Xml.Schema;
using UsbLink;
using System.Windows.Media.Animation;
using System.Net.Http;
using System.Net.Http.Headers;
using Culture;
using System.Windows.Markup;
using System.Drawing.Printing;
using System.Security.Permissions;
using System.ServiceModel;

namespace bitComposer
{
    /// <summary>
    /// MainWindow.xaml interaction logic
    /// </summary>
    public partial class MainWindow : Window, IDestroyer
    {
        /// <summary>
        /// Mirrors an equalizer edit on the current output channel onto its twin channel when the
        /// equalizer panel's link mode is 1. Modes 0, 2 and 3 do nothing, and values of 4 or more
        /// return before any state is touched. e.NewData decides the work: a BiquadSection copies
        /// one section, and a CEqualizer carries over a type change or a bypass change, or else
        /// resets every twin section.
        /// </summary>
        private void OnEqualizerChangedOutputChannelLink(object sender, DataChangedEventArgs e)
        {
            byte links;

            if (EqualizerControl.OutputChannelLink < 0x04)
                links = EqualizerControl.OutputChannelLink;
            else
                return;

            switch(links)
            {
                case 0x00:
                case 0x02:
                case 0x03:
                    break;
                case 0x01:

                    // The twin is looked up within the current zone and the device groups. When no
                    // twin is found, nothing is changed, drawn or sent.
                    if (deviceConfiguration.OutputChannels.GetOutputChannelTwin(IORoutingControl.CurrentOutputChannel, deviceConfiguration.Zones[ZoneControl.CurrentZone - 1], deviceConfiguration.Groups) is COutputChannel outputChannelTwin && outputChannelTwin != null)
                    {
                        // If the two channels' equalizer types already differ, the edit may go on
                        // only when it is this panel's own type change away from a type that
                        // matched the twin. Otherwise a localized message box is shown and the
                        // handler returns before SetBusy, so the busy state is never entered on
                        // that path.
                        if (deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].Type != deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Type)
                        {
                            bool showChangeType = false;
                            // Example: the twin has type 1 and the current channel just switched
                            // from 1 to 2. OldData.Type is then 1, showChangeType becomes true,
                            // and the twin follows to type 2. A BiquadSection edit between
                            // mismatched channels has no CEqualizer OldData, so it is always
                            // refused.
                            if (sender is EqualizerPanel && e.OldData is CEqualizer)
                            {
                                CEqualizer equalizer = e.OldData as CEqualizer;
                                if (equalizer != null && deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Type == equalizer.Type)
                                    showChangeType = true;
                            }
                            if(showChangeType == false)
                            {
                                DialogMessageBox.Show(CultureManager.GetString(cultureManager.LanguagePack, "4.0.2"), CultureManager.GetString(cultureManager.LanguagePack, "4.0.1"), CultureManager.GetButtonsString(cultureManager.LanguagePack), DialogBase.DialogBaseVisibleButtons.Ok, DialogBase.DialogBaseButtonsPosition.Center, this);
                                return;
                            }
                        }
                        
                        // From here on the twin's data change, and the window stays busy until
                        // SetIdle near the end of the case.
                        SetBusy();
                        if (e.NewData is BiquadSection)
                        {
                            BiquadSection biquadSection = e.NewData as BiquadSection;
                            // Section keys are 1-based. A key larger than the twin's section count
                            // is skipped without notice, so the twin's total response is still
                            // re-evaluated and redrawn but nothing is copied or sent.
                            if (biquadSection.Key <= deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections.Length)
                            {
                                // CopyTo writes the edited values into the twin's own section
                                // object. That section is then re-synthesized and re-evaluated so
                                // the twin's graph matches the new coefficients.
                                biquadSection.CopyTo(deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections[biquadSection.Key - 1]);
                                // compute biquad
                                deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections[biquadSection.Key - 1].Synthesis();
                                // evaluate section response
                                deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections[biquadSection.Key - 1].EvaluateFrequencyResponse();
                                // send commands
                                if (CommandRequest_CanExecute(null))
                                {
                                    // The command addresses the twin channel but carries the
                                    // section object from the event, not the twin's copy of it.
                                    CommandRequest.CommandArgsEqualizerSection item = new CommandRequest.CommandArgsEqualizerSection
                                    {
                                        MemoryRef = deviceConfiguration.Device.CurrentMemory,
                                        OutputChannelRef = outputChannelTwin.Key,
                                        Sections = new BiquadSection[] { biquadSection }
                                    };
                                    Command_EqualizerSectionChanged(item);
                                }
                            }
                        }
                        else if (e.NewData is CEqualizer)
                        {
                            // Both payloads are read as CEqualizer; the type and bypass tests
                            // below use OldData as well as NewData.
                            CEqualizer equalizerNew = e.NewData as CEqualizer;
                            CEqualizer equalizerOld = e.OldData as CEqualizer;
                            
                            // The pair of tests reduces to: the new type differs from the twin's,
                            // or the old type did. Example: with twin 2, old 1 and new 2 the
                            // branch is still taken, so a type command is sent even though the
                            // twin already has that type.
                            if (equalizerNew.Type != deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Type ||
                                (equalizerNew.Type == deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Type && equalizerOld.Type != deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Type))
                            {
                                // Only when the twin goes from type 1 to type 2 and both have the
                                // same section count are all current sections copied into it
                                // first. Each copied section is re-synthesized and re-evaluated,
                                // and they are sent as one sections command.
                                if (deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Type == 1 && deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].Type == 2 && deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].Sections.Length == deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections.Length)
                                {
                                    foreach (BiquadSection section in deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].Sections)
                                    {
                                        section.CopyTo(deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections[section.Key - 1]);
                                        deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections[section.Key - 1].Synthesis();
                                        deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections[section.Key - 1].EvaluateFrequencyResponse();
                                    }
                                    
                                    if (CommandRequest_CanExecute(null))
                                    {
                                        CommandRequest.CommandArgsEqualizerSection equalizerSection = new CommandRequest.CommandArgsEqualizerSection
                                        {
                                            MemoryRef = deviceConfiguration.Device.CurrentMemory,
                                            OutputChannelRef = outputChannelTwin.Key,
                                            Sections = deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections
                                        };
                                        Command_EqualizerSectionChanged(equalizerSection);
                                    }
                                }
                                
                                // The twin then takes the current channel's type. Any sections
                                // command above is therefore issued before this type command.
                                deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Type = deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].Type;
                                if (CommandRequest_CanExecute(null))
                                {
                                    CommandRequest.CommandArgsEqualizerType item = new CommandRequest.CommandArgsEqualizerType
                                    {
                                        MemoryRef = deviceConfiguration.Device.CurrentMemory,
                                        OutputChannelRef = outputChannelTwin.Key,
                                        Type = deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Type
                                    };
                                    Command_EqualizerTypeChanged(item);
                                }
                            }
                            else if (equalizerNew.Bypass != deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Bypass ||
                                (equalizerNew.Bypass == deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Bypass && equalizerOld.Bypass != deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Bypass))
                            {
                                // Bypass uses the same new-or-old-differs test as type. The twin
                                // copies the current channel's Bypass value, and a BypassRestore
                                // command carries that value.
                                deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Bypass = deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].Bypass;
                                if (CommandRequest_CanExecute(null))
                                {
                                    CommandRequest.CommandArgsEqualizerBypassRestore item = new CommandRequest.CommandArgsEqualizerBypassRestore
                                    {
                                        MemoryRef = deviceConfiguration.Device.CurrentMemory,
                                        OutputChannelRef = outputChannelTwin.Key,
                                        BypassRestore = deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Bypass
                                    };
                                    Command_EqualizerBypassRestoreChanged(item);
                                }
                            }
                            else
                            {
                                // reset sections
                                for (int section = 0; section < deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections.Length; section++)
                                {
                                    // Any CEqualizer change that alters neither type nor bypass
                                    // resets every twin section. Type-1 equalizers take the first
                                    // entry of each section's TypeMaskCollection, type-2 take
                                    // section type 1, and other types keep their section type. All
                                    // sections then go through SetDefault, Synthesis and response
                                    // evaluation.
                                    if (deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Type == 0x01)
                                        deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections[section].Type = deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections[section].TypeMaskCollection[0];
                                    else if (deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Type == 0x02)
                                        deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections[section].Type = 1;

                                    deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections[section].SetDefault();
                                    // compute biquad
                                    deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections[section].Synthesis();
                                    // evaluate section response
                                    deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].Sections[section].EvaluateFrequencyResponse();
                                }
                                
                                // send commands
                                if (CommandRequest_CanExecute(null))
                                {
                                    // Unlike the bypass branch, which sends the twin's Bypass
                                    // value, this request sends the fixed value 255.
                                    CommandRequest.CommandArgsEqualizerBypassRestore by = new CommandRequest.CommandArgsEqualizerBypassRestore
                                    {
                                        MemoryRef = deviceConfiguration.Device.CurrentMemory,
                                        OutputChannelRef = outputChannelTwin.Key,
                                        BypassRestore = 255
                                    };
                                    // restore/bypass all sections
                                    Command_EqualizerBypassRestoreChanged(by);
                                }
                            }
                        }
                        // get total response
                        deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, outputChannelTwin.Key - 1].EvaluateTotalFrequencyResponse();
                        // draw
                        DrawOutputGraph(outputChannelTwin.Key - 1);
                        // SetIdle comes before DrawSumGraph, so the summed graph is redrawn after
                        // the busy state ends.
                        SetIdle();
                        DrawSumGraph();
                    }
                  break;
            }
        }

        /// <summary>
        /// Opens a copy dialog for copying the current output channel's equalizer onto other output
        /// channels in the current memory. The current channel is left out of the destinations. So
        /// are channels whose IsEnabled is OUTPUTCHANNEL_DISABLED or 0xFE, and every ref named in
        /// the BridgeConfiguration of a channel with Bridge on. The exclusion list holds channel
        /// keys, while CopyElement entries are built with zero-based indexes.
        /// </summary>
        private void OnEqualizerExportClicked(object sender, EventArgs e)
        {
            int indexCurrentOutput = IORoutingControl.CurrentOutputChannel - 1;
            List<int> outputChannelRefs = new List<int>();
            for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
            {
                if (i == indexCurrentOutput)
                    outputChannelRefs.Add((int)(deviceConfiguration.OutputChannels[i].Key));
                else if (deviceConfiguration.OutputChannels[i].IsEnabled == COutputChannel.OUTPUTCHANNEL_DISABLED || deviceConfiguration.OutputChannels[i].IsEnabled == 0xFE)
                    outputChannelRefs.Add((int)(deviceConfiguration.OutputChannels[i].Key));
                // This test runs for every channel, the current one included. Example: a channel
                // with Bridge on and BridgeConfiguration 2 keeps the channel with key 2 out of the
                // destinations.
                if (deviceConfiguration.OutputChannels[i].BridgeConfiguration != 0 && deviceConfiguration.OutputChannels[i].Bridge == COutputChannel.BRIDGE_ON)
                    outputChannelRefs.Add((int)(deviceConfiguration.OutputChannels[i].BridgeConfiguration));
            }
            List<CopyElement> destinations = new List<CopyElement>();
            for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
            {
                if (outputChannelRefs.Contains((int)(deviceConfiguration.OutputChannels[i].Key)) == false)
                    destinations.Add(new CopyElement(i, deviceConfiguration.OutputChannels[i].Tag, deviceConfiguration.OutputChannels[i].Paint, false));
            }
            // When OK is pressed, the handler reads IsSelected from the destinations list built
            // above.
            CopyPanel copyPanel = new CopyPanel
            {
                Style = (Style)FindResource("Qualenia.CopyPanelStyle"),
                LanguagePack = cultureManager.LanguagePack,
                SourceCopy = new CopyElement(indexCurrentOutput, deviceConfiguration.OutputChannels[indexCurrentOutput].Tag, deviceConfiguration.OutputChannels[indexCurrentOutput].Paint, false),
                DestinationsCopy = destinations.ToArray(),
            };
            // The dialog replaces whatever the shared dialogBase field held before. Only OkEvent
            // is handled here, so Cancel copies nothing.
            dialogBase = new DialogBase
            {
                MaxWidth = 240,
                MaxHeight = 320,
                Autosize = DialogBase.AutosizeType.AutosizeBoth,
                DialogBaseButtonsText = CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = true,
                DialogContent = copyPanel
            };

            // The handler captures indexCurrentOutput when the dialog opens, but reads
            // CurrentMemory when OK is pressed.
            dialogBase.OkEvent += (object lo, EventArgs le) =>
            {
                CEqualizer source = deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput];
                SetBusy();
                
                for (int i = 0; i < destinations.Count; i++)
                {
                    if (destinations[i].IsSelected == true)
                    {
                        // Each selected entry's Tag is used as the zero-based output index of the
                        // target equalizer in the same memory.
                        CEqualizer target = deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, (int)(destinations[i].Tag)];
                        // A target whose CopyTo returns false is skipped entirely: no synthesis,
                        // no command and no pause.
                        if (source.CopyTo(target) == true)
                        {
                            // Each section's response and then the total response are re-evaluated
                            // so the target's graph data match its new coefficients.
                            target.Synthesis();
                            for(int section = 0; section < target.Sections.Length; section++)
                                target.Sections[section].EvaluateFrequencyResponse();
                            target.EvaluateTotalFrequencyResponse();
                            
                            if (CommandRequest_CanExecute(null))
                            {
                                SendEqualizerCommands(target);
                            }
                            
                            // The pause follows every successful copy even when no command could
                            // be sent. N copied targets therefore block the handler for N times
                            // WAIT_DELAY_COMMAND_INMS.
                            Thread.Sleep((int)WAIT_DELAY_COMMAND_INMS);
                        }
                    }
                }
                // The graph is updated once, after all targets, before the busy state is cleared.
                UpdateGraph();
                SetIdle();
            };
            dialogBase.Show();
        }
        /// <summary>
        /// Redraws the selected section's response and moves its layout pinpoint whenever the
        /// selected equalizer section changes.
        /// </summary>
        private void OnCurrentSectionChanged(object sender, EventArgs e)
        {
            DrawEqSectionGraph(EqualizerControl.SelectedSection);
            SetLayoutSectionPinpoint(EqualizerControl.SelectedSection);
        }

        /// <summary>
        /// After an equalizer type change, the section pinpoints are torn down first and recreated
        /// only after UpdateGraphSettings and UpdateGraph have run.
        /// </summary>
        private void OnEqualizerTypeChanged(object sender, EventArgs e)
        {
            DestroySectionsPinpoints();
            UpdateGraphSettings();
            UpdateGraph();
            CreateSectionsPinpoints();
            // CurrentOutputChannel is 1-based and 0 would give index -1, so the plot is raised
            // only for a positive value.
            if (IORoutingControl.CurrentOutputChannel > 0)
                SetPlotOutputOnTop(IORoutingControl.CurrentOutputChannel - 1);
        }
        /// <summary>
        /// Redraws all section pinpoints when the equalizer panel loses focus, unless one of its
        /// sliders is still in use. With one or no sliders it returns at once. That includes a
        /// sender that is not an EqualizerPanel, because the search root is then null. Count() and
        /// the foreach each walk the visual tree again, since the search is lazy.
        /// </summary>
        private void OnEqualizerLostFocus(object sender, EventArgs e)
        {
            IEnumerable<Slider> children = FindVisualChildren<Slider>(sender as EqualizerPanel);

            if (children.Count() <= 1)
                return;
            
            foreach (Slider child in children)
            {
                if (child is Slider)
                {
                    var slider = child as Slider;
                    // A slider that still holds keyboard focus or has the mouse over it cancels
                    // the redraw.
                    if (slider.IsKeyboardFocusWithin || slider.IsMouseOver)
                        return;
                }
            }
            this.DrawSectionsPinpoints();
        }
        /// <summary>
        /// Lazily walks the visual tree depth first and yields every descendant of type T, each
        /// parent before its own descendants. A null root yields nothing, and the root itself is
        /// never yielded.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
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
                }
            }
        }
        
        /// <summary>
        /// When the delay panel's link mode is 2, shifts the delay correction of the other front
        /// channels at the same position by the amount the edited channel changed. Modes 0, 1 and 3
        /// do nothing, values of 4 or more return, and senders other than DelayPanel are ignored.
        /// </summary>
        private void OnDelayChangedOutputChannelLink(object sender, DataChangedEventArgs e)
        {
            if (sender is DelayPanel)
            {
                byte outputChannelLink;

                if (DelayControl.OutputChannelLink < 0x04)
                    outputChannelLink = DelayControl.OutputChannelLink;
                else
                    return;

                switch (outputChannelLink)
                {
                    case 0x00:
                    case 0x01:
                    case 0x03:
                        break;
                    case 0x02:
                        // Both payloads are read as CDelay. OutputChannelRef is 1-based, hence the
                        // - 1 when indexing OutputChannels.
                        CDelay dataNew = e.NewData as CDelay;
                        CDelay dataOld = e.OldData as CDelay;
                        // The edited channel's position within the groups selects which front
                        // channels of the current zone are linked. A null result means nothing is
                        // updated.
                        Extensions.OutputChannelPosition outputChannelPosition = deviceConfiguration.OutputChannels[dataNew.OutputChannelRef - 1].GetOutputChannelPosition(deviceConfiguration.Groups);
                        COutputChannel[] frontDualOutputChannels = deviceConfiguration.OutputChannels.GetOutputChannelFront(deviceConfiguration.Zones[ZoneControl.CurrentZone - 1], deviceConfiguration.Groups, outputChannelPosition);
                        if (frontDualOutputChannels != null)
                        {
                            for (int i = 0; i < frontDualOutputChannels.Length; i++)
                            {
                                // The edited channel itself and null entries are skipped, so only
                                // its linked partners are shifted.
                                if (frontDualOutputChannels[i] != null && frontDualOutputChannels[i].Key != dataNew.OutputChannelRef && deviceConfiguration.Delays != null)
                                {
                                    // Only the difference is applied, which keeps each linked
                                    // channel's own offset. Example: the edited channel moves from
                                    // 1.5 to 2.0, so a linked channel at 0.7 becomes 1.2.
                                    float delayCorrectionNew = deviceConfiguration.Delays[deviceConfiguration.Device.CurrentMemory - 1, frontDualOutputChannels[i].Key - 1].DelayCorrection + (dataNew.DelayCorrection - dataOld.DelayCorrection);
                                    deviceConfiguration.Delays[deviceConfiguration.Device.CurrentMemory - 1, frontDualOutputChannels[i].Key - 1].DelayCorrection = delayCorrectionNew;
                                    if (CommandRequest_CanExecute(null))
                                    {
                                        // Commands go out per linked channel with no pause between
                                        // them, unlike in the export handlers.
                                        SendDelayCorrectionCommands(deviceConfiguration.Delays[deviceConfiguration.Device.CurrentMemory - 1, frontDualOutputChannels[i].Key - 1]);
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Opens a copy dialog for copying the current memory's per-output crossover, equalizer,
        /// delay and level settings into other memories. Destinations offered are the other
        /// memories whose IsEnabled is neither MEMORY_DISABLED nor 0xFE. Each must also reference
        /// at least one source whose IsEnabled is neither 0xFE nor 0, so a memory with no source
        /// refs is never offered.
        /// </summary>
        private void OnMemoryExportClicked(object sender, EventArgs e)
        {
            int indexCurrentMemory = deviceConfiguration.Device.CurrentMemory - 1;
            List<CopyElement> destinations = new List<CopyElement>();

            for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
            {
                if (i != indexCurrentMemory && deviceConfiguration.Memories[i].IsEnabled != CMemory.MEMORY_DISABLED && deviceConfiguration.Memories[i].IsEnabled != 0xFE)
                {
                    bool isSourcesDisabled = true;
                    foreach (byte sourceKey in deviceConfiguration.Memories[i].MemorySourceRefs)
                    {
                        // First throws when no source has the key, so every key in
                        // MemorySourceRefs must exist in Sources.
                        if (deviceConfiguration.Sources.First(s => s.Key == sourceKey).IsEnabled != 0xFE && deviceConfiguration.Sources.First(s => s.Key == sourceKey).IsEnabled != 0)
                        {
                            isSourcesDisabled = false;
                            break;
                        }
                    }
                    if(isSourcesDisabled == false)
                        destinations.Add(new CopyElement(i, deviceConfiguration.Memories[i].Tag, uint.MaxValue, false));
                }
            }
            CopyPanel copyPanel = new CopyPanel
            {
                Style = (Style)FindResource("Qualenia.CopyPanelStyle"),
                LanguagePack = cultureManager.LanguagePack,
                SourceCopy = new CopyElement(indexCurrentMemory, deviceConfiguration.Memories[indexCurrentMemory].Tag, uint.MaxValue, false),
                DestinationsCopy = destinations.ToArray(),
            };
            dialogBase = new DialogBase
            {
                MaxWidth = 240,
                MaxHeight = 320,
                Autosize = DialogBase.AutosizeType.AutosizeBoth,
                DialogBaseButtonsText = CultureManager.GetButtonsString(cultureManager.LanguagePack),
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = true,
                DialogContent = copyPanel
            };

            // Every output of the memory is copied, so the current output channel is not excluded
            // here. Only disabled channels and bridge partner refs are skipped.
            dialogBase.OkEvent += (object lo, EventArgs le) =>
            {
                CMemory source = deviceConfiguration.Memories[indexCurrentMemory];
                SetBusy();

                List<int> outputChannelRefs = new List<int>();
                for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
                {
                    if (deviceConfiguration.OutputChannels[i].IsEnabled == 0xFE || deviceConfiguration.OutputChannels[i].IsEnabled == COutputChannel.OUTPUTCHANNEL_DISABLED)
                        outputChannelRefs.Add((int)(deviceConfiguration.OutputChannels[i].Key));
                    if (deviceConfiguration.OutputChannels[i].BridgeConfiguration != 0 && deviceConfiguration.OutputChannels[i].Bridge == COutputChannel.BRIDGE_ON)
                        outputChannelRefs.Add((int)(deviceConfiguration.OutputChannels[i].BridgeConfiguration));
                }

                // Start and end sync commands bracket all copy commands. Each is sent only if
                // CommandRequest_CanExecute allows it at that moment.
                if (CommandRequest_CanExecute(null))
                {
                    SendStartSyncCommands();
                }
                for (int i = 0; i < destinations.Count; i++)
                {
                    if (destinations[i].IsSelected == true)
                    {
                        CMemory target = deviceConfiguration.Memories[(int)(destinations[i].Tag)];
                        // IsCopyCompatible is called on source with source and target as
                        // arguments. An incompatible target memory is skipped entirely.
                        if (source.IsCopyCompatible(source, target) == true)
                        {
                            // The same zero-based index j addresses both memories in the
                            // Crossovers, Equalizers, Delays and Levels arrays, so each output is
                            // copied onto the same output in the target memory.
                            for (int j = 0; j < deviceConfiguration.OutputChannels.Length; j++)
                            {
                                if (outputChannelRefs.Contains((int)(deviceConfiguration.OutputChannels[j].Key)) == false)
                                {
                                    CCrossover souceCrossover = deviceConfiguration.Crossovers[indexCurrentMemory, j];
                                    CCrossover targetCrossover = deviceConfiguration.Crossovers[(int)(destinations[i].Tag), j];
                                    CEqualizer sourceEqualizer = deviceConfiguration.Equalizers[indexCurrentMemory, j];
                                    CEqualizer targetEqualizer = deviceConfiguration.Equalizers[(int)(destinations[i].Tag), j];
                                    CDelay sourceDelay = deviceConfiguration.Delays[indexCurrentMemory, j];
                                    CDelay targetDelay = deviceConfiguration.Delays[(int)(destinations[i].Tag), j];
                                    CLevel sourceLevel = deviceConfiguration.Levels[indexCurrentMemory, j];
                                    CLevel targetLevel = deviceConfiguration.Levels[(int)(destinations[i].Tag), j];
                                    
                                    // The four copies are independent. A CopyTo that returns false
                                    // skips only that block's synthesis, commands and pause.
                                    if(souceCrossover.CopyTo(targetCrossover))
                                    {
                                        targetCrossover.Synthesis();
                                        targetCrossover.EvaluateFrequencyResponse();
                                        
                                        if (CommandRequest_CanExecute(null))
                                        {
                                            SendCrossoverCommands(targetCrossover);
                                        }
                                        
                                        Thread.Sleep((int)WAIT_DELAY_COMMAND_INMS);
                                    }
                                    if (sourceEqualizer.CopyTo(targetEqualizer))
                                    {
                                        targetEqualizer.Synthesis();
                                        // Only the total equalizer response is re-evaluated here,
                                        // not each section's as in the equalizer export.
                                        targetEqualizer.EvaluateTotalFrequencyResponse();
                                        
                                        if (CommandRequest_CanExecute(null))
                                        {
                                            SendEqualizerCommands(targetEqualizer);
                                        }
                                        
                                        Thread.Sleep((int)WAIT_DELAY_COMMAND_INMS);
                                    }
                                    if (sourceDelay.CopyTo(targetDelay))
                                    {
                                        if (CommandRequest_CanExecute(null))
                                        {
                                            // A delay needs three commands, with a pause after
                                            // each, so a copied delay costs three pauses. Example:
                                            // one target memory with two copied outputs where all
                                            // four copies succeed gives 2 × (1 + 1 + 3 + 1) = 12
                                            // pauses.
                                            SendTimeOfFlightCommands(targetDelay);
                                            Thread.Sleep((int)WAIT_DELAY_COMMAND_INMS);
                                            SendDelayInSampleCommands(targetDelay);
                                            Thread.Sleep((int)WAIT_DELAY_COMMAND_INMS);
                                            SendDelayCorrectionCommands(targetDelay);
                                        }
                                        Thread.Sleep((int)WAIT_DELAY_COMMAND_INMS);
                                    }
                                    if (sourceLevel.CopyTo(targetLevel))
                                    {
                                        if (CommandRequest_CanExecute(null))
                                        {
                                            SendLevelCommands(targetLevel);
                                        }
                                        Thread.Sleep((int)WAIT_DELAY_COMMAND_INMS);
                                    }
                                }
                            }
                        }
                    }
                }
                if (CommandRequest_CanExecute(null))
                {
                    SendEndSyncCommands();
                }
                // No graph update follows a memory copy; only the busy state is cleared.
                SetIdle();
            };
            dialogBase.Show();
        }
        /// <summary>
        /// Brings the UI in line with a newly selected memory. If the memory uses the current
        /// source, the routing, crossover, equalizer and delay views are refreshed for it.
        /// Otherwise the first enabled source that the memory uses becomes current. If there is
        /// none, another memory that uses the current source is searched for. The sound-system
        /// items are then updated from whichever memory is current at the end.
        /// </summary>
        private void OnMemorySelectionChanged(object sender, EventArgs e)
        {
            if (deviceConfiguration.Memories[deviceConfiguration.Device.CurrentMemory - 1].MemorySourceRefs.Contains(deviceConfiguration.Device.CurrentSource))
            {
                // This refresh order is repeated in the memory fallback below: routing, selected
                // output, links, panel data, W points, pinpoints, then plot.
                IORoutingControl.CurrentMemory = deviceConfiguration.Device.CurrentMemory;
                IORoutingControl.OutputRefresh();
                RefreshOutputChannelSelected();
                IORoutingControl.RefreshOutputChannelsLink();
                UpdateCrossoverData();
                UpdateEqualizerData();
                UpdateDelayData();
                SetWPoints();
                DestroySectionsPinpoints();
                CreateSectionsPinpoints();
                SetPlotOutputOnTop(IORoutingControl.CurrentOutputChannel - 1);
            }
            else
            {
                bool changeSourceFound = false;
                for (int i = 0; i < deviceConfiguration.Sources.Length; i++)
                {
                    // A source qualifies when its IsEnabled is neither 0xFE nor SOURCE_DISABLED
                    // and the memory's refs contain its key. Sources are tried in array order and
                    // the first match wins.
                    if (deviceConfiguration.Sources[i].IsEnabled != 0xFE && deviceConfiguration.Sources[i].IsEnabled != CSource.SOURCE_DISABLED && deviceConfiguration.Memories[deviceConfiguration.Device.CurrentMemory - 1].MemorySourceRefs.Contains(deviceConfiguration.Sources[i].Key))
                    {
                        // A clone of the device, taken before CurrentSource changes, supplies the
                        // old data for OnDataChanged.
                        CDevice deviceOld = (CDevice)deviceConfiguration.Device.Clone();
                        deviceConfiguration.Device.CurrentSource = deviceConfiguration.Sources[i].Key;
                        // In this branch the panel data are not refreshed by this method directly.
                        // It calls OnSourceSelectionChanged, which calls SourceChanged.
                        OnSourceSelectionChanged(this, new EventArgs());
                        OnDataChanged(this, new DataChangedEventArgs(deviceOld, deviceConfiguration.Device));
                        SourceControl.Refresh();
                        CommandRequest.CommandArgsCurrentSource item = new CommandRequest.CommandArgsCurrentSource
                        {
                            CurrentSource = deviceConfiguration.Device.CurrentSource
                        };
                        // The current-source command is built first and sent only if
                        // CommandRequest_CanExecute allows. The local change is kept either way.
                        if (CommandRequest_CanExecute(null))
                        {
                            Command_CurrentSourceChanged(item);
                        }
                        changeSourceFound = true;
                        break;
                    }
                }
                if (changeSourceFound == false)
                {
                    // Searches round-robin, starting at the memory after the current one and
                    // wrapping to 0, for an enabled memory whose refs contain the current source's
                    // key. The loop runs Memories.Length times, so the current memory is checked
                    // last. Example with four memories and CurrentMemory 3: indexes 3, 0, 1 and 2
                    // are tried in that order.
                    int memoryNew = deviceConfiguration.Device.CurrentMemory - 1;
                    for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
                    {
                        memoryNew++;
                        if (memoryNew >= deviceConfiguration.Memories.Length)
                        {
                            memoryNew = 0;
                        }
                        // Sources[CurrentSource - 1] treats CurrentSource as a 1-based index into
                        // Sources. If no memory matches, CurrentMemory stays unchanged and nothing
                        // is refreshed.
                        if (deviceConfiguration.Memories[memoryNew].IsEnabled != 0xFE && deviceConfiguration.Memories[memoryNew].IsEnabled != CMemory.MEMORY_DISABLED && deviceConfiguration.Memories[memoryNew].MemorySourceRefs.Contains(deviceConfiguration.Sources[deviceConfiguration.Device.CurrentSource - 1].Key))
                        {
                            // CurrentMemory takes the found memory's Key, not its index.
                            deviceConfiguration.Device.CurrentMemory = deviceConfiguration.Memories[memoryNew].Key;
                            CommandRequest.CommandArgsCurrentMemory item = new CommandRequest.CommandArgsCurrentMemory
                            {
                                CurrentMemory = deviceConfiguration.Device.CurrentMemory
                            };
                            if (CommandRequest_CanExecute(null))
                            {
                                Command_CurrentMemoryChanged(item);
                            }

                            IORoutingControl.CurrentMemory = deviceConfiguration.Device.CurrentMemory;
                            IORoutingControl.OutputRefresh();
                            RefreshOutputChannelSelected();
                            IORoutingControl.RefreshOutputChannelsLink();
                            UpdateCrossoverData();
                            UpdateEqualizerData();
                            UpdateDelayData();
                            SetWPoints();
                            DestroySectionsPinpoints();
                            CreateSectionsPinpoints();
                            SetPlotOutputOnTop(IORoutingControl.CurrentOutputChannel - 1);
                            // Memory and zone controls are refreshed here as well, because this
                            // branch changed the selected memory itself.
                            MemoryControl.Refresh();
                            ZoneControl.Refresh();
                            break;
                        }
                    }
                }
            }

            // This runs after all three branches and uses the final CurrentMemory.
            if (SoundSystemControl != null && deviceConfiguration.OutputChannels != null && deviceConfiguration.Crossovers != null)
            {
                SoundSystemControl.CurrentMemory = deviceConfiguration.Device.CurrentMemory;
                if (SoundSystemControl.Items != null)
                {
                    byte outputChannel = 0;
                    foreach (SoundSystemElement item in SoundSystemControl.Items)
                    {
                        // Item numbers are treated as 1-based output channel numbers. Numbers
                        // outside 1..OutputChannels.Length leave the item unchanged.
                        outputChannel = Convert.ToByte(item.Number);
                        if (outputChannel > 0 && outputChannel <= deviceConfiguration.OutputChannels.Length)
                        {
                            item.CrossoverFrequencies = SoundSystemPanel.GetItemCrossoverInfo(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, outputChannel - 1]);
                            // Any non-zero InvertPhase counts as inverted.
                            item.InvertedPhase = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, outputChannel - 1].InvertPhase == 0x00 ? false : true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Passes the newly selected zone to the routing, zone volume, graph and delay controls. It
        /// then rebuilds the sound-system list and refreshes the graphs and panel data.
        /// ZoneControl.CurrentZone is 1-based for the Zones array.
        /// </summary>
        private void OnZoneSelectionChanged(object sender, EventArgs e)
        {
            IORoutingControl.CurrentMemory = deviceConfiguration.Device.CurrentMemory;
            IORoutingControl.CurrentZone = ZoneControl.CurrentZone;
            ZoneVolumeControl.Zone = deviceConfiguration.Zones[ZoneControl.CurrentZone - 1];
            GraphControl.Zone = deviceConfiguration.Zones[ZoneControl.CurrentZone - 1];
            DelayControl.Zone = deviceConfiguration.Zones[ZoneControl.CurrentZone - 1];

            // The zone volume control is shown only when the zone has at least one output channel
            // ref and the output panel is not in reduced view.
            if (deviceConfiguration.Zones[ZoneControl.CurrentZone - 1].ZoneOutputChannelRefs.Count > 0 && OutputPanel.IsOutputReducedView == false)
                ZoneVolumeControl.Visibility = Visibility.Visible;
            else
                ZoneVolumeControl.Visibility = Visibility.Collapsed;

            if (SoundSystemControl != null)
            {
                // Items are cleared before UpdateSoundSystemItems refills them, and CurrentZone is
                // set after the refill.
                SoundSystemControl.Items.Clear();
                UpdateSoundSystemItems();
                SoundSystemControl.CurrentZone = ZoneControl.CurrentZone;
            }
            // Here UpdateGraph runs before UpdateGraphSettings, the reverse of the order in
            // OnEqualizerTypeChanged.
            UpdateGraph();
            UpdateGraphSettings();
            RefreshOutputChannelSelected();

            IORoutingControl.RefreshOutputChannelsLink();

            UpdateCrossoverData();
            UpdateEqualizerData();
            UpdateDelayData();
        }
        /// <summary>
        /// Delegates to SourceChanged. OnMemorySelectionChanged also calls it directly, with this
        /// window as sender.
        /// </summary>
        private void OnSourceSelectionChanged(object sender, EventArgs e)
        {
            SourceChanged();
        }
    }
}
