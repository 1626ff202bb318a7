/*
 * Loads time zones from UnifiedTimeZoneInfo.json in the startup Config folder into the shared
 * TimeZones list, sorted by each zone's current UTC offset from the NodaTime tz database.
 */
using Config;
using Newtonsoft.Json;
using NodaTime;
using Brireria.Base.Log;
using Brireria.Base.Utils.Models;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Brireria.Base.Utils.Helper;

public static class UnifiedTimeZoneHelper
{
    public static List<CustomeTimeZone> TimeZones = [];

    public static async Task GetTimeZoneListAsync()
    {
        var filePath = CommonFolderHelper.GetStartupPath("UnifiedTimeZoneInfo.json", "Config");
        var json = await File.ReadAllTextAsync(filePath);
        var list = JsonConvert.DeserializeObject<List<CustomeTimeZone>>(json);
        if (list != null)
            TimeZones = list.OrderBy(x => GetTimeZoneOffsetSeconds(x.TimeZoneID)).ToList();
    }

    public static int GetTimeZoneOffsetSeconds(string timeZoneId)
    {
        var timeZone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(timeZoneId);
        if (timeZone is null)
        {
            NLogHelper.LogDebug($"获取时区失败:{timeZoneId}");
            // Unknown IDs count as offset zero, so they sort among the UTC zones.
            return 0;
        }

        var instant = SystemClock.Instance.GetCurrentInstant();
        // WallOffset includes any daylight saving in effect now, so the sort order can change
        // through the year.
        var offset = timeZone.GetZoneInterval(instant).WallOffset;
        return offset.Seconds;
    }
}
