using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace DataModels
{
    /// <summary>
    /// Shows an element only for a non-zero byte, e.g. the clip LED of a channel whose
    /// DigitalClipEnabled is set.
    /// </summary>
    public class ByteToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToByte(value) != 0 ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value is Visibility visibility && visibility == Visibility.Visible) ? (byte)1 : (byte)0;
        }
    }

    /// <summary>
    /// A clip LED is lit while the channel's DigitalClip reads clipping (1); 0 is no clip and 0xFF
    /// clip not supported.
    /// </summary>
    public class DigitalClipToIsCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToByte(value) == 0x01;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// The colour of a clip LED: orange-red while the channel clips (1), grey otherwise.
    /// </summary>
    public class DigitalClipToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToByte(value) == 0x01 ? Brushes.OrangeRed : Brushes.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
