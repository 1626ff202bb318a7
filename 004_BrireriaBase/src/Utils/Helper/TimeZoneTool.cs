using Brireria.Base.Utils.Models;
using NodaTime;
using NodaTime.TimeZones;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brireria.Base.Utils.Helper;

/// <summary>
/// Time zone lists for the time settings and clock widgets, and daylight-saving checks for a zone
/// id, from the IANA time zone database (NodaTime TZDB).
/// </summary>
public static class TimeZoneTool
{
    /// <summary>
    /// Which terminal's zone list is wanted.
    /// </summary>
    public enum DeviceTimeZoneType
    {
        System,
        Lora
    }

    /// <summary>
    /// The platform name of a terminal as its type (case-insensitive); System when it names none.
    /// </summary>
    public static DeviceTimeZoneType GetDeviceTimeZoneType(string platform)
    {
        return Enum.TryParse(platform, true, out DeviceTimeZoneType type) && Enum.IsDefined(type) ? type : DeviceTimeZoneType.System;
    }

    /// <summary>
    /// The zones ordered by their current offset. With unified, the unified list that
    /// UnifiedTimeZoneHelper loaded is used when it holds any; otherwise every canonical TZDB zone.
    /// </summary>
    public static List<CustomeTimeZone> GetTimeZoneList(DeviceTimeZoneType type, bool unified = false)
    {
        if (unified && UnifiedTimeZoneHelper.TimeZones.Count > 0)
        {
            return UnifiedTimeZoneHelper.TimeZones.ToList();
        }
        var now = SystemClock.Instance.GetCurrentInstant();
        var year = now.InUtc().Year;
        return TzdbDateTimeZoneSource.Default.CanonicalIdMap.Values
            .Distinct()
            .Where(id => id.Contains('/') || id == "UTC")
            .Select(id =>
            {
                var zone = DateTimeZoneProviders.Tzdb[id];
                return new CustomeTimeZone
                {
                    TimeZoneID = id,
                    ENName = id,
                    SupportDaylightTime = zone.GetZoneIntervals(Instant.FromUtc(year, 1, 1, 0, 0), Instant.FromUtc(year + 1, 1, 1, 0, 0)).Any(i => i.Savings != Offset.Zero),
                    Offset = "GMT" + zone.GetUtcOffset(now).ToString("+HH:mm", null)
                };
            })
            .OrderBy(z => UnifiedTimeZoneHelper.GetTimeZoneOffsetSeconds(z.TimeZoneID))
            .ThenBy(z => z.TimeZoneID, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// Whether the zone is on daylight-saving time now; false for an unknown id.
    /// </summary>
    public static bool GetNowIsDst(string timeZoneId)
    {
        return IsDst(SystemClock.Instance.GetCurrentInstant(), timeZoneId);
    }

    /// <summary>
    /// Whether the wall-clock time, read in the zone, falls in daylight-saving time (a time skipped
    /// or repeated at a change is taken leniently).
    /// </summary>
    public static bool IsDaylightSavingTime(DateTime localTime, string timeZoneId)
    {
        var zone = timeZoneId == null ? null : DateTimeZoneProviders.Tzdb.GetZoneOrNull(timeZoneId);
        return zone != null && IsDst(LocalDateTime.FromDateTime(localTime).InZoneLeniently(zone).ToInstant(), timeZoneId);
    }

    /// <summary>
    /// Whether the instant given in Unix milliseconds falls in the zone's daylight-saving time.
    /// </summary>
    public static bool FromUnixTimeMilliseconds(long utcTimeMillis, string timeZoneId)
    {
        return IsDst(Instant.FromUnixTimeMilliseconds(utcTimeMillis), timeZoneId);
    }

    private static bool IsDst(Instant instant, string timeZoneId)
    {
        var zone = timeZoneId == null ? null : DateTimeZoneProviders.Tzdb.GetZoneOrNull(timeZoneId);
        return zone != null && zone.GetZoneInterval(instant).Savings != Offset.Zero;
    }
}
