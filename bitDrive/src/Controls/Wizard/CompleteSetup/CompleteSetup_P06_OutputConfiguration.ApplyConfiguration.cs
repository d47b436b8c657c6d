/*
 * Checks that the output channel name codes form matching pairs, applies those names and their
 * enabled states to the outputs, and then builds default crossovers for the first active memory.
 * Each entry of OutputChannelNames is a byte-style code used at the same index as Outputs: the
 * high nibble picks a family and the low nibble picks a subtype within it. SetCrossovers reads the
 * IsEnabled and Tag values that SetChannelName writes. It fills OutputCrossoverFronts with one
 * summary per processed output and OutputChannelCrossoverWarning with a label for each output
 * whose defaults could not be applied.
 */
using Culture;
using DataModels;
using Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace Controls.Wizard.CompleteSetup
{
    /// <summary>
    /// Interaktionslogik für CompleteSetup_P06_OutputConfiguration.xaml
    /// </summary>
    public partial class CompleteSetup_P06_OutputConfiguration : UserControl, IWizardPage, ILanguage
    {
        /// <summary>
        /// Returns true only when every high-nibble family pairing below has equal counts.
        /// Examples: an empty list fails the first test, {0x10, 0x20} passes, and {0x10, 0x21}
        /// fails because subtype 0 gives 1 against 0.
        /// </summary>
        bool CheckConfiguration()
        {
            // Both the 0x1_ and the 0x2_ family must appear at least once, so a configuration
            // without them is rejected before any counting.
            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x10).Count() == 0 ||
                OutputChannelNames.Where(x => (x & 0xF0) == 0x20).Count() == 0)
            {
                return false;
            }

            // The two families must have the same total size, in addition to the per-subtype
            // checks that follow.
            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x10).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x20).Count())
            {
                return false;
            }

            // From here the 0x1_ and 0x2_ families are compared subtype by subtype, for low
            // nibbles 0 to 4 and 6 to 9, so each subtype in one family needs a matching code in
            // the other.
            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x10 && (x & 0x0F) == 0).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x20 && (x & 0x0F) == 0).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x10 && (x & 0x0F) == 1).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x20 && (x & 0x0F) == 1).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x10 && (x & 0x0F) == 2).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x20 && (x & 0x0F) == 2).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x10 && (x & 0x0F) == 3).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x20 && (x & 0x0F) == 3).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x10 && (x & 0x0F) == 4).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x20 && (x & 0x0F) == 4).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x10 && (x & 0x0F) == 6).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x20 && (x & 0x0F) == 6).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x10 && (x & 0x0F) == 7).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x20 && (x & 0x0F) == 7).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x10 && (x & 0x0F) == 8).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x20 && (x & 0x0F) == 8).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x10 && (x & 0x0F) == 9).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x20 && (x & 0x0F) == 9).Count())
            {
                return false;
            }

            // The 0x4_ and 0x5_ families must match in total size, and then per subtype for low
            // nibbles 0, 2 to 4 and 6 to 9. They may be absent together, since there is no
            // non-empty check for them.
            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x40).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x50).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x40 && (x & 0x0F) == 0).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x50 && (x & 0x0F) == 0).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x40 && (x & 0x0F) == 2).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x50 && (x & 0x0F) == 2).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x40 && (x & 0x0F) == 3).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x50 && (x & 0x0F) == 3).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x40 && (x & 0x0F) == 4).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x50 && (x & 0x0F) == 4).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x40 && (x & 0x0F) == 6).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x50 && (x & 0x0F) == 6).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x40 && (x & 0x0F) == 7).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x50 && (x & 0x0F) == 7).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x40 && (x & 0x0F) == 8).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x50 && (x & 0x0F) == 8).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x40 && (x & 0x0F) == 9).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x50 && (x & 0x0F) == 9).Count())
            {
                return false;
            }

            // The 0x7_/0x8_, 0xA_/0xB_ and 0xC_/0xD_ pairings are compared only by total count,
            // whatever their low nibbles are.
            if (OutputChannelNames.Where(x => (x & 0xF0) == 0x70).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0x80).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0xA0).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0xB0).Count())
            {
                return false;
            }

            if (OutputChannelNames.Where(x => (x & 0xF0) == 0xC0).Count() != OutputChannelNames.Where(x => (x & 0xF0) == 0xD0).Count())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies each chosen name code onto its output's Tag, loudspeaker type and groups, and
        /// sets the enabled state. An IsEnabled of 0xFF is never overwritten, and outputs marked
        /// 0xFE are skipped entirely.
        /// </summary>
        void SetChannelName()
        {
            if (Outputs is null)
            {
                return;
            }

            string strName = string.Empty;
            for (int i = 0; i < Outputs.Length; i++)
            {
                if (Outputs[i].IsEnabled == 0xFE)
                {
                    continue;
                }

                // A zero name code means no name was chosen. This branch runs only for outputs not
                // held at 0xFF. A zero code on a 0xFF output goes to the naming branch instead.
                if (OutputChannelNames[i] == 0 && Outputs[i].IsEnabled != 0xFF)
                {
                    // An unnamed output still stays enabled when it has no bridge target of its
                    // own and another output bridges onto it (that output's BridgeConfiguration
                    // equals this Key and its Bridge is 1). Any other unnamed output is disabled.
                    if (Outputs[i].BridgeConfiguration == 0 &&
                        Array.Exists(Outputs, x =>
                        {
                            return x.BridgeConfiguration == Outputs[i].Key && x.Bridge == 1;
                        }))
                    {
                        Outputs[i].IsEnabled = COutputChannel.OUTPUTCHANNEL_ENABLED;
                    }
                    else
                    {
                        Outputs[i].IsEnabled = COutputChannel.OUTPUTCHANNEL_DISABLED;
                    }
                }
                else
                {
                    // If the lookup gives an empty string, the existing Tag is kept. The group and
                    // loudspeaker assignment below still runs with the code.
                    strName = GetOutputChannelNameString(OutputChannelNames[i]);

                    if (!string.IsNullOrEmpty(strName))
                    {
                        // The name is cut to TagLength characters. For example, a 10-character
                        // name with a TagLength of 8 is stored as its first 8 characters.
                        Outputs[i].Tag = strName.Length <= Outputs[i].TagLength ? strName : strName.Substring(0, (int)Outputs[i].TagLength);
                    }

                    Outputs[i].SetOutputChannelGroupsLoudTypeFromName((OutputChannelName)OutputChannelNames[i], Groups);

                    // A named output is switched on unless it is held at 0xFF, which keeps that
                    // marker for SetCrossovers to treat as active.
                    if (Outputs[i].IsEnabled != 0xFF)
                    {
                        Outputs[i].IsEnabled = COutputChannel.OUTPUTCHANNEL_ENABLED;
                    }
                }
            }
        }

        /// <summary>
        /// Returns without changes if Outputs, Crossovers, Memories or Groups is null. Otherwise
        /// both result lists are replaced, not appended to.
        /// </summary>
        void SetCrossovers()
        {
            if (Outputs is null || Crossovers is null || Memories is null || Groups is null)
            {
                return;
            }

            OutputCrossoverFronts = new List<OutputCrossoverFront>();
            OutputChannelCrossoverWarning = new List<string>();
            // Memory keys are treated as 1-based, so Key 1 selects row 0 of Crossovers. First
            // throws if no memory has IsEnabled 0xFF or 0x01.
            int memoryIndex = Memories.First(o => o.IsEnabled == 0xFF || o.IsEnabled == 0x01).Key - 1;

            for (int i = 0; i < Outputs.Length; i++)
            {
                // A disabled output gets a flat crossover in every memory except those that are
                // disabled or marked 0xFE. It then gets no front entry. Outputs whose IsEnabled
                // matches neither this branch nor the next are left untouched.
                if (Outputs[i].IsEnabled == COutputChannel.OUTPUTCHANNEL_DISABLED)
                {
                    for (int j = 0; j < Memories.Length; j++)
                    {
                        if (Memories[j].IsEnabled != CMemory.MEMORY_DISABLED && Memories[j].IsEnabled != 0xFE)
                        {
                            Crossovers[j, i].SetFlat();
                        }
                    }
                    continue;
                }


                if (Outputs[i].IsEnabled == COutputChannel.OUTPUTCHANNEL_ENABLED || Outputs[i].IsEnabled == 0xFF)
                {
                    bool bridge = false;
                    // An output that another output bridges onto is skipped here. That is the same
                    // condition SetChannelName uses to keep such an output enabled, so it gets
                    // neither a crossover nor a front entry.
                    if (Outputs[i].BridgeConfiguration == 0)
                    {
                        foreach (var output in Outputs)
                        {
                            if (output.BridgeConfiguration == Outputs[i].Key && output.Bridge == 1)
                            {
                                bridge = true;
                                break;
                            }
                        }
                        if (bridge)
                        {
                            continue;
                        }
                    }

                    OutputLoudspeakerType outputType = Outputs[i].GetOutputLoudspeakerType();
                    OutputChannelPosition position = Outputs[i].GetOutputChannelPosition(Groups);
                    // The count includes this output and every other output at the same position,
                    // disabled ones included. It is passed on to pick the default frequencies.
                    int positionCount = 0;
                    foreach (var output in Outputs)
                    {
                        if (output.GetOutputChannelPosition(Groups) == position)
                        {
                            positionCount++;
                        }
                    }

                    // The first pair of frequencies is the default from the loudspeaker type and
                    // position count. The second pair is the output's informational cut range,
                    // used below both for the crossover and for the front's limits.
                    Outputs[i].GetOutputChannelCrossoverFrequencies(positionCount, false, out float outputType_HighPassFreq_int, out float outputType_LowPassFreq_int);
                    Outputs[i].GetInfoOutputChannelCutFrequency(out float infoOutputChannel_HighPassFreq_int, out float infoOutputChannel_LowPassFreq_int);

                    switch (position)
                    {
                        case OutputChannelPosition.SurroundFrontLeft:
                        case OutputChannelPosition.SurroundFrontRight:
                        case OutputChannelPosition.SurroundRearLeft:
                        case OutputChannelPosition.SurroundRearRight:
                        case OutputChannelPosition.FrontCenter:
                        case OutputChannelPosition.RearCenter:
                            {
                                if (outputType == OutputLoudspeakerType.Widerange ||
                                    outputType == OutputLoudspeakerType.Coaxial ||
                                    outputType == OutputLoudspeakerType.Passivecx2 ||
                                    outputType == OutputLoudspeakerType.Passivecx3)
                                {
                                    // For surround and center positions with these full-range or
                                    // coaxial types, the default high-pass is raised to at least
                                    // WideRanges_Small_LowLimit. Only the high-pass is raised; the
                                    // low-pass is left as computed.
                                    if (outputType_HighPassFreq_int < WideRanges_Small_LowLimit)
                                    {
                                        outputType_HighPassFreq_int = WideRanges_Small_LowLimit;
                                    }
                                }
                                break;
                            }
                    }

                    // Only the selected memory's crossover is set. If the defaults are rejected,
                    // it is flattened, and the output still gets a front entry below with the flat
                    // frequencies.
                    if (!Crossovers[memoryIndex, i].SetCrossoverDefaultFromFrequencies(outputType_HighPassFreq_int, outputType_LowPassFreq_int, infoOutputChannel_HighPassFreq_int, infoOutputChannel_LowPassFreq_int))
                    {
                        Crossovers[memoryIndex, i].SetFlat();

                        // The warning uses the on-screen label text plus the Tag in brackets when
                        // a TextBlock named outputNameTextBlock followed by the index exists;
                        // otherwise it uses the Tag alone.
                        var outputNameTextBlock = FindChild<TextBlock>(ContentGrid, "outputNameTextBlock" + i);
                        OutputChannelCrossoverWarning.Add(outputNameTextBlock != null ? outputNameTextBlock.Text + " (" + Outputs[i].Tag + ")" : Outputs[i].Tag);
                    }

                    // The front records the crossover's actual frequencies, a lower bound taken as
                    // the smaller of the default high-pass and the info low-pass, and an upper
                    // bound taken as the larger of the default low-pass and the info high-pass.
                    // For example, a default of 80 to 5000 with an info range of 20 to 20000 gives
                    // the bounds 80 and 5000.
                    OutputCrossoverFronts.Add(new OutputCrossoverFront(
                        i,
                        position,
                        outputType,
                        Crossovers[memoryIndex, i].HighPassFrequency,
                        Crossovers[memoryIndex, i].LowPassFrequency,
                        outputType_HighPassFreq_int <= infoOutputChannel_LowPassFreq_int ? outputType_HighPassFreq_int : infoOutputChannel_LowPassFreq_int,
                        outputType_LowPassFreq_int >= infoOutputChannel_HighPassFreq_int ? outputType_LowPassFreq_int : infoOutputChannel_HighPassFreq_int
                    ));
                }
            }
        }
    }
}
