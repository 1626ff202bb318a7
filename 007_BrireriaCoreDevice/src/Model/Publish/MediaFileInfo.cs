using Newtonsoft.Json;

namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 媒体文件信息
/// </summary>
public class MediaFileInfo
{
    /// <summary>
    /// 文件名
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// 文件大小(KB)
    /// </summary>
    [JsonProperty("size")]
    public long Size { get; set; }
}
