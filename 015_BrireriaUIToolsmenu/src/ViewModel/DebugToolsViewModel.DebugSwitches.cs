/*
 * Handles the debug switches on the tools page (ADB, the 485 serial port and the play service),
 * the partial-update file list, navigation back to the workbench, and choosing a folder for saved
 * logs. Each device call goes through the ToolsService or PartialUpdateService singleton, which
 * reports back through a callback. The Get/Set/Start/Stop helpers wrap that callback in a
 * TaskCompletionSource so callers can await a bool. Set, Start and Stop record the outcome with
 * SettingsTrackingHelper, write a log entry and show a ResultBox message. The Get helpers write
 * the device's reported state back into the bound checkbox properties.
 */
using Brireria.Core.Device.Control.Tools.Model;
using Brireria.Bll.Device.Control;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.UI.Common.ViewModel;
using System;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Brireria.Core.Device.Model.JTTraffic;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Log;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.View;
using Brireria.Bll.JTTraffic;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Bll.Device;
using Brireria.Base.FrameRouter.Service;

namespace Brireria.UI.Toolsmenu.ViewModel
{
    public partial class DebugToolsViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// Maps the requested checkbox state to ADBModel.USB_AVAILABLE or USB_UNAVAILABLE and sends
        /// it. The returned task completes only when the service invokes the callback, with true on
        /// success and false otherwise.
        /// </summary>
        private Task<bool> SetADBState(bool isDebugADBChecked)
        {
            var tcs = new TaskCompletionSource<bool>();

            ADBModel param = new ADBModel();
            param.Value = isDebugADBChecked
                ? ADBModel.USB_AVAILABLE
                : ADBModel.USB_UNAVAILABLE;
            ToolsService.Instance.SetADBStateInfo(param, result =>
            {
                // A null result counts as a failure, so a missing response still completes the
                // task with false instead of throwing.
                var isSuccess = result != null && result.IsSuccess;
                // Passing both operation types lets the helper choose one from the requested
                // state. For example, a request to turn ADB off that succeeds is tracked as
                // DisableAdb with the success label.
                TrackDebugSwitchResult(
                    SettingsOperationType.EnableAdb,
                    SettingsOperationType.DisableAdb,
                    isDebugADBChecked,
                    isSuccess);

                if (!isSuccess)
                {
                    NLogHelper.LogError("设置ADB开关状态失败！");
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Debug_SetFailedTip"),
                        Common.Enum.ResultType.failed, 3);
                    tcs.SetResult(false);
                    return;
                }

                NLogHelper.LogDebug($"设置ADB开关状态成功");
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"),
                    Common.Enum.ResultType.success, 3);
                tcs.SetResult(true);
            });

            return tcs.Task;
        }

        /// <summary>
        /// 命令处理-Debug485
        /// </summary>
        public DelegateCommand<DeviceModel> Debug485Command
        {
            get
            {
                // A new command is built on every read of the property. Its CanExecute always
                // returns true, so this command never disables the 485 control.
                return new DelegateCommand<DeviceModel>(OnDebug485Command, 
                    (args) => 
                    {
                        return true;
                    });
            }
        }

        private void OnDebug485Command(DeviceModel device)
        {
            // The device argument is ignored, and the target state comes from IsDebug485Checked,
            // so the bound value must already hold the new state when the command runs. The
            // returned task is not awaited, so the outcome is visible only through the log and the
            // ResultBox message.
            Set485State(IsDebug485Checked);
        }

        private Task<bool> Get485State()
        {
            // Reads the 485 state back from the device and mirrors it into IsDebug485Checked.
            var tcs = new TaskCompletionSource<bool>();

            ToolsService.Instance.GetSerial485StateInfo(result =>
            {
                // The switch is set to on before the response is parsed. A failed read or an
                // unrecognised value therefore leaves the switch showing on.
                IsDebug485Checked = true;
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    NLogHelper.LogDebug($"回读485串口成功！");
                    if (result.Data.Value == Serial485Model.SERIAL_485_ENABLE)
                    {
                        IsDebug485Checked = true;
                    }
                    else if (result.Data.Value == Serial485Model.SERIAL_485_DISABLE)
                    {
                        IsDebug485Checked = false;
                    }
                    else
                    {
                        // An unexpected Value is only logged. The switch keeps the default of on
                        // from above, and the task still reports true because data was received.
                        NLogHelper.LogError($"485串口数据异常！Value={result.Data.Value}");
                    }
                }
                else
                {
                    NLogHelper.LogError($"回读485串口失败！");
                }
                // TrySetResult does not throw if the task has already completed, whereas SetResult
                // in the setters would throw on a second completion.
                tcs.TrySetResult(result != null && result.IsSuccess && result.Data != null);
            });

            return tcs.Task;
        }

        private Task<bool> Set485State(bool isDebug485Checked)
        {
            var tcs = new TaskCompletionSource<bool>();

            Serial485Model param = new Serial485Model();
            // Converts the checkbox state to the SERIAL_485_ENABLE or SERIAL_485_DISABLE constant
            // that the device expects.
            param.Value = isDebug485Checked ? Serial485Model.SERIAL_485_ENABLE : Serial485Model.SERIAL_485_DISABLE;
            ToolsService.Instance.SetSerial485StateInfo(param, result =>
            {
                var isSuccess = result != null && result.IsSuccess;
                // The requested state decides between Enable485 and Disable485, and isSuccess
                // supplies the outcome label for tracking.
                TrackDebugSwitchResult(
                    SettingsOperationType.Enable485,
                    SettingsOperationType.Disable485,
                    isDebug485Checked,
                    isSuccess);

                if (!isSuccess)
                {
                    NLogHelper.LogError("设置485串口状态失败！");
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Debug_SetFailedTip"),
                        Common.Enum.ResultType.failed, 3);
                    tcs.SetResult(false);
                    return;
                }
                else
                {
                    NLogHelper.LogDebug($"设置485串口状态成功");
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"),
                        Common.Enum.ResultType.success, 3);
                    tcs.SetResult(true);
                }
            });

            return tcs.Task;
        }

        public bool PlayServiceEnable
        {
            get => _playServiceEnable;
            set => SetProperty(ref _playServiceEnable, value, true);
        }
        /// <summary>
        /// 命令处理-DebugPlayService
        /// </summary>
        public DelegateCommand<DeviceModel> DebugPlayServiceCommand
        {
            get
            {
                // A new command is built on each access, and its CanExecute always returns true.
                return new DelegateCommand<DeviceModel>(OnDebugPlayServiceCommand, 
                    (args) => 
                    {
                        return true;
                    });
            }
        }

        private void OnDebugPlayServiceCommand(DeviceModel device)
        {
            // The checkbox value, already updated by the binding, decides whether to start or
            // stop. Neither task is awaited.
            if (IsDebugPlayServiceChecked)
            {
                StartPlayService();
            }
            else
            {
                StopPlayService();
            }
        }

        private Task<bool> GetPlayServiceState()
        {
            var tcs = new TaskCompletionSource<bool>();

            ToolsService.Instance.GetPlayServiceStateInfo(result =>
            {
                // Defaults to on, so the switch stays on if the read fails, the data has the wrong
                // type, or no entry matches PLAYSERVICE_NAME.
                IsDebugPlayServiceChecked = true;
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    NLogHelper.LogDebug($"回读PlayService状态成功！");
                    if (result.Data is PlayServiceListModel playServiceList)
                    {
                        // Only the first entry named PLAYSERVICE_NAME is used. If the list
                        // contains duplicates, later entries are ignored.
                        var playServiceInfo = playServiceList.ServiceInfos.FirstOrDefault(s => s.ServiceName == PlayServiceSetModel.PLAYSERVICE_NAME);
                        if (playServiceInfo != null)
                        {
                            NLogHelper.LogDebug($"playServiceInfo.State = {playServiceInfo.State}");
                            // The switch is on only when State equals SERVICE_STATE_START. Any
                            // other state, including unknown values, turns it off.
                            IsDebugPlayServiceChecked = playServiceInfo.State == ServiceModel.SERVICE_STATE_START ? true : false;
                        }
                    }
                    else
                    {
                        NLogHelper.LogError($"PlayService数据异常！Data is Not PlayServiceListModel");
                    }
                }
                else
                {
                    NLogHelper.LogError($"回读PlayService状态失败！");
                }
                // Returns true whenever non-null data arrived, even if that data was not a
                // PlayServiceListModel.
                tcs.TrySetResult(result != null && result.IsSuccess && result.Data != null);
            });

            return tcs.Task;
        }

        /// <summary>
        /// The enable flag is fixed to true here and false in StopPlayService, so a start is always
        /// tracked as EnablePlayService whatever the outcome.
        /// </summary>
        private Task<bool> StartPlayService()
        {
            var tcs = new TaskCompletionSource<bool>();

            PlayServiceSetModel param = new PlayServiceSetModel();
            param.ServiceName = PlayServiceSetModel.PLAYSERVICE_NAME;
            ToolsService.Instance.StartPlayServiceStateInfo(param, result =>
            {
                var isSuccess = result != null && result.IsSuccess;
                // The true passed here always selects EnablePlayService, so a failed start is
                // tracked as a failed enable.
                TrackDebugSwitchResult(
                    SettingsOperationType.EnablePlayService,
                    SettingsOperationType.DisablePlayService,
                    true,
                    isSuccess);

                if (!isSuccess)
                {
                    NLogHelper.LogError("开启PlayService失败！");
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Debug_SetFailedTip"),
                        Common.Enum.ResultType.failed, 3);
                    tcs.SetResult(false);
                    return;
                }
                NLogHelper.LogDebug($"开启PlayService成功");
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"),
                    Common.Enum.ResultType.success, 3);
                tcs.SetResult(true);
            });

            return tcs.Task;
        }

        private Task<bool> StopPlayService()
        {
            // Mirrors StartPlayService, but passes false to tracking, so every stop, successful or
            // not, is recorded as DisablePlayService.
            var tcs = new TaskCompletionSource<bool>();

            PlayServiceSetModel param = new PlayServiceSetModel();
            param.ServiceName = PlayServiceSetModel.PLAYSERVICE_NAME;
            ToolsService.Instance.StopPlayServiceStateInfo(param, result =>
            {
                var isSuccess = result != null && result.IsSuccess;
                TrackDebugSwitchResult(
                    SettingsOperationType.EnablePlayService,
                    SettingsOperationType.DisablePlayService,
                    false,
                    isSuccess);

                if (!isSuccess)
                {
                    NLogHelper.LogError("停止PlayService失败！");
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Debug_SetFailedTip"),
                        Common.Enum.ResultType.failed, 3);
                    tcs.SetResult(false);
                    return;
                }
                NLogHelper.LogDebug($"停止PlayService成功");
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"),
                    Common.Enum.ResultType.success, 3);
                tcs.SetResult(true);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Chooses the operation type from enable and the outcome label from isSuccess. For
        /// example, enable=false with isSuccess=true tracks disableType with the success label.
        /// </summary>
        private static void TrackDebugSwitchResult(
            SettingsOperationType enableType,
            SettingsOperationType disableType,
            bool enable,
            bool isSuccess)
        {
            SettingsTrackingHelper.Track(
                enable ? enableType : disableType,
                isSuccess ? "成功" : "失败");
        }

        public string PartialRefresh
        {
            get
            {
                // Holds the sorted list of partially updated file names, joined for display.
                return partialRefresh;
            }
            set
            {
                SetProperty(ref partialRefresh, value, true);
            }
        }

        /// <summary>
        /// Returns at once unless the current device is logged in. A null CurrentDeviceModel also
        /// fails this check, because the null-conditional access yields null.
        /// </summary>
        public void UpdataPorgramList()
        {
            // 判断是否在线
            if (CurrentDeviceModel?.Status != DeviceStatus.OnlineLogged)
            {
                return;
            }

            // The result arrives through a callback, so PartialRefresh is updated later, after
            // this method has already returned.
            PartialUpdateService.Instance.GetPartialUpdate(result =>
            {
                if (result != null && result.IsSuccess)
                {
                    // Both the service call and the file info's own IsSuccess must succeed. If
                    // either check fails, control falls through to the failure message below.
                    JtFileInfo jtFileInfo = result.Data;
                    if (jtFileInfo != null && jtFileInfo.IsSuccess)
                    {
                        // 将文件列表转换为逗号链接的字符串
                        if (jtFileInfo.FileNames.Length == 0)
                        {
                            // An empty list returns without a message and without touching
                            // PartialRefresh, so the text from the previous read stays on screen.
                            return;
                        }
                        // The names are sorted before joining. For example, names b.bin and a.bin
                        // become "a.bin、b.bin".
                        var files = jtFileInfo.FileNames.Order();
                        PartialRefresh = string.Join("、", files);
                        NLogHelper.LogDebug("获取到更新文件列表：" + PartialRefresh);
                        return;
                    }
                }
                // Reached for a failed or null result, null file info, or file info that reports
                // failure.
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Control_ReadErrorState"),
                    Common.Enum.ResultType.failed, 3);
                NLogHelper.LogDebug("回读失败：读取局部更新失败");
            });
        }

        /// <summary>
        /// A new command is created each time the property is read, and it can always execute.
        /// </summary>
        public ICommand RevertMainCommand => new DelegateCommand<object>(
            OnRevertMain, _ => true);
        
        private void OnRevertMain(object obj)
        {
            RouterManager.Instance.MainBasePageRouter.NavigateTo(
            MainBasePageRouterName.WorkbenchHomeView);
        }

        /// <summary>
        /// Shows a folder picker that opens at LogPath when that folder exists, and at the desktop
        /// otherwise. Returns false if the user cancels or the selection is blank, and in that case
        /// folderPath is the empty string.
        /// </summary>
        private bool TryPickLogSaveFolder(out string folderPath)
        {
            folderPath = "";
            CommonOpenFileDialog openFileDialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true,
                Multiselect = false,
                Title = ResourceDictionaryManager.GetResource("SavePath"),
            };

            if (!string.IsNullOrEmpty(LogPath) && Directory.Exists(LogPath))
            {
                openFileDialog.InitialDirectory = LogPath;
            }
            else
            {
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            if (openFileDialog.ShowDialog() != CommonFileDialogResult.Ok)
            {
                NLogHelper.LogInfo(LogModuleType.FourG, "[LogDownloadTrace] 用户取消选择保存路径");
                return false;
            }

            // FileName is null-coalesced and trimmed, so a selection made only of whitespace is
            // treated as empty.
            folderPath = (openFileDialog.FileName ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(folderPath))
            {
                NLogHelper.LogWarn(LogModuleType.FourG, "[LogDownloadTrace] 文件夹选择结果为空");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the chosen folder, or null when the picker is cancelled or the folder does not
        /// exist.
        /// </summary>
        private string SelectLogSavePath()
        {
            if (!TryPickLogSaveFolder(out string newPath))
            {
                return null;
            }

            // 验证选择的路径是否存在
            if (!Directory.Exists(newPath))
            {
                NLogHelper.LogError(LogModuleType.FourG, "选择的保存路径无效: " + newPath);
                return null;
            }
            // LogPath changes only after the existence check passes, so an invalid choice keeps
            // the previous path. The tracking entry records the new path as its value.
            LogPath = newPath;
            // 埋点 - 日志保存路径设置
            SettingsTrackingHelper.Track(SettingsOperationType.LogPathModify, newPath);

            return newPath;
        }

        /// <summary>
        /// 命令处理-DeviceSysLogDownLoad2
        /// 设备系统日志下载
        /// </summary>
        public DelegateCommand<DeviceModel> DeviceSysLogDownLoad2Command
        {
            get
            {
                // A new command is built on each access. Its CanExecute always returns true, and
                // the download itself is handled by OnDeviceSysLogDownLoad2Command.
                return new DelegateCommand<DeviceModel>(OnDeviceSysLogDownLoad2Command, 
                    (args) => 
                    {
                        return true;
                    });
            }
        }
    }
}
