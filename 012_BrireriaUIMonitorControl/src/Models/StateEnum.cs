namespace Brireria.UI.MonitorControl.Models
{
    /// <summary>
    /// 环境状态
    /// </summary>
    public enum StateEnum
    {
        /// <summary>
        /// 小于:危险
        /// </summary>
        LessDanger = -2,
        /// <summary>
        /// 小于:警告
        /// </summary>
        LessWarn = -1,
        /// <summary>
        /// 正常
        /// </summary>
        Normal = 0,
        /// <summary>
        /// 大于:危险
        /// </summary>
        MoreDanger = 1,
        /// <summary>
        /// 大于:警告
        /// </summary>
        MoreWarn = 2,
        /// <summary>
        /// 低于下限临界值
        /// </summary>
        LowerError = 100,
        /// <summary>
        /// 高于上限临界值
        /// </summary>
        HightError = 101,
        /// <summary>
        /// 警告
        /// </summary>
        Warn = 999
    }
}
