/*
 * Names a device's link type; an unset value reads as ETH0.
 */
namespace brireria.Core.Device.Model.Device;

/// <summary>
/// 设备连接方式（有线、无线、AP、USB）
/// </summary>
public enum DeviceConnectType
{
    ETH0,
    WLAN,
    AP,
    USB
}
