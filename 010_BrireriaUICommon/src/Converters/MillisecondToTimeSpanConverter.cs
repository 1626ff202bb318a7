/*
 * Converts millisecond counts to TimeSpan for binding and converts a TimeSpan back to the source's
 * numeric type.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

/// <summary>
/// 毫秒到TimeSpan的转换器  
/// </summary>
public class MillisecondToTimeSpanConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only boxed int, double, long and TimeSpan are recognised; null, strings and other
        // numeric types all become TimeSpan.Zero.
        switch (value)
        {
            // 处理int、double、long等数值类型  
            case int intValue:
                return TimeSpan.FromMilliseconds(intValue);
            case double doubleValue:
                return TimeSpan.FromMilliseconds(doubleValue);
            case long longValue:
                return TimeSpan.FromMilliseconds(longValue);
            case TimeSpan timeSpanValue:
                return timeSpanValue;
            default:
                return TimeSpan.Zero;
        }
    }

    /// <summary>
    /// The int and long casts drop fractional milliseconds, so a TimeSpan of 1500.7 ms goes back as
    /// 1500. Any other target type, or a value that is not a TimeSpan, yields a boxed int 0.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if(value is TimeSpan timeSpan)
        {
            if (targetType == typeof(int)) return (int)timeSpan.TotalMilliseconds;
            if (targetType == typeof(double)) return timeSpan.TotalMilliseconds;
            if (targetType == typeof(long)) return (long)timeSpan.TotalMilliseconds;
        }
        return 0;
    }
}
