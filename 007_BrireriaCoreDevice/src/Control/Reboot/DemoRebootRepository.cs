/*
 * Simulates reboot control for virtual devices. Each of the three reboot calls reports success at
 * once without other effect. Schedule solutions live in a static dictionary keyed by the device SN
 * and are read back as stored. Every result goes through the base ToUiThread helper.
 */
using System;
using System.Collections.Concurrent;
using brireria.Core.Device.Control.Reboot.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.Reboot
{
    /// <summary>
    /// 虚拟设备的重启：重启立即成功，定时重启方案按设备 SN 保存在内存中并原样读回
    /// </summary>
    public class DemoRebootRepository : BaseRepository, IRebootRepository
    {
        /// <summary>
        /// Static, so all instances for the same SN share one saved solution. The concurrent
        /// dictionary lets several threads read and write without a lock.
        /// </summary>
        private static readonly ConcurrentDictionary<string, RebootData> _solutions = new();

        public DemoRebootRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        public void Reboot(Action<ResultData<object>> onResult) => ToUiThread(onResult, ResultData<object>.Success());

        public void EmergencyReboot(Action<ResultData<object>> onResult) => ToUiThread(onResult, ResultData<object>.Success());

        public void Reboot(RebootData rebootData, Action<ResultData<object>> onResult) => ToUiThread(onResult, ResultData<object>.Success());

        /// <summary>
        /// An SN with nothing saved gets a fresh default RebootData instead of null, still reported
        /// as success.
        /// </summary>
        public void GetRebootSolution(Action<ResultData<RebootData>> onResult) =>
            ToUiThread(onResult, ResultData<RebootData>.Success(_solutions.TryGetValue(DeviceModel.Sn, out var data) ? data : new RebootData()));

        public void SetRebootSolution(RebootData rebootData, Action<ResultData<RebootData>> onResult)
        {
            // Indexer assignment replaces any earlier solution for this SN, and the value is
            // echoed back in the result.
            _solutions[DeviceModel.Sn] = rebootData;
            ToUiThread(onResult, ResultData<RebootData>.Success(rebootData));
        }
    }
}
