/*
 * Shows an element when the bound value's text is non-empty and collapses it otherwise. The
 * ConverterParameter can swap the two outcomes. The binding must be one-way because ConvertBack
 * throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters
{
    /// <summary>
    /// 字符串空值转可见性转换器
    /// 当绑定源为空字符串或 null 时返回 Collapsed， 反之为Visibility
    /// 设参数为-1时，反向转换
    /// </summary>
    public class StringNullOrEmptyToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 处理空值或空字符串情况
            bool isEmpty = string.IsNullOrEmpty(value?.ToString());

            // 当 parameter 为 "-1" 时进行反向转换
            bool shouldInvert = ShouldInvert(parameter);

            // Only null and "" count as empty, so a value made of spaces is shown in normal mode
            // and collapsed when inverted. Hidden is never returned.
            if (isEmpty)
            {
                return shouldInvert ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                return shouldInvert ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("单向绑定不支持反向转换");
        }

        /// <summary>
        /// 判断是否需要反向转换（兼容数字和布尔参数）
        /// </summary>
        private static bool ShouldInvert(object parameter)
        {
            // "-1" is matched before the general string case, which needs bool.TryParse to read
            // true. "false", "0" and unparsable text keep normal mode.
            return parameter switch
            {
                string p when p == "-1" => true,
                bool b => b,
                string p => bool.TryParse(p, out bool result) && result, // 支持 "True"/"False"
                _ => false
            };
        }
    }
}
