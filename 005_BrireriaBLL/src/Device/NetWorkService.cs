using Brireria.Base.Log;
using brireria.Core.Device;
using brireria.Core.Device.Control.NetWork;
using Brireria.Core.Device.Control.NetWork.model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.WebSocketChannel.Model.Network;

namespace Brireria.Bll.Device
{
    /// <summary>
    /// 网络服务的全局单例：有线、Wi-Fi、热点、网络检测、GPS 与移动网络（设备密钥、飞行模式）
    /// </summary>
    public class NetWorkService
    {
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
            if (_netWorkRepository == null)
            {
                onResult?.Invoke(false);
                return;
            }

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

        #endregion
    }
}
