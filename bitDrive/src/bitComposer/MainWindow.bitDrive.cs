/*
 * Propagates edits of the current output channel's crossover to other channels and lets the user
 * export it to several compatible channels through a dialog. The link handler reads the link mode
 * from CrossoverControl and, depending on it, copies the whole crossover to the twin channel,
 * aligns the adjacent cut of the front neighbours in the same zone, or does both. Every target
 * follows the same sequence: change its parameters, then Synthesis, then
 * EvaluateFrequencyResponse, then graph drawing, then commands sent when CommandRequest_CanExecute
 * allows, then a SoundSystem item update. All code shares deviceConfiguration.Crossovers, indexed
 * by [memory − 1, channel − 1], together with IORoutingControl.CurrentOutputChannel,
 * ZoneControl.CurrentZone and Device.CurrentMemory, all of which are 1-based.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Controls;
using Extensions;

namespace bitComposer
{
public partial class MainWindow : Window, Interfaces.IDestroyer
{
/// <summary>
/// Cambio del link del canale di uscita del crossover
/// </summary>
/// <param name="sender">Oggetto chiamante</param>
/// <param name="e">Evento associato</param>
private void OnCrossoverChangedOutputChannelLink(object sender, DataInterfaces.DataChangedEventArgs e)
{
    // Only a CrossoverPanel sender is handled, and any other sender leaves every crossover
    // untouched. The mode is read from CrossoverControl rather than from the event arguments.
    if (sender is Controls.CrossoverPanel)
    {
        // The link mode decides how far an edit spreads: 0 none, 1 twin only, 2 front neighbours,
        // 3 front neighbours plus twins. Any value above 3 matches no case, so nothing happens.
        byte outputChannelLink = this.CrossoverControl.OutputChannelLink;
        switch (outputChannelLink)
        {
            // In mode 0 the edit stays on the current channel alone.
            case 0: // Nessun link 
                break;

            // Mode 1 copies the complete crossover of the current channel, not just its cut
            // points, onto the twin.
            case 1: // Copia crossover
            {
                // Recupero dati
                var twinCh = deviceConfiguration.OutputChannels.GetOutputChannelTwin(IORoutingControl.CurrentOutputChannel, deviceConfiguration.Zones[ZoneControl.CurrentZone - 1], deviceConfiguration.Groups);

                // A null twin means the current channel has none for the current zone and groups,
                // and mode 1 then changes nothing. Every array index subtracts 1 because memory,
                // zone, channel and Key are 1-based. For example, memory 2 and twin Key 5 address
                // Crossovers[1, 4].
                if (twinCh != null)
                {
                    // SetBusy here pairs with the SetIdle after the commands, so busy covers the
                    // copy, synthesis, drawing and sending for this one channel.
                    this.SetBusy();

                    // Copia ed esegui sintesi su canale gemello
                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].CopyTo(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinCh.Key - 1]);
                    // The twin is synthesized from the parameters just copied and its response is
                    // evaluated next. DrawOutputGraph and SendCrossoverCommands below read the
                    // twin's crossover only after both steps.
                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinCh.Key - 1].Synthesis();
                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinCh.Key - 1].EvaluateFrequencyResponse();

                    // Disegna grafico
                    DrawOutputGraph(twinCh.Key - 1);

                    // Invia comandi
                    if (CommandRequest_CanExecute(null))
                    {
                        // Commands are sent only when CommandRequest_CanExecute(null) is true.
                        // Otherwise the twin changes only in the local configuration and its
                        // graphs.
                        SendCrossoverCommands(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinCh.Key - 1]);
                    }

                    // Idle is set before DrawSumGraph, so the summed graph is redrawn after busy
                    // has been cleared.
                    this.SetIdle();

                    // Disegna grafico totale
                    DrawSumGraph();

                    // Aggiorna SoundSystem
                    if (SoundSystemControl != null && SoundSystemControl.Items != null)
                    {
                        // First throws InvalidOperationException when no SoundSystem item has a
                        // Number equal to the twin's Key as text. The catch swallows it, and the
                        // configuration and device changes made above stay in place.
                        try
                        {
                            // Items are matched by comparing strings: Number is compared with
                            // Key.ToString(), so Key 5 matches the Number "5".
                            SoundSystemElement soundSystemElement = SoundSystemControl.Items.First((o) => o.Number == deviceConfiguration.OutputChannels[twinCh.Key - 1].Key.ToString());
                            soundSystemElement.CrossoverFrequencies = SoundSystemPanel.GetItemCrossoverInfo(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinCh.Key - 1]);
                            // Any nonzero InvertPhase is shown as an inverted phase; only 0 maps
                            // to false.
                            soundSystemElement.InvertedPhase = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinCh.Key - 1].InvertPhase != 0 ? true : false;
                        }
                        catch { /* Eccezioni da ignorare */ }
                    }
                }

                break;
            }

            // Mode 2 does not copy the whole crossover. It rewrites only the facing cut (frequency
            // and order) and the Name on the channels directly before and after the current one in
            // the front list.
            case 2: // Copia sui canali frontali
            {
                // Recupero dati
                int indexCurrentOutput = this.IORoutingControl.CurrentOutputChannel - 1;
                // The position depends on the groups, while the loudspeaker type comes from the
                // channel alone. Both must be known for the block below to run.
                Extensions.OutputChannelPosition outputChannelPosition = deviceConfiguration.OutputChannels[indexCurrentOutput].GetOutputChannelPosition(deviceConfiguration.Groups);
                Extensions.OutputLoudspeakerType outputLoudspeakerType = deviceConfiguration.OutputChannels[indexCurrentOutput].GetOutputLoudspeakerType();

                // Front linking applies only to a channel with a known position and a known
                // loudspeaker type; otherwise mode 2 does nothing.
                if (outputChannelPosition != Extensions.OutputChannelPosition.Unknown && outputLoudspeakerType != Extensions.OutputLoudspeakerType.Unknown)
                {
                    // The code treats the order of this array as adjacency. The element at index −
                    // 1 takes the current low-pass values as its high-pass, and the element at
                    // index + 1 takes the current high-pass values as its low-pass.
                    DataModels.COutputChannel[] linkedChannelsFront = deviceConfiguration.OutputChannels.GetOutputChannelLoudspeakerTypeFront(deviceConfiguration.Zones[ZoneControl.CurrentZone - 1], deviceConfiguration.Groups, outputChannelPosition);

                    // A null or empty list falls through to the break, so mode 2 changes nothing.
                    if (linkedChannelsFront != null && linkedChannelsFront.Length > 0)
                    {
                        // FindIndex returns −1 when the current Key is not in the list. Both
                        // neighbour blocks then fail their bounds test, and the loop processes
                        // nothing.
                        int currentOutputChannelIndex = Array.FindIndex(linkedChannelsFront, x => x.Key == deviceConfiguration.OutputChannels[indexCurrentOutput].Key);
                        // A Key of 0 stands for "no neighbour". Neighbour keys are tested for > 0,
                        // and the loop also needs the matching modified flag, so a 0 never causes
                        // work.
                        byte lowFrequencyNextChannelKey = 0;
                        byte highFrequencyNextChannelKey = 0;
                        // The flags record whether a neighbour's parameters actually changed. Only
                        // changed neighbours are resynthesized, redrawn and resent. If the lower
                        // neighbour already holds the same frequency, order and Name, its flag
                        // stays false and no command goes out for it.
                        bool nextChannelLowPassModified = false;
                        bool nextChannelHighPassModified = false;

                        // Index 0 has no lower neighbour, so the first channel in the list only
                        // ever updates its upper neighbour.
                        if (currentOutputChannelIndex > 0 && currentOutputChannelIndex < linkedChannelsFront.Length)
                        {
                            lowFrequencyNextChannelKey = linkedChannelsFront[currentOutputChannelIndex - 1].Key;
                            if (lowFrequencyNextChannelKey > 0)
                            {
                                // The lower neighbour is touched only when the current
                                // LowPassFrequency is above 0 and the neighbour's Type is 1 or 3.
                                // Any other Type value leaves it as it is.
                                if (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].LowPassFrequency > 0 && (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].Type == 1 || deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].Type == 3))
                                {
                                    // A difference in any one of the three fields rewrites all
                                    // three together.
                                    if (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].HighPassFrequency != deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].LowPassFrequency ||
                                        deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].HighPassOrder != deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].LowPassOrder ||
                                        deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].Name != deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].Name)
                                    {
                                        // For example, a current LowPassFrequency of 2000 with
                                        // LowPassOrder 4 gives the lower neighbour
                                        // HighPassFrequency 2000 and HighPassOrder 4. The Name is
                                        // copied as well, so both sides carry the same one.
                                        deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].HighPassFrequency = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].LowPassFrequency;
                                        deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].HighPassOrder = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].LowPassOrder;
                                        deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].Name = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].Name;
                                        nextChannelLowPassModified = true;
                                    }
                                }
                            }
                        }
                        // The last element has no upper neighbour. Unlike the lower-neighbour
                        // test, index 0 qualifies here.
                        if (currentOutputChannelIndex >= 0 && currentOutputChannelIndex < linkedChannelsFront.Length - 1)
                        {
                            highFrequencyNextChannelKey = linkedChannelsFront[currentOutputChannelIndex + 1].Key;
                            // The upper neighbour is touched only when its Key is above 0, the
                            // current HighPassFrequency is below half the sampling rate, and the
                            // neighbour's Type is 2 or 3. If GetSamplingFrequencyHz returns 48000,
                            // the limit is 24000: a high-pass at 24000 leaves the neighbour alone,
                            // while 3000 passes.
                            if (highFrequencyNextChannelKey > 0 && deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].HighPassFrequency < DataModels.CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2f && (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].Type == 2 || deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].Type == 3))
                            {
                                if (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].LowPassFrequency != deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].HighPassFrequency ||
                                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].LowPassOrder != deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].HighPassOrder ||
                                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].Name != deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].Name)
                                {
                                    // This mirrors the lower case: the current high-pass frequency
                                    // and order become the upper neighbour's low-pass values, and
                                    // the Name is copied too.
                                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].LowPassFrequency = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].HighPassFrequency;
                                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].LowPassOrder = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].HighPassOrder;
                                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].Name = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].Name;
                                    nextChannelHighPassModified = true;
                                }
                            }
                        }

                        // Inside the loop test, && binds tighter than ||, so a channel passes when
                        // it is the lower neighbour with its flag set or the upper neighbour with
                        // its flag set. At most two channels are processed.
                        for (int i = 0; i < linkedChannelsFront.Length; i++)
                        {
                            // The current channel is skipped, so it is neither resynthesized nor
                            // resent by this handler.
                            if (linkedChannelsFront[i].Key != deviceConfiguration.OutputChannels[indexCurrentOutput].Key)
                            {
                                // Solo canali facenti parte del link
                                if (linkedChannelsFront[i].Key == lowFrequencyNextChannelKey && nextChannelLowPassModified != false || linkedChannelsFront[i].Key == highFrequencyNextChannelKey && nextChannelHighPassModified != false)
                                {
                                    // Each modified neighbour gets its own busy/idle period, with
                                    // the same sequence used for the twin in mode 1.
                                    this.SetBusy();

                                    // Sintesi su subcanale
                                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, linkedChannelsFront[i].Key - 1].Synthesis();
                                    // The synthesis here uses the cut fields rewritten above, so
                                    // the neighbour's filter and graph follow the new values.
                                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, linkedChannelsFront[i].Key - 1].EvaluateFrequencyResponse();

                                    // Disegna grafico
                                    DrawOutputGraph(linkedChannelsFront[i].Key - 1);

                                    // Invia comandi
                                    if (CommandRequest_CanExecute(null))
                                    {
                                        SendCrossoverCommands(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, linkedChannelsFront[i].Key - 1]);
                                    }

                                    this.SetIdle();

                                    // Disegna grafico totale
                                    DrawSumGraph();

                                    // Aggiorna SoundSystem
                                    if (SoundSystemControl != null && SoundSystemControl.Items != null)
                                    {
                                        try
                                        {
                                            // The lambda reads i while First runs, which happens
                                            // immediately, so it always sees the current loop
                                            // index.
                                            SoundSystemElement soundSystemElement = SoundSystemControl.Items.First((o) => o.Number == deviceConfiguration.OutputChannels[linkedChannelsFront[i].Key - 1].Key.ToString());
                                            soundSystemElement.CrossoverFrequencies = SoundSystemPanel.GetItemCrossoverInfo(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, linkedChannelsFront[i].Key - 1]);
                                            soundSystemElement.InvertedPhase = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, linkedChannelsFront[i].Key - 1].InvertPhase != 0 ? true : false;
                                        }
                                        catch { /* Eccezioni da ignorare */ }
                                    }
                                }
                            }
                        }

                        // The return ends the handler after the neighbour pass. Nothing follows
                        // the switch, so this has the same effect as the break below.
                        return;
                    }
                }
                // This is reached when the position or type is Unknown or the front list is null
                // or empty. Mode 2 then leaves every channel unchanged.
                break;
            }

            // Mode 3 performs the same neighbour alignment as mode 2. It then copies each updated
            // neighbour's whole crossover onto that neighbour's twin, and finally copies the
            // current channel's whole crossover onto its own twin.
            case 3: // Copia sui canali frontali e gemelli
            {
                // Recupero dati
                int indexCurrentOutput = this.IORoutingControl.CurrentOutputChannel - 1;
                // When these checks fail, the neighbour part is skipped and execution goes
                // straight to the twin copy after this block.
                Extensions.OutputChannelPosition outputChannelPosition2 = deviceConfiguration.OutputChannels[indexCurrentOutput].GetOutputChannelPosition(deviceConfiguration.Groups);
                Extensions.OutputLoudspeakerType outputLoudspeakerType2 = deviceConfiguration.OutputChannels[indexCurrentOutput].GetOutputLoudspeakerType();
                
                if (outputChannelPosition2 != Extensions.OutputChannelPosition.Unknown && outputLoudspeakerType2 != Extensions.OutputLoudspeakerType.Unknown)
                {
                    DataModels.COutputChannel[] linkedChannelsFront = deviceConfiguration.OutputChannels.GetOutputChannelLoudspeakerTypeFront(deviceConfiguration.Zones[ZoneControl.CurrentZone - 1], deviceConfiguration.Groups, outputChannelPosition2);
                    
                    if (linkedChannelsFront != null && linkedChannelsFront.Length > 0)
                    {
                        // From here to the loop, the logic matches mode 2: find the current index,
                        // then conditionally align the lower and upper neighbours and set their
                        // flags.
                        int currentOutputChannelIndex = Array.FindIndex(linkedChannelsFront, x => x.Key == deviceConfiguration.OutputChannels[indexCurrentOutput].Key);
                        byte lowFrequencyNextChannelKey = 0;
                        byte highFrequencyNextChannelKey = 0;
                        bool nextChannelLowPassModified = false;
                        bool nextChannelHighPassModified = false;
                        
                        if (currentOutputChannelIndex > 0 && currentOutputChannelIndex < linkedChannelsFront.Length)
                        {
                            lowFrequencyNextChannelKey = linkedChannelsFront[currentOutputChannelIndex - 1].Key;
                            if (lowFrequencyNextChannelKey > 0)
                            {
                                if (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].LowPassFrequency > 0 && (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].Type == 1 || deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].Type == 3))
                                {
                                    if (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].HighPassFrequency != deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].LowPassFrequency || 
                                        deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].HighPassOrder != deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].LowPassOrder || 
                                        deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].Name != deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].Name)
                                    {
                                        // As in mode 2, the current low-pass values become the
                                        // lower neighbour's high-pass values, and the Name is
                                        // copied.
                                        deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].HighPassFrequency = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].LowPassFrequency;
                                        deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].HighPassOrder = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].LowPassOrder;
                                        deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, lowFrequencyNextChannelKey - 1].Name = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].Name;
                                        nextChannelLowPassModified = true;
                                    }
                                }
                            }
                        }
                        if (currentOutputChannelIndex >= 0 && currentOutputChannelIndex < linkedChannelsFront.Length - 1)
                        {
                            highFrequencyNextChannelKey = linkedChannelsFront[currentOutputChannelIndex + 1].Key;
                            if (highFrequencyNextChannelKey > 0 && deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].HighPassFrequency < DataModels.CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2f && (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].Type == 2 || deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].Type == 3))
                            {
                                if (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].LowPassFrequency != deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].HighPassFrequency || 
                                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].LowPassOrder != deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].HighPassOrder || 
                                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].Name != deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].Name)
                                {
                                    // As in mode 2, the current high-pass values become the upper
                                    // neighbour's low-pass values, and the Name is copied.
                                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].LowPassFrequency = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].HighPassFrequency;
                                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].LowPassOrder = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].HighPassOrder;
                                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, highFrequencyNextChannelKey - 1].Name = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].Name;
                                    nextChannelHighPassModified = true;
                                }
                            }
                        }

                        // The test below also admits the current channel, but the inner check
                        // skips it. The channels processed are therefore the same as in mode 2.
                        for (int i = 0; i < linkedChannelsFront.Length; i++)
                        {
                            // Solo canali facenti parte del link
                            if (linkedChannelsFront[i].Key == lowFrequencyNextChannelKey && nextChannelLowPassModified != false || linkedChannelsFront[i].Key == highFrequencyNextChannelKey && nextChannelHighPassModified != false || linkedChannelsFront[i].Key == deviceConfiguration.OutputChannels[indexCurrentOutput].Key)
                            {
                                if (linkedChannelsFront[i].Key != deviceConfiguration.OutputChannels[indexCurrentOutput].Key)
                                {
                                    // The neighbour is resynthesized, drawn, sent and shown in
                                    // SoundSystem before its twin is handled, so the twin receives
                                    // the already-updated crossover.
                                    this.SetBusy();

                                    // Sintesi su subcanale
                                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, linkedChannelsFront[i].Key - 1].Synthesis();
                                    // The neighbour's response must be evaluated before
                                    // DrawOutputGraph reads it.
                                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, linkedChannelsFront[i].Key - 1].EvaluateFrequencyResponse();

                                    // Disegna grafico
                                    DrawOutputGraph(linkedChannelsFront[i].Key - 1);

                                    // Invia comandi
                                    if (CommandRequest_CanExecute(null))
                                    {
                                        SendCrossoverCommands(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, linkedChannelsFront[i].Key - 1]);
                                    }

                                    this.SetIdle();

                                    // Disegna grafico totale
                                    DrawSumGraph();

                                    // Aggiorna SoundSystem
                                    if (SoundSystemControl != null && SoundSystemControl.Items != null)
                                    {
                                        try
                                        {
                                            SoundSystemElement soundSystemElement = SoundSystemControl.Items.First((o) => o.Number == deviceConfiguration.OutputChannels[linkedChannelsFront[i].Key - 1].Key.ToString());
                                            soundSystemElement.CrossoverFrequencies = SoundSystemPanel.GetItemCrossoverInfo(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, linkedChannelsFront[i].Key - 1]);
                                            soundSystemElement.InvertedPhase = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, linkedChannelsFront[i].Key - 1].InvertPhase != 0 ? true : false;
                                        }
                                        catch { /* Eccezioni da ignorare */ }
                                    }

                                    // Ottengo il canale gemello e copio anche su quello
                                    var twinCh = deviceConfiguration.OutputChannels.GetOutputChannelTwin(linkedChannelsFront[i].Key, deviceConfiguration.Zones[ZoneControl.CurrentZone - 1], deviceConfiguration.Groups);

                                    // The twin is looked up by the neighbour's Key rather than the
                                    // current channel's. A neighbour with no twin in the current
                                    // zone and groups is simply left without a copy.
                                    if (twinCh != null)
                                    {
                                        // Busy is raised again for the twin, because the
                                        // neighbour's own busy period has already ended with
                                        // SetIdle.
                                        this.SetBusy();

                                        // Copia ed esegui sintesi su canale gemello
                                        deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, linkedChannelsFront[i].Key - 1].CopyTo(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinCh.Key - 1]);
                                        // CopyTo has overwritten the twin with the neighbour's
                                        // whole crossover, including the cut just aligned, so the
                                        // twin must be resynthesized before drawing and sending.
                                        deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinCh.Key - 1].Synthesis();
                                        deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinCh.Key - 1].EvaluateFrequencyResponse();

                                        // Disegna grafico
                                        DrawOutputGraph(twinCh.Key - 1);

                                        // Invia comandi
                                        if (CommandRequest_CanExecute(null))
                                        {
                                            SendCrossoverCommands(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinCh.Key - 1]);
                                        }

                                        this.SetIdle();

                                        // Disegna grafico totale
                                        DrawSumGraph();

                                        // Aggiorna SoundSystem
                                        if (SoundSystemControl != null && SoundSystemControl.Items != null)
                                        {
                                            try
                                            {
                                                // The lookup and swallowed exception work as in the
                                                // other SoundSystem updates: a twin without a
                                                // matching Number item just keeps its old display.
                                                SoundSystemElement soundSystemElement = SoundSystemControl.Items.First((o) => o.Number == deviceConfiguration.OutputChannels[twinCh.Key - 1].Key.ToString());
                                                soundSystemElement.CrossoverFrequencies = SoundSystemPanel.GetItemCrossoverInfo(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinCh.Key - 1]);
                                                soundSystemElement.InvertedPhase = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinCh.Key - 1].InvertPhase != 0 ? true : false;
                                            }
                                            catch { /* Eccezioni da ignorare */ }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Ottengo il canale gemello e copio anche su quello
                var twinChannel = deviceConfiguration.OutputChannels.GetOutputChannelTwin(this.IORoutingControl.CurrentOutputChannel, deviceConfiguration.Zones[ZoneControl.CurrentZone - 1], deviceConfiguration.Groups);

                // In mode 3 this twin copy runs whether or not the front-channel part above
                // applied. So an Unknown position, an Unknown loudspeaker type or an empty front
                // list still leaves the edited channel's twin updated with its whole crossover.
                if (twinChannel != null)
                {
                    // Unlike the neighbour pass, this copies the complete current crossover onto
                    // the current channel's twin, replacing every parameter that CopyTo transfers.
                    this.SetBusy();

                    // Copia ed esegui sintesi su canale gemello
                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].CopyTo(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinChannel.Key - 1]);
                    // The copied parameters are synthesized and then evaluated before drawing, the
                    // same order used for every other target.
                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinChannel.Key - 1].Synthesis();
                    deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinChannel.Key - 1].EvaluateFrequencyResponse();

                    // Disegna grafico
                    DrawOutputGraph(twinChannel.Key - 1);

                    // Invia comandi
                    if (CommandRequest_CanExecute(null))
                    {
                        // Commands for this twin go out only when CommandRequest_CanExecute(null)
                        // allows it, as for the other targets.
                        SendCrossoverCommands(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinChannel.Key - 1]);
                    }

                    this.SetIdle();

                    // Disegna grafico totale
                    DrawSumGraph();

                    // Aggiorna SoundSystem
                    if (SoundSystemControl != null && SoundSystemControl.Items != null)
                    {
                        try
                        {
                            SoundSystemElement soundSystemElement = SoundSystemControl.Items.First((o) => o.Number == deviceConfiguration.OutputChannels[twinChannel.Key - 1].Key.ToString());
                            soundSystemElement.CrossoverFrequencies = SoundSystemPanel.GetItemCrossoverInfo(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinChannel.Key - 1]);
                            soundSystemElement.InvertedPhase = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, twinChannel.Key - 1].InvertPhase != 0 ? true : false;
                        }
                        catch { /* Eccezioni da ignorare */ }
                    }
                }
                // Mode 3 always reaches this point, whether or not the neighbour part ran.
                break;
            }
        }
    }
}

#region Events

/// <summary>
/// Evento gestito sulla richiesta di export (caricamento della configurazione di un solo canale in più canali di una scheda)
/// </summary>
/// <param name="sender">Oggetto chiamante</param>
/// <param name="e">Evento associato</param>
private void OnCrossoverExportClicked(object sender, EventArgs e)
{
    // Dati dei canali del device
    int indexCurrentOutput = this.IORoutingControl.CurrentOutputChannel - 1;
    // This is the source channel's loudspeaker type. A destination must share it or have an
    // Unknown type.
    Extensions.OutputLoudspeakerType loudspeakerType = deviceConfiguration.OutputChannels[indexCurrentOutput].GetOutputLoudspeakerType();
    // Despite its name, the list holds channel Keys and BridgeConfiguration values, not array
    // positions. It is only queried with Contains, so duplicate entries do no harm.
    List<int> invalidIndexes = new List<int>();
    for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
    {
        // The source channel is excluded by its own Key, so it can never be a destination.
        if (i == indexCurrentOutput)
        {
            invalidIndexes.Add(deviceConfiguration.OutputChannels[i].Key);
        }
        else if (deviceConfiguration.OutputChannels[i].IsEnabled == DataModels.COutputChannel.OUTPUTCHANNEL_DISABLED || deviceConfiguration.OutputChannels[i].IsEnabled == DataModels.COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED)
        {
            invalidIndexes.Add(deviceConfiguration.OutputChannels[i].Key);
        }
        // This test is independent of the branches above. Any channel with Bridge ON and a nonzero
        // BridgeConfiguration excludes the channel whose Key equals that value, even when the
        // bridging channel is itself the source or disabled.
        if (deviceConfiguration.OutputChannels[i].BridgeConfiguration != 0 && deviceConfiguration.OutputChannels[i].Bridge == DataModels.COutputChannel.BRIDGE_ON)
        {
            invalidIndexes.Add(deviceConfiguration.OutputChannels[i].BridgeConfiguration);
        }
    }
    // The second pass looks only at channels still eligible after the first pass and may exclude
    // more of them.
    for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
    {
        if (!invalidIndexes.Contains(deviceConfiguration.OutputChannels[i].Key))
        {
            Extensions.OutputLoudspeakerType outputLoudspeakerType = deviceConfiguration.OutputChannels[i].GetOutputLoudspeakerType();
            // Channels of Unknown type stay eligible. If the source type is Unknown, every channel
            // with a known type differs from it and is excluded.
            if (outputLoudspeakerType != loudspeakerType && outputLoudspeakerType != Extensions.OutputLoudspeakerType.Unknown)
            {
                // Diverso tipo
                invalidIndexes.Add(deviceConfiguration.OutputChannels[i].Key);
            }
            else
            {
                // Verifico se taglio coerente con impostazioni
                deviceConfiguration.OutputChannels[i].GetInfoOutputChannelCutFrequency(out float lowCutFrequency, out float highCutFrequency);
                
                // A nonzero low cut requires the source's LowPassFrequency and HighPassFrequency
                // to both be at or above it. With a low cut of 80 and a source HighPassFrequency
                // of 60, the channel is excluded. A low cut of 0 skips the test.
                if (lowCutFrequency > 0)
                {
                    if (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].LowPassFrequency < lowCutFrequency || deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].HighPassFrequency < lowCutFrequency)
                    {
                        invalidIndexes.Add(deviceConfiguration.OutputChannels[i].Key);
                    }
                }

                // A nonzero high cut requires both source frequencies to be at or below it. With a
                // high cut of 5000 and a source LowPassFrequency of 8000, the channel is excluded.
                if (highCutFrequency > 0)
                {
                    if (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].LowPassFrequency > highCutFrequency || deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput].HighPassFrequency > highCutFrequency)
                    {
                        invalidIndexes.Add(deviceConfiguration.OutputChannels[i].Key);
                    }
                }
            }
        }
    }

    // Dati del layout
    List<CopyElement> indexDestinations = new List<CopyElement>();
    // The surviving channels are listed in array order. The position i passed first is what the OK
    // handler later uses as the crossover column, not the channel Key.
    for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
    {
        if (!invalidIndexes.Contains(deviceConfiguration.OutputChannels[i].Key))
        {
            // Every destination starts unselected, so nothing is copied unless the user selects
            // it.
            indexDestinations.Add(new CopyElement(i, deviceConfiguration.OutputChannels[i].Tag, deviceConfiguration.OutputChannels[i].Paint, false));
        }
    }

    // Composizione finestra
    CopyPanel copyPanel = new CopyPanel()
    {
        Style = (Style)FindResource("Qualenia.CopyPanelStyle"),
        LanguagePack = this.cultureManager.LanguagePack,
        SourceCopy = new CopyElement(indexCurrentOutput, deviceConfiguration.OutputChannels[indexCurrentOutput].Tag, deviceConfiguration.OutputChannels[indexCurrentOutput].Paint, false),
        DestinationsCopy = indexDestinations.ToArray()
    };
    // dialogBase is a field replaced on every click. The OK closure captures indexCurrentOutput
    // and indexDestinations from this call.
    dialogBase = new Controls.DialogBase()
    {
        MaxWidth = 240,
        MaxHeight = 320,
        Autosize = Controls.DialogBase.AutosizeType.AutosizeBoth,
        DialogBaseButtonsText = Culture.CultureManager.GetButtonsString(this.cultureManager.LanguagePack),
        DialogBaseButtons = Controls.DialogBase.DialogBaseVisibleButtons.OkCancel,
        IsToolTip = true,
        DialogContent = copyPanel
    };
    // This handler runs only when OK is pressed. The source crossover and CurrentMemory are read
    // at that moment, not when the dialog was built.
    dialogBase.OkEvent += (lo, le) =>
    {
        // Copia crossover
        DataModels.CCrossover crossoverSource = deviceConfiguration.Crossovers[this.deviceConfiguration.Device.CurrentMemory - 1, indexCurrentOutput];

        // Imposto il dispositivo in modalità busy
        this.SetBusy();

        // Targets are taken from the same memory as the source, so an export never crosses
        // memories.
        DataModels.CCrossover crossoverTarget;
        for (int i = 0; i < indexDestinations.Count; i++)
        {
            // Selection is read back from the indexDestinations objects, the same elements handed
            // to the panel as DestinationsCopy.
            if (indexDestinations[i].IsSelected)
            {
                // Trovo gli indici - la variabile Tag della classe CopyElement contiene sempre l'indice dell'elemento
                crossoverTarget = deviceConfiguration.Crossovers[this.deviceConfiguration.Device.CurrentMemory - 1, (int)indexDestinations[i].Tag];

                // The bool returned by CopyTo gates everything else. On false, the target gets no
                // synthesis, no commands, no delay and no SoundSystem update.
                if (crossoverSource.CopyTo(crossoverTarget))
                {
                    // Sintesi del crossover
                    crossoverTarget.Synthesis();
                   
                    // Valuto la nuova risposta in frequenza
                    crossoverTarget.EvaluateFrequencyResponse();

                    // Invio comandi se connesso
                    if (CommandRequest_CanExecute(null))
                    {
                        // Commands are sent only when connected. Otherwise the target changes only
                        // in the local configuration.
                        SendCrossoverCommands(crossoverTarget);
                    }

                    // The pause runs after each successful copy even when no command was sent.
                    // Three copied targets therefore add three times WAIT_DELAY_COMMAND_INMS
                    // milliseconds while busy is set.
                    System.Threading.Thread.Sleep((int)WAIT_DELAY_COMMAND_INMS);

                    // Aggiorna SoundSystem
                    if (SoundSystemControl != null && SoundSystemControl.Items != null)
                    {
                        try
                        {
                            // The Tag cast to int gives the array position. OutputChannels at that
                            // position supplies the Key text that SoundSystem items are matched
                            // on, and a missing item is ignored by the catch.
                            SoundSystemElement soundSystemElement = SoundSystemControl.Items.First((o) => o.Number == deviceConfiguration.OutputChannels[(int)indexDestinations[i].Tag].Key.ToString());
                            soundSystemElement.CrossoverFrequencies = SoundSystemPanel.GetItemCrossoverInfo(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, (int)indexDestinations[i].Tag]);
                            soundSystemElement.InvertedPhase = deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, (int)indexDestinations[i].Tag].InvertPhase != 0 ? true : false;
                        }
                        catch { /* Eccezioni da ignorare */ }
                    }
                }
            }
        }

        // Ridisegno i grafici
        this.UpdateGraph();

        // Tolgo lo stato di busy
        this.SetIdle();
    };
    // Only OkEvent has a handler attached here, so the crossovers change only when OK is pressed.
    // All graphs are then redrawn once through UpdateGraph, rather than per target.
    dialogBase.Show();
}

/// <summary>
/// Evento gestito sul comando di Busy
/// </summary>
/// <param name="sender">Oggetto chiamante</param>
/// <param name="e">Evento associato</param>
private void OnCrossoverBusy(object sender, EventArgs e)
{
    // This forwards to SetBusy, the same state the link and export code set around their work.
    this.SetBusy();
}

/// <summary>
/// Evento gestito sul comando di Idle
/// </summary>
/// <param name="sender">Oggetto chiamante</param>
/// <param name="e">Evento associato</param>
private void OnCrossoverIdle(object sender, EventArgs e)
{
    // This forwards to SetIdle and clears the state set by SetBusy.
    this.SetIdle();
}


#endregion
}
}
