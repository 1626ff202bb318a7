namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 播放状态
    /// </summary>
    public enum PlayStatus
    {
        /// <summary>
        /// 开始播放
        /// </summary>
        Playing,
        
        /// <summary>
        /// 暂停播放
        /// </summary>
        Paused,

        /// <summary>
        /// 停止播放
        /// </summary>
        Stopped,
    }
}
