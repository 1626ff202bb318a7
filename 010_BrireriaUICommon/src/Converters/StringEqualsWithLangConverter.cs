/*
 * Works like a plain string-equality converter, except that the ConverterParameter is a resource
 * key. Convert looks up the key's text through ResourceDictionaryManager.GetResource and compares
 * that text with the bound value's text, ignoring case, giving a bool.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.Common.Converters
{
    public class StringEqualsWithLangConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The lookup runs on each conversion. A blank lookup result makes the result false, as
            // does a blank bound value.
            string str = parameter != null ? ResourceDictionaryManager.GetResource(parameter?.ToString()) : null;
            string val = value?.ToString();
            // 当=""时，返回false (不隐藏)
            if (string.IsNullOrWhiteSpace(str) || string.IsNullOrWhiteSpace(val))
            {
                return false;
            }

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
                // ConvertBack uses the raw parameter, which is the resource key itself and not the
                // looked-up text. The key must therefore be a member name of the target enum,
                // matched case-sensitively, or the string the source expects.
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
