/*
 * Uploads one local file to an FTP server on a thread-pool task, in passive binary mode, using the
 * credentials and timeouts held by the instance. Callers construct it with the address and login,
 * call InitCurl to set the flag that UploadFileForCurlAsync checks, may change timeouts with
 * ConnectCurl, and then start uploads. CloseCurl clears the flag, so later uploads are refused at
 * once. Each upload reports cumulative bytes through onProgress and finishes with onComplete: 0 on
 * success, otherwise a status code or -1 with a message.
 */
namespace BaseComponent.Services.NetworkServices
{
    using Brireria.Base.Log;
    using System;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;

    /// <summary>
    /// 向终端FTP服务上传文件（被动模式、二进制）
    /// </summary>
    public sealed class FtpManager
    {
        private readonly string _ip;
        private readonly int _port;
        private readonly NetworkCredential _credential;
        /// <summary>
        /// Connect timeout in milliseconds, applied as FtpWebRequest.Timeout; it stays at 20 s
        /// until ConnectCurl replaces it.
        /// </summary>
        private int _connectTimeoutMs = 20000;
        private int _readWriteTimeoutMs = 60000;
        /// <summary>
        /// Only InitCurl sets this and only CloseCurl clears it; clearing it does not stop an
        /// upload that is already running.
        /// </summary>
        private bool _initialized;

        public FtpManager(string ip, int port, string userName, string password)
        {
            _ip = ip;
            _port = port;
            _credential = new NetworkCredential(userName, password);
        }

        public void InitCurl()
        {
            _initialized = true;
        }

        /// <summary>
        /// 设置连接超时（秒）与读写超时（毫秒）
        /// </summary>
        public void ConnectCurl(int connectTimeoutSeconds, int readWriteTimeoutMs)
        {
            // Seconds are converted here, so 30 stores 30000, while the second argument is stored
            // as milliseconds unchanged; the values apply to requests built after this call.
            _connectTimeoutMs = connectTimeoutSeconds * 1000;
            _readWriteTimeoutMs = readWriteTimeoutMs;
        }

        /// <summary>
        /// 上传到FTP根目录下的remoteFileName；结束时onComplete(0, "")，失败时为FTP状态码（无状态码时-1）与错误信息
        /// </summary>
        public void UploadFileForCurlAsync(string localPath, string remoteFileName, Action<long, long> onProgress,
            Action<int, string> onComplete)
        {
            if (!_initialized)
            {
                // This result is reported synchronously on the caller's thread, while every other
                // outcome arrives from the thread-pool task.
                onComplete?.Invoke(-1, "ftp not initialized");
                return;
            }

            Task.Run(() =>
            {
                try
                {
#pragma warning disable SYSLIB0014 // FtpWebRequest 是 .NET 自带的FTP客户端
                    var request = (FtpWebRequest)WebRequest.Create(new Uri($"ftp://{_ip}:{_port}/{remoteFileName.TrimStart('/')}"));
#pragma warning restore SYSLIB0014
                    request.Method = WebRequestMethods.Ftp.UploadFile;
                    request.Credentials = _credential;
                    request.UseBinary = true;
                    request.UsePassive = true;
                    request.Timeout = _connectTimeoutMs;
                    request.ReadWriteTimeout = _readWriteTimeoutMs;

                    using (var source = File.OpenRead(localPath))
                    {
                        // The exact byte count is declared before the request stream opens, and
                        // the same length is the total in every progress call.
                        request.ContentLength = source.Length;
                        using (var target = request.GetRequestStream())
                        {
                            var buffer = new byte[81920];
                            long sent = 0;
                            int read;
                            // Copies in 81920-byte chunks and reports the running total after each
                            // write, so a 200000-byte file reports 81920, 163840 and 200000.
                            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                target.Write(buffer, 0, read);
                                sent += read;
                                onProgress?.Invoke(sent, source.Length);
                            }
                        }
                    }

                    // The upload is confirmed only after the request stream is closed and the
                    // final reply is read, so server-side rejections appear here as WebException.
                    using (var response = (FtpWebResponse)request.GetResponse())
                    {
                        NLogHelper.LogInfo(LogModuleType.Network, $"ftp upload {remoteFileName} to {_ip}:{_port} {response.StatusCode}");
                    }
                    onComplete?.Invoke(0, string.Empty);
                }
                catch (WebException ex)
                {
                    // A WebException that carries an FTP reply yields that reply's status code; a
                    // failure with no reply, such as a timeout, yields -1.
                    var code = ex.Response is FtpWebResponse ftpResponse ? (int)ftpResponse.StatusCode : -1;
                    NLogHelper.LogError(LogModuleType.Network, $"ftp upload {remoteFileName} to {_ip}:{_port} failed {code}", ex);
                    onComplete?.Invoke(code, ex.Message);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.Network, $"ftp upload {remoteFileName} to {_ip}:{_port} failed", ex);
                    // Any other failure, such as a missing local file, also reports -1.
                    onComplete?.Invoke(-1, ex.Message);
                }
            });
        }

        public void CloseCurl()
        {
            _initialized = false;
        }
    }
}
