namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 任务中心操作类型
    /// </summary>
    public enum TaskCentreOperationType
    {
        /// <summary>
        /// 打开发布中心
        /// </summary>
        ViewPublishCenter = 0,

        /// <summary>
        /// 点击发布中心
        /// </summary>
        ClickPublishCenter,

        /// <summary>
        /// 点击 tab 全部
        /// </summary>
        ClickTabAll,

        /// <summary>
        /// 点击 tab 进行中
        /// </summary>
        ClickTabRunning,

        /// <summary>
        /// 点击 tab 失败
        /// </summary>
        ClickTabFailed,

        /// <summary>
        /// 点击 tab 已完成
        /// </summary>
        ClickTabCompleted,

        /// <summary>
        /// 删除单个任务
        /// </summary>
        DeleteSingleTask,

        /// <summary>
        /// 点击全部取消
        /// </summary>
        CancelAll,

        /// <summary>
        /// 点击全部重试
        /// </summary>
        RetryAll,

        /// <summary>
        /// 点击全部清空
        /// </summary>
        ClearAll,

        /// <summary>
        /// 点击进行中全部取消
        /// </summary>
        CancelAllRunning,

        /// <summary>
        /// 点击进行中全部清空
        /// </summary>
        ClearAllRunning,

        /// <summary>
        /// 点击失败全部重试
        /// </summary>
        RetryAllFailed,

        /// <summary>
        /// 点击失败全部清空
        /// </summary>
        ClearAllFailed,

        /// <summary>
        /// 点击完成全部清空
        /// </summary>
        ClearAllCompleted,
    }
}
