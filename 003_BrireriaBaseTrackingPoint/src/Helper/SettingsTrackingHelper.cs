/*
 * Sends settings-page tracking events: Track passes TrackingPointManager a delegate that calls
 * BuildProperties, and TrackResult turns a success flag and an optional note into the value string
 * before calling Track.
 */
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;

namespace Brireria.Base.TrackingPoint.Helper;

/// <summary>
/// 设置相关页面埋点辅助类
/// </summary>
public static class SettingsTrackingHelper
{
    /// <summary>
    /// 设置操作埋点
    /// </summary>
    public static void Track(SettingsOperationType operationType, string value = "")
    {
        TrackingPointManager.Instance.TryTrackSettings(
            operationType,
            () => BuildProperties(operationType, value));
    }

    /// <summary>
    /// 设置操作埋点（成功/失败 + 额外说明）
    /// </summary>
    public static void TrackResult(SettingsOperationType operationType, bool isSuccess, string extraValue = "")
    {
        // For example, isSuccess false with extraValue "timeout" yields "失败,timeout"; a blank
        // extraValue leaves just the status word.
        var value = isSuccess ? "成功" : "失败";
        if (!string.IsNullOrWhiteSpace(extraValue))
        {
            value += "," + extraValue;
        }

        Track(operationType, value);
    }

    public static SettingsProperties BuildProperties(SettingsOperationType operationType, string value = "")
    {
        // A null value becomes an empty string, so the property is never null.
        return new SettingsProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(operationType),
            Value = value ?? string.Empty
        };
    }
}
