/*
 * Keeps one process-wide reboot facade whose repository comes from RebootRepositoryFactory for the
 * selected device. Immediate reboot and the scheduled-reboot solution calls are forwarded to it.
 * Until a device is set, or when the factory gives null, each call returns without invoking
 * onResult.
 */
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Control.Reboot;
using brireria.Core.Device.Control.Reboot.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;

namespace Brireria.Bll.Device.Control
{
    /// <summary>
    /// 重启服务的全局单例：立即重启与定时重启方案
    /// </summary>
    public class RebootService
    {
        private static readonly RebootService _instance = new RebootService();
        public static RebootService Instance => _instance;

        /// <summary>
        /// 设备重启存储库；设备类型不支持时为 null
        /// </summary>
        private IRebootRepository _rebootRepository;

        private RebootService()
        {
        }

        /// <summary>
        /// 更新设备（设备树节点）
        /// </summary>
        public void SetDeviceModel(TreeItemModel treeItemModel)
        {
            // Non-device tree nodes leave the current repository unchanged.
            if (treeItemModel is TreeDeviceItemModel model)
            {
                NLogHelper.LogInfo("设置重启的设备：" + model.Name);
                SetDeviceModel(model.DeviceModel);
            }
        }

        /// <summary>
        /// 更新设备
        /// </summary>
        public void SetDeviceModel(DeviceModel deviceModel)
        {
            // The repository is replaced outright. If the factory yields null, the earlier
            // device's repository is dropped and later calls become no-ops.
            _rebootRepository = RebootRepositoryFactory.Create(deviceModel);
        }

        public void Reboot(Action<ResultData<object>> onResult)
        {
            _rebootRepository?.Reboot(onResult);
        }

        public void GetRebootSolution(Action<ResultData<RebootData>> onResult)
        {
            _rebootRepository?.GetRebootSolution(onResult);
        }

        public void SetRebootSolution(RebootData rebootData, Action<ResultData<RebootData>> onResult)
        {
            _rebootRepository?.SetRebootSolution(rebootData, onResult);
        }
    }
}
