/*
 * Builds the serialized settings of a count-up or countdown timer. The constructor picks a date
 * and time and turns them into a millisecond Unix timestamp with GetTargetDateTime. It then fills
 * two display patterns and the unit list from SetUnit, whose Name values match the $U tokens in
 * RegularNew. DateTime and TimeStr feed TargetDateTime only while the constructor runs; setting
 * them later does not update it.
 */
using Brireria.Base.Log;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.RealTimeMedia;
using Brireria.Core.Program.Models.JsonModel.RichText;
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Brireria.Base.Utils.Helper;

namespace Brireria.Core.Program.Models.JsonModel.TimerMedia;

public class TimerMedia
{
    /// <summary>
    /// Property initializers run before this body, so for countdowns DateTime and TimeStr already
    /// hold the current date and time when the target is computed. isJtProgram changes only the day
    /// word in Regular and the day unit.
    /// </summary>
    public TimerMedia(CountdownType countdownType, bool isJtProgram = false)
    {
        CountdownType = countdownType;
        if (countdownType == CountdownType.COUNT_UP)
        {
            // Count-up target: tomorrow's date at 00:00:00, which is the coming local midnight.
            DateTime = System.DateTime.Now.AddDays(1);
            TimeStr = "00:00:00";
        }
        TargetDateTime = GetTargetDateTime(DateTime, TimeStr);
        if (isJtProgram)
        {
            Regular = "$d&#160;日&#160;$H&#160;时&#160;$m&#160;分&#160;$s&#160;秒";
        }
        else
        {
            Regular = "$d&#160;天&#160;$H&#160;时&#160;$m&#160;分&#160;$s&#160;秒";
        }

        Units = SetUnit(isJtProgram);
        // The $Ud, $UH, $Um and $Us tokens here equal the Name values set in SetUnit, so keep both
        // sides in step when renaming either.
        RegularNew = "$d&#160;$Ud&#160;$H&#160;$UH&#160;$m&#160;$Um&#160;$s&#160;$Us";
    }

    [JsonProperty("solidText")]
    public FixedTextInfo FixedTextInfo { get; set; } = new();

    [JsonProperty("regularNew")]
    public string RegularNew { get; set; }

    [JsonProperty("units")]
    public List<TimerMediaUnit> Units { get; set; }

    /// <summary>
    /// 样式一：模式1排牌样式字符串
    /// </summary>
    [JsonProperty("regular")]
    public string Regular { get; set; }

    /// <summary>
    /// 目标时间
    /// </summary>
    [JsonProperty("targetDateTime")]
    public long TargetDateTime { get; set; }

    /// <summary>
    /// 倒计时类型
    /// </summary>
    [JsonProperty("countType")]
    public CountdownType CountdownType { get; set; }

    [JsonProperty("textAttributes")]
    public TextProperty TextInfo { get; set; } = new();

    public bool IsMultiLine { get; set; }

    public DateTime DateTime { get; set; } = System.DateTime.Now;

    public string TimeStr { get; set; } = System.DateTime.Now.ToString("HH:mm:ss");

    public static List<TimerMediaUnit> SetUnit(bool isJtProgram = false)
    {
        // Each unit's Singular and Zero use the same resource; only the day unit for isJtProgram
        // gets a separate Zero resource, below.
        List<TimerMediaUnit> timerMediaUnits = [
            new TimerMediaUnit()
            {
                Name = "$Ud",
                Plural = ResourceDictionaryManager.GetResource("UnitDays"),
                Singular = ResourceDictionaryManager.GetResource("UnitDay"),
                Zero = ResourceDictionaryManager.GetResource("UnitDay")
            },
            new TimerMediaUnit()
            {
                Name = "$UH",
                Plural = ResourceDictionaryManager.GetResource("UnitHours"),
                Singular = ResourceDictionaryManager.GetResource("UnitHour"),
                Zero = ResourceDictionaryManager.GetResource("UnitHour")
            },
            new TimerMediaUnit()
            {
                Name = "$Um",
                Plural = ResourceDictionaryManager.GetResource("UnitMins"),
                Singular = ResourceDictionaryManager.GetResource("UnitMin"),
                Zero = ResourceDictionaryManager.GetResource("UnitMin")
            },
            new TimerMediaUnit()
            {
                Name = "$Us",
                Plural = ResourceDictionaryManager.GetResource("UnitSecs"),
                Singular = ResourceDictionaryManager.GetResource("UnitSec"),
                Zero = ResourceDictionaryManager.GetResource("UnitSec")
            }
        ];
        if (isJtProgram)
        {
            // Index 0 is the day unit. It is replaced whole, keeping Name "$Ud", while its three
            // texts come from the Jt resource keys.
            timerMediaUnits[0] = new()
            {
                Name = "$Ud",
                Plural = ResourceDictionaryManager.GetResource("JtUnitDays"),
                Singular = ResourceDictionaryManager.GetResource("JtUnitDay"),
                Zero = ResourceDictionaryManager.GetResource("JtUnitDayZero")
            };
        }
        return timerMediaUnits;
    }

    /// <summary>
    /// 获取目标时间
    /// </summary>
    /// <param name="date"> 日期 </param>
    /// <param name="time"> 时间字符串，格式为 HH:mm:ss </param>
    /// <returns> 时间戳(毫秒) </returns>
    public static long GetTargetDateTime(DateTime date, string time)
    {
        // Only FormatException is caught, logged and turned into 0. A null time throws
        // ArgumentNullException out to the caller.
        try
        {
            // 将时间字符串转换为 DateTime 对象
            DateTime newDate = DateTime.ParseExact(time, "HH:mm:ss", CultureInfo.InvariantCulture);
            TimeSpan timeSpan = newDate.TimeOfDay;

            // 使用 Date 属性确保只保留日期部分（去除时间部分）
            newDate = date.Date;

            // 确保 DateTime 是 UTC 时间
            newDate = newDate.ToUniversalTime();

            // The parsed time of day is added to the date's midnight after conversion to UTC, then
            // the Unix epoch is subtracted. ToUniversalTime treats an unspecified kind as local.
            // Example at UTC+8: local midnight becomes 16:00 UTC the day before; adding 08:30:00
            // gives 00:30 UTC, which is 08:30 local.
            timeSpan = newDate.Add(timeSpan) - DateTime.UnixEpoch;

            return (long)timeSpan.TotalMilliseconds;
        }
        catch (FormatException e)
        {
            NLogHelper.LogError("时间格式无效，预期格式为HH:mm:ss", e);
            return 0;
        }
    }

    public string GetShowPic()
    {
        // Any type other than COUNT_UP, including values not named here, gets the countdown icon.
        if (CountdownType == CountdownType.COUNT_UP)
        {
            return @"pack://application:,,,/UI.Resource;component/Image/Common/Widget_Timer_CountUp.png";
        }
        else
        {
            return
                @"pack://application:,,,/UI.Resource;component/Image/Common/Widget_Timer_CountDown.png";
        }
    }
}

public class TimerMediaUnit
{
    /// <summary>
    /// The defaults are empty strings, so a unit created without texts serializes "" rather than
    /// null.
    /// </summary>
    [JsonProperty("zero")]
    public string Zero { get; set; } = "";

    [JsonProperty("name")]
    public string Name { get; set; } = "";

    [JsonProperty("singular")]
    public string Singular { get; set; } = "";

    [JsonProperty("plural")]
    public string Plural { get; set; } = "";
}
