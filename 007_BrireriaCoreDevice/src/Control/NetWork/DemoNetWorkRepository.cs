/*
 * Implements INetWorkRepository with canned answers for virtual devices, so the network screens
 * can run without a real terminal. Nearly every method builds a ResultData success value and
 * passes it, with the caller's callback, to ToUiThread from BaseRepository. Nothing is stored.
 * Setters ignore their input and report success, except SetWifiIPConfig and SetNetDetectionInfo,
 * which echo the argument back. A set followed by a get therefore still yields the original
 * sample. Only the channel data varies, looked up through ProductModelConfigHelper by the device's
 * product name.
 */
using brireria.Core.Device.Model.Auth;
using Brireria.Core.Device.Control.NetWork.model;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.WebSocketChannel.Model.Network;
using Brireria.Core.Device.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace brireria.Core.Device.Control.NetWork;

public class DemoNetWorkRepository : BaseRepository, INetWorkRepository
{
    /// <summary>
    /// The device model is kept by BaseRepository; only its ProductName is read here, by the two
    /// channel lookups.
    /// </summary>
    public DemoNetWorkRepository(DeviceModel deviceModel) : base(deviceModel)
    { }

    /// <summary>
    /// Reports a single ethernet entry with the DHCP flag set and sample addresses in a /24
    /// network; Name and ScopeId keep the EthernetConfiguration defaults, "eth0" and -1.
    /// </summary>
    public void GetNetworkConfiguration(Action<ResultData<EthernetListData>> onResult)
    {
        var c = onResult;
        var result = new List<EthernetConfiguration>();
        result.Add(new EthernetConfiguration(true, "203.0.113.5", "255.255.255.0", "203.0.113.1", new string[] { "203.0.113.1" }));

        ToUiThread(c, ResultData<EthernetListData>.Success(new EthernetListData(result)));

    }

    /// <summary>
    /// Discards networkList and answers with an empty ethernet list rather than the submitted one,
    /// so the result cannot be used to confirm applied settings.
    /// </summary>
    public void SetNetworkConfiguration(EthernetListData networkList, Action<ResultData<EthernetListData>> onResult)
    {
        ToUiThread(onResult, ResultData<EthernetListData>.Success(new EthernetListData(new List<EthernetConfiguration>())));
    }

    /// <summary>
    /// Both network type queries return a NetworkType whose Type is the int default, 0.
    /// </summary>
    public void GetNetworkType(Action<ResultData<NetworkType>> onResult)
    {
        ToUiThread(onResult, ResultData<NetworkType>.Success(new NetworkType()));
    }

    public void GetNetworkTcpType(Action<ResultData<NetworkType>> onResult)
    {
        ToUiThread(onResult, ResultData<NetworkType>.Success(new NetworkType()));
    }

    /// <summary>
    /// Returns fixed credentials, the name "Test" and a ten-character password, plus a channel
    /// taken from the product configuration.
    /// </summary>
    public void GetWifiApAccount(Action<ResultData<WifiApDescription>> onResult)
    {
        WifiApDescription result = new WifiApDescription("Test", "Test123456");

        // The helper gets null as its first argument and the product name as its second;
        // GetChannelList below makes the same call.
        Brireria.Core.Device.Control.NetWork.model.ChannelList channelList = ProductModelConfigHelper.GetChannelList(null, DeviceModel.ProductName);
        // A null channel list makes the ?. yield null and the ?? substitute 13, the top of the 1
        // to 13 range listed on WifiApDescription.ChannelId.
        result.ChannelId = channelList?.AutoChannel ?? 13;

        ToUiThread<WifiApDescription>(onResult, ResultData<WifiApDescription>.Success(result));
    }

    /// <summary>
    /// The account is discarded, so the next GetWifiApAccount still returns the "Test" values.
    /// </summary>
    public void ModifyWifiApAccount(WifiApDescription account, Action<ResultData<object>> onResult)
    {
        ToUiThread<object>(onResult, ResultData<object>.Success());
    }

    /// <summary>
    /// Always reports power 0, and SetApPowerInfo below ignores its argument, so the value never
    /// changes.
    /// </summary>
    public void GetApPowerInfo(Action<ResultData<ApPowerInfo>> onResult)
    {
        ToUiThread<ApPowerInfo>(onResult, ResultData<ApPowerInfo>.Success(new ApPowerInfo(0)));
    }

    public void SetApPowerInfo(ApPowerInfo apPowerInfo, Action<ResultData<object>> onResult)
    {
        ToUiThread<object>(onResult, ResultData<object>.Success());
    }

    /// <summary>
    /// Always answers with enable set to true.
    /// </summary>
    public void GetApStatu(Action<ResultData<APStatu>> onResult)
    {
        ToUiThread<APStatu>(onResult, ResultData<APStatu>.Success(new APStatu() { enable = true}));
    }

    /// <summary>
    /// Ignores the request and returns a new APStatu with enable false, which differs from the true
    /// that GetApStatu reports.
    /// </summary>
    public void SetApStatu(APStatu ApStatu, Action<ResultData<APStatu>> onResult)
    {
        ToUiThread<APStatu>(onResult, ResultData<APStatu>.Success(new APStatu()));
    }

    /// <summary>
    /// Both wall-status calls return a new ApWallStatu with state false; the request passed to
    /// SetApWallStatu is not read.
    /// </summary>
    public void GetApWallStatu(Action<ResultData<ApWallStatu>> onResult)
    {
        ToUiThread<ApWallStatu>(onResult, ResultData<ApWallStatu>.Success(new ApWallStatu()));
    }

    public void SetApWallStatu(ApWallStatu ApWallStatu, Action<ResultData<ApWallStatu>> onResult)
    {
        ToUiThread<ApWallStatu>(onResult, ResultData<ApWallStatu>.Success(new ApWallStatu()));
    }

    /// <summary>
    /// The helper's result is passed on as is, so a null channel list reaches the callback as the
    /// success payload, whereas GetWifiApAccount substitutes channel 13.
    /// </summary>
    public void GetChannelList(Action<ResultData<Brireria.Core.Device.Control.NetWork.model.ChannelList>> onResult)
    {
        Brireria.Core.Device.Control.NetWork.model.ChannelList channelList = ProductModelConfigHelper.GetChannelList(null, DeviceModel.ProductName);

        ToUiThread<Brireria.Core.Device.Control.NetWork.model.ChannelList>(onResult, ResultData<Brireria.Core.Device.Control.NetWork.model.ChannelList>.Success(channelList));
    }

    /// <summary>
    /// IsExisted stays false, the bool default, so the hardware is reported as absent.
    /// </summary>
    public void GetHardwareExisted(Action<ResultData<HardwareExisted>> onResult)
    {
        ToUiThread<HardwareExisted>(onResult, ResultData<HardwareExisted>.Success(new HardwareExisted()));
    }

    /// <summary>
    /// Mobile network configuration, APN and flight mode getters return default-constructed
    /// objects, and their setters discard the input and report success.
    /// </summary>
    public void GetCongfiguation(Action<ResultData<MobileNetworkConfiguration>> onResult)
    {
        ToUiThread<MobileNetworkConfiguration>(onResult, ResultData<MobileNetworkConfiguration>.Success(new MobileNetworkConfiguration()));
    }

    public void SetCongfiguation(MobileNetworkConfiguration configuration, Action<ResultData<object>> onResult)
    {
        ToUiThread<object>(onResult, ResultData<object>.Success());
    }

    public void GetAPNInfo(Action<ResultData<APNs>> onResult)
    {
        ToUiThread<APNs>(onResult, ResultData<APNs>.Success(new APNs()));
    }

    public void SetAPNInfo(APNs apns, Action<ResultData<object>> onResult)
    {
        ToUiThread<object>(onResult, ResultData<object>.Success());
    }

    public void GetFligthMode(Action<ResultData<FlightMode>> onResult)
    {
        ToUiThread<FlightMode>(onResult, ResultData<FlightMode>.Success(new FlightMode()));
    }

    public void SetFligthMode(FlightMode flightMode, Action<ResultData<object>> onResult)
    {
        ToUiThread<object>(onResult, ResultData<object>.Success());
    }

    /// <summary>
    /// No hardware action happens; success is reported immediately.
    /// </summary>
    public void RestartHardware(Action<ResultData<object>> onResult)
    {
        ToUiThread<object>(onResult, ResultData<object>.Success());
    }

    public void GetLogPath(Action<ResultData<string>> onResult)
    {

    }

    /// <summary>
    /// Hardware state, mobile status and GPS location come back as default-constructed objects;
    /// SetGpsLocationConfig ignores its RequestData.
    /// </summary>
    public void GetHardwareState(Action<ResultData<HardwareState>> onResult)
    {
        ToUiThread<HardwareState>(onResult, ResultData<HardwareState>.Success(new HardwareState()));
    }

    public void GetMobileNetStatus(Action<ResultData<MobileNetStatus>> onResult)
    {
        ToUiThread<MobileNetStatus>(onResult, ResultData<MobileNetStatus>.Success(new MobileNetStatus()));
    }

    public void GetGpsLocationConfig(Action<ResultData<GPSLocationInfo>> onResult)
    {
        ToUiThread<GPSLocationInfo>(onResult, ResultData<GPSLocationInfo>.Success(new GPSLocationInfo()));
    }

    public void SetGpsLocationConfig(RequestData requestData, Action<ResultData<object>> onResult)
    {
        ToUiThread<object>(onResult, ResultData<object>.Success());
    }

    /// <summary>
    /// The only populated module description: type code 3, fixed model, IMEI and version strings,
    /// and soft-SIM support set to true.
    /// </summary>
    public void GetMobileNetInfo(Action<ResultData<ModuleInfo>> onResult)
    {
        ToUiThread<ModuleInfo>(onResult, ResultData<ModuleInfo>.Success(new ModuleInfo()
        {
            ModuleTypeCode = 3,
            ModuleType = "EC20F",
            IMEI = "867018064583168_demo",
            Version = "EC20CEFRSGR08A03M2G_BETA0220",
            IsSupportSoftSim = true
        }));
    }

    /// <summary>
    /// Soft-SIM mode and device key info follow the same pattern: defaults on read, ignored input
    /// on write.
    /// </summary>
    public void GetSoftSimModeInfo(Action<ResultData<SimSwitch>> onResult)
    {
        ToUiThread<SimSwitch>(onResult, ResultData<SimSwitch>.Success(new SimSwitch()));
    }

    public void SetSoftSimModeInfo(SimSwitch simSwitch, Action<ResultData<object>> onResult)
    {
        ToUiThread<object>(onResult, ResultData<object>.Success());
    }

    public void GetDeviceKeyInfo(Action<ResultData<DeviceKeyInfo>> onResult)
    {
        ToUiThread<DeviceKeyInfo>(onResult, ResultData<DeviceKeyInfo>.Success(new DeviceKeyInfo()));
    }

    public void SetDeviceKeyInfo(DeviceKeyInfo deviceKeyInfo, Action<ResultData<object>> onResult)
    {
        ToUiThread<object>(onResult, ResultData<object>.Success());
    }

    public void GetGPSInfo(Action<ResultData<WSGpsInfo>> onResult)
    {
        ToUiThread<WSGpsInfo>(onResult, ResultData<WSGpsInfo>.Success(new WSGpsInfo()));
    }

    /// <summary>
    /// TryConnect, Disconnect and Forget read none of their arguments, including the optional obj,
    /// and report success, so no connection state changes.
    /// </summary>
    public void TryConnect(string ssid, string password, bool hiddenSSID, string security, Action<ResultData<object>> onResult,
        object? obj = null)
    {
        ToUiThread<object>(onResult, ResultData<object>.Success());
    }

    public void Disconnect(string ssid, Action<ResultData<object>> onResult, object? obj = null)
    {
        ToUiThread<object>(onResult, ResultData<object>.Success());
    }

    public void Forget(string ssid, Action<ResultData<object>> onResult, object? obj = null)
    {
        ToUiThread<object>(onResult, ResultData<object>.Success());
    }

    /// <summary>
    /// Returns a default WifiIPConfigInfo even after SetWifiIPConfig, because the setter below only
    /// echoes its argument without storing it.
    /// </summary>
    public void GetWifiIPConfig(Action<ResultData<WifiIPConfigInfo>> onResult)
    {
        ToUiThread<WifiIPConfigInfo>(onResult, ResultData<WifiIPConfigInfo>.Success(new WifiIPConfigInfo()));
    }

    public void SetWifiIPConfig(WifiIPConfigInfo wifiIPConfigInfo, Action<ResultData<WifiIPConfigInfo>> onResult)
    {
        ToUiThread<WifiIPConfigInfo>(onResult, ResultData<WifiIPConfigInfo>.Success(wifiIPConfigInfo));
    }

    /// <summary>
    /// The enabled state is a default WifiState regardless of earlier SetWifiEnabled calls.
    /// </summary>
    public void GetWifiEnabled(Action<ResultData<WifiState>> onResult, object? obj = null)
    {
        ToUiThread<WifiState>(onResult, ResultData<WifiState>.Success(new WifiState()));
    }

    public void SetWifiEnabled(bool enable, Action<ResultData<object>> onResult, object? obj = null)
    {
        ToUiThread<object>(onResult, ResultData<object>.Success());
    }

    public void SetWifiApState(WiFiAPStationState wiFiApStationState, Action<ResultData<object>> onResult,
        object? obj = null)
    {
        ToUiThread<object>(onResult, ResultData<object>.Success());
    }

    /// <summary>
    /// Delegates to GetWifiListSync so the callback and synchronous paths return the same three
    /// networks.
    /// </summary>
    public void GetWifiList(Action<ResultData<WifiDescriptionList>> onResult, object? obj = null)
    {
        ToUiThread<WifiDescriptionList>(onResult, GetWifiListSync());
    }

    /// <summary>
    /// Returns a fixed path string only; no file is created or read here.
    /// </summary>
    public void GetWifiConfigurationExportPath(Action<ResultData<WifiConfigPathData>> onResult, object? obj = null)
    {
        ToUiThread<WifiConfigPathData>(onResult, ResultData<WifiConfigPathData>.Success(new WifiConfigPathData()
        {
            Value = "/mnt/sdcard/nova/viplex_terminal/config/wifi/demo_1773112288121_wifi.txt"
        }));
    }

    public void SetWifiConfiguration(string remotePath, Action<ResultData<object>> onResult, object? obj = null)
    {
        ToUiThread<object>(onResult, ResultData<object>.Success());
    }

    /// <summary>
    /// Builds a new list on each call: three networks whose Level runs 1 to 3, with states
    /// Connected, Configured and Idle, one each.
    /// </summary>
    public ResultData<WifiDescriptionList> GetWifiListSync()
    {
        return ResultData<WifiDescriptionList>.Success(new WifiDescriptionList()
        {
            WifiList = new List<WifiDescription>()
            {
                new WifiDescription()
                {
                    // BSSID and Security repeat the SSID text, so they serve as labels, not
                    // hardware addresses or security modes.
                    SSID = "wifi1",
                    BSSID = "wifi1",
                    Level = 1,
                    Security = "wifi1",
                    State = AccessPointState.Connected
                },
                new WifiDescription()
                {
                    SSID = "wifi2",
                    BSSID = "wifi2",
                    Level = 2,
                    Security = "wifi2",
                    State = AccessPointState.Configured
                },
                new WifiDescription()
                {
                    SSID = "wifi3",
                    BSSID = "wifi3",
                    Level = 3,
                    Security = "wifi3",
                    State = AccessPointState.Idle
                },
            }
        });
    }
    #region 升级

    public void GetFirmwareVersion(Action<ResultData<FirmwareVersionInfo>> onResult, object? obj = null)
    {
        ToUiThread<FirmwareVersionInfo>(onResult, ResultData<FirmwareVersionInfo>.Success(new FirmwareVersionInfo()));
    }

    /// <summary>
    /// packageNames is not read; the result is an empty list, so no package versions are reported.
    /// </summary>
    public void GetSoftwareVersion(List<string> packageNames, Action<ResultData<List<SoftwareVersionInfo>>> onResult, object? obj = null)
    {
        ToUiThread<List<SoftwareVersionInfo>>(onResult, ResultData<List<SoftwareVersionInfo>>.Success(new List<SoftwareVersionInfo>()));
    }

    #endregion

    /// <summary>
    /// Returns two enabled detection entries: type 1 pointing at a web host name and type 2 whose
    /// address is the literal "Cloud".
    /// </summary>
    public void GetNetDetectionInfo(Action<ResultData<NetworkDetection>> onResult)
    {
        ToUiThread(onResult, ResultData<NetworkDetection>.Success(new NetworkDetection()
        {
            networkConfigs = new List<NetworkConfig>()
            {
                new NetworkConfig()
                {
                    type = 1,
                    enable = true,
                    address = "www.baidu.com",
                },
                new NetworkConfig()
                {
                    type = 2,
                    enable = true,
                    address = "Cloud",
                },
            },
        }));
    }

    /// <summary>
    /// Echoes the submitted NetworkDetection without storing it, so the next GetNetDetectionInfo
    /// returns the two sample entries again.
    /// </summary>
    public void SetNetDetectionInfo(NetworkDetection networkDetection, Action<ResultData<NetworkDetection>> onResult)
    {
        ToUiThread<NetworkDetection>(onResult, ResultData<NetworkDetection>.Success(networkDetection));
    }

    /// <summary>
    /// The check input is ignored and a default NetworkCheckInfoResponse is returned.
    /// </summary>
    public void CheckNetDetectionInfo(NetworkCheckInfo networkCheckInfo, Action<ResultData<NetworkCheckInfoResponse>> onResult)
    {
        ToUiThread(onResult, ResultData<NetworkCheckInfoResponse>.Success(new NetworkCheckInfoResponse()));
    }
}
