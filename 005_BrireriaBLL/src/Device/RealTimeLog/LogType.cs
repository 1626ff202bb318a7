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
    Lora,

    /// <summary>
    /// 本机生成的状态行（服务开启、设备连接/断开），不来自设备
    /// </summary>
    Info
}
