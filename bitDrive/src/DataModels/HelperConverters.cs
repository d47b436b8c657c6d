/*
 * Value converters for WPF bindings that show a millimetre source value in centimetres, inches or
 * sound travel time, and turn edited values back into millimetres.
 */
using System;
using System.Windows.Data;

namespace DataModels
{
    public class MmToCmConverter : IValueConverter    //Замена части из  DAL_Converters в часть MVVM_helpers
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Math.Round uses banker's rounding here, so 25 mm shows as 2 cm and 35 mm as 4 cm.
            return Math.Round(System.Convert.ToDouble(value) / 10.0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Math.Round(System.Convert.ToDouble(value) * 10.0);
        }
    }
    //--------------------------------
    public class MmToInConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 100 mm shows as 3.9 in; converting 3.9 back gives 99 mm.
            return Math.Round(UnitOfMeasureHelper.Mm2In(System.Convert.ToDouble(value)), 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Math.Round(UnitOfMeasureHelper.In2Mm(System.Convert.ToDouble(value)));
        }
    }
    public class MmToMsecConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The uint cast drops the fraction: 1000 mm is about 2.909 ms and shows as "2".
            return ((double)(uint)SoundSpeedHelper.Mm2MSec(Math.Round(System.Convert.ToDouble(value)))).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 3 ms converts back to 1031.4 mm, stored as 1031.
            return (uint)SoundSpeedHelper.MSec2Mm(Math.Round(System.Convert.ToDouble(value)));
        }
    }
}
