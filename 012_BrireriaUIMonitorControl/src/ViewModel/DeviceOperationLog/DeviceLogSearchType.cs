namespace Brireria.UI.MonitorControl.ViewModel.DeviceOperationLog
{
    /// <summary>
    /// The tab the device operation log page opens on (the "index" navigation parameter).
    /// </summary>
    public enum DeviceLogSearchType
    {
        /// <summary>
        /// 运行记录（全部操作）
        /// </summary>
        Mixed = 0
    }
}
