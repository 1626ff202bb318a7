namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 超级节目页面操作类型
    /// </summary>
    public enum SuperProgramOperationType
    {
        /// <summary>
        /// 导入超级节目
        /// </summary>
        ImportSuperProgram,
        
        /// <summary>
        /// 新建计划
        /// </summary>
        NewSchedule,
        
        /// <summary>
        /// 生成计划
        /// </summary>
        GenerateSchedule,
        
        /// <summary>
        /// 删除计划
        /// </summary>
        DeleteSchedule,
        
        /// <summary>
        /// 编辑计划
        /// </summary>
        EditSchedule,
        
        /// <summary>
        /// 复制计划
        /// </summary>
        CopySchedule,
        
        /// <summary>
        /// 导出计划
        /// </summary>
        ExportSchedule,
        
        /// <summary>
        /// USB播放
        /// </summary>
        UsbPlay,
        
        /// <summary>
        /// 计划重命名
        /// </summary>
        RenameSchedule,
        
        /// <summary>
        /// 发布计划
        /// </summary>
        PublishSchedule,
        
        /// <summary>
        /// 批量发布计划
        /// </summary>
        BatchPublishSchedule,
    }
}
