/*
 * Declares the HTTP client contract: four verb methods that return tasks, a callback variant of
 * each, multipart upload and three download forms. Results come back as HttpResponseData holding
 * the HTTP status or a local error code; DownloadBytes alone returns bare bytes.
 */
using System.IO;

namespace Brireria.Base.Network.Http.Interface
{
    /// <summary>
    /// HTTP客户端。parameter为查询参数，content为JSON请求体（字符串原样发送）。
    /// Task形式返回结果，回调形式在请求结束时调用回调（不抛异常）。
    /// </summary>
    public interface IHttpClient
    {
        /// <summary>
        /// In NetHttpClient, timeout and cancellationToken are combined, so whichever fires first
        /// ends the request with code 513.
        /// </summary>
        Task<HttpResponseData<T>> Get<T>(string url, Dictionary<string, string> headers = null,
            Dictionary<string, string> parameter = null, object content = null, TimeSpan? timeout = null,
            CancellationToken? cancellationToken = null);

        Task<HttpResponseData<T>> Post<T>(string url, Dictionary<string, string> headers = null,
            Dictionary<string, string> parameter = null, object content = null, TimeSpan? timeout = null,
            CancellationToken? cancellationToken = null);

        Task<HttpResponseData<T>> Put<T>(string url, Dictionary<string, string> headers = null,
            Dictionary<string, string> parameter = null, object content = null, TimeSpan? timeout = null,
            CancellationToken? cancellationToken = null);

        Task<HttpResponseData<T>> Delete<T>(string url, Dictionary<string, string> headers = null,
            Dictionary<string, string> parameter = null, object content = null, TimeSpan? timeout = null,
            CancellationToken? cancellationToken = null);

        /// <summary>
        /// The callback forms take no cancellation token, so only the timeout or the client's own
        /// limit ends them early.
        /// </summary>
        void GetAsync<T>(string url, Dictionary<string, string> headers, Dictionary<string, string> parameter,
            object content, HttpResponseCallback<T> callback, TimeSpan? timeout = null);

        void PostAsync<T>(string url, Dictionary<string, string> headers, Dictionary<string, string> parameter,
            object content, HttpResponseCallback<T> callback, TimeSpan? timeout = null);

        void PutAsync<T>(string url, Dictionary<string, string> headers, Dictionary<string, string> parameter,
            object content, HttpResponseCallback<T> callback, TimeSpan? timeout = null);

        void DeleteAsync<T>(string url, Dictionary<string, string> headers, Dictionary<string, string> parameter,
            object content, HttpResponseCallback<T> callback, TimeSpan? timeout = null);

        /// <summary>
        /// 以multipart表单上传本地文件（文件字段"file"，目标路径字段"path"）
        /// </summary>
        Task<HttpResponseData<T>> Upload<T>(string url, Dictionary<string, string> headers, string localPath,
            string remotePath, HttpProgressCallback progressCallback);

        /// <summary>
        /// Progress counts only the bytes of the file part, with the file length as the total.
        /// </summary>
        void UploadAsync<T>(string url, Dictionary<string, string> headers, string localPath, string remotePath,
            HttpProgressCallback progressCallback, HttpResponseCallback<T> callback);

        /// <summary>
        /// 下载到本地文件（remotePath不为空时作为查询参数"path"）；T为string时Data为本地路径
        /// </summary>
        void DownloadAsync<T>(string url, Dictionary<string, string> headers, string localPath, string remotePath,
            HttpProgressCallback progressCallback, HttpResponseCallback<T> callback);

        /// <summary>
        /// Returns bytes with no status code, so in NetHttpClient a failed request faults the task
        /// instead of producing an error response.
        /// </summary>
        Task<byte[]> DownloadBytes(string url);

        /// <summary>
        /// 成功时Data为应答流，由调用方释放
        /// </summary>
        Task<HttpResponseData<Stream>> DownloadStream(string url);
    }
}
