/*
 * Combines exactly two bool bindings from a MultiBinding into one Visibility. Normally the element
 * is shown only when both are true; a ConverterParameter of "-1" inverts this, so both true hides
 * it. A wrong value count, a non-bool value such as an unset binding, or an exception all give
 * Collapsed, so the element stays hidden until both inputs are real booleans.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters
{
    /// <summary>
    /// 自定义转换器，用于将MultiBinding中的多个属性通过逻辑与（AND）操作进行组合，最终输出一个Visibility值
    /// </summary>
    public class AndToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var param = parameter?.ToString();

            // Example: three bound values return Collapsed even if all are true, because the AND
            // is only defined over two.
            if (values.Length != 2)
            {
                return Visibility.Collapsed;
            }

            try
            {
                // 检查values是否为bool类型
                if (!(values[0] is bool) || !(values[1] is bool))
                {
                    return Visibility.Collapsed; // 类型不符合，返回默认隐藏
                }
                else
                {
                    bool firstValue = (bool)values[0];
                    bool secondValue = (bool)values[1];

                    // The parameter is compared as a string, so "-1" written in XAML or an int -1
                    // both select the inverted branch, and a null parameter takes the normal
                    // branch.
                    if ("-1" == param)
                    {
                        // 如果两个 bool 值都为 true，返回 Collapsed，否则返回 Visible
                        return firstValue && secondValue ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else
                    {
                        // 如果两个 bool 值都为 true，返回 Visible，否则返回 Collapsed
                        return firstValue && secondValue ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
            catch (Exception)
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// One-way only: nothing is pushed back to the sources.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return [];
        }
    }
}
