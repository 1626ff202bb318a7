namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 方案标识与名称
/// </summary>
public class SolutionData
{
    /// <summary>
    /// No JsonProperty here; the lower-case property names are the JSON keys themselves.
    /// </summary>
    public string identifier { get; set; }

    public string name { get; set; }
}
