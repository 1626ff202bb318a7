namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 终端类型枚举
    /// </summary>
    public enum TerminalType
    {
        /// <summary>
        /// Tplayer
        /// </summary>
        Tplayer,

        /// <summary>
        /// VirtualPlayer
        /// </summary>
        VirtualPlayer,
    }
}
