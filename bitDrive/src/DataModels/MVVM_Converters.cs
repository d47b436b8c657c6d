/*Для MVVM. Классы, используемые для конвертации значений, как правило, располагают в элементах
 * <Window.Resources> или <Page.Resources> в разметке (тегах Xaml);
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace DataModels
{
    /// <summary>
    /// Сферические координаты в отступы для размещения маркеров на сферической карте
    /// </summary>
    public class SphericToMarginConverter : IMultiValueConverter
    {
        /// <summary>
        /// Distance that maps to the edge of the map; dividing by it makes R = 1 a full half-width
        /// offset from the centre.
        /// </summary>
        public double MapRadius { get; set; }

        public double ContentWidth { get; set; }
        public double ContentHeight { get; set; }

        public double TargetWidth { get; set; }
        public double TargetHeight { get; set; }

        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound values are unboxed straight to float, so distance, azimuth fi and polar
            // angle teta (in radians) must arrive as float or the cast throws.
            float distance = (float)value[0];
            float fi = (float)value[1];
            float teta = (float)value[2];

            double R = distance / MapRadius;

            double dx = R * Math.Sin(teta) * Math.Cos(fi);
            double dy = R * Math.Sin(teta) * Math.Sin(fi);
            double dz = R * Math.Cos(teta);

            // The point is projected onto the x-y plane: dy moves the marker horizontally and dx
            // vertically, with top0 subtracted so positive dx moves it up. Example: 200×200
            // content, 10×10 target, R = 0.5, teta = π/2, fi = 0 give Left 95, Top 45, Right 95,
            // Bottom 145.
            double left0 = dy * (ContentWidth / 2);
            double top0 = dx * (ContentHeight / 2);

            return new System.Windows.Thickness
            {
                Left = ContentWidth / 2 - TargetWidth / 2 + left0,
                Top = ContentHeight / 2 - TargetHeight / 2 - top0,
                Right = ContentWidth / 2 - TargetWidth / 2 - left0,
                Bottom = ContentHeight / 2 - TargetHeight / 2 + top0
            };
        }

        /// <summary>
        /// Binding is one-way only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Diameter of a radar ring: the smaller side minus parameter slices of size smaller side /
    /// DivisionNumber. A 300×200 area with DivisionNumber 4 and parameter "1" gives 150.
    /// </summary>
    public class SizeToRadarCircleSizeConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double Width = (double)value[0];
            double Height = (double)value[1];
            // The converter parameter must be a numeric string; double.Parse reads it with the
            // current culture.
            double MarginMultiplexerValue = double.Parse((string)parameter);

            double MinSize;

            if (Width < Height)
                MinSize = Width;
            else
                MinSize = Height;

            double active_area = MinSize / DivisionNumber;

            return MinSize - active_area * MarginMultiplexerValue;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public int DivisionNumber { set; get; } = 1;
    }

    /// <summary>
    /// Uniform margin paired with SizeToRadarCircleSizeConverter: half the removed width on each
    /// side, so the same inputs give 25 and centre a 150 ring in 200.
    /// </summary>
    public class SizeToRadarCircleMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double Width = (double)value[0];
            double Height = (double)value[1];
            double MarginMultiplexerValue = double.Parse((string)parameter);

            double MinSize;

            if (Width < Height)
                MinSize = Width;
            else
                MinSize = Height;

            double active_area = MinSize / DivisionNumber;

            return new System.Windows.Thickness(active_area * MarginMultiplexerValue / 2);
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public int DivisionNumber { set; get; } = 1;
    }
}
