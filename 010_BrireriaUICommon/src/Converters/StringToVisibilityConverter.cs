/*
 * Shows an element for a non-empty bound string, or for an empty one when the ConverterParameter
 * is exactly "-1". ConvertBack maps the Visibility back to a bool.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters
{
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string param = parameter?.ToString();
            string val = value?.ToString();
            // Only the exact text "-1" inverts; unlike the null-or-empty converters, "True" or a
            // bool true does not.
            if (("-1") == param)
            {
                // 字符串为空或null时返回Visible，否则返回Collapsed
                return string.IsNullOrEmpty(val) ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                // 字符串非空且不为null时返回Visible，否则返回Collapsed
                return string.IsNullOrEmpty(val) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value counts as Collapsed and gives false. A value that is not a boxed
            // Visibility makes the unboxing cast throw, and the result is a bool whatever the
            // target type.
            return (Visibility)(value ?? Visibility.Collapsed) == Visibility.Visible;
        }
    }
}
