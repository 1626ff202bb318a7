namespace Brireria.Core.ProgramImport.Model
{
    /// <summary>
    /// Why a device import failed; it is stored as an integer on the playlist entry, so the member
    /// order must stay fixed.
    /// </summary>
    public enum ProgramImportFromDeviceFailCode
    {
        ///无
        None,
        /// <summary>
        /// 获取 节目 数据失败
        /// </summary>
        GetProgramFail,
        /// <summary>
        /// 下载 节目 json 数据失败
        /// </summary>
        DownloadJsonFail,
        /// <summary>
        /// 下载节目中用到的 媒体失败
        /// </summary>
        DownloadMediaFail,
        /// <summary>
        /// 存到素材中心 失败
        /// </summary>
        SaveMediaFail,
        /// <summary>
        /// 协议错误
        /// </summary>
        ProtocolError,
        /// <summary>
        /// 任务中断
        /// </summary>
        TaskInterrupt,
        /// <summary>
        /// 其他失败
        /// </summary>
        OtherFail
    }

}
