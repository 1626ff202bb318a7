/*
 * Holds one process-wide power facade that sends power-mode, relay, function-power, delay-time and
 * power-label requests to a repository built for the selected device. SetDeviceModel must run
 * first. Until it does, each forwarding method returns without calling onResult, GetPowerConfig
 * returns null, and the async readers return null or a failed result. Callback-style repository
 * calls are wrapped in TaskCompletionSource, so the switch readers can await a power-mode read and
 * a relay read in turn and combine them. The selected device and its repository are shared by
 * every caller of Instance.
 */
using Brireria.Bll.Model.Device;
using Brireria.Bll.Device.Model.AMT;
using Brireria.Bll.Device.Model.AMT.Enums;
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
        /// <summary>
        /// Created once, eagerly. The private constructor blocks other instances, so the device
        /// selection is global to the process.
        /// </summary>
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
            // Only device nodes change the selection. Group nodes and other tree items are
            // ignored, and the earlier device stays selected.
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
            // The model and the repository are replaced together, so GetPowerConfig and the
            // forwarding calls always refer to the same device.
            _deviceModel = deviceModel;
            DeviceControlRepositories deviceControlRepositories = new(deviceModel);
            _powerRepository = deviceControlRepositories.PowerRepository;
        }

        /// <summary>
        /// 当前设备的电源能力配置（设备配置中的 PowerManager），未设置设备时为 null
        /// </summary>
        public PowerManager GetPowerConfig()
        {
            // Any step of the configuration path may be missing. A null anywhere along it yields
            // null instead of throwing.
            return _deviceModel?.SFConfig?.ConfigInfo?.PowerManager;
        }

        /// <summary>
        /// As with the other forwarding methods, the result arrives through onResult, and onResult
        /// is not called while no device has been set.
        /// </summary>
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
            // The single relay is wrapped in a one-element list because the repository sets relays
            // as a list. The callback receives that list form.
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
            // A completed null task lets callers tell "no device selected" apart from a device
            // result that reports failure.
            if (_powerRepository == null)
            {
                return Task.FromResult<ResultData<FunctionDelayTime>?>(null);
            }

            var tcs = new TaskCompletionSource<ResultData<FunctionDelayTime>?>();
            // The task completes on the repository's first callback. TrySetResult ignores any
            // later callback.
            _powerRepository.GetFunDelayTime(result => tcs.TrySetResult(result));
            return tcs.Task;
        }

        /// <summary>
        /// 读取一类开关（按继电器名称匹配 <paramref name="type"/>）的用户数据：控制模式取自电源模式，
        /// 开启状态取自继电器状态（1 开）。未选择设备或任一读取失败时返回失败结果。
        /// </summary>
        public async Task<ResultData<List<SwitchUserData>>> GetSwitchUserData(SwitchType type)
        {
            if (_powerRepository == null)
            {
                return ResultData<List<SwitchUserData>>.Error(-1);
            }
            // The two reads run one after the other. The relay read starts only after the
            // power-mode callback has arrived.
            var mode = await ReadAsync<PowerMode>(_powerRepository.GetPowerMode);
            var relays = await ReadAsync<RelayPowerInfo>(_powerRepository.GetRelayPowerInfo);
            // The property patterns also reject a null result, so a missing result counts as a
            // failure.
            if (mode is not { IsSuccess: true } || relays is not { IsSuccess: true })
            {
                // A failed mode read reports its own code. Otherwise the relay result's code is
                // used, or -1 when that result is null. For example, mode succeeded and relays
                // failed with Code 5 gives Error(5).
                return ResultData<List<SwitchUserData>>.Error((mode is { IsSuccess: false } ? mode.Code : relays?.Code) ?? -1);
            }
            // Only relays whose Name equals the SwitchType name, ignoring case, are kept; a relay
            // named "power" matches SwitchType.Power. Each match carries the device-wide power
            // mode (0 when absent), and IsCurrent is true only for Status 1. No matches gives a
            // successful empty list.
            var data = (relays.Data?.RelayStatus ?? new List<RelayPower>())
                .Where(r => string.Equals(r.Name, type.ToString(), StringComparison.OrdinalIgnoreCase))
                .Select(r => new SwitchUserData { PowerMode = mode.Data?.Mode ?? 0, IsCurrent = r.Status == 1 })
                .ToList();
            return ResultData<List<SwitchUserData>>.Success(data);
        }

        /// <summary>
        /// 读取开关状态："ON"/"OFF"。<see cref="SwitchType.CurPower"/> 读多功能卡电源，其余读继电器
        /// （名称为 Power / Standby 的两路）。未选择设备或读取失败时返回 null。
        /// </summary>
        public async Task<SwitchData?> GetSwitchData(SwitchType type)
        {
            if (_powerRepository == null)
            {
                return null;
            }
            // CurPower is answered from the function-power cards instead of the relays.
            if (type == SwitchType.CurPower)
            {
                var fun = await ReadAsync<FunPowerInfo>(_powerRepository.GetFunpowerInfo);
                if (fun is not { IsSuccess: true, Data: not null })
                {
                    return null;
                }
                // Reports ON if any power entry on any card has Status 1. Cards with no power
                // entries report OFF.
                bool anyOn = fun.Data.FunStatusInfos.Any(card => card.PowesrInfo.Any(p => p.Status == 1));
                return new SwitchData { CurrentPower = anyOn ? "ON" : "OFF" };
            }
            var relays = await ReadAsync<RelayPowerInfo>(_powerRepository.GetRelayPowerInfo);
            if (relays is not { IsSuccess: true, Data: not null })
            {
                return null;
            }
            // A switch is ON when at least one relay with its name (case-insensitive) has Status
            // 1. Power and Standby are both filled whichever non-CurPower type was asked for.
            string StateOf(SwitchType switchType) =>
                relays.Data.RelayStatus.Any(r => string.Equals(r.Name, switchType.ToString(), StringComparison.OrdinalIgnoreCase) && r.Status == 1) ? "ON" : "OFF";
            return new SwitchData { Power = StateOf(SwitchType.Power), Standby = StateOf(SwitchType.Standby) };
        }

        /// <summary>
        /// Turns a callback-taking repository method, passed as a method group, into a task. The
        /// task completes on the first callback the method makes.
        /// </summary>
        private static Task<ResultData<T>?> ReadAsync<T>(Action<Action<ResultData<T>>> read)
        {
            var tcs = new TaskCompletionSource<ResultData<T>?>();
            read(result => tcs.TrySetResult(result));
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
