/*
 * Holds a log download outcome: a success flag, a message and a local file path, with both strings
 * starting empty.
 */
namespace Brireria.Bll.Device.Log
{
    /// <summary>
    /// 日志下载结果：是否成功、消息、本地文件路径
    /// </summary>
    public class LogDownLoadResult
    {
        public bool Result { get; set; }

        public string Message { get; set; } = string.Empty;

        public string Path { get; set; } = string.Empty;
    }
}
