namespace Brireria.Core.Program.Models.Enums;

/// <summary>
/// 统一命名
/// </summary>
public enum DirectoryTypeEnum
{
    /// <summary>
    /// The default value is Driver.
    /// </summary>
    Driver,
    Folder,
    File
}
