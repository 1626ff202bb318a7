namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 发布操作类型
    /// </summary>
    public enum PublishOperationType
    {
        /// <summary>
        /// 发布/调度
        /// </summary>
        PublishSingle,
        
        /// <summary>
        /// 批量发布/批量调度
        /// </summary>
        PublishBatch,
    }
}
