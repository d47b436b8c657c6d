/*
 * Looks up precomputed filter coefficients for a requested cutoff frequency. The constructor
 * builds a grid of 100 log-spaced cutoffs from 20 Hz to 20 kHz and loads six coefficient tables
 * from embedded text resources, each keyed by cutoff. Generate snaps the requested cutoff onto
 * that grid and returns the matching table row for the given sample rate, filter type and order.
 * How an off-grid cutoff is snapped depends on the cutoff the previous call of the same filter
 * type settled on, which is kept in two fields, so results depend on call order. Failures are
 * reported as negative return codes rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Algorithms
{
    public class QLPFilter
    {
        /// <summary>
        /// Grid of NFC cutoffs in ascending order, each rounded to whole hertz. Generate
        /// binary-searches it, so it must stay sorted. Its values must equal the keys in the
        /// resource tables exactly, because lookup is by double equality.
        /// </summary>
        public readonly Array Fc;
        public const int NFC = 100;

        /// <summary>
        /// Log10 of the grid's two ends, 20 Hz and 20000 Hz.
        /// </summary>
        private readonly double F0 = Math.Log10(20);
        private readonly double FN = Math.Log10(20000);

        /// <summary>
        /// Each table maps a grid cutoff to its coefficient row. A table is null if its resource
        /// failed to load; a lookup in Generate then throws and is reported as -1. Second-order
        /// tables exist only for 48 kHz.
        /// </summary>
        private Dictionary<double, double[]> highPass48kHz1stFilterCoefficients;
        private Dictionary<double, double[]> highPass48kHz2ndFilterCoefficients;
        private Dictionary<double, double[]> lowPass48kHz1stFilterCoefficients;
        private Dictionary<double, double[]> lowPass48kHz2ndFilterCoefficients;

        private Dictionary<double, double[]> highPass96kHz1stFilterCoefficients;
        private Dictionary<double, double[]> lowPass96kHz1stFilterCoefficients;

        /// <summary>
        /// Last cutoff returned for each filter type, shared by the 48 kHz and 96 kHz branches.
        /// They start at the grid ends, 20 and 20000, and decide the rounding direction in
        /// Generate.
        /// </summary>
        private double prevLowPassFrequency = 20;
        private double prevHighPassFrequency = 20000;

        public QLPFilter()
        {
            this.Fc = Array.CreateInstance(typeof(double), NFC);
            // Log10 step between neighbouring grid points is 3/99, so point i is 20·10^(i/33) and
            // i = 99 lands on 20000. Example: i = 1 gives about 21.45, which rounds to 21.
            double x1 = (this.FN - this.F0) / 99;
            for (int i = 0; i < NFC; i++)
            {
                this.Fc.SetValue(Math.Round(Math.Pow(10, this.F0 + (x1 * i))), i);
            }

            // Names are manifest resource names in the executing assembly. A table that cannot be
            // read leaves only its own field null and does not stop the others from loading.
            this.highPass48kHz1stFilterCoefficients = this.ReadDictionaryResourceFile("bitComposer.Algorithms.QLP_HP_48_1.txt");
            this.highPass48kHz2ndFilterCoefficients = this.ReadDictionaryResourceFile("bitComposer.Algorithms.QLP_HP_48_2.txt");
            this.lowPass48kHz1stFilterCoefficients = this.ReadDictionaryResourceFile("bitComposer.Algorithms.QLP_LP_48_1.txt");
            this.lowPass48kHz2ndFilterCoefficients = this.ReadDictionaryResourceFile("bitComposer.Algorithms.QLP_LP_48_2.txt");
            this.highPass96kHz1stFilterCoefficients = this.ReadDictionaryResourceFile("bitComposer.Algorithms.QLP_HP_96_1.txt");
            this.lowPass96kHz1stFilterCoefficients = this.ReadDictionaryResourceFile("bitComposer.Algorithms.QLP_LP_96_1.txt");
        }

        /// <summary>
        /// Returns 0 with filterCoefficients set to the table row and fcTabulated set to the grid
        /// cutoff used. Otherwise it returns -1 on an exception, -2 for a sample rate other than
        /// exactly 48000 or 96000, -3 for an unknown filterType at 48 kHz, -4 for an unsupported
        /// order (96 kHz has only order 1), and -5 when the table has no row for that cutoff.
        /// filterType 0 reads the low-pass tables and 1 the high-pass ones. The returned row is the
        /// array held by the table itself.
        /// </summary>
        public int Generate(double fs, double fc, int filterType, int order, ref double[] filterCoefficients, out double fcTabulated)
        {
            // Cleared first, so a -2 or -3 return leaves null coefficients and a zero cutoff. On
            // -4 and -5, fcTabulated still reports the snapped cutoff.
            filterCoefficients = null;
            fcTabulated = 0;

            try
            {
                if (fs == 48000)
                {
                    if (filterType == 0)
                    {
                        // For an off-grid fc, BinarySearch returns the complement of the index of
                        // the next larger entry, and this converts it to that index. Example: fc =
                        // 22 gives index 2 (23 Hz). Any fc above 20000 gives index 100, which the
                        // next check clamps to 99 (20000 Hz).
                        int tabulatedFc = Array.BinarySearch(Fc, fc);
                        if (tabulatedFc < 0)
                        {
                            tabulatedFc = -1 * tabulatedFc - 1;
                        }

                        if (tabulatedFc < 0 || tabulatedFc >= NFC)
                        {
                            tabulatedFc = tabulatedFc < 0 ? 0 : NFC - 1;
                        }

                        fcTabulated = (double)Fc.GetValue(tabulatedFc);
                        // An off-grid request lower than the previous cutoff of this type steps
                        // down one grid point. So the cutoff is rounded down when moving down and
                        // up when moving up. Example with prevLowPassFrequency = 23: fc = 22 first
                        // finds 23, then steps to 21; with prevLowPassFrequency = 20 the same fc
                        // gives 23. At index 0 there is no lower point, so the result stays 20 Hz.
                        if (fc != fcTabulated)
                        {
                            if (fc < prevLowPassFrequency)
                            {
                                if (tabulatedFc > 0)
                                {
                                    fcTabulated = (double)Fc.GetValue(tabulatedFc - 1);
                                }
                            }
                        }
                        // Stored before the order and table checks, so a call that returns -4 or
                        // -5 still moves the reference point for the next call.
                        prevLowPassFrequency = fcTabulated;

                        if (order == 1)
                        {
                            // When the key is absent, TryGetValue leaves filterCoefficients null.
                            if (!this.lowPass48kHz1stFilterCoefficients.TryGetValue(fcTabulated, out filterCoefficients))
                            {
                                return -5;
                            }
                        }
                        else if (order == 2)
                        {
                            if (!this.lowPass48kHz2ndFilterCoefficients.TryGetValue(fcTabulated, out filterCoefficients))
                            {
                                return -5;
                            }
                        }
                        else
                        {
                            return -4;
                        }
                    }
                    else if (filterType == 1)
                    {
                        // Same snapping as the low-pass branch, but measured against
                        // prevHighPassFrequency. That field starts at 20000, so a first off-grid
                        // request below it rounds down.
                        int tabulatedFc = Array.BinarySearch(Fc, fc);
                        if (tabulatedFc < 0)
                        {
                            tabulatedFc = -1 * tabulatedFc - 1;
                        }

                        if (tabulatedFc < 0 || tabulatedFc >= NFC)
                        {
                            tabulatedFc = tabulatedFc < 0 ? 0 : NFC - 1;
                        }

                        fcTabulated = (double)Fc.GetValue(tabulatedFc);
                        if (fc != fcTabulated)
                        {
                            if (fc < prevHighPassFrequency)
                            {
                                if (tabulatedFc > 0)
                                {
                                    fcTabulated = (double)Fc.GetValue(tabulatedFc - 1);
                                }
                            }
                        }
                        prevHighPassFrequency = fcTabulated;

                        if (order == 1)
                        {
                            if (!this.highPass48kHz1stFilterCoefficients.TryGetValue(fcTabulated, out filterCoefficients))
                            {
                                return -5;
                            }
                        }
                        else if (order == 2)
                        {
                            if (!this.highPass48kHz2ndFilterCoefficients.TryGetValue(fcTabulated, out filterCoefficients))
                            {
                                return -5;
                            }
                        }
                        else
                        {
                            return -4;
                        }
                    }
                    else
                    {
                        return -3;
                    }
                }
                else if (fs == 96000)
                {
                    // Only first-order tables exist at 96 kHz. The cutoff grid and the
                    // previous-cutoff fields are the same ones used at 48 kHz.
                    if (filterType == 0)
                    {
                        int tabulatedFc = Array.BinarySearch(Fc, fc);
                        if (tabulatedFc < 0)
                        {
                            tabulatedFc = -1 * tabulatedFc - 1;
                        }

                        if (tabulatedFc < 0 || tabulatedFc >= NFC)
                        {
                            tabulatedFc = tabulatedFc < 0 ? 0 : NFC - 1;
                        }

                        fcTabulated = (double)Fc.GetValue(tabulatedFc);
                        if (fc != fcTabulated)
                        {
                            if (fc < prevLowPassFrequency)
                            {
                                if (tabulatedFc > 0)
                                {
                                    fcTabulated = (double)Fc.GetValue(tabulatedFc - 1);
                                }
                            }
                        }
                        prevLowPassFrequency = fcTabulated;

                        if (order == 1)
                        {
                            if (!this.lowPass96kHz1stFilterCoefficients.TryGetValue(fcTabulated, out filterCoefficients))
                            {
                                return -5;
                            }
                        }
                        else
                        {
                            return -4;
                        }
                    }
                    else if (filterType == 1)
                    {
                        int tabulatedFc = Array.BinarySearch(Fc, fc);
                        if (tabulatedFc < 0)
                        {
                            tabulatedFc = -1 * tabulatedFc - 1;
                        }

                        if (tabulatedFc < 0 || tabulatedFc >= NFC)
                        {
                            tabulatedFc = tabulatedFc < 0 ? 0 : NFC - 1;
                        }

                        fcTabulated = (double)Fc.GetValue(tabulatedFc);
                        if (fc != fcTabulated)
                        {
                            if (fc < prevHighPassFrequency)
                            {
                                if (tabulatedFc > 0)
                                {
                                    fcTabulated = (double)Fc.GetValue(tabulatedFc - 1);
                                }
                            }
                        }
                        prevHighPassFrequency = fcTabulated;

                        if (order == 1)
                        {
                            if (!this.highPass96kHz1stFilterCoefficients.TryGetValue(fcTabulated, out filterCoefficients))
                            {
                                return -5;
                            }
                        }
                        else
                        {
                            return -4;
                        }
                    }
                }
                else
                {
                    return -2;
                }
                //--------------------------------------------------------------
                return 0;
                //--------------------------------------------------------------
            }
            catch (Exception ex)
            {
                // The message goes to the console and the exception is not rethrown.
                Console.WriteLine(ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Builds one coefficient table from an embedded text resource, one entry per line, and
        /// skips lines that fail to parse. A missing resource or a duplicate key throws inside the
        /// try, so the whole table is dropped and null is returned rather than a partial table.
        /// </summary>
        private Dictionary<double, double[]> ReadDictionaryResourceFile(string resourcePath)
        {
            Dictionary<double, double[]> dictionary = null;

            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                //--------------------------------------------------------------
                dictionary = new Dictionary<double, double[]>();
                //--------------------------------------------------------------
                using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // The do-while reads at least one line. An empty resource yields a null
                        // line, which the parser rejects, so the result is an empty table.
                        do
                        {
                            string line = reader.ReadLine();
                            //--------------------------------------------------
                            if (StringToKeyValuePair(line, out double key, out double[] values))
                            {
                                dictionary.Add(key, values);
                            }
                            //--------------------------------------------------
                        }
                        while (!reader.EndOfStream);
                    }
                }
                //--------------------------------------------------------------
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }

            return dictionary;
        }

        /// <summary>
        /// Parses one line as a key followed by its values, separated by any mix of spaces, commas
        /// and semicolons, with runs of separators counted as one. Example: "100, 0.5;-0.25" gives
        /// key 100 and values {0.5, -0.25}; a line holding only one number gives that key with an
        /// empty array. Numbers use the invariant culture, so "." is the decimal point; a decimal
        /// comma would split "0,5" into the two values 0 and 5.
        /// </summary>
        private bool StringToKeyValuePair(string textToConvert, out double key, out double[] values)
        {
            key = double.NaN;
            values = null;

            try
            {
                string[] aux = textToConvert.Split(new string[] { " ", ",", ";" }, StringSplitOptions.RemoveEmptyEntries);

                // On a blank line aux is empty, so aux[0] throws and the method returns false.
                key = Convert.ToDouble(aux[0], CultureInfo.InvariantCulture);
                values = new double[aux.Length - 1];
                for (int i = 0; i < (aux.Length - 1); i++)
                {
                    values[i] = Convert.ToDouble(aux[i + 1], CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // The out values may already hold a partial result here, so callers must use them
                // only when true is returned.
                return false;
            }

            return true;
        }
    }
}
