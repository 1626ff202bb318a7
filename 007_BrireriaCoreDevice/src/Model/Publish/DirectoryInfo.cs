using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;
using System;

namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 空间信息类
/// </summary>
public class DirectoryInfo
{
    /// <summary>
    /// 求实际可用空间
    /// </summary>
    public long ActuallyAvailableSize => availableSize - reserveSize - criticalSize;
    /// <summary>
    /// 存储类型
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public Enum.DirectoryInfoType type;

    /// <summary>
    /// 存储地址
    /// </summary>
    public string directoryUrl;
    /// <summary>
    /// 总存储空间
    /// </summary>
    public long totalSize;
    /// <summary>
    /// 可用存储空间
    /// </summary>
    public long availableSize;
    /// <summary>
    /// 保留空间
    /// </summary>
    public long reserveSize;
    /// <summary>
    /// 警戒空间
    /// </summary>
    public long criticalSize;
}
