using Newtonsoft.Json;

namespace Brireria.Core.Device.Program.Model;

/// <summary>
/// 终端推送的节目压缩状态（topic program_compress_status）
/// </summary>
public class ProgramCompressStatus
{
    [JsonProperty("identifier")]
    public string Identifier { get; set; }

    [JsonProperty("status")]
    public CompressStatus Status { get; set; }

    /// <summary>
    /// 压缩进度 0-100
    /// </summary>
    [JsonProperty("progress")]
    public int Progress { get; set; }
}
