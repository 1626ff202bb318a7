namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 告警记录类型（记录的 type 字段）：1 设备告警，2 节目告警
    /// </summary>
    public enum AlertRecordType
    {
        DeviceAlarm = 1,
        ProgramAlarm = 2
    }

    /// <summary>
    /// 设备监控告警的子类型（设备告警记录的 detail 字段），按终端监控项编号
    /// </summary>
    public enum DeviceAlarmType
    {
        DiskUsage = 101,
        MotherboardTemperature = 102,
        ChassisFanSpeed = 103,
        CPUTemperature = 104,
        MemoryUsage = 105,
        FPGAStatus = 106,
        NetworkPortDisconnected = 107
    }
}
