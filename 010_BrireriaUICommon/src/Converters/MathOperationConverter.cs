/*
 * Computes (first / second) * third from three bound numbers and returns the result as the left
 * side of a Thickness, with the other sides zero. A wrong value count, non-numeric input or a zero
 * divisor returns DependencyProperty.UnsetValue, which makes the binding fall back instead of
 * applying a margin.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters
{
    /// <summary>  
    /// 多值转换器，用于计算 (value1 / value2) * param  
    /// </summary>  
    public class MathOperationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // 检查输入值的数量  
            if (values == null || values.Length != 3)
            {
                return DependencyProperty.UnsetValue;
            }

            // 尝试解析数值  
            if (!TryParseNumeric(values[0], out double value1) ||
                !TryParseNumeric(values[1], out double value2) ||
                !TryParseNumeric(values[2], out double param))
            {
                return DependencyProperty.UnsetValue;
            }

            // 检查除零  
            if (value2 == 0)
            {
                return DependencyProperty.UnsetValue;
            }

            // 计算结果  
            double result = (value1 / value2) * param;

            // 转换为目标类型  
            return new Thickness(ConvertToTargetType(result, targetType),0,0,0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("不支持反向转换");
        }

        /// <summary>
        /// Boxed double, float and int are accepted directly, and strings are parsed with the
        /// invariant culture and any number style. Other types, such as long or decimal, fail here,
        /// which sends Convert to UnsetValue.
        /// </summary>
        private bool TryParseNumeric(object value, out double result)
        {
            result = 0;
            if (value == null)
            {
                return false;
            }

            // 处理各种数值类型  
            if (value is double d)
            {
                result = d;
                return true;
            }

            if (value is float f)
            {
                result = f;
                return true;
            }

            if (value is int i)
            {
                result = i;
                return true;
            }

            // 尝试解析字符串  
            if (value is string str && double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only an int target changes the value: it is rounded with Math.Round's default to-even
        /// rule, so 2.5 becomes 2. Every other target type passes the double through unchanged.
        /// </summary>
        private double ConvertToTargetType(double value, Type targetType)
        {
            // 根据目标类型进行转换  
            if (targetType == typeof(double))
            {
                return value;
            }

            if (targetType == typeof(float))
            {
                return (float)value;
            }

            if (targetType == typeof(int))
            {
                return (int)Math.Round(value);
            }

            return value;
        }
    }
}
