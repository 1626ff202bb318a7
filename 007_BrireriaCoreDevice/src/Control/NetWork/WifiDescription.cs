using System.Collections.Generic;
using Newtonsoft.Json;

namespace brireria.Core.Device.Control.NetWork;

/// <summary>
/// 热点的连接状态
/// </summary>
public enum AccessPointState
{
    Idle,
    Configured,
    Connected
}

/// <summary>
/// 终端扫描到的 Wi-Fi 列表
/// </summary>
public class WifiDescriptionList
{
    [JsonProperty("wifiList")]
    public List<WifiDescription> WifiList { get; set; } = new List<WifiDescription>();
}

/// <summary>
/// 单个 Wi-Fi 热点
/// </summary>
public class WifiDescription
{
    [JsonProperty("ssid")]
    public string SSID { get; set; }

    [JsonProperty("bssid")]
    public string BSSID { get; set; }

    [JsonProperty("level")]
    public int Level { get; set; }

    [JsonProperty("security")]
    public string Security { get; set; }

    [JsonProperty("state")]
    public AccessPointState State { get; set; }
}

/// <summary>
/// Wi-Fi 开关状态
/// </summary>
public class WifiState
{
    [JsonProperty("openState")]
    public int OpenState { get; set; }
}

/// <summary>
/// Wi-Fi 连接的 IP 配置，按小写属性名序列化
/// </summary>
public class WifiIPConfigInfo
{
    public string ssid { get; set; }
    public string security { get; set; }
    public bool isStaticIp { get; set; }
    public string ip { get; set; }
    public string mask { get; set; }
    public string gateWay { get; set; }
    public string[] dns { get; set; }
}
