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
    OnlyImport
}
