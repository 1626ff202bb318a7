namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 云屏幕终端控制操作类型
    /// </summary>
    public enum TerminalControlOperationType
    {
        /// <summary>
        /// 重启
        /// </summary>
        Reboot,
        
        /// <summary>
        /// 定时重启
        /// </summary>
        ScheduledReboot,
        
        /// <summary>
        /// 色温调节
        /// </summary>
        ColorTemperature,
        
        /// <summary>
        /// 亮度调节
        /// </summary>
        Brightness,
        
        /// <summary>
        /// 音量调节
        /// </summary>
        Volume,
        
        /// <summary>
        /// 屏幕状态设置
        /// </summary>
        ScreenStatus,
        
        /// <summary>
        /// 播放状态设置
        /// </summary>
        PlayStatus,
        
        /// <summary>
        /// 播放状态从头开始
        /// </summary>
        PlayFromStart,
        
        /// <summary>
        /// 清理存储
        /// </summary>
        ClearStorage,

        /// <summary>
        /// 点击清理存储
        /// </summary>
        ClickClearStorage,

        /// <summary>
        /// 修改密码
        /// </summary>
        ChangePassword,
        
        /// <summary>
        /// 设备重命名
        /// </summary>
        RenameDevice,
        
        /// <summary>
        /// 日志下载
        /// </summary>
        LogDownload,
        
        /// <summary>
        /// 退出登录
        /// </summary>
        Logout,
        
        /// <summary>
        /// 删除设备
        /// </summary>
        DeleteDevice,
        
        /// <summary>
        /// 节目点播
        /// </summary>
        ProgramOnDemand,
        
        /// <summary>
        /// 输入源
        /// </summary>
        InputSource,
        
        /// <summary>
        /// 输入源配置
        /// </summary>
        InputSourceConfig,
        
        /// <summary>
        /// 输入播放设置
        /// </summary>
        InputPlaySettings,
        
        /// <summary>
        /// 电源控制
        /// </summary>
        PowerControl,
        
        /// <summary>
        /// 暂停播放
        /// </summary>
        PausePlay,
        
        /// <summary>
        /// 继续播放
        /// </summary>
        ResumePlay,
        
        /// <summary>
        /// 切换节目
        /// </summary>
        SwitchProgram,
        
        /// <summary>
        /// 网络设置
        /// </summary>
        NetworkSettings,
        
        /// <summary>
        /// 显示设置
        /// </summary>
        DisplaySettings,
        
        /// <summary>
        /// 播放设置
        /// </summary>
        PlaySettings,
        
        /// <summary>
        /// 绑定云平台
        /// </summary>
        BindCloudPlatform,
        
        /// <summary>
        /// 捕获_去注册
        /// </summary>
        GoToRegister,
        
        /// <summary>
        /// 外设设置
        /// </summary>
        PeripheralSettings,
        
        /// <summary>
        /// 开发者选项
        /// </summary>
        DeveloperOptions,
        
        /// <summary>
        /// 导出运行记录
        /// </summary>
        ExportRuntimeRecord,
        
        /// <summary>
        /// 查看故障
        /// </summary>
        ViewFault,
        
        /// <summary>
        /// 手动恢复
        /// </summary>
        ManualRecovery,
        
        /// <summary>
        /// 屏幕分辨率
        /// </summary>
        ScreenResolution,
        
        /// <summary>
        /// 点击节目旋转
        /// </summary>
        ClickProgramRotate,
        
        /// <summary>
        /// 点击开机画面
        /// </summary>
        ClickBootLogo,
        
        /// <summary>
        /// 点击预置图片
        /// </summary>
        ClickPresetImage,
        
        /// <summary>
        /// 点击离线图片
        /// </summary>
        ClickOfflineImage,
        
        /// <summary>
        /// 开启USB简易节目
        /// </summary>
        EnableUsbSimpleProgram,
        
        /// <summary>
        /// 关闭USB简易节目
        /// </summary>
        DisableUsbSimpleProgram,
        
        /// <summary>
        /// 开启多屏拼接
        /// </summary>
        EnableMultiScreenSplice,
        
        /// <summary>
        /// 关闭多屏拼接
        /// </summary>
        DisableMultiScreenSplice,
        
        /// <summary>
        /// 点击节目管理
        /// </summary>
        ClickProgramManagement,
        
        /// <summary>
        /// 点击播放配置
        /// </summary>
        ClickPlayConfig,
        
        /// <summary>
        /// 点击读取节目
        /// </summary>
        ReadProgram,
        
        /// <summary>
        /// 点击读取播放配置
        /// </summary>
        ReadPlayConfig,
        
        /// <summary>
        /// 屏幕拓扑
        /// </summary>
        ScreenTopology,
        
        /// <summary>
        /// 部署本地配置文件
        /// </summary>
        DeployLocalConfigFile,
        
        /// <summary>
        /// 下载云端配置文件
        /// </summary>
        DownloadCloudConfigFile,
        
        /// <summary>
        /// 部署云端配置文件
        /// </summary>
        DeployCloudConfigFile,
        
        /// <summary>
        /// 固件升级
        /// </summary>
        FirmwareUpdate,
        
        /// <summary>
        /// 查看设备信息
        /// </summary>
        ViewDeviceInfo,
        
        /// <summary>
        /// 查看设备告警
        /// </summary>
        ViewDeviceAlarm,
        
        /// <summary>
        /// 查看节目告警
        /// </summary>
        ViewProgramAlarm,
        
        /// <summary>
        /// 读取设备信息
        /// </summary>
        ReadDeviceInfo,
        
        /// <summary>
        /// 导出告警日志
        /// </summary>
        ExportAlarmLog,
        
        /// <summary>
        /// 应用多功能卡
        /// </summary>
        ApplyMultiFunctionCard,
        
        /// <summary>
        /// 应用传感器
        /// </summary>
        ApplySensor,
        
        /// <summary>
        /// 应用RF
        /// </summary>
        ApplyRf,
        
        /// <summary>
        /// 应用485扩展板
        /// </summary>
        Apply485ExpansionBoard,

        /// <summary>
        /// 点击关于屏幕
        /// </summary>
        ClickAboutScreen,

        /// <summary>
        /// 点击屏幕状态
        /// </summary>
        ClickScreenStatus,

        /// <summary>
        /// 点击重启
        /// </summary>
        ClickRestart,

        /// <summary>
        /// 点击时间同步
        /// </summary>
        ClickTimeSynchronization,

        /// <summary>
        /// 点击固件升级
        /// </summary>
        ClickFirmwareUpdate,

        /// <summary>
        /// 点击运行记录
        /// </summary>
        ClickRuntimeRecord,

        /// <summary>
        /// 点击视频源
        /// </summary>
        ClickVideoSource,

        /// <summary>
        /// 点击电源管理
        /// </summary>
        ClickPowerManagement,

        /// <summary>
        /// 点击进入终端页面
        /// </summary>
        ClickIntoTerminalPage,

        /// <summary>
        /// 点击系统设置
        /// </summary>
        ClickSystemSetting,

        /// <summary>
        /// 点击快速配置
        /// </summary>
        ClickQuickConfig,
    }
}
