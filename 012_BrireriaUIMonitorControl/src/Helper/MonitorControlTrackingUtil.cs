/*
 * Reports device-control tracking events for monitor pages. It turns DeviceModel instances into
 * TerminalControlDeviceContext values and passes them, with an operation type and a page name, to
 * TerminalControlTrackingHelper. Entry-click methods cover navigation into pages, single devices
 * and device lists, while result methods report an operation's success flag with an optional JSON
 * value and reason. Most result methods go through TrackOperationResult, which drops null devices
 * and those with a blank Sn; TrackBrightness and TrackVolume call the helper directly and skip
 * only null devices. No state is kept beyond a static lookup table.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using brireria.Core.Device.Control.ScreenStatus.Model;
using brireria.Core.Device.Model.Device;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.UI.MonitorControl.ViewModel.Group;

namespace Brireria.UI.MonitorControl.Helper;

/// <summary>
///  MonitorControl 设备控制埋点
/// 
///  终端类型取值：
/// - <see cref="brireria.Core.Device.Model.Device.DeviceType.VirtualDevice"/> → <see cref="TerminalType.VirtualPlayer"/>
/// - 其余设备类型 → <see cref="TerminalType.Tplayer"/>
/// </summary>
public static class MonitorControlTrackingUtil
{
    /// <summary>
    ///  设备日志 Tab 的索引（0-告警日志 / 1-操作日志）。
    /// </summary>
    public const int DeviceLogAlarmTabIndex = 0;
    /// <summary>
    /// Tab order the log export relies on: ResolveExportDeviceLogOperationType maps only index 0 to
    /// alarm logs, and every other index, not just 1, maps to the runtime-record export.
    /// </summary>
    public const int DeviceLogOperationTabIndex = 1;

    #region 枚举与上下文

    /// <summary>
    ///  将 brireria.Core.Device.Model.Device.DeviceModel 转换为埋点上下文。
    ///
    /// - sn → <see cref="brireria.Core.Device.Model.Device.DeviceModel.Sn"/>
    /// - terminalType → 按设备类型经 <see cref="OperationTypeConverter.ToTerminalTypeString"/> 转换
    /// - modelId → <see cref="brireria.Core.Device.Model.Device.DeviceModel.ModelId"/>
    /// </summary>
    public static TerminalControlDeviceContext ToContext(brireria.Core.Device.Model.Device.DeviceModel? device)
    {
        if (device == null)
        {
            // A null device yields a context of three empty strings rather than null, so callers
            // can read its fields without checks.
            return new TerminalControlDeviceContext(string.Empty, string.Empty, string.Empty);
        }

        // VirtualDevice → VirtualPlayer；其余 → Tplayer
        var terminalType = device.DeviceType == brireria.Core.Device.Model.Device.DeviceType.VirtualDevice
            ? OperationTypeConverter.ToTerminalTypeString(TerminalType.VirtualPlayer)
            : OperationTypeConverter.ToTerminalTypeString(TerminalType.Tplayer);

        // A missing Sn becomes "", and ModelId is passed in its ToString form.
        return new TerminalControlDeviceContext(device.Sn ?? string.Empty, terminalType, device.ModelId.ToString());
    }

    /// <summary>
    ///  将设备列表转换为埋点上下文（跳过空设备与 Sn 为空的设备）
    /// </summary>
    public static IEnumerable<TerminalControlDeviceContext> ToContexts(IEnumerable<brireria.Core.Device.Model.Device.DeviceModel>? devices)
    {
        // This is a lazy iterator: devices is enumerated only when the helper consumes the result.
        // Devices with a null or whitespace Sn are dropped, so the helper never receives an
        // empty-Sn context from here.
        if (devices == null) yield break;
        foreach (var d in devices)
        {
            if (d != null && !string.IsNullOrWhiteSpace(d.Sn))
            {
                yield return ToContext(d);
            }
        }
    }

    #endregion

    #region 组监控导航类埋点

    /// <summary>
    ///  组监控导航视图与埋点操作类型的映射
    /// </summary>
    private static readonly Dictionary<GroupMonitorHomeSettingDetailsViewType, TerminalControlOperationType> GroupNavigationMap = new()
    {
        { GroupMonitorHomeSettingDetailsViewType.GroupScreenState, TerminalControlOperationType.ClickIntoTerminalPage },
        { GroupMonitorHomeSettingDetailsViewType.GroupPictureAndSound, TerminalControlOperationType.ClickIntoTerminalPage },
        { GroupMonitorHomeSettingDetailsViewType.GroupPowerControl, TerminalControlOperationType.ClickPowerManagement },
        { GroupMonitorHomeSettingDetailsViewType.GroupClearStore, TerminalControlOperationType.ClickClearStorage },
        { GroupMonitorHomeSettingDetailsViewType.GroupDeviceOperationLog, TerminalControlOperationType.ClickRuntimeRecord },
    };

    /// <summary>
    ///  根据导航视图与设备列表上报各组监控导航埋点
    /// </summary>
    public static void TrackGroupNavigationClick(GroupMonitorHomeSettingDetailsViewType viewType, IEnumerable<brireria.Core.Device.Model.Device.DeviceModel>? devices)
    {
        // View types that are not in GroupNavigationMap report nothing.
        if (!GroupNavigationMap.TryGetValue(viewType, out var opType))
        {
            return;
        }

        // Each device that passes the ToContexts filter gets its own entry-click event on the
        // GroupControl page.
        TerminalControlTrackingHelper.TrackEntryClickForEachDevice(opType, ControlPageName.GroupControl, ToContexts(devices));
    }

    /// <summary>
    /// 按枚举值上报组监控入口，用于非导航场景（如分组设置）
    /// </summary>
    public static void TrackGroupEntryClick(TerminalControlOperationType operationType, IEnumerable<brireria.Core.Device.Model.Device.DeviceModel>? devices)
    {
        // Unlike TrackGroupNavigationClick, the operation type is used as given, with no map
        // lookup.
        TerminalControlTrackingHelper.TrackEntryClickForEachDevice(operationType, ControlPageName.GroupControl, ToContexts(devices));
    }
    #endregion

    #region 通用执行结果埋点附加值

    /// <summary>
    /// Reports even when Sn is blank, because only a null device is skipped here. The value is JSON
    /// such as {"value":50} for a brightness of 50.
    /// </summary>
    public static void TrackBrightness(ControlPageName pageName, brireria.Core.Device.Model.Device.DeviceModel? device, int brightness, bool success, string reason = "")
    {
        if (device == null) return;
        var ctx = ToContext(device);
        var value = JsonConvert.SerializeObject(new { value = brightness });
        TerminalControlTrackingHelper.Track(TerminalControlOperationType.Brightness, pageName, ctx.TerminalType, ctx.Sn, success,value, reason, ctx.ModelId);
    }

    /// <summary>
    /// Follows the same rules as TrackBrightness, with the volume level in the value JSON.
    /// </summary>
    public static void TrackVolume(ControlPageName pageName, brireria.Core.Device.Model.Device.DeviceModel? device, int volume, bool success, string reason = "")
    {
        if (device == null) return;
        var ctx = ToContext(device);
        var value = JsonConvert.SerializeObject(new { value = volume });
        TerminalControlTrackingHelper.Track(TerminalControlOperationType.Volume, pageName, ctx.TerminalType, ctx.Sn, success,value, reason, ctx.ModelId);
    }

    public static void TrackReboot(ControlPageName pageName, brireria.Core.Device.Model.Device.DeviceModel? device, bool success, string reason = "")
    {
        // No value is attached to reboot events.
        TrackOperationResult(TerminalControlOperationType.Reboot, pageName, device, success, string.Empty, reason);
    }

    public static void TrackColorTemperature(ControlPageName pageName, brireria.Core.Device.Model.Device.DeviceModel? device, int colorTemperatureKelvin, bool success, string reason = "")
    {
        // The value is serialized before TrackOperationResult checks the device; 6500 K gives
        // {"value":6500}.
        var value = JsonConvert.SerializeObject(new { value = colorTemperatureKelvin });
        TrackOperationResult(TerminalControlOperationType.ColorTemperature, pageName, device, success, value, reason);
    }

    public static void TrackScreenStatus(ControlPageName pageName, brireria.Core.Device.Model.Device.DeviceModel? device,ScreenStatus screenStatus , bool success, string reason = "")
    {
        // The status is sent as the string returned by OperationTypeConverter.ToChineseString,
        // wrapped as {"value":...}.
        var value = JsonConvert.SerializeObject(new { value = OperationTypeConverter.ToChineseString(screenStatus)});
        TrackOperationResult(TerminalControlOperationType.ScreenStatus, pageName, device, success, value, reason);
    }

    public static void TrackScreenStatus(ControlPageName pageName, brireria.Core.Device.Model.Device.DeviceModel? device, ScreenStatusData statusData, bool success, string reason = "")
    {
        // Maps the raw status text to On or Off first, then reports through the enum overload.
        var screenStatus=ParseScreenStatus(statusData);
        TrackScreenStatus(pageName, device, screenStatus, success, reason);

    }

    public  static ScreenStatus  ParseScreenStatus(ScreenStatusData data)
    {
        // Any status other than "OPEN" in any letter case, including null or empty, is reported as
        // Off.
        if (!string.Equals(data.Status, "OPEN", System.StringComparison.OrdinalIgnoreCase)) 
            return ScreenStatus.Off;

        return ScreenStatus.On;
    }

    public static void TrackProgramOnDemand(ControlPageName pageName, brireria.Core.Device.Model.Device.DeviceModel? device, string programIdentifier, bool success, string reason = "")
    {
        // Uses the JSON key "pid" instead of "value" for the program identifier.
        var value = JsonConvert.SerializeObject(new { pid = programIdentifier });
        TrackOperationResult(TerminalControlOperationType.ProgramOnDemand, pageName, device, success, value, reason);
    }


    public static void TrackDeviceAction(TerminalControlOperationType operationType, brireria.Core.Device.Model.Device.DeviceModel? device, bool success, string value = "", string reason = "")
    {
        // Always reports on the DeviceControl page.
        TrackOperationResult(operationType, ControlPageName.DeviceControl, device, success, value, reason);
    }

    public static void TrackDeviceEntryClick(
        TerminalControlOperationType operationType,
        brireria.Core.Device.Model.Device.DeviceModel? device)
    {
        // Devices with a blank Sn send no entry click.
        if (device == null || string.IsNullOrWhiteSpace(device.Sn))
            return;

        var ctx = ToContext(device);
        // Sends an entry click with no success flag, value or reason.
        TerminalControlTrackingHelper.TrackEntryClick(
            operationType,
            ControlPageName.DeviceControl,
            terminalType: ctx.TerminalType,
            sn: ctx.Sn,
            modelId: ctx.ModelId);
    }

    /// <summary>
    /// 设备操作执行结果埋点（设备为空或 Sn 为空时不上报）。
    /// </summary>
    public static void TrackOperationResult(TerminalControlOperationType operationType, ControlPageName pageName, brireria.Core.Device.Model.Device.DeviceModel? device, bool success, string value = "", string reason = "")
    {
        if (device == null || string.IsNullOrWhiteSpace(device.Sn))
            return;

        var ctx = ToContext(device);
        // The context supplies Sn, terminal type and model id, and the helper receives them
        // together with the caller's success flag, value and reason.
        TerminalControlTrackingHelper.Track(operationType, pageName,terminalType: ctx.TerminalType, sn: ctx.Sn, success: success, value, reason, modelId: ctx.ModelId);
    }

    public static TerminalControlOperationType ResolveExportDeviceLogOperationType(int selectedTabIndex)
    {
        // Any index other than DeviceLogAlarmTabIndex, including out-of-range ones, resolves to
        // ExportRuntimeRecord.
        return selectedTabIndex == DeviceLogAlarmTabIndex
            ? TerminalControlOperationType.ExportAlarmLog
            : TerminalControlOperationType.ExportRuntimeRecord;
    }

    public static void TrackExportDeviceLogResult(int selectedTabIndexAtExport, brireria.Core.Device.Model.Device.DeviceModel? device, bool success, string value = "", string reason = "")
    {
        // The index is resolved only here, at report time. The caller should therefore pass the
        // tab index held when the export ran, not one selected later.
        TrackOperationResult(ResolveExportDeviceLogOperationType(selectedTabIndexAtExport), ControlPageName.DeviceControl, device, success, value, reason);
    }
    #endregion

}
