/*
 * Turns a numeric axis range into tick values with text labels, and measures how large those
 * labels render in WPF. DoubleLinearScale picks a label step of 1, 2, 5 or 10 times a power of
 * ten, sized to how many labels fit in the viewport. DoubleLogarithmicScale emits every integer
 * multiple of each power of ten between the bounds. Both format labels through DoubleToString,
 * mark minor ticks with an empty label, and leave out ticks that lie exactly on either bound.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GraphTools
{
    public static class ScaleHelper
    {
        /// <summary>
        /// Estimates label size from sample text: a tenth of the range is reduced to its power of
        /// ten and formatted as −9 times that power. For 20..20000 the tenth is 1998, the power is
        /// 1000, and the sample is "-9k". Unlike GetLabelSize, it keeps the Label's own padding.
        /// </summary>
        public static Size ExpectedLabelSize(double minValue, double maxValue, double viewportSizeInPixel, FontFamily fontFamily, FontStyle fontStyle, double fontSize)
        {
            double range = (maxValue - minValue) / 10.0;

            double leadingOrderMagnitude = Math.Floor(Math.Log10(Math.Abs(range)));

            double referenceUnitWithPositiveLeadingOrderMagnitude = Math.Pow(10, leadingOrderMagnitude);

            Label label = new Label()
            {
                Content = DoubleToString(-9 * referenceUnitWithPositiveLeadingOrderMagnitude),
                FontFamily = fontFamily,
                FontStyle = fontStyle,
                FontSize = fontSize
            };
            label.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

            return label.DesiredSize;
        }

        public static List<DoubleTick> DoubleLinearScale(double minValue, double maxValue, double viewportSizeInPixel,
            double labelSizeInPixel)
        {
            // Labels that fit side by side, rounded to nearest: 500 px with 50 px labels gives 10.
            int maxNbLabeles = (int)((viewportSizeInPixel / labelSizeInPixel) + 0.5);

            double range = maxValue - minValue;

            double leadingOrderMagnitude = Math.Floor(Math.Log10(Math.Abs(range / maxNbLabeles)));

            double referenceUnitWithPositiveLeadingOrderMagnitude = Math.Pow(10, leadingOrderMagnitude);

            double referenceRangeUnit = range;
            double distReferenceTickUnit = referenceRangeUnit;
            // Tries steps of 1, 2, 5 and 10 times the power and keeps the first whose label count
            // fits; minor ticks split 1 and 2 steps in halves and 5 and 10 steps in fifths. For
            // 0..350 with 10 labels the power is 10; 35 and 17 labels are too many and 7 fit, so
            // labels sit 50 apart and ticks 10 apart.
            if ((int)(range / (1 * referenceUnitWithPositiveLeadingOrderMagnitude)) <= maxNbLabeles)
            {
                referenceRangeUnit = 1 * referenceUnitWithPositiveLeadingOrderMagnitude;
                distReferenceTickUnit = referenceRangeUnit / 2;
            }
            else if ((int)(range / (2 * referenceUnitWithPositiveLeadingOrderMagnitude)) <= maxNbLabeles)
            {
                referenceRangeUnit = 2 * referenceUnitWithPositiveLeadingOrderMagnitude;
                distReferenceTickUnit = referenceRangeUnit / 2;
            }
            else if ((int)(range / (5 * referenceUnitWithPositiveLeadingOrderMagnitude)) <= maxNbLabeles)
            {
                referenceRangeUnit = 5 * referenceUnitWithPositiveLeadingOrderMagnitude;
                distReferenceTickUnit = referenceRangeUnit / 5;
            }
            else if ((int)(range / (10 * referenceUnitWithPositiveLeadingOrderMagnitude)) <= maxNbLabeles)
            {
                referenceRangeUnit = 10 * referenceUnitWithPositiveLeadingOrderMagnitude;
                distReferenceTickUnit = referenceRangeUnit / 5;
            }

            // Decimal places for the rounding below: one per negative power of ten in the tick
            // spacing, and none for spacings of 1 or more (0.02 gives 2).
            int nbDigits = (int)Math.Floor(Math.Log10(distReferenceTickUnit));
            nbDigits = (nbDigits < 0) ? -nbDigits : 0;

            if (nbDigits == Int32.MinValue)
                nbDigits = 0;

            // Indices run from the first multiple of the spacing above minValue to the last below
            // maxValue. For 0..100 with spacing 5 they run from 1 to 19, giving ticks at 5 through
            // 95.
            int indStart = (int)Math.Ceiling(minValue / distReferenceTickUnit);

            if ((indStart * distReferenceTickUnit) == minValue)
                indStart++;

            int indEnd = (int)Math.Floor(maxValue / distReferenceTickUnit);

            if ((indEnd * distReferenceTickUnit) == maxValue)
                indEnd--;

            List<DoubleTick> listTicksLabels = new List<DoubleTick>();
            for (int index = indStart; index <= indEnd; index++)
            {
                // A tick gets a label when its value is a multiple of the label step, with the
                // remainder rounded so floating-point residue still counts as zero. In the 0..100
                // example, 10 through 90 get labels and 5, 15 … 95 stay empty.
                string label = Math.Round(Math.IEEERemainder(distReferenceTickUnit * index, referenceRangeUnit), nbDigits) == 0 ?
                    DoubleToString(distReferenceTickUnit * index) : string.Empty;

                listTicksLabels.Add(new DoubleTick(distReferenceTickUnit * index, label));
            }

            return listTicksLabels;
        }

        public static List<DoubleTick> DoubleLogarithmicScale(double minValue, double maxValue)
        {
            // A lower bound of 0 or below has no logarithm, and no tick above it would ever be reached.
            if (minValue <= 0)
                return new List<DoubleTick>();

            double logMin = Math.Floor(Math.Log10(minValue));
            double logMax = Math.Ceiling(Math.Log10(maxValue));

            List<DoubleTick> listTicksLabels = new List<DoubleTick>();

            double exp = logMin;
            double multiple = 1.0;

            bool out_of_range = false;

            // Walks 1 to 9 times each power of ten before moving up a decade, and only the 1×
            // values get labels. For 20..20000 the minor ticks are 30 to 90, the labels are 100,
            // 1k and 10k, and 20000 ends the walk.
            while (!out_of_range)
            {
                double tickValue = multiple * Math.Pow(10.0, exp);

                if (tickValue < maxValue)
                {
                    if (tickValue > minValue)
                    {
                        string label = string.Empty;
                        if (multiple == 1.0)
                            label = DoubleToString(tickValue);

                        listTicksLabels.Add(new DoubleTick(tickValue, label));
                    }

                    if (multiple < 9)
                        multiple++;
                    else
                    {
                        multiple = 1.0;
                        exp++;
                    }
                }
                else
                    out_of_range = true;
            }

            return listTicksLabels;
        }

        public static string DoubleToString(double val)
        {
            string str;
            // Chooses the format by decimal exponent: exponential below 10^-3 and from 10^9, "k"
            // and "M" suffixes between, and invariant culture throughout. Zero's exponent is
            // negative infinity, so it prints as "0"; 2500 prints as "2.5k".
            double exponent = Math.Log10(Math.Abs(val));
            if (double.NegativeInfinity < exponent && exponent < -3)
                str = val.ToString("E", CultureInfo.InvariantCulture);
            else if (3 <= exponent && exponent < 6)
                str = (val / 1000).ToString(CultureInfo.InvariantCulture) + "k";
            else if (6 <= exponent && exponent < 9)
                str = (val / 1000000).ToString(CultureInfo.InvariantCulture) + "M";
            else if (9 <= exponent)
                str = val.ToString("E", CultureInfo.InvariantCulture);
            else
                str = val.ToString(CultureInfo.InvariantCulture);
            return str;
        }

        public static Size GetLabelSize(string str, FontFamily fontFamily, FontStyle fontStyle, double fontSize)
        {
            Label label = new Label()
            {
                Content = str,
                FontFamily = fontFamily,
                FontStyle = fontStyle,
                FontSize = fontSize,
                Padding = new System.Windows.Thickness(0)
            };
            label.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

            return label.DesiredSize;
        }
    }

    /// <summary>
    /// Holds a tick's axis value and its label; an empty label marks a minor tick, drawn shorter
    /// and without text.
    /// </summary>
    public class DoubleTick
    {
        private double tickValue;
        public double TickValue { get { return tickValue; } }

        private string tickLabel;
        public string TickLabel { get { return tickLabel; } }

        public DoubleTick(double tickValue, string tickLabel)
        {
            this.tickValue = tickValue;
            this.tickLabel = tickLabel;
        }
    }
}
