namespace Brireria.UI.MonitorControl.ViewModel.Time
{
    /// <summary>
    /// Read state of device time; FollwDevice marks a view that follows the device clock.
    /// </summary>
    enum TimeDeviceReadStates
    {
        //        正常 normal
        //读取失败 read failed
        //读取中 loading
        Normal = 0,
        ReadFailed,
        Reading,
        FollwDevice // 跟随设备中
    }
}
