using Newtonsoft.Json;

namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 调用结束文件传输返回的数据
/// </summary>
public class EndTransferResponseData
{
    /// <summary>
    /// 错误信息
    /// </summary>
    [JsonProperty("errorStr")]
    public string ErrorStr { get; set; }
    /// <summary>
    /// 错误类型，默认是0-静态文件错误（可选字段）1-动态文件错误（可选字段）
    /// </summary>
    [JsonProperty("errorType")]
    public int ErrorType { get; set; }
}
