/*
 * Finds devices on the local networks using raw ARP frames and can give them an IPv4 address. Each
 * capture card is opened in promiscuous mode with an "arp" filter, and a search request is
 * broadcast on it every five seconds. Replies carry a 16-byte header, encrypted JSON and a CRC-32
 * trailer after the ARP body. They are parsed and dispatched by command code to search handling,
 * device-info handling or queued network-setting handling. Auto-allocation picks a free host
 * address in the NIC's subnet under per-NIC striped semaphores and per-IP bucket locks, then sends
 * a set-network packet that a five-second patrol resends. SearchDevices must run first, because it
 * supplies the device tree and callback. StopArpSearch cancels the loops and clears most shared
 * tables.
 */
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
using NetworkInterface = System.Net.NetworkInformation.NetworkInterface;
using AddressFamily = System.Net.Sockets.AddressFamily;
using LogModuleType = Brireria.Base.Log.LogModuleType;
namespace Brireria.Bll.Device
{
    /// <summary>
    /// MAC设备服务类
    /// 负责管理基于MAC地址的ARP设备发现和IP地址分配功能
    /// 
    /// 功能列表：
    /// 【获取网卡列表】
    /// - 仅获取有线网卡(Ethernet)和无线网卡(Wireless80211)
    /// 
    /// 【监听ARP请求】
    /// - 只监听ARP请求(ARP Request)，不监听ARP响应(ARP Reply)
    /// - 根据MAC地址判断是否是已知设备
    /// - 新设备: 发送ARP响应(如果已有IP)
    /// - 已知设备: 发送信息获取请求(CMD 9)
    /// 
    /// 【自动分配IP地址】
    /// - 如果ARP包中的IP地址为0.0.0.0，自动分配IP
    /// - 根据ARP包对应的本地网卡IP和子网掩码计算起始IP和可用IP数量
    /// - 发送ARP响应，ARP响应与ARP包的IP为自动分配分配后的IP地址
    /// 
    /// 【发送ARP响应】
    /// - 收到ARP请求Request，协议包中的IP=0表示自动分配IP地址，发送ARP 响应Reply
    /// - 收到ARP请求Request，协议包中的IP≠0表示设备自带IP地址，不需要发送ARP 响应Reply
    /// 
    /// 【发送信息获取请求】
    /// - 收到ARP请求Request，协议包中的网络信息类型为信息获取(0x60)，发送信息获取请求(CMD 9)
    /// 
    /// 【处理信息获取响应】
    /// - CMD 9 信息获取Response，返回网络及无线信息
    /// - 如果未设置IP密码: 进行下一步，发送CMD 10 设置静态IP请求
    /// - 如果已设置IP密码: 需要UI界面输入指定SN的IP密码
    /// 
    /// 【设置静态IP】
    /// - 发送CMD 10 设置静态IP请求
    /// - 接收CMD 10 设置静态IP应答
    /// - 返回设置IP的结果
    /// </summary>
    /// <summary>
    /// 设备 MAC 服务：负责回复设备变更状态、设备连接或状态，以及相关设备请求或动态分配
    /// </summary>
    /// <summary>
    /// Mac设备服务 - 实现新的发现功能
    /// 发现规则：
    /// 1. 收到搜索响应后，根据SN查找设备
    /// 2. 如果不存在，添加设备并发送设备信息请求
    /// 3. 如果存在，检查是否已发送过设备信息请求
    /// </summary>
    public partial class MacDeviceService
    {
        /// <summary>
        /// Runs the AllocateIpInNetwork jobs queued by HandleDeviceInfoResponse. Its worker count
        /// is taken from AutoIpAllocationRetryCooldownSeconds, so it is 30.
        /// </summary>
        private static readonly TaskProcessor _taskProcessor = new TaskProcessor(
           new TaskProcessorOptions { WorkerCount = AutoIpAllocationRetryCooldownSeconds },
           "MacDeviceService");
        /// <summary>
        /// Runs the SetNetworkInfoResponse jobs queued from the capture callback, so the capture
        /// thread does not wait for that work.
        /// </summary>
        private static readonly TaskProcessor _taskSetNetworkProcessor = new TaskProcessor(
            new TaskProcessorOptions { WorkerCount = 10 },
            "MacDeviceService_Network");
        /// <summary>
        /// Shared counter for CreatePerfTraceId. It is only changed through Interlocked.Increment.
        /// </summary>
        private static long _perfTraceSequence;

        /// <summary>
        /// Runs ProcessDeviceSearchResponseCore for each search reply that TryDoDeviceSearch
        /// queues.
        /// </summary>
        private static readonly TaskProcessor _taskSerachProcessor = new TaskProcessor(
           new TaskProcessorOptions { WorkerCount = 10 },
           "MacDeviceService_Serach");
        /// <summary>
        /// In AllocateIpInNetwork this also sets how long a hot-cache entry blocks other SNs: the
        /// entry expires 30 seconds after the IP is picked.
        /// </summary>
        private const int AutoIpAllocationRetryCooldownSeconds = 30;
        /// <summary>
        /// Pause in milliseconds between two broadcast rounds of the search loop.
        /// </summary>
        private const int ArpWaitTime = 5000;
        /// <summary>
        /// Used both as the age a request must reach before the patrol acts on it and as the
        /// patrol's sleep period. A timed-out request is therefore handled about 5 to 10 seconds
        /// after its SendTime.
        /// </summary>
        private const int DeviceInfoRequestTimeout = 5000;
        /// <summary>
        /// In the timeout log this is the denominator shown next to TimeoutCount.
        /// </summary>
        private const int DeviceInfoRequestRetryLimit = 5;
        /// <summary>
        /// CheckAndUpdateTimeoutState stops resending once NetworkInfoRetryCount exceeds this
        /// value. Counts 1 to 5 trigger resends, and count 6 marks the request Failed.
        /// </summary>
        private const int NetworkInfoRequestRetryLimit = 5;
        private const int HotOccupiedIpCacheTtlMs = 10000; // 热点缓存有效期 10 秒
        /// <summary>
        /// Each NIC gets this many semaphores and cursors. ComputeAllocationStripeIndex maps every
        /// SN and MAC pair to one of them, from 0 to 15.
        /// </summary>
        private const int NetworkIpAllocationStripeCount = 16;
        /// <summary>
        /// Guards the creation of the singleton in Instance.
        /// </summary>
        private static readonly object _instanceLock = new object();
        private static MacDeviceService _instance;
        /// <summary>
        /// 数据变化通知
        /// </summary>
        private brireria.Core.Device.DeviceModelChangeCallback _deviceModelChangeCallback;

        /// <summary>
        /// Replaced by StartArpSearch on each start, and disposed and set to null by StopArpSearch.
        /// </summary>
        private CancellationTokenSource _searchCancellationTokenSource;
        private Task _searchTask;
        /// <summary>
        /// Created by StartTimeoutCheckLoop. StopArpSearch cancels it together with the search
        /// token.
        /// </summary>
        private CancellationTokenSource _timeoutCheckCancellationTokenSource;
        private Task _timeoutCheckTask;

        // ==================== 设备管理字典 ====================
        #region 数据管理

        private static string CreatePerfTraceId(string stage, string senderMac, string senderIP)
        {
            // Interlocked keeps two traces made in the same millisecond distinct. The id has the
            // form stage-UTC timestamp to the millisecond-sequence-MAC-IP.
            long sequence = System.Threading.Interlocked.Increment(ref _perfTraceSequence);
            return $"{stage}-{DateTime.UtcNow:yyyyMMddHHmmssfff}-{sequence}-{senderMac}-{senderIP}";
        }

        /// <summary>
        /// A new request may be sent only from NotSent or Failed. Any in-flight or finished state
        /// blocks a duplicate send.
        /// </summary>
        private static bool CanSendDeviceInfoRequestAfterStateRecheck(DeviceInfoRequestStatus status)
        {
            return (status == DeviceInfoRequestStatus.NotSent || status == DeviceInfoRequestStatus.Failed);
        }

        /// <summary>
        /// 以太网 FCS 相同算法 CRC-32（多项式 0xEDB88320，反射），用于校验 DeviceInfo 扩展负载尾部 4 字节
        /// </summary>
        private static uint[] BuildCrc32Table()
        {
            // One precomputed entry for each possible byte value, 256 in total.
            uint[] table = new uint[256];
            for (uint i = 0; i < table.Length; i++)
            {
                // Each entry starts from its byte value and is shifted eight times in reflected
                // form. On every shift whose low bit was set, the polynomial is XORed in.
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    if ((c & 1) != 0)
                        c = (c >> 1) ^ 0xEDB88320u;
                    else
                        c = c >> 1;
                }
                table[i] = c;
            }
            return table;
        }

        private static readonly uint[] Crc32Table = BuildCrc32Table();

        private static uint CalculateCrc32(ReadOnlySpan<byte> data)
        {
            // Starting from all ones and inverting at the end gives the standard CRC-32. For the
            // ASCII text "123456789" the result is 0xCBF43926. Empty input returns 0.
            uint crc = 0xFFFFFFFFu;
            for (int i = 0; i < data.Length; i++)
            {
                // Handles one byte per step. The table is indexed by the low byte of the running
                // CRC XOR the input byte, and the CRC is shifted right by eight.
                crc = (crc >> 8) ^ Crc32Table[(int)((crc ^ data[i]) & 0xFF)];
            }
            return crc ^ 0xFFFFFFFFu;
        }

        private static uint CalculateCrc32(byte[] data)
        {
            // A null array converts to an empty span, so a null input yields 0 rather than
            // throwing.
            return CalculateCrc32((ReadOnlySpan<byte>)data);
        }

        private static object[] CreateOccupationLockBuckets(int count)
        {
            // Each bucket needs its own object so that locks on different buckets never block each
            // other.
            object[] buckets = new object[count];
            for (int i = 0; i < buckets.Length; i++)
            {
                buckets[i] = new object();
            }
            return buckets;
        }

        private static object GetIpOccupationMutationLock(string ip)
        {
            // The hash ignores case. Clearing the sign bit keeps the modulo result in 0..255.
            // String hashes are randomized per process, so the bucket chosen for an IP is stable
            // within one run only. The ip argument must not be null.
            int hash = StringComparer.OrdinalIgnoreCase.GetHashCode(ip);
            int index = (hash & int.MaxValue) % IpOccupationMutationLocks.Length;
            return IpOccupationMutationLocks[index];
        }

        private static int ComputeAllocationStripeIndex(string sn, string deviceMac)
        {
            // Null parts become empty, and the "|" separator keeps pairs such as "ab"+"c" and
            // "a"+"bc" apart. Using CRC-32 instead of the string hash makes the stripe the same in
            // every run.
            string combined = (sn ?? string.Empty) + "|" + (deviceMac ?? string.Empty);
            uint crc = CalculateCrc32(Encoding.UTF8.GetBytes(combined));
            return (int)(crc % NetworkIpAllocationStripeCount);
        }

        private System.Threading.SemaphoreSlim[] GetOrCreateStripeLocks(string normalizedNicMac)
        {
            // Under a race GetOrAdd may run the factory more than once, but only one array is
            // stored and every caller receives that array. Each semaphore has a count of 1, so it
            // works as a mutex that can be held across an await.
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
            // Cursors start at zero. Each cursor is only read or written while the matching stripe
            // semaphore is held in AllocateIpInNetwork.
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
            // Layout is ARP body, then extended data, then 4 CRC bytes. A search request has 28 +
            // 16 bytes, so the payload is 48 bytes with the CRC at offset 44.
            byte[] payload = new byte[arpBytes.Length + extendedData.Length + 4];
            Array.Copy(arpBytes, 0, payload, 0, arpBytes.Length);
            Array.Copy(extendedData, 0, payload, arpBytes.Length, extendedData.Length);
            int crcOffset = payload.Length - 4;
            // The CRC covers everything before the trailer, which matches the range
            // TryParseNovaFrame checks on incoming frames.
            uint crc = CalculateCrc32(payload.AsSpan(0, crcOffset));
            // Low byte first: a CRC of 0x11223344 is written as 44 33 22 11.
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
                // The fast path reads without a lock once the instance exists. Only the first
                // callers race into the lock.
                if (_instance != null)
                    return _instance;

                lock (_instanceLock)
                {
                    // The check is repeated inside the lock, so only one instance is ever created
                    // even if several threads passed the first null test.
                    _instance ??= new MacDeviceService();
                }

                return _instance;
            }
        }

        static MacDeviceService()
        {
            // Every processor logs failed jobs and is started once in the static constructor, so
            // its queue is live before any instance method can enqueue work.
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
            // Only acts on a DeviceModel with an SN whose new status is Offline.
            var device = e.Data as brireria.Core.Device.Model.Device.DeviceModel;
            if (device == null || string.IsNullOrWhiteSpace(device.Sn))
                return;
            if (device.Status != brireria.Core.Device.Model.Device.DeviceStatus.Offline)
                return;
            // A notification in which the old state was already Offline is ignored, so the
            // clearing happens once per transition to offline.
            if (e.OldData is brireria.Core.Device.Model.Device.DeviceModel old && old.Status == brireria.Core.Device.Model.Device.DeviceStatus.Offline)
                return;
            // Removing the SN lets the next DeviceInfo request after reconnection discard its
            // first packet again.
            if (_firstArpPacketDiscarded.TryRemove(device.Sn, out _))
            {
                NLogHelper.LogInfo(LogModuleType.DeviceModel, $"设备 {device.Sn} 离线，已清除首包丢弃状态（_firstArpPacketDiscarded），重新上线将再次丢弃首包");
            }

            // Removes the search merge state so the next search reply for this SN is not merged
            // with state from before it went offline.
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
            // Subscribes once per instance. Because the constructor is private and only reached
            // through Instance, this runs once.
            MessageCenter.Instance.Subscribe("DeviceStatusChanged", OnDeviceStatusChangedClearFirstArpPacketDiscarded, false);
        }
        #endregion

        #region 搜索
        public void SearchDevices(brireria.Core.Device.DeviceModelChangeCallback deviceModelChangeCallback, ConcurrentDictionary<string, TreeDeviceItemModel> treeDeviceDic)
        {
            // Stores the caller's dictionary by reference, so later lookups by SN see the caller's
            // changes. Both fields are set before capture starts so the packet handlers use them.
            _treeDeviceDic = treeDeviceDic;
            _deviceModelChangeCallback = deviceModelChangeCallback;

            // 停止之前的搜索（如果正在进行）
            StopSearchDevices();

            // 启动ARP搜索
            StartArpSearch();

            // 订阅网络接口与网段变化事件
            _subnetHelper.OnNetworkInterfaceChanged -= OnNetworkInterfaceChanged;
            // Removing before adding keeps a repeated SearchDevices call from attaching the
            // handler twice.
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
            // The MAC-keyed NIC configuration is read before capture starts, so the first replies
            // can find their NIC's IP and mask.
            RefreshNetworkInterfaceConfigCache();
            foreach (var networkCard in networkCards)
            {
                //每一个卡获取ip
                if (networkCard.MacAddress != null)//获取物理地址才会加入字典  虚拟地址不会获取
                {
                    // deviceToIps is also the list StopArpSearch walks to close cards, so the
                    // cards recorded here are the ones it stops.
                    deviceToIps[networkCard] = GetDeviceIPAddress(networkCard);
                }
               
                // 打开设备（混杂模式，读取数据包超时 1000 毫秒）
                networkCard.Open(DeviceModes.Promiscuous, 1000);
                // 只捕获 ARP 数据包
                networkCard.Filter = "arp";
                // Packets are delivered on the capture library's threads, so
                // Device_OnPacketArrival runs concurrently with the search loop, the patrol and
                // the task processors.
                networkCard.OnPacketArrival += Device_OnPacketArrival;

                // 开始捕获
                networkCard.StartCapture();
            }

            // A new token is created for each start, because StopArpSearch disposes the previous
            // one.
            _searchCancellationTokenSource = new CancellationTokenSource();
            // Each round sends one search request per card and then sleeps ArpWaitTime. An
            // exception in a round is logged and the loop continues.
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
                        // Cancelling during the delay throws TaskCanceledException, which ends the
                        // loop.
                        await Task.Delay(ArpWaitTime, _searchCancellationTokenSource.Token);
                    }
                    catch (TaskCanceledException)
                    {
                        // 如果任务被取消，则退出循环
                        break;
                    }
                }
            }, _searchCancellationTokenSource.Token);
            // The patrol starts after the search loop and shares its lifetime, since StopArpSearch
            // cancels both.
            StartTimeoutCheckLoop();
        }

        private void OnLocalSubnetChanged(object sender, EventArgs e)
        {
            try
            {
                NLogHelper.LogInfo(LogModuleType.DeviceModel, "MacDeviceService检测到网段变化，刷新本地网卡配置缓存");
                RefreshNetworkInterfaceConfigCache();
                // The keys are copied to a list first because the loop writes new IPs back into
                // the same dictionary.
                foreach (var networkCard in deviceToIps.Keys.ToList())
                {
                    if (networkCard.MacAddress != null)
                    {
                        deviceToIps[networkCard] = GetDeviceIPAddress(networkCard);
                    }
                }
                // Tells other subscribers that local addressing changed. The message carries no
                // data.
                MessageCenter.Instance.Publish("LocalNetworkConfigChanged", new MessageEventArgs("LocalNetworkConfigChanged", null, null));
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.DeviceModel, "MacDeviceService处理网段变化失败", ex);
            }
        }

        /// <summary>
        /// 1 while a restart is running, 0 otherwise. It is changed only through Interlocked calls.
        /// </summary>
        private volatile int _networkRestarting;

        /// <summary>
        /// 网络接口变动时重新启动ARP搜索
        /// </summary>
        private void OnNetworkInterfaceChanged(object sender, EventArgs e)
        {
            // Only the first caller switches 0 to 1 and continues. Interface events that arrive
            // during a restart are dropped, not queued.
            if (Interlocked.CompareExchange(ref _networkRestarting, 1, 0) != 0)
            {
                return;
            }
            
            try
            {
                NLogHelper.LogInfo(LogModuleType.DeviceModel, "MacDeviceService检测到网络接口变化，重新启动ARP搜索");
                // StopArpSearch also clears the request states, occupation tables and caches, so
                // discovery after a restart starts from empty tables.
                StopArpSearch();
                StartArpSearch();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.DeviceModel, "MacDeviceService重新启动ARP搜索失败", ex);
            }
            finally
            {
                // Reset in finally so a failed restart does not block all later ones.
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
            // Also unsubscribes, so interface or subnet events can no longer restart capture after
            // an explicit stop.
            _subnetHelper.StopMonitoring();
        }

        /// <summary>
        /// 停止搜索
        /// </summary>
        private void StopArpSearch()
        {
            // Both tokens are cancelled before waiting, so the two loops wind down in parallel.
            _searchCancellationTokenSource?.Cancel();
            _timeoutCheckCancellationTokenSource?.Cancel();

            // 等待搜索任务和巡检任务完成
            try
            {
                // Wait with a timeout returns false on expiry without throwing. A faulted or
                // cancelled task throws AggregateException, which the catch logs.
                _searchTask?.Wait(5000);  // 最多等待5秒
                _timeoutCheckTask?.Wait(5000); // 最多等待5秒
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.DeviceModel, "停止搜索设备时发生错误", ex);
            }

            // The sources are disposed only after the wait, and the fields are set to null so
            // StartArpSearch and this method can run again.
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
                    // Only started cards are stopped and closed. A failure on one card is logged
                    // and the others are still handled.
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

            // Clears the per-run tables. _snToMacMapping, _macToIpMapping, _snToLiveDeviceMapping
            // and _snToPendingIpAllocationInfos are not cleared here and keep their entries across
            // a restart.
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
            // Removing the stripe arrays means the next allocation creates fresh semaphores and
            // cursors starting at 0.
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
            // Cancels and disposes any earlier patrol token before replacing it, so two patrols
            // never share a field.
            _timeoutCheckCancellationTokenSource?.Cancel();
            _timeoutCheckCancellationTokenSource?.Dispose();
            _timeoutCheckCancellationTokenSource = new CancellationTokenSource();

            _timeoutCheckTask = Task.Run(async () =>
            {
                while (!_timeoutCheckCancellationTokenSource.Token.IsCancellationRequested)
                {
                    try
                    {
                        // The patrol walks a copy of the keys. SNs added during a pass are picked
                        // up on the next pass.
                        var snList = _deviceInfoRequestStates.Keys.ToList();
                        foreach (var sn in snList)
                        {
                            if (_timeoutCheckCancellationTokenSource.Token.IsCancellationRequested)
                            {
                                break;
                            }

                            // Each SN is handled under its own state lock inside
                            // CheckAndUpdateTimeoutState.
                            CheckAndUpdateTimeoutState(sn);
                        }
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError(LogModuleType.DeviceModel, "超时巡检线程运行异常", ex);
                    }

                    try
                    {
                        // A cancelled delay ends the loop. Otherwise the patrol runs again after
                        // another timeout period.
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
            // A null source gives an empty DeviceNetworksInfo rather than null, so callers can
            // always use the result.
            if (source == null)
                return new DeviceNetworksInfo();

            var clone = new DeviceNetworksInfo();
            
            // 深拷贝网络接口集合
            if (source.Networks != null)
            {
                // Each ArpNetwork is copied field by field, so edits to the clone's Ip, mask,
                // gateway or Dhcp do not change the instance stored in _snToNetworkInfoMapping.
                // Only the fields listed are copied.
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
            // The outputs are set to null first, so every early return leaves them defined.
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

                // The SN must have been seen in a search reply, which records the capture card for
                // that SN.
                if (!_snToLiveDeviceMapping.TryGetValue(sn, out ILiveDevice networkCard) || networkCard?.MacAddress == null)
                {
                    NLogHelper.LogWarn(LogModuleType.DeviceModel, $"TryGetLocalNetworkConfigBySn 失败: 找不到SN为 {sn} 的 ILiveDevice 或其MAC地址");
                    return false;
                }

                localIp = GetDeviceIPAddress(networkCard.MacAddress);
                subnetMask = GetDeviceSubnetMask(networkCard.MacAddress);
                gateway = GetGatewayIPAddress(networkCard.MacAddress);

                // Returns true if at least one of the three values was found, so callers still
                // need to null-check each output.
                if (localIp == null && subnetMask == null && gateway == null)
                {
                    NLogHelper.LogWarn(LogModuleType.DeviceModel, $"TryGetLocalNetworkConfigBySn 失败: SN={sn} 对应网卡未获取到本地IP、子网掩码和网关");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception is reported as false, with the outputs left as they were when it
                // was thrown.
                NLogHelper.LogError($"TryGetLocalNetworkConfigBySn 异常: SN={sn}", ex);
                return false;
            }
        }



        #region ARP 收发（Nova 扩展帧）

        /// <summary>
        /// Nova 扩展帧标志 "NOVA"
        /// </summary>
        private const uint NovaFrameMagic = 0x4E4F5641;

        /// <summary>
        /// 扩展数据头：标志(4) + 命令码(4) + 错误码(4) + 用户数据长度(4)，均为小端
        /// </summary>
        private const int NovaFrameHeaderLength = 16;

        /// <summary>
        /// 以太网 ARP 数据部长度
        /// </summary>
        private const int ArpBodyLength = 28;

        private const int EthernetHeaderLength = 14;

        private const ushort EtherTypeArp = 0x0806;

        /// <summary>
        /// 扩展数据：头 + AES 加密的 JSON 用户数据（无用户数据时长度为 0）
        /// </summary>
        private static byte[] BuildNovaExtendedData(uint command, int errorCode, object? userData)
        {
            // Without user data the frame has only the 16-byte header, with a length field of 0.
            byte[] encrypted = Array.Empty<byte>();
            if (userData != null)
            {
                // The object is serialized to JSON, encoded as UTF-8 and encrypted. A null result
                // from encryption is sent as an empty body.
                var plain = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(userData));
                encrypted = NovaAesEncryption.Encrypt(plain) ?? Array.Empty<byte>();
            }

            var data = new byte[NovaFrameHeaderLength + encrypted.Length];
            // The header fields sit at offsets 0, 4, 8 and 12, all little-endian. The length field
            // holds the size of the encrypted bytes, not of the JSON.
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32LittleEndian(data.AsSpan(0, 4), NovaFrameMagic);
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32LittleEndian(data.AsSpan(4, 4), command);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(data.AsSpan(8, 4), errorCode);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(data.AsSpan(12, 4), encrypted.Length);
            encrypted.CopyTo(data, NovaFrameHeaderLength);
            return data;
        }

        /// <summary>
        /// 解析以太网负载（ARP 数据部 + 扩展数据 + CRC，其后可能有以太网填充）；
        /// 不是 Nova 扩展帧、CRC 不符或解密失败时返回 false
        /// </summary>
        private static bool TryParseNovaFrame(ReadOnlySpan<byte> ethernetPayload, out NovaFrame? frame)
        {
            frame = null;
            // The minimum is the ARP body plus the header plus the CRC: 28 + 16 + 4 = 48 bytes.
            if (ethernetPayload.Length < ArpBodyLength + NovaFrameHeaderLength + 4)
            {
                return false;
            }

            // The header starts right after the 28-byte ARP body, at offset 28 of the Ethernet
            // payload.
            var header = ethernetPayload.Slice(ArpBodyLength, NovaFrameHeaderLength);
            if (System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(header) != NovaFrameMagic)
            {
                return false;
            }

            uint command = System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(header.Slice(4));
            int errorCode = System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(header.Slice(8));
            int userDataLength = System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(header.Slice(12));
            // A negative length is rejected. Bytes after the CRC, such as Ethernet padding, are
            // allowed, because the check is only that crcOffset + 4 fits. With no user data,
            // crcOffset is 44.
            int crcOffset = ArpBodyLength + NovaFrameHeaderLength + userDataLength;
            if (userDataLength < 0 || crcOffset + 4 > ethernetPayload.Length)
            {
                return false;
            }

            uint expectedCrc = System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(ethernetPayload.Slice(crcOffset, 4));
            // The CRC covers the ARP body, the header and the encrypted data, the same range
            // BuildArpExtendedPayloadWithCrc uses.
            if (CalculateCrc32(ethernetPayload.Slice(0, crcOffset)) != expectedCrc)
            {
                return false;
            }

            byte[] userData = Array.Empty<byte>();
            if (userDataLength > 0)
            {
                // Only the encrypted slice is copied out and decrypted. A null result rejects the
                // whole frame.
                userData = NovaAesEncryption.Decrypt(ethernetPayload.Slice(ArpBodyLength + NovaFrameHeaderLength, userDataLength).ToArray());
                if (userData == null)
                {
                    return false;
                }
            }

            // The frame holds the command, the error code and the decrypted bytes, which callers
            // read through GetUserData.
            frame = new NovaFrame
            {
                Command = command,
                Body = new NovaFrameBody { TlvData = new NovaTlvData { ErrorCode = errorCode, UserData = userData } }
            };
            return true;
        }

        /// <summary>
        /// 发送带 Nova 扩展数据的 ARP 包
        /// </summary>
        private bool SendNovaArpPacket(ILiveDevice liveDevice, ArpOperation operation, IPAddress targetIp,
            PhysicalAddress targetMac, PhysicalAddress ethernetDestination, byte[] extendedData)
        {
            try
            {
                var localMac = liveDevice.MacAddress;
                var localIp = GetDeviceIPAddress(localMac) ?? IPAddress.Any;
                var arpPacket = new ArpPacket(operation, targetMac, targetIp, localMac, localIp);
                // Only the first 28 bytes of the serialized ARP packet are kept, and the extended
                // data and CRC are appended after them.
                var payload = BuildArpExtendedPayloadWithCrc(arpPacket.Bytes.Take(ArpBodyLength).ToArray(), extendedData);
                // The built bytes replace the Ethernet payload, and the EtherType stays ARP so
                // devices and this capture filter treat the frame as ARP.
                var ethernetPacket = new EthernetPacket(localMac, ethernetDestination, EthernetType.Arp)
                {
                    PayloadData = payload
                };
                // Any exception while building or sending is logged and reported as false.
                liveDevice.SendPacket(ethernetPacket.Bytes);
                return true;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Arp, $"发送ARP扩展包失败 target={targetIp}", ex);
                return false;
            }
        }

        private static string FormatMac(PhysicalAddress macAddress)
        {
            // Gives upper-case hex pairs joined by dashes, for example 00-1A-2B-3C-4D-5E. This
            // string is the key in _macToIpMapping and the value in _snToMacMapping, so every
            // lookup must use the same format.
            return string.Join("-", macAddress.GetAddressBytes().Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// 搜索请求（广播）
        /// </summary>
        private void SendDiscoveryArpRequest(ILiveDevice networkCard)
        {
            if (networkCard?.MacAddress == null)
            {
                return;
            }

            var localIp = GetDeviceIPAddress(networkCard.MacAddress);
            // The target IP is the subnet broadcast address of the card's IPv4 address. A fallback
            // broadcast address is used when the card has none.
            var broadcastIp = localIp == null ? GetFallbackBroadcastAddress() : CalculateBroadcastAddress(localIp);
            var broadcastMac = PhysicalAddress.Parse("FFFFFFFFFFFF");
            // Ethernet broadcast destination, with an all-zero ARP target hardware address and no
            // user data.
            SendNovaArpPacket(networkCard, ArpOperation.Request, broadcastIp, PhysicalAddress.Parse("000000000000"), broadcastMac,
                BuildNovaExtendedData(NovaCommandCode.DeviceSearch, 0, null));
        }

        /// <summary>
        /// 设备信息请求（单播），设备回复其网络信息
        /// </summary>
        private void SendGetDeviceInfoArpRequest(ILiveDevice liveDevice, IPAddress targetIp, PhysicalAddress targetMac, string? sn)
        {
            NLogHelper.LogInfo(LogModuleType.Arp, $"发送设备信息请求 sn={sn ?? "-"} ip={targetIp} mac={FormatMac(targetMac)}");
            // Unicast: the device MAC is both the Ethernet destination and the ARP target hardware
            // address.
            SendNovaArpPacket(liveDevice, ArpOperation.Request, targetIp, targetMac, targetMac,
                BuildNovaExtendedData(NovaCommandCode.DeviceInfoGet, 0, null));
        }

        /// <summary>
        /// 网络设置请求（第三包），记录重发所需的上下文
        /// </summary>
        private void SendNetworkInfoArpRequest(ILiveDevice liveDevice, IPAddress destIp, PhysicalAddress destMac, DeviceNetworksInfo networksInfo, string sn)
        {
            // Creates the state if the SN has none. Every send, including resends, resets
            // SendTime, so the patrol's five-second window restarts after each attempt.
            var requestState = _deviceInfoRequestStates.GetOrAdd(sn, _ => new DeviceInfoRequestState());
            requestState.Status = DeviceInfoRequestStatus.SettingNetworkInfo;
            requestState.SendTime = DateTime.Now;
            requestState.LastNetworkSettingAttemptUtc = DateTime.UtcNow;
            // The IP, MAC and payload are kept so TryResendNetworkInfoArpRequest can send the same
            // packet again without rebuilding it.
            requestState.LastNetworkInfoDstIp = destIp;
            requestState.LastNetworkInfoMacAddress = destMac;
            requestState.LastNetworkInfoPayload = networksInfo;

            NLogHelper.LogInfo(LogModuleType.Arp, $"发送网络设置请求 sn={sn} ip={destIp} mac={FormatMac(destMac)}");
            SendNovaArpPacket(liveDevice, ArpOperation.Request, destIp, destMac, destMac,
                BuildNovaExtendedData(NovaCommandCode.SetNetworkInfo, 0, networksInfo));
        }

        /// <summary>
        /// 用上次的负载重发第三包；缺少上下文时返回 false
        /// </summary>
        private bool TryResendNetworkInfoArpRequest(string sn, DeviceInfoRequestState requestState)
        {
            // A resend needs all three saved values and the SN's capture card. If any is missing,
            // the patrol gives up on the request.
            if (requestState.LastNetworkInfoPayload == null ||
                requestState.LastNetworkInfoDstIp == null ||
                requestState.LastNetworkInfoMacAddress == null ||
                !_snToLiveDeviceMapping.TryGetValue(sn, out var liveDevice))
            {
                return false;
            }

            // Reuses the normal send path, which sets the status back to SettingNetworkInfo and
            // updates the timestamps.
            SendNetworkInfoArpRequest(liveDevice, requestState.LastNetworkInfoDstIp, requestState.LastNetworkInfoMacAddress,
                requestState.LastNetworkInfoPayload, sn);
            return true;
        }

        /// <summary>
        /// 抓到 ARP 包：只处理设备回复的 Nova 扩展帧，按命令码分发
        /// </summary>
        private void Device_OnPacketArrival(object sender, PacketCapture e)
        {
            try
            {
                if (sender is not ILiveDevice liveDevice)
                {
                    return;
                }

                var rawCapture = e.GetPacket();
                var data = rawCapture.Data;
                // Needs at least the 14-byte Ethernet header plus the 28-byte ARP body, and
                // EtherType 0x0806 read big-endian at bytes 12 and 13. A frame whose bytes 12 and
                // 13 hold another value, such as an 802.1Q tag, is dropped.
                if (data == null || data.Length < EthernetHeaderLength + ArpBodyLength ||
                    System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(12, 2)) != EtherTypeArp)
                {
                    return;
                }

                // Everything after the 14-byte Ethernet header goes to frame parsing.
                var ethernetPayload = data.AsSpan(EthernetHeaderLength);
                if (!TryParseNovaFrame(ethernetPayload, out var frame) || frame == null)
                {
                    return;
                }

                // The ARP body is parsed only after the extended frame has passed its magic and
                // CRC checks.
                var arpPacket = new ArpPacket(new PacketDotNet.Utils.ByteArraySegment(data, EthernetHeaderLength, ArpBodyLength));
                // Only ARP replies are handled. Frames whose sender MAC equals this card's MAC are
                // skipped, because promiscuous capture also sees packets this code sent.
                if (arpPacket.Operation != ArpOperation.Response ||
                    (liveDevice.MacAddress != null && arpPacket.SenderHardwareAddress.Equals(liveDevice.MacAddress)))
                {
                    return;
                }

                var senderMac = FormatMac(arpPacket.SenderHardwareAddress);
                var senderIP = arpPacket.SenderProtocolAddress.ToString();
                // Commands other than these three are ignored.
                switch (frame.Command)
                {
                    case NovaCommandCode.DeviceSearch:
                        TryDoDeviceSearch(liveDevice, arpPacket, senderMac, senderIP, frame);
                        break;
                    case NovaCommandCode.DeviceInfoGet:
                        HandleDeviceInfoResponse(liveDevice, arpPacket, senderMac, senderIP, frame);
                        break;
                    case NovaCommandCode.SetNetworkInfo:
                        // The state is marked as queued before the job is enqueued. The patrol
                        // acts only on WaitingResponse and SettingNetworkInfo, so it stops
                        // resending while the reply waits in the queue.
                        MarkQueuedForNetworkProcessing(senderMac);
                        _taskSetNetworkProcessor.Enqueue(() => SetNetworkInfoResponse(senderMac, senderIP, frame));
                        break;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Arp, "处理ARP包时发生异常", ex);
            }
        }

        /// <summary>
        /// Finds the SN by scanning the SN-to-MAC map for this MAC string. If two SNs share the
        /// MAC, whichever is enumerated first is used.
        /// </summary>
        private void MarkQueuedForNetworkProcessing(string senderMac)
        {
            var sn = _snToMacMapping.FirstOrDefault(x => x.Value == senderMac).Key;
            if (sn != null && _deviceInfoRequestStates.TryGetValue(sn, out var requestState))
            {
                // Locks the state object, the same lock the patrol takes, so the status does not
                // change in the middle of a patrol check.
                lock (requestState)
                {
                    requestState.Status = DeviceInfoRequestStatus.QueuedForNetworkProcessing;
                }
            }
        }

        /// <summary>
        /// 搜索回包：登记 SN、网卡、MAC 与 IP 的对应关系，交给搜索处理队列
        /// </summary>
        private void TryDoDeviceSearch(ILiveDevice liveDevice, ArpPacket arpPacket, string senderMac, string senderIP, NovaFrame frame)
        {
            // A reply without an SN is dropped without recording anything.
            var rspSearch = frame.Body.TlvData.GetUserData<DeviceSearchResponseData>();
            if (rspSearch == null || string.IsNullOrWhiteSpace(rspSearch.SN))
            {
                return;
            }

            // The mappings are written on the capture thread before queuing, so a device-info
            // reply arriving right after can already find the SN by MAC.
            _snToLiveDeviceMapping[rspSearch.SN] = liveDevice;
            _snToMacMapping[rspSearch.SN] = senderMac;
            if (IsUsableDeviceIp(senderIP))
            {
                _macToIpMapping[senderMac] = senderIP;
                // TryAdd keeps the first record for an IP and ignores repeats.
                _observedArpSenderIps.TryAdd(senderIP, true);
            }

            _taskSerachProcessor.Enqueue(() => ProcessDeviceSearchResponseCore(rspSearch, liveDevice, arpPacket, senderMac, senderIP));
        }

        /// <summary>
        /// 设备信息回包：保存设备网络信息；设备尚无 IP 且未手动修改过网络时自动分配 IP
        /// </summary>
        private void HandleDeviceInfoResponse(ILiveDevice liveDevice, ArpPacket arpPacket, string senderMac, string senderIP, NovaFrame frame)
        {
            // The SN comes from the MAC recorded by an earlier search reply. A device-info reply
            // from an unknown MAC is logged and dropped.
            var sn = _snToMacMapping.FirstOrDefault(x => x.Value == senderMac).Key;
            if (sn == null)
            {
                NLogHelper.LogWarn(LogModuleType.Arp, $"设备信息回包找不到SN mac={senderMac}");
                return;
            }

            var requestState = _deviceInfoRequestStates.GetOrAdd(sn, _ => new DeviceInfoRequestState());
            // A non-zero error code is treated like a missing body, and the request is marked
            // Failed so CanSendDeviceInfoRequestAfterStateRecheck allows another attempt.
            var networksInfo = frame.Body.TlvData.ErrorCode == 0 ? frame.Body.TlvData.GetUserData<DeviceNetworksInfo>() : null;
            if (networksInfo?.Networks == null || networksInfo.Networks.Count == 0)
            {
                lock (requestState)
                {
                    requestState.Status = DeviceInfoRequestStatus.Failed;
                }
                NLogHelper.LogWarn(LogModuleType.Arp, $"设备 {sn} 设备信息回包无效 errorCode={frame.Body.TlvData.ErrorCode}");
                return;
            }

            // The device's own report is stored unchanged. Allocation works on a clone of it.
            _snToNetworkInfoMapping[sn] = networksInfo;
            // Only the first network entry decides whether an address is allocated.
            var network = networksInfo.Networks[0];
            // Allocation runs only when the first network has no usable IP and was not changed by
            // hand. A hand-changed network without an IP is marked Success and gets no address.
            if (!IsUsableDeviceIp(network.Ip) && !network.IsNetworkModified)
            {
                lock (requestState)
                {
                    // Checked under the lock so a repeated reply cannot queue a second allocation
                    // for the same SN while one is queued or being sent.
                    if (IsNetworkSettingInFlight(requestState.Status))
                    {
                        return;
                    }
                    requestState.Status = DeviceInfoRequestStatus.QueuedForNetworkProcessing;
                }
                _taskProcessor.Enqueue(() => AllocateIpInNetwork(sn, liveDevice, arpPacket, networksInfo));
                return;
            }

            // A device that already has a usable IP ends at Success, and that IP is recorded as
            // occupied by this SN.
            lock (requestState)
            {
                requestState.Status = DeviceInfoRequestStatus.Success;
            }
            if (IsUsableDeviceIp(network.Ip))
            {
                RegisterSearchMacToIp(sn, senderMac, network.Ip);
            }
        }

        /// <summary>
        /// 登记设备 IP，并把新 IP 写回设备
        /// </summary>
        private void RegisterSearchMacToIp(string sn, string deviceMac, string ip)
        {
            _macToIpMapping[deviceMac] = ip;
            // Written under the IP's bucket lock, the same lock allocation uses for its
            // check-and-claim. The owner is overwritten without checking the previous one.
            lock (GetIpOccupationMutationLock(ip))
            {
                _ipOccupationInfos[ip] = new IpOccupationInfo { Status = 1, OwnerSn = sn };
            }

            // The tree entry is updated and the callback raised only when the stored IP actually
            // differs.
            if (_treeDeviceDic.TryGetValue(sn, out var treeDevice) && treeDevice.DeviceModel.IpAddress != ip)
            {
                treeDevice.DeviceModel.IpAddress = ip;
                _deviceModelChangeCallback?.Invoke(treeDevice.DeviceModel);
            }
        }

        /// <summary>
        /// 在设备所在网卡的网段内挑一个未被占用且 ping 不通的 IP，占用后下发第三包
        /// </summary>
        private async Task AllocateIpInNetwork(string sn, ILiveDevice liveDevice, ArpPacket arpPacket, DeviceNetworksInfo networksInfo)
        {
            var startUtc = DateTime.UtcNow;
            var requestState = _deviceInfoRequestStates.GetOrAdd(sn, _ => new DeviceInfoRequestState());
            // The NIC's IP, mask and gateway are read from the MAC-keyed cache. A missing gateway
            // is allowed, but a missing IP or invalid mask ends the attempt as Failed.
            var localIp = GetDeviceIPAddress(liveDevice.MacAddress);
            var subnetMask = GetDeviceSubnetMask(liveDevice.MacAddress);
            var gateway = GetGatewayIPAddress(liveDevice.MacAddress);
            if (localIp == null || subnetMask == null || !IsValidSubnetMask(subnetMask))
            {
                requestState.Status = DeviceInfoRequestStatus.Failed;
                NLogHelper.LogWarn(LogModuleType.Arp, $"设备 {sn} 自动分配IP失败：网卡没有IPv4地址或子网掩码");
                return;
            }

            var nicMac = FormatMac(liveDevice.MacAddress);
            var deviceMac = FormatMac(arpPacket.SenderHardwareAddress);
            // The same SN and device MAC always map to the same stripe. Devices in different
            // stripes allocate at the same time, while devices in the same stripe take turns.
            int stripe = ComputeAllocationStripeIndex(sn, deviceMac);
            var stripeLock = GetOrCreateStripeLocks(nicMac)[stripe];
            string allocatedIp = null;
            // WaitAsync frees the worker thread while another device in the same stripe holds the
            // lock, including across its pings.
            await stripeLock.WaitAsync().ConfigureAwait(false);
            try
            {
                var candidates = CalculateAllAvailableIPsInSubnet(localIp, subnetMask)
                    .Where(ip => !ip.Equals(localIp) && (gateway == null || !ip.Equals(gateway)))
                    .ToList();
                if (candidates.Count > 0)
                {
                    var cursors = GetOrCreateStripeCursors(nicMac);
                    // Each stripe starts in its own slice of the range, so concurrent devices do
                    // not all probe the same first addresses.
                    int start = (candidates.Count * stripe / NetworkIpAllocationStripeCount + cursors[stripe]) % candidates.Count;
                    // With 252 candidates, stripe 3 and cursor 0, the start index is 252*3/16 =
                    // 47, which is 192.168.1.50. The loop tries each candidate at most once,
                    // wrapping around.
                    for (int i = 0; i < candidates.Count && allocatedIp == null; i++)
                    {
                        var candidate = candidates[(start + i) % candidates.Count].ToString();
                        // A cheap table check runs before the 300 ms ping, so addresses known to
                        // be taken cost no network traffic.
                        if (IsIpTakenByOther(sn, candidate))
                        {
                            continue;
                        }

                        // An answered ping means some host already uses the address, even if no
                        // table knows about it.
                        if (await PingIPAddress(candidate, 300).ConfigureAwait(false))
                        {
                            continue;
                        }

                        // The tables are checked again under the IP's bucket lock, because another
                        // stripe may have claimed the address during the ping. The claim is then
                        // written under the same lock.
                        lock (GetIpOccupationMutationLock(candidate))
                        {
                            if (IsIpTakenByOther(sn, candidate))
                            {
                                continue;
                            }
                            _ipOccupationInfos[candidate] = new IpOccupationInfo { Status = 1, OwnerSn = sn };
                            // The hot key has the form SN:device MAC:IP and blocks other SNs from
                            // this IP for 30 seconds.
                            _hotOccupiedIpCacheExpiry[$"{sn}:{deviceMac}:{candidate}"] = DateTime.UtcNow.AddSeconds(AutoIpAllocationRetryCooldownSeconds);
                        }
                        allocatedIp = candidate;
                        // The cursor moves past the chosen offset. After picking .50 at i = 0 the
                        // cursor becomes 1, so this stripe's next search starts at .51.
                        cursors[stripe] = (cursors[stripe] + i + 1) % candidates.Count;
                    }
                }
            }
            finally
            {
                // Released in finally before the packet is sent, so the stripe is held only while
                // an address is chosen.
                stripeLock.Release();
            }

            // If every candidate is taken, answers ping or the subnet is empty, the request ends
            // as Failed.
            if (allocatedIp == null)
            {
                requestState.Status = DeviceInfoRequestStatus.Failed;
                NLogHelper.LogWarn(LogModuleType.Arp, $"设备 {sn} 自动分配IP失败：网段内没有可用IP");
                return;
            }

            // IpPickMs covers only the wait for the stripe and the search for an address.
            // CompleteIpAllocationTiming later adds the total time.
            _ipAllocationTimingBySn[sn] = new IpAllocationTimingState
            {
                TraceId = CreatePerfTraceId("IpAllocation", deviceMac, allocatedIp),
                StartUtc = startUtc,
                IpPickMs = (DateTime.UtcNow - startUtc).TotalMilliseconds
            };
            var pending = _snToPendingIpAllocationInfos.GetOrAdd(sn, _ => new PendingIpAllocationInfo());
            pending.AllocatedIp = allocatedIp;
            // The old IP is set to empty so a later successful completion has no previous address
            // to release.
            pending.OldAllocatedIp = string.Empty;

            // The clone is edited, so the stored report keeps the device's original values.
            var payload = CloneDeviceNetworksInfo(networksInfo);
            var network = payload.Networks[0];
            network.Ip = allocatedIp;
            network.SubnetMask = subnetMask.ToString();
            network.Gateway = gateway?.ToString() ?? "0.0.0.0";
            network.Dhcp = 0;
            NLogHelper.LogInfo(LogModuleType.Arp, $"设备 {sn} 自动分配IP {allocatedIp}");
            // The packet goes to the IP and MAC the device used as ARP sender in its info reply.
            SendNetworkInfoArpRequest(liveDevice, arpPacket.SenderProtocolAddress, arpPacket.SenderHardwareAddress, payload, sn);
        }

        private bool IsIpTakenByOther(string sn, string ip)
        {
            // An occupation record owned by another SN blocks the IP. One owned by this SN does
            // not, so a device can get its own earlier address again.
            if (_ipOccupationInfos.TryGetValue(ip, out var occupation) && occupation.OwnerSn != sn)
            {
                return true;
            }

            var now = DateTime.UtcNow;
            foreach (var hot in _hotOccupiedIpCacheExpiry)
            {
                if (hot.Value > now && hot.Key.EndsWith(":" + ip, StringComparison.Ordinal) &&
                    !hot.Key.StartsWith(sn + ":", StringComparison.Ordinal))
                {
                    return true;
                }
            }

            // The third test: another SN whose device MAC currently maps to this IP in
            // _macToIpMapping.
            return _snToMacMapping.Any(pair => pair.Key != sn &&
                                               _macToIpMapping.TryGetValue(pair.Value, out var otherIp) &&
                                               otherIp == ip);
        }

        #endregion

        #region 请求状态辅助

        /// <summary>
        /// Both statuses mean a network-setting packet is queued or awaiting its reply, so no new
        /// allocation may start.
        /// </summary>
        private static bool IsNetworkSettingInFlight(DeviceInfoRequestStatus status)
        {
            return status == DeviceInfoRequestStatus.SettingNetworkInfo ||
                   status == DeviceInfoRequestStatus.QueuedForNetworkProcessing;
        }

        private static void ClearNetworkInfoRetryContext(DeviceInfoRequestState requestState)
        {
            // Resets the resend counter and drops the saved packet, so a later resend attempt
            // fails its context check.
            requestState.NetworkInfoRetryCount = 0;
            requestState.LastNetworkInfoDstIp = null;
            requestState.LastNetworkInfoMacAddress = null;
            requestState.LastNetworkInfoPayload = null;
        }

        private bool TryGetPendingAllocatedIp(string sn, out string allocatedIp)
        {
            allocatedIp = null;
            // A pending entry with a blank IP counts as having none.
            if (_snToPendingIpAllocationInfos.TryGetValue(sn, out var pending) && !string.IsNullOrWhiteSpace(pending.AllocatedIp))
            {
                allocatedIp = pending.AllocatedIp;
                return true;
            }

            return false;
        }

        private void ClearPendingIpAllocation(string sn)
        {
            _snToPendingIpAllocationInfos.TryRemove(sn, out _);
        }

        /// <summary>
        /// 结束一次 IP 分配的计时并记录结果；成功时登记新 IP 并释放旧 IP
        /// </summary>
        private void CompleteIpAllocationTiming(string sn, string allocatedIp, bool success, string? failReason)
        {
            // The timing entry is removed even when it is absent. In that case the elapsed time is
            // logged as 0.
            _ipAllocationTimingBySn.TryRemove(sn, out var timing);
            var elapsedMs = timing == null ? 0 : (DateTime.UtcNow - timing.StartUtc).TotalMilliseconds;
            NLogHelper.LogInfo(LogModuleType.Arp,
                $"[Perf][IpAllocation] sn={sn} ip={allocatedIp} success={success} traceId={timing?.TraceId ?? "-"} pickMs={timing?.IpPickMs ?? 0:F0} totalMs={elapsedMs:F0} reason={failReason ?? "-"}");

            // A failure only logs, and any occupation written during allocation stays in place.
            if (!success)
            {
                return;
            }

            // The previous address is released only if it differs from the new one and this SN
            // still owns it. Another SN's claim on it is kept.
            if (_snToPendingIpAllocationInfos.TryGetValue(sn, out var pending) &&
                !string.IsNullOrWhiteSpace(pending.OldAllocatedIp) &&
                pending.OldAllocatedIp != allocatedIp)
            {
                lock (GetIpOccupationMutationLock(pending.OldAllocatedIp))
                {
                    if (_ipOccupationInfos.TryGetValue(pending.OldAllocatedIp, out var old) && old.OwnerSn == sn)
                    {
                        _ipOccupationInfos.TryRemove(pending.OldAllocatedIp, out _);
                    }
                }
            }

            // The new IP is registered through the SN's device MAC, which also updates the tree
            // entry if the IP changed.
            if (_snToMacMapping.TryGetValue(sn, out var deviceMac))
            {
                RegisterSearchMacToIp(sn, deviceMac, allocatedIp);
            }
        }

        /// <summary>
        /// 超时巡检：等待设备信息回包或第三包回包超时后计数；第三包在上限内重发
        /// </summary>
        private void CheckAndUpdateTimeoutState(string sn)
        {
            if (!_deviceInfoRequestStates.TryGetValue(sn, out var requestState))
            {
                return;
            }

            // An IP-switching deadline that has passed is cleared outside the state lock, before
            // the timeout checks.
            if (requestState.IpSwitchingUntilUtc != DateTime.MinValue && requestState.IpSwitchingUntilUtc <= DateTime.UtcNow)
            {
                ClearDeviceIpSwitching(sn, "timeout");
            }

            lock (requestState)
            {
                // Local time is used to match SendTime, which SendNetworkInfoArpRequest also sets
                // from DateTime.Now.
                var elapsed = (DateTime.Now - requestState.SendTime).TotalMilliseconds;
                if (elapsed < DeviceInfoRequestTimeout)
                {
                    return;
                }

                // A device-info request without a reply becomes Failed, which
                // CanSendDeviceInfoRequestAfterStateRecheck treats as sendable again. TimeoutCount
                // keeps rising across attempts.
                if (requestState.Status == DeviceInfoRequestStatus.WaitingResponse)
                {
                    requestState.TimeoutCount++;
                    requestState.Status = DeviceInfoRequestStatus.Failed;
                    NLogHelper.LogInfo(LogModuleType.Arp, $"设备 {sn} 设备信息请求超时（{requestState.TimeoutCount}/{DeviceInfoRequestRetryLimit}）");
                }
                else if (requestState.Status == DeviceInfoRequestStatus.SettingNetworkInfo)
                {
                    // The counter is raised before the check, and the resend is tried only while
                    // the count is at most 5. A resend updates SendTime, so the next retry comes
                    // about one timeout later.
                    requestState.NetworkInfoRetryCount++;
                    if (requestState.NetworkInfoRetryCount > NetworkInfoRequestRetryLimit || !TryResendNetworkInfoArpRequest(sn, requestState))
                    {
                        requestState.Status = DeviceInfoRequestStatus.Failed;
                        // After the final failure the saved packet is discarded, so nothing can
                        // resend it.
                        ClearNetworkInfoRetryContext(requestState);
                        NLogHelper.LogWarn(LogModuleType.Arp, $"设备 {sn} 网络设置请求超时，停止重发");
                    }
                }
            }
        }

        /// <summary>
        /// 设备处于未设置IP、且其网络信息未被手动修改过时，需要重新走自动分配
        /// </summary>
        private bool ShouldRetryAutoIpAllocationForIpNotSet(string sn)
        {
            // Only a tree device currently in IPNotSet status is considered.
            if (!_treeDeviceDic.TryGetValue(sn, out var treeDevice) || treeDevice.DeviceModel.Status != DeviceStatus.IPNotSet)
            {
                return false;
            }

            // The stored report must exist and its first network must not be marked as changed by
            // hand, the same condition HandleDeviceInfoResponse uses before allocating.
            return _snToNetworkInfoMapping.TryGetValue(sn, out var networksInfo) &&
                   networksInfo.Networks != null &&
                   networksInfo.Networks.Count > 0 &&
                   !networksInfo.Networks[0].IsNetworkModified;
        }

        /// <summary>
        /// 与其他在线设备 IP 冲突时把设备置为 IP 冲突
        /// </summary>
        private void ApplyConflictTargetStatusIfNeeded(string sn, string scene)
        {
            // DeviceManager decides whether a conflict exists. Without one, the status is left
            // alone.
            if (!DeviceManager.Instance.HasIpConflictForDevice(sn))
            {
                return;
            }

            NLogHelper.LogInfo(LogModuleType.Arp, $"设备 {sn} IP冲突，scene={scene}");
            DeviceManager.Instance.UpdateDeviceStatusInfo(sn, new DeviceUpdateModel(DeviceStatus.IPConflict));
        }

        /// <summary>
        /// 按设备 IP 是否在本机网卡网段内更新 IsIpValid
        /// </summary>
        private void ApplyInvalidIpStatusIfNeeded(string sn, string scene)
        {
            if (!_treeDeviceDic.TryGetValue(sn, out var treeDevice) ||
                !_snToLiveDeviceMapping.TryGetValue(sn, out var liveDevice) ||
                liveDevice.MacAddress == null)
            {
                return;
            }

            var deviceModel = treeDevice.DeviceModel;
            // Valid means the IP passes IsUsableDeviceIp and is a host address, not the network or
            // broadcast address, in the subnet of the card the device was seen on.
            var isValid = IsUsableDeviceIp(deviceModel.IpAddress) && IsInCurrentNetworkRange(deviceModel.IpAddress, liveDevice.MacAddress);
            // Raises the callback only when the flag actually changes.
            if (deviceModel.IsIpValid != isValid)
            {
                deviceModel.IsIpValid = isValid;
                NLogHelper.LogInfo(LogModuleType.Arp, $"设备 {sn} IsIpValid={isValid} ip={deviceModel.IpAddress} scene={scene}");
                _deviceModelChangeCallback?.Invoke(deviceModel);
            }
        }

        /// <summary>
        /// 搜索回包中设备自报的 IP 优先，其次为 ARP 发送方 IP；都不可用时返回 null
        /// </summary>
        private static string? ResolveDeviceSearchReportedIp(DeviceSearchResponseData rspSearch, string senderIP)
        {
            if (IsUsableDeviceIp(rspSearch.Ip))
            {
                return rspSearch.Ip!.Trim();
            }

            return IsUsableDeviceIp(senderIP) ? senderIP : null;
        }

        /// <summary>
        /// 已知设备的 IP 变化时更新设备（IP 切换期间的 0.0.0.0 忽略）
        /// </summary>
        private void TryRefreshExistingDeviceIpFromSearch(TreeDeviceItemModel existingDevice, string sn, string senderMac, string senderIP, DeviceSearchResponseData rspSearch)
        {
            if (ShouldIgnoreZeroIpDuringIpSwitching(sn, senderIP))
            {
                return;
            }

            var reportedIp = ResolveDeviceSearchReportedIp(rspSearch, senderIP);
            if (string.IsNullOrWhiteSpace(reportedIp))
            {
                return;
            }

            // The MAC-to-IP map is refreshed even when the tree entry is unchanged.
            _macToIpMapping[senderMac] = reportedIp;
            if (existingDevice.DeviceModel.IpAddress != reportedIp)
            {
                NLogHelper.LogInfo(LogModuleType.Arp, $"设备 {sn} IP 变化 {existingDevice.DeviceModel.IpAddress} -> {reportedIp}");
                existingDevice.DeviceModel.IpAddress = reportedIp;
                // A changed IP ends any IP-switching state before the callback reports the new
                // address.
                ClearDeviceIpSwitching(sn, "ipChanged");
                _deviceModelChangeCallback?.Invoke(existingDevice.DeviceModel);
            }
        }

        #endregion

        #region 本机网卡与网段

        private static string NormalizeMac(string mac)
        {
            // 00-1A-2B-3C-4D-5E and 00:1a:2b:3c:4d:5e both become 001A2B3C4D5E, the same form
            // PhysicalAddress.ToString produces, so the cache can be looked up from either. The
            // stripe tables use FormatMac's dashed form instead.
            return (mac ?? string.Empty).Replace("-", "").Replace(":", "").ToUpperInvariant();
        }

        /// <summary>
        /// 重新读取本机各网卡的 IPv4 地址、子网掩码与网关（按 MAC）
        /// </summary>
        private void RefreshNetworkInterfaceConfigCache()
        {
            // Builds a new map and then swaps its contents in under the lock, so a reader never
            // sees a half-filled cache.
            var configs = new Dictionary<string, NetworkInterfaceAddressInfo>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Interfaces that are not up are left out of the cache.
                    if (ni.OperationalStatus != OperationalStatus.Up)
                    {
                        continue;
                    }

                    // An interface without a physical address normalizes to empty and is skipped.
                    var mac = NormalizeMac(ni.GetPhysicalAddress()?.ToString());
                    if (string.IsNullOrEmpty(mac))
                    {
                        continue;
                    }

                    var properties = ni.GetIPProperties();
                    // Only the first IPv4 unicast address is kept, together with its mask.
                    // Interfaces without IPv4 are skipped.
                    var unicast = properties.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (unicast == null)
                    {
                        continue;
                    }

                    // The first IPv4 gateway, or null if there is none.
                    var gateway = properties.GatewayAddresses
                        .Select(g => g.Address)
                        .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                    configs[mac] = new NetworkInterfaceAddressInfo(unicast.Address, unicast.IPv4Mask, gateway);
                }
            }
            catch (Exception ex)
            {
                // On an exception the interfaces read so far are still installed, and the old
                // entries are dropped.
                NLogHelper.LogError("读取本机网卡配置失败", ex);
            }

            lock (_networkInterfaceConfigByMac)
            {
                _networkInterfaceConfigByMac.Clear();
                foreach (var pair in configs)
                {
                    _networkInterfaceConfigByMac[pair.Key] = pair.Value;
                }
            }
        }

        private bool TryGetNetworkInterfaceConfigByMac(PhysicalAddress macAddress, out NetworkInterfaceAddressInfo interfaceInfo)
        {
            interfaceInfo = null;
            if (macAddress == null)
            {
                return false;
            }

            var mac = NormalizeMac(macAddress.ToString());
            lock (_networkInterfaceConfigByMac)
            {
                if (_networkInterfaceConfigByMac.TryGetValue(mac, out interfaceInfo))
                {
                    return true;
                }
            }

            // On a miss the whole cache is rebuilt once and looked up again, so every lookup for
            // an unknown MAC pays for a full enumeration.
            RefreshNetworkInterfaceConfigCache();
            lock (_networkInterfaceConfigByMac)
            {
                return _networkInterfaceConfigByMac.TryGetValue(mac, out interfaceInfo);
            }
        }

        private IPAddress GetDeviceSubnetMask(PhysicalAddress macAddress)
        {
            // Null when the NIC is not in the cache.
            return TryGetNetworkInterfaceConfigByMac(macAddress, out var interfaceInfo) ? interfaceInfo?.SubnetMask : null;
        }

        private static uint ToUInt32(IPAddress ip)
        {
            return System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(ip.GetAddressBytes());
        }

        private static IPAddress FromUInt32(uint value)
        {
            var bytes = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
            return new IPAddress(bytes);
        }

        /// <summary>
        /// 网段内的主机地址（不含网络地址与广播地址），最多 65534 个
        /// </summary>
        private static List<IPAddress> CalculateAllAvailableIPsInSubnet(IPAddress localIpAddress, IPAddress subnetMask)
        {
            var result = new List<IPAddress>();
            if (!IsValidIPv4(localIpAddress) || !IsValidSubnetMask(subnetMask))
            {
                return result;
            }

            uint mask = ToUInt32(subnetMask);
            uint network = ToUInt32(localIpAddress) & mask;
            uint broadcast = network | ~mask;
            // The 65534 cap exactly fits a /16. In larger subnets only the first 65534 hosts are
            // returned.
            for (uint host = network + 1; host < broadcast && result.Count < 65534; host++)
            {
                result.Add(FromUInt32(host));
            }

            return result;
        }

        private static bool IsIpInSubnetAvailableHostRange(IPAddress ip, IPAddress localIpAddress, IPAddress subnetMask)
        {
            if (!IsValidIPv4(ip) || !IsValidIPv4(localIpAddress) || !IsValidSubnetMask(subnetMask))
            {
                return false;
            }

            uint mask = ToUInt32(subnetMask);
            uint network = ToUInt32(localIpAddress) & mask;
            uint broadcast = network | ~mask;
            uint value = ToUInt32(ip);
            // The address must share the network part and must not be the network or broadcast
            // address itself.
            return (value & mask) == network && value != network && value != broadcast;
        }

        private bool IsInCurrentNetworkRange(string ipAddress, PhysicalAddress macAddress)
        {
            // An address that does not parse, or a NIC without a cached IP and mask, counts as out
            // of range.
            if (!IPAddress.TryParse(ipAddress?.Trim(), out var ip) ||
                !TryGetNetworkInterfaceConfigByMac(macAddress, out var interfaceInfo) ||
                interfaceInfo?.IPv4Address == null || interfaceInfo.SubnetMask == null)
            {
                return false;
            }

            return IsIpInSubnetAvailableHostRange(ip, interfaceInfo.IPv4Address, interfaceInfo.SubnetMask);
        }

        private static bool IsWiredNetworkInterface(NetworkInterfaceType? interfaceType)
        {
            // GigabitEthernet also counts as wired.
            return interfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet;
        }

        private static bool IsWirelessNetworkInterface(NetworkInterfaceType? interfaceType)
        {
            return interfaceType == NetworkInterfaceType.Wireless80211;
        }

        public static async Task<bool> PingIPAddress(string ipAddress, int timeoutMilliseconds)
        {
            try
            {
                // The Ping object is disposed when the method returns.
                using var ping = new Ping();
                // The address is reported as answering only on a successful echo reply. Timeouts
                // and other replies count as free.
                var reply = await ping.SendPingAsync(ipAddress, timeoutMilliseconds).ConfigureAwait(false);
                return reply.Status == IPStatus.Success;
            }
            catch (Exception ex) when (ex is PingException or InvalidOperationException or ArgumentException)
            {
                return false;
            }
        }

        #endregion
    }
}
