/*
 * Keeps one WebSocket client per device SN, opened on demand when a caller registers a topic
 * callback or when a DeviceStatusChanged message reports that the device has just become
 * OnlineLogged. The client is closed when the device goes Offline or OnlineNotLogged, and replaced
 * when its IP changes. Callbacks are stored in _messageRouter by topic and SN, and every message a
 * client receives is dispatched through that router. After each successful connect or reconnect
 * the manager sends subscriptions messages for the critical topics and for every router topic of
 * that SN, because a new session starts with no subscriptions on the device. Connect attempts for
 * one SN are serialized by a per-SN semaphore.
 */
using Base.MessageCenter;
using Brireria.Base.Network.WebSocket;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.WebSocketChannel.Model;
using System;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Brireria.Base.Log;

namespace Brireria.Core.Device.WebSocketChannel
{
    /// <summary>
    /// WebSocket 管理器（按需订阅 + SN + Topic 自订阅模型）
    /// </summary>
    public sealed class WebSocketManager
    {
        /// <summary>
        /// 获取 WebSocketManager 单例实例
        /// </summary>
        public static WebSocketManager Instance => LazyInstance.Value;

        /// <summary>关键 Topic 处理器是否已挂到 Router。</summary>
        private bool _criticalHandlersWired;

        /// <summary>
        /// Lazy in its default thread-safe mode runs the constructor once, on the first read of
        /// Instance; that moment fixes which pending critical handlers this instance collects.
        /// </summary>
        private static readonly Lazy<WebSocketManager> LazyInstance = new(() => new WebSocketManager());

        /// <summary>
        /// Holds per (sn, topic) callbacks with tags and one global handler per critical topic; it
        /// is also the source of the topic lists used for resubscription and unsubscription.
        /// </summary>
        private readonly WebSocketMessageRouter _messageRouter = new();
        /// <summary>
        /// Current client per SN, compared ordinally so SN case matters. Entries are overwritten in
        /// EnsureConnectedAsync and removed in CloseWebSocket.
        /// </summary>
        private readonly ConcurrentDictionary<string, BrireriaWebSocketClient> _clients =
            new(StringComparer.Ordinal);
        /// <summary>
        /// One SemaphoreSlim(1,1) per SN, created on the first connect and kept afterwards, so
        /// EnsureConnectedAsync calls for the same SN run one at a time while different SNs connect
        /// in parallel.
        /// </summary>
        private readonly ConcurrentDictionary<string, SemaphoreSlim> _connectLocks =
            new(StringComparer.Ordinal);

        /// <summary>
        /// 单例构造：收取已登记的关键 Topic 处理器，并监听设备状态变化。
        /// </summary>
        private WebSocketManager()
        {
            // 把构造前已经登记进 PendingCriticalHandlers 的处理器收进来
            lock (PendingCriticalLock)
            {
                // Copying under the same lock that RegisterCriticalTopicHandlers takes keeps a
                // registration that races construction from being half-seen; the static list is
                // empty once this block ends.
                _criticalHandlers.AddRange(PendingCriticalHandlers);
                PendingCriticalHandlers.Clear();
            }

            // Wiring here lets critical handlers receive dispatches as soon as any client exists;
            // the later call from SubscribeCriticalTopicsForDeviceAsync does nothing once the flag
            // is set.
            WireCriticalHandlersToRouter();

            // Connection lifecycle follows device status; the handler reads the new DeviceModel
            // from Data and the previous one from OldData.
            MessageCenter.Instance.Subscribe(
                "DeviceStatusChanged",
                OnGlobalDeviceStatusChanged,
                false,
                System.Windows.Threading.DispatcherPriority.DataBind,
                MessageDispatchMode.Queue);
        }

        /// <summary>
        /// Static so handlers can be registered before the singleton exists; the constructor drains
        /// it.
        /// </summary>
        private static readonly List<ICriticalWebSocketTopicHandler> PendingCriticalHandlers = new();
        private static readonly object PendingCriticalLock = new();

        /// <summary>
        /// 登记关键 Topic 处理器（同一 Topic 只登记一次）。
        /// 必须在 `WebSocketManager` 第一次访问前调用，否则处理器不会被收入实例。
        /// </summary>
        public static void RegisterCriticalTopicHandlers(params ICriticalWebSocketTopicHandler[] handlers)
        {
            // Calling with no arguments yields an empty params array and does nothing.
            if (handlers.Length == 0)
                return;

            lock (PendingCriticalLock)
            {
                foreach (var h in handlers)
                {
                    // Deduplication is by Topic only and spans calls: registering A for topic X
                    // and later B for topic X keeps A and drops B silently.
                    if (!PendingCriticalHandlers.Exists(x => x.Topic == h.Topic))
                        PendingCriticalHandlers.Add(h);
                }
            }
        }

        /// <summary>
        /// 聚合型关键 Topic 处理器（对所有设备统一订阅）。
        /// </summary>
        private readonly List<ICriticalWebSocketTopicHandler> _criticalHandlers = new();

        /// <summary>
        /// 将已登记的关键 Topic 处理器统一挂到 Router（只挂一次）。
        /// </summary>
        private void WireCriticalHandlersToRouter()
        {
            // With no handlers the flag stays false; since _criticalHandlers is filled only in the
            // constructor, repeated calls just return here.
            if (_criticalHandlersWired || _criticalHandlers.Count == 0)
                return;

            foreach (var handler in _criticalHandlers)
            {
                // Each critical topic gets one global handler that fires for every SN; the lambda
                // drops the topic argument and forwards SN and payload to the handler captured for
                // this iteration.
                _messageRouter.RegisterGlobalHandler(handler.Topic, (t, sn, data) =>
                {
                    handler.Handle(sn, data);
                });
            }

            _criticalHandlersWired = true;
        }

        private bool IsAggregatedCriticalTopic(MessageTopic topic)
        {
            // Compares string forms of the enum, matching IsAggregatedCriticalTopicByString, which
            // works on the router's string topics.
            var ts = topic.ToString();
            foreach (var h in _criticalHandlers)
            {
                if (h.Topic.ToString() == ts)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 为指定 SN 注册 Topic 订阅（自订阅）
        /// </summary>
        /// <param name="sn">设备 SN</param>
        /// <param name="topic">消息主题</param>
        /// <param name="isSticky">订阅后是否优先下发一次历史报文</param>
        /// <param name="callback">该 SN+Topic 的回调</param>
        /// <param name="tag">
        /// 订阅标签（可选）。同一 (sn, topic) 多回调时用于在 <see cref="WebSocketManager.UnregisterTopicHandler"/> 时区分调用方。
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterTopicHandler(string sn, MessageTopic topic, bool isSticky, WebSocketMessageRouter.MessageHandler callback, string tag = "")
        {
            // A null or empty SN is ignored without logging or registering anything.
            if (string.IsNullOrEmpty(sn))
                return;
            // The caller type comes from the stack trace; NoInlining on this method keeps the
            // frame count that GetWebSocketCallerTypeName depends on.
            NLogHelper.LogInfo(LogModuleType.WebSocketChannel,
                $"RegisterTopicHandler 调用方={GetWebSocketCallerTypeName()}, sn={sn}, topic={topic}, isSticky={isSticky}, tag={tag ?? string.Empty}");
            // The callback is stored before any connect attempt, so it exists when the first
            // messages arrive; it stays registered even if the device cannot be connected now and
            // is resent by ResubscribeRouterTopicsForSnAsync on a later connect.
            _messageRouter.RegisterHandler(topic, sn, callback, tag ?? string.Empty);

            // For critical topics EnsureConnectedAndSubscribeTopicAsync skips the single-topic
            // subscription, because critical topics are subscribed as a group on connect, so this
            // only makes sure a connection exists.
            if (IsAggregatedCriticalTopic(topic))
            {
                _ = EnsureConnectedAndSubscribeTopicAsync(sn, topic, isSticky);
                return;
            }

            // 仅 (sn, topic) 第一个回调时向设备发送 subscriptions；同 Topic 多回调不重复发
            if (_messageRouter.GetHandlerCountForSnAndTopic(topic, sn) == 1)
                _ = EnsureConnectedAndSubscribeTopicAsync(sn, topic, isSticky);
            else
                _ = EnsureConnectedOnlyAsync(sn);
        }

        /// <summary>
        /// 移除指定 SN 的 Topic 订阅（注销靠 tag 区分调用方）
        /// </summary>
        /// <remarks>
        /// <para>Router 返回需退订的 Topic 时，向设备发一条
        /// <c>{"topic":"unsubscriptions_topic","data":["&lt;topic&gt;"]}</c>，
        /// 告诉设备本连接不再订阅该 Topic（<see cref="MessageTopic.unsubscriptions_topic"/>）。</para>
        /// <para>聚合处理器的 Topic 被移除时<b>不</b>推送 unsubscriptions。</para>
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UnregisterTopicHandler(string sn, MessageTopic topic, string tag = "")
        {
            // A null or empty SN is ignored, as in RegisterTopicHandler.
            if (string.IsNullOrEmpty(sn))
                return;
            NLogHelper.LogInfo(LogModuleType.WebSocketChannel,
                $"UnregisterTopicHandler 调用方={GetWebSocketCallerTypeName()}, sn={sn}, topic={topic}, isSticky=N/A, tag={tag ?? "(null)"}");

            // The tag is passed through unchanged, including null. The router returns (SN, topic
            // string) pairs that need a device-side unsubscribe.
            var toSend = _messageRouter.UnregisterHandler(topic, sn, tag);
            // For a critical topic only the local callback is removed; the device stays subscribed
            // because the global critical handler still consumes that topic for every SN.
            if (IsAggregatedCriticalTopic(topic))
                return;

            // Example: pairs (sn,"a"), (other,"b"), (sn,"a") become ["a"]; pairs for other SNs and
            // critical topics are dropped.
            var unsubTopics = toSend
                .Where(h => h.Item1 == sn && !IsAggregatedCriticalTopicByString(h.Item2))
                .Select(h => h.Item2)
                .Distinct(StringComparer.Ordinal)
                .ToList();
            if (unsubTopics.Count > 0)
            {
                // Fire-and-forget; failures are logged inside SendDeviceUnsubscribeAsync.
                _ = SendDeviceUnsubscribeAsync(sn, unsubTopics);
            }
        }

        /// <summary>
        /// 断开/删除设备时清理本地订阅：
        /// <list type="bullet">
        /// <item>
        /// <description>移除该 SN 在 Router 中的全部订阅，已连接时向设备发一条 unsubscriptions。</description>
        /// </item>
        /// <item>
        /// <description>不含<see cref="ICriticalWebSocketTopicHandler"/>聚合订阅。</description>
        /// </item>
        /// </list>
        /// </summary>
        public void UnsubscribeAllNonCriticalTopicsForSn(string sn)
        {
            if (string.IsNullOrEmpty(sn))
                return;

            // The router reports topics as strings, so critical topics are filtered by name before
            // any removal.
            var topics = _messageRouter.GetTopicsBySn(sn)
                .Where(t => !IsAggregatedCriticalTopicByString(t))
                .ToList();
            if (topics.Count == 0)
                return;

            var unsubTopics = new List<string>();
            foreach (var ts in topics)
            {
                // Strings that do not parse back to MessageTopic are skipped and their router
                // entries are left in place.
                if (!Enum.TryParse<MessageTopic>(ts, out var mt)) continue;
                // Passes a null tag, unlike UnregisterTopicHandler, which defaults to an empty
                // string; only pairs for this SN and non-critical topics are collected.
                foreach (var (s, t) in _messageRouter.UnregisterHandler(mt, sn, null))
                {
                    if (s == sn && !IsAggregatedCriticalTopicByString(t))
                        unsubTopics.Add(t);
                }
            }

            if (unsubTopics.Count > 0)
            {
                // All collected topics go to the device in one unsubscriptions message after
                // deduplication.
                _ = SendDeviceUnsubscribeAsync(sn, unsubTopics.Distinct(StringComparer.Ordinal).ToList());
            }
        }

        /// <summary>
        /// String counterpart of IsAggregatedCriticalTopic, used for the topic names the router
        /// returns.
        /// </summary>
        private bool IsAggregatedCriticalTopicByString(string topicString)
        {
            foreach (var h in _criticalHandlers)
            {
                if (h.Topic.ToString() == topicString)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 向已连接的设备发送 unsubscriptions 消息；未连接时跳过。
        /// </summary>
        private async Task SendDeviceUnsubscribeAsync(string sn, List<string> topicStrings)
        {
            if (topicStrings.Count == 0)
                return;
            try
            {
                // With no open client the unsubscribe is dropped rather than queued; a later
                // session does not get the topic back because resubscription reads the router,
                // where the callback is already removed.
                if (!_clients.TryGetValue(sn, out var ws) || ws == null || !ws.IsConnected)
                    return;
                var wsMsg = new WSMessage<UnsubscriptionData>
                {
                    topic = MessageTopic.unsubscriptions_topic.ToString(),
                    data = new UnsubscriptionData(topicStrings)
                };
                // The unsubscriptions topic name is used both as the send key and inside the
                // message body.
                await ws.SendMessageAsync(MessageTopic.unsubscriptions_topic.ToString(), wsMsg)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Exceptions stay here because every caller discards the task.
                NLogHelper.LogError(LogModuleType.WebSocketChannel,
                    "[WS] SendDeviceUnsubscribeAsync sn=" + sn, ex);
            }
        }

        /// <summary>
        /// 查询指定 SN 当前 WebSocket 连接状态（未建连时为 <see cref="WebSocketState.Closed"/>）
        /// </summary>
        public WebSocketState GetWebSocketState(string sn)
        {
            // An SN with no client reports Closed even if it was never connected.
            if (!_clients.TryGetValue(sn, out var ws) || ws == null)
                return WebSocketState.Closed;
            return ws.State;
        }

        #region 设备状态变化监听

        /// <summary>
        /// 处理设备状态变化消息
        /// </summary>
        private void OnGlobalDeviceStatusChanged(object? sender, MessageEventArgs e)
        {
            // Messages that do not carry a DeviceModel are ignored.
            if (e.Data is not DeviceModel deviceModel)
                return;

            // OldData may be missing on a first report; old?.Status is then null, which counts as
            // entering OnlineLogged.
            var old = e.OldData as DeviceModel;
            // 设备刚进入「已登录在线」：立即建连
            if (deviceModel.Status == DeviceStatus.OnlineLogged
                && old?.Status != DeviceStatus.OnlineLogged)
            {
                // IP 变化：若此前已有旧 WebSocket，先关闭，避免仍指向旧地址
                if (old != null)
                {
                    if (deviceModel.IpAddress != old.IpAddress)
                    {
                        NLogHelper.LogWarn(LogModuleType.WebSocketChannel,
                            $"[WS] ip_change close_and_reconnect sn={deviceModel.Sn} {old.IpAddress}->{deviceModel.IpAddress}");
                        // CloseWebSocket removes the client from _clients first, so
                        // EnsureConnectedAsync builds a new one instead of matching the old entry.
                        CloseWebSocket(deviceModel.Sn);
                    }
                }
                // Runs on the thread pool so the message-center handler does not wait on the
                // network; errors are only logged.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await EnsureConnectedAsync(deviceModel.Sn, deviceModel).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError(LogModuleType.WebSocketChannel, "[WS] EnsureConnectedAsync on OnlineLogged", ex);
                    }
                });
                return;
            }
            // 在线且已登录时仅 IP 变更
            if (deviceModel.Status == DeviceStatus.OnlineLogged
                && old?.Status == DeviceStatus.OnlineLogged
                && deviceModel.IpAddress != old.IpAddress)
            {
                NLogHelper.LogWarn(LogModuleType.WebSocketChannel,
                    $"[WS] ip_change close_and_reconnect sn={deviceModel.Sn} {old.IpAddress}->{deviceModel.IpAddress}");
                // The client must be closed and removed before reconnecting, otherwise
                // EnsureConnectedAsync would first have to detect the endpoint mismatch on the old
                // client.
                CloseWebSocket(deviceModel.Sn);
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await EnsureConnectedAsync(deviceModel.Sn, deviceModel).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError(LogModuleType.WebSocketChannel, "[WS] EnsureConnectedAsync on IP change", ex);
                    }
                });
                return;
            }

            // 离线：确保关闭连接
            if (deviceModel.Status == DeviceStatus.Offline ||
                deviceModel.Status == DeviceStatus.OnlineNotLogged)
            {
                // Any status not handled above, and an OnlineLogged update with an unchanged IP,
                // leaves the connection as it is.
                CloseWebSocket(deviceModel.Sn);
            }
        }

        /// <summary>
        /// 连接并订阅指定的Topic
        /// </summary>
        private async Task EnsureConnectedAndSubscribeTopicAsync(
            string sn,
            MessageTopic topic,
            bool isSticky)
        {
            try
            {
                // A null snapshot makes EnsureConnectedAsync look up the device by SN; an unknown
                // or ineligible device ends without a connection.
                await EnsureConnectedAsync(sn, null).ConfigureAwait(false);

                // If no open client exists, no subscription is sent; the callback stays in the
                // router and is resent on the next successful connect.
                if (!_clients.TryGetValue(sn, out var ws) || ws == null || !ws.IsConnected)
                    return;

                if (IsAggregatedCriticalTopic(topic))
                    return;

                // When this call created the connection, the resubscription inside
                // EnsureConnectedAsync already included this topic, since the callback was
                // registered first; this message repeats it with the caller's isSticky.
                await SendTopicSubscriptionAsync(ws, topic, isSticky).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.WebSocketChannel,
                    $"[WS] EnsureConnectedAndSubscribeTopicAsync sn={sn}", ex);
            }
        }

        /// <summary>
        /// 仅建立 WebSocket 连接（不向设备发 subscriptions）。
        /// </summary>
        private async Task EnsureConnectedOnlyAsync(string sn)
        {
            try
            {
                // Used when (sn, topic) already had a callback, so only the connection needs to
                // exist.
                await EnsureConnectedAsync(sn, null).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.WebSocketChannel,
                    $"[WS] EnsureConnectedOnlyAsync sn={sn}", ex);
            }
        }

        /// <summary>
        /// 确保WebSocket已连接
        /// </summary>
        /// <param name="sn">设备SN</param>
        /// <param name="prefetched">
        /// 调用方已拿到的设备快照。
        /// 为 null 时按 SN 查询缓存；查不到则静默跳过。
        /// </param>
        private async Task EnsureConnectedAsync(string sn, DeviceModel? prefetched)
        {
            DeviceModel? deviceModel = prefetched;
            // The prefetched snapshot wins; otherwise the device cache is queried, and a failed
            // lookup returns silently.
            if (deviceModel == null
                && !DeviceManager.Instance.QueryDeviceModelsBySn(sn, out deviceModel))
                return;

            // Devices that are virtual, unsupported or not OnlineLogged never get a client.
            if (deviceModel == null || !ShouldConnectWebSocket(deviceModel))
                return;

            // Everything from the reuse check to subscription runs under the SN's semaphore, so
            // two callers cannot create two clients for one SN.
            var sem = _connectLocks.GetOrAdd(sn, _ => new SemaphoreSlim(1, 1));
            await sem.WaitAsync().ConfigureAwait(false);
            try
            {
                // 已有连接：已在线可复用；仍握手中则等待；ip/端口与设备配置不一致则必须换新连接
                if (_clients.TryGetValue(sn, out var existing) && existing != null)
                {
                    // An endpoint mismatch takes the else branch, and the client is always closed
                    // and rebuilt.
                    if (ClientMatchesDeviceEndpoint(existing, deviceModel))
                    {
                        // An open client on the right endpoint is reused with no resubscription,
                        // because its session already has the subscriptions.
                        if (existing.IsConnected)
                            return;
                        // A client that is still handshaking is waited on for up to 15 seconds. If
                        // it opens, both subscription sets are sent; on a timeout the method
                        // returns and keeps the client.
                        if (existing.State == WebSocketState.Connecting)
                        {
                            NLogHelper.LogDebug(LogModuleType.WebSocketChannel,
                                $"[WS] EnsureConnectedAsync wait_in_flight sn={sn} uri={existing.ServerUri} ip={deviceModel.IpAddress}");
                            if (await existing.WaitForInFlightConnectAsync(TimeSpan.FromSeconds(15)).ConfigureAwait(false))
                            {
                                await SubscribeCriticalTopicsForDeviceAsync(existing).ConfigureAwait(false);
                                await ResubscribeRouterTopicsForSnAsync(sn, existing).ConfigureAwait(false);
                            }
                            return;
                        }
                    }
                    else
                    {
                        // The reason label records whether the mismatching client was open,
                        // handshaking or in any other state.
                        var reason = existing.IsConnected
                            ? "connected_endpoint_mismatch"
                            : existing.State == WebSocketState.Connecting
                                ? "connecting_endpoint_mismatch"
                                : "endpoint_mismatch";
                        // The return value is ignored; expectedUri is empty when the device has no
                        // IP, which shows up in the log.
                        TryBuildWebSocketServerUrl(deviceModel, out var expectedUri);
                        NLogHelper.LogWarn(LogModuleType.WebSocketChannel,
                            $"[WS] EnsureConnectedAsync sn={sn} reason={reason} clientUri={existing.ServerUri} expectedUri={expectedUri} ip={deviceModel.IpAddress} state={existing.State}");
                    }
                    // Reached on a mismatch or by a matching client that is neither open nor
                    // connecting; the old client is closed before being overwritten at
                    // _clients[sn].
                    await CloseClientAndDisposeAsync(existing).ConfigureAwait(false);
                }

                // Returns null only when the device has no usable IP.
                var webSocket = CreateWebSocketClient(deviceModel);
                if (webSocket == null)
                    return;

                // Stored before connecting, so GetWebSocketState and later callers see the attempt
                // in progress.
                _clients[sn] = webSocket;

                // Handlers are attached before connecting so no early message is lost; every
                // message goes to the router, which also feeds the global critical handlers.
                webSocket.OnMessageReceived = (s, topic, data) =>
                {
                    NLogHelper.LogDebug(LogModuleType.WebSocketChannel, "收到消息 top: " + topic + ", sn: " + s);
                    _messageRouter.DispatchMessage(s, topic, data);
                };
                // Lets the client report reconnects and receive failures back to this manager.
                webSocket.ConnectionStatusChanged = OnWebSocketConnectionStatusChanged;

                // Awaited while holding the semaphore, so other callers for this SN wait until
                // this attempt ends.
                await webSocket.AutoConnectAsync(3).ConfigureAwait(false);

                // Critical topics are sent before router topics, and only on an open session.
                if (webSocket.IsConnected)
                {
                    await SubscribeCriticalTopicsForDeviceAsync(webSocket).ConfigureAwait(false);
                    await ResubscribeRouterTopicsForSnAsync(sn, webSocket).ConfigureAwait(false);
                }
                else
                {
                    // The unopened client stays in _clients; the next EnsureConnectedAsync sees it
                    // is not connected and replaces it.
                    NLogHelper.LogInfo(LogModuleType.WebSocketChannel,
                        $"[WS] EnsureConnectedAsync sn={sn} reason=auto_connect_finished_not_open state={webSocket.State} ip={deviceModel.IpAddress}");
                }
            }
            finally
            {
                // Released in finally so a throwing connect cannot block this SN forever.
                sem.Release();
            }
        }

        /// <summary>仅对非虚拟、受支持且已登录在线的设备保持 WS。</summary>
        private static bool ShouldConnectWebSocket(DeviceModel dm)
        {
            if (dm.DeviceType == DeviceType.VirtualDevice)
                return false;
            if (!dm.IsSupport())
                return false;
            if (dm.Status != DeviceStatus.OnlineLogged)
                return false;
            return true;
        }

        /// <summary>
        /// 连接状态变化回调：重连成功时补订阅，接收失败时安排重连。
        /// </summary>
        /// <remarks>
        /// 新建的会话在设备端没有订阅，重连后必须重新发送关键 Topic 与本机 Router 中登记的订阅。
        /// </remarks>
        private void OnWebSocketConnectionStatusChanged(BrireriaWebSocketClient webSocket, string status)
        {
            // Only reconnects flagged by IsTryReConnect are handled here; the first connect is
            // already subscribed by EnsureConnectedAsync. The flag is cleared first so a repeated
            // status report does not subscribe twice. Status arrives as the enum name string.
            if (status == WebSocketConnectionState.Connected.ToString() && webSocket.IsTryReConnect)
            {
                webSocket.IsTryReConnect = false;
                var sn = webSocket.Sn;
                // Subscriptions run on the thread pool so the client's status callback returns at
                // once.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await SubscribeCriticalTopicsForDeviceAsync(webSocket).ConfigureAwait(false);
                        await ResubscribeRouterTopicsForSnAsync(sn, webSocket).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError(LogModuleType.WebSocketChannel, "[WS] reconnect resubscribe error", ex);
                    }
                });
            }
            else if (status == WebSocketConnectionState.ReceiveFailed.ToString())
            {
                // 接收失败后主动重建 WebSocket 连接
                ScheduleReconnectAfterReceiveFailure(webSocket);
            }
        }

        private void ScheduleReconnectAfterReceiveFailure(BrireriaWebSocketClient webSocket)
        {
            // A null client gives a null SN and the method returns.
            var sn = webSocket?.Sn;
            if (string.IsNullOrEmpty(sn))
                return;
            // The device is looked up again instead of using an earlier snapshot, so a device that
            // went offline in the meantime is not reconnected.
            if (!DeviceManager.Instance.QueryDeviceModelsBySn(sn, out var dm) || dm == null)
            {
                NLogHelper.LogWarn(LogModuleType.WebSocketChannel, "[WS] Receive failed, device not found, skip reconnect sn=" + sn);
                return;
            }

            if (!ShouldConnectWebSocket(dm))
            {
                NLogHelper.LogInfo(LogModuleType.WebSocketChannel,
                    $"[WS] Receive failed, device not eligible for WS (skip reconnect) sn={sn} status={dm.Status}");
                return;
            }

            NLogHelper.LogInfo(LogModuleType.WebSocketChannel, "[WS] Receive loop error, scheduling reconnect sn=" + sn);
            // EnsureConnectedAsync will find this client not open and, unless it is still
            // connecting, close and replace it.
            _ = Task.Run(async () =>
            {
                try
                {
                    await EnsureConnectedAsync(sn, dm).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.WebSocketChannel, "[WS] EnsureConnectedAsync after receive error sn=" + sn, ex);
                }
            });
        }

        /// <summary>
        /// 用 <c>subscriptions</c> 把所有关键 Topic 订阅到当前设备会话。
        /// </summary>
        /// <remarks>
        /// sticky 与非 sticky 的关键 Topic 分两条消息发送。
        /// </remarks>
        private async Task SubscribeCriticalTopicsForDeviceAsync(BrireriaWebSocketClient ws)
        {
            // Makes sure the router has the global handlers before the device starts sending those
            // topics.
            WireCriticalHandlersToRouter();
            if (_criticalHandlers.Count == 0)
                return;

            // Critical topics are split by their IsSticky flag and sent in at most two messages;
            // example: X sticky, Y not, Z sticky gives [X, Z] with true and [Y] with false.
            var stickyList = new List<string>();
            var nonStickyList = new List<string>();
            foreach (var h in _criticalHandlers)
            {
                var ft = h.Topic.ToString();
                if (h.IsSticky)
                    stickyList.Add(ft);
                else
                    nonStickyList.Add(ft);
            }

            if (stickyList.Count > 0)
            {
                var subscriptionData = new SubcriptionData(
                    stickyList.Distinct(StringComparer.Ordinal).ToList(),
                    true);

                var wsMsg = new WSMessage<SubcriptionData>
                {
                    topic = MessageTopic.subscriptions_topic.ToString(),
                    data = subscriptionData
                };
                await ws.SendMessageAsync(MessageTopic.subscriptions_topic.ToString(), wsMsg)
                    .ConfigureAwait(false);
            }

            if (nonStickyList.Count > 0)
            {
                var subscriptionData = new SubcriptionData(
                    nonStickyList.Distinct(StringComparer.Ordinal).ToList(),
                    false);

                var wsMsg = new WSMessage<SubcriptionData>
                {
                    topic = MessageTopic.subscriptions_topic.ToString(),
                    data = subscriptionData
                };
                await ws.SendMessageAsync(MessageTopic.subscriptions_topic.ToString(), wsMsg)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// 把本机 <see cref="_messageRouter"/> 里登记的、属于 <paramref name="sn"/> 的 Topic 重新订阅到新会话。
        /// </summary>
        private async Task ResubscribeRouterTopicsForSnAsync(string sn, BrireriaWebSocketClient ws)
        {
            // Topic strings come from the router, so this covers every callback still registered
            // for the SN, including ones made while the device was offline.
            var rawTopics = _messageRouter.GetTopicsBySn(sn);
            if (rawTopics.Count == 0)
                return;

            // 绑定进度结果 Topic 以非 sticky 方式单独订阅，其余 Topic 以 sticky 方式订阅
            var sticky = rawTopics
                .Where(t => !IsNonStickyBindProgressTopic(t))
                .Distinct(StringComparer.Ordinal)
                .ToList();
            // Stickiness is chosen by topic name only; the isSticky given at registration is not
            // kept. Example: ["a", "bind_care_status_result", "a"] gives sticky ["a"] and
            // non-sticky ["bind_care_status_result"].
            var nonSticky = rawTopics
                .Where(IsNonStickyBindProgressTopic)
                .Distinct(StringComparer.Ordinal)
                .ToList();

            if (sticky.Count > 0)
            {
                var data = new SubcriptionData(sticky, true);
                var wsMsg = new WSMessage<SubcriptionData>
                {
                    topic = MessageTopic.subscriptions_topic.ToString(),
                    data = data,
                };
                await ws.SendMessageAsync(
                    MessageTopic.subscriptions_topic.ToString(),
                    wsMsg).ConfigureAwait(false);
            }

            if (nonSticky.Count > 0)
            {
                var data = new SubcriptionData(nonSticky, false);
                var wsMsg = new WSMessage<SubcriptionData>
                {
                    topic = MessageTopic.subscriptions_topic.ToString(),
                    data = data,
                };

                await ws.SendMessageAsync(
                    MessageTopic.subscriptions_topic.ToString(),
                    wsMsg).ConfigureAwait(false);
            }

            // Logs how many distinct topics were sent in each group.
            NLogHelper.LogInfo(LogModuleType.WebSocketChannel,
                $"WebSocketManager.ResubscribeRouterTopicsForSnAsync：{sn}，sticky={sticky.Count}，nonSticky={nonSticky.Count}");
        }

        /// <summary>
        /// The only two topics resubscribed without sticky, compared by enum name.
        /// </summary>
        private static bool IsNonStickyBindProgressTopic(string topic)
        {
            return topic == MessageTopic.bind_care_status_result.ToString()
                || topic == MessageTopic.bind_calrano_status_result.ToString();
        }

        /// <summary>
        /// 向当前会话发送单 Topic 的 <c>subscriptions</c>。
        /// </summary>
        private static async Task SendTopicSubscriptionAsync(
            BrireriaWebSocketClient ws,
            MessageTopic topic,
            bool isSticky)
        {
            // A one-element list, using the caller's stickiness instead of the name rule in
            // ResubscribeRouterTopicsForSnAsync.
            var subscriptionData = new SubcriptionData(
                new List<string>(1) { topic.ToString() },
                isSticky);
            var wsMsg = new WSMessage<SubcriptionData>
            {
                topic = MessageTopic.subscriptions_topic.ToString(),
                data = subscriptionData
            };

            await ws.SendMessageAsync(MessageTopic.subscriptions_topic.ToString(), wsMsg)
                .ConfigureAwait(false);
        }

        #endregion

        /// <summary>
        /// 关闭 WebSocket
        /// </summary>
        private void CloseWebSocket(string sn)
        {
            if (string.IsNullOrEmpty(sn)) return;

            // TryRemove makes sure only one caller gets the client to close, and the next
            // EnsureConnectedAsync will not see it.
            if (!_clients.TryRemove(sn, out var ws) || ws == null)
                return;
            // Not awaited; close errors are logged inside CloseClientAndDisposeAsync.
            _ = CloseClientAndDisposeAsync(ws);
        }

        /// <summary>
        /// 关闭旧连接，异常仅记录日志
        /// </summary>
        private static async Task CloseClientAndDisposeAsync(BrireriaWebSocketClient ws)
        {
            try
            {
                // Failures are logged and never rethrown, because several callers discard this
                // task.
                await ws.CloseAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.WebSocketChannel,
                    "[WS] CloseClientAndDisposeAsync sn=" + ws.Sn, ex);
            }
        }

        /// <summary>
        /// 按设备登记（IpAddress + 终端端口）生成 WebSocket 地址；与 <see cref="CreateWebSocketClient"/> 一致。
        /// </summary>
        private static bool TryBuildWebSocketServerUrl(DeviceModel deviceModel, out string serverUrl)
        {
            serverUrl = string.Empty;
            // A blank IP means no URL; callers treat that as a mismatch or as a failure to create
            // a client.
            if (string.IsNullOrWhiteSpace(deviceModel.IpAddress))
                return false;
            var port = deviceModel.TerminalEntrancePortWebSocket > 0
                ? deviceModel.TerminalEntrancePortWebSocket
                : DeviceModel.TERMINALENTRANCEPORTWEBSOCKET;
            serverUrl = $"ws://{deviceModel.IpAddress}:{port}";
            return true;
        }

        /// <summary>
        /// 判断现有客户端的地址是否与设备登记的 ip/端口一致；不一致时必须关闭后重建。
        /// </summary>
        private static bool ClientMatchesDeviceEndpoint(BrireriaWebSocketClient client, DeviceModel deviceModel)
        {
            // A device without an IP never matches, which sends EnsureConnectedAsync down the
            // close-and-rebuild path.
            if (!TryBuildWebSocketServerUrl(deviceModel, out var expected))
                return false;
            return string.Equals(
                client.ServerUri.ToString().TrimEnd('/'),
                expected.TrimEnd('/'),
                StringComparison.OrdinalIgnoreCase);
        }

        private static BrireriaWebSocketClient? CreateWebSocketClient(DeviceModel deviceModel)
        {
            if (!TryBuildWebSocketServerUrl(deviceModel, out var serverUrl))
            {
                NLogHelper.LogWarn(LogModuleType.WebSocketChannel,
                    "CreateWebSocket failed: IpAddress is null or empty, SN=" + deviceModel.Sn);
                return null;
            }

            // The URL built here is the one ClientMatchesDeviceEndpoint later compares against.
            var webSocket = new BrireriaWebSocketClient(deviceModel.Sn, serverUrl, 5);
            NLogHelper.LogInfo(LogModuleType.WebSocketChannel,
                "WebSocketManager.CreateWebSocket " + deviceModel.Sn + "," + deviceModel.IpAddress);
            return webSocket;
        }

        private static string GetWebSocketCallerTypeName()
        {
            // Skipping two frames passes over this method and Register/UnregisterTopicHandler, so
            // frame 0 is their caller; their NoInlining attribute keeps that count valid.
            var declaring = new StackTrace(2, false).GetFrame(0)?.GetMethod()?.DeclaringType;
            // Falls back to the short name, then to "?" when no frame or type is available.
            return declaring?.FullName ?? declaring?.Name ?? "?";
        }
    }
}
