/*
 * One shared instance sends gateway HTTP requests through two named clients built in its
 * constructor: a transfer client with no timeout for uploads and downloads, and a default client
 * with a 15-second timeout for Post, Get, Put and Delete. Each method that takes a resourcePath
 * first calls ParameterVerification; a null or empty path produces a 400 result returned through
 * the callback, a completed task or the return value, and no request is sent. Most verbs come in
 * callback, Task and blocking forms; blocking forms wait on the task's Result. The byte and stream
 * downloads skip that check.
 */
using System;
using brireria.Core.Device.Control.NetWork;
using Brireria.Base.Log;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Brireria.Base.Network.Http;
using Brireria.Base.Network.Http.Interface;

namespace brireria.Core.Device.Protocol
{
    /// <summary>
    ///     gateway网络服务接口调用
    /// </summary>
    public class HttpsProtocol
    {
        /// <summary>
        /// Holds the one instance; it is set only inside Instance, on first read, and never
        /// replaced afterwards.
        /// </summary>
        private static HttpsProtocol _httpsProtocol;

        /// <summary>
        /// Lock object used only by Instance, so that concurrent first reads construct just one
        /// HttpsProtocol.
        /// </summary>
        private static readonly object SyncRoot = new object();

        /// <summary>
        ///     http客户端服务
        /// </summary>
        private readonly HttpClientServices _services;

        /// <summary>
        ///     传输HTTP客户端
        /// </summary>
        private readonly IHttpClient _transferHttpClient;

        /// <summary>
        ///     HTTP客户端名称
        /// </summary>
        private const String TransferHttpclient = "HttpsTransferHttpClient";

        /// <summary>
        ///     默认HTTP客户端
        /// </summary>
        private readonly IHttpClient _defaultHttpClient;

        /// <summary>
        ///     HTTP客户端名称
        /// </summary>
        private const String DefaultHttpclient = "HttpsDefaultHttpClient";

        /// <summary>
        ///     单例实现
        /// </summary>
        public static HttpsProtocol Instance
        {
            get
            {
                // Fast path: once the instance exists, reads return it without taking the lock.
                if (_httpsProtocol != null) return _httpsProtocol;
                lock (SyncRoot)
                {
                    // Checked again inside the lock because another thread may have created the
                    // instance between the first check and acquiring the lock; without this second
                    // check two threads could each build their own pair of clients.
                    if (_httpsProtocol == null)
                    {
                        _httpsProtocol = new HttpsProtocol();
                    }
                }

                return _httpsProtocol;
            }
        }

        /// <summary>
        ///     初始化客户端
        /// </summary>
        private HttpsProtocol()
        {
            // The services object supplies both the ServiceCollection the named clients are
            // registered on and the factory that creates them.
            _services = new HttpClientServices();
            // Both registrations run before the CreateClient calls below, which ask for the
            // clients by these same names.
            RegisterTransferHttpClient();
            RegisterDefaultHttpClient();
            // UploadAsync, Upload, DownloadAsync and the byte and stream downloads all go through
            // this client.
            _transferHttpClient = new NetHttpClient(_services.HttpClientFactory.CreateClient(TransferHttpclient));
            // Every Post, Get, Put and Delete variant goes through this client.
            _defaultHttpClient = new NetHttpClient(_services.HttpClientFactory.CreateClient(DefaultHttpclient));
        }

        /// <summary>
        /// 注册文件上传客户端
        /// </summary>
        private void RegisterTransferHttpClient()
        {
            _services.ServiceCollection.AddHttpClient(TransferHttpclient, httpClient =>
                {
                    //把连接超时时间设置为-1表示无时间限制,OSS文件上传时候会出现卡死现象,设置为InfiniteTimeSpan即无限制
                    httpClient.Timeout = Timeout.InfiniteTimeSpan;
                    // Asks the server to keep the connection open so later transfers can reuse it.
                    httpClient.DefaultRequestHeaders.Connection.Add("keep-alive");
                    // Adds application/json to Accept on every request from this client, including
                    // file transfers.
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                }
            ).ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                UseProxy = false//用户系统代理，为false表示不使用系统代理
            });
        }

        /// <summary>
        /// 注册默认请求客户端
        /// </summary>
        private void RegisterDefaultHttpClient()
        {
            // Same keep-alive, Accept header and proxy setting as the transfer client; only the
            // timeout differs.
            _services.ServiceCollection.AddHttpClient(DefaultHttpclient, httpClient =>
                {
                    // 15 * 1000 ms is 15 seconds; HttpClient cancels any request on this client
                    // that runs past that limit.
                    httpClient.Timeout = TimeSpan.FromMilliseconds(15 * 1000);
                    httpClient.DefaultRequestHeaders.Connection.Add("keep-alive");
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                }
            ).ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                UseProxy = false //用户系统代理，为false表示不使用系统代理
            });
        }

        /// <summary>
        ///  请求参数检验
        /// </summary>
        /// <param name="resourcePath"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        private static HttpResponseData<T> ParameterVerification<T>(String resourcePath)
        {
            // Only null and empty paths are rejected; a whitespace-only or malformed path passes
            // and is left to the client.
            if (string.IsNullOrEmpty(resourcePath))
            {
                // The 400 code and message come back as the request's result, typed as
                // HttpResponseData<T> like a real response.
                return HttpResponseData<T>.Error(400, "resourcePath is null");
            }

            // Null means the path passed; each caller sends the request only when it gets null
            // back.
            return null;
        }

        #region post方法

        /// <summary>
        /// Post方法异步调用
        /// </summary>
        /// <param name="responseCallBack">响应回调</param>
        /// <param name="resourcePath">请求地址</param>
        /// <param name="headers">请求头部</param>
        /// <param name="parameter">请求参数</param>
        /// <param name="content">请求内容</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public void PostAsync<T>(HttpResponseCallback<T> responseCallBack, String resourcePath,
            Dictionary<string, String> headers, Dictionary<string, String> parameter = null,
            Object content = null)
        {
            var responseData = ParameterVerification<T>(resourcePath);
            if (responseData != null)
            {
                // The error reaches the same callback a real response would; with a null callback
                // it is dropped.
                responseCallBack?.Invoke(responseData);
                return;
            }

            // Returns at once; the outcome arrives later through responseCallBack.
            _defaultHttpClient.PostAsync(resourcePath, headers, parameter, content, responseCallBack);
        }

        /// <summary>
        /// Post方法同步调用
        /// </summary>
        /// <param name="resourcePath">请求地址</param>
        /// <param name="headers">请求头部</param>
        /// <param name="parameter">请求参数</param>
        /// <param name="content">请求内容</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public HttpResponseData<T> Post<T>(String resourcePath,
            Dictionary<string, String> headers, Dictionary<string, String> parameter = null,
            Object content = null)
        {
            var responseData = ParameterVerification<T>(resourcePath);
            if (responseData != null)
            {
                return responseData;
            }

            // Blocks the calling thread until the default client's task completes; a fault in that
            // task surfaces from Result as an AggregateException.
            return _defaultHttpClient
                .Post<T>(resourcePath, headers, parameter, content)
                .Result;
        }

        /// <summary>
        /// Post方法异步调用使用TASK返回
        /// </summary>
        /// <param name="resourcePath">请求地址</param>
        /// <param name="headers">请求头部</param>
        /// <param name="parameter">请求参数</param>
        /// <param name="content">请求内容</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public Task<HttpResponseData<T>> PostAsyncTask<T>(String resourcePath,
            Dictionary<string, String> headers, Dictionary<string, String> parameter = null,
            Object content = null)
        {
            var responseData = ParameterVerification<T>(resourcePath);
            if (responseData != null)
            {
                // A completed task lets awaiting callers receive the 400 result without any
                // request being sent.
                return Task.FromResult(responseData);
            }

            // The client's task is handed back unawaited, so the caller decides when to await it.
            return _defaultHttpClient.Post<T>(resourcePath, headers, parameter, content);
        }

        #endregion

        #region get方法

        /// <summary>
        /// get方法异步调用
        /// </summary>
        /// <param name="responseCallBack">响应回调</param>
        /// <param name="resourcePath">请求地址</param>
        /// <param name="headers">请求头部</param>
        /// <param name="parameter">请求参数</param>
        /// <param name="content">请求内容</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public void GetAsync<T>(HttpResponseCallback<T> responseCallBack, String resourcePath,
            Dictionary<string, String> headers, Dictionary<string, String> parameter = null,
            Object content = null)
        {
            var responseData = ParameterVerification<T>(resourcePath);
            if (responseData != null)
            {
                responseCallBack?.Invoke(responseData);
                return;
            }

            // As with PostAsync, the result reaches the caller only through responseCallBack.
            _defaultHttpClient.GetAsync(resourcePath, headers, parameter, content, responseCallBack);
        }

        /// <summary>
        /// get方法同步调用
        /// </summary>
        /// <param name="resourcePath">请求地址</param>
        /// <param name="headers">请求头部</param>
        /// <param name="parameter">请求参数</param>
        /// <param name="content">请求内容</param>
        /// <param name="timeout"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public HttpResponseData<T> Get<T>(String resourcePath, Dictionary<string, String> headers = null,
            Dictionary<string, String> parameter = null,
            Object content = null,TimeSpan? timeout=null)
        {
            var responseData = ParameterVerification<T>(resourcePath);
            if (responseData != null)
            {
                return responseData;
            }

            // Unlike the other blocking verbs, Get forwards an optional timeout to the client;
            // null leaves the choice to the client.
            return _defaultHttpClient
                .Get<T>(resourcePath, headers, parameter, content, timeout)
                .Result;
        }

        /// <summary>
        /// get方法异步调用使用TASK返回
        /// </summary>
        /// <param name="resourcePath">请求地址</param>
        /// <param name="headers">请求头部</param>
        /// <param name="parameter">请求参数</param>
        /// <param name="content">请求内容</param>
        /// <param name="timeout"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public Task<HttpResponseData<T>> GetAsyncTask<T>(String resourcePath, Dictionary<string, String> headers = null,
            Dictionary<string, String> parameter = null,
            Object content = null,TimeSpan? timeout=null)
        {
            var responseData = ParameterVerification<T>(resourcePath);
            if (responseData != null)
            {
                return Task.FromResult(responseData);
            }

            // Returns the client's task directly, forwarding the same optional timeout as Get.
            return _defaultHttpClient.Get<T>(resourcePath, headers, parameter, content, timeout);
        }

        #endregion

        #region put方法

        /// <summary>
        /// put方法异步使用TASK调用
        /// </summary>
        /// <param name="resourcePath">请求地址</param>
        /// <param name="headers">请求头部</param>
        /// <param name="parameter">请求参数</param>
        /// <param name="content">请求内容</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public Task<HttpResponseData<T>> PutAsyncTask<T>(String resourcePath,
            Dictionary<string, String> headers,
            Dictionary<string, String> parameter = null,
            Object content = null,
            TimeSpan? timeout = null)
        {
            var responseData = ParameterVerification<T>(resourcePath);
            if (responseData != null || responseData != null)
            {
                // Returns a completed task holding the 400 result, so no request is sent.
                return Task.FromResult(responseData);
            }

            // Forwards the timeout and an explicit null cancellation token, so a caller cannot
            // cancel this request through this method.
            return _defaultHttpClient.Put<T>(resourcePath, headers, parameter, content, timeout, cancellationToken: null);
        }

        /// <summary>
        /// Put方法异步调用
        /// </summary>
        /// <param name="responseCallBack">响应回调</param>
        /// <param name="resourcePath">请求地址</param>
        /// <param name="headers">请求头部</param>
        /// <param name="parameter">请求参数</param>
        /// <param name="content">请求内容</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public void PutAsync<T>(HttpResponseCallback<T> responseCallBack, String resourcePath,
            Dictionary<string, String> headers, Dictionary<string, String> parameter = null,
            Object content = null)
        {
            var responseData = ParameterVerification<T>(resourcePath);
            if (responseData != null)
            {
                responseCallBack?.Invoke(responseData);
                return;
            }

            // The result arrives only through responseCallBack.
            _defaultHttpClient.PutAsync(resourcePath, headers, parameter, content, responseCallBack);
        }

        /// <summary>
        /// Put方法同步调用
        /// </summary>
        /// <param name="resourcePath">请求地址</param>
        /// <param name="headers">请求头部</param>
        /// <param name="parameter">请求参数</param>
        /// <param name="content">请求内容</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public HttpResponseData<T> Put<T>(String resourcePath,
            Dictionary<string, String> headers, Dictionary<string, String> parameter = null,
            Object content = null)
        {
            var responseData = ParameterVerification<T>(resourcePath);
            if (responseData != null)
            {
                return responseData;
            }

            // This blocking Put takes no timeout argument and relies on the client's own settings.
            return _defaultHttpClient.Put<T>(resourcePath, headers, parameter, content).Result;
        }

        #endregion

        #region delete方法

        /// <summary>
        /// delete方法异步调用
        /// </summary>
        /// <param name="responseCallBack">响应回调</param>
        /// <param name="resourcePath">请求地址</param>
        /// <param name="headers">请求头部</param>
        /// <param name="parameter">请求参数</param>
        /// <param name="content">请求内容</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public void DeleteAsync<T>(HttpResponseCallback<T> responseCallBack, String resourcePath,
            Dictionary<string, String> headers, Dictionary<string, String> parameter = null,
            Object content = null)
        {
            var responseData = ParameterVerification<T>(resourcePath);
            if (responseData != null)
            {
                responseCallBack?.Invoke(responseData);
                return;
            }

            // Fire-and-forget like the other callback forms; completion is reported through
            // responseCallBack.
            _defaultHttpClient.DeleteAsync(resourcePath, headers, parameter, content, responseCallBack);
        }

        /// <summary>
        /// Delete方法同步调用
        /// </summary>
        /// <param name="resourcePath">请求地址</param>
        /// <param name="headers">请求头部</param>
        /// <param name="parameter">请求参数</param>
        /// <param name="content">请求内容</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public HttpResponseData<T> Delete<T>(String resourcePath,
            Dictionary<string, String> headers, Dictionary<string, String> parameter = null,
            Object content = null)
        {
            var responseData = ParameterVerification<T>(resourcePath);
            if (responseData != null)
            {
                return responseData;
            }

            // Blocks until the delete completes, like the other synchronous methods.
            return _defaultHttpClient.Delete<T>(resourcePath, headers, parameter, content).Result;
        }

        #endregion

        #region upload

        /// <summary>
        /// 上传文件异步调用
        /// </summary>
        /// <param name="responseCallBack">响应回调</param>
        /// <param name="resourcePath">请求地址</param>
        /// <param name="headers">请求头部</param>
        /// <param name="localPath">本地文件地址</param>
        /// <param name="remotePath">oss文件地址</param>
        /// <param name="httpProgressCallback">进度回调</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public void UploadAsync<T>(HttpResponseCallback<T> responseCallBack, String resourcePath,
            Dictionary<string, String> headers, String localPath, String remotePath,
            HttpProgressCallback httpProgressCallback)
        {
            var responseData = ParameterVerification<T>(resourcePath);
            if (responseData != null)
            {
                responseCallBack?.Invoke(responseData);
                return;
            }
            // Uploads use the transfer client, so a large file is not cut off by the 15-second
            // limit; progress is reported through httpProgressCallback and the final result
            // through responseCallBack.
            _transferHttpClient.UploadAsync(resourcePath, headers, localPath, remotePath, httpProgressCallback, responseCallBack);
        }

        /// <summary>
        /// 上传文件同步调用
        /// </summary>
        /// <param name="resourcePath">请求地址</param>
        /// <param name="headers">请求头部</param>
        /// <param name="localPath">本地文件地址</param>
        /// <param name="remotePath">oss文件地址</param>
        /// <param name="httpProgressCallback">进度回调</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public HttpResponseData<T> Upload<T>(String resourcePath,
            Dictionary<string, String> headers, String localPath, String remotePath,
            HttpProgressCallback httpProgressCallback)
        {
            var responseData = ParameterVerification<T>(resourcePath);
            if (responseData != null)
            {
                return responseData;
            }

            // Blocks for the whole upload, and this client has no timeout, so the caller waits as
            // long as the transfer takes.
            return _transferHttpClient.Upload<T>(resourcePath, headers, localPath, remotePath, httpProgressCallback)
                .Result;
        }

        #endregion

        #region download

        /// <summary>
        /// 下载文件异步调用
        /// </summary>
        /// <param name="responseCallBack">响应回调</param>
        /// <param name="resourcePath">请求地址</param>
        /// <param name="headers">请求头部</param>
        /// <param name="localPath">本地文件地址</param>
        /// <param name="remotePath">oss文件地址</param>
        /// <param name="httpProgressCallback">进度回调</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public void DownloadAsync<T>(HttpResponseCallback<T> responseCallBack, String resourcePath,
            Dictionary<string, String> headers, String localPath, String remotePath,
            HttpProgressCallback httpProgressCallback)
        {
            var responseData = ParameterVerification<T>(resourcePath);
            if (responseData != null)
            {
                responseCallBack?.Invoke(responseData);
                return;
            }

            // Downloads also use the transfer client with no timeout; localPath and remotePath are
            // passed through unchanged.
            _transferHttpClient.DownloadAsync(resourcePath, headers, localPath, remotePath, httpProgressCallback, responseCallBack);
        }

        /// <summary>
        /// 下载文件，以bytes格式返回
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public byte[] DownloadBytes(string url)
        {
            // No ParameterVerification here: the url goes straight to the transfer client, and the
            // call blocks until the download task completes.
            var readByteAsync = _transferHttpClient.DownloadBytes(url).Result;

            return readByteAsync;

        }

        /// <summary>
        /// 下载文件，以bytes格式返回,task模式
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public Task<byte[]> DownloadBytesTask(string url)
        {
            // Task form of DownloadBytes; the url is likewise not checked.
            return _transferHttpClient.DownloadBytes(url);
        }

        /// <summary>
        /// 下载流文件
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public HttpResponseData<Stream> DownloadStream(string url)
        {
            // Blocks until the transfer client's stream task completes, then returns its response
            // as is.
            var stream = _transferHttpClient.DownloadStream(url).Result;

            return stream;
        }

        /// <summary>
        /// 下载流文件
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public void DownloadStreamAsync(string url, HttpResponseCallback<Stream> responseCallBack)
        {
            // The blocking DownloadStream is handed to TaskAsyncHelper.Run together with a
            // continuation that forwards its result to responseCallBack.
            Brireria.Base.Utils.Helper.TaskAsyncHelper.Run(() => DownloadStream(url), (result) => {
                responseCallBack?.Invoke(result);
            });

        }

        #endregion
    }
}
