/*
 * Implements the network contract by mapping each member to a gateway path under the v1 terminal
 * root. Reads use GET, writes POST a model or a small anonymous body, and the gateway's result
 * reaches onResult unchanged. Most settings share one path between the read and the write, so the
 * HTTP verb alone selects the operation. Only GetWifiListSync uses the gateway's blocking Get.
 */
using System;
using System.Collections.Generic;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Brireria.Core.Device.Control.NetWork.model;
using Brireria.Core.Device.WebSocketChannel.Model.Network;

namespace brireria.Core.Device.Control.NetWork;

/// <summary>
/// 网络配置（有线、Wi-Fi、AP、4G、GPS、网络检测），经网关读写；结果原样交给回调
/// </summary>
public class NetWorkRepository : BaseRepository, INetWorkRepository
{
    /// <summary>
    /// Network settings hang below /network under this root, while the version queries sit directly
    /// under it.
    /// </summary>
    private const string V1 = "/terminal/core/v1";

    public NetWorkRepository(DeviceModel deviceModel) : base(deviceModel)
    {
    }

    /// <summary>
    /// parameter defaults to null and is filled only by GetSoftwareVersion. onResult may be null
    /// because the lambda guards it.
    /// </summary>
    private void Get<T>(string path, Action<ResultData<T>> onResult, Dictionary<string, string> parameter = null) =>
        GatewayProtocol.Instance.GetAsync<T>(result => onResult?.Invoke(result), DeviceModel, path, parameter);

    /// <summary>
    /// Every write goes through here. A null data, as in RestartHardware, is forwarded as is.
    /// </summary>
    private void Post<T>(string path, object data, Action<ResultData<T>> onResult) =>
        GatewayProtocol.Instance.PostAsync<T>(result => onResult?.Invoke(result), DeviceModel, path, null, data);

    /// <summary>
    /// Same path as SetNetworkConfiguration: GET reads the list, and POST replaces it.
    /// </summary>
    public void GetNetworkConfiguration(Action<ResultData<EthernetListData>> onResult) => Get<EthernetListData>(V1 + "/network/ethernet", onResult);

    public void SetNetworkConfiguration(EthernetListData networkList, Action<ResultData<EthernetListData>> onResult) => Post<EthernetListData>(V1 + "/network/ethernet", networkList, onResult);

    public void GetNetworkType(Action<ResultData<NetworkType>> onResult) => Get<NetworkType>(V1 + "/network/type", onResult);

    /// <summary>
    /// The TCP network type has its own path but uses the same NetworkType model as GetNetworkType.
    /// </summary>
    public void GetNetworkTcpType(Action<ResultData<NetworkType>> onResult) => Get<NetworkType>(V1 + "/network/tcp/type", onResult);

    public void GetWifiApAccount(Action<ResultData<WifiApDescription>> onResult) => Get<WifiApDescription>(V1 + "/network/wifi/ap", onResult);

    /// <summary>
    /// Writes the access point account to the same path GetWifiApAccount reads; the reply payload
    /// is untyped.
    /// </summary>
    public void ModifyWifiApAccount(WifiApDescription account, Action<ResultData<object>> onResult) => Post<object>(V1 + "/network/wifi/ap", account, onResult);

    public void GetApPowerInfo(Action<ResultData<ApPowerInfo>> onResult) => Get<ApPowerInfo>(V1 + "/network/wifi/ap/power", onResult);

    public void SetApPowerInfo(ApPowerInfo apPowerInfo, Action<ResultData<object>> onResult) => Post<object>(V1 + "/network/wifi/ap/power", apPowerInfo, onResult);

    public void GetApStatu(Action<ResultData<APStatu>> onResult) => Get<APStatu>(V1 + "/network/wifi/ap/status", onResult);

    /// <summary>
    /// Answered with an APStatu, unlike the account and power writes, which return object.
    /// </summary>
    public void SetApStatu(APStatu ApStatu, Action<ResultData<APStatu>> onResult) => Post<APStatu>(V1 + "/network/wifi/ap/status", ApStatu, onResult);

    public void GetApWallStatu(Action<ResultData<ApWallStatu>> onResult) => Get<ApWallStatu>(V1 + "/network/wifi/ap/wall", onResult);

    public void SetApWallStatu(ApWallStatu ApWallStatu, Action<ResultData<ApWallStatu>> onResult) => Post<ApWallStatu>(V1 + "/network/wifi/ap/wall", ApWallStatu, onResult);

    public void GetChannelList(Action<ResultData<Brireria.Core.Device.Control.NetWork.model.ChannelList>> onResult) => Get<Brireria.Core.Device.Control.NetWork.model.ChannelList>(V1 + "/network/wifi/ap/channels", onResult);

    public void GetHardwareExisted(Action<ResultData<HardwareExisted>> onResult) => Get<HardwareExisted>(V1 + "/network/mobile/hardware/existed", onResult);

    /// <summary>
    /// Mobile settings sit under /network/mobile. The config, apn, flight, sim and key sub-paths
    /// each serve both the read and the write.
    /// </summary>
    public void GetCongfiguation(Action<ResultData<MobileNetworkConfiguration>> onResult) => Get<MobileNetworkConfiguration>(V1 + "/network/mobile/config", onResult);

    public void SetCongfiguation(MobileNetworkConfiguration configuration, Action<ResultData<object>> onResult) => Post<object>(V1 + "/network/mobile/config", configuration, onResult);

    public void GetAPNInfo(Action<ResultData<APNs>> onResult) => Get<APNs>(V1 + "/network/mobile/apn", onResult);

    public void SetAPNInfo(APNs apns, Action<ResultData<object>> onResult) => Post<object>(V1 + "/network/mobile/apn", apns, onResult);

    public void GetFligthMode(Action<ResultData<FlightMode>> onResult) => Get<FlightMode>(V1 + "/network/mobile/flight", onResult);

    public void SetFligthMode(FlightMode flightMode, Action<ResultData<object>> onResult) => Post<object>(V1 + "/network/mobile/flight", flightMode, onResult);

    /// <summary>
    /// Posts null as the body, because the restart takes no parameters.
    /// </summary>
    public void RestartHardware(Action<ResultData<object>> onResult) => Post<object>(V1 + "/network/mobile/hardware/restart", null, onResult);

    /// <summary>
    /// Returns the log location as a plain string, not a model.
    /// </summary>
    public void GetLogPath(Action<ResultData<string>> onResult) => Get<string>(V1 + "/network/mobile/log/path", onResult);

    public void GetHardwareState(Action<ResultData<HardwareState>> onResult) => Get<HardwareState>(V1 + "/network/mobile/hardware/state", onResult);

    public void GetMobileNetStatus(Action<ResultData<MobileNetStatus>> onResult) => Get<MobileNetStatus>(V1 + "/network/mobile/status", onResult);

    public void GetGpsLocationConfig(Action<ResultData<GPSLocationInfo>> onResult) => Get<GPSLocationInfo>(V1 + "/network/gps/config", onResult);

    /// <summary>
    /// Writes through the generic RequestData, while the read on the same path yields
    /// GPSLocationInfo.
    /// </summary>
    public void SetGpsLocationConfig(RequestData requestData, Action<ResultData<object>> onResult) => Post<object>(V1 + "/network/gps/config", requestData, onResult);

    public void GetMobileNetInfo(Action<ResultData<ModuleInfo>> onResult) => Get<ModuleInfo>(V1 + "/network/mobile/module", onResult);

    public void GetSoftSimModeInfo(Action<ResultData<SimSwitch>> onResult) => Get<SimSwitch>(V1 + "/network/mobile/sim", onResult);

    public void SetSoftSimModeInfo(SimSwitch simSwitch, Action<ResultData<object>> onResult) => Post<object>(V1 + "/network/mobile/sim", simSwitch, onResult);

    public void GetDeviceKeyInfo(Action<ResultData<DeviceKeyInfo>> onResult) => Get<DeviceKeyInfo>(V1 + "/network/mobile/key", onResult);

    public void SetDeviceKeyInfo(DeviceKeyInfo deviceKeyInfo, Action<ResultData<object>> onResult) => Post<object>(V1 + "/network/mobile/key", deviceKeyInfo, onResult);

    /// <summary>
    /// Live GPS data comes from /network/gps, separate from the /network/gps/config path used by
    /// the two GPS config calls.
    /// </summary>
    public void GetGPSInfo(Action<ResultData<WSGpsInfo>> onResult) => Get<WSGpsInfo>(V1 + "/network/gps", onResult);

    /// <summary>
    /// The body is an anonymous object whose members, ssid, password, hiddenSSID and security, are
    /// named after the parameters.
    /// </summary>
    public void TryConnect(string ssid, string password, bool hiddenSSID, string security, Action<ResultData<object>> onResult, object? obj = null) => Post<object>(V1 + "/network/wifi/connect", new { ssid, password, hiddenSSID, security }, onResult);

    /// <summary>
    /// Disconnect and Forget send only the SSID, each on its own path.
    /// </summary>
    public void Disconnect(string ssid, Action<ResultData<object>> onResult, object? obj = null) => Post<object>(V1 + "/network/wifi/disconnect", new { ssid }, onResult);

    public void Forget(string ssid, Action<ResultData<object>> onResult, object? obj = null) => Post<object>(V1 + "/network/wifi/forget", new { ssid }, onResult);

    public void GetWifiIPConfig(Action<ResultData<WifiIPConfigInfo>> onResult) => Get<WifiIPConfigInfo>(V1 + "/network/wifi/ip", onResult);

    /// <summary>
    /// Answered with a WifiIPConfigInfo, the same model GetWifiIPConfig reads from this path.
    /// </summary>
    public void SetWifiIPConfig(WifiIPConfigInfo wifiIPConfigInfo, Action<ResultData<WifiIPConfigInfo>> onResult) => Post<WifiIPConfigInfo>(V1 + "/network/wifi/ip", wifiIPConfigInfo, onResult);

    public void GetWifiEnabled(Action<ResultData<WifiState>> onResult, object? obj = null) => Get<WifiState>(V1 + "/network/wifi/enable", onResult);

    /// <summary>
    /// true is sent as OpenState 1 and false as 0, the encoding GetWifiEnabled reads back.
    /// </summary>
    public void SetWifiEnabled(bool enable, Action<ResultData<object>> onResult, object? obj = null) => Post<object>(V1 + "/network/wifi/enable", new WifiState { OpenState = enable ? 1 : 0 }, onResult);

    public void SetWifiApState(WiFiAPStationState wiFiApStationState, Action<ResultData<object>> onResult, object? obj = null) => Post<object>(V1 + "/network/wifi/ap/station", wiFiApStationState, onResult);

    public void GetWifiList(Action<ResultData<WifiDescriptionList>> onResult, object? obj = null) => Get<WifiDescriptionList>(V1 + "/network/wifi/list", onResult);

    /// <summary>
    /// Answers with a WifiConfigPathData from the export path, while SetWifiConfiguration posts a
    /// path string under /network/wifi/config.
    /// </summary>
    public void GetWifiConfigurationExportPath(Action<ResultData<WifiConfigPathData>> onResult, object? obj = null) => Get<WifiConfigPathData>(V1 + "/network/wifi/config/export", onResult);

    /// <summary>
    /// The path is sent as the single member, path, of an anonymous body.
    /// </summary>
    public void SetWifiConfiguration(string remotePath, Action<ResultData<object>> onResult, object? obj = null) => Post<object>(V1 + "/network/wifi/config", new { path = remotePath }, onResult);

    /// <summary>
    /// Same path as GetWifiList, but through the gateway's blocking Get, which returns the
    /// ResultData to the caller.
    /// </summary>
    public ResultData<WifiDescriptionList> GetWifiListSync() => GatewayProtocol.Instance.Get<WifiDescriptionList>(DeviceModel, V1 + "/network/wifi/list");

    /// <summary>
    /// The firmware version sits directly under the v1 root, outside /network.
    /// </summary>
    public void GetFirmwareVersion(Action<ResultData<FirmwareVersionInfo>> onResult, object? obj = null) => Get<FirmwareVersionInfo>(V1 + "/version", onResult);

    /// <summary>
    /// Names are joined with commas into one packageNames parameter. For example, ["a", "b"] gives
    /// "a,b", and an empty list gives an empty string. A null list throws ArgumentNullException
    /// from string.Join before any request is made.
    /// </summary>
    public void GetSoftwareVersion(List<string> packageNames, Action<ResultData<List<SoftwareVersionInfo>>> onResult, object? obj = null) => Get<List<SoftwareVersionInfo>>(V1 + "/software/version", onResult, new Dictionary<string, string> { { "packageNames", string.Join(",", packageNames) } });

    public void GetNetDetectionInfo(Action<ResultData<NetworkDetection>> onResult) => Get<NetworkDetection>(V1 + "/network/detection", onResult);

    /// <summary>
    /// Same path as GetNetDetectionInfo, and also answered with a NetworkDetection.
    /// </summary>
    public void SetNetDetectionInfo(NetworkDetection networkDetection, Action<ResultData<NetworkDetection>> onResult) => Post<NetworkDetection>(V1 + "/network/detection", networkDetection, onResult);

    /// <summary>
    /// A check is a POST to /network/detection/check with its own response type.
    /// </summary>
    public void CheckNetDetectionInfo(NetworkCheckInfo networkCheckInfo, Action<ResultData<NetworkCheckInfoResponse>> onResult) => Post<NetworkCheckInfoResponse>(V1 + "/network/detection/check", networkCheckInfo, onResult);
}
