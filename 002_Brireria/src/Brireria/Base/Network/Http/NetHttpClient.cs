/*
 * Implements IHttpClient over one injected HttpClient and turns every outcome except DownloadBytes
 * into an HttpResponseData instead of an exception. The four verb methods all go through Send: it
 * builds the request with CreateRequest, attaches a JSON body, sends under a combined timeout and
 * cancellation token, and passes status and body to ToResponse. Exceptions go to Failure, which
 * logs them and maps them to 513 or 512. The callback variants attach Callback to these tasks.
 * Upload and Download stream file data through Copy, which drives the progress callbacks.
 */
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Brireria.Base.Network.Http
{
    /// <summary>
    /// 基于HttpClient的 <see cref="IHttpClient"/>：请求失败不抛异常，而是返回 512（网络错误）或 513（超时/取消）
    /// </summary>
    public class NetHttpClient : IHttpClient
    {
        private readonly HttpClient _httpClient;

        public NetHttpClient(HttpClient httpClient)
        {
            // The shared client is not disposed here, and its base address, default headers and
            // Timeout still apply to every call.
            _httpClient = httpClient;
        }

        public Task<HttpResponseData<T>> Get<T>(string url, Dictionary<string, string> headers = null,
            Dictionary<string, string> parameter = null, object content = null, TimeSpan? timeout = null,
            CancellationToken? cancellationToken = null)
            => Send<T>(HttpMethod.Get, url, headers, parameter, content, timeout, cancellationToken);

        public Task<HttpResponseData<T>> Post<T>(string url, Dictionary<string, string> headers = null,
            Dictionary<string, string> parameter = null, object content = null, TimeSpan? timeout = null,
            CancellationToken? cancellationToken = null)
            => Send<T>(HttpMethod.Post, url, headers, parameter, content, timeout, cancellationToken);

        public Task<HttpResponseData<T>> Put<T>(string url, Dictionary<string, string> headers = null,
            Dictionary<string, string> parameter = null, object content = null, TimeSpan? timeout = null,
            CancellationToken? cancellationToken = null)
            => Send<T>(HttpMethod.Put, url, headers, parameter, content, timeout, cancellationToken);

        public Task<HttpResponseData<T>> Delete<T>(string url, Dictionary<string, string> headers = null,
            Dictionary<string, string> parameter = null, object content = null, TimeSpan? timeout = null,
            CancellationToken? cancellationToken = null)
            => Send<T>(HttpMethod.Delete, url, headers, parameter, content, timeout, cancellationToken);

        /// <summary>
        /// No cancellation token is passed, so these requests end only on completion, the timeout
        /// or HttpClient.Timeout.
        /// </summary>
        public void GetAsync<T>(string url, Dictionary<string, string> headers, Dictionary<string, string> parameter,
            object content, HttpResponseCallback<T> callback, TimeSpan? timeout = null)
            => Callback(Get<T>(url, headers, parameter, content, timeout), callback);

        public void PostAsync<T>(string url, Dictionary<string, string> headers, Dictionary<string, string> parameter,
            object content, HttpResponseCallback<T> callback, TimeSpan? timeout = null)
            => Callback(Post<T>(url, headers, parameter, content, timeout), callback);

        public void PutAsync<T>(string url, Dictionary<string, string> headers, Dictionary<string, string> parameter,
            object content, HttpResponseCallback<T> callback, TimeSpan? timeout = null)
            => Callback(Put<T>(url, headers, parameter, content, timeout), callback);

        public void DeleteAsync<T>(string url, Dictionary<string, string> headers, Dictionary<string, string> parameter,
            object content, HttpResponseCallback<T> callback, TimeSpan? timeout = null)
            => Callback(Delete<T>(url, headers, parameter, content, timeout), callback);

        public async Task<HttpResponseData<T>> Upload<T>(string url, Dictionary<string, string> headers, string localPath,
            string remotePath, HttpProgressCallback progressCallback)
        {
            try
            {
                // The file is opened first, so a missing file fails before any network traffic and
                // Failure maps it to 512.
                await using var file = File.OpenRead(localPath);
                using var request = CreateRequest(HttpMethod.Post, url, headers, null);
                // The optional "path" field is added first, so it comes before the file part in
                // the body.
                var form = new MultipartFormDataContent();
                if (!string.IsNullOrEmpty(remotePath))
                    form.Add(new StringContent(remotePath), "path");
                // The part's filename is only the last segment, so "tmp/fw.bin" is sent as fw.bin.
                form.Add(new ProgressContent(file, progressCallback), "file", Path.GetFileName(localPath));
                request.Content = form;
                using var response = await _httpClient.SendAsync(request);
                // The body is read in full and mapped like any other reply, so a non-2xx answer
                // still yields its code and text.
                return ToResponse<T>(response, await response.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                return Failure<T>(ex, url);
            }
        }

        public void UploadAsync<T>(string url, Dictionary<string, string> headers, string localPath, string remotePath,
            HttpProgressCallback progressCallback, HttpResponseCallback<T> callback)
            => Callback(Upload<T>(url, headers, localPath, remotePath, progressCallback), callback);

        public void DownloadAsync<T>(string url, Dictionary<string, string> headers, string localPath, string remotePath,
            HttpProgressCallback progressCallback, HttpResponseCallback<T> callback)
            => Callback(Download<T>(url, headers, localPath, remotePath, progressCallback), callback);

        /// <summary>
        /// Errors are not caught here, so a non-success status or a network failure faults the
        /// returned task.
        /// </summary>
        public Task<byte[]> DownloadBytes(string url)
        {
            return _httpClient.GetByteArrayAsync(url);
        }

        public async Task<HttpResponseData<Stream>> DownloadStream(string url)
        {
            try
            {
                // Only the headers are awaited, so the caller can stream the body instead of
                // buffering it.
                var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                if (!response.IsSuccessStatusCode)
                {
                    // The response is disposed here because no stream is handed out; Message is
                    // the reason phrase, not the body.
                    using (response)
                        return HttpResponseData<Stream>.Error((int)response.StatusCode, response.ReasonPhrase);
                }
                // The response is left open because the returned stream belongs to it; the caller
                // must dispose that stream.
                return HttpResponseData<Stream>.Create((int)response.StatusCode, await response.Content.ReadAsStreamAsync());
            }
            catch (Exception ex)
            {
                return Failure<Stream>(ex, url);
            }
        }

        private async Task<HttpResponseData<T>> Download<T>(string url, Dictionary<string, string> headers, string localPath,
            string remotePath, HttpProgressCallback progressCallback)
        {
            try
            {
                // remotePath becomes the query parameter "path", so "a b.bin" is sent as
                // ?path=a+b.bin.
                var parameter = string.IsNullOrEmpty(remotePath) ? null : new Dictionary<string, string> { { "path", remotePath } };
                using var request = CreateRequest(HttpMethod.Get, url, headers, parameter);
                using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                if (!response.IsSuccessStatusCode)
                    return ToResponse<T>(response, await response.Content.ReadAsStringAsync());

                // -1 marks an unknown length and is passed as the total to every progress call.
                var total = response.Content.Headers.ContentLength ?? -1;
                // GetFullPath makes a bare file name resolve to the current directory; a relative
                // name would otherwise give an empty directory name, which CreateDirectory
                // rejects.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localPath)));
                // File.Create overwrites an existing file, and both streams close before the
                // response is built, so the file is complete when the callback sees it.
                await using (var source = await response.Content.ReadAsStreamAsync())
                await using (var target = File.Create(localPath))
                {
                    await Copy(source, target, total, progressCallback);
                }
                // Only T = string gets a payload, the local path; any other T gets default.
                var data = typeof(T) == typeof(string) ? (T)(object)localPath : default;
                return HttpResponseData<T>.Create((int)response.StatusCode, data);
            }
            catch (Exception ex)
            {
                return Failure<T>(ex, url);
            }
        }

        private async Task<HttpResponseData<T>> Send<T>(HttpMethod method, string url, Dictionary<string, string> headers,
            Dictionary<string, string> parameter, object content, TimeSpan? timeout, CancellationToken? cancellationToken)
        {
            // The linked source joins the caller's token with the timeout, so either one cancels;
            // without a token, a new source carries only the timeout.
            using var cts = cancellationToken.HasValue
                ? CancellationTokenSource.CreateLinkedTokenSource(cancellationToken.Value)
                : new CancellationTokenSource();
            if (timeout.HasValue)
                cts.CancelAfter(timeout.Value);
            try
            {
                using var request = CreateRequest(method, url, headers, parameter);
                if (content != null)
                {
                    // A string is taken as ready JSON and sent unchanged; anything else goes
                    // through Json.NET, so new { a = 1 } is sent as {"a":1}.
                    var json = content as string ?? JsonConvert.SerializeObject(content);
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }
                using var response = await _httpClient.SendAsync(request, cts.Token);
                // The body is read under the same token, so a timeout during a slow body still
                // reports 513.
                return ToResponse<T>(response, await response.Content.ReadAsStringAsync(cts.Token));
            }
            catch (Exception ex)
            {
                return Failure<T>(ex, url);
            }
        }

        private static HttpRequestMessage CreateRequest(HttpMethod method, string url, Dictionary<string, string> headers,
            Dictionary<string, string> parameter)
        {
            if (parameter != null && parameter.Count > 0)
            {
                // Keys and values are URL-encoded and joined with &; q = "a b" on "x?y=1" gives
                // "x?y=1&q=a+b", and on "x" it gives "x?q=a+b".
                var query = string.Join("&", parameter.Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value)));
                url += (url.Contains('?') ? "&" : "?") + query;
            }
            var request = new HttpRequestMessage(method, url);
            if (headers != null)
            {
                foreach (var header in headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return request;
        }

        /// <summary>
        /// 应答体按T反序列化（T为string时为原文）；非2xx时也尽量解析，便于读取错误体
        /// </summary>
        private static HttpResponseData<T> ToResponse<T>(HttpResponseMessage response, string body)
        {
            var result = new HttpResponseData<T> { Code = (int)response.StatusCode };
            if (!result.IsSuccess)
                result.Message = string.IsNullOrEmpty(body) ? response.ReasonPhrase : body;
            if (typeof(T) == typeof(string))
            {
                // For string, the body is passed through even on errors, so Data and Message then
                // hold the same text.
                result.Data = (T)(object)body;
            }
            else if (!string.IsNullOrWhiteSpace(body))
            {
                try
                {
                    // Reached only for a non-blank body; a blank body leaves Data at default.
                    result.Data = JsonConvert.DeserializeObject<T>(body);
                }
                catch (JsonException ex) when (result.IsSuccess)
                {
                    // A 2xx reply whose body is not a valid T keeps its success code, with Data at
                    // default and the parse error in Message.
                    result.Message = ex.Message;
                }
                catch (JsonException)
                {
                    // 非2xx的应答体不是T时，Message保留应答原文
                }
            }
            return result;
        }

        private static HttpResponseData<T> Failure<T>(Exception ex, string url)
        {
            NLogHelper.LogWarn(LogModuleType.Network, $"http {url} failed: {ex.Message}");
            // TaskCanceledException from a timeout derives from OperationCanceledException, so
            // timeouts and caller cancellation both map to 513; everything else, including local
            // file errors, maps to 512.
            var code = ex is OperationCanceledException ? HttpResponseData<T>.TimeoutCode : HttpResponseData<T>.NetworkErrorCode;
            return HttpResponseData<T>.Error(code, ex.Message);
        }

        private static void Callback<T>(Task<HttpResponseData<T>> task, HttpResponseCallback<T> callback)
        {
            // The continuation runs on the thread pool; every wrapped method catches its own
            // exceptions, so t.Result returns a response.
            task.ContinueWith(t => callback?.Invoke(t.Result), TaskScheduler.Default);
        }

        /// <summary>
        /// Progress fires after each written chunk of up to 81920 bytes, so a 200000-byte body
        /// reports 81920, 163840 and 200000.
        /// </summary>
        private static async Task Copy(Stream source, Stream target, long total, HttpProgressCallback progressCallback)
        {
            var buffer = new byte[81920];
            long transferred = 0;
            int read;
            while ((read = await source.ReadAsync(buffer)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read));
                transferred += read;
                progressCallback?.Invoke(transferred, total);
            }
        }

        /// <summary>
        /// 上传文件内容并报告进度
        /// </summary>
        private sealed class ProgressContent : HttpContent
        {
            /// <summary>
            /// The stream belongs to Upload, which disposes it after sending; this content only
            /// reads from the stream's current position.
            /// </summary>
            private readonly Stream _source;
            private readonly HttpProgressCallback _progressCallback;

            public ProgressContent(Stream source, HttpProgressCallback progressCallback)
            {
                _source = source;
                _progressCallback = progressCallback;
            }

            /// <summary>
            /// The progress total is the file length, the same value TryComputeLength declares.
            /// </summary>
            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
                => Copy(_source, stream, _source.Length, _progressCallback);

            protected override bool TryComputeLength(out long length)
            {
                // A known length lets the multipart body be sent with a fixed Content-Length.
                length = _source.Length;
                return true;
            }
        }
    }
}
