/*
 * Length conversions between millimetres, centimetres and inches, plus formatting of a frequency
 * as a whole-number string.
 */
using System;

namespace DataModels
{
    public static class UnitOfMeasureHelper
    {
        public static double Mm2Cm(double Mm) => Mm / 10;
        public static double Mm2In(double Mm) => Mm / 25.4;
        public static double In2Mm(double In) => In * 25.4;
        public static string Frequency2String(double value)
        {
            string outdata = string.Empty;
            float frequency = (float)Math.Round((float)value, 0, MidpointRounding.AwayFromZero);

            // The decade of the rounded frequency picks the case: 1–99 prints as is, 100–99999 is
            // divided by ten, rounded to one decimal and multiplied back; 100000 and above return
            // an empty string.
            switch ((int)Math.Log10(frequency))
            {
                case 0:
                case 1:
                    outdata = (frequency).ToString();
                    break;
                case 2:
                    outdata = (Math.Round(frequency / 10.0, 1, MidpointRounding.AwayFromZero) * 10).ToString();
                    break;
                case 3:
                case 4:
                    outdata = (Math.Round(frequency / 10.0, 1, MidpointRounding.AwayFromZero) * 10).ToString();
                    break;
            }
            return outdata;
        }
    }
}
