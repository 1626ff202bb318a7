/*
 * Holds one parsed real-time log line and renders it for display. FullText joins a
 * second-precision timestamp, a type label from GetTypeString and the message. In entries built by
 * RealTimeLogService, that message already begins with its own millisecond timestamp.
 */
using System;
using Brireria.Base.Utils.Helper;

namespace Brireria.Bll.Device.RealTimeLog
{
    /// <summary>
    /// 实时日志条目
    /// </summary>
    public class RealTimeLogEntry
    {
        /// <summary>
        /// 时间戳
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// 日志类型
        /// </summary>
        public LogType Type { get; set; }

        /// <summary>
        /// 日志消息内容
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// 发出该日志的设备SN
        /// </summary>
        public string DeviceSn { get; set; } = string.Empty;

        /// <summary>
        /// 完整日志文本（时间戳 + 类型 + 消息）
        /// </summary>
        public string FullText =>
            $"[{Timestamp:yyyy-MM-dd HH:mm:ss}] {GetTypeString()}: {Message}";

        /// <summary>
        /// 获取类型字符串
        /// </summary>
        private string GetTypeString()
        {
            // TCP, UDP and Lora get fixed labels. Serial port and sensor labels are looked up
            // through ResourceDictionaryManager by key. Any other value, including an undefined
            // number cast to LogType, prints INFO.
            return Type switch
            {
                LogType.TCP => "TCP",
                LogType.UDP => "UDP",
                LogType.SerialPort => ResourceDictionaryManager.GetResource("Debugging_SerialPort", "串口"),
                LogType.Sensor => ResourceDictionaryManager.GetResource("Debugging_Sensor", "传感器"),
                LogType.Lora => "Lora",
                _ => "INFO"
            };
        }
    }
}
