namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 分组/设备操作类型
    /// </summary>
    public enum DevicePageName
    {
        /// <summary>
        /// 分组页面
        /// </summary>
        Group,
        
        /// <summary>
        /// 设备页面
        /// </summary>
        Device,
    }
}
