namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 屏幕状态
    /// </summary>
    public enum ScreenStatus
    {
        /// <summary>
        /// 开机
        /// </summary>
        On,
        
        /// <summary>
        /// 关机
        /// </summary>
        Off
    }
}
