/*
 * Screen state card that shows whether the device display is normal or black and toggles it on
 * click. Device updates read the state through a callback-based ScreenStatusService call, bridged
 * to a task with a 30-second limit; clicks send the opposite of the last known state.
 * _screenStatusData caches the last state that was read or successfully set and drives the toggle.
 * currentStatusDescResourceStr keeps the resource key so RefreshText can re-localize the text.
 */
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Config;
using Brireria.Base.Log;
using static brireria.Core.Device.Control.CommonModel.CommonEnum;
using brireria.Core.Device.Control.ScreenStatus.Model;
using Brireria.UI.MonitorControl.Helper;
using System;
using System.Threading.Tasks;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem
{
    public class ScreenStateSettingItemViewModel : AbsSettingItemViewModel
    {
        private string currentStatusDescResourceStr ;
        /// <summary>
        /// Null until a read or a set succeeds; a later failed read does not clear it.
        /// </summary>
        private ScreenStatusData _screenStatusData;

        public ScreenStateSettingItemViewModel()
        {
            IsSingleZoneButton = false;
            CurrentStatusDesc = "--";
            currentStatusDescResourceStr = null;
            Title = ResourceDictionaryManager.GetResource("Control_ScreenState");
            RegisterLanguageChangedHandler(RefreshText);
        }

        protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType() => MonitorHomeSettingDetailsViewType.ScreenState;

        protected override async void OnUpdateDeviceModel(DeviceModel deviceModel)
        {
            if (deviceModel == null)
            {
                Brireria.Base.Log.NLogHelper.LogInfo(LogModuleType.MonitorControlModule, "GetBlackScreenValue deviceModel is null");
                return;
            }
            IsLoading = true;
            Brireria.Base.Log.NLogHelper.LogInfo(LogModuleType.MonitorControlModule, $"GetBlackScreenValue {deviceModel.Sn}");
            // IsLoading stays true for the whole read, up to the 30-second limit, and IsError is
            // set after a failed read or a timeout.
            bool success = await GetBlackScreenValue();
            IsError=!success;
            IsLoading = false;
        }

        private async Task<bool> GetBlackScreenValue()
        {
            // Bridges the callback to an awaitable task. The callback sets true when data arrives,
            // false on failure or missing data, and passes any exception it throws into the task.
            var tcs = new TaskCompletionSource<bool>();

            ScreenStatusService.Instance.GetScreenState(result =>
            {
                try
                {
                    if (result is { IsSuccess: true })
                    {
                        var data = result.Data;
                        if (data is not null)
                        {
                            _screenStatusData = data;
                            // Any status other than "NORMAL" is shown as a black screen.
                            CurrentStatusDesc = ResourceDictionaryManager.GetResource(data.Status == "NORMAL" ? "Control_NormalDisplay" : "BlackScreen");
                            currentStatusDescResourceStr= data.Status == "NORMAL" ? "Control_NormalDisplay" : "BlackScreen";
                           tcs.TrySetResult(true);
                            return;
                        }
                    }
                    // A failed call, or a successful one without data, resets the text to the "--"
                    // placeholder and drops the key.
                    CurrentStatusDesc = "--";
                    currentStatusDescResourceStr = null;
                    tcs.TrySetResult(false);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });

            // If the callback has not completed within 30 seconds, the method returns false
            // without waiting further. A late callback can still update the text and the cached
            // state afterwards.
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            var completedTask = await Task.WhenAny(tcs.Task, timeoutTask);

            if (completedTask == timeoutTask)
            {
                return false;
            }

            // Awaiting the finished task returns its result, or rethrows an exception the callback
            // stored.
            return await tcs.Task;
        }

        protected override void OnCardClickAction(object obj)
        {
            MonitorControlTrackingUtil.TrackDeviceEntryClick(TerminalControlOperationType.ClickScreenStatus, amt);
            // IsLoading is cleared only inside the set callback, on both success and failure.
            IsLoading = true;
            SetBlackScreenValue();
        }

        private void SetBlackScreenValue()
        {
            var statusData = new ScreenStatusData();
            // With no known state the request asks for "NORMAL", so the first click after a failed
            // read turns the display on.
            if(_screenStatusData!=null)
            {
                // Status names are the upper-cased enum names. For example, a cached NORMAL
                // requests BLACK, and any other cached status, such as BLACK, requests NORMAL.
                if(_screenStatusData.Status==StatusModel.NORMAL.ToString().ToUpper())
                {
                    statusData.Status = StatusModel.BLACK.ToString().ToUpper();
                }
                else
                {
                    statusData.Status = StatusModel.NORMAL.ToString().ToUpper();
                }
            }
            else
            {
                statusData.Status = StatusModel.NORMAL.ToString().ToUpper();
            }
            ScreenStatusService.Instance.SetScreenState(statusData,result =>
            {
                var flag = result is { IsSuccess: true };
                // Tracking records the requested state and the outcome before the UI is updated; a
                // null result counts as a failure.
                MonitorControlTrackingUtil.TrackScreenStatus(ControlPageName.DeviceControl, amt, statusData, flag, result?.OriginalMessage ?? string.Empty);
                if (!flag)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_ScreenStateSetFailed"), ResultType.Error);
                }
                else
                {
                    // Caching the sent state on success makes the next click request the opposite.
                    // On failure the cached state and the text are left as they were.
                    _screenStatusData = statusData;
                    CurrentStatusDesc = ResourceDictionaryManager.GetResource(statusData.Status=="NORMAL" ? "Control_NormalDisplay" : "BlackScreen");
                    currentStatusDescResourceStr= statusData.Status=="NORMAL" ? "Control_NormalDisplay" : "BlackScreen";
                }
                IsLoading = false;
            });
        }

        private void RefreshText(object sender, LanguageType e)
        {
            if (currentStatusDescResourceStr != null)
            {
                CurrentStatusDesc = ResourceDictionaryManager.GetResource(currentStatusDescResourceStr);
            }
            Title = ResourceDictionaryManager.GetResource("Control_ScreenState");
        }

        public override void OnUnLoad()
        {
            base.OnUnLoad();
        }
    }
}
