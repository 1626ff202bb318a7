namespace brireria.Core.Device.Model.Device;

/// <summary>
/// 设备类型：真实终端或演示用的虚拟设备
/// </summary>
public enum DeviceType
{
    Terminal,
    VirtualDevice
}
