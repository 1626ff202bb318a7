using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 开始传输请求（申请方案空间）
/// </summary>
public class StartTransferRequestData
{
    /// <summary>
    /// 发布端标识
    /// </summary>
    public string deviceIdentifier;

    /// <summary>
    /// 所有文件总大小
    /// </summary>
    public long totalSize;

    /// <summary>
    /// 媒体文件总大小
    /// </summary>
    public long totalMediaSize;

    /// <summary>
    /// 是否由终端判断空间
    /// </summary>
    public bool judgeForDevice;

    /// <summary>
    /// 方案类型
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public Enum.SolutionType type;

    /// <summary>
    /// 是否本地
    /// </summary>
    public bool local;

    /// <summary>
    /// 指定的存储位置
    /// </summary>
    public int source;

    /// <summary>
    /// 需要终端校验的文件
    /// </summary>
    public List<string> checkFiles;

    /// <summary>
    /// 媒体文件信息
    /// </summary>
    public List<MediaFileInfo> mediafileInfos;

    /// <summary>
    /// 申请的方案
    /// </summary>
    public SolutionData solutions = new SolutionData();
}
