namespace Brireria.Core.Device.Model.Device
{
    /// <summary>
    /// Values depend on position; CareService is 2.
    /// </summary>
    public enum NTPServiceType
    {
        Service,
        Device,
        CareService,
        /// <summary>
        /// 主设备（组网校时的主机）提供的服务
        /// </summary>
        MasterDeviceService,
        /// <summary>
        /// LoRa 组网设备提供的服务
        /// </summary>
        LoraDeviceService
    }
}
