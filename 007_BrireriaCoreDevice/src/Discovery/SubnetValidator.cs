/*
 * Decides whether an IPv4 address lies in the same subnet as any of the machine's own IPv4
 * addresses. A snapshot of the addresses and masks of every interface that is up is built lazily
 * under a lock and reused until a NetworkChange event marks it dirty. Each rebuild gets a higher
 * version number and empties the per-address result cache. Cached results are trusted only when
 * their version equals the current snapshot's, so answers computed against an older snapshot are
 * ignored. Every step is logged with its elapsed time.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Brireria.Base.Log;

namespace brireria.Core.Device.Discovery
{
    /// <summary>
    /// 子网验证器实现
    /// </summary>
    public class SubnetValidator : ISubnetValidator
    {
        private readonly object _snapshotLock = new object();
        /// <summary>
        /// Keyed by the address text as passed in, not by the parsed address, and compared
        /// case-insensitively.
        /// </summary>
        private readonly ConcurrentDictionary<string, CachedSubnetResult> _subnetResultCache = new ConcurrentDictionary<string, CachedSubnetResult>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Starts true so the first lookup builds a snapshot; volatile so a flag set on a network
        /// event thread is seen by lookup threads without taking the lock.
        /// </summary>
        private volatile bool _networkSnapshotDirty = true;
        /// <summary>
        /// Changed only through Interlocked.Increment inside the lock, so the first snapshot gets
        /// version 1.
        /// </summary>
        private long _snapshotVersion;
        private SubnetSnapshot _currentSnapshot;

        private sealed class CachedSubnetResult
        {
            public CachedSubnetResult(long snapshotVersion, bool isInSubnet)
            {
                SnapshotVersion = snapshotVersion;
                IsInSubnet = isInSubnet;
            }

            public long SnapshotVersion { get; }
            public bool IsInSubnet { get; }
        }

        private sealed class SubnetSnapshot
        {
            public SubnetSnapshot(long version, int totalNicCount, int activeNicCount, SubnetInfo[] subnets)
            {
                Version = version;
                TotalNicCount = totalNicCount;
                ActiveNicCount = activeNicCount;
                Subnets = subnets;
            }

            public long Version { get; }
            public int TotalNicCount { get; }
            public int ActiveNicCount { get; }
            public SubnetInfo[] Subnets { get; }
        }

        private sealed class SubnetInfo
        {
            public SubnetInfo(string nicName, IPAddress localIp, IPAddress mask)
            {
                NicName = nicName;
                LocalIp = localIp;
                Mask = mask;
            }

            public string NicName { get; }
            public IPAddress LocalIp { get; }
            public IPAddress Mask { get; }
        }

        public SubnetValidator()
        {
            // The handlers only set the dirty flag; the rebuild itself waits until the next lookup
            // calls GetOrBuildSnapshot.
            NetworkChange.NetworkAddressChanged += (_, _) => MarkSnapshotDirty("AddressChanged");
            NetworkChange.NetworkAvailabilityChanged += (_, _) => MarkSnapshotDirty("AvailabilityChanged");
        }

        public bool IsIpInLocalSubnet(string ipAddress)
        {
            var startAt = DateTime.UtcNow;
            if (!IPAddress.TryParse(ipAddress, out var targetIp))
            {
                NLogHelper.LogInfo(LogModuleType.Device_Config, $"UDP验证阶段: 网段判断-解析IP失败 ip={ipAddress}, elapsedMs={(DateTime.UtcNow - startAt).TotalMilliseconds:F1}");
                return false;
            }

            // Loopback and non-IPv4 addresses, such as IPv6, answer false before any snapshot
            // work.
            if (targetIp.AddressFamily != AddressFamily.InterNetwork || IPAddress.IsLoopback(targetIp))
            {
                NLogHelper.LogInfo(LogModuleType.Device_Config, $"UDP验证阶段: 网段判断-地址族不支持 ip={ipAddress}, elapsedMs={(DateTime.UtcNow - startAt).TotalMilliseconds:F1}");
                return false;
            }

            var snapshot = GetOrBuildSnapshot(ipAddress, startAt);
            // The version test matters because the cache may hold an entry written by a thread
            // still using an older snapshot after a rebuild cleared the cache.
            if (_subnetResultCache.TryGetValue(ipAddress, out var cached) && cached.SnapshotVersion == snapshot.Version)
            {
                NLogHelper.LogInfo(LogModuleType.Device_Config, $"UDP验证阶段: 网段判断-缓存命中 ip={ipAddress}, result={cached.IsInSubnet}, snapshotVersion={snapshot.Version}, elapsedMs={(DateTime.UtcNow - startAt).TotalMilliseconds:F1}");
                return cached.IsInSubnet;
            }

            int checkedIpv4Count = 0;
            // Stops at the first matching subnet; checkedIpv4Count counts subnets tried so far,
            // while checkedNic in the log is the active interface count.
            foreach (var subnet in snapshot.Subnets)
            {
                checkedIpv4Count++;
                if (IsInSubnet(targetIp, subnet.LocalIp, subnet.Mask))
                {
                    _subnetResultCache[ipAddress] = new CachedSubnetResult(snapshot.Version, true);
                    NLogHelper.LogInfo(LogModuleType.Device_Config, $"UDP验证阶段: 网段判断-命中子网 ip={ipAddress}, nic={subnet.NicName}, localIp={subnet.LocalIp}, elapsedMs={(DateTime.UtcNow - startAt).TotalMilliseconds:F1}, checkedNic={snapshot.ActiveNicCount}, checkedIpv4={checkedIpv4Count}, snapshotVersion={snapshot.Version}");
                    return true;
                }
            }

            // A miss is cached too, so repeated lookups of an address outside every subnet skip
            // the loop until the next rebuild.
            _subnetResultCache[ipAddress] = new CachedSubnetResult(snapshot.Version, false);
            NLogHelper.LogInfo(LogModuleType.Device_Config, $"UDP验证阶段: 网段判断-未命中 ip={ipAddress}, elapsedMs={(DateTime.UtcNow - startAt).TotalMilliseconds:F1}, checkedNic={snapshot.ActiveNicCount}, checkedIpv4={checkedIpv4Count}, snapshotVersion={snapshot.Version}");
            return false;
        }

        private void MarkSnapshotDirty(string reason)
        {
            _networkSnapshotDirty = true;
            NLogHelper.LogInfo(LogModuleType.Device_Config, $"UDP验证阶段: 网段判断-检测到网络变化 reason={reason}, action=MarkSnapshotDirty");
        }

        private SubnetSnapshot GetOrBuildSnapshot(string ipAddress, DateTime startAt)
        {
            var cached = _currentSnapshot;
            // Fast path without the lock; reading _currentSnapshot into a local first means the
            // object returned is the one just tested.
            if (!_networkSnapshotDirty && cached != null)
            {
                NLogHelper.LogInfo(LogModuleType.Device_Config, $"UDP验证阶段: 网段判断-复用网卡快照 ip={ipAddress}, snapshotVersion={cached.Version}, elapsedMs={(DateTime.UtcNow - startAt).TotalMilliseconds:F1}");
                return cached;
            }

            lock (_snapshotLock)
            {
                // Rechecked inside the lock so threads that waited while another thread rebuilt
                // reuse its snapshot instead of building again.
                cached = _currentSnapshot;
                if (!_networkSnapshotDirty && cached != null)
                {
                    NLogHelper.LogInfo(LogModuleType.Device_Config, $"UDP验证阶段: 网段判断-复用网卡快照 ip={ipAddress}, snapshotVersion={cached.Version}, elapsedMs={(DateTime.UtcNow - startAt).TotalMilliseconds:F1}");
                    return cached;
                }

                var buildStartAt = DateTime.UtcNow;
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                var snapshots = new System.Collections.Generic.List<SubnetInfo>();
                int activeNicCount = 0;
                foreach (var networkInterface in networkInterfaces)
                {
                    if (networkInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        activeNicCount++;
                        foreach (var unicast in networkInterface.GetIPProperties().UnicastAddresses)
                        {
                            // Only IPv4 addresses with a known mask are kept; an interface with
                            // two IPv4 addresses adds two entries.
                            if (unicast.Address.AddressFamily == AddressFamily.InterNetwork && unicast.IPv4Mask != null)
                            {
                                snapshots.Add(new SubnetInfo(networkInterface.Name, unicast.Address, unicast.IPv4Mask));
                            }
                        }
                    }
                }

                var version = Interlocked.Increment(ref _snapshotVersion);
                // TotalNicCount includes interfaces that are down, while ActiveNicCount counts
                // only those that are up.
                cached = new SubnetSnapshot(version, networkInterfaces.Length, activeNicCount, snapshots.ToArray());
                _currentSnapshot = cached;
                _networkSnapshotDirty = false;
                // Clearing drops results from the old snapshot; any late entries written
                // afterwards carry an old version and are ignored by the lookup.
                _subnetResultCache.Clear();

                NLogHelper.LogInfo(LogModuleType.Device_Config, $"UDP验证阶段: 网段判断-网卡快照刷新完成 ip={ipAddress}, snapshotVersion={version}, nicCount={networkInterfaces.Length}, activeNic={activeNicCount}, ipv4SubnetCount={snapshots.Count}, elapsedMs={(DateTime.UtcNow - buildStartAt).TotalMilliseconds:F1}");
                return cached;
            }
        }

        /// <summary>
        /// 验证指定IP是否与本机IP在同一子网
        /// </summary>
        public static bool IsInSubnet(IPAddress targetIp, IPAddress localIp, IPAddress subnetMask)
        {
            var targetBytes = targetIp.GetAddressBytes();
            var localBytes = localIp.GetAddressBytes();
            var maskBytes = subnetMask.GetAddressBytes();

            // Any non-IPv4 argument gives false rather than a partial comparison.
            if (targetBytes.Length != 4 || localBytes.Length != 4 || maskBytes.Length != 4)
            {
                return false;
            }

            for (int i = 0; i < 4; i++)
            {
                if ((targetBytes[i] & maskBytes[i]) != (localBytes[i] & maskBytes[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
