using Brireria.Base.TrackingPoint.Models.Enums;

namespace Brireria.Base.TrackingPoint.Helper;

/// <summary>
/// 操作类型转换器
/// </summary>
public static class OperationTypeConverter
{
    /// <summary>
    /// 终端类型转字符串（用于API参数）
    /// </summary>
    public static string ToTerminalTypeString(TerminalType terminalType) => terminalType switch
    {
        TerminalType.Tplayer => "Tplayer",
        TerminalType.VirtualPlayer => "virtual_player",
        _ => terminalType.ToString()
    };

    /// <summary>
    /// 终端控制操作类型转中文
    /// </summary>
    public static string ToChineseString(TerminalControlOperationType operationType) => operationType switch
    {
        TerminalControlOperationType.Reboot => "立即重启",
        TerminalControlOperationType.ScheduledReboot => "定时重启",
        TerminalControlOperationType.ColorTemperature => "色温设置",
        TerminalControlOperationType.Brightness => "亮度调节",
        TerminalControlOperationType.Volume => "音量",
        TerminalControlOperationType.ScreenStatus => "屏幕状态",
        TerminalControlOperationType.PlayStatus => "播放状态",
        TerminalControlOperationType.PlayFromStart => "从头起播",
        TerminalControlOperationType.ClearStorage => "清理存储",
        TerminalControlOperationType.ClickClearStorage => "点击清理存储",
        TerminalControlOperationType.ChangePassword => "修改密码",
        TerminalControlOperationType.RenameDevice => "重命名设备",
        TerminalControlOperationType.LogDownload => "日志下载",
        TerminalControlOperationType.Logout => "退出登录",
        TerminalControlOperationType.DeleteDevice => "删除设备",
        TerminalControlOperationType.ProgramOnDemand => "节目点播",
        TerminalControlOperationType.InputSource => "输入源切换",
        TerminalControlOperationType.InputSourceConfig => "输入源配置",
        TerminalControlOperationType.InputPlaySettings => "输入播放设置",
        TerminalControlOperationType.PowerControl => "电源控制",
        TerminalControlOperationType.PausePlay => "暂停播放",
        TerminalControlOperationType.ResumePlay => "恢复播放",
        TerminalControlOperationType.SwitchProgram => "切换节目",
        TerminalControlOperationType.NetworkSettings => "网络设置",
        TerminalControlOperationType.DisplaySettings => "画面设置",
        TerminalControlOperationType.PlaySettings => "播放设置",
        TerminalControlOperationType.BindCloudPlatform => "绑定云平台",
        TerminalControlOperationType.GoToRegister => "前往注册",
        TerminalControlOperationType.PeripheralSettings => "外设设置",
        TerminalControlOperationType.DeveloperOptions => "开发人员选项",
        TerminalControlOperationType.ExportRuntimeRecord => "导出运行记录",
        TerminalControlOperationType.ViewFault => "查看故障",
        TerminalControlOperationType.ManualRecovery => "手动恢复",
        TerminalControlOperationType.ScreenResolution => "修改分辨率",
        TerminalControlOperationType.ClickProgramRotate => "点击节目旋转",
        TerminalControlOperationType.ClickBootLogo => "点击开机logo",
        TerminalControlOperationType.ClickPresetImage => "点击预置图片",
        TerminalControlOperationType.ClickOfflineImage => "点击断网图片",
        TerminalControlOperationType.EnableUsbSimpleProgram => "开启U盘简易节目",
        TerminalControlOperationType.DisableUsbSimpleProgram => "关闭U盘简易节目",
        TerminalControlOperationType.EnableMultiScreenSplice => "开启多屏拼接",
        TerminalControlOperationType.DisableMultiScreenSplice => "关闭多屏拼接",
        TerminalControlOperationType.ClickProgramManagement => "点击节目管理",
        TerminalControlOperationType.ClickPlayConfig => "点击播放配置",
        TerminalControlOperationType.ReadProgram => "回读节目",
        TerminalControlOperationType.ReadPlayConfig => "回读播放配置",
        TerminalControlOperationType.ScreenTopology => "屏幕拓扑",
        TerminalControlOperationType.DeployLocalConfigFile => "下发本地配置文件",
        TerminalControlOperationType.DownloadCloudConfigFile => "下载云端配置文件",
        TerminalControlOperationType.DeployCloudConfigFile => "下发云端配置文件",
        TerminalControlOperationType.FirmwareUpdate => "固件更新",
        TerminalControlOperationType.ViewDeviceInfo => "查看设备信息",
        TerminalControlOperationType.ViewDeviceAlarm => "查看设备告警",
        TerminalControlOperationType.ViewProgramAlarm => "查看节目告警",
        TerminalControlOperationType.ReadDeviceInfo => "回读设备信息",
        TerminalControlOperationType.ExportAlarmLog => "导出告警日志",
        TerminalControlOperationType.ApplyMultiFunctionCard => "应用多功能卡",
        TerminalControlOperationType.ApplySensor => "应用传感器",
        TerminalControlOperationType.ApplyRf => "应用射频",
        TerminalControlOperationType.Apply485ExpansionBoard => "应用485拓展板",
        TerminalControlOperationType.ClickAboutScreen => "点击关于屏幕",
        TerminalControlOperationType.ClickScreenStatus => "点击屏幕状态",
        TerminalControlOperationType.ClickRestart => "点击重启",
        TerminalControlOperationType.ClickTimeSynchronization => "点击对时同步",
        TerminalControlOperationType.ClickFirmwareUpdate => "点击固件更新",
        TerminalControlOperationType.ClickRuntimeRecord => "点击运行记录",
        TerminalControlOperationType.ClickVideoSource => "点击视频源",
        TerminalControlOperationType.ClickPowerManagement => "点击电源管理",
        TerminalControlOperationType.ClickIntoTerminalPage => "点击进入终端页面",
        TerminalControlOperationType.ClickSystemSetting => "点击系统设置",
        TerminalControlOperationType.ClickQuickConfig => "点击快速配置",
        _ => operationType.ToString()
    };

    /// <summary>
    /// 连接终端操作类型转中文
    /// </summary>
    public static string ToChineseString(ConnectTerminalOperationType operationType) => operationType switch
    {
        ConnectTerminalOperationType.ConnectTerminal => "连接终端",
        ConnectTerminalOperationType.LoginTerminal => "登录设备",
        _ => operationType.ToString()
    };

    /// <summary>
    /// 发布操作类型转中文
    /// </summary>
    public static string ToChineseString(PublishOperationType operationType) => operationType switch
    {
        PublishOperationType.PublishSingle => "发布节目",
        PublishOperationType.PublishBatch => "批量发布",
        _ => operationType.ToString()
    };

    /// <summary>
    /// 超级节目操作类型转中文
    /// </summary>
    public static string ToChineseString(SuperProgramOperationType operationType) => operationType switch
    {
        SuperProgramOperationType.ImportSuperProgram => "导入排期",
        SuperProgramOperationType.NewSchedule => "新建排期",
        SuperProgramOperationType.GenerateSchedule => "生成排期",
        SuperProgramOperationType.DeleteSchedule => "删除排期",
        SuperProgramOperationType.EditSchedule => "编辑排期",
        SuperProgramOperationType.CopySchedule => "复制排期",
        SuperProgramOperationType.ExportSchedule => "导出排期",
        SuperProgramOperationType.UsbPlay => "U盘播放",
        SuperProgramOperationType.RenameSchedule => "重命名排期",
        SuperProgramOperationType.PublishSchedule => "发布排期",
        SuperProgramOperationType.BatchPublishSchedule => "批量发布排期",
        _ => operationType.ToString()
    };

    /// <summary>
    /// 节目管理操作类型转中文
    /// </summary>
    public static string ToChineseString(ProgramManagementOperationType operationType) => operationType switch
    {
        ProgramManagementOperationType.NewProgram => "新建节目",
        ProgramManagementOperationType.UsbPlay => "U盘播放",
        ProgramManagementOperationType.ImportProgram => "导入节目",
        ProgramManagementOperationType.CopyProgram => "复制节目",
        ProgramManagementOperationType.GenerateProgram => "生成节目",
        ProgramManagementOperationType.DeleteProgram => "删除节目",
        ProgramManagementOperationType.EditProgram => "编辑节目",
        ProgramManagementOperationType.PreviewProgram => "预览节目",
        ProgramManagementOperationType.ExportProgram => "导出节目",
        ProgramManagementOperationType.ReadProgram => "回读节目",
        ProgramManagementOperationType.DeviceImportProgram => "播放盒导入节目",
        _ => operationType.ToString()
    };

    /// <summary>
    /// 设置操作类型转中文
    /// </summary>
    public static string ToChineseString(SettingsOperationType operationType) => operationType switch
    {
        SettingsOperationType.LocalUpgrade => "本地升级",
        SettingsOperationType.OnlineUpgrade => "在线升级",
        SettingsOperationType.OnlineDowngrade => "本地降级",
        SettingsOperationType.LogPathModify => "日志路径修改",
        SettingsOperationType.SystemLogDownload => "系统日志下载",
        SettingsOperationType.LogConfig => "日志配置",
        SettingsOperationType.LogCleanup => "日志清理",
        SettingsOperationType.DeviceRuntimeLogDownload => "设备运行日志下载",
        SettingsOperationType.HostLogDownload => "上位机日志下载",
        SettingsOperationType.FourGLogDownload => "4G日志下载",
        SettingsOperationType.ProgramProtocolDownload => "节目协议下载",
        SettingsOperationType.SelfCheckReport => "自检报告",
        SettingsOperationType.RealtimeLogQuery => "实时日志查询",
        SettingsOperationType.FileUpload => "文件上传",
        SettingsOperationType.FileDownload => "文件下载",
        SettingsOperationType.EnableAdb => "开启ADB",
        SettingsOperationType.DisableAdb => "关闭ADB",
        SettingsOperationType.Enable485 => "开启485",
        SettingsOperationType.Disable485 => "关闭485",
        SettingsOperationType.EnablePlayService => "开启PlayService",
        SettingsOperationType.DisablePlayService => "关闭PlayService",
        SettingsOperationType.SoftwareInstall => "软件安装",
        SettingsOperationType.RunInstalledSoftware => "运行已安装软件",
        SettingsOperationType.StopInstalledSoftware => "停止已安装软件",
        SettingsOperationType.UninstallSoftware => "卸载已安装软件",
        SettingsOperationType.EnableSsh => "开启SSH",
        SettingsOperationType.DisableSsh => "关闭SSH",
        SettingsOperationType.WorkModeSwitch => "工作模式切换",
        SettingsOperationType.AppearanceSwitch => "外观切换",
        SettingsOperationType.LanguageSwitch => "语言切换",
        SettingsOperationType.UserCenter => "用户中心",
        SettingsOperationType.CheckUpdate => "检测更新",
        SettingsOperationType.AboutUs => "关于我们",
        SettingsOperationType.FirmwareUpdate => "固件更新",
        SettingsOperationType.AdvancedLogin => "高级登录",
        SettingsOperationType.UserManual => "用户手册",
        SettingsOperationType.DownloadApp => "下载APP",
        _ => operationType.ToString()
    };

    /// <summary>
    /// 大屏分组操作类型转中文
    /// </summary>
    public static string ToChineseString(ScreenGroupOperationType operationType) => operationType switch
    {
        ScreenGroupOperationType.CreateGroup => "创建分组",
        ScreenGroupOperationType.CreateSubGroup => "创建子分组",
        ScreenGroupOperationType.RenameGroup => "重命名分组",
        ScreenGroupOperationType.RenameSubGroup => "重命名子分组",
        ScreenGroupOperationType.DeleteGroup => "删除分组",
        ScreenGroupOperationType.DeleteSubGroup => "删除子分组",
        ScreenGroupOperationType.ModifyGroup => "修改分组",
        ScreenGroupOperationType.Search => "搜索",
        ScreenGroupOperationType.ScreenNotFound => "找不到屏幕",
        ScreenGroupOperationType.ExpandSidebar => "展开侧边栏",
        ScreenGroupOperationType.CollapseSidebar => "收起侧边栏",
        ScreenGroupOperationType.FixedIpAutoAssign => "固定IP自动分配",
        ScreenGroupOperationType.UpdateDeviceIp => "设备IP变化",
        _ => operationType.ToString()
    };

    /// <summary>
    /// 搜索操作类型转中文
    /// </summary>
    public static string ToChineseString(SearchOperationType operationType) => operationType switch
    {
        SearchOperationType.IpSearch => "IP地址搜索",
        SearchOperationType.IpRangeSearch => "范围IP搜索",
        _ => operationType.ToString()
    };

    /// <summary>
    /// 媒体类型管理操作类型转中文
    /// </summary>
    public static string ToChineseString(MediaTypeManagerOperationType operationType) => operationType switch
    {
        MediaTypeManagerOperationType.ImportMedia => "导入媒体",
        MediaTypeManagerOperationType.DeleteMedia => "删除媒体",
        MediaTypeManagerOperationType.ChangeScreenResolution => "修改屏幕分辨率",
        MediaTypeManagerOperationType.DeleteInvalidWidgets => "一键删除失效组件",
        MediaTypeManagerOperationType.AddPage => "添加页面",
        MediaTypeManagerOperationType.AddBackgroundMusic => "添加背景音乐",
        MediaTypeManagerOperationType.ClickPageTab => "点击页面标签",
        MediaTypeManagerOperationType.ClickPropertyTab => "点击属性标签",
        MediaTypeManagerOperationType.DeletePage => "删除页面",
        MediaTypeManagerOperationType.SwitchPage => "切换页面",
        MediaTypeManagerOperationType.CopyPage => "复制页面",
        MediaTypeManagerOperationType.AdjustPageDuration => "调整页面时长",
        MediaTypeManagerOperationType.ApplyDurationToAll => "时长应用到全部页面",
        MediaTypeManagerOperationType.RenamePage => "重命名页面",
        _ => operationType.ToString()
    };

    /// <summary>
    /// 搜索操作搜索结果转字符串
    /// </summary>
    public static string ToSearchResultString(bool found) => found ? "是" : "否";

    /// <summary>
    /// 设备列表页面操作类型转中文
    /// </summary>
    public static string ToChineseString(StartOperationType operationType) => operationType switch
    {
        StartOperationType.Start => "启动",
        _ => operationType.ToString()
    };

    /// <summary>
    /// 设备列表页面Tab点击操作类型转中文
    /// </summary>
    public static string ToChineseString(HomeTabClickOperationType operationType) => operationType switch
    {
        HomeTabClickOperationType.All => "全部",
        HomeTabClickOperationType.Online => "在线",
        HomeTabClickOperationType.Offline => "离线",
        _ => operationType.ToString()
    };

    /// <summary>
    /// 设备页面左侧Tab点击操作类型转中文
    /// </summary>
    public static string ToChineseString(DeviceTabClickOperationType operationType) => operationType switch
    {
        DeviceTabClickOperationType.MonitorControl => "监控控制",
        DeviceTabClickOperationType.ProgramProduction => "节目制作",
        DeviceTabClickOperationType.SchedulePlan => "排期计划",
        DeviceTabClickOperationType.ProtocolDebug => "协议调试",
        DeviceTabClickOperationType.RealtimeDebug => "实时调试",
        _ => operationType.ToString()
    };

    /// <summary>
    /// 连接列表服务类型转中文
    /// </summary>
    public static string ToChineseString(ConnectListOperationType operationType) => operationType switch
    {
        ConnectListOperationType.DeviceStatusReport => "设备状态上报",
        _ => operationType.ToString()
    };

    /// <summary>
    /// 操作结果类型转字符串
    /// </summary>
    public static string ToResultString(bool success) => success ? "成功" : "失败";

    /// <summary>
    /// 是否类型转字符串
    /// </summary>
    public static string ToYesNoString(bool value) => value ? "是" : "否";

    /// <summary>
    /// 控制页面名称转中文
    /// </summary>
    public static string ToChineseString(ControlPageName pageName) => pageName switch
    {
        ControlPageName.GroupControl => "分组控制",
        ControlPageName.DeviceControl => "设备控制",
        _ => pageName.ToString()
    };

    /// <summary>
    /// 设备页面名称转中文
    /// </summary>
    public static string ToChineseString(DevicePageName pageName) => pageName switch
    {
        DevicePageName.Group => "分组",
        DevicePageName.Device => "设备",
        _ => pageName.ToString()
    };

    /// <summary>
    /// 屏幕状态转中文
    /// </summary>
    public static string ToChineseString(ScreenStatus status) => status switch
    {
        ScreenStatus.On => "开启",
        ScreenStatus.Off => "关闭",
        _ => status.ToString()
    };

    /// <summary>
    /// 播放状态转中文
    /// </summary>
    public static string ToChineseString(PlayStatus status) => status switch
    {
        PlayStatus.Playing => "播放",
        PlayStatus.Paused => "暂停",
        PlayStatus.Stopped => "停止",
        _ => status.ToString()
    };

    /// <summary>
    /// 云平台登录操作类型转中文
    /// </summary>
    public static string ToChineseString(CloudLoginServiceType type) => type switch
    {
        CloudLoginServiceType.CloudLoginSuccess => "账号成功登录",
        CloudLoginServiceType.AiCreation => "点击AI生图",
        CloudLoginServiceType.AiEditing => "点击AI编辑",
        _ => type.ToString()
    };

    /// <summary>
    /// 任务中心操作类型转中文
    /// </summary>
    public static string ToChineseString(TaskCentreOperationType operationType) => operationType switch
    {
        TaskCentreOperationType.ViewPublishCenter => "查看发布中心",
        TaskCentreOperationType.ClickPublishCenter => "点击发布中心",
        TaskCentreOperationType.ClickTabAll => "点击发布中心全部",
        TaskCentreOperationType.ClickTabRunning => "点击发布中心进行中",
        TaskCentreOperationType.ClickTabFailed => "点击发布中心失败",
        TaskCentreOperationType.ClickTabCompleted => "点击发布中心成功",
        TaskCentreOperationType.DeleteSingleTask => "删除单任务",
        TaskCentreOperationType.CancelAll => "全部取消",
        TaskCentreOperationType.RetryAll => "全部重试",
        TaskCentreOperationType.ClearAll => "全部清除",
        TaskCentreOperationType.CancelAllRunning => "进行中全部取消",
        TaskCentreOperationType.ClearAllRunning => "进行中全部清除",
        TaskCentreOperationType.RetryAllFailed => "失败全部重试",
        TaskCentreOperationType.ClearAllFailed => "失败全部清除",
        TaskCentreOperationType.ClearAllCompleted => "成功全部清除",
        _ => operationType.ToString()
    };
}
