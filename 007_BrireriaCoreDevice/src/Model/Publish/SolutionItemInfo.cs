using Brireria.Core.Device.Models.Publish;

namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 方案文件项：Json 文件类型与本地文件
/// </summary>
public class SolutionItemInfo
{
    public JsonFileType Type { get; set; }

    /// <summary>
    /// There is no default, so this is null until it is set.
    /// </summary>
    public FileInfo FileInfo { get; set; }
}
