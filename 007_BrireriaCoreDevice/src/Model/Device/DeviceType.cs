namespace brireria.Core.Device.Model.Device;

/// <summary>
/// 设备类型：真实终端或演示用的虚拟设备
/// </summary>
public enum DeviceType
{
    Terminal,
    VirtualDevice,
    /// <summary>
    /// 网络录像机（断网图片按本地路径处理）
    /// </summary>
    NVR
}
