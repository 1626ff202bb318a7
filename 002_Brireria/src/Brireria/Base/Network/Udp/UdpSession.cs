/*
 * Listens on one UDP port, hands received datagrams to a pool of consumer tasks that grows and
 * shrinks, and sends broadcast or per-address packets through the same socket. A background thread
 * polls the socket, drops datagrams shorter than 24 bytes, and adds the rest to a blocking queue.
 * Datagrams whose payload holds an "sn" value are coalesced: while one is still waiting in the
 * queue, a later datagram with the same value replaces it. Consumer tasks take queued entries and
 * call the overridable OnDataReceived hooks; more tasks start as the queue grows, and extra ones
 * leave after idling. The send methods work only while a session exists, and Close tears the whole
 * session down.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Text;

namespace Brireria.Base.Network.Udp
{
    #region UDP session

    /// <summary>
    /// Owns at most one live SessionWrapper at a time, held in _sessionWrapper. Start or Restart
    /// creates it, and Close disposes it and clears the field. The receive thread and the consumer
    /// tasks both call back into this instance, through Run and ProcessDatagramQueue.
    /// </summary>
    public class UdpSession
    {
        /// <summary>
        /// Bytes of the ASCII text "sn":" that TryExtractSnFromPayload searches for in raw
        /// payloads. The value that follows runs up to the next double quote.
        /// </summary>
        private static readonly byte[] SnMarker = [(byte)'"', (byte)'s', (byte)'n', (byte)'"', (byte)':', (byte)'"'];
        /// <summary>
        /// How long a consumer waits on an empty queue before it offers to exit. The same value is
        /// printed as idleTimeoutMs in the worker stats log.
        /// </summary>
        private static readonly TimeSpan ConsumerWorkerIdleTimeout = TimeSpan.FromSeconds(3);
        // SN去重落盘统计检查频率（秒级，随worker统计日志一起输出）
        private const int SnDedupStatsLogIntervalSeconds = 10;
        // 消费线程池：最小常驻（下）+最大上限（上）
        private const int ConsumerMinWorkerCount = 2;
        /// <summary>
        /// Hard cap on concurrent consumer tasks, however deep the queue gets.
        /// </summary>
        private const int ConsumerMaxWorkerCount = 12;
        // 队列目标深度（弹性扩缩容依据）
        private const int QueueTargetPerWorker = 16;
        // Worker统计日志输出频率（秒级）
        private const int ConsumerWorkerStatsLogIntervalSeconds = 10;

        /// <summary>
        /// Immutable snapshot of one received datagram: the raw payload, the sender's address text
        /// and port, and the UTC receive time taken right after Receive returned.
        /// </summary>
        private sealed class ReceivedDatagram(byte[] payload, string hostName, int remotePort, global::System.DateTime receivedAtUtc)
        {
            public byte[] Payload { get; } = payload;
            public string HostName { get; } = hostName;
            public int RemotePort { get; } = remotePort;
            public global::System.DateTime ReceivedAtUtc { get; } = receivedAtUtc;
        }

        /// <summary>
        /// Queue entry that may stand for several datagrams sharing one SN. Until a consumer takes
        /// it, each new datagram with that SN overwrites the held one, so only the newest is
        /// processed. DedupSn is null for datagrams that had no SN; those are never coalesced.
        /// </summary>
        private sealed class QueuedDatagramSlot
        {
            private readonly object _sync = new();
            /// <summary>
            /// Guarded by _sync, because the receive thread replaces it while a consumer may be
            /// taking it.
            /// </summary>
            private ReceivedDatagram _latest;
            /// <summary>
            /// Set once, by TakeForProcessing. From then on TryReplaceLatest refuses, so a datagram
            /// is never written into a slot that is already being processed.
            /// </summary>
            private bool _dequeuedForProcessing;

            public QueuedDatagramSlot(ReceivedDatagram initial, string dedupSn)
            {
                _latest = initial;
                DedupSn = dedupSn;
            }

            public string DedupSn { get; }

            /// <summary>
            /// Returns false once the slot has been taken. The caller must then enqueue a new slot
            /// instead of relying on this one.
            /// </summary>
            public bool TryReplaceLatest(ReceivedDatagram latest)
            {
                lock (_sync)
                {
                    if (_dequeuedForProcessing)
                        return false;
                    _latest = latest;
                    return true;
                }
            }

            /// <summary>
            /// Marks the slot as taken and returns the newest datagram in the same lock, so no
            /// replacement can slip in between and be lost.
            /// </summary>
            public ReceivedDatagram TakeForProcessing()
            {
                lock (_sync)
                {
                    _dequeuedForProcessing = true;
                    return _latest;
                }
            }
        }

        /// <summary>
        /// Holds everything for one listening session: socket, receive thread, queue, consumer
        /// tasks, cancellation source, the SN-to-slot map and the statistics counters. The receive
        /// thread produces entries and the consumer tasks consume them. Dispose stops the consumers
        /// first and closes the socket afterwards.
        /// </summary>
        private sealed class SessionWrapper : IDisposable
        {
            public readonly UdpClient? UdpClient;//通讯连接
            public readonly Thread RecvThread;   //线程
            public readonly AutoResetEvent WaitEvent;
            public readonly CancellationTokenSource Cts; //取消
            public readonly BlockingCollection<QueuedDatagramSlot> ReceiveQueue; //接收线程+队列,生产者消费者
            /// <summary>
            /// Every consumer task ever started is kept here, including ones that already left
            /// through idle exit, so that Dispose can wait on all of them.
            /// </summary>
            public readonly List<Task> ConsumerTasks;
            private readonly object _workerLock;
            /// <summary>
            /// Number of consumers counted as running. Changed only under _workerLock, and read
            /// without the lock only for logging.
            /// </summary>
            private int _activeWorkerCount;
            private long _workerScaleUpCount;
            private long _workerScaleDownCount;
            /// <summary>
            /// Ticks of the next moment a worker stats log may be written. Moved forward with
            /// CompareExchange so that only one thread logs per interval.
            /// </summary>
            private long _nextWorkerStatsLogAtUtcTicks;
            /// <summary>
            /// Maps an SN to the slot for it that is still waiting in the queue. Ordinal comparison
            /// means SNs that differ only in case are separate keys.
            /// </summary>
            private readonly ConcurrentDictionary<string, QueuedDatagramSlot> _pendingSnSlots;
            private long _snDedupTotalCount;
            private long _snQueueReplacedCount;
            private long _snDedupNextLogAtUtcTicks;

            public SessionWrapper(Thread recvThread, UdpClient client)
            {
                UdpClient = client;
                RecvThread = recvThread;
                WaitEvent = new AutoResetEvent(false);
                Cts = new CancellationTokenSource();
                ReceiveQueue = new(new ConcurrentQueue<QueuedDatagramSlot>());
                ConsumerTasks = [];
                _workerLock = new object();
                // The first stats logs become due one interval after the session is created, not
                // at once.
                _nextWorkerStatsLogAtUtcTicks =
                    DateTime.UtcNow.AddSeconds(ConsumerWorkerStatsLogIntervalSeconds).Ticks;
                _pendingSnSlots = new ConcurrentDictionary<string, QueuedDatagramSlot>(StringComparer.Ordinal);
                _snDedupNextLogAtUtcTicks =
                    DateTime.UtcNow.AddSeconds(SnDedupStatsLogIntervalSeconds).Ticks;
            }

            /// <summary>
            /// Called once before the receive thread starts, so consumers are already waiting when
            /// the first datagram is queued.
            /// </summary>
            public void EnsureMinWorkers(UdpSession owner)
            {
                lock (_workerLock)
                {
                    while (_activeWorkerCount < ConsumerMinWorkerCount)
                    {
                        StartWorkerNoLock(owner);
                    }
                }
            }

            /// <summary>
            /// The cancellation check runs before and inside the lock, so no worker starts on a
            /// session that is shutting down. Workers are only ever added here, never removed.
            /// </summary>
            public void TryScaleUpWorkers(UdpSession owner)
            {
                if (Cts.IsCancellationRequested)
                    return;

                lock (_workerLock)
                {
                    if (Cts.IsCancellationRequested)
                        return;

                    var queueDepth = ReceiveQueue.Count;
                    // Target is one worker per 16 queued slots, rounded up and clamped to 2..12.
                    // For example, depth 50 gives ceil(3.125) = 4; depth 0 gives 0, raised to 2;
                    // depth 300 gives 19, capped at 12.
                    var targetWorkers = Math.Clamp(
                        (int)Math.Ceiling(queueDepth / (double)QueueTargetPerWorker),
                        ConsumerMinWorkerCount,
                        ConsumerMaxWorkerCount);

                    while (_activeWorkerCount < targetWorkers && _activeWorkerCount < ConsumerMaxWorkerCount)
                    {
                        StartWorkerNoLock(owner);
                        Interlocked.Increment(ref _workerScaleUpCount);
                    }
                }

                TryLogWorkerStats(DateTime.UtcNow.Ticks);
            }

            private void StartWorkerNoLock(UdpSession owner)
            {
                // The wrapper itself is passed as state to ProcessDatagramQueue. LongRunning gives
                // each consumer its own thread, because consumers block in TryTake. The caller
                // must hold _workerLock, since the count and the task list are changed without
                // locking here.
                var task = Task.Factory.StartNew(owner.ProcessDatagramQueue, this, Cts.Token,
                    TaskCreationOptions.LongRunning, TaskScheduler.Default);
                ConsumerTasks.Add(task);
                _activeWorkerCount++;
            }

            /// <summary>
            /// An idle worker asks to leave here. The count drops under the lock before the worker
            /// exits, so several idle workers at once cannot take the pool below the minimum. A
            /// true result means the count is already decremented.
            /// </summary>
            public bool TryReserveIdleWorkerExit()
            {
                lock (_workerLock)
                {
                    if (_activeWorkerCount <= ConsumerMinWorkerCount)
                        return false;

                    _activeWorkerCount--;
                    Interlocked.Increment(ref _workerScaleDownCount);
                    return true;
                }
            }

            /// <summary>
            /// reservedIdleExit true means TryReserveIdleWorkerExit already decremented the count,
            /// so only stats are logged. Any other exit, such as cancellation or disposal,
            /// decrements here. The count never goes below zero.
            /// </summary>
            public void OnWorkerExited(bool reservedIdleExit)
            {
                if (reservedIdleExit)
                {
                    TryLogWorkerStats(DateTime.UtcNow.Ticks);
                    return;
                }

                lock (_workerLock)
                {
                    if (_activeWorkerCount > 0)
                    {
                        _activeWorkerCount--;
                    }
                }

                TryLogWorkerStats(DateTime.UtcNow.Ticks);
            }

            public void TryLogWorkerStats(long nowTicks)
            {
                // If another thread advanced the due time between this read and the
                // CompareExchange, this call skips logging. That way at most one log line is
                // written per 10-second window.
                var current = Volatile.Read(ref _nextWorkerStatsLogAtUtcTicks);
                if (nowTicks < current)
                    return;

                var next = nowTicks + TimeSpan.FromSeconds(ConsumerWorkerStatsLogIntervalSeconds).Ticks;
                if (Interlocked.CompareExchange(ref _nextWorkerStatsLogAtUtcTicks, next, current) != current)
                    return;

                var activeWorkers = Volatile.Read(ref _activeWorkerCount);
                var queueDepth = ReceiveQueue.Count;
                var scaleUp = Interlocked.Read(ref _workerScaleUpCount);
                var scaleDown = Interlocked.Read(ref _workerScaleDownCount);

                NLogHelper.LogDebug(
                    LogModuleType.Udp,
                    $"UDP弹性Worker统计: activeWorkers={activeWorkers}, queueDepth={queueDepth}, " +
                    $"minWorkers={ConsumerMinWorkerCount}, maxWorkers={ConsumerMaxWorkerCount}, " +
                    $"scaleUp={scaleUp}, scaleDown={scaleDown}, " +
                    $"targetPerWorker={QueueTargetPerWorker}, " +
                    $"idleTimeoutMs={(int)ConsumerWorkerIdleTimeout.TotalMilliseconds}");
            }

            /// <summary>
            /// Called only by the receive thread, for datagrams that have an SN. It either
            /// overwrites the waiting slot for that SN or adds a new slot to both the map and the
            /// queue.
            /// </summary>
            public void TryEnqueueOrCoalesceBySn(string sn, ReceivedDatagram datagram)
            {
                Interlocked.Increment(ref _snDedupTotalCount);

                QueuedDatagramSlot newSlot;
                while (true)
                {
                    if (_pendingSnSlots.TryGetValue(sn, out var pendingSlot))
                    {
                        // Success means the newer datagram replaced an older one that was still
                        // waiting. Nothing new is queued, and the replaced counter grows.
                        if (pendingSlot.TryReplaceLatest(datagram))
                        {
                            Interlocked.Increment(ref _snQueueReplacedCount);
                            TryLogSnDedupStats(DateTime.UtcNow.Ticks);
                            return;
                        }

                        // The slot was already taken by a consumer. It is removed only if the map
                        // still holds that exact slot, so a newer slot is never dropped. The loop
                        // then retries and normally adds a fresh slot.
                        _pendingSnSlots.TryRemove(new KeyValuePair<string, QueuedDatagramSlot>(sn, pendingSlot));
                        continue;
                    }

                    newSlot = new QueuedDatagramSlot(datagram, sn);
                    // TryAdd fails only if another slot for this SN appeared since the lookup. The
                    // loop then goes back to coalescing into that slot.
                    if (_pendingSnSlots.TryAdd(sn, newSlot))
                    {
                        break;
                    }
                }

                // The slot goes into the map before the queue, so a datagram with the same SN
                // arriving next can already coalesce into it.
                ReceiveQueue.Add(newSlot);
                TryLogSnDedupStats(DateTime.UtcNow.Ticks);
            }

            /// <summary>
            /// Consumers call this after taking a slot. The key-and-value pair form removes the
            /// entry only if the SN still maps to this slot, not to a newer one queued since.
            /// </summary>
            public void RemovePendingSnSlotIfMatches(string sn, QueuedDatagramSlot slot)
            {
                _pendingSnSlots.TryRemove(new KeyValuePair<string, QueuedDatagramSlot>(sn, slot));
            }

            private void TryLogSnDedupStats(long nowTicks)
            {
                var current = Volatile.Read(ref _snDedupNextLogAtUtcTicks);
                if (nowTicks < current)
                    return;

                var next = nowTicks + TimeSpan.FromSeconds(SnDedupStatsLogIntervalSeconds).Ticks;
                if (Interlocked.CompareExchange(ref _snDedupNextLogAtUtcTicks, next, current) != current)
                    return;

                var total = Interlocked.Read(ref _snDedupTotalCount);
                var replaced = Interlocked.Read(ref _snQueueReplacedCount);
                // Share of SN-bearing datagrams that were merged into a waiting slot. For example,
                // 40 replaced of 200 total gives 20.0%; with no traffic it shows 0.
                var replaceRate = total > 0 ? replaced * 100.0 / total : 0.0;

                NLogHelper.LogDebug(
                    LogModuleType.Udp,
                $"SN队列合并统计: total={total}, queueReplaced={replaced}, replaceRate={replaceRate:F1}%, pendingSn={_pendingSnSlots.Count}");
            }

            /// <summary>
            /// CompleteAdding and Cancel run first, so consumers blocked in TryTake stop with
            /// OperationCanceledException. Then it waits up to 1000 ms for the consumer tasks
            /// before closing the socket and disposing the token source and queue. Exceptions from
            /// each step are swallowed, except socket errors on close, which are logged.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    ReceiveQueue.CompleteAdding();
                    Cts.Cancel();
                }
                catch
                {
                    // ignored
                }

                try
                {
                    Task.WaitAll(ConsumerTasks.ToArray(), 1000);
                }
                catch
                {
                    // ignored
                }

                RecvThread?.DisableComObjectEagerCleanup();
                if (UdpClient != null)
                {
                    try
                    {
                        UdpClient.Close();
                    }
                    catch (SocketException ex)
                    {
                        NLogHelper.LogError(LogModuleType.Udp, "SessionWrapper Dispose Exception", ex);
                    }
                }

                try
                {
                    Cts.Dispose();
                }
                catch
                {
                    // ignored
                }

                try
                {
                    ReceiveQueue.Dispose();
                }
                catch
                {
                    // ignored
                }
            }
        }

        #endregion

        /// <summary>
        /// Stores the requested port only. Nothing listens until Start is called.
        /// </summary>
        public UdpSession(int port)
        {
            _listenPort = port;
            bplock = new object();
        }

        #region field

        //UDP通讯对象
        private SessionWrapper? _sessionWrapper;

        /// <summary>
        /// Lock that serializes the two broadcast methods, so their sends and re-listen attempts do
        /// not interleave.
        /// </summary>
        private readonly object bplock;

        /// <summary>
        /// 监听端口
        /// </summary>
        private int _listenPort { get; set; }

        #endregion

        #region private function

        //run thread
        private void Run(object? obj)
        {
            // Body of the receive thread, started with the SessionWrapper as its argument. It
            // polls Available and sleeps 100 ms when nothing is pending, so Receive is only called
            // when data is waiting. It exits only when the client or its socket becomes null;
            // every other exception is logged and the loop continues.
            if (obj is not SessionWrapper session)
            {
                NLogHelper.LogError(LogModuleType.Udp, "UdpSession run obj null");
                return;
            }

            if (session?.UdpClient?.Client == null)
            {
                NLogHelper.LogError(LogModuleType.Udp, "session?.UdpClient?.Client == null");
                return;
            }

            // Sets the socket's receive buffer to 150000 bytes so bursts can wait while the thread
            // sleeps between polls.
            session.UdpClient.Client.ReceiveBufferSize = 150000;

            while (true)
            {
                try
                {
                    var remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    if (session?.UdpClient?.Client == null)
                    {
                        NLogHelper.LogError(LogModuleType.Udp, "while session?.UdpClient?.Client == null");
                        break;
                    }

                    if (session.UdpClient.Available > 0)
                    {
                        var received = session.UdpClient.Receive(ref remoteEndPoint);
                        // Datagrams shorter than 24 bytes are logged as errors and never queued.
                        if (received != null && received.Length >= 24)
                        {
                            var datagram = new ReceivedDatagram(
                                received,
                                remoteEndPoint.Address.ToString(),
                                remoteEndPoint.Port,
                                DateTime.UtcNow);
                            // Packets with an SN take the coalescing path. All others get a slot
                            // of their own with a null DedupSn, so each is processed separately.
                            if (TryExtractSnFromPayload(received, out var dedupSn))
                            {
                                // 统一出口：仅在这一处发布日志事件
                                try
                                {
                                    // The queued-event hook runs for every SN datagram before
                                    // coalescing, so it also sees datagrams that later get
                                    // replaced and never reach OnDataReceived. Its exceptions are
                                    // logged and do not stop the datagram from being queued.
                                    OnDatagramQueued(
                                        dedupSn,
                                        datagram.HostName,
                                        datagram.RemotePort,
                                        datagram.ReceivedAtUtc);
                                }
                                catch (Exception ex)
                                {
                                    NLogHelper.LogError(LogModuleType.Udp, "记录UDP入队事件异常", ex);
                                }

                                session.TryEnqueueOrCoalesceBySn(dedupSn, datagram);
                            }
                            else
                            {
                                session.ReceiveQueue.Add(new QueuedDatagramSlot(datagram, dedupSn: null));
                            }

                            // Scale-up is checked after every queued datagram, so the worker count
                            // follows queue depth right away.
                            session.TryScaleUpWorkers(this);
                        }
                        else
                        {
                            NLogHelper.LogError(LogModuleType.Udp,
                                $"session.Port run receive data packet null. {received?.Length}");
                        }
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.Udp, "UdpSession run Exception", ex);
                }
            }
        }

        /// <summary>
        /// Reads the text between "sn":" and the next double quote, decoded as UTF-8. For
        /// {"sn":"A1","t":1} the marker is found at index 1, the value starts at 7, the next quote
        /// is 2 bytes later, so sn is "A1". An empty value, a missing closing quote, or an
        /// all-whitespace value makes it return false.
        /// </summary>
        private static bool TryExtractSnFromPayload(byte[] payload, out string sn)
        {
            sn = string.Empty;
            // A payload no longer than the 6-byte marker cannot hold a value after it.
            if (payload.Length <= SnMarker.Length)
                return false;

            var payloadSpan = payload.AsSpan();
            var markerIndex = payloadSpan.IndexOf(SnMarker);
            if (markerIndex < 0)
                return false;

            var valueStart = markerIndex + SnMarker.Length;
            if (valueStart >= payloadSpan.Length)
                return false;

            var valueLength = payloadSpan[valueStart..].IndexOf((byte)'"');
            if (valueLength <= 0)
                return false;

            sn = Encoding.UTF8.GetString(payloadSpan.Slice(valueStart, valueLength));
            return !string.IsNullOrWhiteSpace(sn);
        }

        private void ProcessDatagramQueue(object? obj)
        {
            // Each consumer task runs this loop until cancellation, until disposal, or until it
            // wins an idle exit.
            if (obj is not SessionWrapper session)
                return;

            var exitedByIdle = false;
            try
            {
                while (!session.Cts.IsCancellationRequested)
                {
                    // Waits up to 3 seconds for a slot. On timeout it tries to leave; if the pool
                    // is already at its minimum it stays, logs stats when due, and waits again.
                    if (!session.ReceiveQueue.TryTake(out var queuedSlot, (int)ConsumerWorkerIdleTimeout.TotalMilliseconds,
                            session.Cts.Token))
                    {
                        exitedByIdle = session.TryReserveIdleWorkerExit();
                        if (exitedByIdle)
                            break;

                        session.TryLogWorkerStats(DateTime.UtcNow.Ticks);
                        continue;
                    }

                    // The slot is marked as taken before its map entry is removed. From then on
                    // the receive thread cannot overwrite it and starts a new slot for the same
                    // SN.
                    var datagram = queuedSlot.TakeForProcessing();

                    var queuedSn = queuedSlot.DedupSn;
                    if (queuedSn != null)
                    {
                        session.RemovePendingSnSlotIfMatches(queuedSn, queuedSlot);
                    }

                    try
                    {
                        // Exceptions from the hook are logged per datagram, so one bad packet does
                        // not end the worker.
                        OnDataReceived(datagram.Payload, datagram.HostName, datagram.RemotePort, datagram.ReceivedAtUtc);
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError(LogModuleType.Udp, "处理UDP数据包异常", ex);
                    }

                    session.TryLogWorkerStats(DateTime.UtcNow.Ticks);
                }
            }
            catch (OperationCanceledException)
            {
                // normal shutdown path
            }
            catch (ObjectDisposedException)
            {
                // normal shutdown path
            }
            finally
            {
                // Runs on every exit path, passing along whether the count was already reduced by
                // idle exit.
                session.OnWorkerExited(exitedByIdle);
            }
        }

        #endregion

        #region public function

        /// <summary>
        /// Recreates the session only when the port differs from the current one. Returns the port
        /// actually bound, which can differ from the request if the system picked one.
        /// </summary>
        public int Restart(int port)
        {
            if (_listenPort != port)
            {
                Close();
                Start(port);
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.Udp, $"Restart 端口 {port} 已存在监听");
            }

            return _listenPort;
        }

        //change session listen port number
        public int Start(int port)
        {
            // The requested port is used only when no session exists. With a session running,
            // AddUDPListenerServer returns at once and the current port is returned.
            if (_sessionWrapper == null)
                _listenPort = port;
            AddUDPListenerServer(_listenPort);
            return _listenPort;
        }

        private void AddUDPListenerServer(int port)
        {
            try
            {
                if (_sessionWrapper != null)
                    return;
                // The receive thread is a background thread, so it does not keep the process
                // alive.
                var recvThread = new Thread(Run) { IsBackground = true };

                //创建IP、端口、Socket对象
                var client = new UdpClient(port) { EnableBroadcast = true };
                // With port 0 the system chooses a free port, and the real one is read back from
                // the bound socket.
                if (client.Client.LocalEndPoint is IPEndPoint localEp)
                {
                    _listenPort = localEp.Port;
                }

                // 使用 IOControl 设置 SIO_UDP_CONNRESET（Windows平台）
                const uint IOC_IN = 0x80000000;
                const uint IOC_VENDOR = 0x18000000;
                // SIO_UDP_CONNRESET built from its Windows control code parts. Passing false stops
                // an ICMP port-unreachable reply from surfacing as a connection-reset error on
                // later receives.
                uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;
                if (OperatingSystem.IsWindows())
                    client.Client.IOControl((int)SIO_UDP_CONNRESET, new byte[] { Convert.ToByte(false) }, null);

                _sessionWrapper = new SessionWrapper(recvThread, client);
                // Minimum consumers start before the receive thread, so queued datagrams always
                // have a taker.
                _sessionWrapper.EnsureMinWorkers(this);
                recvThread.Start(_sessionWrapper);
            }
            catch (SocketException socketException)
            {
                if (socketException.SocketErrorCode == SocketError.AddressAlreadyInUse)
                {
                    NLogHelper.LogError(LogModuleType.Udp, $"Port {port} 端口被占用.");
                    // When the port is in use, it retries once with port 0. Because that retry
                    // uses port 0, the recursion cannot go deeper.
                    if (port != 0)
                    {
                        _listenPort = 0;
                        AddUDPListenerServer(_listenPort);
                    }
                }
                else
                {
                    NLogHelper.LogError(LogModuleType.Udp, "An error occurred: " + socketException.Message);
                }
            }
            catch (Exception e)
            {
                NLogHelper.LogError(LogModuleType.Udp,
                    $"{port} AddUDPListenerServer Udp start Exception", e);
                // On any non-socket failure the session reference is cleared, so a later Start can
                // try again.
                _sessionWrapper = null;
            }
        }

        //close UDP comm
        public void Close()
        {
            // Disposes the wrapper, then waits up to 500 ms on its WaitEvent before clearing the
            // reference. After that, Start can create a new session.
            if (_sessionWrapper != null)
            {
                _sessionWrapper.Dispose();
                _sessionWrapper.WaitEvent.WaitOne(500);
                _sessionWrapper = null;
            }
        }

        #endregion

        /// <summary>
        /// data received event version 1
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="hostName"></param>
        /// <param name="port"></param>
        /// <param name="receivedAtUtc"></param>
        protected virtual void OnDataReceived(byte[] buffer, string hostName, int port, DateTime receivedAtUtc)
        {
            // By default the four-argument hook drops the receive time and forwards to the
            // three-argument overload, so a subclass can override either one.
            OnDataReceived(buffer, hostName, port);
        }

        protected virtual void OnDatagramQueued(string sn, string hostName, int port, DateTime receivedAtUtc)
        {
            // 仅在同一出口统一落盘时使用
        }

        /// <summary>
        /// data received event version 2
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="hostName"></param>
        /// <param name="port"></param>
        protected virtual void OnDataReceived(byte[] buffer, string hostName, int port)
        {
            // ignored
        }

        /// <summary>
        /// 广播通讯 （只能处理发送范围在一个网关内可通讯的IP）
        /// </summary>
        /// <param name="port">端口号</param>
        /// <param name="sendBuffer">发送缓冲区</param>
        /// <returns></returns>
        public int BroadcastPacket(int port, byte[] sendBuffer)
        {
            // 线程同步，防止多线程调用
            lock (bplock)
            {
                // Return value is the byte count of the last successful directed-broadcast send,
                // or -1 if none succeeded or no session exists. It first sends to the limited
                // broadcast address from each local IPv4 address, then sends once per local
                // network to its subnet broadcast address through the main client.
                int ret = -1;
                if (sendBuffer != null && _sessionWrapper != null)
                {
                    try
                    {
                        BroadcastPacketToAllNetworkInterfaces(port, sendBuffer);
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError($"{port} BroadcastPacket Exception", ex);
                    }

                    // One directed broadcast per entry returned by NetworkHelper. Each send has
                    // its own try, so one failing network does not stop the rest.
                    var netWorkDic = NetworkHelper.GetNetworkTypeAndIp();
                    //每个本地的ipv4地址都广播一次,可以让网络更稳定
                    if (netWorkDic != null)
                    {
                        foreach (var item in netWorkDic.Select(key => key.Value))
                        {
                            try
                            {
                                var ipAdrStr = NetworkHelper.GetLiveBroadcastAddress(item.Address.ToString(), item.IPv4Mask.ToString());
                                    NLogHelper.LogDebug($"BroadcastPacket {ipAdrStr}:{port}");
                                ret = _sessionWrapper.UdpClient!.Send(sendBuffer, sendBuffer.Length,
                                        new IPEndPoint(IPAddress.Parse(ipAdrStr), port));
                            }
                            catch (Exception ex)
                            {
                                NLogHelper.LogError($"{port} BroadcastPacket Exception", ex);
                            }
                        }
                    }
                }
                else
                {
                    NLogHelper.LogError($"{port} BroadcastPacket sendBuffer _sessionWrapper null");
                    // When the session is missing, it tries to listen again on the last port. This
                    // call still returns -1 and sends nothing.
                    if (_sessionWrapper == null)
                    {
                        NLogHelper.LogError($"{port} 通讯对象已关闭，重新添加监听");
                        AddUDPListenerServer(_listenPort);
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Walks interfaces that are Up and have unicast addresses, and broadcasts from each of
        /// them. Interfaces that are down are skipped entirely.
        /// </summary>
        private void BroadcastPacketToAllNetworkInterfaces(int port, byte[] sendBuffer)
        {
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var networkInterface in networkInterfaces)
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up)
                    continue;
                var properties = networkInterface.GetIPProperties();
                var unicastAddresses = properties.UnicastAddresses;
                if (unicastAddresses == null)
                    continue;

                BroadcastPacketToUnicastAddresses(unicastAddresses, port, sendBuffer);
            }
        }

        private void BroadcastPacketToUnicastAddresses(
            UnicastIPAddressInformationCollection unicastAddresses, int port,
            byte[] sendBuffer)
        {
            foreach (var unicastAddress in unicastAddresses.Select(x => x.Address))
            {
                // Skip IPv6 addresses
                if (unicastAddress.AddressFamily != AddressFamily.InterNetwork)
                    continue;
                // A short-lived client bound to this interface address and the listen port, so the
                // packet leaves from that interface with the session's port as its source. It is
                // disposed after each address.
                using var client = new UdpClient();
                client.EnableBroadcast = true;
                client.Client.Bind(new IPEndPoint(unicastAddress, _listenPort));
                try
                {
                    NLogHelper.LogDebug(LogModuleType.Udp, $"{unicastAddress}:{_listenPort} => {IPAddress.Broadcast}:{port} udp send");
                    client.Send(sendBuffer, sendBuffer.Length, new IPEndPoint(IPAddress.Broadcast, port));
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.Udp, $"{unicastAddress}:{port} send error", ex);
                }
            }
        }

        /// <summary>
        /// 广播通讯（时间同步，广播IP到每个负主卡上）
        /// </summary>
        /// <param name="port">端口号</param>
        /// <param name="sendBuffer">发送缓冲区</param>
        /// <param name="ips">列表IP地址（传入的IP可能是几张网卡后，在传入前进行参数确认）</param>
        /// <returns></returns>
        public int BroadcastPacketToSingleIPs(int port, byte[] sendBuffer, List<string> ips)
        {
            // Sends the same buffer to each listed address through the main client and returns the
            // byte count of the last successful send, or -1. Each entry must be a parsable IP
            // address, because IPAddress.Parse runs outside the try.
            lock (bplock)
            {
                int ret = -1;
                if (sendBuffer != null && _sessionWrapper != null)
                {
                    foreach (var ip in ips)
                    {
                        var epUpdBc = new IPEndPoint(IPAddress.Parse(ip), port);
                        try
                        {
                            ret = _sessionWrapper.UdpClient!.Send(sendBuffer, sendBuffer.Length,
                                epUpdBc);
                        }
                        catch (Exception ex)
                        {
                            // After a failed send, the local network setup is logged to help
                            // diagnose the route to that address.
                            NLogHelper.LogError($"{port} BroadcastPacketToSingleIPs Exception to {ip}", ex);
                            // 输出网络接口的详细信息
                            LogNetworkInterfacesInfo(ip);
                        }
                    }
                }
                else
                {
                    NLogHelper.LogError($"{port} BroadcastPacketToSingleIPs sendBuffer _sessionWrapper null");
                }

                return ret;
            }
        }

        /// <summary>
        /// Collects the IPv4 addresses, masks and IPv4 gateways of all interfaces that are up into
        /// one debug log entry. Failures while collecting are logged and not rethrown.
        /// </summary>
        private static void LogNetworkInterfacesInfo(string targetIp)
        {
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine($"=== Network Diagnostics for target: {targetIp} ===");

                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var networkInterface in networkInterfaces)
                {
                    if (networkInterface.OperationalStatus != OperationalStatus.Up)
                        continue;

                    var properties = networkInterface.GetIPProperties();
                    // 获取单播地址
                    foreach (var unicast in properties.UnicastAddresses)
                    {
                        if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            sb.AppendLine(
                                $"Interface: {networkInterface.Name}, Type: {networkInterface.NetworkInterfaceType}, IP: {unicast.Address}, Mask: {unicast.IPv4Mask}");
                        }
                    }

                    // 获取网关地址
                    foreach (var gateway in properties.GatewayAddresses)
                    {
                        if (gateway.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            sb.AppendLine($"  Gateway: {gateway.Address}");
                        }
                    }
                }

                NLogHelper.LogDebug(LogModuleType.Udp,sb.ToString());
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("LogNetworkInterfacesInfo failed", ex);
            }
        }
    }
}
