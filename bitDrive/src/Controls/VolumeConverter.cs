using System;
using System.Windows.Data;
using DataModels;

namespace Controls
{
    /// <summary>
    /// Shows a volume byte of the device in dB and writes an edited dB value back as the byte
    /// (half-dB steps, through VolumeHelper).
    /// </summary>
    public class VolumeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (double)VolumeHelper.FromByteTodB(System.Convert.ToByte(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return VolumeHelper.FromdBToByte(System.Convert.ToSingle(value));
        }
    }
}
