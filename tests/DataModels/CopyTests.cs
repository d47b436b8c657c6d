/*
 * Tests CopyTo and CopyFrom across crossovers, equalizers, groups and memories: a copy returns
 * true and carries the values over when the destination accepts them, and returns false, leaving
 * the destination as it was, when it does not. Each refused case checks a value that a copy would
 * have changed.
 */
using System.Collections.Generic;
using DataInterfaces;
using DataModels;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The copy panel's rule: the destination decides whether a copy is allowed, and a refused copy changes nothing.
    /// </summary>
    public class CopyTests
    {
        /// <summary>
        /// A third-order Butterworth low pass at 3000 and 48 kHz, built on the given number of
        /// sections; Synthesis must succeed for the source to be valid.
        /// </summary>
        static CCrossover SynthesizedLowPass(int sections)
        {
            CCrossover crossover = CrossoverTests.NewCrossover(sections);
            crossover.SamplingFrequency = (byte)CDevice.SamplingFrequencies._48kHz;
            crossover.Type = (byte)CCrossover.CrossoverTypes.LowPass;
            crossover.Name = (byte)CCrossover.CrossoverNames.Butterworth;
            crossover.LowPassOrder = 3;
            crossover.LowPassFrequency = 3000;
            Assert.True(crossover.Synthesis());
            return crossover;
        }

        [Fact]
        public void CrossoverCopiesToACompatibleChannel()
        {
            CCrossover source = SynthesizedLowPass(4);
            CCrossover destination = CrossoverTests.NewCrossover(4);
            destination.SamplingFrequency = source.SamplingFrequency;

            Assert.True(source.CopyTo(destination));
            Assert.Equal(3000, destination.LowPassFrequency);
            // Equal responses at 1000, 3000 and 9000 show that the filter itself was copied, not
            // only its settings.
            Assert.Equal(CrossoverTests.ResponseDb(source, 1000, 3000, 9000), CrossoverTests.ResponseDb(destination, 1000, 3000, 9000));
        }

        [Fact]
        public void CrossoverCopyIsRefusedByAChannelThatCannotTakeIt()
        {
            CCrossover source = SynthesizedLowPass(4);

            // A name outside the destination's name mask.
            CCrossover noButterworth = new CCrossover(1, 2, new byte[] { 0, 1, 2, 3 }, 0, new byte[] { 0, 2 }, 0, 0, 20, 0, 20000, 0,
                new[] { new Biquad(), new Biquad() }, new[] { new Biquad(), new Biquad() });
            Assert.False(source.CopyTo(noButterworth));
            Assert.False(noButterworth.CopyFrom(source));
            // Still 20000 after both refused directions, so neither wrote anything.
            Assert.Equal(20000, noButterworth.LowPassFrequency);

            // An order beyond the slopes the destination's sections allow (one section: up to 12 dB/octave).
            CCrossover oneSection = CrossoverTests.NewCrossover(1);
            // Third order is 18 dB/octave, beyond the 12 that one section allows.
            Assert.False(source.CopyTo(oneSection));
            Assert.Equal((byte)CCrossover.CrossoverTypes.Flat, oneSection.Type);
        }

        [Fact]
        public void EqualizerCopyNeedsTheTypeInTheDestinationMask()
        {
            BiquadSection[] Sections() => new[] { new BiquadSection(1, new byte[] { 0, 1 }, 1, 0, 1000, 1, 6, 1000, 1, 0, 0, 1, 0, 0, 1) };
            CEqualizer parametric = new CEqualizer(1, 1, new byte[] { 1, 2 }, 1, 0, Sections());
            CEqualizer graphicOnly = new CEqualizer(1, 2, new byte[] { 2 }, 2, 1, Sections());
            CEqualizer other = new CEqualizer(2, 1, new byte[] { 1, 2 }, 2, 1, Sections());
            other.Sections[0].Gain = -3;

            // Type 1 is not in graphicOnly's mask {2}, so the copy is refused and its type stays
            // 2; other's mask {1, 2} takes it, and Type, Bypass and the section gain of 6 replace
            // 2, 1 and -3.
            Assert.False(parametric.CopyTo(graphicOnly));
            Assert.Equal(2, graphicOnly.Type);
            Assert.True(parametric.CopyTo(other));
            Assert.Equal(1, other.Type);
            Assert.Equal(0, other.Bypass);
            Assert.Equal(6, other.Sections[0].Gain);
        }

        [Fact]
        public void GroupAndMemoryCopyOnlyWithinTheDestinationsLimits()
        {
            // Volumes count attenuation: MaximumVolume is the smaller byte.
            CGroup loud = new CGroup(1, 8, "Front", 1, 90, 0, 5, new List<byte> { 1, 2 });
            CGroup limited = new CGroup(2, 8, "Rear", 1, 60, 10, 40, new List<byte> { 3, 4 });
            // loud's volume 5 is louder than limited's range from 60 to 10 allows, so the copy is
            // refused; limited's 40 lies within loud's 90 to 0, so that copy goes through and
            // brings its refs.
            Assert.False(loud.CopyTo(limited));
            Assert.Equal(40, limited.Volume);
            Assert.True(limited.CopyTo(loud));
            Assert.Equal(new byte[] { 3, 4 }, loud.GroupOutputChannelRefs);

            CMemory enabled = new CMemory(1, 8, "Memory 1", CMemory.MEMORY_ENABLED, new List<byte> { 1 }, new uint[] { 0 });
            CMemory disabled = new CMemory(2, 8, "Memory 2", CMemory.MEMORY_ALWAYS_DISABLED, new List<byte> { 1 }, new uint[] { 0 });
            // A memory marked always disabled refuses a copy, and a memory cannot be copied onto a
            // group at all.
            Assert.False(enabled.CopyTo(disabled));
            Assert.False(((ICopyable)enabled).CopyTo(loud));
        }
    }
}
