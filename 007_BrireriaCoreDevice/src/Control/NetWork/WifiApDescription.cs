using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace brireria.Core.Device.Control.NetWork;

/// <summary>
/// AP描述
/// </summary>
[DataContract]
public class WifiApDescription
{
    /// <summary>
    /// Suffix stays null and ChannelId stays 0 until set. The six-character minimum for the
    /// password given above is not checked here.
    /// </summary>
    public WifiApDescription(string name, string password)
    {
        AliasName = name;
        Password = password;
    }

    /// <summary>
    /// AP 名称，完整的名称 = 前缀 +"_" + ap_数字名称
    /// </summary>
    [JsonProperty("aliasName")]
    public string AliasName { get; set; }


    /// <summary>
    /// AP 名称后缀，完整的名称 = 前缀 +"_"+ ap_数字名称
    /// </summary>
    [JsonProperty("suffix")]
    public string Suffix { get; set; }

    /// <summary>
    /// AP 密码，大于等于 6个字符
    /// </summary>
    [JsonProperty("password")]
    public string Password { get; set; }

    /// <summary>
    /// 当前信道，每次扫描可用信道都会更新 1,2,3,4,5,6,7,8,9,10,11,12,13
    /// </summary>
    [JsonProperty("channelId")]
    public int ChannelId { get; set; }
}
