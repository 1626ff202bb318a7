using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brireria.Core.Device.WebSocketChannel.Model;

/// <summary>
/// 订阅消息的 data：Topic 列表与是否 sticky（sticky 订阅先收到该 Topic 的最后一条消息）
/// </summary>
public class SubcriptionData
{
    public SubcriptionData(List<string> topics, bool isSticky)
    {
        Topics = topics;
        IsSticky = isSticky;
    }

    [JsonProperty("topics")]
    public List<string> Topics { get; set; }

    [JsonProperty("sticky")]
    public bool IsSticky { get; set; }
}

/// <summary>
/// 退订消息的 data：Topic 名称数组
/// </summary>
public class UnsubscriptionData : List<string>
{
    public UnsubscriptionData(IEnumerable<string> topics) : base(topics)
    {
    }
}
