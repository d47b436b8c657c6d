/*
 * Checks the equalizer and the input equalizer. Section builds one BiquadSection of a given type,
 * gain, frequency and Q, and the container synthesizes all its sections at the rate set on it.
 * ResponseDb evaluates any IFrequencyResponse, whether a whole container or a single section, at
 * the angular frequencies from W. The total response is expected to be the product of the section
 * responses. A section whose parameters cannot be synthesized is expected to become flat while the
 * others still shape the result.
 */
using System;
using System.Linq;
using System.Numerics;
using DataInterfaces;
using DataProcessInterfaces;
using DataModels;
using Xunit;

namespace Tests
{
    public class EqualizerTests
    {
        const byte Fs48 = (byte)CDevice.SamplingFrequencies._48kHz;
        /// <summary>
        /// Given as each section's allowed type codes, covering every type used below.
        /// </summary>
        static readonly byte[] AllTypes = { 0, 1, 2, 3, 4, 5, 6 };

        static BiquadSection Section(byte key, BiquadSection.SectionTypes type, float gain, float frequency, float q)
        {
            return new BiquadSection(key, AllTypes, (byte)type, 0, 1000, 1, gain, frequency, q, 0, 0, 1, 0, 0, 1);
        }

        static double[] ResponseDb(IFrequencyResponse filter, double[] wPoints)
        {
            filter.WPoints = wPoints;
            Assert.True(filter.EvaluateFrequencyResponse());
            return filter.FrequencyResponse.Select(h => 20 * Math.Log10(h.Magnitude)).ToArray();
        }

        /// <summary>
        /// W assumes a 48 kHz rate, matching Fs48 set on every container here; for example, 1000 Hz
        /// gives 2π·1000/48000 ≈ 0.131.
        /// </summary>
        static double[] W(params double[] frequencies) => frequencies.Select(f => 2 * Math.PI * f / 48000).ToArray();

        [Fact]
        public void EqualizerSectionsShapeTheTotalResponse()
        {
            CEqualizer equalizer = new CEqualizer(1, 1, new byte[] { 1 }, 1, 0, new[]
            {
                Section(1, BiquadSection.SectionTypes.LowShelf, 4, 250, 0.707f),
                Section(2, BiquadSection.SectionTypes.Peak, 6, 1000, 2),
                Section(3, BiquadSection.SectionTypes.Notch, 0, 4000, 5),
                Section(4, BiquadSection.SectionTypes.HighShelf, -5, 12000, 0.707f),
                Section(5, BiquadSection.SectionTypes.AllPass2nd, 0, 500, 1),
            });
            equalizer.SamplingFrequency = Fs48;
            Assert.True(equalizer.Synthesis());

            // Probe points: 20 Hz under the low shelf, 1 kHz at the peak, 4 kHz at the notch, 23
            // kHz above the high shelf, and 300 Hz, which is used only for the product check
            // below.
            double[] db = ResponseDb(equalizer, W(20, 1000, 4000, 23000, 300));
            // Neighbouring sections overlap a little.
            Assert.InRange(db[0], 3.8, 4.2);
            Assert.InRange(db[1], 5.8, 6.2);
            Assert.True(db[2] < -40, $"notch: {db[2]} dB");
            Assert.InRange(db[3], -5.2, -4.8);
            // The section responses multiply into the total.
            Complex product = equalizer.Sections.Aggregate(Complex.One, (h, s) => h * s.FrequencyResponse[4]);
            // The comparison is exact, so the container's value at that point must be the same
            // product of section values, not merely close to it.
            Assert.Equal(product, equalizer.FrequencyResponse[4]);
        }

        [Fact]
        public void SectionWithInvalidParametersFallsBackToFlat()
        {
            CEqualizer equalizer = new CEqualizer(1, 1, new byte[] { 1 }, 1, 0, new[]
            {
                Section(1, BiquadSection.SectionTypes.Peak, 6, 1000, 0),
                Section(2, BiquadSection.SectionTypes.Peak, 6, 1000, 1),
            });
            equalizer.SamplingFrequency = Fs48;
            // A Q of 0 makes the first peak invalid, so Synthesis reports false. That section
            // keeps its Peak type but answers 0 dB, while the valid second peak still gives its +6
            // dB.
            Assert.False(equalizer.Synthesis());
            Assert.Equal(BiquadSection.SectionTypes.Peak, (BiquadSection.SectionTypes)equalizer.Sections[0].Type);
            Assert.Equal(0, ResponseDb(equalizer.Sections[0], W(1000))[0], 6);
            Assert.Equal(6, ResponseDb(equalizer.Sections[1], W(1000))[0], 1);
        }

        [Fact]
        public void InputEqualizerSectionsShapeItsResponse()
        {
            CInputEqualizer inputEqualizer = new CInputEqualizer(1, 1, new byte[] { 1, 2 }, 1, 0, new[]
            {
                Section(1, BiquadSection.SectionTypes.Peak, -8, 250, 1.4f),
                Section(2, BiquadSection.SectionTypes.AllPass1st, 0, 1000, 0),
            });
            inputEqualizer.SamplingFrequency = Fs48;
            Assert.True(inputEqualizer.Synthesis());

            // -8 dB at the peak centre. At 10 kHz, far from the peak, only the first-order
            // all-pass acts, and it shifts phase without changing magnitude, so the level is 0 dB.
            double[] db = ResponseDb(inputEqualizer, W(250, 10000));
            Assert.Equal(-8, db[0], 1);
            Assert.Equal(0, db[1], 1);
        }
    }
}
