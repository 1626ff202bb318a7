namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 控制页面名称枚举
    /// 用于表示当前所在的控制页面类型
    /// </summary>
    public enum ControlPageName
    {
        /// <summary>
        /// 群控页面
        /// </summary>
        GroupControl,
        
        /// <summary>
        /// 设备控制页面
        /// </summary>
        DeviceControl
    }
}
