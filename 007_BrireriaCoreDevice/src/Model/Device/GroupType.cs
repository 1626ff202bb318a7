namespace brireria.Core.Device.Model.Device;

/// <summary>
/// 设备组类型：普通设备节点或分组
/// </summary>
public enum GroupType
{
    Standard,
    Group
}
