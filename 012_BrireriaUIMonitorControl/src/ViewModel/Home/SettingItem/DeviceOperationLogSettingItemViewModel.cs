/*
 * Home-screen setting entry that opens the device operation log. Its title follows the current
 * language through LanguageChanged. Clicking More records a ClickRuntimeRecord tracking event. It
 * then navigates the monitor router, not the main window router, to the device log page.
 */
using System.Collections.Generic;
using Config;
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.Component;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.ViewModel.DeviceOperationLog;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem;

/// <summary>
/// 设备操作日志代码
/// </summary>
public class DeviceOperationLogSettingItemViewModel: AbsSettingItemViewModel
{
    private const string TitleResourceName = "Control_DeviceOperationLog";

    public DeviceOperationLogSettingItemViewModel()
    {
        IsSingleZoneButton = true;
        Title = ResourceDictionaryManager.GetResource(TitleResourceName);

        RegisterLanguageChangedHandler(LanguageChanged);
    }

    private void LanguageChanged(object sender, LanguageType e)
    {
        Title = ResourceDictionaryManager.GetResource(TitleResourceName);
    }

    protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType()
    {
        return MonitorHomeSettingDetailsViewType.DeviceOperationLog;
    }

    protected override void OnMoreClickAction(object obj)
    {
        MonitorControlTrackingUtil.TrackDeviceEntryClick(TerminalControlOperationType.ClickRuntimeRecord, amt);

        // The log page receives the search type as a plain int under the key "index", so the
        // underlying value of DeviceLogSearchType.Mixed is what travels through the router.
        var param = new Dictionary<string, object>() {{"index", (int)DeviceLogSearchType.Mixed}};
        RouterManager.Instance.MonitorRouter?.NavigateTo(MonitorRouterName.MonitorDeviceLogPageRouter, param);
    }
}
