/*
 * Runs background logins with a device's saved password and makes concurrent requests for the same
 * device share one attempt. The first caller sets the status to Waiting under _sync and starts the
 * task; later callers only add their callback to that device's waiter list. When the task ends,
 * Finish records success or failure, takes the list and calls each waiter. SetStatus publishes a
 * message only when the in-progress state flips.
 */
using System.Collections.Concurrent;
using Base.MessageCenter;
using Brireria.Base.Log;
using brireria.Core.Device;
using brireria.Core.Device.Control.Auth;
using brireria.Core.Device.Model.Device;
using Config;

namespace Brireria.Bll.Device;

/// <summary>
/// 设备自动登录：用设备保存的密码在后台登录，记录每台设备的自动登录状态，
/// 登录结束时回调所有等待者，并发布 DeviceAutoLoginStatusChanged（Data=SN，OldData=是否登录中）。
/// </summary>
public class AutoLoginHelper
{
    private static readonly Lazy<AutoLoginHelper> LazyInstance = new(() => new AutoLoginHelper());
    public static AutoLoginHelper Instance => LazyInstance.Value;

    /// <summary>
    /// Last known state per serial number; only Waiting and LoggingIn count as in progress.
    /// </summary>
    private readonly ConcurrentDictionary<string, DeviceAutoLoginStatus> _statusBySn = new();
    private readonly ConcurrentDictionary<string, List<Action<bool>>> _waitersBySn = new();
    /// <summary>
    /// Guards the check-then-register steps and the non-thread-safe waiter lists; Monitor locks are
    /// re-entrant, so CheckAndAutoLogin can call AddCallbackIfAutoLogining while already holding
    /// it.
    /// </summary>
    private readonly object _sync = new();

    private AutoLoginHelper()
    {
    }

    /// <summary>
    /// 设备当前是否正在自动登录
    /// </summary>
    public bool IsAutoLogining(string sn)
    {
        // An empty or never-seen serial number counts as not logging in.
        return !string.IsNullOrEmpty(sn)
               && _statusBySn.TryGetValue(sn, out var status)
               && (status == DeviceAutoLoginStatus.Waiting || status == DeviceAutoLoginStatus.LoggingIn);
    }

    /// <summary>
    /// 设备正在自动登录时登记回调（登录结束时调用）并返回 true；否则返回 false 且不登记
    /// </summary>
    public bool AddCallbackIfAutoLogining(string sn, Action<bool> callback, string scene)
    {
        lock (_sync)
        {
            if (!IsAutoLogining(sn))
            {
                return false;
            }

            if (callback != null)
            {
                _waitersBySn.GetOrAdd(sn, _ => new List<Action<bool>>()).Add(callback);
            }
        }

        // True is returned even when the callback was null, so the caller still learns that a
        // login is running.
        NLogHelper.LogInfo(LogModuleType.Device, $"{sn} 正在自动登录，等待结果 scene={scene}");
        return true;
    }

    /// <summary>
    /// 设备在线且未登录时，用保存的密码在后台登录；已登录时直接回调成功。
    /// <paramref name="onlyIfAutoLoginEnabled"/> 为 true 时，仅对开启了自动登录的设备执行。
    /// 同一设备已在自动登录中时，只登记回调，不重复登录。
    /// </summary>
    public void CheckAndAutoLogin(DeviceModel device, bool onlyIfAutoLoginEnabled, Action<bool> onFinished, string scene)
    {
        if (device == null)
        {
            onFinished?.Invoke(false);
            return;
        }

        if (device.Status == DeviceStatus.OnlineLogged)
        {
            onFinished?.Invoke(true);
            return;
        }

        // A device with no saved password, or with auto-login off when it is required, fails at
        // once and its status is not touched.
        if ((onlyIfAutoLoginEnabled && !device.AutoLogin) || string.IsNullOrEmpty(device.Password))
        {
            onFinished?.Invoke(false);
            return;
        }

        lock (_sync)
        {
            if (AddCallbackIfAutoLogining(device.Sn, onFinished, scene))
            {
                return;
            }

            // Setting Waiting inside the lock makes the next caller see an attempt in progress and
            // only queue its callback, so one device never gets two parallel logins.
            _waitersBySn[device.Sn] = onFinished == null ? new List<Action<bool>>() : new List<Action<bool>> { onFinished };
            SetStatus(device.Sn, DeviceAutoLoginStatus.Waiting);
        }

        NLogHelper.LogInfo(LogModuleType.Device, $"{device.Sn} 自动登录开始 scene={scene}");
        Task.Run(() =>
        {
            bool success = false;
            try
            {
                SetStatus(device.Sn, DeviceAutoLoginStatus.LoggingIn);
                var result = DeviceListService.Instance.Connect(device.AutoLogin, device.Password, device, false);
                // Any result other than ConnectSuccess, or an exception, counts as failure; Finish
                // runs in every case, so waiters are always answered.
                success = result is ConnectSuccess;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Device, $"{device.Sn} 自动登录异常", ex);
            }

            Finish(device.Sn, success);
        });
    }

    /// <summary>
    /// 设备登出后清除其自动登录状态
    /// </summary>
    public void Reset(string sn)
    {
        if (string.IsNullOrEmpty(sn))
        {
            return;
        }

        // Logout is not an in-progress state, so if an attempt was running this publishes the
        // change to not logging in; waiter lists are left for Finish.
        SetStatus(sn, DeviceAutoLoginStatus.Logout);
    }

    private void Finish(string sn, bool success)
    {
        List<Action<bool>> waiters;
        lock (_sync)
        {
            SetStatus(sn, success ? DeviceAutoLoginStatus.LoginSuccess : DeviceAutoLoginStatus.LoginFailed);
            // The list is removed under the lock but run outside it, so callbacks never hold
            // _sync; a callback that throws is logged and the remaining ones still run.
            _waitersBySn.TryRemove(sn, out waiters);
        }

        NLogHelper.LogInfo(LogModuleType.Device, $"{sn} 自动登录结束 success={success}");
        foreach (var waiter in waiters ?? new List<Action<bool>>())
        {
            try
            {
                waiter(success);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Device, $"{sn} 自动登录回调异常", ex);
            }
        }
    }

    private void SetStatus(string sn, DeviceAutoLoginStatus status)
    {
        bool wasLogining = IsAutoLogining(sn);
        _statusBySn[sn] = status;
        bool isLogining = IsAutoLogining(sn);
        // Example: Logout to Waiting publishes true, Waiting to LoggingIn publishes nothing,
        // LoggingIn to LoginFailed publishes false.
        if (wasLogining != isLogining)
        {
            MessageCenter.Instance.Publish(this,
                new MessageEventArgs(MessageType.DEVICE_AUTO_LOGIN_STATUS_CHANGED, sn, isLogining));
        }
    }
}
