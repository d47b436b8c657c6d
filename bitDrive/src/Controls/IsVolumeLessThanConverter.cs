/*
 * Multi-binding converter that returns true when the first value is a boxed double strictly less
 * than the second boxed double. Any other input gives false, and ConvertBack is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

#nullable disable
namespace Controls;

public class IsVolumeLessThanConverter : IMultiValueConverter
{
  public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
  {
    return values[0] is double && values[1] is double ? (object) (System.Convert.ToDouble(values[0]) < System.Convert.ToDouble(values[1])) : (object) false;
  }

  public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
