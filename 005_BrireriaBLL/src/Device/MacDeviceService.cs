using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Net.NetworkInformation;
using Base.MessageCenter;
using brireria.Core.Device;
using Brireria.Base.Log;
using Brireria.Base.Utils;
using Brireria.Base.Network;
using SharpPcap;
using PacketDotNet;
using Brireria.Base.Utils.Concurrency;
using Brireria.Bll.Model.Device;
using Brireria.Bll.Model.ArpData;
using brireria.Core.Device.Model.Device;
using System.Threading;
namespace Brireria.Bll.Device
{
    public partial class MacDeviceService
    {
        private static readonly TaskProcessor _taskProcessor = new TaskProcessor(
           new TaskProcessorOptions { WorkerCount = AutoIpAllocationRetryCooldownSeconds },
           "MacDeviceService");
        private static readonly TaskProcessor _taskSetNetworkProcessor = new TaskProcessor(
            new TaskProcessorOptions { WorkerCount = 10 },
            "MacDeviceService_Network");
        private static long _perfTraceSequence;

        private static readonly TaskProcessor _taskSerachProcessor = new TaskProcessor(
           new TaskProcessorOptions { WorkerCount = 10 },
           "MacDeviceService_Serach");
        private const int AutoIpAllocationRetryCooldownSeconds = 30;
        private const int ArpWaitTime = 5000;
        private const int DeviceInfoRequestTimeout = 5000;
        private const int DeviceInfoRequestRetryLimit = 5;
        private const int NetworkInfoRequestRetryLimit = 5;
        private const int HotOccupiedIpCacheTtlMs = 10000; // 热点缓存有效期 10 秒
        private const int NetworkIpAllocationStripeCount = 16;
        private static readonly object _instanceLock = new object();
        private static MacDeviceService _instance;
        /// <summary>
        /// 数据变化通知
        /// </summary>
        private brireria.Core.Device.DeviceModelChangeCallback _deviceModelChangeCallback;

        private CancellationTokenSource _searchCancellationTokenSource;
        private Task _searchTask;
        private CancellationTokenSource _timeoutCheckCancellationTokenSource;
        private Task _timeoutCheckTask;

        // ==================== 设备管理字典 ====================
        #region 数据管理

        private static string CreatePerfTraceId(string stage, string senderMac, string senderIP)
        {
            // The increment is atomic and keeps IDs unique even within the same millisecond, from
            // concurrent threads.
            long sequence = System.Threading.Interlocked.Increment(ref _perfTraceSequence);
            return $"{stage}-{DateTime.UtcNow:yyyyMMddHHmmssfff}-{sequence}-{senderMac}-{senderIP}";
        }

        /// <summary>
        /// A new request may be sent only from None or Failed. Any in-flight or finished state
        /// blocks a duplicate send.
        /// </summary>
        private static bool CanSendDeviceInfoRequestAfterStateRecheck(DeviceInfoRequestStatus status)
        {
            return (status == DeviceInfoRequestStatus.None || status == DeviceInfoRequestStatus.Failed);
        }

        /// <summary>
        /// 以太网 FCS 相同算法 CRC-32（多项式 0xEDB88320，反射），用于校验 DeviceInfo 扩展负载尾部 4 字节
        /// </summary>
        private static uint[] BuildCrc32Table()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < table.Length; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    // Reflected form: the low bit decides whether the polynomial is XORed in after
                    // the shift, so bits are processed LSB first.
                    if ((c & 1) != 0)
                        c = (c >> 1) ^ 0xEDB88320u;
                    else
                        c = c >> 1;
                }
                table[i] = c;
            }
            return table;
        }

        /// <summary>
        /// Built once when the type initializes. It is declared before any static method can run,
        /// so CalculateCrc32 never sees a null table.
        /// </summary>
        private static readonly uint[] Crc32Table = BuildCrc32Table();

        private static uint CalculateCrc32(ReadOnlySpan<byte> data)
        {
            // The register starts at all ones and the result is inverted at the end, which is the
            // standard reflected CRC-32. Dropping either step gives values that do not match the
            // Ethernet FCS algorithm.
            uint crc = 0xFFFFFFFFu;
            for (int i = 0; i < data.Length; i++)
            {
                // Processes one byte per step. The low 8 bits of (crc ^ byte) select the table
                // entry for the byte that is shifted out.
                crc = (crc >> 8) ^ Crc32Table[(int)((crc ^ data[i]) & 0xFF)];
            }
            return crc ^ 0xFFFFFFFFu;
        }

        private static uint CalculateCrc32(byte[] data)
        {
            return CalculateCrc32((ReadOnlySpan<byte>)data);
        }

        private static object[] CreateOccupationLockBuckets(int count)
        {
            object[] buckets = new object[count];
            for (int i = 0; i < buckets.Length; i++)
            {
                // There is one distinct lock object per bucket. Sharing a single object would
                // serialize every IP.
                buckets[i] = new object();
            }
            return buckets;
        }

        private static object GetIpOccupationMutationLock(string ip)
        {
            int hash = StringComparer.OrdinalIgnoreCase.GetHashCode(ip);
            // Masking with int.MaxValue clears the sign bit, so a negative hash still gives an
            // index from 0 to 255 instead of a negative one. The comparer ignores case, so the
            // same IP in any letter case maps to the same bucket.
            int index = (hash & int.MaxValue) % IpOccupationMutationLocks.Length;
            return IpOccupationMutationLocks[index];
        }

        private static int ComputeAllocationStripeIndex(string sn, string deviceMac)
        {
            // The separator keeps pairs such as ("ab", "c") and ("a", "bc") apart. A null SN or
            // MAC counts as empty, so the stripe index is defined for every input.
            string combined = (sn ?? string.Empty) + "|" + (deviceMac ?? string.Empty);
            uint crc = CalculateCrc32(Encoding.UTF8.GetBytes(combined));
            // The result is in the range 0..15. The same SN and MAC pair always lands on the same
            // stripe, so allocations for one device serialize on one semaphore.
            return (int)(crc % NetworkIpAllocationStripeCount);
        }

        private System.Threading.SemaphoreSlim[] GetOrCreateStripeLocks(string normalizedNicMac)
        {
            // GetOrAdd may run the factory more than once under a race, but only one array is
            // kept. Every caller for a NIC therefore shares the same 16 semaphores.
            return _networkIpAllocationStripeLocks.GetOrAdd(normalizedNicMac, _ =>
            {
                SemaphoreSlim[] stripeLocks = new SemaphoreSlim[NetworkIpAllocationStripeCount];
                for (int i = 0; i < stripeLocks.Length; i++)
                {
                    stripeLocks[i] = new SemaphoreSlim(1, 1);
                }
                return stripeLocks;
            });
        }

        private int[] GetOrCreateStripeCursors(string normalizedNicMac)
        {
            // The cursor array is indexed by stripe, with one int per stripe per NIC. It starts at
            // zero, and StopArpSearch drops it together with the locks.
            return _networkIpAllocationStripeCursors.GetOrAdd(normalizedNicMac, _ =>
            {
                return new int[NetworkIpAllocationStripeCount];
            });
        }

        /// <summary>
        /// 终端 DeviceInfo(Actual) 扩展负载：互传内容后附加 4 字节，覆盖「ARP 数据部 + 扩展数据」整段的 CRC-32，
        /// 小端序写入低→高位。
        /// </summary>
        private static byte[] BuildArpExtendedPayloadWithCrc(byte[] arpBytes, byte[] extendedData)
        {
            // The layout is ARP bytes, then extended bytes, then 4 CRC bytes. With 28 ARP bytes
            // and 10 extended bytes the array is 42 long and the CRC sits at offsets 38 to 41.
            byte[] payload = new byte[arpBytes.Length + extendedData.Length + 4];
            Array.Copy(arpBytes, 0, payload, 0, arpBytes.Length);
            Array.Copy(extendedData, 0, payload, arpBytes.Length, extendedData.Length);
            int crcOffset = payload.Length - 4;
            // The CRC covers everything before the trailer and never the trailer itself. Any
            // reordering of the copies above would change the checksum the receiver compares
            // against.
            uint crc = CalculateCrc32(payload.AsSpan(0, crcOffset));
            // The low byte is written first (little-endian). For example, a CRC of 0x11223344 is
            // written as 44 33 22 11.
            payload[crcOffset] = (byte)(crc & 0xFF);
            payload[crcOffset + 1] = (byte)((crc >> 8) & 0xFF);
            payload[crcOffset + 2] = (byte)((crc >> 16) & 0xFF);
            payload[crcOffset + 3] = (byte)((crc >> 24) & 0xFF);
            return payload;
        }

        /// <summary>
        /// Mac客户端单例实例
        /// </summary>
        public static MacDeviceService Instance
        {
            get
            {
                // This fast path skips the lock once the instance exists. The check is repeated
                // inside the lock so two racing first callers build only one instance.
                if (_instance != null)
                    return _instance;

                lock (_instanceLock)
                {
                    _instance ??= new MacDeviceService();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Field initializers run before this static constructor, so all three processors already
        /// exist. The failure handlers are attached before Start so no early failure goes unlogged.
        /// </summary>
        static MacDeviceService()
        {
            _taskProcessor.TaskFailed += (s, e) =>
            {
                NLogHelper.LogError(LogModuleType.DeviceModel, $"TaskProcessor 任务失败 TaskId={e.TaskId}", e.Exception);
            };
            _taskProcessor.Start();
            _taskSerachProcessor.TaskFailed += (s, e) =>
            {
                NLogHelper.LogError(LogModuleType.DeviceModel, $"TaskSerachProcessor 任务失败 TaskId={e.TaskId}", e.Exception);
            };
            _taskSerachProcessor.Start();
            _taskSetNetworkProcessor.TaskFailed += (s, e) =>
            {
                NLogHelper.LogError(LogModuleType.DeviceModel, $"TaskSetNetworkProcessor 任务失败 TaskId={e.TaskId}", e.Exception);
            };
            _taskSetNetworkProcessor.Start();
        }

        /// <summary>
        /// 设备状态变化时若设为离线，清除 _firstArpPacketDiscarded 中该设备 SN，使重新上线后再次请求 DeviceInfo 时可丢弃首包、由心跳接管
        /// </summary>
        private void OnDeviceStatusChangedClearFirstArpPacketDiscarded(object sender, global::Base.MessageCenter.MessageEventArgs e)
        {
            var device = e.Data as brireria.Core.Device.Model.Device.DeviceModel;
            if (device == null || string.IsNullOrWhiteSpace(device.Sn))
                return;
            if (device.Status != brireria.Core.Device.Model.Device.DeviceStatus.Offline)
                return;
            // Acts only on the transition into Offline. A repeated Offline notification, where the
            // old state was already Offline, changes nothing.
            if (e.OldData is brireria.Core.Device.Model.Device.DeviceModel old && old.Status == brireria.Core.Device.Model.Device.DeviceStatus.Offline)
                return;
            // Removing the SN lets the first ARP packet be discarded again after the device comes
            // back online.
            if (_firstArpPacketDiscarded.TryRemove(device.Sn, out _))
            {
                NLogHelper.LogInfo(LogModuleType.DeviceModel, $"设备 {device.Sn} 离线，已清除首包丢弃状态（_firstArpPacketDiscarded），重新上线将再次丢弃首包");
            }

            if (_deviceSearchCoalesceBySn.TryRemove(device.Sn, out _))
            {
                NLogHelper.LogInfo(LogModuleType.DeviceModel, $"设备 {device.Sn} 离线，已清除 DeviceSearch 入队合并状态");
            }
        }

        /// <summary>
        ///  macip 对应网络卡对象 
        /// </summary>
        ConcurrentDictionary<ILiveDevice, IPAddress> deviceToIps = new ConcurrentDictionary<ILiveDevice, IPAddress>();
        /// <summary>
        /// 本机网络卡配置缓存（按MAC）
        /// </summary>
        Dictionary<string, NetworkInterfaceAddressInfo> _networkInterfaceConfigByMac = new Dictionary<string, NetworkInterfaceAddressInfo>(StringComparer.OrdinalIgnoreCase);

        // ==================== 搜索数据 ====================
        /// <summary>
        /// 设备管理字典 Key:唯一标识（设备MAC或SN） Value: 设备对象
        /// </summary>
        private ConcurrentDictionary<string, TreeDeviceItemModel> _treeDeviceDic = new ConcurrentDictionary<string, TreeDeviceItemModel>();

        /// <summary>
        /// SN与 device Mac 显示之间的映射 Key:SN  Value:device Mac显示
        /// </summary>
        private ConcurrentDictionary<string, string> _snToMacMapping = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// 设备Mac字符串 与 IP 之间的 Key:device Mac显示  Value:IP
        /// </summary>
        private ConcurrentDictionary<string, string> _macToIpMapping = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// IP 地址占用情况（终态字典）。
        /// 历史命名 _macToIpInfos；语义为终态冲突判断依据。
        /// 写入方：HandlePendingIpAllocationCommit（控制器 ACK 落盘时博弈胜出）、
        ///         RegisterSearchMacToIp（配置下发成功后登记）、
        ///         HandleConflict 系列（UDP 上下文确认冲突）。
        /// 热点字段外置：高频临时 IP 占用与冷却请使用 _hotOccupiedIpCacheExpiry（TTL 内）。
        /// </summary>
        private ConcurrentDictionary<string, IpOccupationInfo> _ipOccupationInfos = new ConcurrentDictionary<string, IpOccupationInfo>();

        /// <summary>
        /// 待确认 IP 分配（瞬态字典）。
        /// 历史命名 _pendingIpAllocationInfos。
        /// 写入方：AllocateIpInNetwork（二次 UDP 发送前）；
        /// 提交路径：HandlePendingIpAllocationCommit 使用 OFFSET(-4) 判定仲裁。
        /// </summary>
        private ConcurrentDictionary<string, PendingIpAllocationInfo> _snToPendingIpAllocationInfos = new ConcurrentDictionary<string, PendingIpAllocationInfo>();

        /// <summary>
        /// SN与 ILiveDevice（网卡）的对应关系
        /// </summary>
        private ConcurrentDictionary<string, ILiveDevice> _snToLiveDeviceMapping = new ConcurrentDictionary<string, ILiveDevice>();

        /// <summary>
        /// 设备信息请求状态字典（终态字典）。
        /// 历史命名 _snToDeviceInfoRequestStatus；SN 生命周期内的请求状态机主存储。
        /// 写入方：搜索线程（SendDeviceInfoRequest）、ARP 主线程（包到达时轻量将详细信息视为待合并）、
        ///         commit 线程（成功/失败时移除）、超时巡检（TryHandleDeviceInfoRequestTimeout / 清空）。
        /// </summary>
        private ConcurrentDictionary<string, DeviceInfoRequestState> _deviceInfoRequestStates = new ConcurrentDictionary<string, DeviceInfoRequestState>();

        /// <summary>
        /// SN与 密钥的对应关系
        /// </summary>
        private ConcurrentDictionary<string, byte[]> _snToKeyMapping = new ConcurrentDictionary<string, byte[]>();

        /// <summary>
        /// 设备 Sn 与设备网络信息的对应关系
        /// </summary>
        private ConcurrentDictionary<string, DeviceNetworksInfo> _snToNetworkInfoMapping = new ConcurrentDictionary<string, DeviceNetworksInfo>();

        /// <summary>
        /// ARP 观测发送方 IP 集合（终态观测字典）。
        /// 历史命名 _arpSenderIpInfos；只在 TryDoDeviceSearch 内按阈值单次写入。
        /// 语义：观测存在性，与 _firstArpPacketDiscarded / SN 占用表均不是同一概念。
        /// </summary>
        private ConcurrentDictionary<string, bool> _observedArpSenderIps = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// 首包是否已被丢弃（SetNetwork 后行为变化标志）
        /// Key:设备SN Value:true=已丢弃过首包（SetNetwork 后）
        /// </summary>
        private ConcurrentDictionary<string, bool> _firstArpPacketDiscarded = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// 搜索入队合并状态（Key=SN），与离线/移除主流程解耦。
        /// </summary>
        private ConcurrentDictionary<string, DeviceSearchCoalesceState> _deviceSearchCoalesceBySn = new ConcurrentDictionary<string, DeviceSearchCoalesceState>();

        /// <summary>
        /// IP分配流程时序状态（按SN）
        /// </summary>
        private ConcurrentDictionary<string, IpAllocationTimingState> _ipAllocationTimingBySn = new ConcurrentDictionary<string, IpAllocationTimingState>();

        /// <summary>
        /// 每个网卡一把 IP 分配池分片锁（NetworkIpAllocation 内使用）
        /// </summary>
        private ConcurrentDictionary<string, SemaphoreSlim[]> _networkIpAllocationStripeLocks = new ConcurrentDictionary<string, SemaphoreSlim[]>();

        /// <summary>
        /// 每个网卡的分片游标
        /// </summary>
        private ConcurrentDictionary<string, int[]> _networkIpAllocationStripeCursors = new ConcurrentDictionary<string, int[]>();

        /// <summary>
        /// IP 占用写入互斥（热点临时表 + _ipOccupationInfos 配对），按 IP 分桶缓解锁竞争
        /// </summary>
        private static readonly object[] IpOccupationMutationLocks = CreateOccupationLockBuckets(256);

        /// <summary>
        /// 热点占用字段外置（reqId2 临时表语义）：TTL 过期即可以用
        /// key: sn:mac:normalizedIp
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _hotOccupiedIpCacheExpiry = new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// 订阅 SubnetHelper 变化
        /// </summary>
        private readonly SubnetHelper _subnetHelper = new SubnetHelper();

        private MacDeviceService()
        {
            MessageCenter.Instance.Subscribe("DeviceStatusChanged", OnDeviceStatusChangedClearFirstArpPacketDiscarded, false);
        }
        #endregion

        #region 搜索
        public void SearchDevices(brireria.Core.Device.DeviceModelChangeCallback deviceModelChangeCallback, ConcurrentDictionary<string, TreeDeviceItemModel> treeDeviceDic)
        {
            // The caller's dictionary is adopted by reference, not copied, so devices added here
            // become visible to the caller.
            _treeDeviceDic = treeDeviceDic;
            _deviceModelChangeCallback = deviceModelChangeCallback;

            // 停止之前的搜索（如果正在进行）
            StopSearchDevices();

            // 启动ARP搜索
            StartArpSearch();

            // 订阅网络接口与网段变化事件
            _subnetHelper.OnNetworkInterfaceChanged -= OnNetworkInterfaceChanged;
            // Unsubscribing first keeps handlers from stacking when SearchDevices is called more
            // than once. Each handler stays attached at most once.
            _subnetHelper.OnNetworkInterfaceChanged += OnNetworkInterfaceChanged;
            _subnetHelper.OnSubnetChanged -= OnLocalSubnetChanged;
            _subnetHelper.OnSubnetChanged += OnLocalSubnetChanged;

            // 启动网段变化监控
            _subnetHelper.StartMonitoring();
        }
        #endregion


        /// <summary>
        /// 开始ARP搜索
        /// </summary>
        private void StartArpSearch()
        {
            //设备发现  ArpRequest广播
            var networkCards = GetNetworkCardList();
            // The config cache must be filled before the cards are opened, because packet handling
            // can start as soon as StartCapture runs.
            RefreshNetworkInterfaceConfigCache();
            foreach (var networkCard in networkCards)
            {
                //每一个卡获取ip
                if (networkCard.MacAddress != null)//获取物理地址才会加入字典  虚拟地址不会获取
                {
                    // Cards without a MAC are still opened and captured but get no IP entry.
                    // Because StopArpSearch closes only cards in deviceToIps, such cards are never
                    // stopped there.
                    deviceToIps[networkCard] = GetDeviceIPAddress(networkCard);
                }
               
                // 打开设备（混杂模式，读取数据包超时 1000 毫秒）
                networkCard.Open(DeviceModes.Promiscuous, 1000);
                // 只捕获 ARP 数据包
                networkCard.Filter = "arp";
                // The handler is attached before StartCapture so no packet arrives without a
                // subscriber.
                networkCard.OnPacketArrival += Device_OnPacketArrival;

                // 开始捕获
                networkCard.StartCapture();
            }

            // The token source is created only after all cards are capturing. A new round of ARP
            // requests follows every ArpWaitTime (5000 ms).
            _searchCancellationTokenSource = new CancellationTokenSource();
            _searchTask = Task.Run(async () =>
            {
                while (!_searchCancellationTokenSource.Token.IsCancellationRequested)
                {
                    try
                    {

                        // 每个网卡发送 ARP 请求
                        foreach (var networkCard in networkCards)
                        {
                            if (_searchCancellationTokenSource.Token.IsCancellationRequested)
                                break;

                            SendDiscoveryArpRequest(networkCard);
                        }
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError(LogModuleType.DeviceModel, "设备搜索过程中发生错误", ex);
                    }

                    // 等待指定时间后继续下一轮搜索
                    try
                    {
                        // Cancelling during the delay ends the loop at once instead of waiting out
                        // the 5 seconds.
                        await Task.Delay(ArpWaitTime, _searchCancellationTokenSource.Token);
                    }
                    catch (TaskCanceledException)
                    {
                        // 如果任务被取消，则退出循环
                        break;
                    }
                }
            }, _searchCancellationTokenSource.Token);
            // The timeout patrol is restarted together with every search start, so the two loops
            // share one lifetime.
            StartTimeoutCheckLoop();
        }

        private void OnLocalSubnetChanged(object sender, EventArgs e)
        {
            try
            {
                NLogHelper.LogInfo(LogModuleType.DeviceModel, "MacDeviceService检测到网段变化，刷新本地网卡配置缓存");
                RefreshNetworkInterfaceConfigCache();
                // The keys are copied with ToList because the loop writes back into the same
                // dictionary.
                foreach (var networkCard in deviceToIps.Keys.ToList())
                {
                    if (networkCard.MacAddress != null)
                    {
                        deviceToIps[networkCard] = GetDeviceIPAddress(networkCard);
                    }
                }
                MessageCenter.Instance.Publish("LocalNetworkConfigChanged", new MessageEventArgs("LocalNetworkConfigChanged", null, null));
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.DeviceModel, "MacDeviceService处理网段变化失败", ex);
            }
        }

        private volatile int _networkRestarting;

        /// <summary>
        /// 网络接口变动时重新启动ARP搜索
        /// </summary>
        private void OnNetworkInterfaceChanged(object sender, EventArgs e)
        {
            // Only one restart runs at a time. A change event that arrives while a restart is in
            // progress is dropped, not queued, because the restart that is running rebuilds the
            // whole card list anyway.
            if (Interlocked.CompareExchange(ref _networkRestarting, 1, 0) != 0)
            {
                return;
            }
            
            try
            {
                NLogHelper.LogInfo(LogModuleType.DeviceModel, "MacDeviceService检测到网络接口变化，重新启动ARP搜索");
                StopArpSearch();
                StartArpSearch();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.DeviceModel, "MacDeviceService重新启动ARP搜索失败", ex);
            }
            finally
            {
                Interlocked.Exchange(ref _networkRestarting, 0);
            }
        }

        /// <summary>
        /// 停止搜索
        /// </summary>
        public void StopSearchDevices()
        {
            StopArpSearch();

            _subnetHelper.OnNetworkInterfaceChanged -= OnNetworkInterfaceChanged;
            _subnetHelper.OnSubnetChanged -= OnLocalSubnetChanged;
            _subnetHelper.StopMonitoring();
        }

        /// <summary>
        /// 停止搜索
        /// </summary>
        private void StopArpSearch()
        {
            // Both loops are cancelled before either is awaited, so the two stops overlap instead
            // of running one after the other.
            _searchCancellationTokenSource?.Cancel();
            _timeoutCheckCancellationTokenSource?.Cancel();

            // 等待搜索任务和巡检任务完成
            try
            {
                // Each wait is capped at 5 s. A loop that does not finish in time is abandoned
                // while its token source is disposed below.
                _searchTask?.Wait(5000);  // 最多等待5秒
                _timeoutCheckTask?.Wait(5000); // 最多等待5秒
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.DeviceModel, "停止搜索设备时发生错误", ex);
            }

            _searchCancellationTokenSource?.Dispose();
            _searchCancellationTokenSource = null;
            _searchTask = null;
            _timeoutCheckCancellationTokenSource?.Dispose();
            _timeoutCheckCancellationTokenSource = null;
            _timeoutCheckTask = null;

            // 关闭所有网络卡的捕获
            foreach (var networkCard in deviceToIps.Keys)
            {
                try
                {
                    if (networkCard.Started)
                    {
                        networkCard.StopCapture();
                        networkCard.Close();
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.DeviceModel, "关闭网络卡时发生错误", ex);
                    // 继续处理其他网络卡
                }
            }

            // A restart begins with empty state: request states, keys, occupation tables, stripe
            // locks and hot-cache entries all go, and devices are learned again.
            // _snToLiveDeviceMapping, _snToMacMapping and _macToIpMapping are not cleared here.
            deviceToIps.Clear();
            _networkInterfaceConfigByMac.Clear();
            _deviceInfoRequestStates.Clear();
            _snToKeyMapping.Clear();
            _snToNetworkInfoMapping.Clear();
            _ipOccupationInfos.Clear();
            NLogHelper.LogInfo(LogModuleType.DeviceModel, "已清空 IP 地址占用信息（_ipOccupationInfos）");
            _observedArpSenderIps.Clear();
            NLogHelper.LogInfo(LogModuleType.DeviceModel, "已清空 ARP 已观测发送方 IP 集合（_observedArpSenderIps）");
            _firstArpPacketDiscarded.Clear();
            NLogHelper.LogInfo(LogModuleType.DeviceModel, "已清空首包丢弃状态（_firstArpPacketDiscarded）");
            _deviceSearchCoalesceBySn.Clear();
            NLogHelper.LogInfo(LogModuleType.DeviceModel, "已清空 DeviceSearch 入队合并状态（_deviceSearchCoalesceBySn）");
            _networkIpAllocationStripeCursors.Clear();
            _networkIpAllocationStripeLocks.Clear();
            NLogHelper.LogInfo(LogModuleType.DeviceModel, "已清空IP分配分片游标与分片锁");
            _hotOccupiedIpCacheExpiry.Clear();
            NLogHelper.LogInfo(LogModuleType.DeviceModel, "已清空热点占用缓存（_hotOccupiedIpCacheExpiry）");
            _ipAllocationTimingBySn.Clear();

        }

        /// <summary>
        /// 启动超时状态巡检线程（每5秒遍历设备请求状态）
        /// </summary>
        private void StartTimeoutCheckLoop()
        {
            // Cancels any patrol that is still running, so only one timeout loop is ever live.
            _timeoutCheckCancellationTokenSource?.Cancel();
            _timeoutCheckCancellationTokenSource?.Dispose();
            _timeoutCheckCancellationTokenSource = new CancellationTokenSource();

            _timeoutCheckTask = Task.Run(async () =>
            {
                while (!_timeoutCheckCancellationTokenSource.Token.IsCancellationRequested)
                {
                    try
                    {
                        // Works from a snapshot of the SNs, so entries added or removed during the
                        // pass do not disturb the enumeration.
                        var snList = _deviceInfoRequestStates.Keys.ToList();
                        foreach (var sn in snList)
                        {
                            if (_timeoutCheckCancellationTokenSource.Token.IsCancellationRequested)
                            {
                                break;
                            }

                            CheckAndUpdateTimeoutState(sn);
                        }
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError(LogModuleType.DeviceModel, "超时巡检线程运行异常", ex);
                    }

                    try
                    {
                        // The patrol period reuses the request timeout (5000 ms), so a stale
                        // request is seen within at most one extra period.
                        await Task.Delay(DeviceInfoRequestTimeout, _timeoutCheckCancellationTokenSource.Token);
                    }
                    catch (TaskCanceledException)
                    {
                        break;
                    }
                }
            }, _timeoutCheckCancellationTokenSource.Token);
        }
        /// <summary>
        /// 深拷贝设备网络信息 - 创建修改副本专用
        /// </summary>
        private DeviceNetworksInfo CloneDeviceNetworksInfo(DeviceNetworksInfo source)
        {
            // A null source gives an empty object with Networks left as it is, never null for the
            // caller.
            if (source == null)
                return new DeviceNetworksInfo();

            var clone = new DeviceNetworksInfo();
            
            // 深拷贝网络接口集合
            if (source.Networks != null)
            {
                clone.Networks = new List<ArpNetwork>();
                foreach (var network in source.Networks)
                {
                    // 为每个网络接口创建副本
                    var networkClone = new ArpNetwork
                    {
                        Index = network.Index,
                        InterfaceType = network.InterfaceType,
                        State = network.State,
                        MAC = network.MAC,
                        Dhcp = network.Dhcp,
                        Ip = network.Ip,
                        SubnetMask = network.SubnetMask,
                        Gateway = network.Gateway,
                        IsNetworkModified = network.IsNetworkModified
                    };
                    clone.Networks.Add(networkClone);
                }
            }

            return clone;
        }

        /// <summary>
        /// 根据设备SN反解对应本地网卡信息
        /// </summary>
        public bool TryGetLocalNetworkConfigBySn(string sn, out IPAddress localIp, out IPAddress subnetMask, out IPAddress gateway)
        {
            localIp = null;
            subnetMask = null;
            gateway = null;

            try
            {
                if (string.IsNullOrWhiteSpace(sn))
                {
                    NLogHelper.LogWarn(LogModuleType.DeviceModel, "TryGetLocalNetworkConfigBySn 失败: SN为空");
                    return false;
                }

                // Requires a card recorded for this SN that has a MAC. Otherwise the result is
                // false with all three outputs null.
                if (!_snToLiveDeviceMapping.TryGetValue(sn, out ILiveDevice networkCard) || networkCard?.MacAddress == null)
                {
                    NLogHelper.LogWarn(LogModuleType.DeviceModel, $"TryGetLocalNetworkConfigBySn 失败: 找不到SN为 {sn} 的 ILiveDevice 或其MAC地址");
                    return false;
                }

                localIp = GetDeviceIPAddress(networkCard.MacAddress);
                subnetMask = GetDeviceSubnetMask(networkCard.MacAddress);
                gateway = GetGatewayIPAddress(networkCard.MacAddress);

                // The result is a failure only when all three values are missing. A partial
                // result, such as an IP with no gateway, still returns true.
                if (localIp == null && subnetMask == null && gateway == null)
                {
                    NLogHelper.LogWarn(LogModuleType.DeviceModel, $"TryGetLocalNetworkConfigBySn 失败: SN={sn} 对应网卡未获取到本地IP、子网掩码和网关");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"TryGetLocalNetworkConfigBySn 异常: SN={sn}", ex);
                return false;
            }
        }
    }
}
