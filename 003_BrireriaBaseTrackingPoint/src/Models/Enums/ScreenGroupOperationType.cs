namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 分组操作类型
    /// </summary>
    public enum ScreenGroupOperationType
    {
        /// <summary>
        /// 增加主分组
        /// </summary>
        CreateGroup,
        
        /// <summary>
        /// 增加子分组
        /// </summary>
        CreateSubGroup,
        
        /// <summary>
        /// 重命名主分组
        /// </summary>
        RenameGroup,
        
        /// <summary>
        /// 重命名子分组
        /// </summary>
        RenameSubGroup,
        
        /// <summary>
        /// 删除主分组
        /// </summary>
        DeleteGroup,
        
        /// <summary>
        /// 删除子分组
        /// </summary>
        DeleteSubGroup,
        
        /// <summary>
        /// 把选定设备移入/移出分组
        /// </summary>
        ModifyGroup,
        
        /// <summary>
        /// 搜索
        /// </summary>
        Search,
        
        /// <summary>
        /// 找不到屏幕
        /// </summary>
        ScreenNotFound,
        
        /// <summary>
        /// 展开侧边栏
        /// </summary>
        ExpandSidebar,
        
        /// <summary>
        /// 隐藏侧边栏
        /// </summary>
        CollapseSidebar,
        
        /// <summary>
        /// 固定IP自动分配
        /// </summary>
        FixedIpAutoAssign,
        
        /// <summary>
        /// 跨网段设备IP变化
        /// </summary>
        UpdateDeviceIp,
    }
}
