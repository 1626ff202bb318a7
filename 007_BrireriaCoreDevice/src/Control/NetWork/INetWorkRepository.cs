/*
 * Contract for terminal network settings: wired Ethernet, the Wi-Fi client and access point,
 * mobile data, GPS, version queries and connectivity detection. Members come mostly in Get and Set
 * pairs and hand their ResultData to onResult. GetWifiListSync is the only member that returns its
 * result directly.
 */
using System;
using System.Collections.Generic;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Control.NetWork.model;
using Brireria.Core.Device.WebSocketChannel.Model.Network;

namespace brireria.Core.Device.Control.NetWork;

/// <summary>
/// 网络配置（有线、Wi-Fi、AP、4G）
/// </summary>
public interface INetWorkRepository
{
    void GetNetworkConfiguration(Action<ResultData<EthernetListData>> onResult);
    /// <summary>
    /// Sends the whole Ethernet list and is answered with an EthernetListData rather than an
    /// untyped object.
    /// </summary>
    void SetNetworkConfiguration(EthernetListData networkList, Action<ResultData<EthernetListData>> onResult);
    void GetNetworkType(Action<ResultData<NetworkType>> onResult);
    void GetNetworkTcpType(Action<ResultData<NetworkType>> onResult);
    void GetWifiApAccount(Action<ResultData<WifiApDescription>> onResult);
    void ModifyWifiApAccount(WifiApDescription account, Action<ResultData<object>> onResult);
    void GetApPowerInfo(Action<ResultData<ApPowerInfo>> onResult);
    void SetApPowerInfo(ApPowerInfo apPowerInfo, Action<ResultData<object>> onResult);
    void GetApStatu(Action<ResultData<APStatu>> onResult);
    /// <summary>
    /// SetApStatu and SetApWallStatu are answered with their own model types, while the other
    /// access point writes return object.
    /// </summary>
    void SetApStatu(APStatu ApStatu, Action<ResultData<APStatu>> onResult);
    void GetApWallStatu(Action<ResultData<ApWallStatu>> onResult);
    void SetApWallStatu(ApWallStatu ApWallStatu, Action<ResultData<ApWallStatu>> onResult);
    void GetChannelList(Action<ResultData<Brireria.Core.Device.Control.NetWork.model.ChannelList>> onResult);
    void GetHardwareExisted(Action<ResultData<HardwareExisted>> onResult);
    void GetCongfiguation(Action<ResultData<MobileNetworkConfiguration>> onResult);
    void SetCongfiguation(MobileNetworkConfiguration configuration, Action<ResultData<object>> onResult);
    void GetAPNInfo(Action<ResultData<APNs>> onResult);
    void SetAPNInfo(APNs apns, Action<ResultData<object>> onResult);
    void GetFligthMode(Action<ResultData<FlightMode>> onResult);
    void SetFligthMode(FlightMode flightMode, Action<ResultData<object>> onResult);
    /// <summary>
    /// Takes no input; NetWorkRepository posts null as the body to the mobile hardware restart
    /// path.
    /// </summary>
    void RestartHardware(Action<ResultData<object>> onResult);
    void GetLogPath(Action<ResultData<string>> onResult);
    void GetHardwareState(Action<ResultData<HardwareState>> onResult);
    void GetMobileNetStatus(Action<ResultData<MobileNetStatus>> onResult);
    void GetGpsLocationConfig(Action<ResultData<GPSLocationInfo>> onResult);
    /// <summary>
    /// Takes a generic RequestData rather than GPSLocationInfo, the type that GetGpsLocationConfig
    /// reads.
    /// </summary>
    void SetGpsLocationConfig(RequestData requestData, Action<ResultData<object>> onResult);
    void GetMobileNetInfo(Action<ResultData<ModuleInfo>> onResult);
    void GetSoftSimModeInfo(Action<ResultData<SimSwitch>> onResult);
    void SetSoftSimModeInfo(SimSwitch simSwitch, Action<ResultData<object>> onResult);
    void GetDeviceKeyInfo(Action<ResultData<DeviceKeyInfo>> onResult);
    void SetDeviceKeyInfo(DeviceKeyInfo deviceKeyInfo, Action<ResultData<object>> onResult);
    void GetGPSInfo(Action<ResultData<WSGpsInfo>> onResult);
    /// <summary>
    /// Connection details arrive as plain parameters; NetWorkRepository packs them into one
    /// anonymous body.
    /// </summary>
    void TryConnect(string ssid, string password, bool hiddenSSID, string security, Action<ResultData<object>> onResult, object? obj = null);
    void Disconnect(string ssid, Action<ResultData<object>> onResult, object? obj = null);
    void Forget(string ssid, Action<ResultData<object>> onResult, object? obj = null);
    void GetWifiIPConfig(Action<ResultData<WifiIPConfigInfo>> onResult);
    void SetWifiIPConfig(WifiIPConfigInfo wifiIPConfigInfo, Action<ResultData<WifiIPConfigInfo>> onResult);
    void GetWifiEnabled(Action<ResultData<WifiState>> onResult, object? obj = null);
    /// <summary>
    /// Takes a bool, which NetWorkRepository sends as WifiState.OpenState 1 or 0, the same model
    /// GetWifiEnabled reads.
    /// </summary>
    void SetWifiEnabled(bool enable, Action<ResultData<object>> onResult, object? obj = null);
    void SetWifiApState(WiFiAPStationState wiFiApStationState, Action<ResultData<object>> onResult, object? obj = null);
    void GetWifiList(Action<ResultData<WifiDescriptionList>> onResult, object? obj = null);
    void GetWifiConfigurationExportPath(Action<ResultData<WifiConfigPathData>> onResult, object? obj = null);
    /// <summary>
    /// Takes a path rather than file content; NetWorkRepository sends only that string, as path.
    /// </summary>
    void SetWifiConfiguration(string remotePath, Action<ResultData<object>> onResult, object? obj = null);
    /// <summary>
    /// Blocks the caller until the gateway answers, because it returns the ResultData instead of
    /// using a callback.
    /// </summary>
    ResultData<WifiDescriptionList> GetWifiListSync();
    void GetFirmwareVersion(Action<ResultData<FirmwareVersionInfo>> onResult, object? obj = null);
    /// <summary>
    /// Package names travel as one comma-joined parameter, so the list must not be null.
    /// </summary>
    void GetSoftwareVersion(List<string> packageNames, Action<ResultData<List<SoftwareVersionInfo>>> onResult, object? obj = null);
    void GetNetDetectionInfo(Action<ResultData<NetworkDetection>> onResult);
    void SetNetDetectionInfo(NetworkDetection networkDetection, Action<ResultData<NetworkDetection>> onResult);
    /// <summary>
    /// Posts a NetworkCheckInfo and is answered with a separate NetworkCheckInfoResponse model.
    /// </summary>
    void CheckNetDetectionInfo(NetworkCheckInfo networkCheckInfo, Action<ResultData<NetworkCheckInfoResponse>> onResult);
}
