using Brireria.Bll.Model.Device;
using Brireria.Core.Device.Control.Power;
using Brireria.Core.Device.Control.Power.Model;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;

namespace Brireria.Bll.Device.Control
{
    /// <summary>
    /// 电源管理服务的全局单例：电源模式、继电器、功能电源、延时与电源标签策略的总入口
    /// </summary>
    public class PowerService
    {
        private static readonly PowerService _instance = new PowerService();
        public static PowerService Instance => _instance;

        /// <summary>
        /// 设备电源存储库
        /// </summary>
        private IPowerRepository _powerRepository;

        /// <summary>
        /// 当前设备
        /// </summary>
        private DeviceModel _deviceModel;

        private PowerService()
        {
        }

        /// <summary>
        /// 更新设备（设备树节点）
        /// </summary>
        public void SetDeviceModel(TreeItemModel treeItemModel)
        {
            if (treeItemModel is TreeDeviceItemModel model)
            {
                NLogHelper.LogInfo("设置电源的设备：" + model.Name);
                SetDeviceModel(model.DeviceModel);
            }
        }

        /// <summary>
        /// 更新设备
        /// </summary>
        public void SetDeviceModel(DeviceModel deviceModel)
        {
            _deviceModel = deviceModel;
            DeviceControlRepositories deviceControlRepositories = new(deviceModel);
            _powerRepository = deviceControlRepositories.PowerRepository;
        }

        /// <summary>
        /// 当前设备的电源能力配置（设备配置中的 PowerManager），未设置设备时为 null
        /// </summary>
        public PowerManager GetPowerConfig()
        {
            return _deviceModel?.SFConfig?.ConfigInfo?.PowerManager;
        }

        public void GetPowerMode(Action<ResultData<PowerMode>> onResult)
        {
            _powerRepository?.GetPowerMode(onResult);
        }

        public void SetPowerMode(PowerMode mode, Action<ResultData<PowerMode>> onResult)
        {
            _powerRepository?.SetPowerMode(mode, onResult);
        }

        public void GetRelayPowerInfo(Action<ResultData<RelayPowerInfo>> onResult)
        {
            _powerRepository?.GetRelayPowerInfo(onResult);
        }

        /// <summary>
        /// 设置单个继电器的开关
        /// </summary>
        public void SetRelayPowerInfo(RelayPower power, Action<ResultData<List<RelayPower>>> onResult)
        {
            _powerRepository?.SetRelayPowerInfo(new List<RelayPower> { power }, onResult);
        }

        public void GetFunpowerInfo(Action<ResultData<FunPowerInfo>> onResult)
        {
            _powerRepository?.GetFunpowerInfo(onResult);
        }

        public void SetFunpowerInfo(List<FunPowerDataForSet> info, Action<ResultData<List<FunPowerDataForSet>>> onResult)
        {
            _powerRepository?.SetFunpowerInfo(info, onResult);
        }

        public void GetFunDelayTime(Action<ResultData<FunctionDelayTime>> onResult)
        {
            _powerRepository?.GetFunDelayTime(onResult);
        }

        /// <summary>
        /// 未选择设备时返回 null
        /// </summary>
        public Task<ResultData<FunctionDelayTime>?> GetFunDelayTimeAsync()
        {
            if (_powerRepository == null)
            {
                return Task.FromResult<ResultData<FunctionDelayTime>?>(null);
            }

            var tcs = new TaskCompletionSource<ResultData<FunctionDelayTime>?>();
            _powerRepository.GetFunDelayTime(result => tcs.TrySetResult(result));
            return tcs.Task;
        }

        public void GetPowerLabelConfigPolicy(Action<ResultData<PowerLabelConfigPolicy>> onResult)
        {
            _powerRepository?.GetPowerLabelConfigPolicy(onResult);
        }

        public void SetPowerLabelConfigPolicy(PowerLabelConfigPolicy policy, Action<ResultData<PowerLabelConfigPolicy>> onResult)
        {
            _powerRepository?.SetPowerLabelConfigPolicy(policy, onResult);
        }
    }
}
