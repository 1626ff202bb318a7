/*
 * Builds and reads timestamp strings of the form date T time Z zone, where the default zone suffix
 * is the last space-separated token of the current local DateTimeOffset's string form.
 * GetFullDateTime rebuilds a date-time from a day and a seconds-of-day count, and
 * GetCurrentIanaTimeZoneId maps the local Windows zone to an IANA id through NodaTime's TZDB
 * Windows mapping.
 */
using NodaTime;
using NodaTime.TimeZones;
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Brireria.Base.Utils.Helper;

/// <summary>
/// 时间日期操作类
/// </summary>
public static class DateTimeHelper
{
    /// <summary>
    /// 获取当天时间
    /// </summary>
    /// <param name="date">日期</param>
    /// <param name="time">时间</param>
    /// <param name="zone">时区</param>
    /// <returns></returns>
    public static string GetDateTime(string date, string time, string zone = null)
    {
        if (zone == null)
        {
            // The default DateTimeOffset string ends with the offset, so with offset +08:00 and
            // time 12:30:00 the result reads {date}T12:30:00Z+08:00.
            var current = DateTimeOffset.Now.ToString().Split(' ').ToList();
            zone = current[^1];
        }
        return $"{date}T{time}Z{zone}";
    }

    /// <summary>
    /// 获取当天时间
    /// </summary>
    /// <param name="dt">时间</param>
    /// <param name="zone">时区</param>
    /// <returns></returns>
    public static string GetDateTime(DateTime dt, string zone = null)
    {
        if (zone == null)
        {
            var current = DateTimeOffset.Now.ToString().Split(' ').ToList();
            zone = current[^1];
        }
        // Invariant culture keeps the digits and separators fixed whatever the machine's culture.
        return $"{dt.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)}Z{zone}";
    }

    /// <summary>
    /// 获取当天时间
    /// </summary>
    /// <param name="dt">时间</param>
    /// <param name="zone">时区</param>
    /// <returns></returns>
    public static string GetDate24Time(DateTime dt, string zone = null)
    {
        if (zone == null)
        {
            var current = DateTimeOffset.Now.ToString().Split(' ').ToList();
            zone = current[^1];
        }
        // Only dt's date part is used; the time of day is always the literal 24:00:00.
        return $"{dt.ToString("yyyy-MM-ddT24:00:00")}Z{zone}";
    }

    /// <summary>
    /// 字符串转时间
    /// </summary>
    /// <param name="dateTimeStr"> 带Z开头字符串时间 </param>
    /// <returns></returns>
    public static DateTime GetTimeFromString(string dateTimeStr)
    {
        // Cuts at the last Z, so the zone suffix is dropped and the remaining text is parsed with
        // the current culture; a string with no Z gives index -1 and Substring throws.
        return DateTime.Parse(dateTimeStr.Substring(0, dateTimeStr.LastIndexOf('Z')));
    }

    /// <summary>
    /// 生成日期对象
    /// </summary>
    /// <param name="dateTime">当前日期</param>
    /// <param name="TotalSecondsOfDay">当天0点至此刻总秒数</param>
    /// <returns></returns>
    public static DateTime GetFullDateTime(DateTime dateTime, long TotalSecondsOfDay)
    {
        // Accepts 0 to 86399 seconds (up to 23:59:59); e.g. 3661 gives the date at 01:01:01, while
        // 86400 or a negative value returns dateTime with its own time unchanged.
        TimeSpan timeSpan = new TimeSpan(23, 59, 59);
        if (TotalSecondsOfDay < 0 || TotalSecondsOfDay > timeSpan.TotalSeconds)
        {
            return dateTime;
        }
        return dateTime.Date + TimeSpan.FromSeconds(TotalSecondsOfDay);
    }

    /// <summary>
    /// 获取当前IANA时区ID
    /// </summary>
    /// <returns></returns>
    public static string GetCurrentIanaTimeZoneId()
    {
        // 获取当前系统时区
        var currentTimeZone = TimeZoneInfo.Local;

        string currentTimeZoneId = currentTimeZone.Id;
        // On non-Windows systems TimeZoneInfo ids are already IANA ids, so they are returned as
        // they are.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return currentTimeZoneId;
        }

        // PrimaryMapping maps a Windows zone id to its primary IANA id.
        if (TzdbDateTimeZoneSource.Default.WindowsMapping.PrimaryMapping.TryGetValue(currentTimeZoneId, out var Nodaid))
        {
            return Nodaid;
        }

        return "Etc/UTC"; // 如果没有找到对应的IANA时区ID，默认返回UTC+0
    }
}
