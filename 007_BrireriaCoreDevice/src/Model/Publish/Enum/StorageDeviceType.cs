namespace brireria.Core.Device.Model.Publish.Enum;

/// <summary>
/// 指定的节目存储位置：本地存储或外接存储
/// </summary>
public enum StorageDeviceType
{
    LOCAL,
    EXTERNAL
}
