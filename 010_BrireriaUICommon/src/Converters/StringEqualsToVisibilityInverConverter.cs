using System;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters
{
    /// <summary>
    /// 字符串匹配到 Visibility 的反向转换器
    /// 实现 Visibility 类型与字符串的双向转换逻辑
    /// </summary>
    public class StringEqualsToVisibilityInverConverter : IValueConverter
    {
        /// <summary>
        /// 将绑定的值从源类型转换为目标类型 (VM → View)
        /// </summary>
        /// <param name="value">绑定的原始值（string 类型）</param>
        /// <param name="targetType">目标类型（通常是 Visibility）</param>
        /// <param name="parameter">转换参数（字符串）</param>
        /// <param name="culture">区域文化信息</param>
        /// <returns>
        /// Visibility.Visible - 当原始值为空或与参数不匹配时
        /// Visibility.Collapsed - 当原始值非空且与参数匹配时
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The inverse of StringEqualsToVisibilityConverter. Only a non-blank case-insensitive
            // match collapses. Everything else, including blank input, stays visible.
            string str = parameter?.ToString();
            string val = value?.ToString();

            // 当 str 为空字符串 ("") 时，直接返回 Visible
            if (string.IsNullOrWhiteSpace(str) || string.IsNullOrWhiteSpace(val))
            {
                // A blank parameter or value always shows the element, the opposite of the
                // non-inverted converter.
                return Visibility.Visible;
            }

            return str.Equals(val, StringComparison.OrdinalIgnoreCase) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// 将绑定的值从目标类型转换回源类型 (View → VM)
        /// </summary>
        /// <param name="value">绑定的原始值（Visibility 或 bool 类型）</param>
        /// <param name="targetType">目标类型（bool 或 string）</param>
        /// <param name="parameter">转换参数（字符串）</param>
        /// <param name="culture">区域文化信息</param>
        /// <returns>
        /// 当 value 为 Collapsed 时：
        ///     targetType 为 bool → 返回 true
        ///     targetType 为 string → 返回 parameter 或 null
        /// 当 value 不为 Collapsed 时：
        ///     targetType 为 bool → 返回 false
        ///     targetType 为 string → 返回空字符串
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 反向转换：根据Visibility值转换回可能的值
            if (value is Visibility visibility)
            {
                // 当绑定目标是bool类型时
                if (targetType == typeof(bool))
                {
                    // Collapsed means the value matched, so a bool target gets true.
                    return visibility == Visibility.Collapsed;
                }
                // 当绑定目标是string类型时
                else if (targetType == typeof(string))
                {
                    // String targets get the parameter when Collapsed and "" otherwise. Other
                    // target types or non-Visibility values give null.
                    return visibility != Visibility.Collapsed ? string.Empty : parameter?.ToString();
                }
            }

            return null;
        }
    }
}
