/*
 * Turns a selected device's play-log and self-check report download commands into tasks in the
 * shared download task manager, and keeps this view model's download-button flags in step with
 * that manager's task list. Each command first checks the device or picks a folder. It then queues
 * work on the dispatcher at idle priority, and that work builds a CustomTask whose content is a
 * JSON-serialized DownloadModel, adds it to the manager and publishes a message that opens the
 * download-task tab. OnLoaded attaches to the manager's TaskStatusChanged event and OnUnLoad
 * detaches from it. Each status change reruns UpdateTaskRunningVisibility, which matches tasks by
 * localized task name, device SN and Message type to decide which downloads are still active.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Device;
using Brireria.Core.TaskCenter;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.TaskCenter.ViewModel;
using Brireria.UI.Toolsmenu.View;
using Application = System.Windows.Application;

namespace Brireria.UI.Toolsmenu.ViewModel
{
    public partial class DebugToolsViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// 播放日志：所有前置校验通过后，弹出导出选项弹窗，点击保存后创建下载任务
        /// </summary>
        private void OnPlayLogDownLoadCommand(DeviceModel device)
        {
            // The catch only covers the synchronous part; the lambda queued through BeginInvoke
            // runs later, outside this try block.
            try
            {
                NLogHelper.LogInfo($"播放日志：开始执行下载命令，设备SN: {device?.Sn}", nameof(OnPlayLogDownLoadCommand));
                string resourceKey;
                // On failure the out key names the resource text shown to the user, and no dialog
                // opens.
                if (!TryValidatePlayLogDevice(out resourceKey))
                {
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource(resourceKey),
                        ResultType.Success,
                        3);
                    return;
                }

                // 弹出导出选项弹窗（日期范围、导出格式、保存路径）
                var viewModel = new ViewModel.PlayLogExportViewModel(CurrentDeviceModel);
                // The view model is the dialog's DataContext, so ExportResult can be read from it
                // after the modal dialog closes.
                var window = new View.PlayLogExportWindow { DataContext = viewModel };
                var dialogResult = window.ShowDialog();
                // ShowDialog returns bool?, so closing the window (null) and false both stop here,
                // as does a missing ExportResult.
                if (dialogResult != true || viewModel.ExportResult == null)
                {
                    NLogHelper.LogInfo($"播放日志：用户取消导出或预检未通过，设备SN: {device?.Sn}", nameof(OnPlayLogDownLoadCommand));
                    return;
                }

                // Held in a local so the deferred lambda uses this dialog's result.
                var exportResult = viewModel.ExportResult;

                // ApplicationIdle defers task creation until pending UI work is done, so this
                // method returns before the task exists.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    // Checked again inside the deferred work because the device or folder may
                    // change before it runs; an invalid folder is only logged, with no message
                    // shown.
                    if (CurrentDeviceModel == null ||
                        string.IsNullOrEmpty(exportResult.SaveFolder) ||
                        !Directory.Exists(exportResult.SaveFolder))
                    {
                        NLogHelper.LogError(LogModuleType.Device, $"播放日志：保存路径无效: {exportResult.SaveFolder}");
                        return;
                    }

                    LogPath = exportResult.SaveFolder;
                    // The zip name comes from the device alias (empty when null) and the current
                    // time.
                    var fileName = Brireria.Core.Device.DownLoadLog.PlayLog.PlayLogDownloadService.BuildZipFileName(CurrentDeviceModel.AliasName ?? string.Empty, DateTime.Now);
                    // TaskName must match the name UpdateTaskRunningVisibility looks for (same
                    // resource key and fallback), or the play-log button state will not follow
                    // this task. TaskIsStart counts as active there.
                    var tasks = new CustomTask
                    {
                        TaskId = Guid.NewGuid().ToString(),
                        TaskType = TaskType.Message,
                        TaskTime = DateTime.Now,
                        DeviceSn = CurrentDeviceModel.Sn,
                        DeviceName = CurrentDeviceModel.AliasName,
                        TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_PlayLog") ?? "播放日志",
                        TaskContent = iJsonConvert.SerializeObject(new Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadModel
                        {
                            DownloadType = Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadType.PlayLog,
                            FileFolder = exportResult.SaveFolder,
                            FileName = fileName,
                            PlayLogStartDate = exportResult.StartDate,
                            PlayLogEndDate = exportResult.EndDate,
                            PlayLogExportFormat = exportResult.ExportFormat,
                            PlayLogDates = exportResult.DatesInRange,
                            PlayLogBaseUrl = exportResult.BaseUrl
                        }),
                        TaskStatus = CustomTaskStatus.TaskIsStart
                    };

                    // DatesInRange.Count gives the number of dates that were selected in the
                    // dialog.
                    NLogHelper.LogInfo($"播放日志：创建下载任务，TaskId: {tasks.TaskId}，设备SN: {tasks.DeviceSn}，保存路径: {exportResult.SaveFolder}，日期数: {exportResult.DatesInRange.Count}", nameof(OnPlayLogDownLoadCommand));
                    DownloadTaskManager.GetInstance().AddTask(tasks);

                    // The message carries the download-task tab index so the task center switches
                    // to that tab.
                    global::Base.MessageCenter.MessageCenter.Instance.Publish(
                        this,
                        new global::Base.MessageCenter.MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.DownLoadTask),
                        DispatcherPriority.DataBind
                    );
                }));
            }
            catch (Exception ex)
            {
                // Any exception raised before the work is queued is logged and reported as a log
                // download failure.
                NLogHelper.LogError($"播放日志：OnPlayLogDownLoadCommand异常，设备SN: {device?.Sn}", ex);
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail"),
                    ResultType.Fail,
                    3);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure sets the key. For example, a device
        /// that is both Offline and unsupported gets "Device_NotOnline", not
        /// "PlayLog_DeviceNotSupport".
        /// </summary>
        private bool TryValidatePlayLogDevice(out string resourceKey)
        {
            // Left empty when every check passes.
            resourceKey = string.Empty;

            // A missing device uses the same key as an Offline one.
            if (CurrentDeviceModel == null)
            {
                resourceKey = "Device_NotOnline";
                return false;
            }

            if (CurrentDeviceModel.Status == DeviceStatus.Disconnected)
            {
                resourceKey = "Screen_Offline2";
                return false;
            }

            if (CurrentDeviceModel.Status == DeviceStatus.Offline)
            {
                resourceKey = "Device_NotOnline";
                return false;
            }

            // Support needs both the device-level capability and this view model's IsSupport flag.
            if (!DeviceModelExtension.GetIsSupportPlayLog(CurrentDeviceModel) || !IsSupport)
            {
                resourceKey = "PlayLog_DeviceNotSupport";
                return false;
            }

            return true;
        }

        /// <summary>
        /// 自检报告下载
        /// 作用：弹出保存路径选择框并创建下载任务
        /// </summary>
        private async void OnSelfCheckReportDownLoadCommand(DeviceModel device)
        {
            // Follows the play-log flow, but with no device validation up front; the folder picker
            // replaces the export dialog.
            try
            {
                NLogHelper.LogInfo($"自检报告：开始执行下载命令，设备SN: {device?.Sn}", nameof(OnSelfCheckReportDownLoadCommand));
                string selectedPath;
                // False means no folder was chosen, and the method returns without any message.
                if (!TryPickLogSaveFolder(out selectedPath))
                {
                    return;
                }
                // Deferred to idle priority, like the play-log task creation.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    // Rechecks the device and the folder, because either may change before the
                    // deferred work runs.
                    if (CurrentDeviceModel == null || string.IsNullOrEmpty(selectedPath) || !Directory.Exists(selectedPath))
                    {
                        NLogHelper.LogError(LogModuleType.Device, $"选择的保存路径无效: {selectedPath}");
                        return;
                    }

                    LogPath = selectedPath;

                    // FileName is left empty in the DownloadModel, so the model carries no file
                    // name for this report.
                    var tasks = new CustomTask
                    {
                        TaskId = Guid.NewGuid().ToString(),
                        TaskType = TaskType.Message,
                        TaskTime = DateTime.Now,
                        DeviceSn = CurrentDeviceModel.Sn,
                        DeviceName = CurrentDeviceModel.AliasName,
                        TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_SelfCheckReport") ?? "自检报告",
                        TaskContent = iJsonConvert.SerializeObject(new Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadModel
                        {
                            DownloadType = Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadType.SelfCheckReport, // 自检报告文件下载
                            FileFolder = selectedPath,
                            FileName = ""
                        }),
                        TaskStatus = CustomTaskStatus.TaskIsStart
                    };

                    NLogHelper.LogInfo($"自检报告：创建下载任务，TaskId: {tasks.TaskId}，设备SN: {tasks.DeviceSn}，设备名称: {tasks.DeviceName}，保存路径: {selectedPath}", nameof(OnSelfCheckReportDownLoadCommand));

                    // The task name here must match the one UpdateTaskRunningVisibility uses for
                    // the self-check report button.
                    DownloadTaskManager.GetInstance().AddTask(tasks);

                    // 发布消息显示任务中心（自动跳转到下载任务）
                    global::Base.MessageCenter.MessageCenter.Instance.Publish(
                        this,
                        new global::Base.MessageCenter.MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.DownLoadTask),
                        DispatcherPriority.DataBind
                    );

                    NLogHelper.LogInfo($"自检报告：下载任务已添加到下载中心，TaskId: {tasks.TaskId}，设备SN: {tasks.DeviceSn}", nameof(OnSelfCheckReportDownLoadCommand));
                }));
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"自检报告：OnSelfCheckReportDownLoadCommand异常，设备SN: {device?.Sn}", ex);
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail"),
                    ResultType.Fail,
                    3);
            }
        }

        /// <summary>
        /// Resets the current-playing label to "--" and disables program-protocol download. It
        /// reads the protocol name only when the device supports it and is OnlineLogged.
        /// </summary>
        public override void OnLoaded()
        {
            base.OnLoaded();
            var currentPlayingPrefix = ResourceDictionaryManager.GetResource("Debug_CurrentPlay") ?? "当前播放";
            CurrentPlayingProgramName = $"{currentPlayingPrefix}：--";
            
            // 默认禁用节目协议下载
            CanDownloadProgramProtocol = false;
            
            if (IsSupportDownLoadProgramProtocol && CurrentDeviceModel != null && CurrentDeviceModel.Status == DeviceStatus.OnlineLogged)
            {
                // 设备支持节目协议且在线，读取程序名称
                OnRefreshProgramProtocolName(null);
                NLogHelper.LogInfo($"设备 {CurrentDeviceModel?.Sn} 支持节目协议，刷新节目协议名称");
            }
            else
            {
                NLogHelper.LogInfo($"设备 {CurrentDeviceModel?.Sn} 不支持节目协议，不刷新节目协议名称");
            }

            var downloadTaskManager = DownloadTaskManager.GetInstance();
            // Removing before adding keeps a single subscription even if OnLoaded runs more than
            // once. Removing a handler that is not attached has no effect.
            downloadTaskManager.TaskStatusChanged -= OnTaskStatusChanged;
            downloadTaskManager.TaskStatusChanged += OnTaskStatusChanged;
        }

        public override async void OnUnLoad()
        {
            // Detaches from the manager's status event and stops the 4G log countdown timer.
            base.OnUnLoad();
            var downloadTaskManager = DownloadTaskManager.GetInstance();
            downloadTaskManager.TaskStatusChanged -= OnTaskStatusChanged;
            StopFourGLogCountdownTimer();
        }

        private void OnTaskStatusChanged(object sender, TaskStatusChangedEventArgs e)
        {
            // Any task status change recomputes all button flags from the full task list.
            UpdateTaskRunningVisibility();
        }

        private void OnTaskCenter_TaskStatusChanged(object sender, global::Base.MessageCenter.MessageEventArgs message)
        {
            // Message-center notifications lead to the same recalculation as manager events.
            UpdateTaskRunningVisibility();
        }

        private void UpdateTaskRunningVisibility()
        {
            // With no device, every flag keeps its previous value.
            if (CurrentDeviceModel == null)
            {
                return;
            }

            // A task blocks a download when it has the matching name, this device's SN, Message
            // type and a status other than TaskIsSucceed or TaskIsFail. For example, a system-log
            // task in TaskIsStart makes IsDownLoadSysLog false, and it becomes true again once the
            // task reaches TaskIsSucceed.
            var allTasks = DownloadTaskManager.GetInstance().GetAllTasks();
            IsDownLoadSysLog = !allTasks.Any(t =>
                t.TaskName == ResourceDictionaryManager.GetResource("TaskCenter_Type_SystemLog") &&
                t.DeviceSn == CurrentDeviceModel.Sn &&
                t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail &&
                t.TaskType == TaskType.Message);

            IsDownLoadRunningLog = !allTasks.Any(t =>
                t.TaskName == ResourceDictionaryManager.GetResource("TaskCenter_Type_RunningLog") &&
                t.DeviceSn == CurrentDeviceModel.Sn &&
                t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail &&
                t.TaskType == TaskType.Message);

            IsDownLoadViplexLog = !allTasks.Any(t =>
                t.TaskName == ResourceDictionaryManager.GetResource("TaskCenter_Type_ViplexLog") &&
                t.DeviceSn == CurrentDeviceModel.Sn &&
                t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail &&
                t.TaskType == TaskType.Message);

            var hasProgramProtocolTask = allTasks.Any(t =>
                t.TaskName == (ResourceDictionaryManager.GetResource("TaskCenter_Type_ProgramProtocol") ?? "节目协议") &&
                t.DeviceSn == CurrentDeviceModel.Sn &&
                t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail &&
                t.TaskType == TaskType.Message);
            IsDownLoadProgramProtocol = !hasProgramProtocolTask;

            var hasSelfCheckReportTask = allTasks.Any(t =>
                t.TaskName == (ResourceDictionaryManager.GetResource("TaskCenter_Type_SelfCheckReport") ?? "自检报告") &&
                t.DeviceSn == CurrentDeviceModel.Sn &&
                t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail &&
                t.TaskType == TaskType.Message);
            IsDownLoadSelfCheckReport = !hasSelfCheckReportTask;

            var playLogTaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_PlayLog") ?? "播放日志";
            // Collects every play-log task for the device, in any status, so the active check and
            // the progress value both read from one list.
            var playLogTasks = allTasks.Where(t =>
                t.TaskName == playLogTaskName &&
                t.DeviceSn == CurrentDeviceModel.Sn &&
                t.TaskType == TaskType.Message).ToList();
            var hasActivePlayLogTask = playLogTasks.Any(t =>
                t.TaskStatus != CustomTaskStatus.TaskIsSucceed &&
                t.TaskStatus != CustomTaskStatus.TaskIsFail);
            IsDownLoadPlayLog = !hasActivePlayLogTask;
            IsDownLoadingPlayLog = hasActivePlayLogTask;
            // Shows the highest Progress among active tasks. For example, active tasks at 30 and
            // 70 give 70. DefaultIfEmpty keeps Max from throwing on an empty sequence.
            DownLoadingPlayLogPercent = hasActivePlayLogTask
                ? playLogTasks
                    .Where(t => t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail)
                    .Select(t => t.Progress)
                    .DefaultIfEmpty(0)
                    .Max()
                : 0;

            var fourGLogTaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_FourGLog") ?? "4G日志";
            var fourGLogTasks = allTasks.Where(t =>
                t.TaskName == fourGLogTaskName &&
                t.DeviceSn == CurrentDeviceModel.Sn &&
                t.TaskType == TaskType.Message).ToList();
            var hasActiveFourGLogTask = fourGLogTasks.Any(t =>
                t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail);
            var hasCompletedOrFailedTask = fourGLogTasks.Any(t =>
                t.TaskStatus == CustomTaskStatus.TaskIsSucceed || t.TaskStatus == CustomTaskStatus.TaskIsFail);
            
            // The two 4G flags are reset to false on every refresh, whatever the task state.
            IsDownLoadFourGLog = !hasActiveFourGLogTask;
            CanDownloadFourGLog = false;
            IsFourGLogDownloadVisible = false;
            
            // Recording stops only when a task is TaskIsRunning or UnzippingFile. A task that is
            // only queued leaves recording and its countdown as they are.
            if (hasActiveFourGLogTask)
            {
                var activeTaskCount = fourGLogTasks.Count(t =>
                    t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail);
                NLogHelper.LogInfo($"4G日志：存在进行中任务，IsDownLoadFourGLog=false，设备SN: {CurrentDeviceModel?.Sn ?? "未知"}，进行中任务数: {activeTaskCount}", nameof(UpdateTaskRunningVisibility));
                // 只有任务真的进入下载/入库阶段（状态3=下载中 或 状态4=解压缩中），才停止记录
                if (fourGLogTasks.Any(t => t.TaskStatus == CustomTaskStatus.TaskIsRunning || t.TaskStatus == CustomTaskStatus.UnzippingFile)
                    && IsRecordingFourGLog)
                {
                    StopFourGLogCountdownTimer();
                    IsRecordingFourGLog = false;
                    FourGLogCountdown = "";
                }
                else if (!IsRecordingFourGLog)
                {
                    FourGLogCountdown = "";
                }
            }
            else if (hasCompletedOrFailedTask)
            {
                // Runs only when no 4G task is active but at least one has finished. With no 4G
                // tasks at all, the recording state is left untouched.
                NLogHelper.LogDebug($"4G日志：任务已完成或失败，设备SN: {CurrentDeviceModel?.Sn ?? "未知"}，恢复可开始记录");
                IsRecordingFourGLog = false;
                FourGLogCountdown = "";
                _currentFourGLogTaskId = null;
            }

            // When any of the three log buttons is disabled, logs every Message task of this
            // device as name|id|status, to show which task is holding the button back.
            if (!IsSystemLogDownloadEnabled || !IsRunningLogDownloadEnabled || !IsViplexLogDownloadEnabled)
            {
                // 入参追踪：打印该设备在下载中心内所有 Message 类型任务的状态，便于判断按钮为何被禁用
                var downloadTasks = allTasks
                    .Where(t => t.DeviceSn == CurrentDeviceModel.Sn && t.TaskType == TaskType.Message)
                    .Select(t => $"{t.TaskName}|{t.TaskId}|{t.TaskStatus}")
                    .ToList();
                NLogHelper.LogInfo(LogModuleType.Device,
                    $"{LogDownloadTraceTag} 按钮状态 deviceSn={CurrentDeviceModel.Sn} sysEnabled={IsSystemLogDownloadEnabled} runningEnabled={IsRunningLogDownloadEnabled} viplexEnabled={IsViplexLogDownloadEnabled} ValidDevice={ValidDevice} IsSupport={IsSupport} downloadTasks=[{string.Join("; ", downloadTasks)}]");
            }

            // Runs after all flags are set, so the availability bindings see the final values.
            RefreshLogAvailabilityBindings();
        }

        /// <summary>
        /// True means no matching download is active, so a new one may start.
        /// </summary>
        public bool IsDownLoadSysLog
        {
            get => _isDownLoadSysLog;
            set
            {
                // SetProperty reports whether the value changed, and only then is the derived
                // IsSystemLogDownloadEnabled property raised so bindings to it refresh.
                if (SetProperty(ref _isDownLoadSysLog, value))
                {
                    RaisePropertyChanged(nameof(IsSystemLogDownloadEnabled));
                }
            }
        }

        public bool IsDownLoadRunningLog
        {
            get => _isDownLoadRunningLog;
            set
            {
                // A change also refreshes the derived IsRunningLogDownloadEnabled property.
                if (SetProperty(ref _isDownLoadRunningLog, value))
                {
                    RaisePropertyChanged(nameof(IsRunningLogDownloadEnabled));
                }
            }
        }

        public bool IsDownLoadViplexLog
        {
            get => _isDownLoadViplexLog;
            set
            {
                // A change also refreshes the derived IsViplexLogDownloadEnabled property.
                if (SetProperty(ref _isDownLoadViplexLog, value))
                {
                    RaisePropertyChanged(nameof(IsViplexLogDownloadEnabled));
                }
            }
        }

        public bool IsDownLoadProgramProtocol
        {
            get => _isDownLoadProgramProtocol;
            set
            {
                // A change also refreshes IsProgramProtocolDownloadEnabled, which is the property
                // the program-protocol button state reads.
                if (SetProperty(ref _isDownLoadProgramProtocol, value))
                {
                    RaisePropertyChanged(nameof(IsProgramProtocolDownloadEnabled));
                }
            }
        }
    }
}
