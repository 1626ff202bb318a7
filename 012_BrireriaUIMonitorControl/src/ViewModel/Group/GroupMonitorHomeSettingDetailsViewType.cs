namespace Brireria.UI.MonitorControl.ViewModel.Group
{
    /// <summary>
    /// 设置详情界面类型
    /// </summary>
    public enum GroupMonitorHomeSettingDetailsViewType
    {
        //屏体状态
        GroupScreenState = 0,
        //图像与声音
        GroupPictureAndSound,
        //电源管理
        GroupPowerControl,
        //设备降级
        GroupDeviceDegradation,
        //时间同步
        GroupTimeSynchronization,
        //清除库存
        GroupClearStore,
        //设备操作日志
        GroupDeviceOperationLog
    }
}
