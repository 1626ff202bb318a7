using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.ViewModel.Home;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    /// <summary>
    /// Base for the group detail panels: a change is sent to every online device of the selected
    /// group at once, and the failures are listed in one result popup.
    /// </summary>
    public abstract class GroupViewModelBase : AbsSettingControlViewModel
    {
        /// <summary>
        /// 当前分组下的设备
        /// </summary>
        protected List<DeviceModel> _deviceModels;

        /// <summary>
        /// The group panels send each change at once, so the shared apply button has nothing to send.
        /// </summary>
        public override Task<bool> OnApply()
        {
            return Task.FromResult(true);
        }

        protected override void OnUpdateDeviceModelList(List<DeviceModel> deviceModelList)
        {
            base.OnUpdateDeviceModelList(deviceModelList);
            _deviceModels = deviceModelList;
        }

        /// <summary>
        /// Runs <paramref name="operation"/> for every online device of the group (only those whose
        /// configuration passes <paramref name="filter"/>, when given), all at once. A result code
        /// of 0 is success. Returns true when every device succeeded; false when there was no
        /// device to send to or any device failed, and the failures are shown in the result popup.
        /// </summary>
        protected async Task<bool> BatchOperation<T>(Func<DeviceModel, T, Task<(DeviceModel Device, int Result)>> operation, T data,
            string itemName, string opName, Func<SupportedFunctionConfig, bool> filter = null,
            TerminalControlOperationType? trackType = null, Func<T, string> customTrackValueBuilder = null)
        {
            var devices = _deviceModels?
                .Where(x => x != null && x.Status == DeviceStatus.OnlineLogged && (filter == null || filter(x.SFConfig)))
                .ToList() ?? new List<DeviceModel>();
            if (devices.Count == 0)
            {
                BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Fail,
                    $"{itemName}{ResourceDictionaryManager.GetResource("Control_SetFailedTip")}");
                return false;
            }

            var tasks = devices.Select(async device =>
            {
                try
                {
                    return await operation(device, data);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError($"{opName} {device.Sn} failed: {ex.Message}");
                    return (device, -1002);
                }
            }).ToList();
            var results = await Task.WhenAll(tasks);

            string trackValue = customTrackValueBuilder == null ? string.Empty : customTrackValueBuilder(data);
            var details = new List<DeviceOperation>();
            foreach (var (device, result) in results)
            {
                bool success = result == 0;
                if (trackType.HasValue)
                {
                    MonitorControlTrackingUtil.TrackOperationResult(trackType.Value, ControlPageName.GroupControl, device, success, trackValue, success ? string.Empty : result.ToString());
                }
                if (!success)
                {
                    details.Add(new DeviceOperation() { DeviceName = device.AliasName, FailureReason = GetFailureReason(result) });
                }
            }

            if (details.Count == 0)
            {
                BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Success,
                    string.Format(ResourceDictionaryManager.GetResource("Common_ApplySuccess"), itemName), null, 3);
                return true;
            }

            var detailsInfo = new ObservableCollection<DeviceOperation>(details);
            BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Fail,
                $"{itemName}{ResourceDictionaryManager.GetResource("Control_SetFailedTip")}",
                () => new BatchOperationDetail(opName, detailsInfo).Show(), 5);
            return false;
        }

        /// <summary>
        /// The readable reason for a device's result code; any code not listed reads as a plain failure.
        /// </summary>
        private static string GetFailureReason(int resultCode)
        {
            switch (resultCode)
            {
                case -1004:
                    return ResourceDictionaryManager.GetResource("Device_Operation_Timeout");
                case -998:
                    return ResourceDictionaryManager.GetResource("ScreenShotText_Offline");
                case -999:
                    return ResourceDictionaryManager.GetResource("ScreenShotText_LogOut");
                default:
                    return ResourceDictionaryManager.GetResource("Device_Operation_Failed");
            }
        }
    }
}
