/*
 * Power control card that reboots the current device after the user confirms a tip dialog. The
 * dialog's confirm callback runs DeveiceRestart, which records the serial number and device type,
 * calls RebootService, and tracks the outcome when the reboot result arrives. A success marks a
 * non-virtual device offline after a short wait and publishes a Restarting message, while a
 * failure shows an error. Device updates only log a null model, since the card keeps no device
 * state.
 */
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Device.ViewModel;
using Config;
using Brireria.Base.Log;
using Brireria.UI.MonitorControl.Helper;
using Base.MessageCenter;
using brireria.Core.Device;
using System.Threading.Tasks;
using System.Windows;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem
{
    public class RestartSettingItemViewModel : AbsSettingItemViewModel
    {

        public RestartSettingItemViewModel()
        {
            IsSingleZoneButton = false;
            CurrentStatusDesc = string.Empty;
            Title = ResourceDictionaryManager.GetResource("PowerControlText");
            RegisterLanguageChangedHandler(RefreshText);
        }

        protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType()
        {
            return MonitorHomeSettingDetailsViewType.Restart;
        }

        protected override void OnUpdateDeviceModel(DeviceModel deviceModel)
        {
            if (deviceModel == null)
            {
                Brireria.Base.Log.NLogHelper.LogInfo(LogModuleType.MonitorControlModule, "deviceModel is null");
                return;
            }
        }

        protected override void OnCardClickAction(object obj)
        {
            MonitorControlTrackingUtil.TrackDeviceEntryClick(TerminalControlOperationType.ClickRestart,amt);
            var dialogWindow = new DialogWindow(true);
            if (dialogWindow.DataContext is DialogBoxViewModel dialog)
            {
                dialog.SetDialogType(DialogType.TipDialog);
                dialog.Content = ResourceDictionaryManager.GetResource("Control_ReStatrWarning");
                dialog.ContentTip = ResourceDictionaryManager.GetResource("Control_ReStatrWarningTip");
                dialog.TipsVisibility = Visibility.Visible;
                // Rebooting is wired only to the confirm callback, so the click alone sends
                // nothing.
                dialog.ConfirmCallback = DeveiceRestart;
                dialogWindow.ShowDialog();
            }
        }
        
        private void  DeveiceRestart()
        {
            if (amt == null)
            {
                Brireria.Base.Log.NLogHelper.LogInfo(LogModuleType.MonitorControlModule, "deviceModel is null");
                return;
            }
            // The serial number and type are copied before the asynchronous reboot so the callback
            // acts on the device that was clicked, even if amt changes meanwhile. The tracking
            // call still reads amt at the time the result arrives.
            var snTemp= amt.Sn;
            var deviceType= amt.DeviceType;
            RebootService.Instance.Reboot(async (result) =>
            {
                // A null result fails the pattern match, so it counts as a failure with an empty
                // message.
                var flag = result is { IsSuccess: true };
                var msg = result?.OriginalMessage ?? string.Empty;
                MonitorControlTrackingUtil.TrackReboot(ControlPageName.DeviceControl, amt, flag, msg);
                if (flag)
                {
                    // 虚拟设备重启后不显示离线状态
                    if (deviceType != DeviceType.VirtualDevice)
                    {
                        // Waits 3 × 1000 ms = 3 seconds before marking the device offline. The
                        // serial number captured at click time selects whose status is updated and
                        // is carried in the Restarting message.
                        await Task.Delay(3*1000);
                        DeviceManager.Instance.UpdateDeviceStatusInfo(snTemp, new DeviceUpdateModel(DeviceStatus.Offline));
                        MessageCenter.Instance.Publish(this,
                            new MessageEventArgs("Restarting", snTemp));
                    }
                }    
                else
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("RestartFailed"), ResultType.Error);
                }
            });
        }

        private void RefreshText(object sender, LanguageType e)
        {
            Title = ResourceDictionaryManager.GetResource("PowerControlText");
        }
    }
}
