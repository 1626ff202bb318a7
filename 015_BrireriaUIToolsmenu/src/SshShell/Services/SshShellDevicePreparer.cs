/*
 * Decides whether a device can take an SSH shell and asks it to open SSH through three LogService
 * calls. PrepareAsync checks support, login status and device type first, returning NotSupported,
 * NeedLogin or DemoMode without making any call. Otherwise it points LogService.Instance at the
 * device, fires the three calls and turns each callback into a TaskCompletionSource result. It
 * then waits for all three callbacks or the timeout, whichever comes first, and reports Ready if
 * at least one call has succeeded by then.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using brireria.Core.Device.Model.Device;
using Brireria.Bll.Device.Log;
using Brireria.Core.Device.Log.Model;
using Brireria.Base.Log;

namespace Brireria.UI.Toolsmenu.SshShell.Services
{
    /// <summary>
    /// Opens SSH service on a device via three independent device API calls
    /// (monitor_web, monitor_web_syssetting, logcat_setting).
    /// </summary>
    public sealed class SshShellDevicePreparer
    {
        /// <summary>
        /// Terminal devices always qualify; virtual devices qualify only when their DevService
        /// config enables IsSSH or IsSSH_SYS; any other type, or a missing config chain, gives
        /// false.
        /// </summary>
        public static bool IsDeviceSshSupported(DeviceModel device)
        {
            if (device == null) return false;
            if (device.DeviceType == DeviceType.Terminal) return true;
            if (device.DeviceType == DeviceType.VirtualDevice)
            {
                var dev = device.SFConfig?.ConfigInfo?.DevService;
                return dev != null && (dev.IsSSH || dev.IsSSH_SYS);
            }
            return false;
        }

        /// <summary>
        /// Opens SSH service on the device via three API calls (monitor_web,
        /// monitor_web_syssetting, logcat_setting) and waits for their callbacks.
        /// Succeeds when at least one call succeeds within the timeout.
        /// </summary>
        public async Task<PrepareResult> PrepareAsync(
            DeviceModel device,
            int callbackTimeoutMs = 5000,
            CancellationToken cancellationToken = default)
        {
            if (device == null) return PrepareResult.NotSupported;
            if (!IsDeviceSshSupported(device)) return PrepareResult.NotSupported;
            if (device.Status != DeviceStatus.OnlineLogged) return PrepareResult.NeedLogin;

            // Virtual devices pass the support check but are answered with DemoMode and get no API
            // calls.
            if (device.DeviceType == DeviceType.VirtualDevice)
            {
                return PrepareResult.DemoMode;
            }

            try
            {
                // The device is set on the shared LogService instance before any of the calls
                // below are issued.
                LogService.Instance.SetDeviceModel(device);

                var status = new ServiceStatusObj
                {
                    ServiceStatuss = new List<ServiceStatusObj.ServiceStatus>
                    {
                        new ServiceStatusObj.ServiceStatus
                        {
                            Persisted = false,
                            Type = "SSH",
                            State = 1
                        }
                    }
                };

                var logcatValue = new JObject { ["value"] = true };

                var tcsWeb = new TaskCompletionSource<bool>();
                var tcsWebSys = new TaskCompletionSource<bool>();
                var tcsLogcat = new TaskCompletionSource<bool>();

                LogService.Instance.SetSshAndMonitorWeb(status, result =>
                {
                    if (result.IsSuccess)
                        NLogHelper.LogDebug("SSH-SetSshAndMonitorWeb成功");
                    else
                        NLogHelper.LogDebug($"SSH-SetSshAndMonitorWeb失败: {result.Message}");
                    // TrySetResult ignores a second callback, so a repeated callback cannot throw.
                    tcsWeb.TrySetResult(result.IsSuccess);
                });

                LogService.Instance.SetSshAndMonitorWebSyssetting(status, result =>
                {
                    if (result.IsSuccess)
                        NLogHelper.LogDebug("SSH-SetSshAndMonitorWebSyssetting成功");
                    else
                        NLogHelper.LogDebug($"SSH-SetSshAndMonitorWebSyssetting失败: {result.Message}");
                    tcsWebSys.TrySetResult(result.IsSuccess);
                });

                LogService.Instance.SetLogcatSetting(logcatValue, result =>
                {
                    if (result.IsSuccess)
                        NLogHelper.LogDebug("SSH-SetLogcatSetting成功");
                    else
                        NLogHelper.LogDebug($"SSH-SetLogcatSetting失败: {result.Message}");
                    tcsLogcat.TrySetResult(result.IsSuccess);
                });

                var allTasks = Task.WhenAll(tcsWeb.Task, tcsWebSys.Task, tcsLogcat.Task);
                // Cancelling the token completes the delay as cancelled, which takes the same
                // branch as a timeout instead of throwing.
                var timeout = Task.Delay(callbackTimeoutMs, cancellationToken);
                // Example: with the default 5000 ms, monitor_web succeeds after one second and the
                // other two never call back, so the delay wins and the check below returns Ready.
                if (await Task.WhenAny(allTasks, timeout).ConfigureAwait(false) == timeout)
                {
                    // One call that succeeded within the timeout is enough; the others are not waited for.
                    if ((tcsWeb.Task.IsCompleted && tcsWeb.Task.Result) || (tcsWebSys.Task.IsCompleted && tcsWebSys.Task.Result) || (tcsLogcat.Task.IsCompleted && tcsLogcat.Task.Result))
                        return PrepareResult.Ready;
                    NLogHelper.LogWarn($"SshShellDevicePreparer: device preparation timed out after {callbackTimeoutMs}ms for {device.AliasName}");
                    return PrepareResult.PrepareFailed;
                }

                // Reached only after all three callbacks have arrived; results keep the order web,
                // web syssetting, logcat.
                var results = await allTasks.ConfigureAwait(false);
                bool anySuccess = results[0] || results[1] || results[2];
                if (!anySuccess)
                {
                    NLogHelper.LogWarn($"SshShellDevicePreparer: all 3 SSH preparation APIs failed for {device.AliasName}");
                    return PrepareResult.PrepareFailed;
                }

                return PrepareResult.Ready;
            }
            catch (Exception ex)
            {
                // Any exception, including ArgumentOutOfRangeException from Task.Delay for a
                // negative timeout other than -1, is logged and reported as PrepareFailed.
                NLogHelper.LogError($"SshShellDevicePreparer: exception while preparing {device.AliasName}: {ex.Message}", ex);
                return PrepareResult.PrepareFailed;
            }
        }

        /// <summary>
        /// PrepareFailed covers the all-failed, timed-out and exception cases; DemoMode is returned
        /// only for virtual devices.
        /// </summary>
        public enum PrepareResult
        {
            Ready,
            NeedLogin,
            DemoMode,
            NotSupported,
            PrepareFailed
        }
    }
}
