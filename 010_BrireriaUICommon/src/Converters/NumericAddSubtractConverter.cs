/*
 * Offsets a bound number by the amount in the converter parameter. Convert adds it and ConvertBack
 * subtracts it, so a two-way binding displays the shifted value while storing the original. Both
 * directions share one parser for the incoming value and one function that casts the double result
 * to the requested type. Null input gives DependencyProperty.UnsetValue. A missing, blank or
 * non-numeric parameter, or a value that cannot be read as a number, returns the input unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

/// <summary>  
/// 通用数量增减转换器，支持多种数值类型  
/// </summary>  
public class NumericAddSubtractConverter : IValueConverter
{
    /// <summary>
    /// Example: a source value of 5 with parameter "1" displays 6 for an int target, and editing
    /// the display to 10 sends 9 back through ConvertBack.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // 检查输入值  
        if (value == null)
        {
            return DependencyProperty.UnsetValue;
        }

        if (parameter == null)
        {
            return value;
        }

        // 尝试将输入值转换为double  
        if (!TryParseNumeric(value, out var number))
        {
            return value;
        }

        // 获取参数字符串  
        var paramStr = parameter.ToString().Trim();

        // The parameter is parsed with the invariant culture, so its decimal separator is '.'
        // whatever the UI culture is.
        if (string.IsNullOrEmpty(paramStr))
        {
            return value;
        }

        // 尝试解析参数为数值  
        if (!double.TryParse(paramStr, NumberStyles.Any, CultureInfo.InvariantCulture, out var addValue))
        {
            return value;
        }

        // 执行加法运算  
        var result = number + addValue;

        // 根据目标类型转换结果  
        return ConvertToTargetType(result, targetType);
    }

    /// <summary>
    /// This mirrors Convert with subtraction. Here targetType is the source property's type, so the
    /// cast below matches the type of the stored value.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // 检查输入值  
        if (value == null)
        {
            return DependencyProperty.UnsetValue;
        }

        if (parameter == null)
        {
            return value;
        }

        // 尝试将输入值转换为double  
        if (!TryParseNumeric(value, out var number))
        {
            return value;
        }

        // 获取参数字符串  
        var paramStr = parameter.ToString().Trim();

        if (string.IsNullOrEmpty(paramStr))
        {
            return value;
        }

        // 尝试解析参数为数值  
        if (!double.TryParse(paramStr, NumberStyles.Any, CultureInfo.InvariantCulture, out var addValue))
        {
            return value;
        }

        // 执行减法运算  
        var result = number - addValue;

        // 根据目标类型转换结果  
        return ConvertToTargetType(result, targetType);
    }

    /// <summary>  
    /// 尝试将对象解析为double类型的数值  
    /// </summary>  
    private bool TryParseNumeric(object value, out double result)
    {
        result = 0;

        if (value == null)
        {
            return false;
        }

        // 处理常见数值类型  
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

        if (value is long l)
        {
            result = l;
            return true;
        }

        if (value is short s)
        {
            result = s;
            return true;
        }

        if (value is byte b)
        {
            result = b;
            return true;
        }

        if (value is decimal m)
        {
            result = (double)m;
            return true;
        }

        // 尝试从字符串解析  
        if (double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
        {
            return true;
        }

        return false;
    }

    /// <summary>  
    /// 将结果转换为目标类型  
    /// </summary>  
    private object ConvertToTargetType(double value, Type targetType)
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

        // Integral targets use Math.Round's default to-even rounding, so 2.5 becomes 2 and 3.5
        // becomes 4.
        if (targetType == typeof(int))
        {
            return (int)Math.Round(value);
        }

        if (targetType == typeof(long))
        {
            return (long)Math.Round(value);
        }

        if (targetType == typeof(short))
        {
            return (short)Math.Round(value);
        }

        // Byte targets are clamped to the range 0 to 255 after rounding: 300 gives 255 and -3
        // gives 0.
        if (targetType == typeof(byte))
        {
            var intValue = (int)Math.Round(value);
            if (intValue < 0)
            {
                return (byte)0;
            }

            if (intValue > 255)
            {
                return (byte)255;
            }

            return (byte)intValue;
        }

        // Decimal is the last type recognised; any other target, including nullable numerics and
        // string, falls through to the raw double.
        if (targetType == typeof(decimal))
        {
            return (decimal)value;
        }

        // 不支持的类型，返回原始double值  
        return value;
    }
}
