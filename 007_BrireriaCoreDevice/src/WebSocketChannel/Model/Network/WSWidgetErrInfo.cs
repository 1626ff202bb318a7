using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Network;

/// <summary>
/// Widget resource failure; strings default to empty so a missing field never reads as null.
/// </summary>
public class WSWidgetErrInfo : WSBaseData
{
    /// <summary>
    /// 错误类型
    /// </summary>
    [JsonProperty("type")]
    public string ErrType { get; set; } = string.Empty;

    /// <summary>
    /// 错误码
    /// 0成功，1：资源获取异常，2：资源格式不支持，3：资源转换异常,4：资源无实体地址
    /// </summary>
    [JsonProperty("errorCode")]
    public int ErrorCode { get; set; }
    /// <summary>
    /// 页面ID
    /// </summary>
    [JsonProperty("pageId")]
    public string PageId { get; set; } = string.Empty;
    /// <summary>
    /// 页面名称
    /// </summary>
    [JsonProperty("pageName")]
    public string PageName { get; set; } = string.Empty;
    /// <summary>
    /// 节目ID
    /// </summary>
    [JsonProperty("programId")]
    public string ProgramId { get; set; } = string.Empty;


    /// <summary>
    /// 素材ID
    /// </summary>
    [JsonProperty("mediaId")]
    public string MediaId { get; set; } = string.Empty;

}
