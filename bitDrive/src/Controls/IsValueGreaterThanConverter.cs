/*
 * Multi-value converters that compare the first two bound values as doubles, one for greater-than
 * and one for less-than, and return a boxed bool.
 */
using System;
using System.Windows.Data;

namespace Controls
{
    public class IsValueGreaterThanConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both values must be boxed doubles, so an int, a string or an unset binding value
            // makes the result false. NaN on either side also gives false.
            if (values[0] is double && values[1] is double)
            {
                return (System.Convert.ToDouble(values[0]) > System.Convert.ToDouble(values[1]));
            }
            else
            {
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class IsValueLessThanConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Same type rule as the greater-than converter; for example 3.0 and 5.0 give true.
            if (values[0] is double && values[1] is double)
            {
                return (System.Convert.ToDouble(values[0]) < System.Convert.ToDouble(values[1]));
            }
            else
            {
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
