/*
 * Converts a bound value to a bool that is true when its text equals the ConverterParameter,
 * ignoring case. ConvertBack turns the parameter back into the source type, either an enum member
 * or the string itself.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters
{
    public class StringEqualsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string str = parameter?.ToString();
            string val = value?.ToString();

            // 当=""时，返回false (不隐藏)
            if (string.IsNullOrWhiteSpace(str) || string.IsNullOrWhiteSpace(val))
            {
                return false;
            }

            // Null or whitespace on either side was already rejected, so "ABC" and "abc" compare
            // equal here.
            return str.Equals(val, StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 反向转换：根据参数值转换回可能的值
            string str = parameter?.ToString();

            // 根据参数值返回目标类型对应的值
            if (string.IsNullOrWhiteSpace(str))
            {
                return null;
            }

            // 如果目标类型是枚举，尝试将参数值转换为枚举
            if (targetType.IsEnum)
            {
                // The incoming value is not inspected, so any pushed-back value returns the
                // parameter. Enum.TryParse is case-sensitive here, so "high" does not match a
                // member High, and an unmatched name gives null.
                if (System.Enum.TryParse(targetType, str, out object result))
                {
                    return result;
                }
                return null;
            }

            // 如果目标类型是字符串，直接返回参数值
            return str;
        }
    }
}
