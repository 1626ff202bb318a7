/*
 * Reads and writes one terminal's peripheral settings through ExternalDeviceService. A read
 * fetches the multifunction-card sensor list and, when the device reports LoRa support, the radio
 * settings; each answer arrives in a callback that is posted to the UI thread. The two reads run
 * side by side, and the task from OnReadBack completes only when both have reported, with true
 * only when both succeeded. A device update shows the parent's Apply button and starts a read;
 * Apply checks the group id before sending RFInfo back.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Core.Device.Control.ExternalDevice.Model;
using Brireria.Core.Device.Control.TimeManager.Model;
using brireria.Core.Device.Model.Device;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.ViewModel.Home;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Brireria.UI.MonitorControl.ViewModel.ExternalDevice
{
    /// <summary>
    /// The peripherals page of one terminal: the multifunction cards with their sensors, and the
    /// LoRa radio (its group id is the one setting sent by Apply).
    /// </summary>
    public class ExternalDeviceVM : AbsSettingControlViewModel
    {
        /// <summary>
        /// Anchored full-string match of 1 to 64 ASCII letters or digits, so "Group01" passes while
        /// "ab_1", a 65-character id or an empty id fails.
        /// </summary>
        private const string GroupIdPattern = "^[a-zA-Z0-9]{1,64}$";

        public ObservableCollection<MFNSensorList> MFNSensorList { get; } = new ObservableCollection<MFNSensorList>();

        private RFManageInfo? _rfInfo;
        /// <summary>
        /// LoRa 配置；设备不支持 LoRa 时为 null
        /// </summary>
        public RFManageInfo? RFInfo
        {
            get => _rfInfo;
            set => SetProperty(ref _rfInfo, value);
        }

        private bool _isGroupIdError;
        public bool IsGroupIdError
        {
            get => _isGroupIdError;
            set => SetProperty(ref _isGroupIdError, value);
        }

        private ICommand _loadTextBox;
        /// <summary>
        /// Reads the peripherals again.
        /// </summary>
        public ICommand LoadTextBox => _loadTextBox ??= new DelegateCommand<object>(_ => _ = OnReadBack(), _ => true);

        public override string GetTitle()
        {
            return ResourceDictionaryManager.GetResource("Control_Peripherals");
        }

        protected override void OnUpdateDeviceModel(DeviceModel? deviceModel)
        {
            base.OnUpdateDeviceModel(deviceModel);
            // The parent page is told to show its Apply button on every device update, even when
            // the new device is null and no read follows.
            OnUpdateParentHandle?.Invoke(new MonitorHomeSettingUpdateInfo { IsShowApplyBtn = true });
            if (deviceModel != null)
            {
                _ = OnReadBack();
            }
        }

        public override Task<bool> OnReadBack()
        {
            // Each completion source is completed from a service callback, so the returned task
            // waits on the callbacks, not on the service calls returning.
            var sensorTcs = new TaskCompletionSource<bool>();
            ExternalDeviceService.Instance.GetMFNSensorInfo(result =>
            {
                UiDispatcherHelper.Post(() =>
                {
                    // Cleared before the result is checked, so a failed read leaves an empty list
                    // instead of the previous device's sensors.
                    MFNSensorList.Clear();
                    if (result is { IsSuccess: true, Data: not null })
                    {
                        MFNSensorList.TryAddAll(result.Data);
                    }
                    else
                    {
                        NLogHelper.LogWarn($"ExternalDeviceVM GetMFNSensorInfo failed, code={result?.Code}");
                    }
                    // TrySetResult is used, so a repeated callback for the same request cannot
                    // throw on an already completed source.
                    sensorTcs.TrySetResult(result?.IsSuccess == true);
                });
            });
            var loraTcs = new TaskCompletionSource<bool>();
            ExternalDeviceService.Instance.IsSupportLora(isSupport =>
            {
                // No LoRa counts as success: RFInfo becomes null, which makes OnApply return true
                // without sending, and the LoRa half reports true.
                if (!isSupport)
                {
                    UiDispatcherHelper.Post(() => RFInfo = null);
                    loraTcs.TrySetResult(true);
                    return;
                }
                // On success RFInfo is replaced and a group-id error left from an earlier Apply is
                // cleared; on failure the half reports false and the current RFInfo stays.
                ExternalDeviceService.Instance.GetRFInfo(
                    info => UiDispatcherHelper.Post(() => { RFInfo = info; IsGroupIdError = false; loraTcs.TrySetResult(true); }),
                    _ => loraTcs.TrySetResult(false));
            });
            // Example: sensors fail and LoRa is unsupported gives results [false, true], so the
            // task yields false.
            return Task.WhenAll(sensorTcs.Task, loraTcs.Task).ContinueWith(t => t.Result[0] && t.Result[1]);
        }

        /// <summary>
        /// Sends the LoRa settings; a group id that is not 1-64 letters or digits is not sent.
        /// </summary>
        public override Task<bool> OnApply()
        {
            // A device without LoRa has nothing to send, so Apply succeeds at once.
            if (RFInfo == null)
            {
                return Task.FromResult(true);
            }
            // A null GroupID is checked as an empty string, which the pattern rejects, so the
            // error flag is raised instead of an exception.
            IsGroupIdError = !Regex.IsMatch(RFInfo.GroupID ?? string.Empty, GroupIdPattern);
            if (IsGroupIdError)
            {
                return Task.FromResult(false);
            }
            var tcs = new TaskCompletionSource<bool>();
            // The task completes with the device's answer: the success callback gives true, the
            // failure callback false.
            ExternalDeviceService.Instance.SetRFInfo(RFInfo, _ => tcs.TrySetResult(true), _ => tcs.TrySetResult(false));
            return tcs.Task;
        }
    }
}
