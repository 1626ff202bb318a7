/*
 * A single shared instance forwards network requests for wired, Wi-Fi, hotspot, detection, GPS and
 * mobile settings to a repository built for the device passed to SetDeviceModel. Until a device is
 * set, the forwarding methods return without ever invoking their callbacks, while the
 * mobile-network methods still answer with false or DeviceNotFound. The mobile setters reduce each
 * repository result to a bool. GetFourGInfo and GetFourGMobileNetStatus turn callback reads into
 * awaitable tasks through ReadAsync and run them one after another before reporting a single
 * status.
 */
using Brireria.Base.Log;
using brireria.Core.Device;
using brireria.Core.Device.Control.NetWork;
using Brireria.Core.Device.Control.NetWork.model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.WebSocketChannel.Model.Network;
using Brireria.Core.Device.Model.FourG;
using Brireria.Bll.Model.FourG;

namespace Brireria.Bll.Device
{
    /// <summary>
    /// 网络服务的全局单例：有线、Wi-Fi、热点、网络检测、GPS 与移动网络（设备密钥、飞行模式）
    /// </summary>
    public class NetWorkService
    {
        /// <summary>
        /// The instance is created eagerly, and the private constructor stops any other instance
        /// from existing, so every caller shares one current device and one repository.
        /// </summary>
        private static readonly NetWorkService _instance = new NetWorkService();
        public static NetWorkService Instance => _instance;

        /// <summary>
        /// 设备网络存储库
        /// </summary>
        private INetWorkRepository _netWorkRepository;

        private NetWorkService()
        {
        }

        /// <summary>
        /// 当前设备；这是共享实例，切换后所有调用方都作用于新设备
        /// </summary>
        public DeviceModel DeviceModel { get; private set; }

        /// <summary>
        /// A null device is ignored, so the previous device and repository stay in use. Each
        /// accepted call builds a fresh DeviceControlRepositories and replaces the repository, and
        /// later calls from any caller go to the new device.
        /// </summary>
        public void SetDeviceModel(DeviceModel deviceModel)
        {
            if (deviceModel == null)
            {
                return;
            }

            NLogHelper.LogInfo("网络设置的设备：" + deviceModel.Sn);
            DeviceModel = deviceModel;
            DeviceControlRepositories deviceControlRepositories = new(deviceModel);
            _netWorkRepository = deviceControlRepositories.NetWorkRepository;
        }

        #region 有线

        public void GetEthernetInfo(Action<ResultData<EthernetListData>> onResult)
        {
            // With no device set, the null-conditional call skips the repository and onResult is
            // never invoked. The same holds for every plain forwarding method in this class.
            _netWorkRepository?.GetNetworkConfiguration(onResult);
        }

        public void SetEthernetInfo(EthernetListData ethernetListData, Action<ResultData<EthernetListData>> onResult)
        {
            _netWorkRepository?.SetNetworkConfiguration(ethernetListData, onResult);
        }

        #endregion

        #region Wi-Fi

        public void GetWifiEnabled(Action<ResultData<WifiState>> onResult)
        {
            _netWorkRepository?.GetWifiEnabled(onResult);
        }

        public void SetWifiEnabled(bool enable, Action<ResultData<object>> onResult)
        {
            _netWorkRepository?.SetWifiEnabled(enable, onResult);
        }

        public void GetWifiList(Action<ResultData<WifiDescriptionList>> onResult)
        {
            _netWorkRepository?.GetWifiList(onResult);
        }

        /// <summary>
        /// 同步读取 Wi-Fi 列表；未选择设备时返回 null
        /// </summary>
        public ResultData<WifiDescriptionList>? GetWifiListSync()
        {
            return _netWorkRepository?.GetWifiListSync();
        }

        public void TryConnect(string ssid, string password, bool hiddenSSID, string security, Action<ResultData<object>> onResult)
        {
            _netWorkRepository?.TryConnect(ssid, password, hiddenSSID, security, onResult);
        }

        public void GetChannelList(Action<ResultData<ChannelList>> onResult)
        {
            _netWorkRepository?.GetChannelList(onResult);
        }

        #endregion

        #region 热点

        public void GetWifiApAccount(Action<ResultData<WifiApDescription>> onResult)
        {
            _netWorkRepository?.GetWifiApAccount(onResult);
        }

        public void SetWifiApAccount(WifiApDescription account, Action<ResultData<object>> onResult)
        {
            // The hotspot account setter maps to the repository's ModifyWifiApAccount call.
            _netWorkRepository?.ModifyWifiApAccount(account, onResult);
        }

        public void SetWifiApState(WiFiAPStationState state, Action<ResultData<object>> onResult)
        {
            _netWorkRepository?.SetWifiApState(state, onResult);
        }

        public void GetApStatu(Action<ResultData<APStatu>> onResult)
        {
            _netWorkRepository?.GetApStatu(onResult);
        }

        public void SetApStatu(APStatu apStatu, Action<ResultData<APStatu>> onResult)
        {
            _netWorkRepository?.SetApStatu(apStatu, onResult);
        }

        public void GetApWallStatu(Action<ResultData<ApWallStatu>> onResult)
        {
            _netWorkRepository?.GetApWallStatu(onResult);
        }

        public void SetApWallStatu(ApWallStatu apWallStatu, Action<ResultData<ApWallStatu>> onResult)
        {
            _netWorkRepository?.SetApWallStatu(apWallStatu, onResult);
        }

        public void GetApPowerInfo(Action<ResultData<ApPowerInfo>> onResult)
        {
            _netWorkRepository?.GetApPowerInfo(onResult);
        }

        public void SetApPowerInfo(ApPowerInfo apPowerInfo, Action<ResultData<object>> onResult)
        {
            _netWorkRepository?.SetApPowerInfo(apPowerInfo, onResult);
        }

        #endregion

        #region 网络检测与GPS

        public void GetNetDetectionInfo(Action<ResultData<NetworkDetection>> onResult)
        {
            _netWorkRepository?.GetNetDetectionInfo(onResult);
        }

        public void SetNetDetectionInfo(NetworkDetection networkDetection, Action<ResultData<NetworkDetection>> onResult)
        {
            _netWorkRepository?.SetNetDetectionInfo(networkDetection, onResult);
        }

        public void CheckNetDetectionInfo(NetworkCheckInfo networkCheckInfo, Action<ResultData<NetworkCheckInfoResponse>> onResult)
        {
            _netWorkRepository?.CheckNetDetectionInfo(networkCheckInfo, onResult);
        }

        public void GetGPSInfo(Action<ResultData<WSGpsInfo>> onResult)
        {
            _netWorkRepository?.GetGPSInfo(onResult);
        }

        #endregion

        #region 移动网络

        /// <summary>
        /// 设置设备密钥，回调是否成功
        /// </summary>
        public void SetDeviceKey(string deviceKey, Action<bool> onResult)
        {
            // Unlike the forwarding methods, the mobile setters always answer. They report false
            // at once when no device has been set.
            if (_netWorkRepository == null)
            {
                onResult?.Invoke(false);
                return;
            }

            // The pattern is true only for a non-null result whose IsSuccess is true. A null
            // result or any failure becomes false.
            _netWorkRepository.SetDeviceKeyInfo(new DeviceKeyInfo { DeviceKey = deviceKey },
                result => onResult?.Invoke(result is { IsSuccess: true }));
        }

        /// <summary>
        /// 设置飞行模式，回调是否成功
        /// </summary>
        public void SetFligthMode(bool enable, Action<bool> onResult)
        {
            if (_netWorkRepository == null)
            {
                onResult?.Invoke(false);
                return;
            }

            _netWorkRepository.SetFligthMode(new FlightMode { FlightModeEnable = enable },
                result => onResult?.Invoke(result is { IsSuccess: true }));
        }

        /// <summary>
        /// 下发整份移动网络配置（如移动数据开关），回调是否成功
        /// </summary>
        public void SetCongfiguation(MobileNetworkConfigInfo configuration, Action<bool> onResult)
        {
            // A null configuration is also rejected with false before anything is sent.
            if (_netWorkRepository == null || configuration == null)
            {
                onResult?.Invoke(false);
                return;
            }

            _netWorkRepository.SetCongfiguation(configuration, result => onResult?.Invoke(result is { IsSuccess: true }));
        }

        /// <summary>
        /// 下发配置中的整个 APN 列表（含各项的使用标记），回调是否成功
        /// </summary>
        public void SetAPNInfo(MobileNetworkConfigInfo configuration, Action<bool> onResult)
        {
            if (_netWorkRepository == null || configuration == null)
            {
                onResult?.Invoke(false);
                return;
            }

            // Only the APN list is sent, wrapped in an APNs object. The basic and advanced
            // settings in the same configuration are not part of this request.
            _netWorkRepository.SetAPNInfo(new APNs { ApnList = configuration.ApnInfos },
                result => onResult?.Invoke(result is { IsSuccess: true }));
        }

        /// <summary>
        /// 读取 4G 页面需要的全部信息：模块（含设备密钥）、SIM 卡识别、SIM 类型、移动网络配置、APN、飞行模式与连接状态。
        /// 未选择设备为 DeviceNotFound；模块读取失败为 ModuleMessageReadingFailed；SIM 卡未识别时只带模块信息；
        /// 其余按连接状态给出 LinkOK / LinkError 并带全部信息。
        /// </summary>
        public async void GetFourGInfo(Action<MobileNetworkStatus, GetFourGInfoBaseResult> onResult)
        {
            // Copying the repository into a local keeps every read in this sequence on one
            // repository, even if SetDeviceModel replaces the field while an await is pending.
            var repository = _netWorkRepository;
            if (repository == null || DeviceModel == null)
            {
                onResult?.Invoke(MobileNetworkStatus.DeviceNotFound, null);
                return;
            }

            // ReadAsync calls the repository synchronously, so a throw from any read, including
            // one before its first await, lands in this catch. The catch reports
            // ModuleMessageReadingFailed instead of letting the exception escape an async void
            // method.
            try
            {
                var module = await ReadAsync<ModuleInfo>(repository.GetMobileNetInfo);
                // A null result, a failed result and a successful result with null Data all end
                // the sequence here.
                if (module is not { IsSuccess: true, Data: not null })
                {
                    onResult?.Invoke(MobileNetworkStatus.ModuleMessageReadingFailed, null);
                    return;
                }

                var moduleInfo = new MobileNetworkModuleInfo
                {
                    IMEI = module.Data.IMEI,
                    ModuleType = module.Data.ModuleType,
                    Version = module.Data.Version,
                    IsSupportSoftSim = module.Data.IsSupportSoftSim,
                    ModuleTypeCode = module.Data.ModuleTypeCode,
                    AliasName = DeviceModel.AliasName,
                };
                // The device key is read only for modules that support a soft SIM. A failed key
                // read leaves DeviceKey null and does not stop the sequence.
                if (moduleInfo.IsSupportSoftSim)
                {
                    var key = await ReadAsync<DeviceKeyInfo>(repository.GetDeviceKeyInfo);
                    moduleInfo.DeviceKey = key?.Data?.DeviceKey;
                }

                var hardware = await ReadAsync<HardwareState>(repository.GetHardwareState);
                // The extended property pattern requires a successful result with non-null Data
                // whose State is true. Anything else stops with SimCardNotRecognizedResult, which
                // carries only the module information.
                if (hardware is not { IsSuccess: true, Data.State: true })
                {
                    onResult?.Invoke(MobileNetworkStatus.NotRecognizeSimCard, new SimCardNotRecognizedResult(moduleInfo));
                    return;
                }

                // These five reads run one after another, each waiting for its own callback. Only
                // a failed configuration read stops the sequence. The others fall back to
                // defaults: no entity SIM, an empty APN list, airplane mode off and LinkError.
                var sim = await ReadAsync<SimSwitch>(repository.GetSoftSimModeInfo);
                var config = await ReadAsync<MobileNetworkConfiguration>(repository.GetCongfiguation);
                var apns = await ReadAsync<APNs>(repository.GetAPNInfo);
                var flight = await ReadAsync<FlightMode>(repository.GetFligthMode);
                var status = await ReadAsync<MobileNetStatus>(repository.GetMobileNetStatus);
                if (config is not { IsSuccess: true, Data: not null })
                {
                    onResult?.Invoke(MobileNetworkStatus.ModuleMessageReadingFailed, null);
                    return;
                }

                // Comparing with true turns a missing result or missing data into false. The same
                // flag also decides IsCanAddApn.
                bool isEntitySim = sim?.Data?.IsEntitySim == true;
                var configInfo = new MobileNetworkConfigInfo
                {
                    BasicConfiguration = config.Data.BasicConfiguration,
                    AdvancedConfiguration = config.Data.AdvancedConfiguration,
                    ApnInfos = apns?.Data?.ApnList ?? new List<ApnInfo>(),
                    IsAirplaneModeEnable = flight?.Data?.FlightModeEnable == true,
                    IsCanAddApn = isEntitySim,
                };
                // Only State equal to 1 gives LinkOK. A state of 0, any other value, or a missing
                // status result gives LinkError, which still carries the full information.
                var linkStatus = status?.Data?.State == 1 ? MobileNetworkStatus.LinkOK : MobileNetworkStatus.LinkError;
                onResult?.Invoke(linkStatus, new AllInfoResult(moduleInfo, configInfo, isEntitySim));
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("读取4G信息异常", ex);
                onResult?.Invoke(MobileNetworkStatus.ModuleMessageReadingFailed, null);
            }
        }

        /// <summary>
        /// 4G 网络检测：按设备的移动网络连接状态（1 为已连接）给出 LinkOK 或 SimFail；
        /// 读取超时为 TimeOut_Sercive，其他读取失败为 None
        /// </summary>
        public async void GetFourGMobileNetStatus(Action<MobileNetworkStatus> onResult, bool isEntitySim)
        {
            // This check has no try/catch, and isEntitySim is only written to the log. It does not
            // change the result.
            var repository = _netWorkRepository;
            if (repository == null)
            {
                onResult?.Invoke(MobileNetworkStatus.DeviceNotFound);
                return;
            }

            NLogHelper.LogInfo($"4G网络检测：{DeviceModel?.Sn}，实体卡：{isEntitySim}");
            var status = await ReadAsync<MobileNetStatus>(repository.GetMobileNetStatus);
            if (status is not { IsSuccess: true, Data: not null })
            {
                // Example: a result with Code -1004 maps to TimeOut_Sercive. A null result makes
                // status?.Code null, which maps to None, the same as any other failure code.
                onResult?.Invoke(status?.Code == -1004 ? MobileNetworkStatus.TimeOut_Sercive : MobileNetworkStatus.None);
                return;
            }

            // Data is present here, so State 1 gives LinkOK and every other value gives SimFail.
            onResult?.Invoke(status.Data.State == 1 ? MobileNetworkStatus.LinkOK : MobileNetworkStatus.SimFail);
        }

        /// <summary>
        /// Adapts a callback-style repository read into a Task that completes with whatever result
        /// the callback receives, including null. RunContinuationsAsynchronously keeps the awaiting
        /// code from running inline inside the repository's callback. TrySetResult ignores any
        /// second callback. If read never calls back, the task never completes and the awaiting
        /// method stays suspended.
        /// </summary>
        private static Task<ResultData<T>?> ReadAsync<T>(Action<Action<ResultData<T>>> read)
        {
            var tcs = new TaskCompletionSource<ResultData<T>?>(TaskCreationOptions.RunContinuationsAsynchronously);
            read(result => tcs.TrySetResult(result));
            return tcs.Task;
        }

        #endregion
    }
}
