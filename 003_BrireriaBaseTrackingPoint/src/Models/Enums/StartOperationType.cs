namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 软件启动操作类型
    /// </summary>
    public enum StartOperationType
    {
        /// <summary>
        /// 软件启动
        /// </summary>
        Start,
    }
}
