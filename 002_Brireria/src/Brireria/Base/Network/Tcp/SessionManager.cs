/*
 * Keeps at most one live RequestQueue per device sn in a shared map and runs each connection from
 * connect to disconnect. ConnectAsync connects within 5 seconds and publishes the new queue,
 * closing any queue it replaces. It then stays in that queue's receive loop until the link drops,
 * reporting each step through the three callbacks.
 */
using Brireria.Base.Log;
using System.Collections.Concurrent;
using System.Net.Sockets;

namespace Brireria.Base.Network.Tcp
{
    /// <summary>
    /// 按设备sn管理终端TCP长连接；每个已连接的sn有一个 <see cref="RequestQueue"/>
    /// </summary>
    public class SessionManager
    {
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(5);
        private readonly ConcurrentDictionary<string, RequestQueue> _queues = new ConcurrentDictionary<string, RequestQueue>();

        /// <summary>
        /// 连接成功（sn，地址）
        /// </summary>
        public Action<string, ConnectionInfo> DidConnected { get; set; }

        /// <summary>
        /// 连接断开（sn，地址）
        /// </summary>
        public Action<string, ConnectionInfo> DidDisconnected { get; set; }

        /// <summary>
        /// 连接失败（sn，地址，原因）
        /// </summary>
        public Action<string, ConnectionInfo, DetailDescription> DidError { get; set; }

        /// <summary>
        /// 连接终端；成功后一直接收应答直到连接断开。同一sn的旧连接被新连接替换并关闭。
        /// </summary>
        /// <param name="privacy">终端搜索回包里的私密标志，连接本身不因它改变</param>
        public Task ConnectAsync(string sn, ConnectionInfo info, bool privacy)
        {
            return Task.Run(async () =>
            {
                var client = new TcpClient();
                try
                {
                    using var cts = new CancellationTokenSource(ConnectTimeout);
                    // When the 5-second token fires, the connect throws
                    // OperationCanceledException, which DidError reports as a timeout instead of
                    // the exception text.
                    await client.ConnectAsync(info.Ip, info.Port, cts.Token);
                }
                catch (Exception ex)
                {
                    client.Dispose();
                    NLogHelper.LogWarn(LogModuleType.Network, $"{sn} tcp connect {info} failed: {ex.Message}");
                    DidError?.Invoke(sn, info, new DetailDescription(ex is OperationCanceledException ? "TCP连接超时" : ex.Message));
                    return;
                }

                var queue = new RequestQueue(client);
                if (_queues.TryGetValue(sn, out var old))
                {
                    // The new queue is stored before the old one is closed. When the old receive
                    // loop ends, the key-and-value removal below no longer matches, so it raises
                    // no DidDisconnected. Close still fails the old queue's pending requests.
                    _queues[sn] = queue;
                    old.Close();
                }
                else
                {
                    _queues[sn] = queue;
                }
                DidConnected?.Invoke(sn, info);

                await queue.ReceiveLoopAsync();
                // Closing here fails whatever requests were still waiting when the receive loop
                // returned.
                queue.Close();
                // 被新连接替换的旧连接不再报告断开
                if (_queues.TryRemove(new KeyValuePair<string, RequestQueue>(sn, queue)))
                {
                    NLogHelper.LogInfo(LogModuleType.Network, $"{sn} tcp {info} disconnected");
                    DidDisconnected?.Invoke(sn, info);
                }
            });
        }

        /// <summary>
        /// 已连接时返回该sn的请求队列，否则null
        /// </summary>
        public RequestQueue GetRequestQueue(string sn)
        {
            // A null sn returns null here, because ConcurrentDictionary rejects null keys.
            return sn != null && _queues.TryGetValue(sn, out var queue) ? queue : null;
        }
    }
}
