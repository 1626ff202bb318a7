/*
 * JSON shapes for brightness plans, bound to the terminal's field names by JsonProperty, so C#
 * properties can be renamed without changing the wire format. BrightSolution carries either the
 * older condition list or the newer segment config. AutoBrightSolution and TimesBrightSolution are
 * the separate plans for the auto and timed modes. After reading, list properties with no
 * initializer stay null when their field is absent, while the three that start as empty lists stay
 * empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace brireria.Core.Device.Control.Brightness.Model;

/// <summary>
/// 条件类型：自动（光感）或定时
/// </summary>
public enum ConditionType
{
    TYPE_AUTO,
    TYPE_TIMING,
    /// <summary>
    /// These aliases reuse the values of the two members above (0 and 1), so either name reads to
    /// the same value.
    /// </summary>
    Automatic = TYPE_AUTO,
    Period = TYPE_TIMING
}

/// <summary>
/// 亮度调节策略（旧格式：条件列表；新格式：分段配置）
/// </summary>
public class BrightSolution
{
    [JsonProperty("conditions")]
    public List<Condition> Conditions { get; set; } = new List<Condition>();

    [JsonProperty("segmentConfig")]
    public SegmentConfig SegmentConfig { get; set; }
}

/// <summary>
/// 策略条件
/// </summary>
public class Condition
{
    /// <summary>
    /// StringEnumConverter writes type as a member name rather than a number.
    /// </summary>
    [JsonProperty("type")]
    [JsonConverter(typeof(StringEnumConverter))]
    public ConditionType ConditionType { get; set; }

    [JsonProperty("cron")]
    public List<string> Cron { get; set; }

    [JsonProperty("args")]
    public List<float> Args { get; set; }

    [JsonProperty("opticalFailureInfo")]
    public OpticalFailureInfo OpticalFailureInfo { get; set; }

    [JsonProperty("startTime")]
    public string StartTime { get; set; }

    [JsonProperty("endTime")]
    public string EndTime { get; set; }

    [JsonProperty("segments")]
    public List<Segment> Segments { get; set; }

    [JsonProperty("enable")]
    public bool IsConditionEnable { get; set; }
}

/// <summary>
/// 分段配置
/// </summary>
public class SegmentConfig
{
    [JsonProperty("opticalFailureInfo")]
    public OpticalFailureInfo OpticalFailureInfo { get; set; }

    [JsonProperty("segments")]
    public List<Segment> Segments { get; set; }

    [JsonProperty("args")]
    public List<float> Args { get; set; }
}

/// <summary>
/// 环境亮度与屏体亮度的对应段
/// </summary>
public class Segment
{
    [JsonProperty("environmentBrightness")]
    public float EnvironmentBrightness { get; set; }

    [JsonProperty("screenBrightness")]
    public float ScreenBrightness { get; set; }
}

/// <summary>
/// 光感失效时使用的亮度
/// </summary>
public class OpticalFailureInfo
{
    [JsonProperty("enable")]
    public bool Enable { get; set; }

    [JsonProperty("screenBrightness")]
    public float ScreenBrightness { get; set; }
}

/// <summary>
/// 自动亮度方案
/// </summary>
public class AutoBrightSolution
{
    /// <summary>
    /// Serialized as "segments", the same field name that Condition and SegmentConfig use, even
    /// though the C# property is called SegmentList.
    /// </summary>
    [JsonProperty("segments")]
    public List<Segment> SegmentList { get; set; } = new List<Segment>();

    [JsonProperty("opticalFailureInfo")]
    public OpticalFailureInfo OpticalFailureInfo { get; set; }

    [JsonProperty("startTime")]
    public string StartTime { get; set; }

    [JsonProperty("endTime")]
    public string EndTime { get; set; }
}

/// <summary>
/// 定时亮度方案
/// </summary>
public class TimesBrightSolution
{
    [JsonProperty("conditions")]
    public List<TimeCondition> Conditions { get; set; } = new List<TimeCondition>();
}

/// <summary>
/// 定时亮度条件
/// </summary>
public class TimeCondition
{
    /// <summary>
    /// Cron is a list, so one condition can hold several schedule strings; it stays null when the
    /// field is absent.
    /// </summary>
    [JsonProperty("cron")]
    public List<string> Cron { get; set; }

    [JsonProperty("startTime")]
    public string StartTime { get; set; }

    [JsonProperty("endTime")]
    public string EndTime { get; set; }

    [JsonProperty("screenBrightness")]
    public float ScreenBrightness { get; set; }

    [JsonProperty("args")]
    public List<float> Args { get; set; }

    [JsonProperty("enable")]
    public bool Enable { get; set; }
}
