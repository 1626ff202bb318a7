/*
 * Runs a TCP listener on one address and port and serves one client at a time on a background
 * thread. Start parses the address and starts the listener and the thread. ListenForClients
 * accepts a client, calls the connect callback, and then blocks in RecvData reading
 * length-prefixed UTF-8 messages until the connection ends. It then calls the disconnect callback,
 * closes the client and accepts the next. Stop clears _isRunning, stops the listener and closes
 * the current client to unblock the thread. The message, connect and disconnect callbacks run on
 * the listener thread.
 */
using Brireria.Base.Log;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Brireria.Base.Network
{
    /// <summary>
    /// TCP服务器类，用于监听和处理客户端连接
    /// </summary>
    public class TcpServer : IDisposable
    {
        private TcpListener _tcpListener;
        private Thread _listenerThread;
        /// <summary>
        /// Set by Start before the listener is created, so a repeated Start returns early; the
        /// listener thread checks it between clients and after accept failures.
        /// </summary>
        private bool _isRunning;
        private readonly string _localIp;
        private readonly int _port;

        /// <summary>
        /// 获取监听IP地址
        /// </summary>
        public string LocalIp => _localIp;

        /// <summary>
        /// 获取监听端口
        /// </summary>
        public int Port => _port;

        private readonly Action<string, string> _onMessageReceived;
        private readonly Action _onServerStart;
        private readonly Action _onServerError;
        private readonly Action _onClientConnected;
        private readonly Action _onClientDisconnected;
        /// <summary>
        /// Reset to true by each Start; Stop overwrites it with its argument, so the default Stop()
        /// suppresses the disconnect callback for the client it closes.
        /// </summary>
        private bool _shouldTriggerDisconnectCallback = true;
        /// <summary>
        /// Written by the listener thread and read by Stop on the caller's thread; volatile makes
        /// Stop see the most recently accepted client.
        /// </summary>
        private volatile TcpClient _currentClient;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="localIp">监听IP</param>
        /// <param name="port">监听端口</param>
        /// <param name="onMessageReceived">接收数据回调</param>
        /// <param name="onServerStart">打印相关信息回调</param>
        /// <param name="onServerError">启动失败回调</param>
        /// <param name="onClientConnected">客户端连接成功回调</param>
        /// <param name="onClientDisconnected">客户端推出回调</param>
        public TcpServer(string localIp,
            int port,
            Action<string, string> onMessageReceived,
            Action onServerStart = null,
            Action onServerError = null,
            Action onClientConnected = null,
            Action onClientDisconnected = null)
        {
            _localIp = localIp;
            _port = port;
            _onMessageReceived = onMessageReceived;
            _onServerStart = onServerStart;
            _onServerError = onServerError;
            this._onClientConnected = onClientConnected;
            this._onClientDisconnected = onClientDisconnected;
        }

        /// <summary>
        /// 启动TCP服务器
        /// </summary>
        public void Start()
        {
            if (_isRunning)
                return;

            // A bad address (IPAddress.Parse throws) or a port already in use (TcpListener.Start
            // throws) lands in the catch, which calls the error callback and clears _isRunning so
            // Start can be retried.
            try
            {
                _shouldTriggerDisconnectCallback = true;
                _isRunning = true;

                // 解析IP地址
                var ipAddress = IPAddress.Parse(_localIp);

                // 创建并启动TCP监听器
                _tcpListener = new TcpListener(ipAddress, _port);
                _tcpListener.Start();

                // 创建并启动监听线程
                _listenerThread = new Thread(new ThreadStart(ListenForClients))
                {
                    IsBackground = true
                };
                _listenerThread.Start();
                // The start callback runs on the calling thread after the listener thread has been
                // started.
                _onServerStart?.Invoke();
                NLogHelper.LogInfo($"TCP服务器已启动，监听 {_localIp}:{_port}");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("启动TCP服务器失败: " + ex.Message, ex);
                _onServerError?.Invoke();
                _isRunning = false;
            }
        }

        /// <summary>
        /// 停止TCP服务器
        /// </summary>
        public void Stop(bool triggerDisconnectCallback = false)
        {
            if (!_isRunning)
                return;

            // Cleared before the listener is stopped, so the exception that stopping raises in
            // AcceptTcpClient is treated as shutdown and not logged.
            _shouldTriggerDisconnectCallback = triggerDisconnectCallback;
            _isRunning = false;

            try
            {
                // 停止TCP监听器
                _tcpListener?.Stop();
                // Closing the socket makes a blocked Receive in RecvData fail, so the listener
                // thread leaves RecvData and, with _isRunning false, exits its loop.
                _currentClient?.Close();

                NLogHelper.LogInfo("TCP服务器已停止");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("停止TCP服务器失败: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// 监听客户端连接
        /// </summary>
        private void ListenForClients()
        {
            // One client at a time: the next AcceptTcpClient is reached only after RecvData
            // returns for the current client, so further clients wait in the listener backlog.
            while (_isRunning)
            {
                try
                {
                    // 接受客户端连接
                    var client = _tcpListener.AcceptTcpClient();
                    _currentClient = client;

                    // 获取客户端IP
                    var clientIP = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                    NLogHelper.LogInfo("接受客户端连接 from " + clientIP);
                    // A timeout of 0 means no timeout, so Receive blocks until data arrives, the
                    // connection closes or an error occurs.
                    client.Client.ReceiveTimeout = 0;
                    client.Client.SendTimeout = 0;
                    _onClientConnected?.Invoke();

                    RecvData(client, clientIP);
                    if (_shouldTriggerDisconnectCallback)
                    {
                        _onClientDisconnected?.Invoke();
                    }

                    // A failure while shutting down or closing the client ends the accept loop and
                    // the thread.
                    try
                    {
                        if (client.Connected)
                        {
                            client.Client.Shutdown(SocketShutdown.Both);
                        }
                        client.Close();
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogWarn("关闭客户端连接失败: " + ex.Message);
                        break;
                    }
                }
                catch (ObjectDisposedException)
                {
                    // 服务器停止时会抛出此异常，忽略即可
                    break;
                }
                catch (Exception ex)
                {
                    // Other accept failures are logged only while running, and the loop retries;
                    // after Stop, the while condition ends it.
                    if (_isRunning)
                    {
                        NLogHelper.LogError("接受客户端连接失败: " + ex.Message, ex);
                    }
                }

            }
        }

        /// <summary>
        /// 处理客户端数据
        /// </summary>
        /// <param name="client">客户端对象</param>
        /// <param name="clientIp">客户端IP</param>
        private void RecvData(TcpClient client, string clientIp)
        {
            // Reads messages framed as a 2-byte little-endian length followed by that many UTF-8
            // bytes. Partial progress is kept in headerBytesRead and messageBytesRead across
            // iterations, so a header or body split over several Receive calls is reassembled.
            // Example: bytes 05 00 followed by "hello", arriving as "he" and then "llo", yield one
            // "hello" callback. The loop ends on a zero-length receive, a socket error or any
            // other exception, and the finally block logs how many messages were delivered.
            Socket clientSocket = null;
            int packageCount = 0;
            try
            {
                clientSocket = client.Client;

                byte[] tempLengthBuffer = new byte[2];
                // Starts at 4096 bytes and is replaced by a larger array when a message needs it;
                // it is never shrunk for the rest of the connection.
                byte[] tempBuffer = new byte[4096];
                int headerBytesRead = 0;
                int messageLength = 0;
                int messageBytesRead = 0;

                while (true)
                {
                    int len = 0;

                    // Skipped while a body is in progress, so only body bytes are read until the
                    // current message completes.
                    if (headerBytesRead != 2)
                    {
                        try
                        {
                            len = clientSocket.Receive(tempLengthBuffer, headerBytesRead, 2 - headerBytesRead, SocketFlags.None);
                        }
                        catch (SocketException sockEx)
                        {
                            NLogHelper.LogInfo($"RecvData读取头部异常 from {clientIp}: {sockEx.SocketErrorCode}, 退出循环");
                            // Reset and abort are turned into len = 0 so they leave through the
                            // same zero-length exit below; other socket errors leave directly.
                            if (sockEx.SocketErrorCode == SocketError.ConnectionReset ||
                                sockEx.SocketErrorCode == SocketError.ConnectionAborted)
                            {
                                len = 0;
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            NLogHelper.LogInfo($"RecvData读取头部异常 from {clientIp}: {ex.Message}, 退出循环");
                            break;
                        }

                        if (len <= 0)
                        {
                            NLogHelper.LogInfo($"RecvData读取头部返回len={len} from {clientIp}, 退出循环");
                            break;
                        }

                        headerBytesRead += len;
                        if (headerBytesRead != 2)
                        {
                            continue;
                        }

                        messageLength = BytesToShort(tempLengthBuffer, 0);
                        // The length is a signed 16-bit value, so a header whose second byte is
                        // 0x80 or above (e.g. 00 80 gives -32768) is treated like 0: the header is
                        // dropped and the next two bytes are read as a new header. Usable lengths
                        // are 1 to 32767.
                        if (messageLength <= 0)
                        {
                            headerBytesRead = 0;
                            messageLength = 0;
                            continue;
                        }

                        if (messageLength > tempBuffer.Length)
                        {
                            tempBuffer = new byte[messageLength];
                        }
                    }

                    if (messageLength > 0)
                    {
                        try
                        {
                            // Continues filling tempBuffer at messageBytesRead, so each receive
                            // asks only for the bytes still missing from this message.
                            len = clientSocket.Receive(tempBuffer, messageBytesRead, messageLength - messageBytesRead, SocketFlags.None);
                        }
                        catch (SocketException sockEx)
                        {
                            NLogHelper.LogInfo($"RecvData读取数据异常 from {clientIp}: {sockEx.SocketErrorCode}, 退出循环");
                            if (sockEx.SocketErrorCode == SocketError.ConnectionReset ||
                                sockEx.SocketErrorCode == SocketError.ConnectionAborted)
                            {
                                len = 0;
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            NLogHelper.LogInfo($"RecvData读取数据异常 from {clientIp}: {ex.Message}, 退出循环");
                            break;
                        }

                        if (len <= 0)
                        {
                            NLogHelper.LogInfo($"RecvData读取数据返回len={len} from {clientIp}, 退出循环");
                            break;
                        }

                        messageBytesRead += len;
                        if (messageBytesRead == messageLength)
                        {
                            packageCount++;
                            // Only the first messageLength bytes are decoded, since tempBuffer may
                            // be larger from an earlier message.
                            string receivedData = Encoding.UTF8.GetString(tempBuffer, 0, messageLength);

                            // Exceptions from the message callback are logged and swallowed, so
                            // the connection keeps being read.
                            try
                            {
                                _onMessageReceived?.Invoke(clientIp, receivedData);
                            }
                            catch (Exception ex)
                            {
                                NLogHelper.LogError("回调处理异常 from " + clientIp + ": " + ex.Message, ex);
                            }

                            // Clearing all three counters makes the next iteration read a fresh
                            // header.
                            headerBytesRead = 0;
                            messageLength = 0;
                            messageBytesRead = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("处理客户端 " + clientIp + " 数据失败: " + ex.Message, ex);
            }
            finally
            {
                NLogHelper.LogInfo($"RecvData退出 from {clientIp}, 共处理 {packageCount} 个数据包");
            }
        }

        /// <summary>
        /// 字节数组转短整型
        /// </summary>
        /// <param name="buffer">字节数组</param>
        /// <param name="offset">偏移量</param>
        /// <returns>短整型值</returns>
        private short BytesToShort(byte[] buffer, int offset)
        {
            // Low byte first: bytes 10 27 give 0x2710 = 10000.
            return (short)((buffer[offset] & 0xFF) | ((buffer[offset + 1] & 0xFF) << 8));
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Stop() uses its default and suppresses the disconnect callback; the second listener
            // stop runs even when the server was not running.
            Stop();
            _tcpListener?.Stop();
        }
    }
}
