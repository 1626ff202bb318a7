/*
 * Renders a long count of seconds as text built from day, hour, minute and second amounts, with
 * unit labels read from resources. Zero shows as "--", and values of any other type, a boxed int
 * included, are returned unchanged.
 */
using Brireria.Base.Utils.Helper;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

public class SecondsToTimeWithLanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is long intValue)
        {
            if (intValue == 0)
            {
                return "--";
            }
            // 将设备秒数转换为时间格式
            TimeSpan time = TimeSpan.FromSeconds(intValue);
            var formattedTime = "";
            // Days appear only when nonzero, but hours, minutes and seconds are always written and
            // are not padded. For example, 90061 gives 1 day, 1 hour, 1 minute, 1 second.
            if (time.Days > 0)
            {
                formattedTime += $"{time.Days}{ResourceDictionaryManager.GetResource("UnitDay", "天")}";
            }
            formattedTime += $"{time.Hours}{ResourceDictionaryManager.GetResource("UnitHour", "时")}{time.Minutes}{ResourceDictionaryManager.GetResource("UnitMin", "分钟")}{time.Seconds}{ResourceDictionaryManager.GetResource("UnitSec", "秒")}";
            return formattedTime;
        }
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
