namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 节目管理门户页面操作类型
    /// </summary>
    public enum ProgramManagementOperationType
    {
        /// <summary>
        /// 新建节目
        /// </summary>
        NewProgram,

        /// <summary>
        /// USB播放
        /// </summary>
        UsbPlay,

        /// <summary>
        /// 导入节目
        /// </summary>
        ImportProgram,
        
        /// <summary>
        /// 复制节目
        /// </summary>
        CopyProgram,
        
        /// <summary>
        /// 生成节目
        /// </summary>
        GenerateProgram,
        
        /// <summary>
        /// 删除节目
        /// </summary>
        DeleteProgram,
        
        /// <summary>
        /// 编辑节目
        /// </summary>
        EditProgram,
        
        /// <summary>
        /// 预览节目
        /// </summary>
        PreviewProgram,
        
        /// <summary>
        /// 导出节目
        /// </summary>
        ExportProgram,

        /// <summary>
        /// 读取节目
        /// </summary>
        ReadProgram,

        /// <summary>
        /// 设备端导入节目
        /// </summary>
        DeviceImportProgram,
    }
}
