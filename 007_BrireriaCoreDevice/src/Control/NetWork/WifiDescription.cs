/*
 * Models for terminal Wi-Fi: the scanned list and each access point as parsed from gateway JSON,
 * the on and off switch, and the per-network IP settings. It also holds a bindable list item for
 * the interface, whose connecting flag notifies through the view-model base class.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace brireria.Core.Device.Control.NetWork;

/// <summary>
/// 热点的连接状态
/// </summary>
public enum AccessPointState
{
    /// <summary>
    /// Numeric values follow declaration order, from Idle as 0 through PasswordError as 6. A
    /// numeric state in JSON maps by these values, so inserting members earlier in the list would
    /// shift them.
    /// </summary>
    Idle,
    Configured,
    Connected,
    Disconnected,
    Disabled,
    // 连接失败 / 密码错误（由 Wi-Fi 连接状态推送写入）
    Failed,
    PasswordError
}

/// <summary>
/// 终端扫描到的 Wi-Fi 列表
/// </summary>
public class WifiDescriptionList
{
    /// <summary>
    /// Starts as an empty list, so a reply without a wifiList key yields zero entries rather than
    /// null.
    /// </summary>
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
    /// <summary>
    /// 1 means on and 0 means off, matching how SetWifiEnabled in NetWorkRepository writes it.
    /// </summary>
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

/// <summary>
/// Wi-Fi 加密方式（界面下拉框的取值）
/// </summary>
public enum EncryptionModel
{
    None,
    WPA2Mode
}

/// <summary>
/// 界面列表中的一个 Wi-Fi 热点（名称、加密、信号、连接状态）
/// </summary>
public class WifiConfigInfo : Brireria.Base.Uitls.Models.ViewModelBase
{
    private bool _connectingVisibility;

    public WifiConfigInfo()
    {
    }

    /// <summary>
    /// Copies the five values once. Apart from ConnectingVisibility, these are plain
    /// auto-properties that raise no notification when changed later.
    /// </summary>
    public WifiConfigInfo(string name, string security, int level, string encryption, AccessPointState state)
    {
        Name = name;
        Security = security;
        Level = level;
        Encryption = encryption;
        State = state;
    }

    public string Name { get; set; }

    public string Security { get; set; }

    public int Level { get; set; }

    public string Encryption { get; set; }

    public AccessPointState State { get; set; }

    /// <summary>
    /// 正在连接该热点（列表项显示连接中的提示）
    /// </summary>
    public bool ConnectingVisibility
    {
        get => _connectingVisibility;
        // Goes through SetProperty with its backing field; it is the only property in this class
        // that does.
        set => SetProperty(ref _connectingVisibility, value);
    }
}
