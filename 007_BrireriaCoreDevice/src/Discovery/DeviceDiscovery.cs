/*
 * Finds devices over UDP through one lazily created shared instance that owns a single
 * NetUdpClient, listening on 16600 or on whatever port Start returns when 16600 is busy. Each
 * search round sends an undirected request plus directed requests to every address in the target
 * set, all to device port 16601. StartSearchTimer runs the first round at once and then one round
 * per PeriodicTimer tick until its cancellation token is cancelled. Replies reach SearchListener,
 * which turns them into a DeviceModel, hands it to the registered listener and feeds a throttled
 * debug log. A second client callback records the newest datagram time per SN, which callers can
 * read or clear.
 */
using System.Collections.Concurrent;
using System.Timers;
using Brireria.Base.Log;
using Brireria.Base.Network;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Util;

namespace brireria.Core.Device.Discovery;

public class DeviceDiscovery : IDisposable
{
    /// <summary>
    /// 单例实例
    /// </summary>
    public static DeviceDiscovery Instance
    {
        get
        {
            if (_deviceDiscovery == null) // 第一次检查，避免不必要的锁定
            {
                lock (_syncRoot)
                {
                    if (_deviceDiscovery == null) // 第二次检查，确保只创建一个实例
                    {
                        _deviceDiscovery = new DeviceDiscovery();
                    }
                }
            }

            return _deviceDiscovery;
        }
    }

    public int UdpSearchListenerPort { get; set; }
   
    private DeviceDiscovery()
    {
        // If another socket already holds 16600, 0 is passed instead. UdpSearchListenerPort keeps
        // whatever Start returns, and GetUseDefaultUdpSearchListenerPort compares that value with
        // 16600.
        int port = NetworkHelper.IsUdpPortInUse(HAND_LISTEN_PORT) ? 0 : HAND_LISTEN_PORT;
        _netUdpClient = new NetUdpClient(new UdpPackageConvert(), port, SearchListener, RecordUdpDatagramReceived);
        UdpSearchListenerPort = _netUdpClient.Start(port);
    }

    /// <summary>
    /// Builds a new HashSet from the keys on every call, so callers can change the result without
    /// touching the target set.
    /// </summary>
    public HashSet<string> Ips => new(_ips.Keys);

    /// <summary>
    /// O(1) 判断 IP 是否在搜索目标列表中
    /// </summary>
    public bool ContainsIp(string ip) => !string.IsNullOrWhiteSpace(ip) && _ips.ContainsKey(ip);

    /// <summary>
    /// Keeps the newest time per SN, so an out-of-order older datagram cannot move it back: stored
    /// 10:00:05 plus incoming 10:00:03 stays 10:00:05. Blank SNs and MinValue are ignored, which
    /// lets MinValue mean "nothing recorded".
    /// </summary>
    public void RecordUdpDatagramReceived(string sn, string ipAddress, DateTime receivedAtUtc)
    {
        if (string.IsNullOrWhiteSpace(sn) || receivedAtUtc == DateTime.MinValue)
        {
            return;
        }

        _lastUdpDatagramReceivedAtBySn.AddOrUpdate(
            sn,
            receivedAtUtc,
            (_, oldValue) => receivedAtUtc > oldValue ? receivedAtUtc : oldValue);
    }

    public bool TryGetLastUdpDatagramReceivedAt(string sn, out DateTime receivedAtUtc)
    {
        if (string.IsNullOrWhiteSpace(sn))
        {
            // Gives the same out value as a miss on a non-blank SN, so callers need only check the
            // return value.
            receivedAtUtc = DateTime.MinValue;
            return false;
        }

        return _lastUdpDatagramReceivedAtBySn.TryGetValue(sn, out receivedAtUtc);
    }

    public void ClearUdpDatagramReceived(string sn)
    {
        if (string.IsNullOrWhiteSpace(sn))
        {
            return;
        }

        _lastUdpDatagramReceivedAtBySn.TryRemove(sn, out _);
    }

    /// <summary>
    /// 搜索监听器 - 监听收到的设备搜索数据并通知订阅者
    /// </summary>
    /// <param name="res">接收数据</param>
    /// <param name="ipAddress">收到的目标IP地址</param>
    private void SearchListener(string res, string ipAddress)
    {
        // Without a listener (before either start method, or after StopSearchTimer) replies are
        // logged and dropped without being deserialized.
        if (_deviceDiscoveryListener != null)
        {
            SearchResultDeviceModel? searchResultDevice = iJsonConvert.DeserializeObject<SearchResultDeviceModel>(res);
            if (searchResultDevice != null)
            {
                DeviceModel deviceModel = DeviceModelConvert.DeviceModelBySearch(searchResultDevice, ipAddress);
                _deviceDiscoveryListener.Invoke(deviceModel);
                SearchLogPrint(deviceModel.Sn, ipAddress);
            }
            else
            {
                NLogHelper.LogError($"SearchListener 搜索返回数据不匹配 {res}");
            }
        }
        else
        {
            NLogHelper.LogError($"SearchListener _deviceDiscoveryListener is null {res}");
        }
    }

    /// <summary>
    /// 搜索定时器 - 以无差别和IP地址列表两种搜索方式发起搜索
    /// </summary>
    private void SearchTimerElapsed(object? sender, ElapsedEventArgs? e)
    {
        try
        {
            // 无差别发起搜索
            _netUdpClient.RequestSearch(TERMINAL_LISTEN_PORT);

            // 根据IP地址列表定向搜索
            List<string> ips = _ips.Keys.ToList();
            _netUdpClient.SearchSingleIPs(ips, TERMINAL_LISTEN_PORT);
        }
        catch (Exception ex)
        {
            // Catching here means a failed send never escapes to the initial call or into the
            // loop.
            NLogHelper.LogError($"SearchTimerElapsed search exception ", ex);
        }
    }

    /// <summary>
    /// 是否使用默认端口号
    /// </summary>
    /// <returns>是：使用默认端口 否：不使用默认端口</returns>
    public bool GetUseDefaultUdpSearchListenerPort()
    {
        // Returns false after a fallback start or after RestartUdpListener moves to any other
        // port.
        return UdpSearchListenerPort == HAND_LISTEN_PORT;
    }

    /// <summary>
    /// 重启UDP监听端口
    /// </summary>
    /// <param name="port">端口号</param>
    public void RestartUdpListener(int port)
    {
        UdpSearchListenerPort = _netUdpClient.Restart(port);
    }

    /// <summary>
    /// 启动UDP搜索定时器（定时3秒）
    /// </summary>
    /// <param name="deviceDiscoveryListener">搜索结果监听者</param>
    /// <param name="interval">时间间隔(毫秒)100-2147483647</param>
    public async Task StartSearchTimer(DeviceDiscoveryListener deviceDiscoveryListener, double interval = SEARCH_TIMERS_INTERVAL)
    {
        // The listener is swapped before the old loop is cancelled, so replies that arrive
        // meanwhile already go to the new listener.
        _deviceDiscoveryListener = deviceDiscoveryListener;

        if (_cts != null)
        {
            try
            {
                await _cts.CancelAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                NLogHelper.LogError($"StartSearchTimer cancel old timer error", e);
            }
            finally
            {
                // Both old objects are disposed before new ones replace the fields. The old loop
                // also disposes its own timer in its finally block when the cancellation reaches
                // it.
                _searchTimer?.Dispose();
                _cts.Dispose();
            }
        }

        _cts = new CancellationTokenSource();
        _searchTimer = new PeriodicTimer(TimeSpan.FromMilliseconds(interval));

        try
        {
            // Searches at once instead of waiting a full interval; with the default 3000 ms the
            // next round comes about 3 s later.
            SearchTimerElapsed(null, null);
        }
        catch (Exception e)
        {
            NLogHelper.LogError($"StartSearchTimer initial search error", e);
        }

        // The loop is not awaited, so this method returns after the first round and the loop keeps
        // running until its token is cancelled.
        RunSearchLoopAsync(_searchTimer, _cts.Token).ConfigureAwait(false);
    }

    /// <summary>
    /// 异步周期搜索循环：每轮 Tick 执行一次 SearchTimerElapsed；取消后退出。
    /// </summary>
    private async Task RunSearchLoopAsync(PeriodicTimer timer, CancellationToken cancellationToken)
    {
        try
        {
            // Cancellation makes the wait throw OperationCanceledException, which is caught below.
            // A disposed timer makes it return false, which ends the loop normally.
            while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
            {
                try
                {
                    // A per-round catch keeps one failing round from ending the loop.
                    SearchTimerElapsed(null, null);
                }
                catch (Exception e)
                {
                    NLogHelper.LogError($"RunSearchLoopAsync search error", e);
                }
            }
         
        }
        catch (OperationCanceledException)
        {
            // 预期：StopSearchTimer / StartSearchTimer 重建取消令牌
        }
        catch (Exception e)
        {
            NLogHelper.LogError($"RunSearchLoopAsync unexpected error", e);
        }
        finally
        {
            // Runs on every exit path, so each loop releases the timer it was given.
            timer?.Dispose();
        }
    }

    /// <summary>
    /// 停止UDP搜索定时器
    /// </summary>
    public void StopSearchTimer()
    {
        // Cancelling ends RunSearchLoopAsync, which disposes the timer. Clearing the listener
        // makes later replies log as errors in SearchListener.
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
        _deviceDiscoveryListener = null;
    }

    /// <summary>
    /// 设置搜索目标
    /// </summary>
    /// <param name="ips">IP地址列表</param>
    public void AddSearchIps(List<string> ips)
    {
        if (ips == null || ips.Count == 0)
        {
            return;
        }

        // Blank entries are skipped and TryAdd ignores duplicates. The byte value is always 0
        // because only the keys matter.
        foreach (string ip in ips)
        {
            if (!string.IsNullOrWhiteSpace(ip))
            {
                _ips.TryAdd(ip, 0);
            }
        }
    }
    
    public void AddSearchIpRange(string startIp, string endIp)
    {
        // Range entries are built from the start address's prefix, so they need no blank check.
        List<string> ips = GetIpsByRange(startIp, endIp);
        if (ips.Count == 0)
        {
            return;
        }

        foreach (string ip in ips)
        {
            _ips.TryAdd(ip, 0);
        }
    }

    /// <summary>
    /// 移除搜索目标
    /// </summary>
    /// <param name="ips">IP地址列表</param>
    public void RemoveSearchIps(List<string> ips)
    {
        if (ips == null || ips.Count == 0)
        {
            return;
        }

        foreach (string ip in ips)
        {
            _ips.TryRemove(ip, out _);
        }
    }

    /// <summary>
    /// A one-off directed search: the addresses are not added to the target set and no timer
    /// starts.
    /// </summary>
    public void StartSearchByIps(DeviceDiscoveryListener deviceDiscoveryListener, string startIp, string endIp)
    {
        _deviceDiscoveryListener = deviceDiscoveryListener;
        List<string> ips = GetIpsByRange(startIp, endIp);
        _netUdpClient.SearchSingleIPs(ips, TERMINAL_LISTEN_PORT);
    }

    private static List<string> GetIpsByRange(string startIp, string endIp)
    {
        if (string.IsNullOrWhiteSpace(startIp))
        {
            return new List<string>();
        }

        string[] startParts = startIp.Split('.');
        if (startParts.Length != 4)
        {
            return new List<string>();
        }

        if (string.IsNullOrWhiteSpace(endIp))
        {
            return [startIp];
        }

        string[] endParts = endIp.Split('.');
        if (endParts.Length != 4)
        {
            return [startIp];
        }

        List<string> ips = new();
        string prefix = $"{startParts[0]}.{startParts[1]}.{startParts[2]}.";
        if (int.TryParse(startParts[3], out int startLast) && int.TryParse(endParts[3], out int endLast))
        {
            for (int lastOctet = startLast; lastOctet <= endLast; lastOctet++)
            {
                ips.Add($"{prefix}{lastOctet}");
            }
        }

        return ips;
    }
    public void Dispose()
    {
        StopSearchTimer();
    }

    /// <summary>
    /// Collapses repeated replies into one debug line at most every 15 s, with a count per SN_ip
    /// key.
    /// </summary>
    private void SearchLogPrint(string sn, string ip)
    {
        var key = sn + "_" + ip;
        lock (_logPrintLock)
        {
            // Inside the window only the counter moves, e.g. three replies from the same device
            // within 15 s log later as "SN_ip#3".
            if (DateTime.UtcNow.Subtract(_searchLogPrintTime).TotalSeconds < 15)
            {
                if (_searchLogSnDic.TryGetValue(key, out var count))
                {
                    _searchLogSnDic[key] = count + 1;
                }
                else
                {
                    _searchLogSnDic.TryAdd(key, 1);
                }

                return;
            }

            // The window restarts here, and the call that flushes adds nothing to the new window's
            // counts.
            _searchLogPrintTime = DateTime.UtcNow;
            List<string> list = _searchLogSnDic.Select(x => $"{x.Key}#{x.Value}").ToList();
            _searchLogSnDic.Clear();
            NLogHelper.LogDebug(LogModuleType.Line, $"UDP 搜索设备 SN：" + string.Join(",", list));
        }
    }

   
    /// <summary>
    /// Written by the client's datagram callback and read by other threads, hence the concurrent
    /// dictionary.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _lastUdpDatagramReceivedAtBySn = new();
    /// <summary>
    /// Used as a concurrent set of search target IPs.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _ips = new ();
    private readonly NetUdpClient _netUdpClient;
    private DeviceDiscoveryListener? _deviceDiscoveryListener;
    private PeriodicTimer? _searchTimer;
    private CancellationTokenSource? _cts;
    /// <summary>
    /// A plain Dictionary, touched only inside _logPrintLock.
    /// </summary>
    private readonly Dictionary<string, int> _searchLogSnDic = new();
    /// <summary>
    /// Set when the instance is built, so replies in the first 15 s are only counted.
    /// </summary>
    private DateTime _searchLogPrintTime = DateTime.UtcNow;
    private readonly object _logPrintLock = new object();
    private const int SEARCH_TIMERS_INTERVAL = 3000;
    private const int TERMINAL_LISTEN_PORT = 16601; // 设备端口(默认监听16601端口)
    private const int HAND_LISTEN_PORT = 16600;     // PC监听端口

    private static DeviceDiscovery? _deviceDiscovery;
    private static readonly object _syncRoot = new object();

}
