using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Controls
{
    /// <summary>
    /// Paints a colour as a solid brush, e.g. the swatch of a colour in a list.
    /// </summary>
    public class ColorToSolidBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new SolidColorBrush((Color)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
