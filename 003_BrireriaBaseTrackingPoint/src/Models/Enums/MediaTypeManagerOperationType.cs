namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 混合介质类型管理页面操作类型
    /// </summary>
    public enum MediaTypeManagerOperationType
    {
        /// <summary>
        /// 导入素材
        /// </summary>
        ImportMedia,
        
        /// <summary>
        /// 删除素材
        /// </summary>
        DeleteMedia,

        /// <summary>
        /// 更改屏幕分辨率
        /// </summary>
        ChangeScreenResolution,

        /// <summary>
        /// 删除失效的小部件
        /// </summary>
        DeleteInvalidWidgets,

        /// <summary>
        /// 增加页面
        /// </summary>
        AddPage,
        /// <summary>
        /// 点击背景音乐
        /// </summary>
        AddBackgroundMusic,

        /// <summary>
        /// 点击页面tab
        /// </summary>
        ClickPageTab,

        /// <summary>
        /// 点击属性tab
        /// </summary>
        ClickPropertyTab,

        /// <summary>
        /// 删除页面
        /// </summary>
        DeletePage,

        /// <summary>
        /// 切换页面
        /// </summary>
        SwitchPage,

        /// <summary>
        /// 复制页面
        /// </summary>
        CopyPage,

        /// <summary>
        /// 调整页面时长
        /// </summary>
        AdjustPageDuration,

        /// <summary>
        /// 时长应用到全部页面
        /// </summary>
        ApplyDurationToAll,

        /// <summary>
        /// 重命名页面
        /// </summary>
        RenamePage,
    }
}
