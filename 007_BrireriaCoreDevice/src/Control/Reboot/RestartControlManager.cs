/*
 * Turns the callback-style reboot repository into Task<int> result codes for control managers.
 * Each Run builds a new DeviceControlRepositories for the device. It returns -1 at once when that
 * device type has no reboot repository. Otherwise it passes the repository call to
 * RebootResult.Of, which completes the task with the code of the first result delivered.
 */
using System;
using System.Threading.Tasks;
using brireria.Core.Device.Control.Reboot.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.Reboot
{
    /// <summary>
    /// 立即重启一台设备：启动码 0 为普通重启（User Restart），其余为应急重启
    /// </summary>
    public class RestartControlManager : IControlManager<RestartCtrlParam>
    {
        public Task<int> Run(DeviceModel deviceModel, RestartCtrlParam param)
        {
            var repository = new DeviceControlRepositories(deviceModel).RebootRepository;
            if (repository == null)
            {
                return Task.FromResult(-1);
            }
            return RebootResult.Of(onResult =>
            {
                // A null param counts as a normal reboot. For example, StartCode 0 calls Reboot
                // and StartCode 3 calls EmergencyReboot.
                if (param == null || param.StartCode == 0)
                {
                    repository.Reboot(onResult);
                }
                else
                {
                    repository.EmergencyReboot(onResult);
                }
            });
        }
    }

    /// <summary>
    /// 下发一台设备的定时重启方案
    /// </summary>
    public class ScheduleRestartControlManager : IControlManager<RebootData>
    {
        public Task<int> Run(DeviceModel deviceModel, RebootData param)
        {
            var repository = new DeviceControlRepositories(deviceModel).RebootRepository;
            if (repository == null)
            {
                return Task.FromResult(-1);
            }
            return RebootResult.Of<RebootData>(onResult => repository.SetRebootSolution(param, onResult));
        }
    }

    internal static class RebootResult
    {
        /// <summary>
        /// 回调结果转为结果码；无结果记为 -1
        /// </summary>
        public static Task<int> Of<T>(Action<Action<ResultData<T>>> send)
        {
            // RunContinuationsAsynchronously stops awaiting code from running inline inside the
            // repository's callback.
            var tcs = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            // TrySetResult keeps only the first result if the callback fires more than once, and a
            // null result becomes -1.
            send(result => tcs.TrySetResult(result?.Code ?? -1));
            return tcs.Task;
        }

        public static Task<int> Of(Action<Action<ResultData<object>>> send) => Of<object>(send);
    }
}
