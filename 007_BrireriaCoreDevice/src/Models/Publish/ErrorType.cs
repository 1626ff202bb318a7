/*
 * Publishing failure categories: device request, file transfer and program running errors.
 */
namespace Brireria.Core.Device.Models.Publish
{
    public enum ErrorType
    {
        RequestError, // 对设备请求错误
        fileTransferError, // 传输文件错误
        ProgramRunningError // 程序运行错误
    }
}
