/*
 * Keys for the detail pages of one device's settings area. Only the first member has an explicit
 * value, so every member is numbered from zero in declaration order.
 */
namespace Brireria.UI.Common.Component
{
    /// <summary>
    /// 设置详情界面类型：单台终端设置页里每个详情页的键
    /// </summary>
    public enum MonitorHomeSettingDetailsViewType
    {
        //详情
        Details_normal = 0,
        //关于屏体
        AboutScreen,
        //屏体状态
        ScreenState,
        //图像与声音
        ImageAndSound,
        /// <summary>
        /// Inserting or reordering members shifts the number of every member after it, so any value
        /// kept or compared as an integer would change meaning.
        /// </summary>
        ControlPicture,
        ControlPictureColor,
        BrightnessControl,
        VolumeControl,
        //输入源
        InputSource,
        SignalConfig,
        //网络
        Network,
        NetworkControl,
        //云服务
        CloudServer,
        CloudServerControl,
        //电源管理
        PowerControl,
        PowerSchedule,
        PowerScheduleControl,
        RelayPowerSupply,
        OutputPeripherals,
        //重启
        Restart,
        //定时
        ControlTime,
        //时间同步
        TimeSync,
        TimeSynchronization,
        //节目播放
        ProgramControl,
        FreezeFrame,
        //外设
        ExternalDevice,
        ChildDevice,
        Conditioner,
        ScreenTempHumidityControl,
        MonitorLoraSetting,
        //设备升级
        UpgradeDevice,
        //系统设置
        SystemSetting,
        //屏体拓扑
        ScreenTopology,
        //快速配置
        QuickConfig,
        //异常提醒
        ExceptionReminder,
        //设备操作日志
        DeviceOperationLog
    }
}
