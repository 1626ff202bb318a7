#nullable enable
namespace brireria.Core.Device.Control.NetWork;

using Newtonsoft.Json;

/// <summary>
/// 连接wifi的URL GET /terminal/ap/wifi/link
/// 参数
/// ssid（必填）：连接wifi的ssid
/// password（必填）：wifi密码，加密wifi时需要，开放的wifi不需要
/// hiddenSSID（选填）：字符串格式true/false，隐藏wifi传true
/// security（选填）：连接wifi的加密方式，不填这默认NONE，如果是隐藏wifi且为非开放式wifi这需要传加密方式，如:WPA2-PSK
/// 例子：GET /terminal/ap/wifi/link?ssid=ExampleWifi&amp;password=&lt;password&gt;
/// 
/// SSID: WPA2-PSK 
/// 上面几类验证方式以外的每种类型中都包含以下几种安全模式： 
/// WEP：Wired Equivalent Privacy 有线等效加密。 
/// PSK：Pre-shared Key 预共享密钥 
/// WPA：Wi-Fi Protected Access 保护Wi-Fi安全 
/// WPA2：Wi-Fi Protected Access v2 保护Wi-Fi安全性第2版 
/// 各种常见验证加密方式的含义： 
/// NONE：无验证无加密。 
/// WEP-64：使用64bit以内的WEP key加密验证 
/// WEP-128：使用128bit以内的WEP key加密验证 
/// WEP-152：使用152bit以内的WEP key加密验证 
/// WEP-256：使用256bit以内的WEP key加密验证 
/// WPA-PSK[CCMP]：使用WPA-PSK+CCMP方式加密 
/// WPA-PSK[TKIP]：使用WPA-PSK+TKIP方式加密 
/// WPA-PSK[CCMP+TKIP]：使用WPA-PSK+CCMP/TKIP方式加密 
/// WPA2-PSK[CCMP]：使用WPA2-PSK+CCMP方式加密 
/// WPA2-PSK[TKIP]：使用WPA2-PSK+TKIP方式加密 
/// WPA2-PSK[CCMP+TKIP]：使用WPA2-PSK+CCMP/TKIP方式加密 
/// WPA-EAP/IEEE8021X(RADIOUS)[CCMP]：先通过802.11RADIOUS服务验证后，在使用WPA-EAP方式加密连接。 
/// WPA-EAP/IEEE8021X(RADIOUS)[TKIP]：先通过802.11RADIOUS服务验证后，在使用WPA-EAP方式加密连接。 
/// WPA-EAP/IEEE8021X(RADIOUS)[CCMP+TKIP]：先通过802.11RADIOUS服务验证后，在使用WPA-EAP方式加密连接。 
/// WPA2-EAP/IEEE8021X(RADIOUS)[CCMP]：先通过802.11RADIOUS服务验证后，在使用WPA2-EAP方式加密连接。 
/// WPA2-EAP/IEEE8021X(RADIOUS)[TKIP]：先通过802.11RADIOUS服务验证后，在使用WPA2-EAP方式加密连接。 
/// WPA2-EAP/IEEE8021X(RADIOUS)[CCMP+TKIP]：先通过802.11RADIOUS服务验证后，在使用WPA2-EAP方式加密连接。 
/// 连接events id：wifi_linkwifi 
/// 连接wifi events消息体 
/// stat:0：发送设置请求成功 、1 ：链接中，2：连接成功，3：连接失败 
/// </summary>
public class ConnWifiData
{
    [JsonProperty("ssid")]
    public string Ssid { get; set; }

    [JsonProperty("password")]
    public string Password { get; set; }

    /// <summary>
    /// Sent as a JSON boolean, while the summary describes the query value as the string
    /// true/false.
    /// </summary>
    [JsonProperty("hiddenSSID")]
    public bool HiddenSSID { get; set; }

    [JsonProperty("security")]
    public string Security { get; set; }

    /// <summary>
    /// All four values are stored as given. Per the summary, password may be empty for open
    /// networks, and security defaults to NONE when it is not sent.
    /// </summary>
    public ConnWifiData(string ssid, string password, bool hiddenSSID, string security)
    {
        Ssid = ssid;
        Password = password;
        HiddenSSID = hiddenSSID;
        Security = security;
    }
}
