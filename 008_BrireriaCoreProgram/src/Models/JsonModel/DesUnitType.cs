namespace Brireria.Core.Program.Models.JsonModel;

/// <summary>
/// The default value is CopyAndImport.
/// </summary>
public enum DesUnitType
{
    /// <summary>
    /// 复制并导入
    /// </summary>
    CopyAndImport,

    /// <summary>
    /// 只导入
    /// </summary>
    OnlyImport,

    /// <summary>
    /// 办公文档图片
    /// </summary>
    Office,

    /// <summary>
    /// 合并的视频分段
    /// </summary>
    Combination,

    /// <summary>
    /// 本地文件夹
    /// </summary>
    LocalFolder,

    /// <summary>
    /// 其他
    /// </summary>
    Other
}
