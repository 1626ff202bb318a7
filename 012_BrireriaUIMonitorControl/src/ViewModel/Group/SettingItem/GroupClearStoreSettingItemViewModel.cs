/*
 * Runs the group clear-storage action on a set of devices. A card click or a More click calls
 * OnClear, which records one click-tracking event per device and then shows a confirm dialog with
 * two options. On confirm, it works through the device list in order. Offline devices and devices
 * that are online but not logged in are recorded as failures without any request. Every other
 * device is cleared through ClearDeviceMediaAsync, and an unsuccessful result adds a failure
 * entry. The shared Details list is emptied before each dialog and filled by both paths, and it
 * then decides between the error popup and the success popup.
 */
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Program;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Device.Models.Upgrade;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.MonitorControl.Helper;
using brireria.Core.Device.Model.Device;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Brireria.Base.Log;
using Base.MessageCenter;
using Brireria.Base.Utils.Models;

namespace Brireria.UI.MonitorControl.ViewModel.Group.SettingItem
{
    /// <summary>
    /// 群控-清除存储设置项
    /// </summary>
    public class GroupClearStoreSettingItemViewModel : AbsGroupSettingItemViewModel
    {
        /// <summary>
        /// 设备列表
        /// </summary>
        protected List<DeviceModel>? _deviceModels;
        /// <summary>
        /// 错误信息
        /// </summary>
        private readonly List<DeviceOperation> Details = new List<DeviceOperation>();

        /// <summary>
        /// Sets the card to a single-zone button with an empty status text. The title is read from
        /// the resource dictionary here, and again after each language change through RefreshText.
        /// </summary>
        public GroupClearStoreSettingItemViewModel()
        {
            IsSingleZoneButton = true;
            CurrentStatusDesc = "";
            Title = ResourceDictionaryManager.GetResource("Control_ClearStore");
            RegisterLanguageChangedHandler(RefreshText);
        }

        /// <summary>
        /// Re-reads the title so the card follows the newly selected language. The LanguageType
        /// argument is not used.
        /// </summary>
        private void RefreshText(object? sender, Config.LanguageType e)
        {
            Title = ResourceDictionaryManager.GetResource("Control_ClearStore");
        }

        protected override GroupMonitorHomeSettingDetailsViewType GetDetailsPageViewType()
        {
            return GroupMonitorHomeSettingDetailsViewType.GroupClearStore;
        }

        /// <summary>
        /// The card click and the More click both start the same clear flow.
        /// </summary>
        protected override void OnCardClickAction(object obj)
        {
            OnClear();
        }

        protected override void OnMoreClickAction(object obj)
        {
            OnClear();
        }

        /// <summary>
        /// Stores a reference to the list passed in, not a copy. OnClear and the confirm callback
        /// both read whatever list was last supplied.
        /// </summary>
        protected override void OnUpdateDeviceModelList(List<DeviceModel> deviceModelList)
        {
            _deviceModels = deviceModelList;
        }


        /// <summary>
        /// 清除节目
        /// </summary>
        public void OnClear()
        {
            //跟踪
            if (_deviceModels != null)
            {
                // Click tracking runs before the empty check, with one event per device. It is
                // skipped only when no list has been supplied at all.
                foreach (var device in _deviceModels)
                {
                    MonitorControlTrackingUtil.TrackDeviceEntryClick(TerminalControlOperationType.ClickClearStorage, device);
                }
            }

            // With no devices there is nothing to confirm, so no dialog is shown.
            if (_deviceModels == null || _deviceModels.Count == 0)
            {
                NLogHelper.LogWarn("设备列表为空");
                return;
            }

            // 构建选择列表
            var observable = new ObservableCollection<DialogSelectTypeViewModel.DialogSelectedItem>();
            // The confirm callback reads these Index values: 0 keeps the media that is playing and
            // 1 clears everything.
            observable.Add(new DialogSelectTypeViewModel.DialogSelectedItem()
            { Index = 0, Content = ResourceDictionaryManager.GetResource("Control_ClearProgramTips") });
            observable.Add(new DialogSelectTypeViewModel.DialogSelectedItem()
            { Index = 1, Content = ResourceDictionaryManager.GetResource("Control_ClearAllProgramTips") });

            // The confirm callback captures these local strings, so the popups use the text as it
            // was when the dialog opened. Inside this method the local Title hides the Title
            // property.
            string Title = ResourceDictionaryManager.GetResource("Control_ClearStore");
            string DetailWindowTitle = ResourceDictionaryManager.GetResource("Control_ClearStoreTips");

            // Emptied before the dialog so that failures from an earlier run do not appear in this
            // run's result.
            Details.Clear();
            ShowDialogSelectTypeWindow(DialogType.Confirm,
                ResourceDictionaryManager.GetResource("Control_ClearTips"),
                observable,
                async (dialogSelectedItem) =>
                {
                    // 确认按钮回调，包含选择结果
                    if (_deviceModels == null || _deviceModels.Count == 0)
                    {
                        // The field is read again when the user confirms, so the check applies to
                        // the list held at that moment.
                        NLogHelper.LogWarn("设备列表为空");
                        return;
                    }

                    // 获取用户选择的清除方式
                    var isClearNotContainPlay = dialogSelectedItem.Index == 0;
                    NLogHelper.LogDebug($"是否清除不包含正在播放的媒体：{isClearNotContainPlay}");

                    // Devices are handled one at a time. Each await waits for that device's
                    // callback, so the next SetDeviceModel call comes only after the previous task
                    // has its result. Example: with three devices, one Offline, one
                    // OnlineNotLogged and one that clears successfully, Details ends with two
                    // entries and the error popup is shown.
                    foreach (var deviceModel in _deviceModels)
                    {
                        // Offline and not-logged-in devices get no clear request. They count as
                        // failures, each with its own reason text.
                        if (deviceModel.Status == DeviceStatus.Offline)
                        {
                            Details.Add(new DeviceOperation()
                            {
                                DeviceName = deviceModel.AliasName,
                                FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Device_Offline")
                            });
                        }
                        else if (deviceModel.Status == DeviceStatus.OnlineNotLogged)
                        {
                            Details.Add(new DeviceOperation()
                            {
                                DeviceName = deviceModel.AliasName,
                                FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Device_Online_NotLogin")
                            });
                        }
                        else
                        {
                            // 使用异步等待确保操作完成
                            await ClearDeviceMediaAsync(deviceModel, isClearNotContainPlay);
                        }
                    }

                    // 存在失败项则显示错误消息
                    if (Details != null && Details.Count > 0)
                    {
                        ShowErrorTips(Title, DetailWindowTitle, Details);
                    }
                    else
                    {
                        ShowSuccessTips(Title);
                    }
                },
                () =>
                {
                    // 取消按钮回调
                    NLogHelper.LogDebug("用户取消操作");
                    // Cancelling only logs. Details stays empty and no popup is shown.
                    return;
                });
        }
        
        /// <summary>
        /// 清理设备媒体资源
        /// </summary>
        /// <param name="deviceModel">设备模型</param>
        /// <param name="isClearNotContainPlay">是否清理非播放中的媒体</param>
        /// <returns>操作结果Task</returns>
        private Task ClearDeviceMediaAsync(DeviceModel deviceModel, bool isClearNotContainPlay)
        {
            // 创建TaskCompletionSource来协调异步操作
            var tcs = new TaskCompletionSource<bool>();

            // Turns the callback-based service call into a task. The returned task completes only
            // when the delete callback calls SetResult, with the request's success flag as the
            // value. The service singleton is given this device before either delete call is made.
            NormalSingleton<DeviceProgramService>.Instance.SetDeviceModel(deviceModel);
            
            // 根据用户选择清理设备媒体资源
            if (isClearNotContainPlay)
            {
                // 仅清除不在播放中的媒体资源
                NormalSingleton<DeviceProgramService>.Instance.DeleteDeviceAllMediaNotContainPlay(result =>
                {
                    // On success, a DEVICE_PLAY_Count_CHANGED message carrying the device is
                    // published. On failure, a generic failure entry is added to the shared
                    // Details list.
                    if (result.IsSuccess)
                    {
                        NLogHelper.LogDebug($"清理存储{deviceModel?.Sn}成功");

                        // 发布播放中或已上线节目数量变化消息
                        MessageCenter.Instance.Publish(MessageKey.DEVICE_PLAY_Count_CHANGED, new MessageEventArgs(MessageKey.DEVICE_PLAY_Count_CHANGED, deviceModel));
                    }
                    else
                    {
                        NLogHelper.LogDebug($"清理存储{deviceModel?.Sn}失败");
                        Details.Add(new DeviceOperation()
                        {
                            DeviceName = deviceModel?.AliasName,
                            FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Failed")
                        });
                    }

                    // The result is tracked for both outcomes. A null OriginalMessage is passed as
                    // an empty string.
                    MonitorControlTrackingUtil.TrackOperationResult(
                        TerminalControlOperationType.ClearStorage,
                        ControlPageName.GroupControl,
                        deviceModel,
                        result.IsSuccess,
                        string.Empty,
                         result.OriginalMessage ?? string.Empty
                        );

                    // SetResult comes last because it lets the awaiting loop go on, and the loop
                    // may then read Details or start the next device.
                    tcs.SetResult(result.IsSuccess);
                });
            }
            else
            {
                // 清除所有媒体资源
                NormalSingleton<DeviceProgramService>.Instance.DeleteAllMedia(result =>
                {
                    // Same handling as the branch above, but after DeleteAllMedia, which the
                    // dialog's second option selects.
                    if (result.IsSuccess)
                    {
                        NLogHelper.LogDebug($"清理存储{deviceModel?.Sn}成功");

                        // 发布播放中或已上线节目数量变化消息
                        MessageCenter.Instance.Publish(MessageKey.DEVICE_PLAY_Count_CHANGED, new MessageEventArgs(MessageKey.DEVICE_PLAY_Count_CHANGED, deviceModel));
                    }
                    else
                    {
                        NLogHelper.LogDebug($"清理存储{deviceModel?.Sn}失败");
                        Details.Add(new DeviceOperation()
                        {
                            DeviceName = deviceModel?.AliasName,
                            FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Failed")
                        });
                    }

                    MonitorControlTrackingUtil.TrackOperationResult(
                        TerminalControlOperationType.ClearStorage,
                        ControlPageName.GroupControl,
                        deviceModel,
                        result.IsSuccess,
                        string.Empty,
                         result.OriginalMessage ?? string.Empty
                        );

                    tcs.SetResult(result.IsSuccess);
                });
            }

            return tcs.Task;
        }

        /// <summary>
        /// Shows the selection dialog only when the new window's DataContext is a
        /// DialogSelectTypeViewModel. Otherwise nothing is shown and neither callback runs.
        /// </summary>
        private void ShowDialogSelectTypeWindow(DialogType dialogType, string content, ObservableCollection<DialogSelectTypeViewModel.DialogSelectedItem> observable, Action<DialogSelectTypeViewModel.DialogSelectedItem>? confirmCallback = null, Action? cancelCallback = null)
        {
            DialogSelectTypeWindow selectTypeWindow = new DialogSelectTypeWindow();
            var selectTypeVm = selectTypeWindow.DataContext as DialogSelectTypeViewModel;
            if (selectTypeVm != null)
            {
                selectTypeVm.SetSeeting(dialogType, content, observable, confirmCallback, cancelCallback);
                selectTypeWindow.ShowDialog();
            }
        }


        /// <summary>
        /// Copies the failures into a new collection at call time, so the detail window keeps this
        /// run's entries even after a later run clears Details. The popup text is the title
        /// followed by the failure suffix. Its detail action opens a BatchOperationDetail window
        /// only when there is at least one entry.
        /// </summary>
        private void ShowErrorTips(string title, string detailWindowTitle, List<DeviceOperation> details)
        {
            var detailsInfo = new ObservableCollection<DeviceOperation>(details);

            // 设置失败的显示信息
            var tips = title + ResourceDictionaryManager.GetResource("Control_SetFailedTip");

            // 显示失败提示
            BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failed, tips,
                () =>
                {
                    // 查看详情
                    if (detailsInfo == null)
                    {
                        return;
                    }

                    if (detailsInfo.Count > 0)
                    {
                        var detailWindow = new BatchOperationDetail(detailWindowTitle, detailsInfo);
                        detailWindow.Show();
                    }
                }, 5); // 5秒后自动消失
        }

        /// <summary>
        /// Builds the success popup from the title plus the success suffix, with no detail action.
        /// Its display time is 3, against 5 for the failure popup.
        /// </summary>
        private void ShowSuccessTips(string title)
        {
            // 设置成功的显示信息
            var tips = title + ResourceDictionaryManager.GetResource("Control_SetSuccessTip");

            // 显示成功提示
            BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.OperationSuccessful, tips, null, 3); // 3秒后自动消失
        }
    }
}
