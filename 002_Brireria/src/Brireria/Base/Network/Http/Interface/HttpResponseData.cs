/*
 * Defines the result envelope for HTTP calls, which holds a status code, a typed body and a
 * message. Two codes outside the HTTP range stand for local failures. The file also defines the
 * completion and progress callback delegates.
 */
namespace Brireria.Base.Network.Http.Interface
{
    /// <summary>
    /// HTTP应答：Code为HTTP状态码（本地失败时为 <see cref="NetworkErrorCode"/> 或 <see cref="TimeoutCode"/>），Data为应答体反序列化结果
    /// </summary>
    public class HttpResponseData<T>
    {
        /// <summary>
        /// 连接失败、发送或接收失败
        /// </summary>
        public const int NetworkErrorCode = 512;

        /// <summary>
        /// 请求超时或被取消
        /// </summary>
        public const int TimeoutCode = 513;

        public int Code { get; set; }

        public T Data { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Only codes 200 to 299 count as success, so the local codes 512 and 513 always read as
        /// failures.
        /// </summary>
        public bool IsSuccess => Code >= 200 && Code < 300;

        public static HttpResponseData<T> Create(int code, T data, string message = null)
        {
            return new HttpResponseData<T> { Code = code, Data = data, Message = message };
        }

        public static HttpResponseData<T> Error(int code, string message)
        {
            // Data stays default(T), for example null for reference types.
            return new HttpResponseData<T> { Code = code, Message = message };
        }
    }

    /// <summary>
    /// 异步请求结果回调
    /// </summary>
    public delegate void HttpResponseCallback<T>(HttpResponseData<T> responseData);

    /// <summary>
    /// 上传/下载进度（已传字节，总字节；总字节未知时为-1）
    /// </summary>
    public delegate void HttpProgressCallback(long bytesTransferred, long totalBytes);
}
