/*
 * Applies one arithmetic step to a numeric bound value and returns the result as a double; the
 * converter parameter is an operator character followed by a number.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

public class MathConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null || parameter == null) return value;

        // 尝试将value转换为double
        if (!double.TryParse(value.ToString(), out var number)) return value;

        // 获取操作数和操作符
        if (!double.TryParse(parameter.ToString()?.Substring(1), out var operand)) return value;

        var operatorStr = parameter.ToString()?.Substring(0, 1);

        // Example: value "100" with parameter "-20" gives 80; division by zero and unknown
        // operators return the parsed number as is.
        return operatorStr switch
        {
            "+" => number + operand,
            "-" => number - operand,
            "*" => number * operand,
            "/" => operand != 0 ? number / operand : number // 避免除零错误
                ,
            _ => number
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
