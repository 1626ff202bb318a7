using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 结束传输时确认的方案信息
/// </summary>
public class TransferSolutionlData
{
    public string identifier;

    public string name;

    public string planListUrl;

    public string thumbnailUrl;

    /// <summary>
    /// This is written as the member name, e.g. "OwnSolution", not as 0.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public Enum.SolutionType type;

    public programInfoData programBaseInfo;
}
