namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 终端连接列表操作类型
    /// </summary>
    public enum ConnectListOperationType
    {
        /// <summary>
        /// 设备状态上报
        /// </summary>
        DeviceStatusReport,
    }
}
