/*
 * Converts between bool and Visibility for WPF bindings. True becomes Visible, and anything else,
 * including null or non-bool input, becomes Collapsed.
 */
#region - Namespaces -
using System;
using System.Windows;
using System.Windows.Data;
#endregion

namespace Controls.Wizard
{
    class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool && (bool)value == true)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden, Collapsed and non-Visibility values all map back to false.
            if (value is Visibility && (Visibility)value == Visibility.Visible)
                return true;
            else
                return false;
        }
    }
}
