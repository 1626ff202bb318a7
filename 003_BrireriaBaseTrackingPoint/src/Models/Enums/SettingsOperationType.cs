namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 设置页面操作类型
    /// </summary>
    public enum SettingsOperationType
    {
        /// <summary>
        /// 本地升级
        /// </summary>
        LocalUpgrade,
        
        /// <summary>
        /// 在线升级
        /// </summary>
        OnlineUpgrade,
        
        /// <summary>
        /// 在线降级
        /// </summary>
        OnlineDowngrade,
        
        /// <summary>
        /// 日志路径修改
        /// </summary>
        LogPathModify,
        
        /// <summary>
        /// 系统日志下载
        /// </summary>
        SystemLogDownload,
        
        /// <summary>
        /// 日志配置
        /// </summary>
        LogConfig,
        
        /// <summary>
        /// 日志清理
        /// </summary>
        LogCleanup,
        
        /// <summary>
        /// 设备运行日志下载
        /// </summary>
        DeviceRuntimeLogDownload,
        
        /// <summary>
        /// 主机日志下载
        /// </summary>
        HostLogDownload,
        
        /// <summary>
        /// 4G日志下载
        /// </summary>
        FourGLogDownload,
        
        /// <summary>
        /// 协议program下载
        /// </summary>
        ProgramProtocolDownload,
        
        /// <summary>
        /// 自检报告
        /// </summary>
        SelfCheckReport,
        
        /// <summary>
        /// 播放日志下载
        /// </summary>
        PlayLogDownload,
        
        /// <summary>
        /// 实时日志查询
        /// </summary>
        RealtimeLogQuery,
        
        /// <summary>
        /// 文件上传
        /// </summary>
        FileUpload,
        
        /// <summary>
        /// 文件下载
        /// </summary>
        FileDownload,
        
        /// <summary>
        /// 启用ADB
        /// </summary>
        EnableAdb,
        
        /// <summary>
        /// 禁用ADB
        /// </summary>
        DisableAdb,
        
        /// <summary>
        /// 启用485
        /// </summary>
        Enable485,
        
        /// <summary>
        /// 禁用485
        /// </summary>
        Disable485,
        
        /// <summary>
        /// 启动播放服务
        /// </summary>
        EnablePlayService,
        
        /// <summary>
        /// 禁用播放服务
        /// </summary>
        DisablePlayService,
        
        /// <summary>
        /// 安装软件
        /// </summary>
        SoftwareInstall,
        
        /// <summary>
        /// 运行已安装软件
        /// </summary>
        RunInstalledSoftware,
        
        /// <summary>
        /// 停止已安装软件
        /// </summary>
        StopInstalledSoftware,
        
        /// <summary>
        /// 卸载软件
        /// </summary>
        UninstallSoftware,
        
        /// <summary>
        /// 启用SSH
        /// </summary>
        EnableSsh,
        
        /// <summary>
        /// 禁用SSH
        /// </summary>
        DisableSsh,
        
        /// <summary>
        /// 工作模式切换
        /// </summary>
        WorkModeSwitch,
        
        /// <summary>
        /// 外观切换
        /// </summary>
        AppearanceSwitch,
        
        /// <summary>
        /// 语言切换
        /// </summary>
        LanguageSwitch,
        
        /// <summary>
        /// 用户中心
        /// </summary>
        UserCenter,
        
        /// <summary>
        /// 检查更新
        /// </summary>
        CheckUpdate,
        
        /// <summary>
        /// 了解我们
        /// </summary>
        AboutUs,
        
        /// <summary>
        /// 增量升级
        /// </summary>
        FirmwareUpdate,
        
        /// <summary>
        /// 高级登录
        /// </summary>
        AdvancedLogin,

        /// <summary>
        /// 用户手册
        /// </summary>
        UserManual,

        /// <summary>
        /// 下载App
        /// </summary>
        DownloadApp
    }
}
