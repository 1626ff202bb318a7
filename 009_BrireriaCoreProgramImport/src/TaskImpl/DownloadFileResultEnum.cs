namespace Brireria.Core.ProgramImport.TaskImpl
{
    enum DownloadFileResultEnum
    {
        /// <summary>
        /// Success equals zero; later members number upward in declaration order.
        /// </summary>
        Success, //下载文件成功
        Fail_ProtocolError, // 下载失败-协议错误
        Fail_WriteError, //储存文件失败
        Fail_Network,//网络错误
        Fail_RemoteFilePathEmpty,//设备节目文件路径为空
    }
}
