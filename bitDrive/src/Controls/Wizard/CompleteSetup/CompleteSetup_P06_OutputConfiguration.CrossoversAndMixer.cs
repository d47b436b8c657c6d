using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Culture;
using Controls.Wizard;
using DataModels;

namespace Controls.Wizard.CompleteSetup
{
    /// <summary>
    /// Interaction logic for CompleteSetup_P06_OutputConfiguration.xaml
    /// </summary>
    public partial class CompleteSetup_P06_OutputConfiguration : UserControl, IWizardPage, ILanguage
    {
        #region Wizard Methods

        /// <summary>
        /// Works on one memory only: the first entry in Memories whose IsEnabled is 0xFF or 0x01.
        /// For each position it pairs each driver band with the first driver of the band below.
        /// When the midpoint of the two suggested frequencies lies within both channel limits, both
        /// filters move to it. Otherwise the upper driver snaps to the lower driver's current
        /// low-pass. Many writes are skipped for channels whose crossover Type is 0, but the
        /// fallbacks to MIN_FREQUENCY and the centre-woofer clamp do not check Type.
        /// </summary>
        void CheckCrossoverFrequenciesByFront()
        {
            // Nothing is adjusted or copied unless all four collections exist, but the warning at
            // the end is still shown.
            if (OutputCrossoverFronts != null && Outputs != null && Crossovers != null && Memories != null)
            {
                // First throws InvalidOperationException when no memory is marked 0xFF or 0x01.
                // Keys count from 1, so a key of 3 selects row 2 of Crossovers.
                int memory = Memories.First(o => o.IsEnabled == 0xFF || o.IsEnabled == 0x01).Key - 1;

                // Every position value of the enum, in declared order. The direct cast to byte[]
                // needs the enum's underlying type to be byte.
                byte[] frontEnum = (byte[])Enum.GetValues(typeof(Extensions.OutputChannelPosition));

                // Gathers the entries at the three subwoofer positions. After sorting and
                // filtering, element 0 is the partner for woofers and, without woofers, for corner
                // full-range drivers.
                List<OutputCrossoverFront> mainSubwoofers = OutputCrossoverFronts.Where(o => o.Position == Extensions.OutputChannelPosition.SubwooferCenter || o.Position == Extensions.OutputChannelPosition.SubwooferLeft || o.Position == Extensions.OutputChannelPosition.SubwooferRight).ToList();

                if (mainSubwoofers != null && mainSubwoofers.Count > 0)
                {
                    // Sorts descending by suggested low-pass, since y is compared to x: suggested
                    // values 80, 120 and 60 come out as 120, 80, 60. List.Sort is not stable, so
                    // entries with equal values can come out in any order.
                    mainSubwoofers.Sort(delegate (OutputCrossoverFront x, OutputCrossoverFront y)
                    {
                        return y.XoLowPassFrequency.CompareTo(x.XoLowPassFrequency);
                    });

                    // Drops subwoofers whose crossover in the active memory has Type 0, so that
                    // mainSubwoofers[0] is the enabled subwoofer with the highest suggested
                    // low-pass.
                    for (int i = 0; i < mainSubwoofers.Count; i++) //internal normalisation
                    {
                        if (Crossovers[memory, mainSubwoofers[i].CrossoverChannelIndex].Type == 0)
                        {
                            mainSubwoofers.RemoveAt(i);
                            // Steps back after RemoveAt so that the entry shifted into slot i is
                            // checked too. Without this, the second of two disabled subwoofers in
                            // a row would stay in the list.
                            i--;
                        }
                    }
                }

                // Visits each position except Unknown and the subwoofers once. Each position's
                // drivers are aligned only with each other and with the main subwoofer.
                for (int frontIndex = 0; frontIndex < frontEnum.Length; frontIndex++)
                {
                    if (frontEnum[frontIndex] != (byte)Extensions.OutputChannelPosition.Unknown && frontEnum[frontIndex] != (byte)Extensions.OutputChannelPosition.SubwooferCenter &&
                        frontEnum[frontIndex] != (byte)Extensions.OutputChannelPosition.SubwooferLeft && frontEnum[frontIndex] != (byte)Extensions.OutputChannelPosition.SubwooferRight)
                    {
                        // All drivers configured at this position, of any loudspeaker type. A
                        // position with none is skipped entirely.
                        List<OutputCrossoverFront> currentOutputCrossoverFronts = OutputCrossoverFronts.Where(o => (byte)o.Position == frontEnum[frontIndex]).ToList();

                        if (currentOutputCrossoverFronts != null && currentOutputCrossoverFronts.Count > 0)
                        {
                            // woofers[0] is the partner that midranges, tweeters without midranges
                            // and corner full-range drivers are aligned to, so its low-pass can
                            // change several times below.
                            List<OutputCrossoverFront> woofers = currentOutputCrossoverFronts.Where(e => e.LoudspeakerType == Extensions.OutputLoudspeakerType.Woofer).ToList();

                            // Woofers at the front and rear centre are not crossed to the
                            // subwoofer. Like an empty woofer list, they go to the else branch
                            // below.
                            if (woofers != null && woofers.Count > 0 && frontEnum[frontIndex] != (byte)Extensions.OutputChannelPosition.FrontCenter && frontEnum[frontIndex] != (byte)Extensions.OutputChannelPosition.RearCenter)
                            {
                                if (woofers != null && woofers.Count > 0 && mainSubwoofers != null && mainSubwoofers.Count > 0)
                                {
                                    // Example: a woofer suggesting a high-pass of 40 against a
                                    // subwoofer low-pass of 80 gives 60. If 60 lies within both
                                    // channel limits, the woofer's high-pass and the subwoofer's
                                    // low-pass both become 60.
                                    for (int i = 0; i < woofers.Count; i++)
                                    {
                                        if (woofers[i].XoHighPassFrequency < mainSubwoofers[0].XoLowPassFrequency && Crossovers[memory, woofers[i].CrossoverChannelIndex].Type != 0)
                                        {
                                            // This is the midpoint of the two suggested values,
                                            // not of the current filter settings.
                                            float frequency = (woofers[i].XoHighPassFrequency + mainSubwoofers[0].XoLowPassFrequency) / 2;

                                            // The midpoint must be at least the woofer's
                                            // ChHighPassLimit and at most the subwoofer's
                                            // ChLowPassLimit.
                                            if (frequency >= woofers[i].ChHighPassLimit && frequency <= mainSubwoofers[0].ChLowPassLimit)
                                            {
                                                Crossovers[memory, woofers[i].CrossoverChannelIndex].HighPassFrequency = frequency;
                                                Crossovers[memory, mainSubwoofers[0].CrossoverChannelIndex].LowPassFrequency = frequency;
                                            }
                                            else
                                            {
                                                // When the midpoint is out of range, the woofer
                                                // starts exactly where the subwoofer's current
                                                // low-pass ends, and the subwoofer is left
                                                // unchanged.
                                                Crossovers[memory, woofers[i].CrossoverChannelIndex].HighPassFrequency = Crossovers[memory, mainSubwoofers[0].CrossoverChannelIndex].LowPassFrequency;
                                            }
                                        }
                                        else
                                        if (woofers[i].XoHighPassFrequency > mainSubwoofers[0].XoLowPassFrequency && Crossovers[memory, woofers[i].CrossoverChannelIndex].Type != 0)
                                        {
                                            // A woofer suggesting a higher high-pass than the
                                            // subwoofer's low-pass is pulled down to meet the
                                            // subwoofer's current low-pass, so no gap is left.
                                            // When both suggested values are equal, nothing
                                            // changes.
                                            Crossovers[memory, woofers[i].CrossoverChannelIndex].HighPassFrequency = Crossovers[memory, mainSubwoofers[0].CrossoverChannelIndex].LowPassFrequency;
                                        }
                                    }
                                }
                                else
                                if (woofers != null && woofers.Count > 0 && mainSubwoofers != null && mainSubwoofers.Count <= 0)
                                {
                                    // With no enabled subwoofer, the woofers run down to the
                                    // lowest frequency, whatever their Type.
                                    for (int i = 0; i < woofers.Count; i++)
                                    {
                                        Crossovers[memory, woofers[i].CrossoverChannelIndex].HighPassFrequency = bitComposer.MainWindow.MIN_FREQUENCY;
                                    }
                                }
                            }
                            else
                            {
                                // Centre woofers may not go below WideRanges_Small_LowLimit, while
                                // higher high-passes are kept. When woofers is empty, this loop
                                // does nothing.
                                for (int i = 0; i < woofers.Count; i++)
                                {
                                    if (Crossovers[memory, woofers[i].CrossoverChannelIndex].HighPassFrequency < WideRanges_Small_LowLimit)
                                    {
                                        Crossovers[memory, woofers[i].CrossoverChannelIndex].HighPassFrequency = WideRanges_Small_LowLimit;
                                    }
                                }
                            }

                            // Midranges are aligned only when the position also has a woofer, and
                            // each is paired with woofers[0].
                            List<OutputCrossoverFront> midranges = currentOutputCrossoverFronts.Where(e => e.LoudspeakerType == Extensions.OutputLoudspeakerType.Midrange).ToList();

                            if (midranges != null && midranges.Count > 0 && woofers != null && woofers.Count > 0)
                            {
                                for (int i = 0; i < midranges.Count; i++)
                                {

                                    // Uses the same midpoint rule as woofer and subwoofer, with
                                    // the midrange as the upper driver. A midrange suggesting a
                                    // high-pass at or above the woofer's low-pass is not moved
                                    // here.
                                    if (midranges[i].XoHighPassFrequency < woofers[0].XoLowPassFrequency && Crossovers[memory, midranges[i].CrossoverChannelIndex].Type != 0)
                                    {
                                        float frequency = (midranges[i].XoHighPassFrequency + woofers[0].XoLowPassFrequency) / 2;

                                        if (frequency >= midranges[i].ChHighPassLimit && frequency <= woofers[0].ChLowPassLimit)
                                        {
                                            Crossovers[memory, midranges[i].CrossoverChannelIndex].HighPassFrequency = frequency;
                                            Crossovers[memory, woofers[0].CrossoverChannelIndex].LowPassFrequency = frequency;
                                        }
                                        else
                                        {
                                            Crossovers[memory, midranges[i].CrossoverChannelIndex].HighPassFrequency = Crossovers[memory, woofers[0].CrossoverChannelIndex].LowPassFrequency;
                                        }
                                    }

                                    // Runs for every enabled midrange, whether or not it was moved
                                    // above. Example: with a low-pass of 3000, a high-pass of 2800
                                    // and a MidRange_MinimumBandwidth of 500, the high-pass
                                    // becomes 2500. woofers[0] then also ends at 2500, which
                                    // changes the value that full-range drivers read later.
                                    if ((Crossovers[memory, midranges[i].CrossoverChannelIndex].LowPassFrequency - Crossovers[memory, midranges[i].CrossoverChannelIndex].HighPassFrequency) < MidRange_MinimumBandwidth && Crossovers[memory, midranges[i].CrossoverChannelIndex].Type != 0)
                                    {
                                        Crossovers[memory, midranges[i].CrossoverChannelIndex].HighPassFrequency = Crossovers[memory, midranges[i].CrossoverChannelIndex].LowPassFrequency - MidRange_MinimumBandwidth;
                                        Crossovers[memory, woofers[0].CrossoverChannelIndex].LowPassFrequency = Crossovers[memory, midranges[i].CrossoverChannelIndex].HighPassFrequency;                                    
                                    }
                                }
                            }
      
                            // Tweeters pair with midranges[0] when the position has midranges,
                            // otherwise with woofers[0]. With neither, they are left alone.
                            List<OutputCrossoverFront> tweeters = currentOutputCrossoverFronts.Where(e => e.LoudspeakerType == Extensions.OutputLoudspeakerType.Tweeter).ToList();

                            if (tweeters != null && tweeters.Count > 0 && midranges != null && midranges.Count > 0)
                            {
                                for (int i = 0; i < tweeters.Count; i++)
                                {
                                    // Uses the same midpoint rule, with the tweeter above
                                    // midranges[0].
                                    if (tweeters[i].XoHighPassFrequency < midranges[0].XoLowPassFrequency && Crossovers[memory, tweeters[i].CrossoverChannelIndex].Type != 0)
                                    {
                                        float frequency = (tweeters[i].XoHighPassFrequency + midranges[0].XoLowPassFrequency) / 2;

                                        if (frequency >= tweeters[i].ChHighPassLimit && frequency <= midranges[0].ChLowPassLimit)
                                        {
                                            Crossovers[memory, tweeters[i].CrossoverChannelIndex].HighPassFrequency = frequency;
                                            Crossovers[memory, midranges[0].CrossoverChannelIndex].LowPassFrequency = frequency;
                                        }
                                        else
                                        {
                                            Crossovers[memory, tweeters[i].CrossoverChannelIndex].HighPassFrequency = Crossovers[memory, midranges[0].CrossoverChannelIndex].LowPassFrequency;
                                        }
                                    }

                                    // Here the midrange keeps its high-pass, which the woofer's
                                    // low-pass may already match, and its low-pass is raised to
                                    // high-pass plus MidRange_MinimumBandwidth. The tweeter then
                                    // starts at that value. Only midranges[0] is checked, once per
                                    // tweeter.
                                    if ((Crossovers[memory, midranges[0].CrossoverChannelIndex].LowPassFrequency - Crossovers[memory, midranges[0].CrossoverChannelIndex].HighPassFrequency) < MidRange_MinimumBandwidth && Crossovers[memory, midranges[0].CrossoverChannelIndex].Type != 0)
                                    {
                                        Crossovers[memory, midranges[0].CrossoverChannelIndex].LowPassFrequency = Crossovers[memory, midranges[0].CrossoverChannelIndex].HighPassFrequency + MidRange_MinimumBandwidth;
                                        Crossovers[memory, tweeters[i].CrossoverChannelIndex].HighPassFrequency = Crossovers[memory, midranges[0].CrossoverChannelIndex].LowPassFrequency;
                                    }
                                }
                            }
                            else
                            if (tweeters != null && tweeters.Count > 0 && midranges != null && midranges.Count <= 0 && woofers != null && woofers.Count > 0)
                            {
                                for (int i = 0; i < tweeters.Count; i++)
                                {
                                    // Without midranges, the tweeter is paired directly with
                                    // woofers[0].
                                    if (tweeters[i].XoHighPassFrequency < woofers[0].XoLowPassFrequency && Crossovers[memory, tweeters[i].CrossoverChannelIndex].Type != 0)
                                    {
                                        float frequency = (tweeters[i].XoHighPassFrequency + woofers[0].XoLowPassFrequency) / 2;

                                        if (frequency >= tweeters[i].ChHighPassLimit && frequency <= woofers[0].ChLowPassLimit)
                                        {
                                            Crossovers[memory, tweeters[i].CrossoverChannelIndex].HighPassFrequency = frequency;
                                            Crossovers[memory, woofers[0].CrossoverChannelIndex].LowPassFrequency = frequency;
                                        }
                                        else
                                        {
                                            // In this fallback the woofer's low-pass is set to the
                                            // tweeter's current high-pass, the opposite direction
                                            // to the other bands.
                                            Crossovers[memory, woofers[0].CrossoverChannelIndex].LowPassFrequency = Crossovers[memory, tweeters[i].CrossoverChannelIndex].HighPassFrequency;
                                        }
                                    }
                                }
                            }

                            // Supertweeters pair only with tweeters[0]. One suggesting a high-pass
                            // at or above the tweeter's low-pass is not changed.
                            List<OutputCrossoverFront> supertweeters = currentOutputCrossoverFronts.Where(e => e.LoudspeakerType == Extensions.OutputLoudspeakerType.Supertweeter).ToList();

                            if (supertweeters != null && supertweeters.Count > 0 && tweeters != null && tweeters.Count > 0)
                            {
                                for (int i = 0; i < supertweeters.Count; i++)
                                {
                                    if (supertweeters[i].XoHighPassFrequency < tweeters[0].XoLowPassFrequency && Crossovers[memory, supertweeters[i].CrossoverChannelIndex].Type != 0)
                                    {
                                        // The tweeter is switched to band pass, so that the
                                        // low-pass written below takes effect, whenever its channel
                                        // offers that type, even if the midpoint below is then
                                        // rejected.
                                        if (Crossovers[memory, tweeters[0].CrossoverChannelIndex].TypeMaskCollection.Contains((byte)CCrossover.CrossoverTypes.BandPass))
                                        {
                                            Crossovers[memory, tweeters[0].CrossoverChannelIndex].Type = (byte)CCrossover.CrossoverTypes.BandPass;
                                        }

                                        // Sets the upper bound for the midpoint. A tweeter limit
                                        // of zero or less is not used, and the supertweeter's own
                                        // suggested low-pass bounds it instead.
                                        float high = tweeters[0].ChLowPassLimit;
                                        if (tweeters[0].ChLowPassLimit <= 0.0f) { high = supertweeters[i].XoLowPassFrequency; }

                                        // Example: a suggested supertweeter high-pass of 12000 and
                                        // tweeter low-pass of 16000 give 14000. This is written to
                                        // both only if it is at least the supertweeter's
                                        // ChHighPassLimit and at most the bound above.
                                        float frequency = (supertweeters[i].XoHighPassFrequency + tweeters[0].XoLowPassFrequency) / 2;

                                        if (frequency >= supertweeters[i].ChHighPassLimit && frequency <= high)
                                        {
                                            Crossovers[memory, supertweeters[i].CrossoverChannelIndex].HighPassFrequency = frequency;
                                            Crossovers[memory, tweeters[0].CrossoverChannelIndex].LowPassFrequency = frequency;
                                        }
                                        else
                                        {
                                            // When the midpoint is rejected, the supertweeter
                                            // starts at the tweeter's current low-pass, which the
                                            // band-pass switch above may already have made active.
                                            Crossovers[memory, supertweeters[i].CrossoverChannelIndex].HighPassFrequency = Crossovers[memory, tweeters[0].CrossoverChannelIndex].LowPassFrequency;
                                        }
                                    }
                                }
                            }

                            // Collects the full-range driver types: wide-range, coaxial and both
                            // passive kinds. They align to woofers[0] when the position has one,
                            // otherwise to the main subwoofer.
                            List<OutputCrossoverFront> senders = currentOutputCrossoverFronts.Where(e => e.LoudspeakerType == Extensions.OutputLoudspeakerType.Widerange ||
                                                                 e.LoudspeakerType == Extensions.OutputLoudspeakerType.Coaxial ||
                                                                 e.LoudspeakerType == Extensions.OutputLoudspeakerType.Passivecx2 ||
                                                                 e.LoudspeakerType == Extensions.OutputLoudspeakerType.Passivecx3).ToList();

                            // Only the four main corner positions align full-range drivers. Centre
                            // and surround positions keep theirs as they are.
                            if ((frontEnum[frontIndex] == (byte)Extensions.OutputChannelPosition.FrontLeft || frontEnum[frontIndex] == (byte)Extensions.OutputChannelPosition.FrontRight ||
                                frontEnum[frontIndex] == (byte)Extensions.OutputChannelPosition.RearLeft || frontEnum[frontIndex] == (byte)Extensions.OutputChannelPosition.RearRight) &&
                                senders != null && senders.Count > 0 && woofers != null && woofers.Count > 0)
                            {
                                for (int i = 0; i < senders.Count; i++)
                                {
                                    // The two comparisons together mean the suggested values
                                    // differ, and equal values need no change. The high-pass is
                                    // read from the woofer's current low-pass, after the midrange
                                    // and tweeter steps above may have moved it.
                                    if (senders[i].XoHighPassFrequency < woofers[0].XoLowPassFrequency || senders[i].XoHighPassFrequency > woofers[0].XoLowPassFrequency)
                                    {
                                        if (Crossovers[memory, senders[i].CrossoverChannelIndex].Type != 0)
                                        {
                                            Crossovers[memory, senders[i].CrossoverChannelIndex].HighPassFrequency = Crossovers[memory, woofers[0].CrossoverChannelIndex].LowPassFrequency;
                                        }
                                    }
                                }
                            }
                            else
                            if ((frontEnum[frontIndex] == (byte)Extensions.OutputChannelPosition.FrontLeft || frontEnum[frontIndex] == (byte)Extensions.OutputChannelPosition.FrontRight ||
                                frontEnum[frontIndex] == (byte)Extensions.OutputChannelPosition.RearLeft || frontEnum[frontIndex] == (byte)Extensions.OutputChannelPosition.RearRight) &&
                                senders != null && senders.Count > 0 && woofers != null && woofers.Count <= 0)
                            {
                                // Handles a corner position without a woofer, where full-range
                                // drivers meet the main subwoofer instead.
                                if (senders != null && senders.Count > 0 && mainSubwoofers != null && mainSubwoofers.Count > 0)
                                {
                                    for (int i = 0; i < senders.Count; i++)
                                    {
                                        if (senders[i].XoHighPassFrequency < mainSubwoofers[0].XoLowPassFrequency || senders[i].XoHighPassFrequency > mainSubwoofers[0].XoLowPassFrequency)
                                        {
                                            if (Crossovers[memory, senders[i].CrossoverChannelIndex].Type != 0)
                                            {
                                                // Applies the same rule as with a woofer, reading
                                                // the main subwoofer's current low-pass.
                                                Crossovers[memory, senders[i].CrossoverChannelIndex].HighPassFrequency = Crossovers[memory, mainSubwoofers[0].CrossoverChannelIndex].LowPassFrequency;
                                            }
                                        }
                                    }
                                }
                                else
                                if (senders != null && senders.Count > 0 && mainSubwoofers != null && mainSubwoofers.Count <= 0)
                                {
                                    for (int i = 0; i < senders.Count; i++)
                                    {
                                        // With no enabled subwoofer either, the full-range drivers
                                        // run down to MIN_FREQUENCY, whatever their Type.
                                        Crossovers[memory, senders[i].CrossoverChannelIndex].HighPassFrequency = bitComposer.MainWindow.MIN_FREQUENCY;
                                    }
                                }
                            }
                        }
                    }
                }

                // Hands the active memory's crossovers to every other enabled memory, output by
                // output.
                for (int memIndex = 0; memIndex < Memories.Length; memIndex++) //internal normalisation
                {
                    // Compares against the entry stored at index memory, which is the active
                    // memory when each key equals its index plus one.
                    if (Memories[memIndex].Key != Memories[memory].Key)
                    {
                        for (int outInd = 0; outInd < Outputs.Length; outInd++)
                        {
                            // Memories with IsEnabled 0x00 or 0xFE are skipped. The test does not
                            // depend on outInd, so a memory gets all of its outputs or none.
                            if (Memories[memIndex].IsEnabled != 0x00 && Memories[memIndex].IsEnabled != 0xFE)
                            {
                                // Called on the active memory's crossover for this output, with
                                // the other memory's crossover at the same output index as the
                                // argument.
                                Crossovers[memory, outInd].CopyTo(Crossovers[memIndex, outInd]);
                            }
                        }
                    }
                }
            }

            // Shown whenever the warning list has entries, whether or not the crossovers were
            // adjusted.
            if (OutputChannelCrossoverWarning != null && OutputChannelCrossoverWarning.Count > 0)
            {
                // The message is the language-pack text followed by the list joined with commas,
                // so entries A and B read as the text plus "A, B". The dialog has a single centred
                // OK button and belongs to this control's window.
                DialogMessageBox.Show(CultureManager.GetString(LanguagePack, "6.5") + string.Join(", ", OutputChannelCrossoverWarning.ToArray()), CultureManager.GetString(LanguagePack, "80.0"), CultureManager.GetButtonsString(LanguagePack), DialogBase.DialogBaseVisibleButtons.Ok, DialogBase.DialogBaseButtonsPosition.Center, Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Rebuilds the routing from every enabled source to every output. Each send is the
        /// InputSends value for one input channel and one column of the input page's matrix,
        /// multiplied by the matching InputSendsPolarity entry and cast to sbyte, so the result has
        /// to fit from -128 to 127.
        /// </summary>
        void SetMixer()
        {
            // The input page is taken by position, as page index 2 of the wizard. If that page is
            // of another type, p03 is null and nothing is changed.
            CompleteSetup_P03_InputConfiguration p03 = this.Wizard.WizardSetup.Pages[2] as CompleteSetup_P03_InputConfiguration;

            if (p03 != null && p03.Fronts != null && Sources != null && Outputs != null && Mixers != null && Groups != null)
            {
                // ResetSends is called on every cell, including those of sources that the loop
                // below skips.
                for (int s = 0; s < Mixers.GetLength(0); s++)
                {
                    for (int o = 0; o < Mixers.GetLength(1); o++)
                    {                       
                        Mixers[s, o].ResetSends();
                    }
                }

                for (int s = 0; s < Sources.Length; s++)
                {
                    // Sources with IsEnabled 0x00 or 0xFE keep only the reset mixers from above.
                    if (Sources[s].IsEnabled != 0x00 && Sources[s].IsEnabled != 0xFE)
                    {
                        for (int o = 0; o < Outputs.Length; o++)
                        {
                            // Creates a fresh mixer numbered from 1 for source and output, with
                            // one zeroed send per input channel of the source. The += cases below
                            // add to these zeros, and outputs whose name matches no case keep all
                            // sends at zero.
                            Mixers[s, o] = new CMixer((byte)(s + 1), (byte)(o + 1), new sbyte[Sources[s].InputChannels.Length]);

                            for (int input = 0; input < Sources[s].InputChannels.Length; input++)
                            {
                                // OutputChannelNames[o] picks which matrix columns feed output o.
                                // All driver types of one position share the same columns.
                                switch (OutputChannelNames[o])
                                {
                                    case (byte)Extensions.OutputChannelName.FrontLeftFullRange:
                                    case (byte)Extensions.OutputChannelName.FrontLeftWoofer:
                                    case (byte)Extensions.OutputChannelName.FrontLeftMidRange:
                                    case (byte)Extensions.OutputChannelName.FrontLeftTweeter:
                                    case (byte)Extensions.OutputChannelName.FrontLeftSuperTweeter:
                                    case (byte)Extensions.OutputChannelName.FrontLeftWideRange:
                                    case (byte)Extensions.OutputChannelName.FrontLeftCoaxial:
                                    case (byte)Extensions.OutputChannelName.FrontLeftPassivecx2:
                                    case (byte)Extensions.OutputChannelName.FrontLeftPassivecx3:
                                        // Column 0 feeds every front-left output.
                                        Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 0] * p03.Fronts[s].InputSendsPolarity[input, 0]);
                                        break;
                                    case (byte)Extensions.OutputChannelName.FrontRightFullRange:
                                    case (byte)Extensions.OutputChannelName.FrontRightWoofer:
                                    case (byte)Extensions.OutputChannelName.FrontRightMidRange:
                                    case (byte)Extensions.OutputChannelName.FrontRightTweeter:
                                    case (byte)Extensions.OutputChannelName.FrontRightSuperTweeter:
                                    case (byte)Extensions.OutputChannelName.FrontRightWideRange:
                                    case (byte)Extensions.OutputChannelName.FrontRightCoaxial:
                                    case (byte)Extensions.OutputChannelName.FrontRightPassivecx2:
                                    case (byte)Extensions.OutputChannelName.FrontRightPassivecx3:
                                        // Column 1 feeds every front-right output.
                                        Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 1] * p03.Fronts[s].InputSendsPolarity[input, 1]);
                                        break;
                                    case (byte)Extensions.OutputChannelName.FrontCenterFullRange:
                                    case (byte)Extensions.OutputChannelName.FrontCenterMidRange:
                                    case (byte)Extensions.OutputChannelName.FrontCenterTweeter:
                                    case (byte)Extensions.OutputChannelName.FrontCenterWoofer:
                                    case (byte)Extensions.OutputChannelName.FrontCenterWideRange:
                                    case (byte)Extensions.OutputChannelName.FrontCenterCoaxial:
                                    case (byte)Extensions.OutputChannelName.FrontCenterPassivecx2:
                                    case (byte)Extensions.OutputChannelName.FrontCenterPassivecx3:
                                        // A filled column 4 feeds the front centre directly.
                                        // Otherwise the centre is made from half of column 0 plus
                                        // half of column 1: sends of 10 and 6 give 5 + 3 = 8. Each
                                        // half is divided before the polarity is applied.
                                        if (!p03.Fronts[s].IsFrontEmpty(4))
                                        {
                                            Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 4] * p03.Fronts[s].InputSendsPolarity[input, 4]);
                                        }
                                        else
                                        {
                                            Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 0] / 2 * p03.Fronts[s].InputSendsPolarity[input, 0]);
                                            Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 1] / 2 * p03.Fronts[s].InputSendsPolarity[input, 1]);
                                        }
                                        break;
                                    case (byte)Extensions.OutputChannelName.RearLeftFullRange:
                                    case (byte)Extensions.OutputChannelName.RearLeftMidRange:
                                    case (byte)Extensions.OutputChannelName.RearLeftTweeter:
                                    case (byte)Extensions.OutputChannelName.RearLeftWoofer:
                                    case (byte)Extensions.OutputChannelName.RearLeftWideRange:
                                    case (byte)Extensions.OutputChannelName.RearLeftCoaxial:
                                    case (byte)Extensions.OutputChannelName.RearLeftPassivecx2:
                                    case (byte)Extensions.OutputChannelName.RearLeftPassivecx3:
                                        // Rear left uses column 2, falling back to the front-left
                                        // column 0 when column 2 is empty.
                                        if (!p03.Fronts[s].IsFrontEmpty(2))
                                        {
                                            Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 2] * p03.Fronts[s].InputSendsPolarity[input, 2]);
                                        }
                                        else
                                        {
                                            Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 0] * p03.Fronts[s].InputSendsPolarity[input, 0]);
                                        }
                                        break;
                                    case (byte)Extensions.OutputChannelName.RearRightFullRange:
                                    case (byte)Extensions.OutputChannelName.RearRightMidRange:
                                    case (byte)Extensions.OutputChannelName.RearRightTweeter:
                                    case (byte)Extensions.OutputChannelName.RearRightWoofer:
                                    case (byte)Extensions.OutputChannelName.RearRightWideRange:
                                    case (byte)Extensions.OutputChannelName.RearRightCoaxial:
                                    case (byte)Extensions.OutputChannelName.RearRightPassivecx2:
                                    case (byte)Extensions.OutputChannelName.RearRightPassivecx3:
                                        // Rear right uses column 3, falling back to the
                                        // front-right column 1.
                                        if (!p03.Fronts[s].IsFrontEmpty(3))
                                        {
                                            Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 3] * p03.Fronts[s].InputSendsPolarity[input, 3]);
                                        }
                                        else
                                        {
                                            Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 1] * p03.Fronts[s].InputSendsPolarity[input, 1]);
                                        }
                                        break;
                                    case (byte)Extensions.OutputChannelName.RearCenterFullRange:
                                    case (byte)Extensions.OutputChannelName.RearCenterMidRange:
                                    case (byte)Extensions.OutputChannelName.RearCenterTweeter:
                                    case (byte)Extensions.OutputChannelName.RearCenterWoofer:
                                    case (byte)Extensions.OutputChannelName.RearCenterWideRange:
                                    case (byte)Extensions.OutputChannelName.RearCenterCoaxial:
                                    case (byte)Extensions.OutputChannelName.RearCenterPassivecx2:
                                    case (byte)Extensions.OutputChannelName.RearCenterPassivecx3:
                                        // The rear centre follows the same rule as the front
                                        // centre: column 4, or half of columns 0 and 1.
                                        if (!p03.Fronts[s].IsFrontEmpty(4))
                                        {
                                            Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 4] * p03.Fronts[s].InputSendsPolarity[input, 4]);
                                        }
                                        else
                                        {
                                            Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 0] / 2 * p03.Fronts[s].InputSendsPolarity[input, 0]);
                                            Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 1] / 2 * p03.Fronts[s].InputSendsPolarity[input, 1]);
                                        }                                        
                                        break;
                                    case (byte)Extensions.OutputChannelName.SubwooferLeft:
                                        // The left subwoofer uses column 6, then column 5, then a
                                        // mix chosen by DeriveSub: column 2 alone for rear inputs,
                                        // halves of columns 0 and 2 for front and rear inputs,
                                        // otherwise column 0.
                                        if (!p03.Fronts[s].IsFrontEmpty(6))
                                        {
                                            Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 6] * p03.Fronts[s].InputSendsPolarity[input, 6]);
                                        }
                                        else 
                                        if (!p03.Fronts[s].IsFrontEmpty(5))
                                        {
                                            Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 5] * p03.Fronts[s].InputSendsPolarity[input, 5]);
                                        }
                                        else
                                        {
                                            // DeriveSub decides which input columns stand in when
                                            // neither subwoofer column is filled.
                                            if (p03.Fronts[s].DeriveSub == CompleteSetup_P03_InputConfiguration.DerivationSub.RearInputs)
                                            {
                                                Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 2] * p03.Fronts[s].InputSendsPolarity[input, 2]);
                                            }
                                            else
                                            if (p03.Fronts[s].DeriveSub == CompleteSetup_P03_InputConfiguration.DerivationSub.FrontRearInputs)
                                            {
                                                Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 0] / 2 * p03.Fronts[s].InputSendsPolarity[input, 0]);
                                                Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 2] / 2 * p03.Fronts[s].InputSendsPolarity[input, 2]);
                                            }
                                            else
                                            {
                                                Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 0] * p03.Fronts[s].InputSendsPolarity[input, 0]);
                                            }
                                        }
                                        break;
                                    case (byte)Extensions.OutputChannelName.SubwooferRight:
                                        // The right subwoofer mirrors the left one, using columns
                                        // 7 and 5, then column 3, halves of columns 1 and 3, or
                                        // column 1.
                                        if (!p03.Fronts[s].IsFrontEmpty(7))
                                        {
                                            Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 7] * p03.Fronts[s].InputSendsPolarity[input, 7]);
                                        }
                                        else
                                        if (!p03.Fronts[s].IsFrontEmpty(5))
                                        {
                                            Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 5] * p03.Fronts[s].InputSendsPolarity[input, 5]);
                                        }
                                        else
                                        {
                                            if (p03.Fronts[s].DeriveSub == CompleteSetup_P03_InputConfiguration.DerivationSub.RearInputs)
                                            {
                                                Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 3] * p03.Fronts[s].InputSendsPolarity[input, 3]);
                                            }
                                            else
                                            if (p03.Fronts[s].DeriveSub == CompleteSetup_P03_InputConfiguration.DerivationSub.FrontRearInputs)
                                            {
                                                Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 1] / 2 * p03.Fronts[s].InputSendsPolarity[input, 1]);
                                                Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 3] / 2 * p03.Fronts[s].InputSendsPolarity[input, 3]);
                                            }
                                            else
                                            {
                                                Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 1] * p03.Fronts[s].InputSendsPolarity[input, 1]);
                                            }
                                        }
                                        break;
                                    case (byte)Extensions.OutputChannelName.SubwooferCenter:
                                        // The centre subwoofer uses column 5. Failing that, it
                                        // takes halves of columns 6 and 7, but only when both are
                                        // filled, and otherwise it is derived from DeriveSub.
                                        if (!p03.Fronts[s].IsFrontEmpty(5))
                                        {
                                            Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 5] * p03.Fronts[s].InputSendsPolarity[input, 5]);
                                        }
                                        else
                                        if (!p03.Fronts[s].IsFrontEmpty(6) && !p03.Fronts[s].IsFrontEmpty(7))
                                        {
                                            Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 6] / 2 * p03.Fronts[s].InputSendsPolarity[input, 6]);
                                            Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 7] / 2 * p03.Fronts[s].InputSendsPolarity[input, 7]);
                                        }
                                        else
                                        {
                                            // For rear inputs, half of each rear column feeds the
                                            // centre subwoofer.
                                            if (p03.Fronts[s].DeriveSub == CompleteSetup_P03_InputConfiguration.DerivationSub.RearInputs)
                                            {
                                                Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 2] / 2 * p03.Fronts[s].InputSendsPolarity[input, 2]);
                                                Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 3] / 2 * p03.Fronts[s].InputSendsPolarity[input, 3]);
                                            }
                                            else
                                            if (p03.Fronts[s].DeriveSub == CompleteSetup_P03_InputConfiguration.DerivationSub.FrontRearInputs)
                                            {
                                                // Takes a quarter of each of the four columns.
                                                // Example: sends of 8 in columns 0 to 3 give 2 + 2 +
                                                // 2 + 2 = 8, the same level as one column.
                                                Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 0] / 4 * p03.Fronts[s].InputSendsPolarity[input, 0]);
                                                Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 1] / 4 * p03.Fronts[s].InputSendsPolarity[input, 1]);
                                                Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 2] / 4 * p03.Fronts[s].InputSendsPolarity[input, 2]);
                                                Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 3] / 4 * p03.Fronts[s].InputSendsPolarity[input, 3]);
                                            }
                                            else
                                            {
                                                // The default derivation takes half of each front
                                                // column, as the centres do.
                                                Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 0] / 2 * p03.Fronts[s].InputSendsPolarity[input, 0]);
                                                Mixers[s, o].Sends[input] += (sbyte)(p03.Fronts[s].InputSends[input, 1] / 2 * p03.Fronts[s].InputSendsPolarity[input, 1]);
                                            }
                                        }
                                        break;
                                    case (byte)Extensions.OutputChannelName.SurroundFrontLeftWideRange:
                                        // Surround outputs get sends only when their column is
                                        // filled. Otherwise they stay silent.
                                        if (!p03.Fronts[s].IsFrontEmpty(8))
                                        {
                                            // Column 8 is copied with its polarity, the same way
                                            // as the main positions.
                                            Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 8] * p03.Fronts[s].InputSendsPolarity[input, 8]);
                                        }
                                        break;
                                    case (byte)Extensions.OutputChannelName.SurroundFrontRightWideRange:
                                        // Column 9 feeds the front-right surround only when it is
                                        // filled.
                                        if (!p03.Fronts[s].IsFrontEmpty(9))
                                        {
                                            Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 9] * p03.Fronts[s].InputSendsPolarity[input, 9]);
                                        }
                                        break;
                                    case (byte)Extensions.OutputChannelName.SurroundRearLeftWideRange:
                                        // The rear surrounds reuse the front surround columns 8 and 9.
                                        if (!p03.Fronts[s].IsFrontEmpty(8))
                                        {
                                            Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 8] * p03.Fronts[s].InputSendsPolarity[input, 8]);
                                        }
                                        break;
                                    case (byte)Extensions.OutputChannelName.SurroundRearRightWideRange:
                                        // Column 9 is reused for the rear-right surround.
                                        if (!p03.Fronts[s].IsFrontEmpty(9))
                                        {
                                            Mixers[s, o].Sends[input] = (sbyte)(p03.Fronts[s].InputSends[input, 9] * p03.Fronts[s].InputSendsPolarity[input, 9]);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forces the arrow cursor on the UI thread. Dispatcher.Invoke runs the lambda
        /// synchronously, so a caller on a worker thread waits until the cursor is set.
        /// </summary>
        void SetCursorArrow()
        {
            this.Dispatcher.Invoke(() => 
            {
                // Sets both the Windows Forms current cursor and the WPF override.
                // Mouse.OverrideCursor applies to the whole application until it is changed again.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        #endregion
    }
}
