namespace Brireria.Bll.Device.RealTimeLog;

/// <summary>
/// 日志类型
/// </summary>
public enum LogType
{
    /// <summary>
    /// Log source kinds; members are ordinal, so inserting one shifts later values.
    /// </summary>
    TCP,
    UDP,

    SerialPort,
    Sensor,
    Lora
}
