namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 点击设备Tab占击操作
    /// </summary>
    public enum DeviceTabClickOperationType
    {
        /// <summary>
        /// 监控页面
        /// </summary>
        MonitorControl,
        
        /// <summary>
        /// 节目制作
        /// </summary>
        ProgramProduction,
        
        /// <summary>
        /// 计划制作
        /// </summary>
        SchedulePlan,
        
        /// <summary>
        /// 协议调试
        /// </summary>
        ProtocolDebug,
        
        /// <summary>
        /// 实时调试
        /// </summary>
        RealtimeDebug,
    }
}
