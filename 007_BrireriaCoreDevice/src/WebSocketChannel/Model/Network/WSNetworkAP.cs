/*
 * Network setup payloads. WSCareState reports a binding result alongside total-stage and
 * current-stage counters, a status code and a cloud code. WSNetworkAP carries an on/off state with
 * an ApInfo holding alias, band, channel, password and SSID suffix. Every serialized member maps
 * to the explicit JSON key in its attribute.
 */
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Network;
public  class WSCareState : WSBaseData
{
    /// <summary>
    /// 绑定结果
    /// </summary>
    [JsonProperty("bindResult")]
    public object BindResult { get; set; }

    /// <summary>
    /// 全局总阶段
    /// </summary>
    [JsonProperty("totalStatge")]
    public int TotalStatge { get; set; }

    /// <summary>
    /// 当前阶段
    /// </summary>
    [JsonProperty("stage")]
    public int Stage { get; set; }

    /// <summary>
    /// 当前状态
    /// </summary>
    [JsonProperty("statusCode")]
    public int StatusCode { get; set; }

    /// <summary>
    /// 云端码
    /// </summary>
    [JsonProperty("cloudCode")]
    public int CloudCode { get; set; }

}
public class WSNetworkAP : WSBaseData
{
    /// <summary>
    /// Newtonsoft.Json uses this constructor on deserialization because no parameterless one
    /// exists.
    /// </summary>
    public WSNetworkAP(bool state, ApInfo info)
    {
        State = state;
        Info = info;
    }
    [JsonProperty("state")]
    public bool State { get; set; }

    [JsonProperty("info")]
    public ApInfo Info { get; set; }
}
public class ApInfo
{
    [JsonProperty("aliasName")]
    public string AliasName { get; set; }

    [JsonProperty("band")]
    public string Band { get; set; }

    [JsonProperty("channelId")]
    public int ChannelId { get; set; }

    [JsonProperty("password")]
    public string Password { get; set; }

    /// <summary>
    /// ssid 后缀
    /// </summary>
    [JsonProperty("suffix")]
    public string Suffix { get; set; }
}
