namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 点击主页Tab操作
    /// </summary>
    public enum HomeTabClickOperationType
    {
        /// <summary>
        /// 全部
        /// </summary>
        All,
        
        /// <summary>
        /// 在线
        /// </summary>
        Online,
        
        /// <summary>
        /// 离线
        /// </summary>
        Offline,
    }
}
