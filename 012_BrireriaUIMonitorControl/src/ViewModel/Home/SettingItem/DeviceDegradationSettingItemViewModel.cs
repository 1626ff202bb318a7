/*
 * Home-screen setting entry that opens the firmware settings page in local-downgrade mode. The
 * constructor reads the title from the resource dictionary and registers RefreshText, so the title
 * is read again whenever the language changes. Clicking More records a FirmwareUpdate tracking
 * event. It then navigates the main window router to FirmwaveSettingRouter, passing
 * UpgradeMethodType.LocalDegrade under the key "UpgradeMethodType". The details page type reported
 * for this entry is UpgradeDevice.
 */
using System.Collections.Generic;
using Config;
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.Component;
using Brireria.UI.Device.Models.Upgrade;
using Brireria.UI.MonitorControl.Helper;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem;

/// <summary>
/// 设备降级时代码
/// </summary>
public class DeviceDegradationSettingItemViewModel: AbsSettingItemViewModel
{
    private const string TitleResourceName = "Text_FirmwareUpdate";
    
    public DeviceDegradationSettingItemViewModel()
    {
        IsSingleZoneButton = true;
        Title = ResourceDictionaryManager.GetResource(TitleResourceName);
        RegisterLanguageChangedHandler(RefreshText);
    }

    private void RefreshText(object sender, LanguageType e)
    {
        Title = ResourceDictionaryManager.GetResource(TitleResourceName);
        
    }

    protected override void OnMoreClickAction(object obj)
    {
        MonitorControlTrackingUtil.TrackDeviceEntryClick(TerminalControlOperationType.FirmwareUpdate, amt);

        var param = new Dictionary<string, object>()
        {
            {"UpgradeMethodType", UpgradeMethodType.LocalDegrade}
        };
            
        // Because of the null-conditional call, nothing opens when MainWindowRouter is null, but
        // the tracking event above has already been recorded.
        RouterManager.Instance.MainWindowRouter?.NavigateTo(MainRouterName.FirmwaveSettingRouter, param);
    }

    protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType()
    {
        return MonitorHomeSettingDetailsViewType.UpgradeDevice;
    }
}
