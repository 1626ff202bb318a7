namespace brireria.Core.Device.Model.Publish.Enum;

/// <summary>
/// 终端存储目录类型：本地存储或外接存储
/// </summary>
public enum DirectoryInfoType
{
    LOCAL,
    EXTERNAL
}
