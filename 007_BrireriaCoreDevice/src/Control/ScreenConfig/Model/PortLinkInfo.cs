using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.ScreenConfig.Model;

/// <summary>
/// Field names on the wire come from the JsonProperty attributes, not from the C# property names.
/// </summary>
[DataContract]
public class PortLinkInfo
{
    /// <summary>
    ///   端口号，从0开始（PhysicalPortId）
    /// </summary>
    [JsonProperty("index")]
    public int PortIndex { get; set; }

    /// <summary>
    ///   端口连接状态（1：接入带载，2：接入不带载，4：未接入）
    /// </summary>
    [JsonProperty("status")]
    public int Status { get; set; }

    /// <summary>
    ///   是否为主口（TB60的口7和11为副口，T60的口3即2为副口）
    /// </summary>
    [JsonProperty("isMasterPort")]
    public bool IsMasterPort { get; set; }

    /// <summary>
    ///   如果是副口：属于哪一个端口（TB60的口7归属于口3，口11归属于口7，T60的口3归属于口1）
    /// </summary>
    [JsonProperty("belongPort")]
    public int BelongPort { get; set; }

    /// <summary>
    ///   端口负载率（已带载的端口上的负载 / 端口支持的最大负载）
    /// </summary>
    [JsonProperty("loadRate")]
    public float LoadRate { get; set; }

    /// <summary>
    ///    端口连接方式 1:ms保持Ando 2:单绿灯码流
    /// </summary>
    [JsonProperty("type")]
    public int Type { get; set; }
}

/// <summary>
/// Serialized as {"state": true|false}; true turns the mapper on.
/// </summary>
public class MappingInfo
{
    /// <summary>
    /// 映射器状态（false关闭，true打开）
    /// </summary>
    [JsonProperty("state")]
    public bool State { get; set; }
}

/// <summary>
/// 接收卡备份文件响应Bean
/// </summary>
public class ReceiveCardBackupFileBean
{
    /// <summary>
    /// 判断备份请求是否成功
    /// </summary>
    [JsonProperty("isSuccess")]
    public bool? IsSuccess { get; set; }

    /// <summary>
    /// 成功备份后保存回来的信息
    /// </summary>
    [JsonProperty("backupFilePath")]
    public string? BackupFilePath { get; set; }
}

/// <summary>
/// ResolveType defaults to 1, which a recover needs, and the list starts empty rather than null.
/// </summary>
[DataContract]
public class ReceiveCardConfigRequest
{
    /// <summary>
    /// 清除归一性生产参数：true 置空，false 不置空
    /// </summary>
    [JsonProperty("solidityRequired")]
    public bool? SolidityRequired { get; set; }

    /// <summary>
    /// 生产参数模式。Recover 时必须为 1
    /// </summary>
    [JsonProperty("resolveType")]
    public int ResolveType { get; set; } = 1;

    /// <summary>
    /// 接收卡参数备份文件列表（每块接收卡对应一条）
    /// </summary>
    [JsonProperty("rcParamBackUpList")]
    public List<RcParamBackUpItem> RcParamBackUpList { get; set; } = new();
}

/// <summary>
/// 单块接收卡需要限制的备份文件映射关系
/// </summary>
[DataContract]
public class RcParamBackUpItem
{
    /// <summary>
    /// 接收卡参数备份文件（JSON格式）的存储路径
    /// </summary>
    [JsonProperty("filePath")]
    public string FilePath { get; set; } = string.Empty;

    /// <summary>
    /// 接收卡参数备份文件（JSON格式）的MD5
    /// </summary>
    [JsonProperty("md5")]
    public string Md5 { get; set; } = string.Empty;

    /// <summary>
    /// 该接收卡所对应的端口号，从0开始
    /// </summary>
    [JsonProperty("portIndex")]
    public int PortIndex { get; set; } = 255;

    /// <summary>
    /// 预留，设置为65535
    /// </summary>
    [JsonProperty("connectedIndex")]
    public int ConnectedIndex { get; set; } = 65535;
}

/// <summary>
/// Both the DataContract and Newtonsoft serializers map this to "config_info", so the name stays
/// the same whichever one is used.
/// </summary>
[DataContract]
public class ReceiveCardRecoverProgressRequest
{
    /// <summary>
    /// 配置信息（内部格式需与还原接口保持一致）
    /// </summary>
    [System.Runtime.Serialization.DataMember(Name = "config_info")]
    [Newtonsoft.Json.JsonProperty("config_info")]
    public RecoverProgressConfigInfo ConfigInfo { get; set; } = new RecoverProgressConfigInfo();
}

/// <summary>
/// The key "ReceiveCard" is PascalCase, unlike the camelCase names on the other models; it must
/// stay exactly as written.
/// </summary>
[DataContract]
public class RecoverProgressConfigInfo
{
    /// <summary>
    /// 接收卡参数
    /// </summary>
    [System.Runtime.Serialization.DataMember(Name = "ReceiveCard")]
    [Newtonsoft.Json.JsonProperty("ReceiveCard")]
    public ReceiveCardConfig ReceiveCard { get; set; } = new ReceiveCardConfig();
}
