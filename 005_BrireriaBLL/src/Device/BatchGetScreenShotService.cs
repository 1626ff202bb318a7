/*
 * Captures screen images from display devices, either as one-off manual grabs or as repeating
 * automatic captures fed through a background queue. GetScreenShotInfos must run first: it clears
 * every pending chain, starts the queue consumer if none is running, and then begins a callback
 * chain for each reachable device. Each chain reads the video source, then the display mode, then
 * the program state, and ends in OnScreenShot. All steps share _needRetryTasks, which maps a
 * device serial to the GUID of its one live chain. A step whose GUID is no longer stored there
 * stops, so replacing or removing the entry cancels that device's chain.
 */
using System.Collections.Concurrent;
using brireria.Core.Device;
using Brireria.Core.Device.Control.DisplayControl.Model;
using brireria.Core.Device.Control.DisplayEcho;
using brireria.Core.Device.Control.DisplayEcho.Model;
using Brireria.Core.Device.Control.JTTraffic;
using brireria.Core.Device.Control.VideoSource.Model;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.Model.JTTraffic;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Program.Model;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using BLL.Program;

namespace Brireria.Bll.Device
{
    /// <summary>
    /// A process-wide singleton reached through Instance. The queue, the GUID map and the
    /// cancellation source are shared by every device and every caller.
    /// </summary>
    public sealed class BatchGetScreenShotService : IDisposable
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default mode is thread-safe, so concurrent first calls to
        /// Instance still build one instance.
        /// </summary>
        private static readonly Lazy<BatchGetScreenShotService> _instance =
            new(() => new BatchGetScreenShotService());

        public static BatchGetScreenShotService Instance => _instance.Value;


        /// <summary>
        /// Upper bounds handed to ImageHelper.GetPicSize when the requested capture size is worked
        /// out from the device resolution.
        /// </summary>
        public const int MAX_SCREENSHOT_WIDTH = 1920;
        public const int MAX_SCREENSHOT_HEIGHT = 1080;

        // 回显固定接口返回图片大小
        public const int SCREENSHOT_WIDTH = 800;
        public const int SCREENSHOT_HEIGHT = 600;
        public const string SCREENSHOT_SUFFIX = "jpg";
        /// <summary>
        /// Pause between the end of one automatic capture and the re-queue of the next, in
        /// milliseconds: 1 * 1000 = 1000 ms.
        /// </summary>
        public const int RETRY_DELAY_MS = 1 * 1000;

        /// <summary>
        /// Pending automatic capture requests. Producers are AddRequest calls from device chains
        /// and retries; the single consumer is the loop in StartProcessingLoop.
        /// </summary>
        private readonly BlockingCollection<GetScreenShotTask> _requestQueue = new();
        /// <summary>
        /// Serial number to the GUID of that device's current chain. TryAdd never overwrites, so
        /// callers remove the old entry first, or RestartProcessingLoop clears the map, before
        /// registering a new GUID.
        /// </summary>
        private readonly ConcurrentDictionary<string, Guid> _needRetryTasks = new();
        /// <summary>
        /// Cancelled only by Dispose. It stops the processing loop, pending retry delays and
        /// in-flight GetScreenShotV2 calls.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();
        private bool _disposed;
        /// <summary>
        /// True while no processing loop is running. The loop body sets it false when it starts and
        /// true again when it exits, so RestartProcessingLoop starts a new loop only when needed.
        /// </summary>
        private bool _isNeedStartNewTask = true;

        private BatchGetScreenShotService()
        {
            
        }

        /// <summary>
        /// Builds the capture request from the device resolution, capped by the maximum constants,
        /// always asking for the jpg format.
        /// </summary>
        private ScreenShotRequestData GetScreenShotRequestData(DeviceModel deviceModel)
        {
            var (screenShotWidth, screenShotHeight) = ImageHelper.GetPicSize(
                   deviceModel.Width,
                   deviceModel.Height,
                   MAX_SCREENSHOT_WIDTH,
                   MAX_SCREENSHOT_HEIGHT);
            // A non-positive size from the helper falls back to the raw device size. For example,
            // a helper result of (0, 0) on a 640x480 device gives a request of 640x480 jpg.
            screenShotWidth = screenShotWidth > 0 ? screenShotWidth : deviceModel.Width;
            screenShotHeight = screenShotHeight > 0 ? screenShotHeight : deviceModel.Height;
            return new ScreenShotRequestData(screenShotWidth, screenShotHeight, SCREENSHOT_SUFFIX);
        }

        /// <summary>
        /// Takes one capture and awaits it directly instead of going through the queue. It returns
        /// whether the result was discarded as superseded or cancelled, and whether an image was
        /// stored. Calls from inside device chains do not await it.
        /// </summary>
        public async Task<(bool isCanceled, bool isSuccess)> GetScreenShot(DeviceModelScreenShotInfo deviceModelScreenShotInfo)
        {
            bool isCanceled = false;
            bool isSuccess = false;
            var deviceModel = deviceModelScreenShotInfo.DeviceModel;
            try
            {
                // A null model gets VersionLow and returns early. The finally block still runs,
                // but SupportsAutoScreenShot(null) is false, so no automatic chain starts.
                if (deviceModel == null)
                {
                    NLogHelper.LogInfo(LogModuleType.Device, "deviceModel is null");
                    deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.VersionLow, null);
                    return (isCanceled, isSuccess);
                }
                LogInfo(deviceModel, "开始手动获取屏幕截图");
                var controlRepos = new DeviceControlRepositories(deviceModel);
                if (controlRepos.DisplayEchoRepository == null)
                {
                    LogFailure(deviceModel, "DisplayEchoRepository is null");
                    deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.VersionLow, null);
                    return (isCanceled, isSuccess);
                }
                // Dropping the old entry first cancels any automatic chain for this device and
                // lets the following TryAdd register this call's GUID.
                RemoveGetScreenShotTask(deviceModelScreenShotInfo);
                var guid = Guid.NewGuid();
                _needRetryTasks.TryAdd(deviceModel.Sn, guid);
                var requestData = GetScreenShotRequestData(deviceModel);
                try
                {
                    var screenData = await controlRepos.DisplayEchoRepository
                        .GetScreenShotV2(requestData, _cts.Token);

                    // After the await, the result is kept only if this call's GUID is still the
                    // stored one. If another call replaced or removed it meanwhile, the image is
                    // dropped and the call counts as cancelled, which also skips the resume in
                    // finally.
                    if (!_cts.IsCancellationRequested && _needRetryTasks.Any(x => x.Key == deviceModel.Sn && x.Value == guid))
                    {
                        if (screenData != null)
                        {
                            LogInfo(deviceModel, $"手动GetScreenShot 成功 {GetHashCode()}");
                            deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.ManualScreenShot, screenData);
                            isSuccess = true;
                        }
                        else
                        {
                            // A null image leaves the previous screenshot state untouched; only a
                            // log line is written.
                            NLogHelper.LogInfo(LogModuleType.Device, $"{deviceModel.Sn} 手动GetScreenShot 失败 {GetHashCode()}");
                        }
                    }
                    else
                    {
                        NLogHelper.LogInfo(LogModuleType.Device, $"{deviceModel.Sn} 手动GetScreenShot 任务已被取消 {GetHashCode()}");
                        isCanceled = true;
                    }
                }
                catch (TaskCanceledException ex)
                {
                    // Cancelling _cts surfaces here from GetScreenShotV2. It is reported as
                    // cancelled rather than failed, so the finally block does not resume automatic
                    // capture.
                    NLogHelper.LogError(LogModuleType.Device, $"{deviceModel.Sn} 手动GetScreenShot 任务取消异常 {GetHashCode()}", ex);
                    isCanceled = true;
                }
                catch (Exception ex)
                {
                    // Any other exception leaves both flags false, so the finally block still
                    // tries to resume automatic capture.
                    NLogHelper.LogError(LogModuleType.Device, $"{deviceModel.Sn} 手动GetScreenShot 异常 {GetHashCode()}", ex);
                }
            }
            finally
            {
                // Runs on every exit path, including early returns, cancellation and exceptions.
                // When automatic capture is supported and enabled, this starts a fresh automatic
                // chain with a new GUID after each manual capture that was not canceled. That new
                // GUID then supersedes the one this call registered.
                if (!isCanceled)
                {
                    TryResumeAutoScreenShot(deviceModelScreenShotInfo);
                }
            }

            return (isCanceled, isSuccess);
        }

        /// <summary>
        /// Automatic capture needs both the device capability (Screenshots.IsSupport) and the
        /// application-wide IsAutoScreenShot setting. A null device, SFConfig or Screenshots entry
        /// yields false.
        /// </summary>
        private static bool SupportsAutoScreenShot(DeviceModel? deviceModel)
        {
            var screenshots = deviceModel?.SFConfig?.ConfigInfo.Screenshots;
            return screenshots != null && screenshots.IsSupport && Config.CommonAppConfig.IsAutoScreenShot;
        }

        /// <summary>
        /// Called after a manual capture. When automatic capture is allowed, it hands the device to
        /// AddGetScreenShotTask, which replaces the GUID and goes straight to OnScreenShot without
        /// re-reading the source or program state.
        /// </summary>
        private void TryResumeAutoScreenShot(DeviceModelScreenShotInfo deviceModelScreenShotInfo)
        {
            var deviceModel = deviceModelScreenShotInfo.DeviceModel;
            if (!SupportsAutoScreenShot(deviceModel))
            {
                return;
            }

            LogInfo(deviceModel!, "手动截图结束，恢复自动截图任务");
            AddGetScreenShotTask(deviceModel!, deviceModelScreenShotInfo);
        }

        /// <summary>
        /// Clears every registered chain, including those of devices absent from this list, and
        /// makes sure the queue consumer runs. It then returns one info object per input device, in
        /// input order. Offline, logged-out or unsupported devices get their final state at once;
        /// the rest receive theirs later from the callback chain, so the returned objects are still
        /// being filled after this method returns.
        /// </summary>
        public List<DeviceModelScreenShotInfo> GetScreenShotInfos(List<DeviceModel> deviceModels)
        {
            //先结束正在执行的任务
            RestartProcessingLoop();
            var list = new List<DeviceModelScreenShotInfo>();
            foreach (var deviceModel in deviceModels)
            {
                var deviceModelScreenShotInfo = new DeviceModelScreenShotInfo();
                list.Add(deviceModelScreenShotInfo);
                deviceModelScreenShotInfo.Name = deviceModel.AliasName;
                deviceModelScreenShotInfo.Sn = deviceModel.Sn;
                deviceModelScreenShotInfo.DeviceStatus = deviceModel.Status;
                deviceModelScreenShotInfo.DeviceModel = deviceModel;
                // The checks run in order and the first match wins. For example, an offline device
                // gets Offline even if it would also fail IsSupport, and no GUID is registered for
                // it.
                if (deviceModel.Status == DeviceStatus.Offline)
                {
                    LogFailure(deviceModel, "设备离线");
                    deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.Offline, null);
                    continue;
                }
                else if (deviceModel.Status == DeviceStatus.OnlineNotLogged)
                {
                    LogFailure(deviceModel, "设备在线未登录");
                    deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.LogOut, null);
                    continue;
                }
                else if (!deviceModel.IsSupport())
                {
                    LogFailure(deviceModel, "不支持的设备");
                    deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.VersionLow, null);
                    continue;
                }
                var supportedFunctionConfig = deviceModel.SFConfig;
                if (supportedFunctionConfig == null)
                {
                    LogFailure(deviceModel, "能力集为空 device.SFConfig == null");
                    deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.VersionLow, null);
                    continue;
                }
                var controlRepos = new DeviceControlRepositories(deviceModel);
                var guid = Guid.NewGuid();
                // The map was cleared by RestartProcessingLoop, so the first entry for a serial
                // registers its GUID. If the same serial appears twice in the input, the second
                // TryAdd fails, and that entry's chain stops at the GUID check in
                // GetCurrentSource.
                _needRetryTasks.TryAdd(deviceModel.Sn, guid);

                // Starts the asynchronous chain and moves on without waiting for it.
                GetCurrentSource(deviceModel, supportedFunctionConfig, controlRepos, deviceModelScreenShotInfo, guid);
            }
            return list;
        }

        /// <summary>
        /// Starts a fresh automatic chain for one device, skipping the source and program checks.
        /// It replaces any existing GUID for the serial, so an older chain for the same device
        /// stops at its next check.
        /// </summary>
        public void AddGetScreenShotTask(DeviceModel deviceModel, DeviceModelScreenShotInfo deviceModelScreenShotInfo)
        {
            if (deviceModel == null)
            {
                NLogHelper.LogError(LogModuleType.Device, "AddGetScreenShotTask deviceModel is null");
                return;
            }
            var controlRepos = new DeviceControlRepositories(deviceModel);
            RemoveGetScreenShotTask(deviceModelScreenShotInfo);
            var guid = Guid.NewGuid();
            _needRetryTasks.TryAdd(deviceModel.Sn, guid);
            OnScreenShot(deviceModel, controlRepos, deviceModelScreenShotInfo, guid);
        }

        // 移除自动截图任务（截图为空或者快速切源时使用，避免无效截图和网络拥塞）
        public void RemoveGetScreenShotTask(DeviceModelScreenShotInfo deviceModelScreenShotInfo)
        {
            // Without a serial there is no map key, so nothing is removed.
            if (deviceModelScreenShotInfo.Sn == null)
            {
                return;
            }
            // Removing the entry stops that device's chain at its next GUID check, including
            // queued captures and pending retries, because ProcessResult and HandleRetry test the
            // same entry.
            _needRetryTasks.TryRemove(deviceModelScreenShotInfo.Sn, out _);
        }

        /// <summary>
        /// Decides how to capture from the playback state cached from the web socket instead of
        /// asking the device. It applies only to devices already known to show an internal source,
        /// and it registers a new GUID before any capture starts.
        /// </summary>
        public void RefreshScreenShotFromWebSocketCache(DeviceModel deviceModel, DeviceModelScreenShotInfo deviceModelScreenShotInfo)
        {
            if (deviceModel == null || string.IsNullOrEmpty(deviceModel.Sn))
            {
                NLogHelper.LogError(LogModuleType.Device, "RefreshScreenShotFromWebSocketCache deviceModel is null");
                return;
            }
            if (deviceModel.SFConfig == null)
            {
                deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.VersionLow, null);
                return;
            }
            // External sources, or sources not yet classified, keep their current state; nothing
            // is captured and the GUID entry is left as it was.
            if (!deviceModelScreenShotInfo.IsInternalSource)
            {
                return;
            }
            var controlRepos = new DeviceControlRepositories(deviceModel);
            RemoveGetScreenShotTask(deviceModelScreenShotInfo);
            var guid = Guid.NewGuid();
            _needRetryTasks.TryAdd(deviceModel.Sn, guid);

            // The cached event type is classified against single-region, multi-region and program
            // play (playing) and pause play (paused). A traffic-monitoring device with a non-empty
            // cached region play list also counts as playing.
            var playEventType = deviceModelScreenShotInfo.CachedPlayEventPlayType;
            bool hasPlayback = playEventType == (int)PlayEventPlayType.EVO_PLAY_EVENT_TYPE_SINGLE_REGION_PLAY
                || playEventType == (int)PlayEventPlayType.EVO_PLAY_EVENT_TYPE_MULT_REGION_PLAY
                || playEventType == (int)PlayEventPlayType.EVO_PLAY_EVENT_TYPE_PROGRAM_PLAY;
            bool hasPaused = playEventType == (int)PlayEventPlayType.EVO_PLAY_EVENT_TYPE_PAUSE_PLAY;
            bool hasTrafficPartial = IsTrafficMonitoringDevice(deviceModel)
                && deviceModelScreenShotInfo.CachedRegionPlayListFromWebSocket is { Count: > 0 };

            if (hasPlayback || hasTrafficPartial)
            {
                LogInfo(deviceModel, "WS 缓存：节目或局部更新在播，获取屏幕截图");
                OnScreenShot(deviceModel, controlRepos, deviceModelScreenShotInfo, guid);
                return;
            }

            // For a paused state, the manual capture is started without awaiting. It replaces the
            // GUID registered above, and its finally block may start a new automatic chain.
            if (hasPaused)
            {
                LogInfo(deviceModel, "WS 缓存：暂停，手动截图");
                GetScreenShot(deviceModelScreenShotInfo);
                return;
            }

            // Traffic devices that have never received a region play list fall back to reading the
            // partial-update file list. That read marks the flag as received, so later refreshes
            // on this info skip this branch while the flag stays true.
            if (IsTrafficMonitoringDevice(deviceModel)
                && !deviceModelScreenShotInfo.HasReceivedRegionPlayListFromWebSocket)
            {
                LogInfo(deviceModel, "WS 缓存为空且尚未收到过局部更新快照，交通设备回退 GetFileNameList(PartialUpdate) 初始化局部判定");
                EvaluatePlaybackWhenNoProgramPlaying(deviceModel, controlRepos, deviceModelScreenShotInfo, guid);
                return;
            }

            LogInfo(deviceModel, "WS 缓存：无节目/局部播放，继续获取屏幕截图");
            OnScreenShot(deviceModel, controlRepos, deviceModelScreenShotInfo, guid);
        }

        /// <summary>
        /// First step of a device chain: reads the current video source, using V2 or V1 depending
        /// on the capability flag. It passes the result to the matching check method, and any
        /// failed or empty reply sets the state to None.
        /// </summary>
        private void GetCurrentSource(DeviceModel device, SupportedFunctionConfig supportedFunctionConfig, DeviceControlRepositories controlRepos, DeviceModelScreenShotInfo deviceModelScreenShotInfo, Guid guid)
        {
            // This is the first GUID check of the chain. The callbacks below do not check again;
            // the next check is in GetScreenState.
            if (!_needRetryTasks.Any(x => x.Key == device.Sn && x.Value == guid))
            {
                LogFailure(device, $"GetCurrentSource 任务已取消 {deviceModelScreenShotInfo.GetHashCode()}");
                return;
            }
            LogInfo(device, "开始获取当前源");
            if (controlRepos.VideoSourceRepository == null)
            {
                LogFailure(device, "VideoSourceRepository is null");
                deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.VersionLow, null);
                return;
            }
            if (supportedFunctionConfig.ConfigInfo.VideoSource.VideoVersion2)
            {
                LogInfo(device, "开始获取V2版本当前源");
                controlRepos.VideoSourceRepository.GetALLVideoSourceInfo(result =>
                {
                    if (result != null && result.IsSuccess)
                    {
                        var allVideoSourceInfo = result.Data;
                        if (allVideoSourceInfo != null)
                        {
                            // The current source is the list entry whose SourceNum equals
                            // CurrentSource. If nothing matches, null is passed on and
                            // CheckVideoSourceV2 sets the state to None.
                            var currentVideoSource = allVideoSourceInfo!.VideoSourceList.FirstOrDefault(x => x.SourceNum == allVideoSourceInfo!.CurrentSource);
                            CheckVideoSourceV2(currentVideoSource, device, supportedFunctionConfig, controlRepos, deviceModelScreenShotInfo, guid);
                            return;
                        }
                    }
                    LogFailure(device, "GetALLVideoSourceInfo " + result?.Message);
                    deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.None, null);
                });
            }
            else
            {
                LogInfo(device, "开始获取V1版本当前源");
                controlRepos.VideoSourceRepository.GetHDMIConfig(result =>
                {
                    if (result != null && result.IsSuccess)
                    {
                        var videoSource = result.Data;
                        if (videoSource != null)
                        {
                            CheckVideoSourceV1(videoSource, device, supportedFunctionConfig, controlRepos, deviceModelScreenShotInfo, guid);
                            return;
                        }
                    }
                    LogFailure(device, "GetHDMIConfig " + result?.Message);
                    deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.None, null);
                });
            }
        }


        /// <summary>
        /// Records whether the current V2 source is internal and marks the source condition ready.
        /// Only internal sources continue to the screen-state step; external ones are reported as
        /// OutsideSource with the source name.
        /// </summary>
        private void CheckVideoSourceV2(VideoSourceInfo? videoSource, DeviceModel device, SupportedFunctionConfig supportedFunctionConfig, DeviceControlRepositories controlRepos, DeviceModelScreenShotInfo deviceModelScreenShotInfo, Guid guid)
        {
            if (videoSource == null)
            {
                LogFailure(device, "videoSource == null");
                deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.None, null);
                return;
            }
            deviceModelScreenShotInfo.IsInternalSource = videoSource.IsInternalSource;
            // The source half of the ready conditions is marked for external sources as well as
            // internal ones.
            deviceModelScreenShotInfo.MarkSourceConditionReady();
            if (videoSource!.IsInternalSource)
            {
                LogInfo(device, "内部源：获取屏幕状态");
                GetScreenState(device, supportedFunctionConfig, controlRepos, deviceModelScreenShotInfo, guid);
            }
            else
            {
                LogInfo(device, "外部源：回显界面");
                deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.OutsideSource, null, videoSource.Name);
            }
        }

        /// <summary>
        /// The V1 counterpart of CheckVideoSourceV2. It has no source name to report, so an
        /// external source is always labelled "HDMI 1".
        /// </summary>
        private void CheckVideoSourceV1(VideoSourceConfigData? videoSource, DeviceModel device, SupportedFunctionConfig supportedFunctionConfig, DeviceControlRepositories controlRepos, DeviceModelScreenShotInfo deviceModelScreenShotInfo, Guid guid)
        {
            if (videoSource == null)
            {
                LogFailure(device, "videoSource == null");
                deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.None, null);
                return;
            }
            // The code treats a VideoSource value of 0 as the internal source; any other value is
            // handled as external.
            deviceModelScreenShotInfo.IsInternalSource = videoSource!.VideoSource == 0;
            deviceModelScreenShotInfo.MarkSourceConditionReady();
            if (videoSource.VideoSource == 0)
            {
                LogInfo(device, "内部源：获取屏幕状态");
                GetScreenState(device, supportedFunctionConfig, controlRepos, deviceModelScreenShotInfo, guid);
            }
            else
            {
                LogInfo(device, "外部源：回显界面");
                deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.OutsideSource, null, "HDMI 1");
            }
        }

        /// <summary>
        /// Reads the display control mode to choose the next step. Devices without display-control
        /// support go straight to the program-state step, and a failed read sets the state to None.
        /// </summary>
        private void GetScreenState(DeviceModel device, SupportedFunctionConfig supportedFunctionConfig, DeviceControlRepositories controlRepos, DeviceModelScreenShotInfo deviceModelScreenShotInfo, Guid guid)
        {
            if (!_needRetryTasks.Any(x => x.Key == device.Sn && x.Value == guid))
            {
                LogFailure(device, $"GetScreenState 任务已取消 {deviceModelScreenShotInfo.GetHashCode()}");
                return;
            }
            LogInfo(device, "开始获取屏幕状态");
            // Without the display-control capability, the mode read is skipped and this step
            // defers entirely to GetProgramState.
            if (!supportedFunctionConfig.ConfigInfo.Displaycontrol)
            {
                LogInfo(device, "不支持获取屏幕状态：获取节目状态");
                GetProgramState(device, controlRepos, deviceModelScreenShotInfo, guid);
                return;
            }
            if (controlRepos.DisplayControlRepository == null)
            {
                LogFailure(device, "DisplayControlRepository is null");
                deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.VersionLow, null);
                return;
            }
            controlRepos.DisplayControlRepository.GetDisplayControlMode(result =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    // In normal mode, the choice of next step depends on whether both ready
                    // conditions are already set. Any other mode captures immediately without
                    // looking at program state.
                    if (result.Data.State == (uint)DisplayControlMode.EVO_DISPLAY_CONTROL_MODE_NORMAL)
                    {
                        // When both the source and play conditions are ready, the cached play
                        // event decides the next step and the device program state is not read
                        // again. Only a paused state differs: it leads to a manual capture, while
                        // every other case leads to OnScreenShot.
                        if (deviceModelScreenShotInfo.AreScreenshotConditionsReady)
                        {
                            var playEventType = deviceModelScreenShotInfo.CachedPlayEventPlayType;
                            bool hasPlayback = playEventType == (int)PlayEventPlayType.EVO_PLAY_EVENT_TYPE_SINGLE_REGION_PLAY
                                || playEventType == (int)PlayEventPlayType.EVO_PLAY_EVENT_TYPE_MULT_REGION_PLAY
                                || playEventType == (int)PlayEventPlayType.EVO_PLAY_EVENT_TYPE_PROGRAM_PLAY;
                            bool hasPaused = playEventType == (int)PlayEventPlayType.EVO_PLAY_EVENT_TYPE_PAUSE_PLAY;
                            bool hasTrafficPartial = IsTrafficMonitoringDevice(device)
                                && deviceModelScreenShotInfo.CachedRegionPlayListFromWebSocket is { Count: > 0 };

                            if (hasPlayback || hasTrafficPartial)
                            {
                                LogInfo(device, "双条件就绪：跳过节目状态回读，直接获取屏幕截图");
                                OnScreenShot(device, controlRepos, deviceModelScreenShotInfo, guid);
                                return;
                            }

                            // The manual capture replaces this chain's GUID. If automatic capture
                            // is supported, its finally block then starts a new chain through
                            // AddGetScreenShotTask.
                            if (hasPaused)
                            {
                                LogInfo(device, "双条件就绪：暂停状态仅触发手动截图");
                                GetScreenShot(deviceModelScreenShotInfo);
                                return;
                            }

                            LogInfo(device, "双条件就绪：无节目播放，继续获取屏幕截图");
                            OnScreenShot(device, controlRepos, deviceModelScreenShotInfo, guid);
                            return;
                        }

                        LogInfo(device, "屏幕状态为正常显示：获取节目状态");
                        GetProgramState(device, controlRepos, deviceModelScreenShotInfo, guid);
                    }
                    else
                    {
                        LogInfo(device, "屏幕状态为黑屏或者测试画面：获取屏幕截图");
                        OnScreenShot(device, controlRepos, deviceModelScreenShotInfo, guid);
                    }
                }
                else
                {
                    LogFailure(device, "GetDisplayControlMode " + result?.Message);
                    deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.None, null);
                }
            });
        }

        /// <summary>
        /// Decides how to capture from the device program state. Devices with PlayManager.Playing
        /// support are asked through GetPlayState, and the rest through the program list. The
        /// outcomes are playing (automatic capture), stopped (one manual capture) or neither (the
        /// no-program evaluation).
        /// </summary>
        private void GetProgramState(DeviceModel device, DeviceControlRepositories controlRepos, DeviceModelScreenShotInfo deviceModelScreenShotInfo, Guid guid)
        {
            if (!_needRetryTasks.Any(x => x.Key == device.Sn && x.Value == guid))
            {
                LogFailure(device, $"GetProgramState 任务已取消 {deviceModelScreenShotInfo.GetHashCode()}");
                return;
            }
            LogInfo(device, "开始获取节目状态");
            if (controlRepos.DeviceProgramRepository == null)
            {
                LogFailure(device, "DeviceProgramRepository is null");
                deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.VersionLow, null);
                return;
            }
            // The equality with true treats a missing SFConfig, ConfigInfo or PlayManager the same
            // as false, so such devices use the program-list path.
            if (device.SFConfig?.ConfigInfo?.PlayManager?.Playing == true)
            {
                LogInfo(device, "设备支持 Playing，使用 GetPlayState 接口");
                // The continuation runs whether GetPlayState faulted or not. A faulted or
                // unsuccessful call is treated like "nothing playing" and does not mark the play
                // condition ready.
                controlRepos.DeviceProgramRepository.GetPlayState()
                    .ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            LogFailure(device, "GetPlayState 异常: " + t.Exception?.GetBaseException().Message);
                            EvaluatePlaybackWhenNoProgramPlaying(device, controlRepos, deviceModelScreenShotInfo, guid);
                            return;
                        }
                        var result = t.Result;
                        if (result == null || !result.IsSuccess)
                        {
                            LogFailure(device, "GetPlayState 失败: " + result?.Message);
                            EvaluatePlaybackWhenNoProgramPlaying(device, controlRepos, deviceModelScreenShotInfo, guid);
                            return;
                        }
                        var data = result.Data;
                        if (data != null && data.statusCode == (uint)ProgramStatusCode.PROGRAM_STATUS_PLAYING)
                        {
                            deviceModelScreenShotInfo.MarkPlayConditionReady();
                            LogInfo(device, "有节目正在播放，获取屏幕截图");
                            OnScreenShot(device, controlRepos, deviceModelScreenShotInfo, guid);
                        }
                        else if (data != null && data.statusCode == (uint)ProgramStatusCode.PROGRAM_STATUS_STOP)
                        {
                            // A stopped program leads to a one-off manual capture instead of the
                            // repeating queue. That capture may then resume automatic capture
                            // through its finally block.
                            deviceModelScreenShotInfo.MarkPlayConditionReady();
                            LogFailure(device, "没有节目正在播放，有节目暂停中，手动截图");
                            GetScreenShot(deviceModelScreenShotInfo);
                        }
                        else
                        {
                            deviceModelScreenShotInfo.MarkPlayConditionReady();
                            LogFailure(device, "没有节目播放");
                            EvaluatePlaybackWhenNoProgramPlaying(device, controlRepos, deviceModelScreenShotInfo, guid);
                        }
                    });
                return;
            }
            // Without Playing support, state is derived from the full program list. The list path
            // marks the play condition ready on every outcome, including a failed request.
            NormalSingleton<DeviceProgramManager>.Instance.GetDeviceProgramList(result =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    // A missing list is read as empty. Playing takes priority over stopped: a list
                    // holding both a playing and a stopped program goes to automatic capture.
                    var programInfos = result.Data.programInfos ?? new List<ProgramInfo>();
                    if (programInfos.Any(x => x.statusCode == (uint)ProgramStatusCode.PROGRAM_STATUS_PLAYING))
                    {
                        deviceModelScreenShotInfo.MarkPlayConditionReady();
                        LogInfo(device, "有节目正在播放，获取屏幕截图");
                        OnScreenShot(device, controlRepos, deviceModelScreenShotInfo, guid);
                    }
                    else if (programInfos.Any(x => x.statusCode == (uint)ProgramStatusCode.PROGRAM_STATUS_STOP))
                    {
                        deviceModelScreenShotInfo.MarkPlayConditionReady();
                        LogFailure(device, "没有节目正在播放，有节目暂停中，手动截图");
                        GetScreenShot(deviceModelScreenShotInfo);
                    }
                    else
                    {
                        deviceModelScreenShotInfo.MarkPlayConditionReady();
                        EvaluatePlaybackWhenNoProgramPlaying(device, controlRepos, deviceModelScreenShotInfo, guid);
                    }
                }
                else
                {
                    deviceModelScreenShotInfo.MarkPlayConditionReady();
                    LogFailure(device, "GetDeviceProgramList " + result?.Message);
                    EvaluatePlaybackWhenNoProgramPlaying(device, controlRepos, deviceModelScreenShotInfo, guid);
                }
            }, device);
        }

        /// <summary>
        /// The equality with true makes any missing link in SFConfig, ConfigInfo or Traffic count
        /// as not a traffic-monitoring device.
        /// </summary>
        private static bool IsTrafficMonitoringDevice(DeviceModel device)
        {
            return device.SFConfig?.ConfigInfo?.Traffic?.Monitoring_Control == true;
        }

        /// <summary>
        /// Final decision when no program is playing. Non-traffic devices capture at once; traffic
        /// devices first read the partial-update file list. Every branch that passes the GUID check
        /// ends in OnScreenShot.
        /// </summary>
        private void EvaluatePlaybackWhenNoProgramPlaying(
            DeviceModel device,
            DeviceControlRepositories controlRepos,
            DeviceModelScreenShotInfo deviceModelScreenShotInfo,
            Guid guid)
        {
            // Set before any branch, so every path through here counts as having seen region play
            // data for the web-socket refresh logic.
            deviceModelScreenShotInfo.HasReceivedRegionPlayListFromWebSocket = true;

            if (!IsTrafficMonitoringDevice(device))
            {
                LogInfo(device, "没有节目播放，继续获取屏幕截图");
                OnScreenShot(device, controlRepos, deviceModelScreenShotInfo, guid);
                return;
            }

            if (controlRepos.JTRepository == null)
            {
                LogFailure(device, "JTRepository is null，无法回读局部更新，继续获取屏幕截图");
                OnScreenShot(device, controlRepos, deviceModelScreenShotInfo, guid);
                return;
            }

            // The GUID is checked inside the callback because the file-list reply can arrive after
            // the chain has been replaced or removed.
            controlRepos.JTRepository.GetFileNameList(
                JtFileType.PartialUpdate,
                jtResult =>
                {
                    if (!_needRetryTasks.Any(x => x.Key == device.Sn && x.Value == guid))
                    {
                        LogFailure(device, $"EvaluatePlaybackWhenNoProgramPlaying 任务已取消 {deviceModelScreenShotInfo.GetHashCode()}");
                        return;
                    }

                    // Partial content counts only when the outer call, the inner reply and a
                    // non-empty FileNames array all succeed. Both outcomes still go on to
                    // OnScreenShot; the result only changes the log message.
                    bool hasPartial = jtResult != null && jtResult.IsSuccess
                        && jtResult.Data != null && jtResult.Data.IsSuccess
                        && jtResult.Data.FileNames != null
                        && jtResult.Data.FileNames.Length > 0;

                    if (hasPartial)
                    {
                        LogInfo(device, "交通设备：无节目但 GetFileNameList(PartialUpdate) 有局部条目，获取屏幕截图");
                        OnScreenShot(device, controlRepos, deviceModelScreenShotInfo, guid);
                        return;
                    }

                    LogInfo(device, "没有节目播放，继续获取屏幕截图");
                    OnScreenShot(device, controlRepos, deviceModelScreenShotInfo, guid);
                });
        }

        /// <summary>
        /// End of every chain: re-checks the GUID, then either takes one manual capture or queues a
        /// repeating automatic capture.
        /// </summary>
        private void OnScreenShot(DeviceModel device, DeviceControlRepositories controlRepos, DeviceModelScreenShotInfo deviceModelScreenShotInfo, Guid guid)
        {
            if (!_needRetryTasks.Any(x => x.Key == device.Sn && x.Value == guid))
            {
                LogFailure(device, $"GetProgramState 任务已取消 {deviceModelScreenShotInfo.GetHashCode()}");
                return;
            }
            // This is the same condition as SupportsAutoScreenShot. When it fails, a single
            // awaited-nowhere manual capture runs, and its finally block finds automatic capture
            // unsupported, so nothing repeats.
            if (device.SFConfig?.ConfigInfo.Screenshots == null || !device.SFConfig.ConfigInfo.Screenshots.IsSupport || !Config.CommonAppConfig.IsAutoScreenShot)
            {
                LogInfo(device, "不支持自动获取屏幕截图，手动获取一次");
                GetScreenShot(deviceModelScreenShotInfo);
            }
            else
            {
                LogInfo(device, "开始自动获取屏幕截图");
                if (controlRepos.DisplayEchoRepository == null)
                {
                    LogFailure(device, "DisplayEchoRepository is null");
                    deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.VersionLow, null);
                    return;
                }
                // The request size is computed once here and reused unchanged by every retry of
                // this chain.
                var requestData = GetScreenShotRequestData(device);
                AddRequest(
                    controlRepos.DisplayEchoRepository,
                   requestData,
                   device,
                   deviceModelScreenShotInfo,
                   guid);
            }
        }

        /// <summary>
        /// Wraps one capture in a queue item. The item's callback closes over the chain's GUID,
        /// repository and request, so ProcessResult and later retries reuse them.
        /// </summary>
        private void AddRequest(
            IDisplayEchoRepository repository,
            ScreenShotRequestData requestData,
            DeviceModel device, 
            DeviceModelScreenShotInfo deviceModelScreenShotInfo,
            Guid guid)

        {
            // The callback is the only link from the queue back to this chain. ProcessTaskAsync
            // invokes it with the image bytes, or with null on failure or cancellation.
            var task = new GetScreenShotTask(
                repository,
                requestData,
                device,
                result => ProcessResult(result, device, repository, requestData, deviceModelScreenShotInfo, guid),
                guid);

            // The collection is unbounded, so TryAdd does not wait for space; a false result means
            // the item was not queued and this chain stops here.
            if (_requestQueue.TryAdd(task))
                LogInfo(device, $"Screenshot queued Success guid={guid} state={ deviceModelScreenShotInfo.ScreenShotState}");
            else
                LogFailure(device, "Screenshot queued Failed");
        }

        /// <summary>
        /// Handles one automatic capture result. It checks the GUID again, stores a non-null image,
        /// and always schedules the next capture, so a live chain keeps refreshing until its entry
        /// is removed or replaced.
        /// </summary>
        private void ProcessResult(
            byte[]? result,
            DeviceModel device,
            IDisplayEchoRepository repository,
            ScreenShotRequestData requestData,
            DeviceModelScreenShotInfo deviceModelScreenShotInfo,
            Guid guid)
        {
            try
            {
                if (!_needRetryTasks.Any(x => x.Key == device.Sn && x.Value == guid))
                {
                    LogFailure(device, $"Screenshot Get 任务已取消 {deviceModelScreenShotInfo.GetHashCode()}");
                    return;
                }
                // A null result leaves the last stored screenshot in place instead of clearing it.
                if (result != null)
                {
                    deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.ScreenShot, result);
                    LogInfo(device, $"Screenshot Get Success guid={guid} bytes={result.Length} state={deviceModelScreenShotInfo.ScreenShotState} {deviceModelScreenShotInfo.GetHashCode()}");
                }
                else
                {
                    LogFailure(device, $"Screenshot Get Failed guid={guid}");
                }
                // A retry is scheduled after both success and failure; the repeat is what keeps
                // the automatic screenshot updating.
                HandleRetry(device, repository, requestData, deviceModelScreenShotInfo, guid);
            }
            catch (Exception ex)
            {
                LogError("Screenshot Get Exception", ex);
            }
        }

        /// <summary>
        /// Re-queues the same request after RETRY_DELAY_MS while the chain's GUID is still current.
        /// The next capture therefore starts at least one second after the previous one finished.
        /// </summary>
        private void HandleRetry(
            DeviceModel device,
            IDisplayEchoRepository repository,
            ScreenShotRequestData requestData,
            DeviceModelScreenShotInfo deviceModelScreenShotInfo,
            Guid guid)

        {
            // ContinueWith without options also runs when the delay is cancelled, which is why the
            // continuation checks _cts itself before re-queuing.
            Task.Delay(RETRY_DELAY_MS, _cts.Token)
                .ContinueWith(_ =>
                {
                    // After Dispose has cancelled _cts, the retry ends here and the queue is not
                    // touched.
                    if (_cts.IsCancellationRequested)
                    {
                        LogInfo(device, "Screenshot retry cancelled");
                        return;
                    }
                    // A GUID replaced or removed during the one-second wait ends the repetition
                    // quietly.
                    if (_needRetryTasks.Any(x => x.Key == device.Sn && x.Value == guid))
                    {
                        AddRequest(repository, requestData, device, deviceModelScreenShotInfo, guid);
                    }
                    else
                    {
                        LogInfo(device, "Screenshot retry cancelled");
                    }

                }, TaskScheduler.Default);
        }

        /// <summary>
        /// Starts the single background consumer of _requestQueue. Items queued before it starts
        /// simply wait in the collection.
        /// </summary>
        private void StartProcessingLoop()
        {
            Task.Run(() =>
            {
                // The flag is cleared inside the task body, when the loop actually begins, and
                // restored on exit so RestartProcessingLoop can start a new loop later.
                _isNeedStartNewTask = false;
                while (!_cts.IsCancellationRequested)
                {
                    try
                    {
                        // Take blocks until an item arrives or _cts is cancelled. Cancellation
                        // throws OperationCanceledException, which ends the loop.
                        var task = _requestQueue.Take(_cts.Token);
                        // Not awaited: the capture is started and the loop takes the next item at
                        // once, so several captures for different devices can be in flight
                        // together.
                        ProcessTaskAsync(task);
                    }
                    catch (OperationCanceledException ocex)
                    {
                        LogError("正常退出 ocex: ", ocex);
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other error is logged and the loop keeps running.
                        LogError("Processing error: ", ex);
                    }
                }
                _isNeedStartNewTask = true;
            }, _cts.Token);
        }

        /// <summary>
        /// Cancels every device chain by clearing the GUID map. Queued items and pending retries
        /// find no matching entry and stop. A new consumer is started only if none is running.
        /// </summary>
        public void RestartProcessingLoop()
        {
            NLogHelper.LogInfo(LogModuleType.Device, "RestartProcessingLoop start");
            _needRetryTasks.Clear();
            if (_isNeedStartNewTask)
            {
                StartProcessingLoop();
            }
            NLogHelper.LogInfo(LogModuleType.Device, "RestartProcessingLoop end");
        }


        /// <summary>
        /// Runs one queued capture. The callback receives the image only when GetScreenShotV2
        /// completed successfully, and null when it faulted or was cancelled.
        /// </summary>
        private void ProcessTaskAsync(GetScreenShotTask task)
        {
            try
            {
                // The continuation is not awaited. ProcessResult, and from it the retry, run when
                // the device replies, not inside the processing loop.
                task.Repository.GetScreenShotV2(task.RequestData, _cts.Token)
                    .ContinueWith(screenShotTask => task.Callback.Invoke(screenShotTask.IsCompletedSuccessfully ? screenShotTask.Result : null));
            }
            catch (Exception ex)
            {
                LogError("Screenshot failed: ", ex);
                // A synchronous throw from GetScreenShotV2 is reported to the chain as a null
                // result, so ProcessResult still schedules the retry.
                task.Callback.Invoke(null);
            }
        }

        /// <summary>
        /// Shuts down the singleton's shared machinery; the _disposed flag makes repeated calls do
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            // Cancellation comes before disposal so the blocked Take, the pending retry delays and
            // in-flight captures observe the token first.
            _cts.Cancel();
            _cts.Dispose();
            _requestQueue.Dispose();
            _disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Routine progress goes to debug level and failures to info level, each prefixed with the
        /// device serial.
        /// </summary>
        private static void LogInfo(DeviceModel device, string message) => NLogHelper.LogDebug(LogModuleType.Device, device.Sn + "：" + message);

        private static void LogFailure(DeviceModel device, string message) => NLogHelper.LogInfo(LogModuleType.Device, device.Sn + "：" + message);

        private static void LogError(string message, Exception? exception = null) => NLogHelper.LogError(LogModuleType.Device, message, exception);

        // 使用readonly struct替代class
        private readonly struct GetScreenShotTask
        {
            public GetScreenShotTask(
                IDisplayEchoRepository repository,
                ScreenShotRequestData requestData,
                DeviceModel device,
                Action<byte[]?> callback,
                Guid guid)
            {
                Repository = repository;
                RequestData = requestData;
                Device = device;
                Callback = callback;
                Guid = guid;
            }

            /// <summary>
            /// Carries everything ProcessTaskAsync needs to start one capture and report its result
            /// back through Callback.
            /// </summary>
            public IDisplayEchoRepository Repository { get; }
            public ScreenShotRequestData RequestData { get; }
            public DeviceModel Device { get; }
            public Action<byte[]?> Callback { get; }
            public Guid Guid { get; }
        }
    }
}
