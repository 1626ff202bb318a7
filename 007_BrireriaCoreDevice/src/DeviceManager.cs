/*
 * Keeps the in-memory registry of display devices, keyed by serial number, and moves each device
 * between the Offline, IPNotSet, IPConflict, OnlineNotLogged and OnlineLogged states. Discovery
 * results enter through DeviceDiscoveryCallback. It merges them into the registry, applies the
 * same-IP conflict rules and queues an HTTP check of the device's IP on a multi-worker processor.
 * A 5-second timer runs DeviceOfflineCheck, which demotes devices whose UDP and ARP activity is
 * more than 15 seconds old. Explicit status changes go through UpdateDeviceStatusInfo, which
 * enforces the conflict guards, saves changed non-status fields in the background, publishes
 * DeviceStatusChanged messages and calls the registered callback; discovery merges set the status
 * directly under the same per-serial lock. StartSearch must run before timers and callbacks work,
 * and ApplyStartupSnapshot or InitDeviceModels clear the registry, so they belong before discovery
 * starts filling it.
 */
using brireria.Core.Device.Discovery;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Base.MessageCenter;
using Brireria.Base.Network;
using Brireria.Base.Network.Http;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Brireria.Base.TrackingPoint.Models.Properties;
using Timer = System.Timers.Timer;
using InternetAddressBean = brireria.Core.Device.Model.Device.DeviceConnectInfo;

namespace brireria.Core.Device
{
    /// <summary>
    /// Process-wide singleton whose fields are shared by the discovery callback, timer threads, IP
    /// validation workers and UI callers; per-device changes are made under GetDeviceModelLock and
    /// restart bookkeeping under _restartLock.
    /// </summary>
    public class DeviceManager
    {
        /// <summary>
        /// Lifetime handed to the ValidationResultCache in the constructor; DeviceDiscoveryCallback
        /// and EnqueueIpValidation consult that cache through TryGetCachedValidation before
        /// starting a new HTTP check, and OnSubnetChanged empties it.
        /// </summary>
        private const int UdpValidationCacheTtlSeconds = 20;
        private static DeviceManager _instance;
        /// <summary>
        /// Performs the HTTP check of a device IP and holds the cached results; used by
        /// DeviceDiscoveryCallback, EnqueueIpValidation, ValidateNewDeviceIpAsync and
        /// OnSubnetChanged.
        /// </summary>
        private readonly IDeviceUdpValidator _deviceUdpValidator;
        // 网段检测器
        private readonly DhcpManager _dhcpManager = new DhcpManager();
        /// <summary>
        /// Raises OnSubnetChanged, which StartSearch subscribes to and the finalizer unsubscribes
        /// from; the type's static helpers decide whether a device IP lies in a local subnet.
        /// </summary>
        private readonly SubnetHelper _subnetHelper = new SubnetHelper();

        /// <summary>
        /// Worker count handed to the TaskProcessor that runs ValidateNewDeviceIpAsync jobs.
        /// </summary>
        private const int IpValidationWorkerCount = 20;
        /// <summary>
        /// Priority passed with every DeviceStatusChanged publication made by
        /// UpdateDeviceStatusInfo and by the private UpdateDeviceModel.
        /// </summary>
        private static readonly DispatcherPriority DeviceStatusChangedDispatcherPriority =
             DispatcherPriority.Background;
        // 检测指定IP是否已存在于映射（由上层注入，若未注入则默认返回 false，保持宿主侧兼容）
        private Func<string, bool> _hasIpMappingChecker = _ => false;
        /// <summary>
        /// IPs with a validation job queued or running. EnqueueIpValidation adds an IP, and
        /// ValidateNewDeviceIpAsync's finally block (or a failed enqueue) removes it, so one IP
        /// never has two jobs in flight even when two serials report it.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _validatingIpSet = new();
        /// <summary>
        /// Maps the key from BuildIpValidationCooldownKey to the UTC time before which that
        /// serial/IP pair may not be queued again; each enqueue overwrites it, and it is removed
        /// early only when validation finds the device's IP has changed.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _ipValidationCooldownUntil = new();
        /// <summary>
        /// Serials whose IsIpValid was switched from true to false by
        /// ApplySameIpConflictValidationState; DeviceDiscoveryCallback consumes the mark to restore
        /// validity once the IP is no longer shared, and TryPromoteFromConflictAfterIpValidation
        /// also clears it. The byte value carries nothing.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _sameIpConflictInvalidatedSns = new();
        /// <summary>
        /// Set per serial/IP pair on every successful enqueue: a pair queued at t=0 s is refused
        /// until t=15 s, even when the validator cache holds no result.
        /// </summary>
        private static readonly TimeSpan IpValidationEnqueueCooldown = TimeSpan.FromSeconds(15);
        private static readonly object InstanceLock = new object();
        /// <summary>
        /// Runs ValidateNewDeviceIpAsync jobs off the discovery thread; started in the constructor
        /// and stopped in the finalizer.
        /// </summary>
        private readonly Brireria.Base.Utils.Concurrency.TaskProcessor _ipValidationProcessor;
        /// <summary>
        /// Interval in milliseconds of _deviceStatusRefreshTimer, i.e. how often DeviceOfflineCheck
        /// runs, and therefore also the delay between the first and second IPNotSet detection.
        /// </summary>
        private const double DEVICESTATUSREFRESH = 5000;
        /// <summary>
        /// Activity window in milliseconds: UDP or ARP seen within the last 15 s counts as alive in
        /// DeviceOfflineCheck and IsArpVisibleForSameIpConflict, and DeviceOfflineCheck changes
        /// nothing until this long after StartSearch.
        /// </summary>
        private const double DISCONNECTTIME = 15000;

        // 自动登录时间阈值
        private const double AUTO_LOGIN_TIME = 45000;


       
        /// <summary>
        /// Set by StartSearch and cleared by StopSearch; invoked with the live model from the
        /// dictionary, not a copy. While it is null, DeviceOfflineCheck does nothing.
        /// </summary>
        private DeviceModelChangeCallback _deviceModelChangeCallback;
        /// <summary>
        /// Set through UpdateDeviceActionChangeListener and invoked on the UI dispatcher by
        /// UpdateDeviceAction.
        /// </summary>
        private DeviceActionChangeCallback _deviceActionChangeCallback;

        private readonly DeviceDiscovery _deviceDiscovery = DeviceDiscovery.Instance;
        private readonly brireria.Core.Device.DAL.DbAccess.DeviceModelDBAccess _deviceModelDBAccess = brireria.Core.Device.DAL.DbAccess.DeviceModelDBAccess.Instance;
        private readonly brireria.Core.Device.DAL.DbAccess.DeviceCapabilitiesDBAccess _deviceCapabilitiesDBAccess = brireria.Core.Device.DAL.DbAccess.DeviceCapabilitiesDBAccess.Instance;
        private readonly brireria.Core.Device.DAL.DbAccess.DeviceGroupModelDBAccess _deviceGroupModelDBAccess = brireria.Core.Device.DAL.DbAccess.DeviceGroupModelDBAccess.Instance;
        /// <summary>
        /// Registry of known devices keyed by serial. Entries are mutated in place, so code that
        /// needs a consistent view takes GetDeviceModelLock for the serial first.
        /// </summary>
        private readonly ConcurrentDictionary<string, brireria.Core.Device.Model.Device.DeviceModel> _deviceModelDic = new ConcurrentDictionary<string, brireria.Core.Device.Model.Device.DeviceModel>();
        /// <summary>
        /// Current operation per serial; GetDeviceAction treats a missing entry as
        /// DeviceAction.None. Entries are only overwritten, never removed.
        /// </summary>
        private readonly ConcurrentDictionary<string, brireria.Core.Device.Model.Device.DeviceAction> _deviceActionDic = new ConcurrentDictionary<string, brireria.Core.Device.Model.Device.DeviceAction>();
        /// <summary>
        /// Created by the first StartSearch and reused; StopSearch stops it without disposing it.
        /// </summary>
        private Timer _deviceStatusRefreshTimer;
        /// <summary>
        /// UTC time of the latest StartSearch; while it is null, DeviceOfflineCheck stays idle.
        /// </summary>
        private DateTime? _startSearchTime;
        // 延迟OfflineCheck中IPNotSet判定的pending记录：sn -> 首次进入pending的时间
        private readonly ConcurrentDictionary<string, DateTime> _pendingIpNotSetDevices = new();

        // 设备重启状态跟踪
        private readonly Dictionary<string, DateTime> _restartingDevices = new Dictionary<string, DateTime>();
        /// <summary>
        /// One-shot timers per restarting serial. This map and _restartingDevices, which maps a
        /// serial to its local start time, are read and written only under _restartLock.
        /// </summary>
        private readonly Dictionary<string, Timer> _deviceRestartTimers = new Dictionary<string, System.Timers.Timer>();
        private readonly object _restartLock = new object();
        /// <summary>
        /// Seconds a device may stay in the restart list before its timer removes it and resets its
        /// action to None.
        /// </summary>
        private const int RestartWaitTimeoutSeconds = 120;

        /// <summary>
        /// Single fallback lock that GetDeviceModelLock returns for every blank serial.
        /// </summary>
        private readonly object _updateDeviceModelLock = new();
        /// <summary>
        /// Lock object per serial, created on first use and never removed, so a serial always maps
        /// to the same object, even after RemoveDeviceModelBySn.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _deviceModelLocks = new(StringComparer.Ordinal);

        /// <summary>
        /// Private, so Instance is the only way to build the manager; it wires the validator,
        /// starts the validation workers and DHCP tracking, and subscribes to TCP completion and
        /// the Restarting message.
        /// </summary>
        private DeviceManager()
        {
            // The HTTP client comes from CreateUdpValidationHttpClient; the cache gets the fixed
            // UdpValidationCacheTtlSeconds lifetime.
            _deviceUdpValidator = new DeviceUdpValidator(
                new NetHttpClient(CreateUdpValidationHttpClient()),
                new SubnetValidator(),
                new ValidationResultCache(TimeSpan.FromSeconds(UdpValidationCacheTtlSeconds)));
            NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证缓存窗口: ttlSeconds={UdpValidationCacheTtlSeconds}, source=fixed");
            // IP验证任务处理器
            _ipValidationProcessor = new Brireria.Base.Utils.Concurrency.TaskProcessor(
                new Brireria.Base.Utils.Concurrency.TaskProcessorOptions { WorkerCount = IpValidationWorkerCount },
                "TaskProcessor");
            // Logs each job the processor reports as failed, identified by its TaskId.
            _ipValidationProcessor.TaskFailed += (s, e) =>
            {
                NLogHelper.LogError(LogModuleType.Device, $"IP验证任务失败 TaskId={e.TaskId}", e.Exception);
            };
            // Started inside the constructor, so jobs queued by the first discovery callback
            // already have workers.
            _ipValidationProcessor.Start();

            // 网段检测（解决固定IP设备拖过去搜不到问题）
            _dhcpManager.StartTracking();
            // 监听TCP状态
            Brireria.Core.Device.Util.TcpConnectManager.Instance.CompleteEvent += TcpConnectStatusRefresh;
            // 订阅设备重启事件
            MessageCenter.Instance.Subscribe("Restarting", OnDeviceRestarting);
        }

        /// <summary>
        /// Finalizer cleanup: it stops the validation processor without waiting for queued jobs,
        /// stops DHCP tracking and subnet monitoring, disposes the restart timers and drops the
        /// Restarting subscription. Only the two processor calls swallow exceptions, so a failure
        /// there does not prevent the later steps.
        /// </summary>
        ~DeviceManager()
        {
            // 停止 IP 验证处理器
            try
            {
                // Waits at most 2000 ms; with waitForCompletion false, queued validations are not
                // drained.
                _ipValidationProcessor.StopAsync(waitForCompletion: false).Wait(2000);
            }
            catch { }
            try
            {
                _ipValidationProcessor.Dispose();
            }
            catch { }

            _dhcpManager.StopTracking();
            _subnetHelper.StopMonitoring();
            _subnetHelper.OnSubnetChanged -= OnSubnetChanged;
            _subnetHelper.Dispose();
            ClearAllRestartingDevices();
            MessageCenter.Instance.Unsubscribe("Restarting", OnDeviceRestarting);
        }

        /// <summary>
        /// Double-checked lazy singleton: the unlocked read returns an existing instance quickly,
        /// and the second null check under InstanceLock keeps two threads that both saw null from
        /// constructing twice.
        /// </summary>
        public static DeviceManager Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;
                lock (InstanceLock)
                {
                    if (_instance == null)
                        _instance = new DeviceManager();
                }
                return _instance;
            }
        }



       

        #region 设备搜索

        /// <summary>
        /// 设备状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceStatusRefresh(Object sender, ElapsedEventArgs e)
        {
            // Timer callback that runs on a thread pool thread every DEVICESTATUSREFRESH ms while
            // the timer is started; with System.Timers.Timer, a slow check can overlap the next
            // tick.
            DeviceOfflineCheck();
        }

        // 设备离线检查逻辑
        private void DeviceOfflineCheck()
        {
            // Demotes devices whose network activity has lapsed. A null callback means StopSearch
            // ran or StartSearch never did, so no check is made.
            if (_deviceModelChangeCallback == null)
                return;

            // Works on a snapshot of the values; each device is re-read from the dictionary under
            // its own lock below, so entries removed or replaced since the snapshot are handled
            // there.
            var devices = _deviceModelDic.Values.ToList();
            if (devices.Count == 0)
                return;

            var now = DateTime.UtcNow;
            // Grace period: nothing is demoted until DISCONNECTTIME after StartSearch, so devices
            // loaded from the database are not marked Offline before discovery has had 15 s to
            // hear from them.
            if (!_startSearchTime.HasValue || now.Subtract(_startSearchTime.Value).TotalMilliseconds < DISCONNECTTIME)
                return;

            foreach (var device in devices)
            {
                // Monitor locks are re-entrant per thread, so the UpdateDeviceStatusInfo calls
                // below, which take this same lock, do not deadlock.
                lock (GetDeviceModelLock(device.Sn))
                {
                    if (!_deviceModelDic.TryGetValue(device.Sn, out var true_device))
                        continue;
                    // Offline devices are skipped, so a device is demoted once and then left for
                    // discovery to revive.
                    if (true_device.Status == brireria.Core.Device.Model.Device.DeviceStatus.Offline)
                        continue;
                    // Virtual devices have no network presence and are never timed out here.
                    if (!ParticipatesInIpConflictValidation(true_device))
                        continue;

                    // Example: last UDP activity at t=0 s and a tick at t=10 s give udpElapsedMs
                    // 10000, below 15000, so the device keeps its status and any pending IPNotSet
                    // mark is dropped.
                    var lastActivityTime = GetLastUdpActivityTime(true_device);
                    var udpElapsedMs = now.Subtract(lastActivityTime).TotalMilliseconds;
                    if (udpElapsedMs < DISCONNECTTIME)
                    {
                        if (_pendingIpNotSetDevices.TryRemove(true_device.Sn, out var pendingStartTimeUnexpected))
                        {
                            NLogHelper.LogInfo(LogModuleType.Performance,
                                $"[IPNotSet延迟确认] UDP恢复未满DISCONNECTTIME,清除pending: sn={true_device.Sn}, alias={true_device.AliasName}, currentStatus={true_device.Status}, pending存在时长ms={now.Subtract(pendingStartTimeUnexpected).TotalMilliseconds:F0}, udpElapsedMs={udpElapsedMs:F0}");
                        }
                        continue;
                    }

                    // UDP 超时 -> 检查 ARP 存活
                    var arpElapsedMs = now.Subtract(true_device.LastArpTime).TotalMilliseconds;
                    // UDP is stale but ARP answered within 15 s. Example: UDP silent since t=0 s,
                    // ARP at t=10 s. The tick at t=16 s adds a pending mark; the tick about 5 s
                    // later finds the mark present and sets IPNotSet. One quiet UDP window
                    // therefore does not change the status.
                    if (arpElapsedMs < DISCONNECTTIME)
                    {
                        // Devices already in IPConflict or IPNotSet keep that state; only other
                        // statuses go through the two-tick pending step.
                        if (true_device.Status != brireria.Core.Device.Model.Device.DeviceStatus.IPConflict
                            && true_device.Status != brireria.Core.Device.Model.Device.DeviceStatus.IPNotSet)
                        {
                            // UDP 超时但 ARP 仍在 -> 首次超时先挂起，OfflineCheck 下一轮 Tick(5s) 二次确认后再置IPNotSet
                            if (_pendingIpNotSetDevices.TryAdd(true_device.Sn, now))
                            {
                                NLogHelper.LogInfo(LogModuleType.Performance,
                                    $"[IPNotSet延迟确认] 首次检测(进入pending,约{DEVICESTATUSREFRESH / 1000.0:F0}s后二次确认): sn={true_device.Sn}, alias={true_device.AliasName}, currentStatus={true_device.Status}, udpElapsedMs={udpElapsedMs:F0}, arpElapsedMs={arpElapsedMs:F0}");
                                continue;
                            }

                            // Second tick: the pending entry already existed, so its start time is
                            // read for the log (0 if it vanished in between), and the device is
                            // set to IPNotSet in memory only.
                            _pendingIpNotSetDevices.TryGetValue(true_device.Sn, out var pendingStartTime);
                            var pendingElapsedMs = pendingStartTime == default
                                ? 0d
                                : now.Subtract(pendingStartTime).TotalMilliseconds;
                            NLogHelper.LogInfo(LogModuleType.Performance,
                                $"[IPNotSet延迟确认] 二次确认通过,置为IPNotSet: sn={true_device.Sn}, alias={true_device.AliasName}, oldStatus={true_device.Status}, pending持续ms={pendingElapsedMs:F0}, udpElapsedMs={udpElapsedMs:F0}, arpElapsedMs={arpElapsedMs:F0}");
                            UpdateDeviceStatusInfo(true_device.Sn, new brireria.Core.Device.Model.Device.DeviceUpdateModel()
                            {
                                DeviceStatus = brireria.Core.Device.Model.Device.DeviceStatus.IPNotSet
                            }, false);
                            // The mark is removed after the update so that a later UDP lapse
                            // starts a fresh two-tick cycle.
                            _pendingIpNotSetDevices.TryRemove(true_device.Sn, out _);

                            continue;
                        }

                        // A pending mark can remain when the device reached IPConflict or IPNotSet
                        // by another path; it is discarded here.
                        if (_pendingIpNotSetDevices.TryRemove(true_device.Sn, out _))
                        {
                            NLogHelper.LogDebug(LogModuleType.Performance,
                                $"[IPNotSet延迟确认] 状态为{true_device.Status},清除残留pending: sn={true_device.Sn}, alias={true_device.AliasName}, udpElapsedMs={udpElapsedMs:F0}, arpElapsedMs={arpElapsedMs:F0}");
                        }
                        continue;
                    }
                    else
                    {
                        // Both UDP and ARP are stale, so a pending IPNotSet mark is obsolete; the
                        // device falls through to Offline below.
                        if (_pendingIpNotSetDevices.TryRemove(true_device.Sn, out var pendingStartTimeAfterArpGone))
                        {
                            NLogHelper.LogInfo(LogModuleType.Performance,
                                $"[IPNotSet延迟确认] ARP已不再存活,清除pending: sn={true_device.Sn}, alias={true_device.AliasName}, pending持续ms={now.Subtract(pendingStartTimeAfterArpGone).TotalMilliseconds:F0}, udpElapsedMs={udpElapsedMs:F0}, arpElapsedMs={arpElapsedMs:F0}");
                        }
                    }

                    NLogHelper.LogInfo(
                        $"设备状态变更(UDP超时+ARP超时): sn={true_device.Sn}, alias={true_device.AliasName}, " +
                        $"oldStatus={true_device.Status}, newStatus={brireria.Core.Device.Model.Device.DeviceStatus.Offline}, " +
                        $"udpElapsedMs={udpElapsedMs:F0}, arpElapsedMs={arpElapsedMs:F0}");

                    // UDP and ARP are both older than 15 s, so the device is set to Offline in
                    // memory. If its action is Reboot, the restart handling in
                    // UpdateDeviceStatusInfo then adds it to the restart list.
                    UpdateDeviceStatusInfo(true_device.Sn, new brireria.Core.Device.Model.Device.DeviceUpdateModel()
                    {
                        DeviceStatus = brireria.Core.Device.Model.Device.DeviceStatus.Offline
                    }, false);
                }
            }
        }

        /// <summary>
        /// 返回设备最近一次 UDP 活动时间（Discovery 与 LastUdpCommandReceivedAt 取大者）
        /// </summary>
        private DateTime GetLastUdpActivityTime(brireria.Core.Device.Model.Device.DeviceModel deviceModel)
        {
            // Starts from TimeOfDiscovery, which the private UpdateDeviceModel and
            // TouchDeviceDiscoveryTime refresh, and takes the later of that and the discovery
            // layer's last datagram time for this serial, if one is recorded.
            var result = deviceModel.TimeOfDiscovery;
            if (_deviceDiscovery.TryGetLastUdpDatagramReceivedAt(deviceModel.Sn, out var cmd) && cmd > result)
                result = cmd;
            return result;
        }

        /// <summary>
        /// 设备发现回调
        /// </summary>
        /// <param name="deviceModel"></param>
        private void DeviceDiscoveryCallback(brireria.Core.Device.Model.Device.DeviceModel deviceModel)
        {
            // Entry point for each discovery result. The result is first merged into the registry,
            // with a notification when anything changed. For a real IP, the code then either
            // converges a same-IP conflict or sets IsIpValid from the conflict mark, ARP, the
            // validator cache or a fresh check. The HTTP check is queued last, once the model is
            // in the dictionary where ValidateNewDeviceIpAsync looks it up.
            bool needUdpValidate = false;
            // 根据发现数据，生成/更新设备状态
            if (UpdateDeviceModel(deviceModel))
            {
                // The dictionary entry is passed instead of the argument because, for a known
                // serial, UpdateDeviceModel copies fields into the existing instance and does not
                // store the incoming object.
                NLogHelper.LogInfo($"设备更新，对外通知  {deviceModel.Sn} {deviceModel.Status}");
                _deviceModelChangeCallback?.Invoke(_deviceModelDic[deviceModel.Sn]);
            }

            if (IsAssignedDeviceIp(deviceModel.IpAddress))
            {
                // 同 IP 多终端 -> 收敛冲突状态，不再进行 UDP 验证
                if (NeedsSameIpConflictConvergence(deviceModel.IpAddress))
                {
                    // Two or more active devices share this IP and at least one is online:
                    // ARP-visible peers lose IsIpValid and online ones drop to IPNotSet; no HTTP
                    // check is queued for a contested IP.
                    ApplySameIpConflictValidationState(deviceModel.IpAddress);
                    needUdpValidate = false;
                }
                else
                {
                    // IP 冲突已解除：允许新设备重新走 ValidateAsync（绕过旧缓存）
                    if (_deviceModelDic.TryGetValue(deviceModel.Sn, out var nowDevice))
                    {
                        // Recovery path: the device had been invalidated by a conflict, and no
                        // other active device now shares its IP.
                        var conflictResolved = _sameIpConflictInvalidatedSns.TryRemove(deviceModel.Sn, out _)
                            && !HasSameIpPeerInDeviceList(deviceModel.IpAddress);
                        if (conflictResolved)
                        {
                            NLogHelper.LogInfo(LogModuleType.Device,
                                $"IP冲突已解除，恢复UDP验证 sn={deviceModel.Sn}, ip={deviceModel.IpAddress}");
                            // A cached result is reused as is; without one, the device is marked
                            // valid at once and a new check is queued to confirm it.
                            if (_deviceUdpValidator.TryGetCachedValidation(deviceModel.IpAddress, out var bypassCached))
                            {
                                nowDevice.IsIpValid = bypassCached;
                            }
                            else
                            {
                                nowDevice.IsIpValid = true;
                                needUdpValidate = true;
                            }

                            // Devices on this IP that sit in OnlineNotLogged are handed to the
                            // callback so the host can retry automatic login.
                            TryNotifySameIpConflictResolvedForAutoLogin(deviceModel.IpAddress);
                        }
                        else if (HasSameIpPeerInDeviceList(deviceModel.IpAddress) && IsDeviceArpVisibleForConflict(deviceModel.Sn))
                        {
                            // 同 IP 且该设备最近仍有 ARP 存活 -> 判定 IP 冲突，降级为不可用
                            nowDevice.IsIpValid = false;
                        }
                        else if (_deviceUdpValidator.TryGetCachedValidation(deviceModel.IpAddress, out var cachedExists))
                        {
                            // Within the cache lifetime, the cached result is copied without a new
                            // request.
                            nowDevice.IsIpValid = cachedExists;
                        }
                        else if (nowDevice.IsIpValid)
                        {
                            // 静默重发现：保持既有验证结果，触发按 IP 的异步补验证以保持状态真实
                            needUdpValidate = true;
                        }
                        else
                        {
                            // Both remaining cases, a valid device with no cached result and an
                            // invalid device, queue a check; the cooldown and in-flight set in
                            // EnqueueIpValidation keep repeated discoveries from queuing
                            // duplicates.
                            needUdpValidate = true;
                        }
                    }
                }
            }

            if (needUdpValidate)
            {
                // Uses the HTTPS entrance port reported by discovery; EnqueueIpValidation drops
                // the request when that port is 0 or negative.
                EnqueueIpValidation(deviceModel.Sn, deviceModel.IpAddress, deviceModel.TerminalEntrancePortHttps);
            }
        }

        /// <summary>
        /// 注入指定IP已存在性检测（由上层提供映射源，解耦 Device 层对具体业务/映射模块的依赖）
        /// </summary>
        /// <param name="checker">返回指定IP是否已存在于映射；传 null 则注入为恒返回 false 的检测器</param>
        public void ConfigureHasIpMappingChecker(Func<string, bool> checker)
        {
            // A null argument restores the always-false default, so the field is never null.
            _hasIpMappingChecker = checker ?? (_ => false);
        }

        /// <summary>
        /// Builds the HttpClient that NetHttpClient uses for IP validation; UseProxy is false, so
        /// requests go directly to the device address instead of through a configured proxy.
        /// </summary>
        private static HttpClient CreateUdpValidationHttpClient()
        {
            var client = new HttpClient(new HttpClientHandler
            {
                UseProxy = false,
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
                {
                    var url = message.RequestUri?.ToString() ?? string.Empty;
                    if (url.Contains(16674.ToString()))
                    {
                        return true;
                    }

                    return errors == System.Net.Security.SslPolicyErrors.None;
                }
            });
            // The client's own per-request timeout is disabled here.
            client.Timeout = Timeout.InfiniteTimeSpan;
            return client;
        }

        /// <summary>
        /// Queues an HTTP check for one serial/IP pair after a chain of logged filters: blank
        /// serial, unassigned IP, port not positive, same-IP conflict, cached result, active
        /// cooldown, or the IP already in flight. The cooldown is stamped and the IP reserved
        /// before the job is queued.
        /// </summary>
        private void EnqueueIpValidation(string sn, string ipAddress, int port)
        {
            if (string.IsNullOrWhiteSpace(sn))
            {
                return;
            }
            if (!IsAssignedDeviceIp(ipAddress))
            {
                return;
            }
            if (port <= 0)
            {
                NLogHelper.LogDebug(LogModuleType.Device, $"UDP验证入队跳过(端口无效): sn={sn}, ip={ipAddress}, port={port}");
                return;
            }
            if (HasSameIpPeerInDeviceList(ipAddress))
            {
                NLogHelper.LogDebug(LogModuleType.Device, $"UDP验证入队跳过(IP冲突): sn={sn}, ip={ipAddress}");
                return;
            }
            if (_deviceUdpValidator.TryGetCachedValidation(ipAddress, out var cached))
            {
                NLogHelper.LogDebug(LogModuleType.Device, $"UDP验证入队跳过(已验证): sn={sn}, ip={ipAddress}, cached={cached}");
                return;
            }
            // The cooldown key combines serial and IP, so a device that moves to a new IP can be
            // queued at once while its old pair is still cooling down.
            var cooldownKey = BuildIpValidationCooldownKey(sn, ipAddress);
            var nowUtc = DateTime.UtcNow;
            if (_ipValidationCooldownUntil.TryGetValue(cooldownKey, out var cooldownUntil) && cooldownUntil > nowUtc)
            {
                NLogHelper.LogDebug(LogModuleType.Device, $"UDP验证入队跳过(冷却中): sn={sn}, ip={ipAddress}, remainMs={(cooldownUntil - nowUtc).TotalMilliseconds:F0}");
                return;
            }
            // TryAdd is the atomic reservation: of two callers racing on the same IP, one wins and
            // the other returns here.
            if (!_validatingIpSet.TryAdd(ipAddress, 0))
            {
                NLogHelper.LogDebug(LogModuleType.Device, $"UDP验证入队跳过(重复IP): sn={sn}, ip={ipAddress}");
                return;
            }
            try
            {
                // The cooldown is stamped before queuing, so it limits how often the pair is
                // queued, regardless of how fast the job finishes.
                _ipValidationCooldownUntil[cooldownKey] = nowUtc.Add(IpValidationEnqueueCooldown);
                NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证入队: sn={sn}, ip={ipAddress}, port={port}, cooldownMs={(int)IpValidationEnqueueCooldown.TotalMilliseconds}");
                _ipValidationProcessor.Enqueue(
                    () => ValidateNewDeviceIpAsync(sn, ipAddress, port),
                    Brireria.Base.Utils.Concurrency.TaskPriority.Normal);
            }
            catch
            {
                // If Enqueue throws, the reservation is released so the IP is not blocked, and the
                // exception propagates to the caller.
                _validatingIpSet.TryRemove(ipAddress, out _);
                throw;
            }
        }

        /// <summary>
        /// Worker body. It runs the HTTP check, then writes IsIpValid back only if the device still
        /// exists and still holds the validated IP, forcing false whenever another active device
        /// shares that IP. A passing result may promote the device out of IPConflict or IPNotSet;
        /// otherwise the callback is notified. Exceptions are logged, and the IP reservation is
        /// released on every exit.
        /// </summary>
        private async Task ValidateNewDeviceIpAsync(string sn, string ipAddress, int port)
        {
            try
            {
                // A blank serial or IP, or port 0, ends the job; the finally block still frees the
                // reservation.
                if (string.IsNullOrWhiteSpace(sn) || string.IsNullOrWhiteSpace(ipAddress) || port == 0)
                {
                    NLogHelper.LogInfo(LogModuleType.Device,
                        $"ValidateNewDeviceIpAsync Port={port}");
                    return;
                }
                // A conflict may have appeared while the job waited in the queue; the HTTP request
                // is skipped and conflict convergence runs instead.
                if (HasSameIpPeerInDeviceList(ipAddress))
                {
                    NLogHelper.LogInfo(LogModuleType.Device, $"IP冲突，跳过HTTP验证 sn={sn}, ip={ipAddress}");
                    ApplySameIpConflictValidationState(ipAddress);
                    return;
                }
                NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证任务开始 sn={sn}, ip={ipAddress}, port={port}");
                var valid = await _deviceUdpValidator.ValidateDeviceAsync(ipAddress, port).ConfigureAwait(false);
                NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证任务完成 sn={sn}, ip={ipAddress}, rawValid={valid}");

                // Checked again after the await because the registry can change during the
                // request; a conflicting result is turned into false rather than thrown away.
                if (HasSameIpPeerInDeviceList(ipAddress))
                {
                    valid = false;
                    NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证结果丢弃(IP冲突): sn={sn}, ip={ipAddress}");
                }
                lock (GetDeviceModelLock(sn))
                {
                    if (!_deviceModelDic.TryGetValue(sn, out var device))
                    {
                        NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证结果丢弃(设备不存在): sn={sn}, ip={ipAddress}, rawValid={valid}");
                        return;
                    }

                    // The device moved to another IP during validation, so the result is dropped,
                    // and the old pair's cooldown is freed so it does not hold back a later
                    // attempt.
                    if (!string.Equals(device.IpAddress, ipAddress, StringComparison.OrdinalIgnoreCase))
                    {
                        ReleaseIpValidationCooldown(sn, ipAddress);
                        NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证结果丢弃(IP已变化): sn={sn}, validateIp={ipAddress}, currentIp={device.IpAddress}, rawValid={valid}");
                        return;
                    }

                    // Third conflict check, made under the device lock right before the write.
                    if (HasSameIpPeerInDeviceList(ipAddress))
                    {
                        valid = false;
                        NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证结果丢弃(列表冲突): sn={sn}, ip={ipAddress}, status={device.Status}");
                    }

                    var oldIsIpValid = device.IsIpValid;
                    // Only IsIpValid is written here; the status changes through the promotion
                    // below or through later updates.
                    device.IsIpValid = valid;
                    NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证结果准备写回 sn={sn}, ip={ipAddress}, oldIsIpValid={oldIsIpValid}, newIsIpValid={valid}, status={device.Status}");
                }

                // Promotion takes the device lock again itself. On success UpdateDeviceStatusInfo
                // has already called the callback for the status change, so the notification below
                // is skipped.
                if (TryPromoteFromConflictAfterIpValidation(sn, ipAddress, valid))
                {
                    return;
                }

                // The model is picked under the lock, but the callback runs after the lock is
                // released, so host code does not hold up other threads that need this device's
                // lock.
                brireria.Core.Device.Model.Device.DeviceModel? callbackDevice = null;
                lock (GetDeviceModelLock(sn))
                {
                    if (_deviceModelDic.TryGetValue(sn, out var device))
                    {
                        NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证结果回写 sn={sn}, ip={ipAddress}, valid={valid}, status={device.Status}, isIpValid={device.IsIpValid}");
                        callbackDevice = device;
                    }
                }

                if (callbackDevice != null)
                {
                    _deviceModelChangeCallback?.Invoke(callbackDevice);
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Device, $"ValidateNewDeviceIpAsync异常 sn={sn}, ip={ipAddress}", ex);
            }
            finally
            {
                // Releasing the IP here covers early returns, dropped results and exceptions
                // alike.
                _validatingIpSet.TryRemove(ipAddress, out _);
            }
        }

        // UDP 验证成功后，若冲突条件已消除则由 IPConflict/IPNotSet 推进至 OnlineNotLogged 或 OnlineLogged。
        // 全部状态判定在设备锁内完成；持久化与广播在锁外调用。
        // 返回值用于调用方跳过后续回写。
        private bool TryPromoteFromConflictAfterIpValidation(string sn, string validatedIp, bool isValid)
        {
            // Promotes a validated device out of IPConflict or IPNotSet. Under the device lock it
            // requires a true result, a non-virtual device still at the validated IP, IsIpValid
            // true and no other active device on that IP. The target is OnlineLogged when the
            // stored login data is complete and no action is running, otherwise OnlineNotLogged,
            // and a stale token is cleared. Returns true only when the status after the update is
            // in neither conflict state.
            if (!isValid || string.IsNullOrWhiteSpace(sn) || string.IsNullOrWhiteSpace(validatedIp))
            {
                return false;
            }

            brireria.Core.Device.Model.Device.DeviceStatus oldStatus = brireria.Core.Device.Model.Device.DeviceStatus.Offline;
            brireria.Core.Device.Model.Device.DeviceStatus newStatus = brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged;
            brireria.Core.Device.Model.Device.DeviceStatus oldVisibleStatus = brireria.Core.Device.Model.Device.DeviceStatus.Offline;
            string newToken = null;
            brireria.Core.Device.Model.Device.DeviceUpdateModel? updateModel = null;

            lock (GetDeviceModelLock(sn))
            {
                if (!_deviceModelDic.TryGetValue(sn, out var device) || !ParticipatesInIpConflictValidation(device))
                {
                    return false;
                }

                if (!string.Equals(device.IpAddress, validatedIp, StringComparison.OrdinalIgnoreCase)
                    || !device.IsIpValid
                    || HasSameIpPeerInDeviceList(device.IpAddress))
                {
                    return false;
                }

                var currentStatus = device.Status;
                if (currentStatus != brireria.Core.Device.Model.Device.DeviceStatus.IPConflict
                    && currentStatus != brireria.Core.Device.Model.Device.DeviceStatus.IPNotSet)
                {
                    return false;
                }

                oldStatus = currentStatus;
                oldVisibleStatus = currentStatus;
                newStatus = brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged;

                // 与 UpdateDeviceModel 的 IpValid 分支保持一致的状态推进约束，
                // 避免冲突解除后种子状态不一致
                bool needTokenClean = !string.IsNullOrWhiteSpace(device.Token)
                    && (IsNeedReLogin(sn)
                        || (Math.Round(DateTime.UtcNow.Subtract(device.TimeOfDiscovery).TotalMilliseconds)
                            > AUTO_LOGIN_TIME));
                // Same token rule as the private UpdateDeviceModel: the token is cleared when a
                // reboot or reset action is running or the device was last discovered more than
                // 45000 ms ago. Example: a TimeOfDiscovery 50 s old gives 50000 > 45000, so the
                // token is cleared and the target stays OnlineNotLogged.
                if (needTokenClean)
                {
                    newToken = string.Empty;
                }
                else
                {
                    // OnlineLogged needs the default HTTPS entrance port, a token, a password,
                    // capability and version data, no running action and support for the current
                    // region; failing any one leaves OnlineNotLogged.
                    bool canGoLoggedViaCapabilities =
                        device.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS
                        && !string.IsNullOrWhiteSpace(device.Token)
                        && !string.IsNullOrWhiteSpace(device.Password)
                        && device.SFConfig != null
                        && device.Version != null
                        && GetDeviceAction(sn) == Model.Device.DeviceAction.None
                        && device.IsSupportCurrentRegion();
                    if (canGoLoggedViaCapabilities)
                    {
                        newStatus = brireria.Core.Device.Model.Device.DeviceStatus.OnlineLogged;
                    }
                }

                // Cleared here because this path restores the device without going through the
                // recovery branch of DeviceDiscoveryCallback.
                _sameIpConflictInvalidatedSns.TryRemove(sn, out _);
            }

            // RequiredCurrentStatus makes the write conditional: if the status left the conflict
            // state between releasing the lock and this call, UpdateDeviceStatusInfo skips both
            // the status and the token.
            updateModel = new brireria.Core.Device.Model.Device.DeviceUpdateModel
            {
                DeviceStatus = newStatus,
                Token = newToken,
                RequiredCurrentStatus = oldVisibleStatus
            };
            // With updateDb true, a token that actually changes is saved in the background; the
            // status itself is not written to the database by that method.
            UpdateDeviceStatusInfo(sn, updateModel, true);

            brireria.Core.Device.Model.Device.DeviceModel? after;
            // Read back because the conflict guards in UpdateDeviceStatusInfo may have kept or
            // redirected the requested status.
            if (!QueryDeviceModelsBySn(sn, out after)
                || after == null
                || after.Status == brireria.Core.Device.Model.Device.DeviceStatus.IPConflict
                || after.Status == brireria.Core.Device.Model.Device.DeviceStatus.IPNotSet)
            {
                return false;
            }

            NLogHelper.LogInfo(LogModuleType.Device,
                $"HTTP验证后冲突态推进: sn={sn}, ip={validatedIp}, oldStatus={oldStatus}, newStatus={after.Status}");
            return true;
        }

        /// <summary>
        /// Key format is serial, a vertical bar, then IP; the same serial at another IP gets its
        /// own cooldown.
        /// </summary>
        private static string BuildIpValidationCooldownKey(string sn, string ipAddress)
        {
            return sn + "|" + ipAddress;
        }

        /// <summary>
        /// Removes the cooldown of a pair whose validation became obsolete, so it does not block
        /// the next attempt for that pair.
        /// </summary>
        private void ReleaseIpValidationCooldown(string sn, string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(sn) || string.IsNullOrWhiteSpace(ipAddress))
            {
                return;
            }
            if (_ipValidationCooldownUntil.TryRemove(BuildIpValidationCooldownKey(sn, ipAddress), out _))
            {
                NLogHelper.LogDebug(LogModuleType.Device, $"UDP验证冷却已释放(IP已变化): sn={sn}, ip={ipAddress}");
            }
        }

        private static bool IsOnlineForIpConflict(brireria.Core.Device.Model.Device.DeviceModel device)
        {
            return ParticipatesInIpConflictValidation(device)
                && (device.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged
                    || device.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineLogged);
        }

        /// <summary>
        /// 同 IP 冲突检测的共同准入条件：设备参与 IP 冲突检测（排除虚拟设备）且非 Offline。
        /// 进一步的 Status 筛选（是否需显式在线状态）由各调用点自行处理。
        /// </summary>
        private static bool IsActiveForSameIpPeer(brireria.Core.Device.Model.Device.DeviceModel device)
        {
            // Offline devices never count, so a device that has gone silent stops contesting its
            // IP.
            return ParticipatesInIpConflictValidation(device)
                && device.Status != brireria.Core.Device.Model.Device.DeviceStatus.Offline;
        }

        /// <summary>
        /// VirtualDevice is the type left out of conflict counting, the offline check and the
        /// online-status guards.
        /// </summary>
        private static bool ParticipatesInIpConflictValidation(brireria.Core.Device.Model.Device.DeviceModel device)
        {
            return device.DeviceType != brireria.Core.Device.Model.Device.DeviceType.VirtualDevice;
        }

        /// <summary>
        /// 是否为明确指派的设备 IP；用于排除未初始化状态的 "0.0.0.0" 占位值，
        /// 避免发现管道中的 0.0.0.0 设备与真实 IP 设备形成虚假 IP 冲突
        /// </summary>
        private static bool IsAssignedDeviceIp(string ipAddress)
        {
            // The comparison trims and ignores case; null, empty and whitespace strings also count
            // as unassigned.
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                return false;
            }

            return !string.Equals(ipAddress.Trim(), "0.0.0.0", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 同 IP 检测：两台及以上非 Offline 的设备共享同一 IP 即视为存在同 IP 设备。
        /// </summary>
        private bool HasSameIpPeerInDeviceList(string ipAddress)
        {
            // The count includes the device being asked about, so true means at least one other
            // non-Offline, non-virtual device holds the IP. Example: one device OnlineLogged and
            // one IPNotSet on the same IP give 2, true; if the second is Offline, the count is 1
            // and the result is false.
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                return false;
            }
            var count = _deviceModelDic.Values
                .Count(d => IsActiveForSameIpPeer(d)
                    && !string.IsNullOrWhiteSpace(d.IpAddress)
                    && string.Equals(d.IpAddress, ipAddress, StringComparison.OrdinalIgnoreCase));
            return count >= 2;
        }

        /// <summary>
        /// IP 冲突检测（LAN 表现层）：只有两台及以上“在线”的设备共享同一
        /// IP 才判定为真正的 IP 冲突。占用者处于其他状态时视为已释放，不参与冲突计数。
        /// </summary>
        private bool HasIpConflictInDeviceList(string ipAddress)
        {
            if (!IsAssignedDeviceIp(ipAddress))
            {
                return false;
            }
            var count = _deviceModelDic.Values
                .Count(d => IsOnlineForIpConflict(d)
                    && !string.IsNullOrWhiteSpace(d.IpAddress)
                    && string.Equals(d.IpAddress, ipAddress, StringComparison.OrdinalIgnoreCase));
            return count >= 2;
        }

        /// <summary>
        /// 同 IP 冲突收敛判定：同 IP 存在多台非 Offline 的设备，且其中有设备处于
        /// OnlineNotLogged 或 OnlineLogged 时，需要收敛为 IPNotSet。
        /// </summary>
        private bool NeedsSameIpConflictConvergence(string ipAddress)
        {
            // Example: two devices on one IP, both in IPNotSet, share the IP but need no
            // convergence because neither is online; once either becomes OnlineNotLogged, this
            // returns true.
            if (!HasSameIpPeerInDeviceList(ipAddress))
            {
                return false;
            }
            return _deviceModelDic.Values.Any(d => IsActiveForSameIpPeer(d)
                && !string.IsNullOrWhiteSpace(d.IpAddress)
                && string.Equals(d.IpAddress, ipAddress, StringComparison.OrdinalIgnoreCase)
                && (d.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineLogged
                    || d.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged));
        }

        /// <summary>
        /// ARP 存活检测：设备最近一次 ARP 时间是否仍在 DISCONNECTTIME 窗口内。
        /// </summary>
        private bool IsArpVisibleForSameIpConflict(brireria.Core.Device.Model.Device.DeviceModel? deviceModel, DateTime nowUtc)
        {
            if (deviceModel == null)
            {
                return false;
            }
            // Example: LastArpTime 10 s before nowUtc gives 10000 < 15000, so the device is
            // visible; at 15 s or more it is not.
            return nowUtc.Subtract(deviceModel.LastArpTime).TotalMilliseconds < DISCONNECTTIME;
        }

        /// <summary>
        /// Reads LastArpTime under the device lock and returns false for blank or unknown serials;
        /// UpdateDeviceStatusInfo calls it while already holding the same lock, which Monitor
        /// allows.
        /// </summary>
        public bool IsDeviceArpVisibleForConflict(string sn)
        {
            if (string.IsNullOrWhiteSpace(sn))
            {
                return false;
            }

            var snapshotTime = DateTime.UtcNow;
            lock (GetDeviceModelLock(sn))
            {
                return _deviceModelDic.TryGetValue(sn, out var device)
                    && IsArpVisibleForSameIpConflict(device, snapshotTime);
            }
        }

        /// <summary>
        /// Test and update happen in one lock hold, and TouchDeviceArpTime needs the same lock, so
        /// ARP visibility cannot change between them; returns false without touching anything for
        /// an unknown device or stale ARP.
        /// </summary>
        public bool UpdateDeviceStatusIfArpVisibleForConflict(string sn, brireria.Core.Device.Model.Device.DeviceUpdateModel updateModel)
        {
            if (string.IsNullOrWhiteSpace(sn) || updateModel == null)
            {
                return false;
            }

            var snapshotTime = DateTime.UtcNow;
            lock (GetDeviceModelLock(sn))
            {
                if (!_deviceModelDic.TryGetValue(sn, out var device)
                    || !IsArpVisibleForSameIpConflict(device, snapshotTime))
                {
                    return false;
                }

                UpdateDeviceStatusInfo(sn, updateModel);
                return true;
            }
        }

        /// <summary>
        /// False for blank or unknown serials; otherwise it is the same count as
        /// HasSameIpPeerInDeviceList, which includes the device itself.
        /// </summary>
        public bool HasIpConflictForDevice(string sn)
        {
            if (string.IsNullOrWhiteSpace(sn) || !_deviceModelDic.TryGetValue(sn, out var device))
            {
                return false;
            }

            return HasSameIpPeerInDeviceList(device.IpAddress);
        }

        public bool IsIpSharedByMultipleActiveDevices(string ipAddress)
        {
            return HasSameIpPeerInDeviceList(ipAddress);
        }

        /// <summary>
        /// Unlike HasSameIpPeerInDeviceList, this leaves out the given serial (ignoring case) and
        /// asks whether any other active device uses the IP.
        /// </summary>
        public bool IsIpUsedByOtherActiveDevice(string sn, string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress) || string.IsNullOrWhiteSpace(sn))
            {
                return false;
            }

            return _deviceModelDic.Values.Any(d => IsActiveForSameIpPeer(d) && !string.Equals(d.Sn, sn, StringComparison.OrdinalIgnoreCase)
                && string.Equals(d.IpAddress, ipAddress, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Converges a contested IP. Peers are split by ARP: peers silent for 15 s or more may only
        /// be demoted from OnlineLogged to OnlineNotLogged, while ARP-visible peers lose IsIpValid
        /// and, if online, move to IPNotSet. Each device is changed under its own lock, and status
        /// updates and callbacks run after that lock is released.
        /// </summary>
        private void ApplySameIpConflictValidationState(string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress) || !NeedsSameIpConflictConvergence(ipAddress))
            {
                return;
            }

            var nowUtc = DateTime.UtcNow;

            // ARP 存活检测
            // 仅保留"最近仍有 ARP 可见"的冲突参与者。
            var peers = _deviceModelDic.Values
                .Where(d => IsActiveForSameIpPeer(d)
                    && string.Equals(d.IpAddress, ipAddress, StringComparison.OrdinalIgnoreCase))
                .ToList();
            // peers is a snapshot; each device is checked again under its own lock before it is
            // changed.
            var totalPeerCount = peers.Count;

            var arpVisibleSns = peers
                .Where(d => IsArpVisibleForSameIpConflict(d, nowUtc))
                .Select(d => d.Sn)
                .Distinct(StringComparer.Ordinal)
                .ToList();

            var skippedByArp = totalPeerCount - arpVisibleSns.Count;
            NLogHelper.LogInfo(LogModuleType.Device,
                $"IP冲突收敛(ARP筛选): ip={ipAddress}, total={totalPeerCount}, arpVisible={arpVisibleSns.Count}, skippedArpInvisible={skippedByArp}");

            // No peer answered ARP recently, so only the OnlineLogged demotion applies and nothing
            // is invalidated.
            if (arpVisibleSns.Count == 0)
            {
                foreach (var peer in peers.Where(d => !IsArpVisibleForSameIpConflict(d, nowUtc)))
                {
                    NLogHelper.LogDebug(LogModuleType.Device,
                        $"IP冲突收敛跳过(ArpNotVisible): sn={peer.Sn}, ip={ipAddress}, lastArpTime={peer.LastArpTime:O}");
                    TryDemoteOnlineLoggedOnSameIpConflictWithoutArp(peer.Sn, ipAddress);
                }

                return;
            }

            foreach (var peer in peers.Where(d => !IsArpVisibleForSameIpConflict(d, nowUtc)))
            {
                NLogHelper.LogDebug(LogModuleType.Device,
                    $"IP冲突收敛跳过(ArpNotVisible): sn={peer.Sn}, ip={ipAddress}, lastArpTime={peer.LastArpTime:O}");
                TryDemoteOnlineLoggedOnSameIpConflictWithoutArp(peer.Sn, ipAddress);
            }

            foreach (var sn in arpVisibleSns)
            {
                bool invalidated = false;
                var statusChanged = false;
                lock (GetDeviceModelLock(sn))
                {
                    if (_deviceModelDic.TryGetValue(sn, out var device)
                        && IsActiveForSameIpPeer(device)
                        && string.Equals(device.IpAddress, ipAddress, StringComparison.OrdinalIgnoreCase)
                        && IsArpVisibleForSameIpConflict(device, nowUtc))
                    {
                        // invalidated records whether this call flipped IsIpValid from true; a
                        // device that was already invalid is not marked again and gets no extra
                        // callback.
                        invalidated = device.IsIpValid;
                        device.IsIpValid = false;
                        if (invalidated)
                        {
                            // 记录"本次是从冲突降级到 IPNotSet"的设备，供冲突解除时做恢复标记
                            _sameIpConflictInvalidatedSns[sn] = 0;
                        }
                        // statusChanged only means the device was online at this check; the status
                        // is re-read outside the lock before IPNotSet is requested.
                        statusChanged = device.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineLogged
                            || device.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged;
                    }
                }

                if (invalidated)
                {
                    NLogHelper.LogInfo(LogModuleType.Device, $"IP冲突，置无效 sn={sn}, ip={ipAddress}");
                }

                brireria.Core.Device.Model.Device.DeviceModel? visibleDevice = null;
                // If the device left the online states between the two reads, the IPNotSet request
                // is skipped.
                bool shouldUpdateConflictStatus = statusChanged
                    && _deviceModelDic.TryGetValue(sn, out visibleDevice)
                    && (visibleDevice.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineLogged
                        || visibleDevice.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged);

                if (shouldUpdateConflictStatus && visibleDevice != null)
                {
                    // UpdateDeviceStatusInfo calls the change callback itself for this status
                    // change, so the branch below handles a validity-only change.
                    NLogHelper.LogInfo(LogModuleType.Device, $"IP冲突，收敛状态 sn={sn}, ip={ipAddress}, oldStatus={visibleDevice.Status}, newStatus={brireria.Core.Device.Model.Device.DeviceStatus.IPNotSet}");
                    UpdateDeviceStatusInfo(sn, new brireria.Core.Device.Model.Device.DeviceUpdateModel()
                    {
                        DeviceStatus = brireria.Core.Device.Model.Device.DeviceStatus.IPNotSet
                    }, false);
                }
                else if (invalidated && _deviceModelDic.TryGetValue(sn, out var changedDevice))
                {
                    // Validity changed but the status did not, so the host is told directly.
                    _deviceModelChangeCallback?.Invoke(changedDevice);
                }
            }
        }

        /// <summary>
        /// 同 IP 冲突但 ARP 已不可见时，收敛链路会跳过；若设备当前为“已登录在线”，
        /// 则兜底降为“未登录在线”，避免状态长期停留在旧态。
        /// </summary>
        private void TryDemoteOnlineLoggedOnSameIpConflictWithoutArp(string sn, string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(sn) || string.IsNullOrWhiteSpace(ipAddress))
            {
                return;
            }

            bool shouldDemote = false;
            lock (GetDeviceModelLock(sn))
            {
                if (!_deviceModelDic.TryGetValue(sn, out var device)
                    || !IsActiveForSameIpPeer(device)
                    || !string.Equals(device.IpAddress, ipAddress, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // Only OnlineLogged is demoted; every other status is left as it is.
                shouldDemote = device.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineLogged;
            }

            if (!shouldDemote)
            {
                return;
            }

            // The token is cleared with the demotion. RequiredCurrentStatus OnlineLogged turns the
            // write into a no-op if the device left that state after the lock was released, and
            // updateDb false keeps the cleared token out of the database.
            UpdateDeviceStatusInfo(sn, new brireria.Core.Device.Model.Device.DeviceUpdateModel
            {
                DeviceStatus = brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged,
                Token = string.Empty,
                RequiredCurrentStatus = brireria.Core.Device.Model.Device.DeviceStatus.OnlineLogged
            }, false);

            // Read back only to log whether the demotion actually took effect.
            if (QueryDeviceModelsBySn(sn, out var updatedDevice)
                && updatedDevice.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged)
            {
                NLogHelper.LogInfo(LogModuleType.Device,
                    $"IP冲突，无ARP可见设备降为未登录: sn={sn}, ip={ipAddress}, newStatus={brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged}");
            }
        }

        /// <summary>
        /// Called when a conflict on ipAddress may have ended: discovery recovery, or a device
        /// moving off the IP. If at most one active device now holds the IP, any such device in
        /// OnlineNotLogged is passed to the callback so auto-login can resume.
        /// </summary>
        private void TryNotifySameIpConflictResolvedForAutoLogin(string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress) || HasSameIpPeerInDeviceList(ipAddress))
            {
                return;
            }

            foreach (var device in _deviceModelDic.Values)
            {
                if (!ParticipatesInIpConflictValidation(device)
                    || !IsActiveForSameIpPeer(device)
                    || !string.Equals(device.IpAddress, ipAddress, StringComparison.OrdinalIgnoreCase)
                    || device.Status != brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged)
                {
                    continue;
                }

                NLogHelper.LogInfo(LogModuleType.Device,
                    $"IP冲突已解除，唤醒自动登录: sn={device.Sn}, ip={ipAddress}");
                _deviceModelChangeCallback?.Invoke(device);
            }
        }

        #endregion

        #region 数据库缓存

        /// <summary>
        /// Reads device rows of the given types and builds models, with order from the group index
        /// table and capability and version data from the capabilities table. Returns an empty list
        /// when nothing matches, and does not touch the in-memory registry.
        /// </summary>
        private List<brireria.Core.Device.Model.Device.DeviceModel> BuildDeviceModelsFromDatabase(
            IReadOnlyList<brireria.Core.Device.Model.Device.DeviceType> deviceTypes)
        {
            var result = new List<brireria.Core.Device.Model.Device.DeviceModel>();
            var deviceEntities = _deviceModelDBAccess.Select(x => deviceTypes.Contains(x.DeviceType))?.ToList();
            if (deviceEntities == null || deviceEntities.Count == 0)
            {
                return result;
            }
            var snList = deviceEntities.Select(x => x.Sn).ToList();
            // One query fetches the capability rows for all serials; a null access object or a
            // null result gives an empty list.
            var capabilityRows = _deviceCapabilitiesDBAccess?.Select(x => snList.Contains(x.Sn))?.ToList()
                ?? new List<brireria.Core.Device.DAL.DBModel.DeviceCapabilitiesEntity>();
            // The index table holds rows for both device serials and group Ids, so a device looks
            // itself up by Sn; for a repeated Id the last row's OrderIndex wins, and blank Ids are
            // ignored.
            var groupIndexMap = Brireria.Core.Device.DAL.DbAccess.DeviceGroupIndexDBAccess.Instance.Entities
                .Where(x => !string.IsNullOrWhiteSpace(x.Id))
                .GroupBy(x => x.Id, StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => g.Last().OrderIndex, StringComparer.Ordinal);
            // For each serial, the last capability row wins.
            var capabilityMap = capabilityRows
                .Where(x => !string.IsNullOrWhiteSpace(x.Sn))
                .GroupBy(x => x.Sn, StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => g.Last(), StringComparer.Ordinal);
            NLogHelper.LogDebug($"Drop 初始化 获取顺序更新设备；数量：{deviceEntities.Count}");
            foreach (var entity in deviceEntities)
            {
                // An index entry overrides the OrderIndex stored on the device row; without one,
                // the row's value stays.
                if (groupIndexMap.TryGetValue(entity.Sn, out var orderIndex))
                {
                    entity.OrderIndex = orderIndex;
                }
                if (!string.IsNullOrWhiteSpace(entity.DeviceGroupId)
                    && !string.Equals(entity.DeviceGroupId, "Root", StringComparison.OrdinalIgnoreCase))
                {
                    NLogHelper.LogDebug($"Drop 读库设备分组 sn={entity.Sn}, groupId={entity.DeviceGroupId}, order={entity.OrderIndex}");
                }
                var device = Util.DeviceModelConvert.DeviceModelByDB(entity);
                if (capabilityMap.TryGetValue(device.Sn, out var capabilityEntity))
                {
                    var supportedFunctionConfig = Brireria.Base.Utils.Helper.iJsonConvert.DeserializeObject<Model.Device.SupportedFunctionConfig>(capabilityEntity.CapabilitiesJson);
                    var firmwareVersionInfo = Brireria.Base.Utils.Helper.iJsonConvert.DeserializeObject<Model.Auth.FirmwareVersionInfo>(capabilityEntity.VersionJson);
                    // A null deserialization result leaves the field as DeviceModelByDB set it.
                    if (supportedFunctionConfig != null)
                    {
                        device.SFConfig = supportedFunctionConfig;
                    }
                    if (firmwareVersionInfo != null)
                    {
                        device.Version = firmwareVersionInfo;
                    }
                }
                result.Add(device);
            }

            return result;
        }

        /// <summary>
        /// Copies the grouping, order, credential, auto-login, appointed-IP and type fields from a
        /// database model onto an instance already in the registry; the IP and status of that
        /// instance are not touched. Capability and version data are copied only when the database
        /// model has them.
        /// </summary>
        private static void MergeStartupDeviceModel(
            brireria.Core.Device.Model.Device.DeviceModel existingModel,
            brireria.Core.Device.Model.Device.DeviceModel deviceModel)
        {
            existingModel.DeviceGroupId = deviceModel.DeviceGroupId;
            existingModel.OrderIndex = deviceModel.OrderIndex;
            existingModel.Password = deviceModel.Password;
            existingModel.Token = deviceModel.Token;
            existingModel.AutoLogin = deviceModel.AutoLogin;
            existingModel.IsAppointIp = deviceModel.IsAppointIp;
            existingModel.DeviceType = deviceModel.DeviceType;
            if (deviceModel.SFConfig != null)
            {
                existingModel.SFConfig = deviceModel.SFConfig;
            }

            if (deviceModel.Version != null)
            {
                existingModel.Version = deviceModel.Version;
            }
        }

        /// <summary>
        /// Clears the registry and the pending IPNotSet marks, then adds each model. When TryAdd
        /// fails, either because the list holds the serial twice or because another thread added it
        /// after the Clear, the database fields are merged into the existing entry instead of
        /// replacing it.
        /// </summary>
        private void ApplyStartupDeviceModels(
            IReadOnlyList<brireria.Core.Device.Model.Device.DeviceModel> deviceModels)
        {
            _deviceModelDic.Clear();
            _pendingIpNotSetDevices.Clear();

            foreach (var deviceModel in deviceModels)
            {
                if (!_deviceModelDic.TryAdd(deviceModel.Sn, deviceModel)
                    && _deviceModelDic.TryGetValue(deviceModel.Sn, out var existingModel))
                {
                    MergeStartupDeviceModel(existingModel, deviceModel);
                    NLogHelper.LogInfo($"Drop 启动竞争修复: sn={deviceModel.Sn}, 合并DB分组={deviceModel.DeviceGroupId}, order={deviceModel.OrderIndex}");
                }
            }
        }

        /// <summary>
        /// Returns the groups of one GroupType, with OrderIndex taken from the index table when an
        /// entry exists; returns an empty list, not null, when there are none.
        /// </summary>
        private List<brireria.Core.Device.Model.Device.DeviceGroupModel> LoadDeviceGroupModelsFromDatabase(
            brireria.Core.Device.Model.Device.GroupType groupType)
        {
            var result = new List<brireria.Core.Device.Model.Device.DeviceGroupModel>();
            var groupEntities = _deviceGroupModelDBAccess.Select(x => x.GroupType == groupType);
            if (groupEntities == null || !groupEntities.Any()) return result;

            // 获取顺序索引
            var groupIndexList = Brireria.Core.Device.DAL.DbAccess.DeviceGroupIndexDBAccess.Instance.Entities
                .Where(x => !string.IsNullOrWhiteSpace(x.Id))
                .GroupBy(x => x.Id, StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => g.Last().OrderIndex, StringComparer.Ordinal);
            NLogHelper.LogDebug($"Drop 初始化 获取顺序更新分组；数量：{groupIndexList.Count}");
            foreach (var entity in groupEntities)
            {
                if (groupIndexList.TryGetValue(entity.Id, out var orderIndex))
                {
                    entity.OrderIndex = orderIndex;
                }
                result.Add(brireria.Core.Device.Util.DeviceGroupModelConvert.DeviceGroupModelByDB(entity));
            }

            return result;
        }

        /// <summary>
        /// Read-only: builds the startup snapshot sorted by OrderIndex and then by ordinal Sn, and
        /// leaves the registry untouched; ApplyStartupSnapshot installs it.
        /// </summary>
        public brireria.Core.Device.Model.Device.DeviceStartupSnapshot LoadStartupSnapshotFromDatabase(
            IReadOnlyList<brireria.Core.Device.Model.Device.DeviceType> deviceTypes,
            brireria.Core.Device.Model.Device.GroupType groupType)
        {
            var deviceGroups = LoadDeviceGroupModelsFromDatabase(groupType);
            var devices = BuildDeviceModelsFromDatabase(deviceTypes)
                .OrderBy(d => d.OrderIndex)
                .ThenBy(d => d.Sn, StringComparer.Ordinal)
                .ToList();
            NLogHelper.LogInfo($"[DeviceStartup] snapshot groups={deviceGroups.Count} devices={devices.Count}");
            return new brireria.Core.Device.Model.Device.DeviceStartupSnapshot(deviceGroups, devices);
        }

        /// <summary>
        /// Installs only the snapshot's device list; the registry is cleared first, so calling this
        /// after discovery has added devices discards those entries.
        /// </summary>
        public void ApplyStartupSnapshot(brireria.Core.Device.Model.Device.DeviceStartupSnapshot snapshot)
        {
            ApplyStartupDeviceModels(snapshot.Devices);
        }

        /// <summary>
        /// 搜索设备
        /// </summary>
        public IEnumerable<brireria.Core.Device.Model.Device.DeviceModel> QueryDeviceModels(Func<brireria.Core.Device.Model.Device.DeviceModel, bool> predicate)
        {
            // Returns a lazy filter over the live dictionary values; the predicate runs when the
            // caller enumerates, and the models returned are the shared instances.
            var devices = _deviceModelDic.Values;
            if (devices == null) return null;

            // 应用谓词过滤
            return devices.Where(predicate);
        }

        /// <summary>
        /// 设备map
        /// </summary>
        /// <returns></returns>
        public bool QueryDeviceModelsBySn(string sn, out brireria.Core.Device.Model.Device.DeviceModel deviceModel)
        {
            // Returns the live instance; a null serial makes ConcurrentDictionary throw
            // ArgumentNullException.
            return _deviceModelDic.TryGetValue(sn, out deviceModel);
        }

        /// <summary>
        /// Refreshes TimeOfDiscovery under the device lock; GetLastUdpActivityTime uses that value
        /// as its floor for UDP activity. Unknown serials are ignored.
        /// </summary>
        public void TouchDeviceDiscoveryTime(string sn, string scene = "Unknown")
        {
            if (string.IsNullOrWhiteSpace(sn))
                return;

            lock (GetDeviceModelLock(sn))
            {
                if (_deviceModelDic.TryGetValue(sn, out var device))
                {
                    device.TimeOfDiscovery = DateTime.UtcNow;
                    NLogHelper.LogDebug(LogModuleType.UI, $"刷新设备发现时间: sn={sn}, scene={scene}, status={device.Status}");
                }
            }
        }

        /// <summary>
        /// Refreshes LastArpTime, which keeps the device ARP-visible for the next 15 s in
        /// DeviceOfflineCheck and the conflict checks.
        /// </summary>
        public void TouchDeviceArpTime(string sn, string scene = "Unknown")
        {
            if (string.IsNullOrWhiteSpace(sn))
                return;

            lock (GetDeviceModelLock(sn))
            {
                if (_deviceModelDic.TryGetValue(sn, out var device))
                {
                    device.LastArpTime = DateTime.UtcNow;
                    NLogHelper.LogDebug(LogModuleType.UI, $"刷新设备ARP时间: sn={sn}, scene={scene}, status={device.Status}");
                }
            }
        }

        /// <summary>
        /// Saves the current in-memory model; false when the serial is not registered.
        /// </summary>
        public bool SaveDeviceModelBySn(string sn)
        {
            if (!_deviceModelDic.TryGetValue(sn, out var deviceModel))
                return false;

            return PersistDeviceModelToDatabase(deviceModel);
        }

        /// <summary>
        /// Writes the order index row (Id = Sn) first and then the device row; the return value
        /// reflects only the device row write, and a null access object gives false.
        /// </summary>
        private bool PersistDeviceModelToDatabase(brireria.Core.Device.Model.Device.DeviceModel deviceModel)
        {
            if (deviceModel == null || string.IsNullOrEmpty(deviceModel.Sn))
                return false;

            NLogHelper.LogInfo($"[排序诊断] 保存设备排序 sn={deviceModel.Sn}, name={deviceModel.AliasName}, OrderIndex={deviceModel.OrderIndex}");
            Brireria.Core.Device.DAL.DbAccess.DeviceGroupIndexDBAccess.Instance.AddOrUpdate(new brireria.Core.Device.DAL.DBModel.DeviceGroupIndexEntity
            {
                Id = deviceModel.Sn,
                OrderIndex = deviceModel.OrderIndex
            });
            return _deviceModelDBAccess?.AddOrUpdate(brireria.Core.Device.Util.DeviceModelConvert.DeviceModelToDB(deviceModel)) ?? false;
        }

        /// <summary>
        /// Batch version: models without a serial are skipped, the device rows are written only if
        /// the index batch succeeds, and false is returned when nothing valid remains.
        /// </summary>
        private bool PersistDeviceModelsToDatabase(IReadOnlyList<brireria.Core.Device.Model.Device.DeviceModel> deviceModels)
        {
            if (deviceModels == null || deviceModels.Count == 0)
            {
                return false;
            }

            var validDevices = deviceModels.Where(deviceModel => deviceModel != null && !string.IsNullOrEmpty(deviceModel.Sn)).ToList();
            if (validDevices.Count == 0)
            {
                return false;
            }

            if (!Brireria.Core.Device.DAL.DbAccess.DeviceGroupIndexDBAccess.Instance.AddOrUpdateList(validDevices.Select(deviceModel =>
                    new brireria.Core.Device.DAL.DBModel.DeviceGroupIndexEntity
                    {
                        Id = deviceModel.Sn,
                        OrderIndex = deviceModel.OrderIndex
                    })))
            {
                return false;
            }

            return _deviceModelDBAccess?.AddOrUpdateList(brireria.Core.Device.Util.DeviceModelConvert.DeviceModelToDB(validDevices)) ?? false;
        }

        /// <summary>
        /// Inserts or replaces the registry entry with the given instance, so a previously stored
        /// instance is not updated, then saves it.
        /// </summary>
        public bool AddOrUpdateDeviceModel(brireria.Core.Device.Model.Device.DeviceModel deviceModel)
        {
            if (deviceModel == null)
            {
                return false;
            }

            lock (GetDeviceModelLock(deviceModel.Sn))
            {
                if (!_deviceModelDic.TryAdd(deviceModel.Sn, deviceModel))
                {
                    _deviceModelDic[deviceModel.Sn] = deviceModel;
                }
            }

            return PersistDeviceModelToDatabase(deviceModel);
        }

        public bool UpdateDeviceModel(List<brireria.Core.Device.Model.Device.DeviceModel> deviceModels)
        {
            if (deviceModels == null || deviceModels.Count == 0)
            {
                return false;
            }

            // Locks are taken in ordinal serial order and released in reverse, so two batch calls
            // over overlapping serials take them in the same order and cannot deadlock each other;
            // duplicates are removed so each lock is entered and exited once.
            var lockTargets = deviceModels
                .Select(deviceModel => deviceModel.Sn)
                .Distinct(StringComparer.Ordinal)
                .OrderBy(sn => sn, StringComparer.Ordinal)
                .Select(GetDeviceModelLock)
                .ToList();
            foreach (var lockTarget in lockTargets)
            {
                Monitor.Enter(lockTarget);
            }
            try
            {
                foreach (var deviceModel in deviceModels)
                {
                    if (!_deviceModelDic.TryAdd(deviceModel.Sn, deviceModel))
                    {
                        _deviceModelDic[deviceModel.Sn] = deviceModel;
                    }
                }
            }
            finally
            {
                for (var i = lockTargets.Count - 1; i >= 0; i--)
                {
                    Monitor.Exit(lockTargets[i]);
                }
            }

            // The database write happens after all locks have been released.
            return _deviceModelDBAccess?.UpdateList(brireria.Core.Device.Util.DeviceModelConvert.DeviceModelToDB(deviceModels)) ?? false;
        }

        //导入时，添加修改列表
        public bool AddOrUpdateDeviceModel(List<brireria.Core.Device.Model.Device.DeviceModel> deviceModels)
        {
            if (deviceModels == null || deviceModels.Count == 0)
            {
                return false;
            }

            // Unlike the update overload above, blank serials are left out of both the locking and
            // the registry write.
            var lockTargets = deviceModels
                .Select(deviceModel => deviceModel.Sn)
                .Where(sn => !string.IsNullOrEmpty(sn))
                .Distinct(StringComparer.Ordinal)
                .OrderBy(sn => sn, StringComparer.Ordinal)
                .Select(GetDeviceModelLock)
                .ToList();
            foreach (var lockTarget in lockTargets)
            {
                Monitor.Enter(lockTarget);
            }
            try
            {
                foreach (var deviceModel in deviceModels)
                {
                    if (!string.IsNullOrEmpty(deviceModel.Sn) && !_deviceModelDic.TryAdd(deviceModel.Sn, deviceModel))
                    {
                        _deviceModelDic[deviceModel.Sn] = deviceModel;
                    }
                }
            }
            finally
            {
                for (var i = lockTargets.Count - 1; i >= 0; i--)
                {
                    Monitor.Exit(lockTargets[i]);
                }
            }

            // 批量保存到数据库
            return PersistDeviceModelsToDatabase(deviceModels);
        }

        /// <summary>
        /// Same registry write as AddOrUpdateDeviceModel, plus a capabilities row built from
        /// Version and SFConfig, written before the device row is saved.
        /// </summary>
        public bool AddOrUpdateDeviceModelAndSupportedConfig(brireria.Core.Device.Model.Device.DeviceModel deviceModel)
        {
            if (deviceModel == null)
            {
                return false;
            }

            lock (GetDeviceModelLock(deviceModel.Sn))
            {
                if (!_deviceModelDic.TryAdd(deviceModel.Sn, deviceModel))
                {
                    _deviceModelDic[deviceModel.Sn] = deviceModel;
                }
            }
            _deviceCapabilitiesDBAccess.AddOrUpdate(
                Util.DeviceCapabilitiesModelConvert.ToDbEntity(
                    deviceModel.Sn,
                    deviceModel.Version,
                    deviceModel.SFConfig));

            return PersistDeviceModelToDatabase(deviceModel);
        }

        /// <summary>
        /// Removes a device from the registry, the device table, the discovery datagram record and
        /// the pending IPNotSet marks under its lock; returns whether the registry held the serial.
        /// </summary>
        public bool RemoveDeviceModelBySn(string sn)
        {
            lock (GetDeviceModelLock(sn))
            {
                // The index row is deleted on a background task that is not awaited, so it may
                // finish after this method returns.
                Task.Factory.StartNew(() =>
                {
                    Brireria.Core.Device.DAL.DbAccess.DeviceGroupIndexDBAccess.Instance.Delete(x => x.Id == sn);
                });
                _deviceModelDBAccess.Delete(x => x.Sn == sn);
                // Clearing the discovery record means a device added again later does not inherit
                // old UDP activity.
                _deviceDiscovery.ClearUdpDatagramReceived(sn);
                _pendingIpNotSetDevices.TryRemove(sn, out _);
                return _deviceModelDic.TryRemove(sn, out _);
            }
        }

        /// <summary>
        /// 初始化设备
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.List<brireria.Core.Device.Model.Device.DeviceModel> InitDeviceModels(
            System.Collections.Generic.List<brireria.Core.Device.Model.Device.DeviceType> deviceTypes)
        {
            // Startup path that loads the devices, sorts them by OrderIndex and then ordinal Sn,
            // and installs them in one call, returning the same sorted list the registry was
            // filled from.
            var result = BuildDeviceModelsFromDatabase(deviceTypes)
                .OrderBy(d => d.OrderIndex)
                .ThenBy(d => d.Sn, StringComparer.Ordinal)
                .ToList();
            ApplyStartupDeviceModels(result);
            NLogHelper.LogInfo($"[排序诊断] InitDeviceModels 最终顺序: {string.Join(", ", result.Select((d, i) => $"[{i}]{d.AliasName}(sn={d.Sn},order={d.OrderIndex},group={d.DeviceGroupId})"))}");
            return result;
        }

        /// <summary>
        /// 更新设备信息
        /// </summary>
        public void UpdateDeviceStatusInfo(string sn, brireria.Core.Device.Model.Device.DeviceUpdateModel updateModel, bool updateDb = true,
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
            [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0
            )
        {
            // Central status and field update. Under the device lock it applies the optional
            // RequiredCurrentStatus guard, downgrades requested online statuses while the IP is
            // invalid or contested, and copies each supplied field that differs. After the lock,
            // it queues a database write when a non-status field changed and updateDb is true, and
            // publishes per-serial and general DeviceStatusChanged messages on any change. It
            // calls the change callback only on a status change. The caller-info parameters only
            // feed the log.
            string? snForAsyncUpdate = null;
            brireria.Core.Device.Model.Device.DeviceModel? statusSnapshot = null;
            brireria.Core.Device.Model.Device.DeviceModel? deviceModel = null;
            var modelChanged = false;
            var statusChanged = false;
            var shouldNotifyModelChanged = false;
            lock (GetDeviceModelLock(sn))
            {
                if (!_deviceModelDic.TryGetValue(sn, out deviceModel))
                    return;
                NLogHelper.LogDebug("设备更新状态手动：" + sn + " 开始");

                // The copy is taken before any change; it is published as the previous state and
                // compared by restart tracking.
                statusSnapshot = deviceModel.Copy();

                // When the current status differs from RequiredCurrentStatus, the requested
                // status, and a token sent with it, are skipped; the other fields in the update
                // still apply.
                var hasRequiredStatusMismatch =
                    updateModel.RequiredCurrentStatus.HasValue
                    && deviceModel.Status != updateModel.RequiredCurrentStatus.Value;
                if (hasRequiredStatusMismatch)
                {
                    if (updateModel.DeviceStatus.HasValue)
                    {
                        NLogHelper.LogDebug(LogModuleType.Device,
                            $"设备状态更新跳过(当前态不符): sn={sn}, required={updateModel.RequiredCurrentStatus}, current={deviceModel.Status}, requested={updateModel.DeviceStatus}");
                    }
                }
                else if (updateModel.DeviceStatus.HasValue)
                {
                    var requestedStatus = updateModel.DeviceStatus.Value;
                    // IsDeviceArpVisibleForConflict takes this same lock again on this thread,
                    // which Monitor permits.
                    var hasSameIpPeer = HasSameIpPeerInDeviceList(deviceModel.IpAddress);
                    var arpVisible = IsDeviceArpVisibleForConflict(sn);
                    var isConflictStatus = ParticipatesInIpConflictValidation(deviceModel)
                        && (requestedStatus == brireria.Core.Device.Model.Device.DeviceStatus.OnlineLogged
                            || requestedStatus == brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged);

                    // The guard only looks at requests for OnlineLogged or OnlineNotLogged on
                    // non-virtual devices; requests for IPNotSet, IPConflict or Offline pass
                    // unchanged.
                    if (isConflictStatus)
                    {
                        // IP无效 / 同IP冲突且ARP可见 / 同IP冲突无ARP且请求已登录 时禁止推进到 OnlineLogged 或 OnlineNotLogged，
                        // 保守回退到冲突/未设置状态，避免误报登录态
                        if (!deviceModel.IsIpValid
                            || hasSameIpPeer && arpVisible
                            || (hasSameIpPeer && !arpVisible && requestedStatus == brireria.Core.Device.Model.Device.DeviceStatus.OnlineLogged))
                        {
                            // Outcomes: a contested IP with an ARP-visible device stays in
                            // IPConflict or IPNotSet or moves to IPNotSet; a contested IP without
                            // ARP may reach OnlineNotLogged but not OnlineLogged; otherwise an
                            // invalid IP keeps the current status. Example: IsIpValid false, no
                            // peer, and OnlineLogged requested from Offline keep Offline, so
                            // nothing changes.
                            if (hasSameIpPeer && arpVisible)
                            {
                                var currentStatus = deviceModel.Status;
                                if (currentStatus == brireria.Core.Device.Model.Device.DeviceStatus.IPConflict
                                    || currentStatus == brireria.Core.Device.Model.Device.DeviceStatus.IPNotSet)
                                {
                                    requestedStatus = currentStatus;
                                    NLogHelper.LogInfo(LogModuleType.Device,
                                        $"状态推进拦截(同IP冲突,保持冲突态): sn={sn}, ip={deviceModel.IpAddress}, requested={updateModel.DeviceStatus}, keep={requestedStatus}");
                                }
                                else
                                {
                                    requestedStatus = brireria.Core.Device.Model.Device.DeviceStatus.IPNotSet;
                                    NLogHelper.LogInfo(LogModuleType.Device,
                                        $"状态推进拦截(同IP冲突): sn={sn}, ip={deviceModel.IpAddress}, requested={updateModel.DeviceStatus}, actual={requestedStatus}");
                                }
                            }
                            else if (hasSameIpPeer
                                && !arpVisible
                                && requestedStatus == brireria.Core.Device.Model.Device.DeviceStatus.OnlineLogged)
                            {
                                requestedStatus = brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged;
                                NLogHelper.LogInfo(LogModuleType.Device,
                                    $"状态推进拦截(同IP冲突,无ARP保持未登录): sn={sn}, ip={deviceModel.IpAddress}, requested={updateModel.DeviceStatus}, actual={requestedStatus}");
                            }
                            else if (!deviceModel.IsIpValid)
                            {
                                NLogHelper.LogInfo(LogModuleType.Device,
                                    $"状态推进拦截(IP无效): sn={sn}, ip={deviceModel.IpAddress}, requested={updateModel.DeviceStatus}, keep={deviceModel.Status}");
                                requestedStatus = deviceModel.Status;
                            }
                        }
                    }

                    // Only an actual change of status sets statusChanged, which decides whether
                    // the callback runs.
                    if (requestedStatus != deviceModel.Status)
                    {
                        deviceModel.Status = requestedStatus;
                        statusChanged = true;
                    }
                }

                if (updateModel.Token != null && updateModel.Token != deviceModel.Token)
                {
                    // RequiredCurrentStatus 不匹配且显式指定了 DeviceStatus 时跳过 Token 写回，
                    // 避免当前态已变化时写入过期的登录信息
                    var requiresTokenUpdate = !(hasRequiredStatusMismatch && updateModel.DeviceStatus.HasValue);
                    if (requiresTokenUpdate)
                    {
                        deviceModel.Token = updateModel.Token;
                        modelChanged = true;
                    }
                }

                // User and Password follow the same rule as Token: null in the update means leave
                // the field as it is.
                if (updateModel.User != null && updateModel.User != deviceModel.user)
                {
                    deviceModel.user = updateModel.User;
                    modelChanged = true;
                }
                if (updateModel.Password != null && updateModel.Password != deviceModel.Password)
                {
                    deviceModel.Password = updateModel.Password;
                    modelChanged = true;
                }

                // 自动登录设置
                if (updateModel.AutoLogin != null && updateModel.AutoLogin != deviceModel.AutoLogin)
                {
                    deviceModel.AutoLogin = updateModel.AutoLogin.Value;
                    modelChanged = true;
                    NLogHelper.LogDebug($"设备更新状态手动，自动登录设置ok：{deviceModel.Sn};{deviceModel.AutoLogin} ");
                }
                else
                {
                    NLogHelper.LogDebug($"设备更新状态手动，自动登录设置：{deviceModel.Sn};{deviceModel.AutoLogin} ");
                }

                //固件配置信息
                if (updateModel.FirmwareVersionInfo != null)
                {
                    // Firmware and capability objects are replaced whenever supplied, even when
                    // equal, so supplying them always counts as a model change and triggers a
                    // database write when updateDb is true.
                    deviceModel.Version = updateModel.FirmwareVersionInfo;
                    modelChanged = true;
                }

                //功能特性配置
                if (updateModel.SfConfigInfo != null)
                {
                    deviceModel.SFConfig = updateModel.SfConfigInfo;
                    modelChanged = true;
                }

                if (updateModel.IsSyssetConnected != null && updateModel.IsSyssetConnected != deviceModel.IsSyssetConnected)
                {
                    deviceModel.IsSyssetConnected = updateModel.IsSyssetConnected.Value;
                    modelChanged = true;
                }

                if (updateModel.IsBizLogicConnected != null && updateModel.IsBizLogicConnected != deviceModel.IsBizLogicConnected)
                {
                    deviceModel.IsBizLogicConnected = updateModel.IsBizLogicConnected.Value;
                    modelChanged = true;
                }

                // A status-only change is published but not saved; snForAsyncUpdate is set only
                // when a non-status field changed and updateDb is true.
                shouldNotifyModelChanged = modelChanged || statusChanged;

                if (!modelChanged || !updateDb)
                {
                    if (statusChanged)
                    {
                        NLogHelper.LogDebug($"设备更新状态手动：{deviceModel.Sn};状态{deviceModel.Status}{deviceModel.AutoLogin} [{sourceFilePath}${memberName}:{sourceLineNumber}]");
                    }
                }
                else
                {
                    if (statusChanged)
                    {
                        NLogHelper.LogDebug($"设备更新状态手动：{deviceModel.Sn};状态{deviceModel.Status}{deviceModel.AutoLogin} [{sourceFilePath}${memberName}:{sourceLineNumber}]");
                    }

                    snForAsyncUpdate = deviceModel.Sn;
                }
            }

            // 保存数据库
            if (updateDb && snForAsyncUpdate != null)
            {
                // Background write: DeviceModelToDB reads the live model when the task runs; the
                // overlay and the device row write happen under the device lock, and the
                // capabilities row is written outside it.
                TaskAsyncHelper.RunAsync(() =>
                {
                    var entity = brireria.Core.Device.Util.DeviceModelConvert.DeviceModelToDB(deviceModel);
                    lock (GetDeviceModelLock(sn))
                    {
                        // 用内存中最新对象的分组与排序信息覆盖 entity，避免旧值写回 DB
                        if (_deviceModelDic.TryGetValue(snForAsyncUpdate!, out var memModel))
                        {
                            entity.DeviceGroupId = memModel.DeviceGroupId;
                            entity.OrderIndex = memModel.OrderIndex;
                        }
                        _deviceModelDBAccess.AddOrUpdate(entity);
                    }
                    _deviceCapabilitiesDBAccess.AddOrUpdate(brireria.Core.Device.Util.DeviceCapabilitiesModelConvert.ToDbEntity(deviceModel.Sn, deviceModel.Version, deviceModel.SFConfig));
                });
            }
            // Restart tracking runs before the messages go out, so subscribers see the restart
            // list already updated for this change.
            if (shouldNotifyModelChanged && deviceModel != null && statusSnapshot != null)
            {
                HandleRestartStatusOnDeviceStatusChanged(deviceModel, statusSnapshot);
                MessageCenter.Instance.Publish(this,
                    new MessageEventArgs("DeviceStatusChanged" + deviceModel.Sn, deviceModel, statusSnapshot),
                    DeviceStatusChangedDispatcherPriority);

                MessageCenter.Instance.Publish(this,
                    new MessageEventArgs("DeviceStatusChanged", deviceModel, statusSnapshot),
                    DeviceStatusChangedDispatcherPriority);
            }
            // The callback fires only for status changes; field-only changes reach listeners
            // through the published messages.
            if (statusChanged && deviceModel != null)
            {
                _deviceModelChangeCallback?.Invoke(deviceModel);
            }
        }

        /// <summary>
        /// 原子性地尝试将设备状态设置为IPNotSet
        /// 在锁保护下检查设备当前状态并根据合法前置状态执行状态转换，
        /// 避免检查和更新之间的TOCTOU竞态条件。
        /// </summary>
        /// <param name="sn">设备序列号</param>
        /// <param name="modelId">设备型号ID（用于日志）</param>
        /// <param name="aliasName">设备别名（用于日志）</param>
        /// <returns>true = 已请求更新为IPNotSet；false = 状态更新被拒绝（原因在日志中说明）</returns>
        public bool TryMarkDeviceIpNotSet(string sn, int modelId, string aliasName)
        {
            // The lock is held across the check and UpdateDeviceStatusInfo, which re-enters it, so
            // no concurrent update can move the device online between the test and the write.
            lock (GetDeviceModelLock(sn))
            {
                if (!_deviceModelDic.TryGetValue(sn, out var deviceModel))
                {
                    NLogHelper.LogDebug(LogModuleType.UI,
                        $"IPNotSet原子更新跳过: sn={sn}, reason=DeviceNotFound");
                    return false;
                }

                // OnlineNotLogged, OnlineLogged and IPConflict are never overwritten here; other
                // statuses, such as Offline, are set to IPNotSet.
                if (deviceModel.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged
                    || deviceModel.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineLogged
                    || deviceModel.Status == brireria.Core.Device.Model.Device.DeviceStatus.IPConflict)
                {
                    NLogHelper.LogDebug(LogModuleType.UI,
                        $"IPNotSet原子更新跳过: sn={sn}, currentStatus={deviceModel.Status}, reason=StatusProtected");
                    return false;
                }

                var previousStatus = deviceModel.Status;

                // The previous status is captured first because deviceModel is the live instance
                // and already shows IPNotSet after this call; for this status-only change,
                // updateDb true writes nothing to the database.
                UpdateDeviceStatusInfo(sn, new brireria.Core.Device.Model.Device.DeviceUpdateModel
                {
                    DeviceStatus = brireria.Core.Device.Model.Device.DeviceStatus.IPNotSet
                }, true);

                NLogHelper.LogInfo(LogModuleType.UI,
                    $"IPNotSet原子更新成功: sn={sn}, oldStatus={previousStatus}, newStatus={brireria.Core.Device.Model.Device.DeviceStatus.IPNotSet}, currentIp={deviceModel.IpAddress}, modelId={modelId}, alias={aliasName}");

                return true;
            }
        }

        /// <summary>
        /// Returns the per-serial lock object, with blank serials sharing one fallback lock.
        /// GetOrAdd may build a spare object under contention, but it returns the single stored
        /// one, so all threads lock the same object for a serial.
        /// </summary>
        private object GetDeviceModelLock(string sn)
        {
            if (string.IsNullOrWhiteSpace(sn))
            {
                return _updateDeviceModelLock;
            }
            return _deviceModelLocks.GetOrAdd(sn, _ => new object());
        }
        #endregion

        #region 设备搜索

        public bool GetUseDefaultUdpSearchListenerPort()
        {
            return _deviceDiscovery.GetUseDefaultUdpSearchListenerPort();
        }

        public void RestartUdpListener(int port)
        {
            _deviceDiscovery.RestartUdpListener(port);
        }

        /// <summary>
        /// Starts discovery. It records the start time that opens DeviceOfflineCheck's grace
        /// period, adds appointed-IP devices to the fixed search list and stores the callback. It
        /// then starts the 3000 ms discovery timer and the 5000 ms status timer, subscribes to
        /// subnet changes, and refreshes the search list from the current subnets in the
        /// background. Calling it again resets the grace period and reuses the existing timer.
        /// </summary>
        public void StartSearch(DeviceModelChangeCallback deviceModelChangeCallback)
        {
            _startSearchTime = DateTime.UtcNow;
            NLogHelper.LogInfo(LogModuleType.Performance, $"[PerfTiming][SearchStart] count={_deviceModelDic.Count} sn=- extra=-");

            NLogHelper.LogInfo($"设备搜索启动{_deviceModelDic.Count}");
            // 从内存设备列表恢复 IsAppointIp=1 的设备 IP，一起加入固定IP搜索列表
            foreach (var device in _deviceModelDic.Values.ToList())
            {
                // Devices flagged IsAppointIp are searched by address, one call per device.
                if (device.IsAppointIp && device.IpAddress != null)
                {
                    _deviceDiscovery.AddSearchIps(new List<string> { device.IpAddress });
                }
            }
            // 绑定回调
            _deviceModelChangeCallback = deviceModelChangeCallback;

            // 3秒搜索一次
            _deviceDiscovery.StartSearchTimer(DeviceDiscoveryCallback, 3000);

            // 启动设备状态刷新定时器
            if (_deviceStatusRefreshTimer == null)
            {
                // Created once; later StartSearch calls only restart it.
                _deviceStatusRefreshTimer = new Timer(DEVICESTATUSREFRESH);
                _deviceStatusRefreshTimer.Elapsed += new ElapsedEventHandler(DeviceStatusRefresh);
            }
            _deviceStatusRefreshTimer.Start();

            // Removing the handler before adding it keeps exactly one subscription when
            // StartSearch runs several times.
            _subnetHelper.OnSubnetChanged -= OnSubnetChanged;
            _subnetHelper.OnSubnetChanged += OnSubnetChanged;
            _subnetHelper.StartMonitoring();

            // 按网段刷新指定IP搜索列表
            _ = Task.Run(async () =>
            {
                try
                {
                    // Fire-and-forget: StartSearch returns without waiting, and errors are logged
                    // here.
                    await UpdateSearchIpsBySubnetAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError("异步更新指定IP搜索列表失败", ex);
                }
            });
        }

        /// <summary>
        /// Stops the status timer and discovery; with the callback cleared, any later
        /// DeviceOfflineCheck returns early. Subnet monitoring and the validation processor keep
        /// running.
        /// </summary>
        public void StopSearch()
        {
            if (_deviceStatusRefreshTimer != null)
            {
                _deviceStatusRefreshTimer.Stop();
            }
            _deviceModelChangeCallback = null;
            _deviceDiscovery.StopSearchTimer();
        }



        /// <summary>批量增加指定IP列表（委托 DeviceDiscovery）</summary>
        public void AddSearchIps(System.Collections.Generic.List<string> ips)
        {
            _deviceDiscovery.AddSearchIps(ips);
        }

        /// <summary>增加IP范围（委托 DeviceDiscovery）</summary>
        public void AddSearchIpRange(string startIp, string endIp)
        {
            _deviceDiscovery.AddSearchIpRange(startIp, endIp);
        }

        /// <summary>从指定IP列表中批量移除IP（委托 DeviceDiscovery）</summary>
        public void RemoveSearchIps(System.Collections.Generic.List<string> ips)
        {
            _deviceDiscovery.RemoveSearchIps(ips);
        }

        /// <summary>使用指定IP/IP范围进行搜索</summary>
        public void StartSearchByIps(DeviceDiscoveryListener deviceDiscoveryListener, string startIp, string endIp)
        {
            _deviceDiscovery.StartSearchByIps(deviceDiscoveryListener, startIp, endIp);
        }

        /// <summary>
        /// 根据当前网段情况刷新指定IP搜索列表
        /// 设备IP不在当前网段则添加到指定IP搜索列表，
        /// 已在指定IP搜索列表且回到当前网段则移除
        /// </summary>
        private async Task UpdateSearchIpsBySubnetAsync()
        {
            // Compares each registered device IP against the subnets of the local interfaces. An
            // IP outside every subnet is added to the fixed search list, and an IP back inside a
            // subnet is removed unless the device has IsAppointIp. Additions and removals are each
            // sent as one batch, and a tracking event is raised when either batch is non-empty.
            try
            {
                var networkInterfaces = SubnetHelper.GetNetworkInterfaceInfo();
                if (!networkInterfaces.Any())
                {
                    NLogHelper.LogInfo("UpdateSearchIpsBySubnet: 没有可用的网卡，跳过网段检测");
                    return;
                }

                NLogHelper.LogInfo($"UpdateSearchIpsBySubnet: 当前网卡数量: {networkInterfaces.Count}");

                var devices = _deviceModelDic.Values.ToList();
                var toAdd = new System.Collections.Generic.List<string>();
                var toRemove = new System.Collections.Generic.List<string>();

                foreach (var device in devices)
                {
                    if (string.IsNullOrWhiteSpace(device.IpAddress))
                        continue;

                    // Devices come from a snapshot, so models added during this run are handled on
                    // the next one.
                    bool inSubnet = SubnetHelper.IsDeviceInAnySubnet(device.IpAddress, networkInterfaces);
                    bool inSearchList = _deviceDiscovery.ContainsIp(device.IpAddress);

                    if (!inSubnet)
                    {
                        // 无论 IsAppointIp 与否，只要设备不在当前网段就登记到搜索列表
                        if (!inSearchList)
                        {
                            toAdd.Add(device.IpAddress);
                            NLogHelper.LogInfo($"设备 {device.AliasName}({device.IpAddress}) 不在当前网段，添加到指定IP搜索");
                        }
                    }
                    else if (!device.IsAppointIp && inSearchList)
                    {
                        // 设备回到当前网段且非强制指定，移除指定IP条目
                        toRemove.Add(device.IpAddress);
                        NLogHelper.LogInfo($"设备 {device.AliasName}({device.IpAddress}) 回到同网段，从指定IP搜索移除");
                    }
                }

                if (toAdd.Count > 0)
                {
                    _deviceDiscovery.AddSearchIps(toAdd);
                    NLogHelper.LogInfo($"UpdateSearchIpsBySubnet: 共添加 {toAdd.Count} 个跨网段设备到指定IP搜索，列表如下: {string.Join(", ", toAdd)}");
                }

                if (toRemove.Count > 0)
                {
                    _deviceDiscovery.RemoveSearchIps(toRemove);
                    NLogHelper.LogInfo($"UpdateSearchIpsBySubnet: 共移除 {toRemove.Count} 个回到同网段的设备，列表如下: {string.Join(", ", toRemove)}");
                }

                // 记录 IP 变化埋点（添加或移除不为0时上报）
                if (toAdd.Count > 0 || toRemove.Count > 0)
                {
                    TrackingPointManager.Instance.TryTrackScreenGroup(
                        ScreenGroupOperationType.UpdateDeviceIp,
                        () => TrackingPointBuilder.BuildScreenGroupProperties(ScreenGroupOperationType.UpdateDeviceIp));
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("UpdateSearchIpsBySubnet失败", ex);
            }
        }

        /// <summary>
        /// Runs on a thread pool task so the subnet event returns at once; cached validation
        /// results are cleared first because they were obtained on the old network, then the search
        /// list is rebuilt.
        /// </summary>
        private void OnSubnetChanged(object sender, EventArgs e)
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    NLogHelper.LogInfo("DeviceManager收到网段变化事件，更新指定IP搜索列表");
                    _deviceUdpValidator.ClearCachedValidation();
                    await UpdateSearchIpsBySubnetAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError("OnSubnetChanged处理失败", ex);
                }
            });
        }
        #endregion


        #region 分组

        /// <summary>
        /// Writes the group's order index row and then the group row; the return value covers only
        /// the group row.
        /// </summary>
        public bool AddOrUpdateDeviceGroupModel(brireria.Core.Device.Model.Device.DeviceGroupModel deviceGroupModel)
        {
            // 数据库
            Brireria.Core.Device.DAL.DbAccess.DeviceGroupIndexDBAccess.Instance.AddOrUpdate(new brireria.Core.Device.DAL.DBModel.DeviceGroupIndexEntity { Id = deviceGroupModel.Id, OrderIndex = deviceGroupModel.OrderIndex });
            return _deviceGroupModelDBAccess.AddOrUpdate(brireria.Core.Device.Util.DeviceGroupModelConvert.DeviceGroupModelToDB(deviceGroupModel));
        }

        //修改分组
        public bool UpdateDeviceGroupModel(List<brireria.Core.Device.Model.Device.DeviceGroupModel> deviceGroupModel)
        {
            return _deviceGroupModelDBAccess.UpdateList(brireria.Core.Device.Util.DeviceGroupModelConvert.DeviceGroupModelToDB(deviceGroupModel));
        }

        public bool RemoveDeviceGroupModel(string id)
        {
            // The index row is deleted on a background task without waiting; the return value
            // reflects only the group row delete.
            Task.Factory.StartNew(() =>
            {
                Brireria.Core.Device.DAL.DbAccess.DeviceGroupIndexDBAccess.Instance.Delete(x => x.Id == id);
            });
            return _deviceGroupModelDBAccess.Delete(x => x.Id == id);
        }

        /// <summary>
        /// 查询分组
        /// </summary>
        public IEnumerable<brireria.Core.Device.Model.Device.DeviceGroupModel> QueryDeviceGroupModels(Func<brireria.Core.Device.Model.Device.DeviceGroupModel, bool> predicate)
        {
            // Reads groups of every type and applies the predicate in memory; each group's
            // OrderIndex comes from the first index row with the same Id, or stays as stored when
            // there is none. Returns null, not an empty sequence, when no groups exist.
            var list = _deviceGroupModelDBAccess?.Entities;
            if (list != null && list.Any())
            {
                var indexlist = Brireria.Core.Device.DAL.DbAccess.DeviceGroupIndexDBAccess.Instance.Entities;
                NLogHelper.LogDebug($"Drop 初始化 获取顺序更新分组；数量：{indexlist.Count()}");
                var result = new List<brireria.Core.Device.Model.Device.DeviceGroupModel>();
                // 获取顺序索引
                foreach (var entity in list)
                {
                    // 获取索引值
                    int? orderIndex = indexlist.FirstOrDefault(x => x.Id == entity.Id)?.OrderIndex;
                    entity.OrderIndex = orderIndex ?? entity.OrderIndex;
                    result.Add(brireria.Core.Device.Util.DeviceGroupModelConvert.DeviceGroupModelByDB(entity));
                }
                return result.Where(predicate);
            }
            return null;
        }

        public IEnumerable<brireria.Core.Device.Model.Device.DeviceGroupModel> GetDeviceGroupModels(brireria.Core.Device.Model.Device.GroupType groupType)
        {
            var groups = LoadDeviceGroupModelsFromDatabase(groupType);
            // Returns null instead of an empty list when the type has no groups, so callers must
            // check for null.
            if (groups.Count <= 0) return null;
            return groups;
        }

        /// <summary>
        /// True when another group (a different Id) of the same GroupType under the same parent Pid
        /// already has this name; excluding the group's own Id lets an edit keep its current name.
        /// </summary>
        public bool CheckGroupNameExists(brireria.Core.Device.Model.Device.DeviceGroupModel deviceGroupModel)
        {
            //修改分组时是当前分组本身
            if (_deviceGroupModelDBAccess.Select(s => s.Id != deviceGroupModel.Id && s.Pid == deviceGroupModel.Pid
                        && s.Name == deviceGroupModel.Name && s.GroupType == deviceGroupModel.GroupType).Any())
            {
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Merges a discovery result into the registry. A new serial is stored as given, with
        /// TimeOfDiscovery set to now, IsAppointIp set when its IP is in the fixed search list, and
        /// group and order taken from its database row if one exists; this branch always returns
        /// true so the caller notifies. A known serial is merged field by field into the existing
        /// instance.
        /// </summary>
        public bool UpdateDeviceModel(brireria.Core.Device.Model.Device.DeviceModel newdeviceModel)
        {
            lock (GetDeviceModelLock(newdeviceModel.Sn))
            {
                if (!_deviceModelDic.TryGetValue(newdeviceModel.Sn, out var deviceModel))
                {
                    if (_deviceDiscovery.ContainsIp(newdeviceModel.IpAddress))
                    {
                        newdeviceModel.IsAppointIp = true;
                    }
                    _deviceModelDic.TryAdd(newdeviceModel.Sn, newdeviceModel);
                    newdeviceModel.TimeOfDiscovery = DateTime.UtcNow;
                    // When a stored row exists, its group id and order index override the incoming
                    // values.
                    var dbState = _deviceModelDBAccess?.Select(x => x.Sn == newdeviceModel.Sn)?.FirstOrDefault();
                    if (dbState != null)
                    {
                        newdeviceModel.DeviceGroupId = dbState.DeviceGroupId;
                        newdeviceModel.OrderIndex = dbState.OrderIndex;
                    }

                    return true;
                }
                // The private overload takes the same lock again on this thread.
                return UpdateDeviceModel(deviceModel, newdeviceModel);
            }
        }
        /// <summary>
        /// Copies changed discovery fields into the stored model and advances its status: Offline
        /// or conflict states become OnlineNotLogged when the IP is valid and uncontested, stale
        /// tokens are cleared, and complete login data promotes the device to OnlineLogged. Returns
        /// true when anything changed; the row is then updated, restart tracking runs and
        /// DeviceStatusChanged is published. TimeOfDiscovery is refreshed on every call. Status is
        /// written directly here, so DeviceDiscoveryCallback invokes the change callback.
        /// </summary>
        private bool UpdateDeviceModel(brireria.Core.Device.Model.Device.DeviceModel oldDeviceModel, brireria.Core.Device.Model.Device.DeviceModel newdeviceModel)
        {
            lock (GetDeviceModelLock(newdeviceModel.Sn))
            {
                var oldDeviceSnapShot = oldDeviceModel.Copy();
                bool result = false;
                // The previous IP is kept so that devices left on it can be woken for auto-login
                // if this device moves away.
                var oldIp = oldDeviceModel.IpAddress;

                //是否是制定ip
                if (!oldDeviceModel.IsAppointIp && _deviceDiscovery.ContainsIp(newdeviceModel.IpAddress))
                {
                    // A discovery merge only sets IsAppointIp, never clears it.
                    oldDeviceModel.IsAppointIp = true;
                    result = true;
                }

                //屏幕高度
                if (oldDeviceModel.DisplayHeight != newdeviceModel.DisplayHeight)
                {
                    oldDeviceModel.DisplayHeight = newdeviceModel.DisplayHeight;
                    result = true;
                }

                // 动态 Key 更新，避免设备重启后密钥变化导致 ACL 拦截
                if (!string.Equals(oldDeviceModel.Key, newdeviceModel.Key, StringComparison.Ordinal) &&
                    !string.IsNullOrWhiteSpace(newdeviceModel.Key))
                {
                    // A blank incoming key is ignored, so a discovery packet without one cannot
                    // erase the stored key.
                    NLogHelper.LogInfo(LogModuleType.Device, $"设备更新状态：{oldDeviceModel.Sn} Key 变化 {oldDeviceModel.Key} -> {newdeviceModel.Key}");
                    oldDeviceModel.Key = newdeviceModel.Key;
                    result = true;
                }

                //屏幕宽度
                if (oldDeviceModel.DisplayWidth != newdeviceModel.DisplayWidth)
                {
                    oldDeviceModel.DisplayWidth = newdeviceModel.DisplayWidth;
                    result = true;
                }
                //最大宽度
                if (oldDeviceModel.MaxWidth != newdeviceModel.MaxWidth && newdeviceModel.MaxWidth > 0)
                {
                    // A MaxWidth of 0 or less in the incoming data counts as missing and is
                    // ignored.
                    oldDeviceModel.MaxWidth = newdeviceModel.MaxWidth;
                    result = true;
                }
                // With an address list, the stored IP moves to the incoming one when the stored IP
                // is no longer listed. When both are listed, it moves only if the incoming
                // interface ranks better in GetDeviceConnectTypeRank, or ranks equal with a lower
                // priority value.
                if (newdeviceModel.IpBeans != null && newdeviceModel.IpBeans.Count > 0)
                {
                    oldDeviceModel.IpBeans = newdeviceModel.IpBeans;
                    //获取老地址
                    InternetAddressBean? oldIpAddressBean = newdeviceModel.IpBeans.FirstOrDefault(x => x.ip == oldDeviceModel.IpAddress);
                    InternetAddressBean? curIpAddressBean = newdeviceModel.IpBeans.FirstOrDefault(x => x.ip == newdeviceModel.IpAddress);
                    if (curIpAddressBean != null)
                    {

                        if (oldIpAddressBean == null)
                        {
                            oldDeviceModel.IpAddress = newdeviceModel.IpAddress;
                            result = true;

                        }
                        else if (oldDeviceModel.IpAddress != newdeviceModel.IpAddress)
                        {
                            var oldRank = GetDeviceConnectTypeRank(oldIpAddressBean.type);
                            var curRank = GetDeviceConnectTypeRank(curIpAddressBean.type);
                            // Example: stored IP on WLAN (rank 1) and incoming on ETH0 (rank 0): 1
                            // > 0, so switch. Both on ETH0 with priorities 2 and 1: ranks tie and
                            // 2 > 1, so switch. Stored on ETH0 and incoming on WLAN: stay.
                            if (oldRank > curRank || (oldRank == curRank && oldIpAddressBean.priority > curIpAddressBean.priority))
                            {
                                oldDeviceModel.IpAddress = newdeviceModel.IpAddress;
                                result = true;
                            }
                        }
                    }
                    else
                    {
                        // The incoming IP is missing from its own list; the stored IP is replaced
                        // only if it is not listed either, and the mismatch is logged.
                        if (oldIpAddressBean == null && oldDeviceModel.IpAddress != newdeviceModel.IpAddress)
                        {
                            oldDeviceModel.IpAddress = newdeviceModel.IpAddress;
                            result = true;
                        }
                        NLogHelper.LogInfo(LogModuleType.Device, $"设备更新状态：{newdeviceModel.Sn} 数据中ipList 数据异常 {iJsonConvert.SerializeObject(newdeviceModel.IpBeans)}  curIp {newdeviceModel.IpAddress}");
                    }
                }
                // 无 ipBeans 时直接比较 IP
                else
                {
                    NLogHelper.LogDebug(LogModuleType.Device, "ipBeans为空，走老逻辑");
                    // Without an address list, a different incoming IP always replaces the stored
                    // one.
                    if (oldDeviceModel.IpAddress != newdeviceModel.IpAddress)
                    {
                        oldDeviceModel.IpAddress = newdeviceModel.IpAddress;
                        result = true;
                    }
                }
                //别名
                if (oldDeviceModel.AliasName != newdeviceModel.AliasName)
                {
                    oldDeviceModel.AliasName = newdeviceModel.AliasName;
                    result = true;
                }

                // UDP -> IPNotSet -> ARP -> OnlineNotLogged/OnlineLogged 状态推进
                // arp 状态更新
                if (oldDeviceModel.IsIpValid != newdeviceModel.IsIpValid)
                {
                    // ARP/发现链路实时上报的有效性仅表示网络层存活，
                    // 登录有效性必须由 HTTP/UDP 验证链路回填。
                    if (!oldDeviceModel.IsIpValid && newdeviceModel.IsIpValid)
                    {
                        // Discovery can lower IsIpValid but never raise it: a false-to-true change
                        // is refused here, and only the HTTP validation result or the cache-based
                        // branches of DeviceDiscoveryCallback set it back to true.
                        NLogHelper.LogInfo(LogModuleType.Device, $"UDP状态推进拦截: sn={oldDeviceModel.Sn}, ip={oldDeviceModel.IpAddress}, currentStatus={oldDeviceModel.Status}, oldIsIpValid={oldDeviceModel.IsIpValid}, incomingIsIpValid={newdeviceModel.IsIpValid}, reason=KeepInvalidUntilValidatorPass");
                    }
                    else if (newdeviceModel.IsIpValid && HasSameIpPeerInDeviceList(oldDeviceModel.IpAddress))
                    {
                        NLogHelper.LogInfo(LogModuleType.Device, $"UDP状态推进拦截: sn={oldDeviceModel.Sn}, ip={oldDeviceModel.IpAddress}, currentStatus={oldDeviceModel.Status}, reason=SameIpConflict");
                    }
                    else
                    {
                        oldDeviceModel.IsIpValid = newdeviceModel.IsIpValid;
                        result = true;
                    }
                }

                // hasSameIpPeer is true when the stored IP is valid and no other active device
                // shares it; every status promotion below requires it.
                var hasSameIpPeer = oldDeviceModel.IsIpValid && !HasSameIpPeerInDeviceList(oldDeviceModel.IpAddress);
                if (hasSameIpPeer
                    && (oldDeviceModel.Status == brireria.Core.Device.Model.Device.DeviceStatus.Offline
                        || (oldDeviceModel.IpAddress != null
                            && (oldDeviceModel.Status == brireria.Core.Device.Model.Device.DeviceStatus.IPConflict
                                || oldDeviceModel.Status == brireria.Core.Device.Model.Device.DeviceStatus.IPNotSet))))
                {
                    // Example: an Offline device with IsIpValid true and no other device on its IP
                    // becomes OnlineNotLogged on its next discovery, and the incoming IP is stored
                    // again; with IsIpValid false it stays Offline until validation passes.
                    oldDeviceModel.IpAddress = newdeviceModel.IpAddress;
                    oldDeviceModel.Status = brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged;
                    NLogHelper.LogDebug(LogModuleType.Device, $"设备更新状态：{oldDeviceModel.Sn} 离线>>在线未登录");
                    result = true;
                }

                //在线但是有token，需重新登录，防止设备重启等导致登录信息丢失
                if (!string.IsNullOrWhiteSpace(oldDeviceModel.Token))
                {
                    // The token is cleared when a reboot or reset action is running, or when the
                    // previous merge was over 45 s ago, because TimeOfDiscovery is only refreshed
                    // at the end of this method. Example: a last merge 50 s ago gives 50000 >
                    // 45000, so the token is dropped and an OnlineLogged device returns to
                    // OnlineNotLogged.
                    var needTokenClean = IsNeedReLogin(oldDeviceModel.Sn) ||
                                         Math.Round(DateTime.UtcNow.Subtract(oldDeviceModel.TimeOfDiscovery).TotalMilliseconds) >
                                         AUTO_LOGIN_TIME;
                    if (needTokenClean)
                    {
                        oldDeviceModel.Token = null;
                        if (hasSameIpPeer
                            && oldDeviceModel.Status != brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged
                            && oldDeviceModel.Status != brireria.Core.Device.Model.Device.DeviceStatus.IPConflict
                            && oldDeviceModel.Status != brireria.Core.Device.Model.Device.DeviceStatus.IPNotSet)
                        {
                            oldDeviceModel.Status = brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged;
                            NLogHelper.LogDebug(LogModuleType.Device, $"设备更新状态：{oldDeviceModel.Sn} 离线超过45s>>在线未登录");
                            result = true;
                        }
                    }
                }

                //需要确保https端口、token、密码、登录配置信息获取、版本号获取、当前语言区域跟设备的一致
                if (hasSameIpPeer
                    && oldDeviceModel.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged
                    && oldDeviceModel.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS &&
                    !String.IsNullOrWhiteSpace(oldDeviceModel.Token) &&
                    !String.IsNullOrWhiteSpace(oldDeviceModel.Password) &&
                    oldDeviceModel.SFConfig != null &&
                    oldDeviceModel.Version != null && GetDeviceAction(oldDeviceModel.Sn) == DeviceAction.None)
                {
                    //检测系统语言是否改变
                    var languageChanged = !oldDeviceModel.IsSupportCurrentRegion();
                    // OnlineLogged is reached only from OnlineNotLogged with the default HTTPS
                    // entrance port, a token, a password, capability and version data, no running
                    // action and a supported region; since a cleared token fails this test, one
                    // merge cannot both expire and restore a login.
                    if (!languageChanged)
                    {
                        oldDeviceModel.Status = brireria.Core.Device.Model.Device.DeviceStatus.OnlineLogged;
                        NLogHelper.LogDebug(LogModuleType.Device, $"设备更新状态：{oldDeviceModel.Sn} 在线未登录>>在线已登录");
                        result = true;
                    }
                }
                if (!hasSameIpPeer)
                {
                    NLogHelper.LogDebug(LogModuleType.Device, $"UDP状态推进已跳过: sn={oldDeviceModel.Sn}, ip={oldDeviceModel.IpAddress}, isIpValid={oldDeviceModel.IsIpValid}");
                }
                //在线未登录、有密码且开启自动登录时记录日志
                if (oldDeviceModel.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged && !string.IsNullOrWhiteSpace(oldDeviceModel.Password) && oldDeviceModel.AutoLogin)
                {
                    NLogHelper.LogDebug(LogModuleType.Device, $"设备更新状态 {oldDeviceModel.Sn} will auto login");
                }

                //https端口
                if (oldDeviceModel.TerminalEntrancePortHttps != newdeviceModel.TerminalEntrancePortHttps)
                {
                    // Port fields are merged after the promotion checks, so those checks see the
                    // port stored before this merge.
                    oldDeviceModel.TerminalEntrancePortHttps = newdeviceModel.TerminalEntrancePortHttps;
                    result = true;
                }
                //设备系统socket端口
                if (oldDeviceModel.TcpPort != newdeviceModel.TcpPort)
                {
                    oldDeviceModel.TcpPort = newdeviceModel.TcpPort;
                    result = true;
                }
                //设备配置端口
                if (oldDeviceModel.SyssetTcpPort != newdeviceModel.SyssetTcpPort)
                {
                    oldDeviceModel.SyssetTcpPort = newdeviceModel.SyssetTcpPort;
                    result = true;
                }

                // ftp端口号
                if (oldDeviceModel.FtpPort != newdeviceModel.FtpPort)
                {
                    oldDeviceModel.FtpPort = newdeviceModel.FtpPort;
                    result = true;
                }

                // sysset-ftp端口
                if (oldDeviceModel.SyssetFtpPort != newdeviceModel.SyssetFtpPort)
                {
                    oldDeviceModel.SyssetFtpPort = newdeviceModel.SyssetFtpPort;
                    result = true;
                }


                //密码保护类型
                if (oldDeviceModel.Privacy != newdeviceModel.Privacy)
                {
                    oldDeviceModel.Privacy = newdeviceModel.Privacy;
                    result = true;
                }
                //固件平台类型
                if (oldDeviceModel.Platform != newdeviceModel.Platform)
                {
                    oldDeviceModel.Platform = newdeviceModel.Platform;
                    result = true;
                }

                //产品名称
                if (oldDeviceModel.ProductName != newdeviceModel.ProductName)
                {
                    oldDeviceModel.ProductName = newdeviceModel.ProductName;
                    result = true;
                }

                // 机型ID
                if (oldDeviceModel.ModelId != newdeviceModel.ModelId && newdeviceModel.ModelId > 0)
                {
                    // A ModelId of 0 or less from discovery is ignored.
                    oldDeviceModel.ModelId = newdeviceModel.ModelId;
                    result = true;
                }

                //设备基础信息更新，发布更新事件
                oldDeviceModel.TimeOfDiscovery = DateTime.UtcNow;
                // TimeOfDiscovery was refreshed just above whether or not anything changed; that
                // is what keeps GetLastUdpActivityTime current for DeviceOfflineCheck.
                if (result)
                {
                    NLogHelper.LogInfo(LogModuleType.Device, $"设备更新状态：{oldDeviceModel.Sn} 检测到变化发布设备状态变更");
                    // Discovery changes are written synchronously while the device lock is held.
                    _deviceModelDBAccess.UpdateIfExist(Util.DeviceModelConvert.DeviceModelToDB(oldDeviceModel));
                    HandleRestartStatusOnDeviceStatusChanged(oldDeviceModel, oldDeviceSnapShot);
                    //发布状态改变
                    MessageCenter.Instance.Publish(this,
                        new MessageEventArgs("DeviceStatusChanged", oldDeviceModel, oldDeviceSnapShot),
                        DeviceStatusChangedDispatcherPriority);

                    MessageCenter.Instance.Publish(this,
                        new MessageEventArgs("DeviceStatusChanged" + oldDeviceModel.Sn, oldDeviceModel, oldDeviceSnapShot),
                        DeviceStatusChangedDispatcherPriority);
                }

                // After the device leaves an IP, the devices remaining there may no longer be in
                // conflict, so they are checked for an auto-login wake-up.
                if (!string.IsNullOrWhiteSpace(oldIp)
                    && !string.Equals(oldIp, oldDeviceModel.IpAddress, StringComparison.OrdinalIgnoreCase))
                {
                    TryNotifySameIpConflictResolvedForAutoLogin(oldIp);
                }

                return result;
            }
        }

        /// <summary>
        /// Lower rank is preferred: ETH0 0, WLAN 1, AP 2, USB 3, any other type 4.
        /// </summary>
        private static int GetDeviceConnectTypeRank(brireria.Core.Device.Model.Device.DeviceConnectType type)
        {
            return type switch
            {
                brireria.Core.Device.Model.Device.DeviceConnectType.ETH0 => 0,
                brireria.Core.Device.Model.Device.DeviceConnectType.WLAN => 1,
                brireria.Core.Device.Model.Device.DeviceConnectType.AP => 2,
                brireria.Core.Device.Model.Device.DeviceConnectType.USB => 3,
                _ => 4
            };
        }

        /// <summary>
        /// TCP completion handler: a Screen login updates the business-connection flag, any other
        /// login type updates the configuration-connection flag, and the flag is true only for
        /// Success. The update stays in memory and publishes a change without touching the status.
        /// </summary>
        private void TcpConnectStatusRefresh(string sn, Brireria.Core.Device.Util.TcpConnectErrorCode tcpConnectError, Brireria.Core.Device.Util.LoginType loginType)
        {
            var updateModel = new brireria.Core.Device.Model.Device.DeviceUpdateModel();
            if (loginType == Brireria.Core.Device.Util.LoginType.Screen)
            {
                updateModel.IsBizLogicConnected = tcpConnectError == Brireria.Core.Device.Util.TcpConnectErrorCode.Success;
            }
            else
            {
                updateModel.IsSyssetConnected = tcpConnectError == Brireria.Core.Device.Util.TcpConnectErrorCode.Success;
            }
            UpdateDeviceStatusInfo(sn, updateModel, updateDb: false);
        }

        #region 设备操作状态


        /// <summary>
        /// Replaces any earlier listener; only one is kept.
        /// </summary>
        public void UpdateDeviceActionChangeListener(DeviceActionChangeCallback deviceActionChange)
        {
            _deviceActionChangeCallback = deviceActionChange;
        }

        /// <summary>
        /// The action is stored before the listener is dispatched to the UI thread, so
        /// GetDeviceAction already returns the new value when the listener runs.
        /// </summary>
        public void UpdateDeviceAction(string sn, brireria.Core.Device.Model.Device.DeviceAction deviceAction)
        {
            _deviceActionDic[sn] = deviceAction;
            TaskAsyncHelper.ToUiDispatcher(() =>
            {
                _deviceActionChangeCallback?.Invoke(sn, deviceAction);
            });
        }

        public brireria.Core.Device.Model.Device.DeviceAction GetDeviceAction(string sn)
        {
            return _deviceActionDic.GetValueOrDefault(sn, brireria.Core.Device.Model.Device.DeviceAction.None);
        }

        /// <summary>
        /// True while an UpgradeReboot, ScreenReboot or Reset action is recorded; both token-expiry
        /// checks use it, and a plain Reboot does not count.
        /// </summary>
        private bool IsNeedReLogin(string sn)
        {
            return new List<Model.Device.DeviceAction>
            {
                Model.Device.DeviceAction.UpgradeReboot,
                Model.Device.DeviceAction.ScreenReboot,
                Model.Device.DeviceAction.Reset
            }.Contains(GetDeviceAction(sn));
        }

        #endregion

        #region 设备重启状态跟踪

        /// <summary>
        /// 处理设备重启消息
        /// </summary>
        private void OnDeviceRestarting(object sender, MessageEventArgs message)
        {
            // The Restarting message carries the serial as its Data, and other payload types are
            // ignored; the device enters the restart list with a 120 s timer and its action
            // becomes Reboot.
            var deviceSn = message.Data as string;
            if (!String.IsNullOrEmpty(deviceSn))
            {
                AddRestartingDevice(deviceSn);
                UpdateDeviceAction(deviceSn, DeviceAction.Reboot);
            }
        }

        /// <summary>
        /// 当设备状态变化时，检查是否需要从重启列表中移除
        /// </summary>
        private void HandleRestartStatusOnDeviceStatusChanged(brireria.Core.Device.Model.Device.DeviceModel deviceModel, brireria.Core.Device.Model.Device.DeviceModel oldDeviceModel)
        {
            // Runs after each published change from UpdateDeviceStatusInfo and the private
            // UpdateDeviceModel, with the previous state as oldDeviceModel. Restart membership is
            // read under _restartLock and acted on after it, and each branch asks the UI to
            // refresh through MainRouterMessage.
            bool isRestartingBefore = false;
            DateTime restartStartAt = DateTime.MinValue;
            lock (_restartLock)
            {
                isRestartingBefore = _restartingDevices.ContainsKey(deviceModel.Sn);
                if (isRestartingBefore)
                {
                    restartStartAt = _restartingDevices[deviceModel.Sn];
                }
            }
            NLogHelper.LogDebug(
                $"重启状态变更检查 sn={deviceModel.Sn}, action={GetDeviceAction(deviceModel.Sn)}, oldStatus={oldDeviceModel.Status}, newStatus={deviceModel.Status}, isRestarting={isRestartingBefore}, restartStartAt={restartStartAt:O}");

            // 1. 完成恢复路径优先：重启中若已回到可用状态，立即结束重启计时与重启状态。
            // 该分支必须前置，避免 2 分钟计时回调先抢先触发兜底。
            if (isRestartingBefore &&
                (deviceModel.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineLogged ||
                 deviceModel.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineNotLogged))
            {
                // Measured in local time, to match the DateTime.Now stamp set in
                // AddRestartingDevice.
                double elapsedSeconds = restartStartAt == DateTime.MinValue
                    ? -1
                    : (DateTime.Now - restartStartAt).TotalSeconds;
                NLogHelper.LogInfo(
                    $"设备{deviceModel.Sn}重启完成并已上线，从重启列表中移除，重启窗口耗时={elapsedSeconds:F1}s");
                // Recovery takes precedence: reaching either online state while listed ends the
                // restart, stops the timer and resets the action to None.
                RemoveRestartingDevice(deviceModel.Sn);
                UpdateDeviceAction(deviceModel.Sn, DeviceAction.None);

                // 发布消息通知更新整机工作状态
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    MessageCenter.Instance.Publish(this, new MessageEventArgs("MainRouterMessage", ""), DispatcherPriority.DataBind);
                }, DispatcherPriority.Background);
            }
            // 2. 离线进入重启窗口：仅重启动作执行中进入离线时加入重启列表，并由 120s 计时器作为兜底监控。
            else if (GetDeviceAction(deviceModel.Sn) == DeviceAction.Reboot
                     && deviceModel.Status == brireria.Core.Device.Model.Device.DeviceStatus.Offline
                     && oldDeviceModel.Status != brireria.Core.Device.Model.Device.DeviceStatus.Offline)
            {
                // Going Offline from any other state while the action is Reboot opens the restart
                // window; a device that is already listed keeps its first start time.
                NLogHelper.LogInfo(
                    $"设备{deviceModel.Sn}重启离线，添加到重启列表中，oldStatus={oldDeviceModel.Status}, newStatus={deviceModel.Status}");
                AddRestartingDevice(deviceModel.Sn);

                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    MessageCenter.Instance.Publish(this, new MessageEventArgs("MainRouterMessage", ""), DispatcherPriority.DataBind);
                }, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// 添加设备到重启列表
        /// </summary>
        private void AddRestartingDevice(string deviceSn)
        {
            // A serial already in the list keeps its original start time and timer; only a new
            // entry starts the 120 s timer.
            lock (_restartLock)
            {
                // 添加重启状态和时间戳
                if (!_restartingDevices.ContainsKey(deviceSn))
                {
                    _restartingDevices[deviceSn] = DateTime.Now;
                    NLogHelper.LogInfo(
                        $"设备{deviceSn}添加到重启列表，启动{RestartWaitTimeoutSeconds}秒计时器。当前重启设备数：{_restartingDevices.Count}，startAt={_restartingDevices[deviceSn]:O}");
                    StartDeviceRestartTimer(deviceSn);
                }
                else
                {
                    NLogHelper.LogInfo(
                        $"设备{deviceSn}已在重启列表中，忽略重复添加。startAt={_restartingDevices[deviceSn]:O}");
                }
            }
        }

        /// <summary>
        /// 从重启列表中移除设备
        /// </summary>
        private void RemoveRestartingDevice(string deviceSn)
        {
            // The serial's timer is stopped only when the serial was listed; this also runs from
            // that timer's own Elapsed handler, under the same re-entrant lock.
            lock (_restartLock)
            {
                if (_restartingDevices.Remove(deviceSn))
                {
                    // 同时停止对应的定时器
                    StopDeviceRestartTimer(deviceSn);
                    NLogHelper.LogInfo($"设备{deviceSn}从重启列表中移除。剩余重启设备数：{_restartingDevices.Count}");
                }
            }
        }

        /// <summary>
        /// 清除所有重启状态和定时器
        /// </summary>
        private void ClearAllRestartingDevices()
        {
            // Timers are stopped and disposed from a copy of the collection, then both maps are
            // emptied; the finalizer calls this.
            lock (_restartLock)
            {
                // 停止并释放所有定时器
                foreach (var timer in new List<System.Timers.Timer>(_deviceRestartTimers.Values))
                {
                    timer.Stop();
                    timer.Dispose();
                }
                _deviceRestartTimers.Clear();
                _restartingDevices.Clear();
                NLogHelper.LogInfo("已清除所有设备的重启状态和计时器");
            }
        }

        /// <summary>
        /// 启动设备重启计时器（一次性定时器）
        /// 使用后台线程定时器，避免主线程负载高时Dispatcher消息排队导致定时器被无限推迟
        /// </summary>
        private void StartDeviceRestartTimer(string deviceSn)
        {
            // Creates a one-shot 120 s System.Timers.Timer (AutoReset false) that fires on a
            // thread pool thread, after stopping and disposing any existing timer for the serial.
            lock (_restartLock)
            {
                // 如果已有计时器，先停止
                if (_deviceRestartTimers.TryGetValue(deviceSn, out var existingTimer))
                {
                    existingTimer.Stop();
                    existingTimer.Dispose();
                }

                // System.Timers.Timer 是线程池定时器，不受主线程 Dispatcher 负载影响
                var timer = new System.Timers.Timer(TimeSpan.FromSeconds(RestartWaitTimeoutSeconds).TotalMilliseconds)
                {
                    AutoReset = false
                };
                timer.Elapsed += (s, e) =>
                {
                    lock (_restartLock)
                    {
                        // The timer can still fire after recovery removed the device; this
                        // membership check turns such a late firing into a no-op.
                        if (_restartingDevices.ContainsKey(deviceSn))
                        {
                            var elapsedSeconds = (DateTime.Now - _restartingDevices[deviceSn]).TotalSeconds;
                            NLogHelper.LogInfo(
                                $"设备{deviceSn}重启等待{RestartWaitTimeoutSeconds}秒超时，从重启列表中移除，elapsed={elapsedSeconds:F1}s");
                            // Timeout path: the device leaves the restart list and its action is
                            // reset to None even though it has not been seen online.
                            RemoveRestartingDevice(deviceSn);
                            UpdateDeviceAction(deviceSn, DeviceAction.None);

                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                MessageCenter.Instance.Publish(this, new MessageEventArgs("MainRouterMessage", ""), DispatcherPriority.DataBind);
                            }, DispatcherPriority.Background);
                        }
                    }
                };

                _deviceRestartTimers[deviceSn] = timer;
                timer.Start();

                NLogHelper.LogInfo($"设备{deviceSn}的{RestartWaitTimeoutSeconds}秒重启计时器已启动（使用后台线程定时器，不依赖UI线程）");
            }
        }

        /// <summary>
        /// 停止设备重启计时器
        /// </summary>
        private void StopDeviceRestartTimer(string deviceSn)
        {
            lock (_restartLock)
            {
                if (_deviceRestartTimers.TryGetValue(deviceSn, out var timer))
                {
                    timer.Stop();
                    timer.Dispose();
                    _deviceRestartTimers.Remove(deviceSn);
                    NLogHelper.LogInfo($"设备{deviceSn}的重启计时器已停止");
                }
            }

        }

        /// <summary>
        /// 检查设备是否处于重启状态
        /// </summary>
        /// <param name="deviceSn">设备序列号</param>
        /// <returns>true: 设备正在重启 | false: 设备未在重启</returns>
        public bool IsDeviceRestarting(string deviceSn)
        {
            // A blank serial never counts as restarting.
            if (string.IsNullOrEmpty(deviceSn))
                return false;

            lock (_restartLock)
            {
                return _restartingDevices.ContainsKey(deviceSn);
            }
        }

        #endregion

        /// <summary>
        /// 语言/系统区域变化后，校正已登录设备的运行态。
        /// </summary>
        public void UpdateLoginStateFromLanguage()
        {
            // Walks the live dictionary and moves each OnlineLogged device whose region is no
            // longer supported to OnlineNotLogged through UpdateDeviceStatusInfo, which notifies
            // the callback. As a status-only change, it is not saved despite the default updateDb
            // true.
            foreach (var device in _deviceModelDic.Values)
            {
                // 区域不再受支持：已登录 → 未登录
                if (device.Status == Model.Device.DeviceStatus.OnlineLogged && !device.IsSupportCurrentRegion())
                {
                    UpdateDeviceStatusInfo(device.Sn, new brireria.Core.Device.Model.Device.DeviceUpdateModel
                    {
                        DeviceStatus = Model.Device.DeviceStatus.OnlineNotLogged
                    });
                }

                // 区域恢复支持不直接提升为已登录，由设备重新获取登录能力信息后再决策
            }
        }
    }
}
