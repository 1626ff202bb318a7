/*
 * Drives the 4G log workflow on the debug tools page: starting a timed recording on the current
 * device, counting it down locally, stopping it and queuing the resulting log download in the
 * shared task center. Start and stop go through the device's LogRepository; its callbacks are
 * marshalled to the UI dispatcher before any bound property changes. A successful start enqueues a
 * FourGLog task marked as already recording, stores its TaskId in _currentFourGLogTaskId, sets the
 * recording flag and starts a one-second DispatcherTimer. A manual stop uses that stored id to ask
 * DownloadTaskManager to end the recording. The property setters raise change notifications for
 * the computed button label and enabled flags, so the view follows every state change.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.ViewModel;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.View;
using Brireria.Core.TaskCenter;
using Brireria.UI.Common.Enum;
using System.Net.NetworkInformation;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;
using Brireria.Core.Device.Log.Model;
using brireria.Core.Device;
using Brireria.Core.CommonConfig;
using Brireria.UI.TaskCenter.ViewModel;
using Base.MessageCenter;

namespace Brireria.UI.Toolsmenu.ViewModel;

public partial class DebugToolsViewModel : UiDeviceSelectedViewModel
{
    /// <summary>
    /// Raises a notification for IsProgramProtocolDownloadEnabled only when the stored value
    /// actually changes, so bindings on that derived flag re-evaluate.
    /// </summary>
    public bool IsSupportDownLoadProgramProtocol
    {
        get => _isSupportDownLoadProgramProtocol;
        set
        {
            if (SetProperty(ref _isSupportDownLoadProgramProtocol, value))
            {
                RaisePropertyChanged(nameof(IsProgramProtocolDownloadEnabled));
            }
        }
    }

    /// <summary>
    /// 是否支持4G日志功能
    /// </summary>
    public bool IsSupportFourGLog
    {
        get => _isSupportFourGLog;
        set
        {
            // A change here affects both the toggle-button enabled state and
            // IsRestrictedLogDevice, so both are re-announced.
            if (SetProperty(ref _isSupportFourGLog, value))
            {
                RaisePropertyChanged(nameof(IsToggleFourGLogRecordEnabled));
                RaisePropertyChanged(nameof(IsRestrictedLogDevice));
            }
        }
    }

    /// <summary>
    /// 是否上报4G日志
    /// </summary>
    public bool IsDownLoadFourGLog
    {
        get => _isDownLoadFourGLog;
        set
        {
            // Re-announces the toggle enabled state, which depends on this switch together with
            // IsSupportFourGLog.
            if (SetProperty(ref _isDownLoadFourGLog, value))
            {
                RaisePropertyChanged(nameof(IsToggleFourGLogRecordEnabled));
            }
        }
    }

    /// <summary>
    /// 是否正在4G日志录制中
    /// </summary>
    public bool IsRecordingFourGLog
    {
        get => _isRecordingFourGLog;
        set
        {
            // The button label and its enabled state are both computed from this flag, so each
            // must be refreshed when recording starts or stops.
            if (SetProperty(ref _isRecordingFourGLog, value))
            {
                RaisePropertyChanged(nameof(FourGLogRecordButtonContent));
                RaisePropertyChanged(nameof(IsToggleFourGLogRecordEnabled));
            }
        }
    }

    /// <summary>
    /// 是否允许下载4G日志（结束录制后由设备返回或前端闭环设置）
    /// </summary>
    public bool CanDownloadFourGLog
    {
        get => _canDownloadFourGLog;
        // Set to true only after a successful stop response, and cleared at the start of recording
        // and when a download task is created.
        set => SetProperty(ref _canDownloadFourGLog, value);
    }


    /// <summary>
    /// 是否显示4G日志下载按键（结束记录成功后显示）
    /// </summary>
    public bool IsFourGLogDownloadVisible
    {
        get => _isFourGLogDownloadVisible;
        // Only changed in the start, stop and download flows below, which show or hide the
        // download button.
        set => SetProperty(ref _isFourGLogDownloadVisible, value);
    }

    /// <summary>
    /// 是否下载自检报告
    /// </summary>
    public bool IsDownLoadSelfCheckReport
    {
        get => _isDownLoadSelfCheckReport;
        set
        {
            if (SetProperty(ref _isDownLoadSelfCheckReport, value))
            {
                RaisePropertyChanged(nameof(IsSelfCheckReportDownloadEnabled));
            }
        }
    }

    /// <summary>
    /// 是否支持下载自检报告
    /// </summary>
    public bool IsSupportDownLoadSelfCheckReport
    {
        get => _isSupportDownLoadSelfCheckReport;
        set
        {
            if (SetProperty(ref _isSupportDownLoadSelfCheckReport, value))
            {
                RaisePropertyChanged(nameof(IsSelfCheckReportDownloadEnabled));
            }
        }
    }

    /// <summary>
    /// 4G日志记录时长（分钟，1/3/5）
    /// </summary>
    public int FourGLogDuration
    {
        get => _fourGLogDuration;
        set => SetProperty(ref _fourGLogDuration, value);
    }

    /// <summary>
    /// 4G日志记录时长列表（1/3/5分钟）
    /// </summary>
    public ObservableCollection<string> FourGLogDurationList
    {
        get => _fourGLogDurationList;
        set => SetProperty(ref _fourGLogDurationList, value);
    }

    /// <summary>
    /// 4G日志记录时长索引（对应FourGLogDurationList的索引）
    /// </summary>
    public int FourGLogDurationIndex
    {
        get => _fourGLogDurationIndex;
        set
        {
            // The index is always stored, but FourGLogDuration only follows it when the value
            // changed and lies inside FourGLogDurationValues. For example, index 1 takes the
            // element at position 1, while index -1 (no selection) leaves the previous duration
            // unchanged.
            if (SetProperty(ref _fourGLogDurationIndex, value) && value >= 0 && value < FourGLogDurationValues.Length)
            {
                FourGLogDuration = FourGLogDurationValues[value];
            }
        }
    }

    /// <summary>
    /// 4G日志倒计时文本（格式：MM:SS后停止）
    /// </summary>
    public string FourGLogCountdown
    {
        get => _fourGLogCountdown;
        set
        {
            // The button shows this text while recording, so each countdown tick must also refresh
            // FourGLogRecordButtonContent.
            if (SetProperty(ref _fourGLogCountdown, value))
            {
                RaisePropertyChanged(nameof(FourGLogRecordButtonContent));
            }
        }
    }

    /// <summary>
    /// 按钮内容（开始记录/倒计时）
    /// </summary>
    public string FourGLogRecordButtonContent
    {
        get
        {
            // When not recording, the label comes from the resource dictionary and falls back to
            // the literal text if the key is missing.
            if (!IsRecordingFourGLog)
            {
                // 未启动记录：显示"开始记录"
                return ResourceDictionaryManager.GetResource("FourGLog_StartRecord") ?? "开始记录";
            }
            // 正在录制：显示倒计时文本
            return FourGLogCountdown;
        }
    }

    /// <summary>
    /// 开关按钮是否可用（支持4G日志且（上报4G日志开启 或 正在录制中））
    /// 允许在正在录制时继续点击，用于停止录制
    /// </summary>
    public bool IsToggleFourGLogRecordEnabled
    {
        get
        {
            // 正在录制时始终可用（允许停止）
            return (IsDownLoadFourGLog && IsSupportFourGLog) || IsRecordingFourGLog;
        }
    }


    /// <summary>
    /// 4G日志一键上报命令
    /// </summary>
    private void OnFourGLogDownLoadCommand(brireria.Core.Device.Model.Device.DeviceModel device)
    {
        // The device argument is used only for this log line; the recording itself starts on
        // CurrentDeviceModel. The SN falls back from the argument to the current device, then to a
        // placeholder.
        NLogHelper.LogInfo($"4G日志：FourGLogDownLoadCommand触发，设备SN: {device?.Sn ?? CurrentDeviceModel?.Sn ?? "未知"}");
        OnStartFourGLogRecordCommand();
    }

    /// <summary>
    /// 4G日志记录/结束切换（统一开关方法）
    /// 未启动记录状态：开始记录
    /// 正在录制状态：停止记录
    /// </summary>
    private void OnToggleFourGLogRecordCommand()
    {
        // The recording flag alone chooses the branch, so the same command both starts and stops.
        if (IsRecordingFourGLog)
        {
            // 正在录制中：执行停止记录
            OnStopFourGLogRecordCommand();
        }
        else
        {
            // 未启动记录状态：执行开始记录
            OnStartFourGLogRecordCommand();
        }
    }

    /// <summary>
    /// 开始记录4G日志命令
    /// 点击开始记录 → 选择路径 → 下发设备开始记录
    /// 若返回 errorCode=0x14（不足存储空间），则改为创建任务加入任务中心，不启动倒计时。
    /// </summary>
    private void OnStartFourGLogRecordCommand()
    {
        try
        {
            // Every later step and the callback read CurrentDeviceModel, so without a device
            // nothing is sent and no state changes.
            if (CurrentDeviceModel == null)
            {
                NLogHelper.LogWarn("4G日志：当前设备为空，无法开始记录");
                return;
            }

            // 校验记录时长（必须是1、3、5）
            if (FourGLogDuration != 1 && FourGLogDuration != 3 && FourGLogDuration != 5)
            {
                NLogHelper.LogWarn($"4G日志：记录时长参数无效，Duration: {FourGLogDuration}");
                return;
            }

            // 选择保存路径（取消则不发设备消息、不启动倒计时）
            string? selectedPath = SelectLogSavePath();
            // A null path means the user cancelled; returning here sends no device command and
            // leaves the button in its start state.
            if (selectedPath == null)
            {
                NLogHelper.LogInfo($"4G日志：用户取消选择路径，设备SN: {CurrentDeviceModel.Sn}");
                return;
            }

            // 将记录时长转换为秒（传入协议时使用秒）
            int recordTimeSeconds = FourGLogDuration * 60;

            // 4G日志先下发设备消息开始记录
            var deviceRepository = new brireria.Core.Device.DeviceControlRepositories(CurrentDeviceModel);
            // A new repository wrapper is built for each call from the current device model.
            var logRepository = deviceRepository.LogRepository;
            if (logRepository == null)
            {
                NLogHelper.LogWarn("4G日志：LogRepository为空，无法开始记录");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip") ?? "操作失败", ResultType.Error, 3);
                return;
            }

            NLogHelper.LogInfo($"4G日志：先下发开始记录，设备SN: {CurrentDeviceModel.Sn}，Duration: {FourGLogDuration}分钟");
            // The start operation begins recording with the duration in seconds; the callback may arrive
            // off the UI thread, so every state change is marshalled through Dispatcher.Invoke
            // before touching bound properties.
            logRepository.FourGLogOperation(FourGLogOperationType.StartRecord, recordTimeSeconds, (result) =>
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // A null response is treated as a failure: an error toast is shown and the
                    // recording state stays unchanged.
                    if (result == null)
                    {
                        NLogHelper.LogWarn($"4G日志：开始记录回调响应为空，设备SN: {CurrentDeviceModel?.Sn}");
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip") ?? "操作失败", ResultType.Error, 3);
                        return;
                    }

                    // 空间不足（设备返回 errorCode=0x14）：改为入任务中心统一展示，不直接 toast；不发送停止命令
                    if (result.Code == FourGLog_ErrorCode_SpaceInsufficient)
                    {
                        NLogHelper.LogWarn($"4G日志：开始记录失败(空间不足)，改为入任务中心统一展示，设备SN: {CurrentDeviceModel?.Sn}，Code: 0x{FourGLog_ErrorCode_SpaceInsufficient:X}");
                        var queuedTask = new CustomTask(null!)
                        {
                            TaskId = Guid.NewGuid().ToString(),
                            TaskType = TaskType.FourGLog,
                            TaskTime = DateTime.Now,
                            DeviceSn = CurrentDeviceModel!.Sn,
                            DeviceName = CurrentDeviceModel.AliasName,
                            TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_FourGLog") ?? "4G日志",
                            TaskContent = iJsonConvert.SerializeObject(new Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadModel
                            {
                                DownloadType = Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadType.FourGLog,
                                FileFolder = selectedPath,
                                FileName = "",
                                Duration = FourGLogDuration,
                                RecordingAlreadyStarted = false
                            }),
                            TaskStatus = CustomTaskStatus.Queued
                        };
                        // Publishing the message switches the task center view to the download
                        // table, so the queued task becomes visible at once.
                        DownloadTaskManager.GetInstance().AddTask(queuedTask);
                        MessageCenter.Instance.Publish(this, new MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.DownLoadTable));
                        // 不设置状态，保持按钮为“开始记录”
                        return;
                    }

                    bool success = result.IsSuccess;
                    // The device message is preferred; if it is absent, the localized failure text
                    // is used, and then the literal text.
                    string message = result.Message ?? (ResourceDictionaryManager.GetResource("Debug_SetFailedTip") ?? "操作失败");

                    if (!success)
                    {
                        ResultBox.Instance.ShowResult(message, ResultType.Error, 3);
                        NLogHelper.LogWarn($"4G日志：开始记录失败，设备SN: {CurrentDeviceModel?.Sn}，Code: {result.Code}，Message: {result.Message}");
                        return;
                    }

                    // One timestamp feeds the task time, the round-trip "o" string in the task
                    // content and the local countdown start, so all three agree.
                    var startTime = DateTime.Now;
                    var taskItem = new CustomTask(null!)
                    {
                        TaskId = Guid.NewGuid().ToString(),
                        TaskType = TaskType.FourGLog, // 4G日志类型
                        TaskTime = startTime,
                        DeviceSn = CurrentDeviceModel.Sn,
                        DeviceName = CurrentDeviceModel.AliasName,
                        TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_FourGLog") ?? "4G日志",
                        TaskContent = iJsonConvert.SerializeObject(new Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadModel
                        {
                            DownloadType = Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadType.FourGLog,
                            FileFolder = selectedPath,
                            FileName = "",
                            Duration = FourGLogDuration,
                            RecordingAlreadyStarted = true,
                            RecordingStartedAt = startTime.ToString("o")
                        }),
                        TaskStatus = CustomTaskStatus.Queued
                    };

                    // The task is queued before any local state changes, so the task center
                    // already holds the recording when the countdown starts.
                    var downloadTaskManager = DownloadTaskManager.GetInstance();
                    downloadTaskManager.AddTask(taskItem);
                    // 发布消息以自动切换到下载中心
                    MessageCenter.Instance.Publish(this, new MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.DownLoadTable));

                    // 保存当前任务的TaskId，用于后续停止记录时查找任务
                    _currentFourGLogTaskId = taskItem.TaskId;

                    // 设备指令下发成功后，行动按键立即置灰（不等待设备上报）
                    IsRecordingFourGLog = true;
                    // 开始记录成功后，上报4G日志和下载按键立即置灰（不等待设备侧回包）
                    IsDownLoadFourGLog = false;
                    // Clearing the download flags hides any button left over from an earlier
                    // recording until this one is stopped successfully.
                    CanDownloadFourGLog = false;
                    IsFourGLogDownloadVisible = false;

                    // 设备指令下发成功后，记录启动时间，启动倒计时（本地计时，不依赖设备回包）
                    _fourGLogRecordStartTime = startTime;
                    _fourGLogRecordTotalSeconds = recordTimeSeconds;
                    // The total and remaining seconds start equal; each timer tick decrements only
                    // the remaining count.
                    _fourGLogRemainingSeconds = recordTimeSeconds;

                    // 立即显示初始倒计时（格式化为MM:SS，例如：05:00）
                    FourGLogCountdown = FormatCountdown(recordTimeSeconds);

                    // 启动本地倒计时定时器
                    StartFourGLogCountdownTimer();

                    // Any exception thrown inside this dispatcher callback is not caught by the
                    // surrounding try block, which only covers the synchronous part before the
                    // device call returns.
                    NLogHelper.LogInfo($"4G日志：任务已入队并启动本地倒计时，TaskId: {taskItem.TaskId}，设备SN: {CurrentDeviceModel.Sn}");
                });
            });
        }
        catch (Exception ex)
        {
            // Exceptions from path selection, repository creation or issuing the start command all
            // end in the same generic failure toast.
            NLogHelper.LogError($"4G日志：OnStartFourGLogRecordCommand异常，设备SN: {CurrentDeviceModel?.Sn}", ex);
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip") ?? "操作失败", ResultType.Error, 3);
        }
    }

    /// <summary>
    /// 格式化倒计时文本
    /// </summary>
    private string FormatCountdown(int remainingSeconds)
    {
        // Splits seconds into zero-padded minutes and seconds, e.g. 300 gives "05:00" and 65 gives
        // "01:05", followed by the localized suffix.
        int minutes = remainingSeconds / 60;
        int seconds = remainingSeconds % 60;
        var suffix = ResourceDictionaryManager.GetResource("FourGLog_Countdown") ?? "后停止";
        return $"{minutes:D2}:{seconds:D2}{suffix}";
    }

    /// <summary>
    /// 启动倒计时定时器
    /// </summary>
    private void StartFourGLogCountdownTimer()
    {
        // Tearing down any existing timer first guarantees that only one timer ticks, even if
        // recording is started again while a countdown runs.
        StopFourGLogCountdownTimer();
        _fourGLogCountdownTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        // The tick handler runs on the dispatcher thread, so it can set bound properties directly.
        _fourGLogCountdownTimer.Tick += OnFourGLogCountdownTick;
        _fourGLogCountdownTimer.Start();
    }

    /// <summary>
    /// 停止倒计时定时器
    /// </summary>
    private void StopFourGLogCountdownTimer()
    {
        _fourGLogCountdownTimer?.Stop();
        if (_fourGLogCountdownTimer != null)
        {
            // Unsubscribing before dropping the reference lets the stopped timer be released and
            // keeps a stale tick from reaching this handler.
            _fourGLogCountdownTimer.Tick -= OnFourGLogCountdownTick;
            _fourGLogCountdownTimer = null;
        }
    }

    /// <summary>
    /// 倒计时定时器回调
    /// </summary>
    private void OnFourGLogCountdownTick(object? sender, EventArgs e)
    {
        // The counter is decremented before the check, so a 60-second recording shows 00:59 after
        // the first tick and stops on the 60th tick.
        _fourGLogRemainingSeconds--;
        if (_fourGLogRemainingSeconds <= 0)
        {
            // At zero the timer is removed and the button goes back to its start label; this
            // handler sends no command to the device.
            StopFourGLogCountdownTimer();
            // 倒计时归零时，结束录制状态并清空倒计时文本
            IsRecordingFourGLog = false;
            // The empty text is set after the flag is cleared, so the label already shows the
            // start text rather than a blank countdown.
            FourGLogCountdown = "";
            return;
        }
        FourGLogCountdown = FormatCountdown(_fourGLogRemainingSeconds);
    }

    /// <summary>
    /// 内部方法：执行停止记录并显示下载按钮
    /// </summary>
    private void DoStopFourGLogRecordAndShowDownload()
    {
        // Without a device there is nothing to stop, so the method only logs and leaves every UI
        // flag as it is.
        if (CurrentDeviceModel == null)
        {
            NLogHelper.LogWarn("4G日志：DoStopFourGLogRecordAndShowDownload 当前设备为空，跳过结束记录");
            return;
        }
        // A fresh repository is built from the current device, as in the start flow, so a device
        // switch since the start is picked up.
        var deviceRepository = new brireria.Core.Device.DeviceControlRepositories(CurrentDeviceModel);
        var logRepository = deviceRepository.LogRepository;
        if (logRepository == null)
        {
            NLogHelper.LogWarn($"4G日志：DoStopFourGLogRecordAndShowDownload LogRepository为空，设备SN: {CurrentDeviceModel.Sn}，跳过结束记录");
            return;
        }

        NLogHelper.LogInfo($"4G日志：下发结束记录命令，设备SN: {CurrentDeviceModel.Sn}");

        // The stop operation ends recording with no duration. Every branch of the callback clears the
        // recording flag and re-enables the report switch, so a failed stop never leaves the
        // button stuck.
        logRepository.FourGLogOperation(FourGLogOperationType.StopRecord, null, (result) =>
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (result == null)
                {
                    // With no response the outcome is unknown, so the download stays hidden while
                    // the report switch is made usable again.
                    NLogHelper.LogWarn($"4G日志：结束记录回调响应为空，设备SN: {CurrentDeviceModel?.Sn}");
                    IsRecordingFourGLog = false;
                    IsFourGLogDownloadVisible = false;
                    IsDownLoadFourGLog = true;
                    return;
                }

                // 处理空间不足错误（errorCode = 0x14）
                if (result.Code == FourGLog_ErrorCode_SpaceInsufficient)
                {
                    // The warning uses a localized message with a literal fallback and disappears
                    // after 3 seconds.
                    var errorMessage = ResourceDictionaryManager.GetResource("FourGLog_Error_SpaceInsufficient") ?? "存储空间不足，无法记录4G日志，请清理设备存储后重试";
                    ResultBox.Instance.ShowResult(errorMessage, ResultType.Warning, 3);
                    NLogHelper.LogWarn($"4G日志：结束记录失败(空间不足)，设备SN: {CurrentDeviceModel?.Sn}，Code: 0x{FourGLog_ErrorCode_SpaceInsufficient:X}");
                    
                    // 恢复按钮状态（不可下载）
                    IsRecordingFourGLog = false;
                    // Download is kept disabled because no usable log can be assumed after this
                    // error.
                    CanDownloadFourGLog = false;
                    IsFourGLogDownloadVisible = false;
                    IsDownLoadFourGLog = true;
                    return;
                }

                bool success = result.IsSuccess;

                // 更新UI状态
                IsRecordingFourGLog = false;
                // The same success value decides both whether the download button is shown and
                // whether it is enabled, so after a failure the button stays hidden.
                CanDownloadFourGLog = success; // 结束记录后允许下载按钮可用
                IsFourGLogDownloadVisible = success; // 结束记录成功后显示下载按键
                IsDownLoadFourGLog = true; // 恢复上报4G日志开关可用
                NLogHelper.LogInfo($"4G日志：结束记录结果，设备SN: {CurrentDeviceModel?.Sn}，Success: {success}，CanDownload: {success}，DownloadVisible: {success}");

                if (!success)
                {
                    NLogHelper.LogWarn($"4G日志：结束记录失败，设备SN: {CurrentDeviceModel?.Sn}，Code: {result.Code}，Message: {result.Message}");
                }
            });
        });
    }

    /// <summary>
    /// 停止记录4G日志命令
    /// </summary>
    private void OnStopFourGLogRecordCommand()
    {
        try
        {
            // The timer, countdown and task are left as they are when no device is selected.
            if (CurrentDeviceModel == null)
            {
                NLogHelper.LogWarn("4G日志：当前设备为空，无法停止记录");
                return;
            }

            // The TaskId logged here is the one saved by the last successful start; it is not
            // cleared after the stop.
            NLogHelper.LogInfo($"4G日志：用户手动停止记录，设备SN: {CurrentDeviceModel.Sn}，TaskId: {_currentFourGLogTaskId}");

            // 停止倒计时定时器
            StopFourGLogCountdownTimer();

            // 立即更新UI状态（停止记录）
            IsRecordingFourGLog = false;
            // Local state resets at once without waiting for the device, so the button returns to
            // its start label immediately.
            FourGLogCountdown = "";

            // 通过任务管理器停止记录并更新任务状态
            if (!string.IsNullOrEmpty(_currentFourGLogTaskId))
            {
                // The device-side stop is delegated to the task manager using the saved task id;
                // if no start ever succeeded, only local state is reset.
                DownloadTaskManager.GetInstance().RequestFourGLogStop(_currentFourGLogTaskId!);
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError($"4G日志：OnStopFourGLogRecordCommand异常，设备SN: {CurrentDeviceModel?.Sn}", ex);
        }
    }

    /// <summary>
    /// 下载4G日志命令：创建任务并添加到下载中心（通过任务中心统一处理）
    /// </summary>
    private void OnDownloadFourGLogCommand(brireria.Core.Device.Model.Device.DeviceModel device)
    {
        try
        {
            // Like the start flow, the download needs a device and a folder; cancelling the dialog
            // creates no task.
            if (CurrentDeviceModel == null)
            {
                NLogHelper.LogWarn("4G日志：当前设备为空，无法下载");
                return;
            }

            string? selectedPath = SelectLogSavePath();
            if (selectedPath == null)
            {
                NLogHelper.LogInfo($"4G日志：用户取消选择路径，设备SN: {CurrentDeviceModel.Sn}");
                return;
            }

            NLogHelper.LogInfo($"4G日志：点击下载，创建任务并添加到下载中心，设备SN: {CurrentDeviceModel.Sn}，保存路径: {selectedPath}");

            // 创建任务并添加到下载任务管理器，触发下载中心刷新
            var taskItem = new CustomTask(null!)
            {
                TaskId = Guid.NewGuid().ToString(),
                TaskType = TaskType.FourGLog, // 4G日志类型
                TaskTime = DateTime.Now,
                DeviceSn = CurrentDeviceModel.Sn,
                DeviceName = CurrentDeviceModel.AliasName,
                TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_FourGLog") ?? "4G日志",
                TaskContent = iJsonConvert.SerializeObject(new Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadModel
                {
                    DownloadType = Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadType.FourGLog,
                    FileFolder = selectedPath,
                    FileName = "",
                    Duration = null
                }),
                TaskStatus = CustomTaskStatus.Queued
            };

            var downloadTaskManager = DownloadTaskManager.GetInstance();
            downloadTaskManager.AddTask(taskItem);
            // 发布消息以自动切换到下载中心
            MessageCenter.Instance.Publish(this, new MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.DownLoadTable));

            // After queuing, the button stays visible but disabled, and the report switch is
            // turned off, which also disables the record toggle unless a recording is running.
            CanDownloadFourGLog = false;
            IsFourGLogDownloadVisible = true;
            IsDownLoadFourGLog = false;
            NLogHelper.LogInfo($"4G日志：下载任务已创建并添加，TaskId: {taskItem.TaskId}，设备SN: {taskItem.DeviceSn}，保存路径: {selectedPath}，CanDownload=false，DownloadVisible=true");
        }
        catch (Exception ex)
        {
            // Errors are only logged here; unlike the start flow, no toast is shown to the user.
            NLogHelper.LogError($"4G日志：OnDownloadFourGLogCommand异常，设备SN: {CurrentDeviceModel?.Sn}", ex);
        }
    }
}
