/*
 * Describes a USB drive mount event for the WebSocket channel, mapping each property to its
 * camelCase JSON field via JsonProperty. The single constructor takes every field and assigns it
 * unchanged; with no parameterless constructor, Json.NET deserializes through it, matching
 * parameters to properties by name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Device;

/// <summary>
/// 挂载U盘
/// </summary>
public class WSUdiskMount : WSBaseData
{
    /// <summary>
    /// 设备id
    /// </summary>
    [JsonProperty("diskId")]
    public string DiskId { get; set; }

    /// <summary>
    /// 文件id
    /// </summary>
    [JsonProperty("files")]
    public List<int> Files { get; set; }

    /// <summary>
    /// 可用大小
    /// </summary>
    [JsonProperty("freeSize")]
    public long FreeSize { get; set; }

    /// <summary>
    /// U盘label
    /// </summary>
    [JsonProperty("fsLabel")]
    public string FsLabel { get; set; }

    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("isExtend")]
    public bool IsExtend { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("totalSize")]
    public long TotalSize { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }

    /// <summary>
    /// Parameter names match the property names, which lets Json.NET pass each JSON field to the
    /// right argument.
    /// </summary>
    public WSUdiskMount(string diskId, List<int> files, long freeSize, string fsLabel, string id, bool isExtend, string name, string path, long totalSize, string type)
    {
        DiskId = diskId;
        Files = files;
        FreeSize = freeSize;
        FsLabel = fsLabel;
        Id = id;
        IsExtend = isExtend;
        Name = name;
        Path = path;
        TotalSize = totalSize;
        Type = type;
    }
}
