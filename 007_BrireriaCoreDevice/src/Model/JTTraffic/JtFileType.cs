namespace Brireria.Core.Device.Model.JTTraffic
{
    /// <summary>
    /// 交通指令文件类型
    /// </summary>
    public enum JtFileType
    {
        /// <summary>
        /// 常规节目
        /// </summary>
        RegularPrograms = 0,
        /// <summary>
        /// 局部更新
        /// </summary>
        PartialUpdate = 1,
        /// <summary>
        /// 媒资文件
        /// </summary>
        MediaFiles = 2,
        /// <summary>
        /// 操作日志
        /// </summary>
        OperationLog = 3,
        /// <summary>
        /// 交通播放日志
        /// </summary>
        PlayLogs = 4
    }
}
