/*
 * Shows an element only when the bound value's text equals the ConverterParameter, ignoring case.
 * ConvertBack maps the resulting Visibility back to a bool or to the parameter text for two-way
 * bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters
{
    public class StringEqualsToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string str = parameter?.ToString();
            string val = value?.ToString();

            // 当 str 或 val 为空时，直接返回 Collapsed
            if (string.IsNullOrWhiteSpace(str) || string.IsNullOrWhiteSpace(val))
            {
                // Null or whitespace on either side always collapses, even when both sides are
                // blank.
                return Visibility.Collapsed;
            }

            return str.Equals(val, StringComparison.OrdinalIgnoreCase) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 反向转换：根据Visibility值转换回可能的值
            if (value is Visibility visibility)
            {
                // 当绑定目标是bool类型时
                if (targetType == typeof(bool))
                {
                    return visibility == Visibility.Visible;
                }
                // 当绑定目标是string类型时
                else if (targetType == typeof(string))
                {
                    // Visible writes the parameter back, while Collapsed or Hidden writes an empty
                    // string rather than null. Targets other than bool or string, or a value that
                    // is not a Visibility, get null.
                    return visibility == Visibility.Visible ? parameter?.ToString() : string.Empty;
                }
            }

            return null;
        }
    }
}
