using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.Discovery;

/// <summary>
/// 搜索到设备时的回调
/// </summary>
public delegate void DeviceDiscoveryListener(DeviceModel deviceModel);
