/*
 * Works out a page's total play time from four bound values: duration, play count, play rule and
 * total duration, all in milliseconds. The result is formatted as HH:mm:ss through a shared
 * MilliSecondsToFullTimeConverter, and fewer than four values give "00:00:00".
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Brireria.Core.Program;

namespace Brireria.UI.Common.Converters;

public class PageTotalDurationConverter : IMultiValueConverter
{
    /// <summary>
    /// One instance is reused across calls; its Convert keeps no state between calls.
    /// </summary>
    private static readonly MilliSecondsToFullTimeConverter _timeFormatter = new();

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values == null || values.Length < 4)
        {
            return "00:00:00";
        }

        // 1. 提取基础值（确保类型安全）  
        long durationMs = 0;
        long totalMs = 0;
        long playNum = 1; // 默认播放1次  

        if (values[0] is not null && long.TryParse(values[0].ToString(), out var d))
        {
            durationMs = d;
        }

        if (values[3] is not null && long.TryParse(values[3].ToString(), out var t))
        {
            totalMs = t;
        }

        // A missing, unparseable, zero or negative play count keeps the default of 1.
        if (values[1] is not null && long.TryParse(values[1].ToString(), out var p) && p > 0)
        {
            playNum = p;
        }

        // 2. 根据播放规则计算总时长  
        var isTimeRule = Utils.IsTimesRule(values[2]?.ToString());

        // Example: under a times rule, duration 30,000, total 0 and count 3 give 90,000 ms, shown
        // as "00:01:30". Under any other rule, only the duration is shown.
        var baseDuration = isTimeRule
            ? (totalMs > 0 ? totalMs : durationMs) * playNum // 按播放次数控制（优先totalMs）  
            : durationMs; // 按播放时长控制  

        // 3. 使用时间格式化转换器  
        return _timeFormatter.Convert(baseDuration, targetType, parameter, culture);
    }

    public object[] ConvertBack(object? value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
