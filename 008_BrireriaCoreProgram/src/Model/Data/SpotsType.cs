namespace Brireria.Core.Program.Model.Data
{
    /// <summary>
    /// 插播类型
    /// </summary>
    public enum SpotsType
    {
        /// <summary>
        /// 立即插播
        /// </summary>
        IMMEDIATELY,

        /// <summary>
        /// 定时插播
        /// </summary>
        TIMING,

        /// <summary>
        /// 延时插播
        /// </summary>
        DELAYED
    }
}
