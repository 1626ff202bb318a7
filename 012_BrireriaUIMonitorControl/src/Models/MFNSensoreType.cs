namespace Brireria.UI.MonitorControl.Models
{
    /// <summary>
    /// 多功能卡传感器类型
    /// </summary>
    enum MFNSensoreType
    {
        /// <summary>
        /// 亮度传感器
        /// </summary>
        SensorBrightness = 0,
        /// <summary>
        /// 湿温传感器
        /// </summary>
        SensorHumidity,
        /// <summary>
        /// 温度传感器
        /// </summary>
        SensorTemperature,
        /// <summary>
        /// 未识别类型
        /// </summary>
        SensorNone = 255
    }
}
