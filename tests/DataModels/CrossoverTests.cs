/*
 * Checks crossover synthesis in three steps: NewCrossover builds a channel crossover, Synthesize
 * sets its type, name, orders, corners and sampling rate, and ResponseDb reads the result back as
 * magnitudes in dB. ResponseDb turns each frequency in Hz into an angular frequency 2πf/fs at the
 * crossover's own rate, so SamplingFrequency must be set before it is called. The tests cover the
 * pass and stop bands of each name, the sum of the two Linkwitz-Riley sides, the tables behind the
 * quasi-linear-phase filter, and phase inversion of the high-pass coefficients.
 */
using System;
using System.Linq;
using DataInterfaces;
using DataModels;
using Xunit;

namespace Tests
{
    public class CrossoverTests
    {
        /// <summary>
        /// These enum values, cast to byte, are what SamplingFrequency holds;
        /// CDevice.GetSamplingFrequencyHz turns them back into Hz for ResponseDb.
        /// </summary>
        const byte Fs48 = (byte)CDevice.SamplingFrequencies._48kHz;
        const byte Fs96 = (byte)CDevice.SamplingFrequencies._96kHz;

        /// <summary>
        /// A channel's crossover as the device gives it: every type and name allowed, flat sections.
        /// </summary>
        internal static CCrossover NewCrossover(int sections)
        {
            // A local function is called twice, so the high-pass and low-pass sides each get their
            // own array of sections instead of sharing one.
            Biquad[] Flat() => Enumerable.Range(0, sections).Select(i => new Biquad()).ToArray();
            return new CCrossover(1, 1, new byte[] { 0, 1, 2, 3 }, 0, new byte[] { 0, 1, 2, 3, 4, 5 }, 0, 0, 20, 0, 20000, 0, Flat(), Flat());
        }

        /// <summary>
        /// The crossover's response in dB at each frequency, through its own EvaluateFrequencyResponse.
        /// </summary>
        internal static double[] ResponseDb(CCrossover crossover, params double[] frequencies)
        {
            double fs = CDevice.GetSamplingFrequencyHz(crossover.SamplingFrequency);
            // Example: 1000 Hz at a 48 kHz rate gives w = 2π·1000/48000 ≈ 0.131 rad/sample.
            // WPoints must be set before EvaluateFrequencyResponse, and FrequencyResponse comes
            // back in the same order.
            crossover.WPoints = frequencies.Select(f => 2 * Math.PI * f / fs).ToArray();
            Assert.True(crossover.EvaluateFrequencyResponse());
            // 20·log10|H|: a magnitude of 0.5 gives about -6.02 dB, and 0.707 gives about -3.01
            // dB.
            return crossover.FrequencyResponse.Select(h => 20 * Math.Log10(h.Magnitude)).ToArray();
        }

        static CCrossover Synthesize(CCrossover.CrossoverNames name, CCrossover.CrossoverTypes type, byte order, float highPass, float lowPass, byte fs)
        {
            // Five sections per side. The same order byte goes to both sides, so a band pass has
            // equal slopes.
            CCrossover crossover = NewCrossover(5);
            crossover.SamplingFrequency = fs;
            crossover.Type = (byte)type;
            crossover.Name = (byte)name;
            crossover.HighPassOrder = order;
            crossover.LowPassOrder = order;
            crossover.HighPassFrequency = highPass;
            crossover.LowPassFrequency = lowPass;
            // Synthesis returns false when it cannot build the sections, so a test fails here
            // instead of measuring flat sections.
            Assert.True(crossover.Synthesis());
            return crossover;
        }

        // Each name with an order byte of at least 12 dB/octave (QuasiLinearPhase: 12 dB/octave).
        // The names are given as numbers: under Mono, xunit drops a theory whose data is an enum of the program.
        [Theory]
        [InlineData((int)CCrossover.CrossoverNames.Butterworth, 3)]
        [InlineData((int)CCrossover.CrossoverNames.LinkwitzRiley, 1)]
        [InlineData((int)CCrossover.CrossoverNames.Bessel, 3)]
        [InlineData((int)CCrossover.CrossoverNames.Chebyshev, 3)]
        [InlineData((int)CCrossover.CrossoverNames.QuasiLinearPhase, 1)]
        public void EachNamePassesItsBandAndStopsTheRest(int crossoverName, byte order)
        {
            CCrossover.CrossoverNames name = (CCrossover.CrossoverNames)crossoverName;
            // High pass at 200 Hz: 25 Hz is three octaves below the corner, so at 12 dB/octave or
            // more it falls at least 36 dB and must be below -30 dB. 4 kHz lies in the pass band
            // and must be within ±1.5 dB.
            double[] highPass = ResponseDb(Synthesize(name, CCrossover.CrossoverTypes.HighPass, order, 200, 20000, Fs48), 25, 4000);
            Assert.True(highPass[0] < -30, $"{name} high pass at 25 Hz: {highPass[0]} dB");
            Assert.InRange(highPass[1], -1.5, 1.5);

            // Low pass at 2 kHz: 16 kHz is three octaves above the corner and must be below -30
            // dB, while 100 Hz is well inside the pass band.
            double[] lowPass = ResponseDb(Synthesize(name, CCrossover.CrossoverTypes.LowPass, order, 20, 2000, Fs48), 100, 16000);
            Assert.InRange(lowPass[0], -1.5, 1.5);
            Assert.True(lowPass[1] < -30, $"{name} low pass at 16 kHz: {lowPass[1]} dB");

            // 632 Hz is about the geometric centre of the band, since √(200·2000) ≈ 632. The wider
            // ±2 dB there allows for the two slopes overlapping.
            double[] bandPass = ResponseDb(Synthesize(name, CCrossover.CrossoverTypes.BandPass, order, 200, 2000, Fs48), 25, 632, 16000);
            Assert.True(bandPass[0] < -30 && bandPass[2] < -30, $"{name} band pass outside: {bandPass[0]}, {bandPass[2]} dB");
            Assert.InRange(bandPass[1], -2, 2);
        }

        [Fact]
        public void LinkwitzRileyHalvesBothSidesAtTheCornerAndTheirSumIsFlat()
        {
            CCrossover lowPass = Synthesize(CCrossover.CrossoverNames.LinkwitzRiley, CCrossover.CrossoverTypes.LowPass, 1, 20, 1000, Fs48);
            CCrossover highPass = Synthesize(CCrossover.CrossoverNames.LinkwitzRiley, CCrossover.CrossoverTypes.HighPass, 1, 1000, 20000, Fs48);
            // Each Linkwitz-Riley side is at half amplitude at its corner, 20·log10(0.5) ≈ -6.02
            // dB, checked to one decimal.
            Assert.Equal(-6.02, ResponseDb(lowPass, 1000)[0], 1);
            Assert.Equal(-6.02, ResponseDb(highPass, 1000)[0], 1);

            double[] frequencies = { 100, 700, 1000, 1400, 10000 };
            // These calls are made only for their side effect: FrequencyResponse is then read as
            // complex values, because a flat sum depends on phase as well as magnitude.
            ResponseDb(lowPass, frequencies);
            ResponseDb(highPass, frequencies);
            for (int i = 0; i < frequencies.Length; i++)
            {
                // The complex sum has magnitude 1 at every point, including 1 kHz, where each side
                // alone is at 0.5 amplitude; so the two sides must be in phase there.
                Assert.Equal(1.0, (lowPass.FrequencyResponse[i] + highPass.FrequencyResponse[i]).Magnitude, 2);
            }
        }

        [Theory]
        [InlineData(Fs48, 0)]
        [InlineData(Fs48, 1)]
        [InlineData(Fs96, 0)]
        public void QuasiLinearPhaseFromItsTablesLevelsTheDelay(byte fs, byte order)
        {
            // Both order bytes and both rates are built from tables. 995 Hz is a tabulated cutoff,
            // and there the low pass must be at -3.01 dB, half power.
            CCrossover lowPass = Synthesize(CCrossover.CrossoverNames.QuasiLinearPhase, CCrossover.CrossoverTypes.LowPass, order, 20, 995, fs);
            Assert.Equal(-3.01, ResponseDb(lowPass, 995)[0], 1);

            // The group delay in the pass band stays within 2 % of its value at 100 Hz.
            double rate = CDevice.GetSamplingFrequencyHz(fs);
            double[] frequencies = { 100, 300, 700 };
            // Two points are placed 1 Hz either side of each frequency, so the phase change across
            // each 2 Hz pair gives the group delay there.
            lowPass.WPoints = frequencies.SelectMany(f => new[] { 2 * Math.PI * (f - 1) / rate, 2 * Math.PI * (f + 1) / rate }).ToArray();
            Assert.True(lowPass.EvaluateFrequencyResponse());
            // Group delay is -Δφ/(2π·Δf) in seconds, with Δf = 2 Hz. Taking the phase of the ratio
            // of the two neighbouring responses gives Δφ directly, without unwrapping, as long as
            // the phase moves less than π over 2 Hz.
            double[] delays = Enumerable.Range(0, frequencies.Length)
                .Select(i => -(lowPass.FrequencyResponse[2 * i + 1] / lowPass.FrequencyResponse[2 * i]).Phase / (2 * Math.PI * 2)).ToArray();
            // Each delay is divided by the one at 100 Hz, so the first ratio is 1 by construction.
            Assert.All(delays, d => Assert.InRange(d / delays[0], 0.98, 1.02));

            // The high pass at the same tabulated cutoff must also be at half power there.
            CCrossover highPass = Synthesize(CCrossover.CrossoverNames.QuasiLinearPhase, CCrossover.CrossoverTypes.HighPass, order, 995, 20000, fs);
            Assert.Equal(-3.01, ResponseDb(highPass, 995)[0], 1);
        }

        [Fact]
        public void QuasiLinearPhaseCutoffMovesToTheNextTabulatedOneInTheDirectionTurned()
        {
            // Starting from 995 Hz, asking for 1000 moves up to the next tabulated cutoff, 1067.
            // Asking for 1000 again, now starting from 1067, moves down to 995. So the result
            // follows the direction of the change from the previous cutoff, not the nearest table
            // entry.
            CCrossover crossover = Synthesize(CCrossover.CrossoverNames.QuasiLinearPhase, CCrossover.CrossoverTypes.LowPass, 0, 20, 995, Fs48);
            crossover.LowPassFrequency = 1000;
            Assert.True(crossover.Synthesis());
            Assert.Equal(1067, crossover.LowPassFrequency);
            crossover.LowPassFrequency = 1000;
            Assert.True(crossover.Synthesis());
            Assert.Equal(995, crossover.LowPassFrequency);
            // Above the table the highest tabulated cutoff is taken.
            crossover.LowPassFrequency = 24000;
            Assert.True(crossover.Synthesis());
            Assert.Equal(20000, crossover.LowPassFrequency);
        }

        [Fact]
        public void InvertPhaseFlipsTheSignalOnlyWhenItChanges()
        {
            CCrossover crossover = Synthesize(CCrossover.CrossoverNames.LinkwitzRiley, CCrossover.CrossoverTypes.HighPass, 1, 200, 20000, Fs48);
            float[] normal = crossover.HighPassSections.Select(s => s.B0).ToArray();

            // Setting InvertPhase changes the stored coefficients at once, with no further
            // Synthesis call.
            crossover.InvertPhase = (byte)COutputChannel.INVERT_PHASE_ACTIVATED;
            float[] inverted = crossover.HighPassSections.Select(s => s.B0).ToArray();
            Assert.NotEqual(normal, inverted);
            // Writing the same value again must leave the sections unchanged, so the sign is
            // flipped only on a change and never twice.
            crossover.InvertPhase = (byte)COutputChannel.INVERT_PHASE_ACTIVATED;
            Assert.Equal(inverted, crossover.HighPassSections.Select(s => s.B0));
            crossover.InvertPhase = (byte)COutputChannel.INVERT_PHASE_DEACTIVATED;
            Assert.Equal(normal, crossover.HighPassSections.Select(s => s.B0));
        }
    }
}
