/*
 * Queues log and program-protocol downloads for the selected device from the debug tools commands.
 * Each handler logs the click, asks for a save folder through TryPickLogSaveFolder, and then
 * defers task creation to an ApplicationIdle dispatcher callback. That callback re-checks the
 * current device and folder, stores the folder in LogPath, and builds a Waiting download
 * CustomTask whose TaskContent is an indented JSON DownloadModel. It then adds the task to the
 * DownloadTaskManager singleton and publishes a message that points the task center at its
 * Download tab. The program-protocol handler first awaits a playback check and stops with a
 * warning when nothing can be downloaded.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Presentation.Commands;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Program;
using Brireria.Core.TaskCenter;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.TaskCenter.ViewModel;
using brireria.Core.Device.Model.Device;
using DownloadModel = Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadModel;
using DownloadType = Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadType;
using Application = System.Windows.Application;

namespace Brireria.UI.Toolsmenu.ViewModel
{
    public partial class DebugToolsViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// Handles the system log download. The device argument is used only in the click log; the
        /// queued task always targets CurrentDeviceModel as it stands when the idle callback runs.
        /// </summary>
        private void OnDeviceSysLogDownLoad2Command(DeviceModel device)
        {
            NLogHelper.LogInfo(LogModuleType.BigLogupload,
                $"{LogDownloadTraceTag} 点击系统日志下载 deviceSn={device?.Sn ?? CurrentDeviceModel?.Sn} enabled={IsSystemLogDownloadEnabled} IsDownLoadSysLog={IsDownLoadSysLog} ValidDevice={ValidDevice} IsSupport={IsSupport}");
            // When no folder is returned, nothing is queued and nothing else changes.
            if (!TryPickLogSaveFolder(out string selectedPath))
            {
                return;
            }
            NLogHelper.LogInfo(LogModuleType.BigLogupload, "[LogDownloadTrace] 系统日志已选路径 path=" + selectedPath + " 等待ApplicationIdle入队");
            // Task creation is posted at ApplicationIdle, so it runs only after pending UI work
            // such as the closing folder dialog has finished. This method returns before the task
            // exists.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                // The device and folder are checked again inside the callback because either can
                // change between picking the folder and the idle callback running. On failure only
                // a warning is logged; the user sees no message.
                if (CurrentDeviceModel == null || string.IsNullOrEmpty(selectedPath) || !Directory.Exists(selectedPath))
                {
                    NLogHelper.LogWarn(LogModuleType.BigLogupload,
                        $"{LogDownloadTraceTag} 系统日志入队中止 deviceNull={CurrentDeviceModel == null} path={selectedPath} pathExists={!string.IsNullOrEmpty(selectedPath) && Directory.Exists(selectedPath)} currentDeviceSn={CurrentDeviceModel?.Sn}");
                    return;
                }
                // LogPath is set only after the checks pass, so an aborted attempt leaves the
                // previous value in place.
                LogPath = selectedPath;
                // Each click gets a fresh GUID TaskId, so two clicks with the same folder queue
                // two separate tasks rather than one.
                var task = new CustomTask(null)
                {
                    TaskId = Guid.NewGuid().ToString(),
                    TaskType = TaskType.Download,
                    TaskTime = DateTime.Now,
                    DeviceSn = CurrentDeviceModel.Sn,
                    DeviceName = CurrentDeviceModel.AliasName,
                    TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_SystemLog")
                };
                // An empty FileName is written for system logs, unlike the Viplex handler, which
                // supplies a generated zip name.
                task.TaskContent = iJsonConvert.SerializeObject(new DownloadModel
                {
                    DownloadType = DownloadType.SystemLog,
                    FileFolder = selectedPath,
                    FileName = ""
                }, Formatting.Indented);
                task.TaskStatus = CustomTaskStatus.Waiting;
                NLogHelper.LogInfo(LogModuleType.BigLogupload,
                    $"{LogDownloadTraceTag} 系统日志入队 taskId={task.TaskId} deviceSn={task.DeviceSn} path={selectedPath}");
                // The task is added before the message is published, so the task already exists in
                // the manager when the Download tab is shown.
                DownloadTaskManager.GetInstance().AddTask(task);
                // Published at DataBind priority. The TableItemIndex.Download argument selects
                // which task center table the message refers to.
                global::Base.MessageCenter.MessageCenter.Instance.Publish(this,
                    new global::Base.MessageCenter.MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.Download, null, null, null),
                    DispatcherPriority.DataBind);
            }));
        }

        /// <summary>
        /// A new DelegateCommand is built on every read of this property, and its can-execute
        /// always returns true. Any enabling of the button has to come from bindings elsewhere, not
        /// from this command.
        /// </summary>
        public DelegateCommand<DeviceModel> DeviceRunningLogDownLoadCommand
        {
            get
            {
                return new DelegateCommand<DeviceModel>(OnDeviceRunningLogDownLoadCommand, args => true);
            }
        }

        /// <summary>
        /// Same flow as the system log handler. The only differences are the resource key for
        /// TaskName and DownloadType.RunningLog.
        /// </summary>
        private void OnDeviceRunningLogDownLoadCommand(DeviceModel device)
        {
            NLogHelper.LogInfo(LogModuleType.BigLogupload,
                $"{LogDownloadTraceTag} 点击运行日志下载 deviceSn={device?.Sn ?? CurrentDeviceModel?.Sn} enabled={IsRunningLogDownloadEnabled} IsDownLoadRunningLog={IsDownLoadRunningLog} ValidDevice={ValidDevice} IsSupport={IsSupport}");
            if (!TryPickLogSaveFolder(out string selectedPath))
            {
                return;
            }
            NLogHelper.LogInfo(LogModuleType.BigLogupload, "[LogDownloadTrace] 运行日志已选路径 path=" + selectedPath + " 等待ApplicationIdle入队");
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                if (CurrentDeviceModel == null || string.IsNullOrEmpty(selectedPath) || !Directory.Exists(selectedPath))
                {
                    NLogHelper.LogWarn(LogModuleType.BigLogupload,
                        $"{LogDownloadTraceTag} 运行日志入队中止 deviceNull={CurrentDeviceModel == null} path={selectedPath} pathExists={!string.IsNullOrEmpty(selectedPath) && Directory.Exists(selectedPath)} currentDeviceSn={CurrentDeviceModel?.Sn}");
                    return;
                }
                LogPath = selectedPath;
                var task = new CustomTask(null)
                {
                    TaskId = Guid.NewGuid().ToString(),
                    TaskType = TaskType.Download,
                    TaskTime = DateTime.Now,
                    DeviceSn = CurrentDeviceModel.Sn,
                    DeviceName = CurrentDeviceModel.AliasName,
                    TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_RunningLog")
                };
                task.TaskContent = iJsonConvert.SerializeObject(new DownloadModel
                {
                    DownloadType = DownloadType.RunningLog,
                    FileFolder = selectedPath,
                    FileName = ""
                }, Formatting.Indented);
                task.TaskStatus = CustomTaskStatus.Waiting;
                NLogHelper.LogInfo(LogModuleType.BigLogupload,
                    $"{LogDownloadTraceTag} 运行日志入队 taskId={task.TaskId} deviceSn={task.DeviceSn} path={selectedPath}");
                DownloadTaskManager.GetInstance().AddTask(task);
                global::Base.MessageCenter.MessageCenter.Instance.Publish(this,
                    new global::Base.MessageCenter.MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.Download, null, null, null),
                    DispatcherPriority.DataBind);
            }));
        }

        /// <summary>
        /// Always executable; a new command instance is built on each read.
        /// </summary>
        public DelegateCommand<DeviceModel> ViplexLogDownLoadCommand
        {
            get
            {
                return new DelegateCommand<DeviceModel>(OnViplexLogDownLoadCommand, args => true);
            }
        }

        /// <summary>
        /// Same flow as the other log handlers, except that it also builds a zip file name. The
        /// click log records IsLogPageDeviceVisible instead of the device-support flags.
        /// </summary>
        private void OnViplexLogDownLoadCommand(DeviceModel device)
        {
            NLogHelper.LogInfo(LogModuleType.BigLogupload,
                $"{LogDownloadTraceTag} 点击上位机日志下载 deviceSn={device?.Sn ?? CurrentDeviceModel?.Sn} enabled={IsViplexLogDownloadEnabled} IsDownLoadViplexLog={IsDownLoadViplexLog} deviceVisible={IsLogPageDeviceVisible}");
            if (!TryPickLogSaveFolder(out string selectedPath))
            {
                return;
            }
            NLogHelper.LogInfo(LogModuleType.BigLogupload, "[LogDownloadTrace] 上位机日志已选路径 path=" + selectedPath + " 等待ApplicationIdle入队");
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                // A CurrentDeviceModel is still required here, and its Sn and AliasName fill the
                // task.
                if (CurrentDeviceModel == null || string.IsNullOrEmpty(selectedPath) || !Directory.Exists(selectedPath))
                {
                    NLogHelper.LogWarn(LogModuleType.BigLogupload,
                        $"{LogDownloadTraceTag} 上位机日志入队中止 deviceNull={CurrentDeviceModel == null} path={selectedPath} pathExists={!string.IsNullOrEmpty(selectedPath) && Directory.Exists(selectedPath)} currentDeviceSn={CurrentDeviceModel?.Sn}");
                    return;
                }
                LogPath = selectedPath;
                var task = new CustomTask(null)
                {
                    TaskId = Guid.NewGuid().ToString(),
                    TaskType = TaskType.Download,
                    TaskTime = DateTime.Now,
                    DeviceSn = CurrentDeviceModel.Sn,
                    DeviceName = CurrentDeviceModel.AliasName,
                    TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_ViplexLog")
                };
                // The name is the configured app data folder name, an underscore, the task's own
                // TaskTime formatted as 14 digits (year, month, day, hour, minute, second), and
                // ".zip". Two tasks queued within the same second therefore get the same file
                // name.
                string fileName = Config.CommonAppConfig.DefaultAppDataFolderName + "_" + task.TaskTime.ToString("yyyyMMddHHmmss") + ".zip";
                task.TaskContent = iJsonConvert.SerializeObject(new DownloadModel
                {
                    DownloadType = DownloadType.ViplexLog,
                    FileFolder = selectedPath,
                    FileName = fileName
                }, Formatting.Indented);
                task.TaskStatus = CustomTaskStatus.Waiting;
                NLogHelper.LogInfo(LogModuleType.BigLogupload,
                    $"{LogDownloadTraceTag} 上位机日志入队 taskId={task.TaskId} deviceSn={task.DeviceSn} path={selectedPath} fileName={fileName}");
                DownloadTaskManager.GetInstance().AddTask(task);
                global::Base.MessageCenter.MessageCenter.Instance.Publish(this,
                    new global::Base.MessageCenter.MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.Download, null, null, null),
                    DispatcherPriority.DataBind);
            }));
        }

        /// <summary>
        /// Always executable; the handler itself shows the warnings when no device or no program is
        /// available.
        /// </summary>
        public DelegateCommand<DeviceModel> ProgramProtocolDownLoadCommand
        {
            get
            {
                return new DelegateCommand<DeviceModel>(OnProgramProtocolDownLoadCommand, args => true);
            }
        }

        public DelegateCommand<DeviceModel> SelfCheckReportDownLoadCommand
        {
            get
            {
                return new DelegateCommand<DeviceModel>(OnSelfCheckReportDownLoadCommand, args => true);
            }
        }

        public DelegateCommand<DeviceModel> PlayLogDownLoadCommand
        {
            get
            {
                return new DelegateCommand<DeviceModel>(OnPlayLogDownLoadCommand, args => true);
            }
        }

        /// <summary>
        /// Unlike the other commands, this one can be disabled. Its can-execute returns
        /// IsDownLoadFourGLog &amp;&amp; IsSupportFourGLog, and both are read each time the command
        /// is queried.
        /// </summary>
        public DelegateCommand<DeviceModel> FourGLogDownLoadCommand
        {
            get
            {
                return new DelegateCommand<DeviceModel>(OnFourGLogDownLoadCommand, args => IsDownLoadFourGLog && IsSupportFourGLog);
            }
        }

        /// <summary>
        /// The command parameter is ignored and the toggle handler takes no arguments.
        /// </summary>
        public DelegateCommand<object> ToggleFourGLogRecordCommand
        {
            get
            {
                return new DelegateCommand<object>(_ => OnToggleFourGLogRecordCommand(), _ => true);
            }
        }

        /// <summary>
        /// Always executable, and separate from FourGLogDownLoadCommand, which applies the 4G
        /// flags.
        /// </summary>
        public DelegateCommand<DeviceModel> DownloadFourGLogCommand
        {
            get
            {
                return new DelegateCommand<DeviceModel>(OnDownloadFourGLogCommand, args => true);
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it. The try/catch covers only the work up to
        /// posting the dispatcher callback, and exceptions thrown later inside that callback are
        /// not caught here.
        /// </summary>
        private async void OnProgramProtocolDownLoadCommand(DeviceModel device)
        {
            try
            {
                NLogHelper.LogInfo("节目协议：开始执行下载命令");
                // With no selected device, the same no-program warning is shown as when playback
                // cannot be downloaded.
                if (CurrentDeviceModel == null)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ProgramProtocol_NoPlayingProgram"), ResultType.Warning, 3, null, null);
                    return;
                }
                NLogHelper.LogDebug("节目协议：正在解析设备【" + CurrentDeviceModel.Sn + "】播放状态");
                // The playback state is resolved before any dialog opens, so the user is never
                // asked for a folder when the download would be refused.
                var playback = await ProgramProtocolPlaybackResolver.ResolveAsync(CurrentDeviceModel);
                if (!playback.CanDownload)
                {
                    NLogHelper.LogInfo("节目协议：设备【" + CurrentDeviceModel.Sn + "】当前无节目/局部更新可下载，取消下载任务创建");
                    // If the resource lookup returns null, a built-in text is used instead.
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ProgramProtocol_NoPlayingProgram") ?? "当前暂无节目播放", ResultType.Warning, 3, null, null);
                    return;
                }
                NLogHelper.LogInfo($"节目协议：设备【{CurrentDeviceModel.Sn}】允许下载，identifier: {playback.Identifier ?? "null"}，仅局部更新: {playback.IsPartialUpdateOnly}");
                // The folder is picked after the await, so the dialog opens on the continuation.
                // This is the UI thread when the command is invoked from the UI.
                if (!TryPickLogSaveFolder(out string selectedPath))
                {
                    return;
                }
                // Identifier and display name are copied into locals before the callback is
                // posted. The queued task then uses the values checked at this point even if
                // playback changes later. A null display name becomes an empty string and is used
                // only for logging.
                string programIdentifier = playback.Identifier;
                string programDisplayName = playback.ProgramDisplayName ?? "";
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    // Unlike the log handlers, this failure is logged as an error with a fixed
                    // path message, and the user is not told.
                    if (CurrentDeviceModel == null || string.IsNullOrEmpty(selectedPath) || !Directory.Exists(selectedPath))
                    {
                        NLogHelper.LogError(LogModuleType.BigLogupload, "选择的保存路径无效: " + selectedPath, null);
                        return;
                    }
                    LogPath = selectedPath;
                    var task = new CustomTask(null)
                    {
                        TaskId = Guid.NewGuid().ToString(),
                        TaskType = TaskType.Download,
                        TaskTime = DateTime.Now,
                        DeviceSn = CurrentDeviceModel.Sn,
                        DeviceName = CurrentDeviceModel.AliasName,
                        TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_ProgramProtocol") ?? "节目协议"
                    };
                    // Identifier carries the resolved program identifier, which may be null, into
                    // the task content, and FileName is left empty.
                    task.TaskContent = iJsonConvert.SerializeObject(new DownloadModel
                    {
                        DownloadType = DownloadType.ProgramProtocol,
                        FileFolder = selectedPath,
                        FileName = "",
                        Identifier = programIdentifier
                    }, Formatting.Indented);
                    task.TaskStatus = CustomTaskStatus.Waiting;
                    NLogHelper.LogInfo($"节目协议：创建下载任务，TaskId: {task.TaskId}, 设备SN: {task.DeviceSn}, 设备名称: {task.DeviceName}, 保存路径: {selectedPath}, identifier: {programIdentifier}, 节目名称: {programDisplayName}");
                    DownloadTaskManager.GetInstance().AddTask(task);
                    global::Base.MessageCenter.MessageCenter.Instance.Publish(this,
                        new global::Base.MessageCenter.MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.Download, null, null, null),
                        DispatcherPriority.DataBind);
                    NLogHelper.LogInfo("节目协议：下载任务已添加到下载中心，TaskId: " + task.TaskId + ", 设备SN: " + task.DeviceSn);
                }));
            }
            catch (Exception ex)
            {
                // Reports the device argument's Sn rather than CurrentDeviceModel's, and shows a
                // generic load-failure message.
                NLogHelper.LogError("节目协议：OnProgramProtocolDownLoadCommand异常，设备SN: " + device?.Sn, ex);
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail"), ResultType.Error, 3, null, null);
            }
        }
    }
}
