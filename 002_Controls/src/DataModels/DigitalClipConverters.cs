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
    /// A clip LED is lit while the channel's DigitalClip counter is non-zero.
    /// </summary>
    public class DigitalClipToIsCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToByte(value) != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// The colour of a clip LED: orange-red while the channel clips, grey otherwise.
    /// </summary>
    public class DigitalClipToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToByte(value) != 0 ? Brushes.OrangeRed : Brushes.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
