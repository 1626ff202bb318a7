/*
 * Sends device-control tracking events, one per device. The multi-device methods loop over
 * TerminalControlDeviceContext values and call Track for each, and the entry-click variants pass
 * success as true with an empty value and reason. Track drops any event whose serial number is
 * blank before passing a property-building delegate to TrackingPointManager.
 */
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;

namespace Brireria.Base.TrackingPoint.Helper;

/// <summary>
/// 设备管控埋点辅助类
/// </summary>
public static class TerminalControlTrackingHelper
{
    /// <summary>
    /// 设备管控操作埋点
    /// </summary>
    public static void Track(TerminalControlOperationType operationType, ControlPageName pageName, string terminalType, string sn, bool success, string value = "", string reason = "", string modelId = "")
    {
        // A device with a blank serial is skipped without error, so the other devices in a batch
        // are still tracked.
        if (string.IsNullOrWhiteSpace(sn))
        {
            return;
        }

        TrackingPointManager.Instance.TryTrackTerminalControl(
            operationType,
            () => TrackingPointBuilder.BuildTerminalControlProperties(operationType, pageName, terminalType, sn, success, value, reason, modelId));
    }

    /// <summary>
    /// 设备管控入口点击埋点
    /// </summary>
    public static void TrackEntryClick(TerminalControlOperationType operationType, ControlPageName pageName, string terminalType, string sn, string modelId = "")
    {
        Track(operationType, pageName, terminalType, sn, true, string.Empty, string.Empty, modelId);
    }

    /// <summary>
    /// 设备管控操作埋点（多设备）
    /// </summary>
    public static void TrackForEachDevice(TerminalControlOperationType operationType, ControlPageName pageName, IEnumerable<TerminalControlDeviceContext> devices, bool success, string value = "", string reason = "")
    {
        foreach (var device in devices)
        {
            Track(operationType, pageName, device.TerminalType, device.Sn, success, value, reason, device.ModelId);
        }
    }

    /// <summary>
    /// 设备管控入口点击埋点（多设备）
    /// </summary>
    public static void TrackEntryClickForEachDevice(TerminalControlOperationType operationType, ControlPageName pageName, IEnumerable<TerminalControlDeviceContext> devices)
    {
        // Unlike TrackEntryClick, value and reason here come from the defaults of
        // TrackForEachDevice, which are also empty.
        TrackForEachDevice(operationType, pageName, devices, true);
    }

}

/// <summary>
/// 设备管控埋点设备上下文
/// </summary>
public readonly struct TerminalControlDeviceContext
{
    public TerminalControlDeviceContext(string sn, string terminalType, string modelId)
    {
        // Nulls become empty strings, so Track's blank-serial check handles a missing serial. A
        // default-constructed struct skips this constructor and leaves all three properties null.
        Sn = sn ?? string.Empty;
        TerminalType = terminalType ?? string.Empty;
        ModelId = modelId ?? string.Empty;
    }

    public string Sn { get; }
    public string TerminalType { get; }
    public string ModelId { get; }
}
