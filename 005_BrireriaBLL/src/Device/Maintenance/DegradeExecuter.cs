/*
 * Runs an OS downgrade through the shared upgrade flow. It checks the device config, has the
 * device verify the package with an excutionType=DEMOTE marker, and sends the command as
 * UpdateType.DEMOTE. Progress then comes either from WebSocket upgrade_status messages or from
 * HTTP OTA state polling, chosen by Demote.IsReportWs. Both paths treat the Restarting stage as
 * success: they report full progress and success, stop listening and cancel timers, then wait for
 * the device to go offline before marking UpgradeReboot. A DeviceStatusChanged subscription runs
 * alongside. If the device goes offline and does not return as OnlineNotLogged within 60 seconds,
 * it reports UnknownFailed. Separate 20-minute timers guard against WebSocket silence and against
 * the fallback path.
 */
using Brireria.Core.Device.Control.Upgrade.Local;
using Brireria.Core.Device.Control.Upgrade.Online;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Base.MessageCenter;
using Brireria.Base.Network.WebSocket;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Model.Upgrade;
using brireria.Core.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Upgrade;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Brireria.Core.Device.Model.Upgrade.UpgradeParameter;

namespace Brireria.Bll.Device.Maintenance;

/// <summary>
/// 降级执行器
/// </summary>
public class DegradeExecuter : AbsUpgradeExecuter
{
    /// <summary>
    /// Set when Restarting is seen; together with the next flag, it makes the next
    /// online-to-offline event count as the expected reboot rather than a failure.
    /// </summary>
    private bool _pendingUpgradeReboot = false;
    private bool _upgradeRebootConfirmed = false;
    /// <summary>
    /// Set when a WebSocket update completes. The next status event for this device then
    /// unsubscribes, and no UnknownFailed is reported. OnDeviceModelChanged clears it.
    /// </summary>
    private bool _upgradeFinished = false;
    /// <summary>
    /// Shared by the WebSocket silence timer and the fallback timer.
    /// </summary>
    private const int TIMEOUT_MINUTES = 20; // 降级监听消息响应超时时间（分钟）
    /// <summary>降级校验写入描述信息的字段名</summary>
    private const string DEGRADE_VERIFICATION_KEY = "excutionType";
    private const string DEGRADE_VERIFICATION_VALUE = "DEMOTE";
    /// <summary>
    /// Cancelled when the device comes back online during the 60-second wait, and replaced once
    /// cancelled.
    /// </summary>
    private CancellationTokenSource _cts = new CancellationTokenSource();
    /// <summary>
    /// Last status seen, compared with incoming status to detect offline and online edges;
    /// GetUpgradeProgress overwrites the initial value.
    /// </summary>
    private DeviceStatus _deviceStatus = DeviceStatus.OnlineLogged;
    private CancellationTokenSource? _subscribeTimeoutCts; // 订阅消息响应超时检测取消令牌源
    private CancellationTokenSource? _degradeFallbackTimeoutCts;
    /// <summary>
    /// Restarted on every matching message, so the timeout counts from the last message rather than
    /// from subscription.
    /// </summary>
    private Stopwatch? _callbackStopwatch; // 消息响应耗时计时器

    public DegradeExecuter(DeviceModel deviceModel, Task<string>? getMd5Task = null) : base(deviceModel, getMd5Task)
    {

    }

    /// <summary>
    /// 先请求APP验证FW升级包是否可以升级
    /// </summary>
    public async Task<CheckIsCanUpgradeResult> CheckIsCanDegrade(string descriptionInfo, List<string> supportProducts)
    {
        // 设备支持 OS 降级或配置了 Demote 上报时才向设备发校验
        if (_deviceModel.SFConfig?.ConfigInfo.DEMOTEOS != true && _deviceModel.SFConfig?.ConfigInfo.Demote?.IsReportWs != true)
        {
            NLogHelper.LogInfo(LogModuleType.Device, $"{_deviceModel.Sn} DEMOTEOS=false，设备不支持 OS 降级；Demote:{_deviceModel.SFConfig?.ConfigInfo.Demote}");
            // Returns None without asking the device unless DEMOTEOS or Demote.IsReportWs is true;
            // DEMOTEOS true on its own is enough to proceed.
            return CheckIsCanUpgradeResult.None;
        }
        // 指定传入升级文件路径综合校验：上报 excutionType=DEMOTE
        descriptionInfo = iJsonConvert.SetJsonValue(descriptionInfo, DEGRADE_VERIFICATION_KEY, DEGRADE_VERIFICATION_VALUE);
        return await Verification(descriptionInfo);
    }

    public override void OnUpgrade(BaseUpgradeRequest baseUpgradeRequest, UpgradeCallback upgradeCallback)
    {
        // The second flag is true here, unlike in ApkInstallExecuter.
        Upgrade(baseUpgradeRequest, upgradeCallback, false, true);
    }

    /// <summary>
    /// The device-status listener is set up before choosing a path, so it is active on every branch
    /// below, including the early failures.
    /// </summary>
    protected override void GetUpgradeProgress(UpgradeCallback upgradeCallback, bool isSystemPackage, string version, bool isOnlineTrigger = false, bool isLocalUpgrade = true)
    {
        // 动态感知DeviceModel变化
        OnDeviceModelChanged(upgradeCallback);

        // 配置决定：IsReportWs=true → WebSocket 推送；=false → HTTP 轮询
        if (_deviceModel.SFConfig?.ConfigInfo.Demote?.IsReportWs == true)
        {
            SubscribeUpgradeStatusChanged(upgradeCallback, isOnlineTrigger, isLocalUpgrade);
            return;
        }

        // IsReportWs=false → 走 HTTP 轮询
        NLogHelper.LogInfo(LogModuleType.Device, _deviceModel.Sn + " 降级走 HTTP 轮询（IsReportWs=false）");
        // HTTP polling needs a system package; any other package on this path reports
        // UnknownFailed at once.
        if (!isSystemPackage)
        {
            NLogHelper.LogInfo(LogModuleType.Device, _deviceModel.Sn + " 非系统包降级，无法 HTTP 轮询");
            upgradeCallback.Invoke(UpgradeState.UnknownFailed); // 结果永远无法到达的时候标记失败
            return;
        }

        var repositories = new DeviceControlRepositories(_deviceModel);
        // If the repository is null or not an IOtaUpgradeRespository, only the 20-minute fallback
        // timer and the status listener remain.
        if (repositories.OtaUpgradeRespository is not IOtaUpgradeRespository otaRepository)
        {
            NLogHelper.LogInfo(LogModuleType.Device, _deviceModel.Sn + " 降级 HTTP 轮询 OtaUpgradeRespository 为空，回退为状态监听 + 20 分钟超时");
            StartDegradePollFallbackTimeout(upgradeCallback);
            return;
        }

        // The success hook passes false so the WebSocket timer is left alone; the fallback timer
        // is still cancelled inside.
        StartOtaUpgradeStatePolling(otaRepository, upgradeCallback, isSystemPackage,
            version, isLocalUpgrade, isOnlineTrigger, cb => HandleDegradeRestartingSuccess(cb, false));
    }

    /// <summary>
    /// 降级执行成功分支：把"设备重启阶段"视为成功，停止进度推送并回调成功
    /// </summary>
    /// <param name="cancelWsTimeout">是否取消 WebSocket 的 20 分钟超时定时器；HTTP 轮询分支传 false 以避免误杀</param>
    private void HandleDegradeRestartingSuccess(UpgradeCallback upgradeCallback, bool cancelWsTimeout = true)
    {
        // Arms the reboot check so the status handler treats the next online-to-offline edge as
        // the reboot.
        _pendingUpgradeReboot = true;
        _upgradeRebootConfirmed = false;
        NLogHelper.LogInfo(LogModuleType.Device, _deviceModel.Sn + " 收到重启阶段，进入离线确认阶段，等待设备离线后再更新 UpgradeReboot");
        // 取消进度监听
        UnRegisterUpgradeProgressEvent();
        // 直接通知成功（立即弹窗）
        upgradeCallback.Invoke(UpgradeState.Upgrading, new UpgradeProgress(TOTAL_PROGRESS));
        // Success is reported before the device has rebooted; UpgradeReboot is set later by the
        // status handler.
        upgradeCallback.Invoke(UpgradeState.UpgradeSuccessed);
        if (cancelWsTimeout)
        {
            _subscribeTimeoutCts?.Cancel();
        }
        // The fallback timer is cancelled whatever cancelWsTimeout says.
        _degradeFallbackTimeoutCts?.Cancel();
    }

    private void StartDegradePollFallbackTimeout(UpgradeCallback upgradeCallback)
    {
        // The previous timer is cancelled and disposed first, so at most one fallback timer per
        // executor is live.
        _degradeFallbackTimeoutCts?.Cancel();
        _degradeFallbackTimeoutCts?.Dispose();
        _degradeFallbackTimeoutCts = new CancellationTokenSource();
        var cancellationToken = _degradeFallbackTimeoutCts.Token;

        _ = Task.Run(async () =>
        {
            try
            {
                // If not cancelled within 20 minutes, this reports UpgradeFailed; cancellation
                // ends quietly through the catch below.
                await Task.Delay(TimeSpan.FromMinutes(TIMEOUT_MINUTES), cancellationToken).ConfigureAwait(false);
                NLogHelper.LogWarn(LogModuleType.Device, $"{_deviceModel.Sn} 降级回退监听 {TIMEOUT_MINUTES} 分钟超时");
                upgradeCallback.Invoke(UpgradeState.UpgradeFailed);
            }
            catch (TaskCanceledException)
            {
                // 轮询成功取消，无日志
            }
        }, cancellationToken);
    }

    /// <summary>
    /// 启动订阅消息响应超时检测
    /// </summary>
    private void StartSubscribeTimeoutDetection(UpgradeCallback upgradeCallback)
    {
        _subscribeTimeoutCts?.Cancel();
        _subscribeTimeoutCts?.Dispose();
        _callbackStopwatch = Stopwatch.StartNew();
        _subscribeTimeoutCts = new CancellationTokenSource();
        var cancellationToken = _subscribeTimeoutCts.Token;

        _ = Task.Run(async () =>
        {
            try
            {
                // The loop sleeps for the remaining time and then re-checks, because messages
                // restart the stopwatch. Example: a message at minute 15 means the wake at minute
                // 20 sees 5 minutes elapsed, so it sleeps 15 more.
                while (!cancellationToken.IsCancellationRequested)
                {
                    var elapsed = _callbackStopwatch.Elapsed;
                    var remaining = TimeSpan.FromMinutes(TIMEOUT_MINUTES) - elapsed;
                    if (remaining <= TimeSpan.Zero)
                    {
                        NLogHelper.LogWarn(LogModuleType.Device, $"{_deviceModel.Sn} WebSocket消息响应超时，未在{TIMEOUT_MINUTES}分钟内收到任何回调");
                        // Reports UpgradeFailed once, then the loop ends.
                        upgradeCallback.Invoke(UpgradeState.UpgradeFailed);
                        break;
                    }
                    await Task.Delay(remaining, cancellationToken);
                }
            }
            catch (TaskCanceledException)
            {
                NLogHelper.LogInfo(LogModuleType.Device, $"{_deviceModel.Sn} WebSocket消息响应超时，已取消超时检测");
            }
        }, cancellationToken);
    }

    /// <summary>
    /// 监听降级升级状态
    /// </summary>
    private void SubscribeUpgradeStatusChanged(UpgradeCallback upgradeCallback, bool isOnlineTrigger = false, bool isLocalUpgrade = true)
    {
        NLogHelper.LogInfo(LogModuleType.Device, _deviceModel.Sn + " 监听websocket消息");

        StartSubscribeTimeoutDetection(upgradeCallback); // 启动订阅消息响应超时检测

        WebSocketManager.Instance!.RegisterTopicHandler(_deviceModel.Sn, MessageTopic.upgrade_status, false,
        (topic, sn, data) =>
        {
            // The handler is registered per SN, but events for another device or topic are still
            // filtered out here.
            if (_deviceModel.Sn != sn || topic != MessageTopic.upgrade_status.ToString()) { return; }
            _callbackStopwatch?.Restart(); // 收到消息，刷新消息响应超时计时器
            NLogHelper.LogDebug(LogModuleType.Device, _deviceModel.Sn + " 收到消息:" + Encoding.UTF8.GetString(data.Span));
            // If the message has no data, it is still wrapped as a success carrying a null state.
            ResultData<OtaUpgradeState> resultData = ResultData<OtaUpgradeState>.Success(iJsonConvert.DeserializeObject<WSMessage<OtaUpgradeState>>(Encoding.UTF8.GetString(data.Span))?.data);
            CheckOtaUpgradeState(resultData, (upgradeState, baseUpgradeResult) =>
            {
                // Restarting is turned into the success path instead of being forwarded.
                if (upgradeState == UpgradeState.Restarting)
                {
                    HandleDegradeRestartingSuccess(upgradeCallback, cancelWsTimeout: true);
                    return;
                }
                upgradeCallback.Invoke(upgradeState, baseUpgradeResult);
                // A completed state stops the silence timer, drops the topic handler, and marks
                // the run finished so the status listener unsubscribes on its next event.
                if (upgradeState.IsUpgradeComplete())
                {
                    _subscribeTimeoutCts?.Cancel();
                    _upgradeFinished = true;
                    UnRegisterUpgradeProgressEvent();
                }
            }, isLocalUpgrade, isOnlineTrigger);
        }, "");
    }

    /// <summary>
    /// 取消进度监听
    /// </summary>
    private void UnRegisterUpgradeProgressEvent()
    {
        WebSocketManager.Instance!.UnregisterTopicHandler(_deviceModel.Sn, MessageTopic.upgrade_status, "");
    }

    protected override async Task SendUpgradeCommand(IUpgradeRepository upgradeRepository, BaseUpgradeRequest localUpgradeRequest, UpgradeCallback upgradeCallback, bool isOnlineTrigger = false)
    {
        // Forwards to the five-argument overload with UpdateType.DEMOTE.
        await this.SendUpgradeCommand(upgradeRepository, localUpgradeRequest, upgradeCallback, UpdateType.DEMOTE, isOnlineTrigger);
    }

    /// <summary>
    /// 监听设备状态发生变化
    /// </summary>
    /// <param name="upgradeCallback"></param>
    private void OnDeviceModelChanged(UpgradeCallback upgradeCallback)
    {
        // Takes the current status as the baseline for edge detection and clears the finished flag
        // from any earlier run.
        _deviceStatus = _deviceModel.Status;
        _upgradeFinished = false;
        NLogHelper.LogInfo(LogModuleType.Device, _deviceModel.Sn + " 开始监听设备状态变化");

        // Each call adds a subscription; it is removed only through one of the Unsubscribe calls
        // in the handler.
        MessageCenter.Instance.Subscribe("DeviceStatusChanged", OnDeviceStatusChanged);

        async void OnDeviceStatusChanged(object? data, MessageEventArgs message)
        {
            if (message.Data is DeviceModel device && device.Sn == this._deviceModel.Sn)
            {
                if (_upgradeFinished)
                {
                    MessageCenter.Instance.Unsubscribe("DeviceStatusChanged", OnDeviceStatusChanged);
                    return;
                }
                // Only the first online-to-offline edge after Restarting confirms the reboot. It
                // sets UpgradeReboot and unsubscribes, skipping the 60-second wait below.
                if (_pendingUpgradeReboot && !_upgradeRebootConfirmed &&
                    device.Status == DeviceStatus.Offline && _deviceStatus != DeviceStatus.Offline)
                {
                    _deviceStatus = device.Status;
                    _upgradeRebootConfirmed = true;
                    _pendingUpgradeReboot = false;
                    DeviceManager.Instance.UpdateDeviceAction(_deviceModel.Sn, DeviceAction.UpgradeReboot);
                    NLogHelper.LogInfo(LogModuleType.Device, _deviceModel.Sn + " 设备离线确认完成，更新设备状态为UpgradeReboot");
                    MessageCenter.Instance.Unsubscribe("DeviceStatusChanged", OnDeviceStatusChanged);
                    return;
                }

                // Any other change goes through the offline/online check; a failure there
                // unsubscribes, stops the progress listener and reports UnknownFailed unless the
                // run has already ended.
                await this.OnDeviceModelChangedAsync(device, () =>
                {
                    MessageCenter.Instance.Unsubscribe("DeviceStatusChanged", OnDeviceStatusChanged);
                    UnRegisterUpgradeProgressEvent();
                    if (!_upgradeFinished)
                    {
                        upgradeCallback.Invoke(UpgradeState.UnknownFailed);
                    }
                });
            }
        }
    }

    private async Task OnDeviceModelChangedAsync(DeviceModel device, Action resultAction)
    {
        // online --> offline
        if (device.Status == DeviceStatus.Offline && _deviceStatus != DeviceStatus.Offline)
        {
            try
            {
                NLogHelper.LogInfo(LogModuleType.Device, $"{device.Sn} 设备离线，设备离线前状态：{_deviceStatus}");
                _deviceStatus = device.Status;
                // If the device returns online, the wait is cancelled and the resulting exception
                // is caught below.
                await Task.Delay(60000, _cts.Token); // 延迟60秒，等待设备重新上线

            }
            catch (Exception e)
            {
                NLogHelper.LogError(LogModuleType.Device, device.Sn + " 设备离线后又上线，取消任务的异常 ", e);
            }
            finally
            {
                NLogHelper.LogInfo(LogModuleType.Device, $"{device.Sn} 延迟60秒，设备状态：{_deviceStatus} 是否超时未上线：{_cts.IsCancellationRequested}");
                // 是否有调用取消方法
                if (!_cts.IsCancellationRequested)
                {
                    // The full 60 seconds passed without a return, so the failure action runs.
                    resultAction();
                }
                else
                {
                    // A cancelled source cannot be reused, so a fresh one is created for the next
                    // offline spell.
                    _cts.Dispose(); // 已取消的令牌不能复用，重新创建
                    _cts = new CancellationTokenSource();
                }
            }
        }

        // offline --> online
        else if (_deviceStatus == DeviceStatus.Offline && device.Status == DeviceStatus.OnlineNotLogged)
        {
            // Only a return as OnlineNotLogged cancels the wait; a return to any other status
            // falls to the last branch and leaves the wait running.
            _deviceStatus = device.Status;
            NLogHelper.LogInfo(LogModuleType.Device, $"{device.Sn} 设备离线后又上线，取消任务 {_deviceStatus}");
            // Cancelling wakes the delay early, so the finally block skips the failure action.
            await _cts.CancelAsync();
        }
        else
        {
            // Other transitions are only logged; for example, a second Offline event while already
            // offline lands here.
            NLogHelper.LogInfo(LogModuleType.Device, $"{device.Sn} 其他情况，设备状态改变为：{device.Status}");
        }
    }
}
