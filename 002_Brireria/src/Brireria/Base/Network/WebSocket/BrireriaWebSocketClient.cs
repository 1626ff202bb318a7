/*
 * Manages one device's WebSocket link: it connects with retries, sends JSON text, and passes on
 * each complete incoming message with its topic. AutoConnectAsync publishes a completion source
 * that WaitForInFlightConnectAsync awaits, and on success starts ReceiveLoopAsync on the new
 * socket. The shared _cts aborts connect attempts, sends and receives. _closed marks a deliberate
 * shutdown, so errors caused by CloseAsync are not reported as failures. _connecting keeps
 * IsConnected false until the attempt loop has finished.
 */
using Brireria.Base.Log;
using Newtonsoft.Json;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace Brireria.Base.Network.WebSocket
{
    /// <summary>
    /// 一台终端的WebSocket连接：连接（可重试）、发送JSON报文、按topic把收到的整条报文交给 <see cref="OnMessageReceived"/>
    /// </summary>
    public class BrireriaWebSocketClient
    {
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(5);
        private readonly TimeSpan _retryInterval;
        /// <summary>
        /// ClientWebSocket allows only one send at a time, so sends queue on this semaphore.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private ClientWebSocket _socket;
        /// <summary>
        /// Cancelled by CloseAsync and never replaced, so once closed this object cannot connect or
        /// send again.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private TaskCompletionSource<bool> _connectDone;
        /// <summary>
        /// Set after the first successful connect, so later successes mark IsTryReConnect.
        /// </summary>
        private bool _wasConnected;
        private volatile bool _connecting;
        private volatile bool _closed;

        /// <param name="sn">设备sn</param>
        /// <param name="serverUrl">ws://ip:port</param>
        /// <param name="retryIntervalSeconds">连接失败后再试前等待的秒数</param>
        public BrireriaWebSocketClient(string sn, string serverUrl, int retryIntervalSeconds)
        {
            Sn = sn;
            ServerUri = new Uri(serverUrl);
            _retryInterval = TimeSpan.FromSeconds(retryIntervalSeconds);
        }

        public string Sn { get; }

        public Uri ServerUri { get; }

        /// <summary>
        /// 连接尝试进行中（含两次尝试之间的等待）为Connecting
        /// </summary>
        public WebSocketState State => _connecting ? WebSocketState.Connecting : _socket?.State ?? WebSocketState.None;

        public bool IsConnected => !_connecting && _socket?.State == WebSocketState.Open;

        /// <summary>
        /// 本对象曾连上、断开后再次连上时为true，由使用方补订阅后清除
        /// </summary>
        public bool IsTryReConnect { get; set; }

        /// <summary>
        /// 收到报文（sn，topic，整条报文UTF-8）
        /// </summary>
        public Action<string, string, ReadOnlyMemory<byte>> OnMessageReceived { get; set; }

        /// <summary>
        /// 状态变化（本对象，<see cref="WebSocketConnectionState"/>.ToString()）
        /// </summary>
        public Action<BrireriaWebSocketClient, string> ConnectionStatusChanged { get; set; }

        /// <summary>
        /// 最多尝试maxAttempts次连接，连上后开始接收
        /// </summary>
        public async Task AutoConnectAsync(int maxAttempts)
        {
            // RunContinuationsAsynchronously keeps waiters from running inside TrySetResult below.
            // Each call publishes a new source, so waiters see only the latest attempt loop.
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _connectDone = done;
            _connecting = true;
            try
            {
                // Example: 3 attempts that all time out, with a 2-second retry interval, take
                // about 5 + 2 + 5 + 2 + 5 = 19 seconds. With maxAttempts of zero or less, no
                // attempt is made.
                for (int attempt = 1; attempt <= maxAttempts && !_closed; attempt++)
                {
                    var socket = new ClientWebSocket();
                    try
                    {
                        // Linking to _cts lets CloseAsync abort a connect in progress, while
                        // CancelAfter limits each attempt to 5 seconds.
                        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
                        timeout.CancelAfter(ConnectTimeout);
                        await socket.ConnectAsync(ServerUri, timeout.Token).ConfigureAwait(false);
                        _socket = socket;
                        break;
                    }
                    catch (Exception ex)
                    {
                        socket.Dispose();
                        NLogHelper.LogWarn(LogModuleType.WebSocketChannel, $"[WS] connect {ServerUri} sn={Sn} attempt={attempt} failed: {ex.Message}");
                        if (attempt < maxAttempts && !_closed)
                            await Task.Delay(_retryInterval).ConfigureAwait(false);
                    }
                }
            }
            finally
            {
                _connecting = false;
            }

            var connected = IsConnected;
            if (connected)
            {
                // False on the first successful connect and true on every later one.
                IsTryReConnect = _wasConnected;
                _wasConnected = true;
                // Not awaited: the loop runs until this socket stops and raises ReceiveFailed on
                // its own.
                _ = ReceiveLoopAsync(_socket);
                ConnectionStatusChanged?.Invoke(this, WebSocketConnectionState.Connected.ToString());
            }
            // Completed only after the receive loop and the Connected notice have started, so a
            // waiter that sees true gets a working link.
            done.TrySetResult(connected);
        }

        /// <summary>
        /// 等待进行中的连接结束；超时或未连上返回false
        /// </summary>
        public async Task<bool> WaitForInFlightConnectAsync(TimeSpan timeout)
        {
            // Before any AutoConnectAsync call there is nothing to wait for, so the current state
            // is returned.
            var done = _connectDone;
            if (done == null)
                return IsConnected;
            var finished = await Task.WhenAny(done.Task, Task.Delay(timeout)).ConfigureAwait(false);
            // Result cannot block, because the task has finished. A wait that times out returns
            // false even if the connect succeeds later.
            return finished == done.Task && done.Task.Result;
        }

        /// <summary>
        /// 以JSON文本发送报文；topic仅用于日志
        /// </summary>
        public async Task SendMessageAsync(string topic, object message)
        {
            // Serialised before taking the lock, so the lock covers only the send; send errors
            // reach the caller after the lock is released.
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
            await _sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await _socket.SendAsync(bytes, WebSocketMessageType.Text, true, _cts.Token).ConfigureAwait(false);
                NLogHelper.LogDebug(LogModuleType.WebSocketChannel, $"[WS] send sn={Sn} topic={topic}");
            }
            finally
            {
                _sendLock.Release();
            }
        }

        public async Task CloseAsync()
        {
            // Set first, so the receive loop treats the error caused by this shutdown as
            // deliberate and raises no ReceiveFailed.
            _closed = true;
            var socket = _socket;
            try
            {
                if (socket?.State == WebSocketState.Open)
                {
                    using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                    // Only the output side is closed, within 2 seconds. The finally block then
                    // cancels, disposes and raises Closed even if this close throws.
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "close", timeout.Token).ConfigureAwait(false);
                }
            }
            finally
            {
                _cts.Cancel();
                socket?.Dispose();
                ConnectionStatusChanged?.Invoke(this, WebSocketConnectionState.Closed.ToString());
            }
        }

        private async Task ReceiveLoopAsync(ClientWebSocket socket)
        {
            // Larger messages take several receives: a 40 KB message arrives as 16 + 16 + 8 KB and
            // is delivered once EndOfMessage is set.
            var buffer = new byte[16 * 1024];
            var message = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(buffer, _cts.Token).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                        continue;

                    // A copy is handed out, so clearing the stream for the next message does not
                    // touch data the handler still holds.
                    var data = new ReadOnlyMemory<byte>(message.ToArray());
                    message.SetLength(0);
                    var topic = ReadTopic(data);
                    try
                    {
                        // Handler exceptions are logged, and the loop moves on to the next
                        // message.
                        OnMessageReceived?.Invoke(Sn, topic, data);
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError(LogModuleType.WebSocketChannel, $"[WS] handle sn={Sn} topic={topic}", ex);
                    }
                }
            }
            catch (Exception ex) when (!_closed)
            {
                NLogHelper.LogWarn(LogModuleType.WebSocketChannel, $"[WS] receive sn={Sn} failed: {ex.Message}");
            }
            catch (Exception)
            {
                // 主动关闭
            }

            // Raised for every end of the loop that CloseAsync did not cause, including a close
            // frame from the server.
            if (!_closed)
                ConnectionStatusChanged?.Invoke(this, WebSocketConnectionState.ReceiveFailed.ToString());
        }

        /// <summary>
        /// 报文的topic字段；不是JSON对象或没有topic时为空串
        /// </summary>
        private static string ReadTopic(ReadOnlyMemory<byte> data)
        {
            try
            {
                // Invalid JSON throws JsonException and yields an empty topic, as does a topic
                // value that is not a string.
                using var document = JsonDocument.Parse(data);
                return document.RootElement.ValueKind == JsonValueKind.Object
                       && document.RootElement.TryGetProperty("topic", out var topic)
                       && topic.ValueKind == JsonValueKind.String
                    ? topic.GetString()
                    : string.Empty;
            }
            catch (System.Text.Json.JsonException)
            {
                return string.Empty;
            }
        }
    }
}
