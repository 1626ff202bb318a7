/*
 * JSON models for the input-source API, each property mapped to a camelCase key through
 * JsonProperty. AllVideoSourceInfo holds VideoSourceInfo entries, and each may carry supported
 * Resolutions, HdmiInfo limits and EdidInfo. VideoSourceConfigData and VideoConditions both carry
 * Condition schedules. List properties start as empty lists, so a missing key leaves an empty
 * list. Arrays and nested objects stay null when absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace brireria.Core.Device.Control.VideoSource.Model;

/// <summary>
/// 输入源调节模式（V2）：0 手动，1 定时
/// </summary>
public class VideoMode
{
    /// <summary>
    /// A plain int rather than an enum, so values other than 0 and 1 pass through unchanged.
    /// </summary>
    [JsonProperty("videoModeType")]
    public int VideoModeType { get; set; }
}

/// <summary>
/// 终端的全部输入源与当前输入源编号（V2）
/// </summary>
public class AllVideoSourceInfo
{
    [JsonProperty("currentSource")]
    public int CurrentSource { get; set; }

    /// <summary>
    /// Initialized, so a reply without videoSourceList still gives an empty list to iterate.
    /// </summary>
    [JsonProperty("videoSourceList")]
    public List<VideoSourceInfo> VideoSourceList { get; set; } = new List<VideoSourceInfo>();
}

/// <summary>
/// 一个输入源：编号、父源、连接状态、当前分辨率与帧率、支持的分辨率、缩放范围与 EDID
/// </summary>
public class VideoSourceInfo
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("linkStatus")]
    public bool LinkStatus { get; set; }

    [JsonProperty("width")]
    public int Width { get; set; }

    [JsonProperty("height")]
    public int Height { get; set; }

    [JsonProperty("rate")]
    public double Rate { get; set; }

    [JsonProperty("parentId")]
    public int ParentId { get; set; }

    [JsonProperty("sourceNum")]
    public int SourceNum { get; set; }

    [JsonProperty("sourceDepth")]
    public int SourceDepth { get; set; }

    [JsonProperty("hdrMode")]
    public int HDRMode { get; set; }

    [JsonProperty("colorSpace")]
    public int ColorSpace { get; set; }

    [JsonProperty("supportCustomResolution")]
    public bool SupportCustomResolution { get; set; }

    [JsonProperty("isInternalSource")]
    public bool IsInternalSource { get; set; }

    [JsonProperty("supportResolutions")]
    public List<Resolutions> SupportResolutions { get; set; } = new List<Resolutions>();

    /// <summary>
    /// An array with no initializer, so it is null when the key is absent; check it before use.
    /// </summary>
    [JsonProperty("sourceFPS")]
    public double[] SourceFPS { get; set; }

    [JsonProperty("hdmiInfo")]
    public HdmiInfo HdmiInfo { get; set; }

    [JsonProperty("edidInfo")]
    public EdidInfo EdidInfo { get; set; }

    /// <summary>
    /// 设置用的宽度：有 EDID 时取 EDID，否则取当前宽度
    /// </summary>
    public int GetSettingWidth() => EdidInfo != null && EdidInfo.Width > 0 ? EdidInfo.Width : Width;

    /// <summary>
    /// Height follows the same rule as width, and a null EdidInfo also gives the current value. For
    /// example, EDID height 0 with current 1080 gives 1080, and EDID height 2160 gives 2160.
    /// </summary>
    public int GetSettingHeight() => EdidInfo != null && EdidInfo.Height > 0 ? EdidInfo.Height : Height;

    /// <summary>
    /// The float EDID rate wins when above 0. It is widened to double, so 59.94 comes back as a
    /// double that may not compare equal to a literal 59.94.
    /// </summary>
    public double GetSettingRate() => EdidInfo != null && EdidInfo.Rate > 0 ? EdidInfo.Rate : Rate;
}

/// <summary>
/// 支持的一种分辨率及其帧率
/// </summary>
public class Resolutions
{
    [JsonProperty("width")]
    public int Width { get; set; }

    [JsonProperty("height")]
    public int Height { get; set; }

    /// <summary>
    /// Fps per resolution is an int array, while SourceFPS is double, so fractional rates cannot be
    /// listed here.
    /// </summary>
    [JsonProperty("fps")]
    public int[] Fps { get; set; }
}

/// <summary>
/// HDMI 源的缩放与带宽限制
/// </summary>
public class HdmiInfo
{
    /// <summary>
    /// Scale bounds are nullable, so an absent key can be told apart from 0; the plain size limits
    /// below default to 0 instead.
    /// </summary>
    [JsonProperty("minScaleWidth")]
    public int? MinScaleWidth { get; set; }

    [JsonProperty("maxScaleWidth")]
    public int? MaxScaleWidth { get; set; }

    [JsonProperty("minScaleHeight")]
    public int? MinScaleHeight { get; set; }

    [JsonProperty("maxScaleHeight")]
    public int? MaxScaleHeight { get; set; }

    [JsonProperty("minWidth")]
    public int MinWidth { get; set; }

    [JsonProperty("maxWidth")]
    public int MaxWidth { get; set; }

    [JsonProperty("minHeight")]
    public int MinHeight { get; set; }

    [JsonProperty("maxHeight")]
    public int MaxHeight { get; set; }

    [JsonProperty("maxBandWidth")]
    public int MaxBandWidth { get; set; }

    [JsonProperty("pixelUpperLimit")]
    public int PixelUpperLimit { get; set; }

    [JsonProperty("algorithmType")]
    public string AlgorithmType { get; set; }
}

/// <summary>
/// 输入源配置（V1）：当前源、调节模式、缩放与偏移、定时条件
/// </summary>
public class VideoSourceConfigData
{
    [JsonProperty("type")]
    public int Type { get; set; }

    [JsonProperty("source")]
    public int Source { get; set; }

    [JsonProperty("adjustMode")]
    public int AdjustMode { get; set; }

    [JsonProperty("videoSource")]
    public int VideoSource { get; set; }

    [JsonProperty("isScale")]
    public bool IsScale { get; set; }

    [JsonProperty("offsetX")]
    public int OffsetX { get; set; }

    [JsonProperty("offsetY")]
    public int OffsetY { get; set; }

    [JsonProperty("conditions")]
    public List<Condition> Conditions { get; set; } = new List<Condition>();
}

/// <summary>
/// 输入源定时条件：时间段内切到指定源
/// </summary>
public class Condition
{
    /// <summary>
    /// Cron has no initializer and stays null when absent, unlike the conditions lists that hold
    /// it.
    /// </summary>
    [JsonProperty("cron")]
    public List<string> Cron { get; set; }

    [JsonProperty("enable")]
    public bool Enable { get; set; }

    /// <summary>
    /// Times are strings and are sent as given; no format is checked here.
    /// </summary>
    [JsonProperty("startTime")]
    public string StartTime { get; set; }

    [JsonProperty("endTime")]
    public string EndTime { get; set; }

    [JsonProperty("source")]
    public int Source { get; set; }
}

/// <summary>
/// 输入源定时方案（V2）
/// </summary>
public class VideoConditions
{
    [JsonProperty("adjustMode")]
    public int AdjustMode { get; set; }

    /// <summary>
    /// The property name is lower-case, but the JSON key is set explicitly, so serialization is
    /// unaffected.
    /// </summary>
    [JsonProperty("conditions")]
    public List<Condition> conditions { get; set; } = new List<Condition>();
}

/// <summary>
/// 内源分辨率设置，如 "1920x1080p-60"
/// </summary>
public class ResulutionData
{
    /// <summary>
    /// The only constructor takes the string, so Newtonsoft deserialization binds the value through
    /// the resolution parameter name.
    /// </summary>
    public ResulutionData(string resolution)
    {
        Resolution = resolution;
    }

    [JsonProperty("resolution")]
    public string Resolution { get; set; }
}

/// <summary>
/// 自定义分辨率
/// </summary>
public class RecCustomResolution
{
    [JsonProperty("width")]
    public int Width { get; set; }

    [JsonProperty("height")]
    public int Height { get; set; }

    /// <summary>
    /// Rate is an int here while EdidInfo.Rate is a float, so a custom resolution cannot ask for a
    /// fractional rate.
    /// </summary>
    [JsonProperty("rate")]
    public int Rate { get; set; }

    [JsonProperty("immediatelySetUp")]
    public bool ImmediatelySetUp { get; set; }
}

/// <summary>
/// HDMI 输入的 EDID 配置
/// </summary>
public class EDIDConfig
{
    [JsonProperty("edidWidth")]
    public int EDIDWidth { get; set; }

    [JsonProperty("edidHeight")]
    public int EDIDHeight { get; set; }

    [JsonProperty("fieldRate")]
    public int FieldRate { get; set; }

    /// <summary>
    /// 设置所针对的输入源编号
    /// </summary>
    [JsonProperty("sourceIndex")]
    public int sourceIndex { get; set; }
}
