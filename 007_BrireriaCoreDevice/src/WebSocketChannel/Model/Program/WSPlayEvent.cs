using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Program;


/// <summary>
/// Playback notification for one media item on one device.
/// </summary>
public class WSPlayEvent : WSBaseData
{
    /// <summary>
    /// 设备号称
    /// </summary>
    [JsonProperty("sn")]
    public string Sn { get; set; }

    /// <summary>
    /// 素材id
    /// </summary>
    [JsonProperty("id")]
    public string Id { get; set; }

    /// <summary>
    /// 素材名称
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// 播放路径
    /// </summary>
    [JsonProperty("playPath")]
    public string PlayPath { get; set; }

    /// <summary>
    /// 1.表示视频，2.表示图片 3 视频流 4网页
    /// </summary>
    [JsonProperty("type")]
    public int Type { get; set; }

    /// <summary>
    /// 时长
    /// </summary>
    [JsonProperty("duration")]
    public int Duration { get; set; }

    /// <summary>
    /// 当前在第几步
    /// 0：还在准备阶段，1：监测阶段准备播放，2：播放
    /// </summary>
    [JsonProperty("identifier")]
    public string Identifier { get; set; }

    /// <summary>
    /// 播放类型 两个地方用于过滤。 -3网页播播控制是否处理。 -4音频素材后原通压制是否处理
    /// </summary>
    [JsonProperty("playType")]
    public int PlayType { get; set; } = -1;
}
