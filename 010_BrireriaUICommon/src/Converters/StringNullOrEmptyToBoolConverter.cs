/*
 * Turns a bound value into a bool that says whether its text is non-empty, flipped when the
 * ConverterParameter requests inversion. It is one-way, and ConvertBack throws.
 */
using System;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters
{
    /// <summary>
    /// 字符串空值转换为反向布尔值转换器
    /// 当绑定源为空字符串或 null 时返回 false， 反之为true
    /// 设参数为-1时，反向转换
    /// </summary>
    [ValueConversion(typeof(string), typeof(bool))]
    public class StringNullOrEmptyToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 处理空值或空字符串情况
            bool isEmpty = string.IsNullOrEmpty(value?.ToString());
            // Whitespace does not count as empty: " " gives true without inversion and false with
            // it.
            return ShouldInvert(parameter) ? isEmpty : !isEmpty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("单向绑定不支持反向转换");
        }
        private static bool ShouldInvert(object parameter)
        {
            // Inversion is requested by "-1", by a bool true, or by a string that bool.TryParse
            // reads as true, such as "True". "1", other text and null leave the result as it is.
            return parameter switch
            {
                string p when p == "-1" => true,
                bool b => b,
                string p => bool.TryParse(p, out bool result) && result,
                _ => false
            };
        }
    }
}
