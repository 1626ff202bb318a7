namespace Brireria.Core.Device.Models.Publish
{
    /// <summary>
    /// 节目播放错误报文
    /// </summary>
    public enum ProgramRunningErrorType
    {
        /// <summary>
        // 播放节目抛出异常
        /// </summary>
        ProgramException = -1,

        /// <summary>
        // 硬件正在超负荷运行且低于设计标准
        /// </summary>
        Overloading = -2,

        /// <summary>
        // 转码失败
        /// </summary>
        TranscodingFailed = -3,

        /// <summary>
        // 取消转码
        /// </summary>
        CancelTranscoding = -4,

        /// <summary>
        // 视频文件不存在
        /// </summary>
        FileDoesNotExist = -5,

        /// <summary>
        // 超时
        /// </summary>
        TimeOut = -6,

        /// <summary>
        // 设备存储空间不足
        /// </summary>
        DeviceStorageSpace = -7,

        /// <summary>
        // 主动取消节目下发
        /// </summary>
        CancelPublish = -8
    }
}
