/*
 * Reads the IPv4 address and mask of every up, non-loopback interface, tests whether a device
 * address falls in any of those subnets, and raises events when the set of subnets or the number
 * of address entries changes. Static helpers do the address math. After StartMonitoring, an
 * instance subscribes to the platform's NetworkChange events, routes each through an
 * ActionDebouncer into CheckSubnetChangeDebounced, and compares a fresh snapshot with the cached
 * one. _networkChangeLock guards the cache, the debouncer and the monitoring flag; StopMonitoring
 * or Dispose unsubscribes.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Brireria.Base.Network
{
    /// <summary>
    /// 子网辅助类
    /// </summary>
    public class SubnetHelper : IDisposable
    {
        /// <summary>
        /// Set only inside _networkChangeLock; read first without it so repeated Start or Stop
        /// calls return early.
        /// </summary>
        private bool _isMonitoring;

        /// <summary>
        /// 网段变化事件
        /// </summary>
        public event EventHandler OnSubnetChanged;

        /// <summary>
        /// 网卡数量变化事件
        /// </summary>
        public event EventHandler OnNetworkInterfaceChanged;

        /// <summary>
        /// Returns one (ip, mask) entry per IPv4 unicast address, so an interface with two IPv4
        /// addresses contributes two entries. On an exception the error is logged and the entries
        /// gathered so far are returned, never null.
        /// </summary>
        public static List<(IPAddress ip, IPAddress subnetMask)> GetNetworkInterfaceInfo()
        {
            var result = new List<(IPAddress ip, IPAddress subnetMask)>();

            try
            {
                // 使用NetworkInterface.GetIPProperties().UnicastAddresses获取子网掩码
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => nic.OperationalStatus == OperationalStatus.Up &&
                                  nic.NetworkInterfaceType != NetworkInterfaceType.Loopback);

                foreach (var nic in networkInterfaces)
                {
                    var ipProperties = nic.GetIPProperties();
                    if (ipProperties?.UnicastAddresses == null)
                    {
                        continue;
                    }

                    foreach (var ipInfo in ipProperties.UnicastAddresses)
                    {
                        // 只处理IPv4地址
                        if (ipInfo.Address.AddressFamily != AddressFamily.InterNetwork)
                        {
                            continue;
                        }

                        // 跳过回环地址
                        if (IPAddress.IsLoopback(ipInfo.Address))
                        {
                            continue;
                        }

                        // 直接使用CLR提供的子网掩码
                        result.Add((ipInfo.Address, ipInfo.IPv4Mask));
                    }
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("获取网卡信息失败", ex);
            }

            return result;
        }

        /// <summary>
        /// 检查设备IP是否在网卡子网范围内
        /// </summary>
        private static bool IsInSameSubnet(IPAddress deviceIp, IPAddress nicIp, IPAddress nicSubnetMask)
        {
            try
            {
                // 将IP地址转换为字节数组
                byte[] deviceBytes = deviceIp.GetAddressBytes();
                byte[] nicBytes = nicIp.GetAddressBytes();
                byte[] maskBytes = nicSubnetMask.GetAddressBytes();

                // 计算设备的网络地址（设备IP & 子网掩码）
                byte[] deviceNetwork = new byte[4];
                byte[] nicNetwork = new byte[4];

                for (int i = 0; i < 4; i++)
                {
                    deviceNetwork[i] = (byte)(deviceBytes[i] & maskBytes[i]);
                    nicNetwork[i] = (byte)(nicBytes[i] & maskBytes[i]);
                }

                // 比较网络地址
                return deviceNetwork.SequenceEqual(nicNetwork);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"判断网段失败: {deviceIp} vs {nicIp}", ex);
                return false;
            }
        }

        /// <summary>
        /// 检查设备IP是否在任意网卡的子网范围内
        /// </summary>
        public static bool IsDeviceInAnySubnet(string deviceIp, List<(IPAddress ip, IPAddress subnetMask)> networkInterfaces)
        {
            // Blank or unparsable input returns false before any interface is checked, and entries
            // with a null mask are skipped; the first subnet that matches returns true.
            if (string.IsNullOrWhiteSpace(deviceIp))
            {
                return false;
            }

            if (!System.Net.IPAddress.TryParse(deviceIp, out var parsedDeviceIp))
            {
                return false;
            }

            foreach (var (nicIp, nicSubnetMask) in networkInterfaces)
            {
                if (nicSubnetMask == null)
                {
                    continue;
                }

                if (IsInSameSubnet(parsedDeviceIp, nicIp, nicSubnetMask))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 获取IP地址的网段地址
        /// </summary>
        public static string GetSubnetAddress(IPAddress ip, IPAddress subnetMask)
        {
            try
            {
                byte[] ipBytes = ip.GetAddressBytes();
                byte[] maskBytes = subnetMask.GetAddressBytes();
                byte[] networkBytes = new byte[4];

                for (int i = 0; i < 4; i++)
                {
                    networkBytes[i] = (byte)(ipBytes[i] & maskBytes[i]);
                }

                return new IPAddress(networkBytes).ToString();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"计算网段地址失败: {ip}", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Snapshot taken at StartMonitoring and replaced by CheckSubnetChangeDebounced only when
        /// the subnet set or entry count differs; read and written under _networkChangeLock.
        /// </summary>
        private List<(IPAddress ip, IPAddress subnetMask)> _cachedNetworkInterfaces = new List<(IPAddress, IPAddress)>();
        private readonly object _networkChangeLock = new object();
        /// <summary>
        /// Created with a 500 ms interval. StopMonitoring disposes it and sets it to null, and
        /// StartMonitoring builds a new one, so the null-conditional calls below do nothing while
        /// stopped.
        /// </summary>
        private ActionDebouncer<object> _actionDebouncer = new ActionDebouncer<object>(TimeSpan.FromMilliseconds(500), null);

        /// <summary>
        /// 比较网段是否发生变化
        /// </summary>
        private static bool HasSubnetChanged(List<(IPAddress ip, IPAddress subnetMask)> current, List<(IPAddress ip, IPAddress subnetMask)> cached)
        {
            try
            {
                // 提取当前网段集合（只计算网段地址，忽略具体IP）
                var currentSubnets = new HashSet<string>();
                foreach (var (ip, mask) in current)
                {
                    if (mask != null)
                    {
                        var subnet = GetSubnetAddress(ip, mask);
                        if (!string.IsNullOrEmpty(subnet))
                        {
                            currentSubnets.Add(subnet);
                        }
                    }
                }

                // 提取缓存网段集合
                var cachedSubnets = new HashSet<string>();
                foreach (var (ip, mask) in cached)
                {
                    if (mask != null)
                    {
                        var subnet = GetSubnetAddress(ip, mask);
                        if (!string.IsNullOrEmpty(subnet))
                        {
                            cachedSubnets.Add(subnet);
                        }
                    }
                }

                // 比较网段集合是否发生变化
                return !currentSubnets.SetEquals(cachedSubnets);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("比较网段变化失败", ex);
                return true; // 出错时默认认为变化了，触发更新
            }
        }

        /// <summary>
        /// 开始监听网络变化
        /// </summary>
        public void StartMonitoring()
        {
            if (_isMonitoring)
            {
                return;
            }

            // Checked again under the lock so two concurrent callers cannot both subscribe the
            // handlers.
            lock (_networkChangeLock)
            {
                if (_isMonitoring)
                {
                    return;
                }

                if (_actionDebouncer == null)
                {
                    _actionDebouncer = new ActionDebouncer<object>(TimeSpan.FromMilliseconds(500), null);
                }

                // The snapshot is taken before subscribing, so the first change is compared with
                // the state at start.
                _cachedNetworkInterfaces = GetNetworkInterfaceInfo();
                NLogHelper.LogInfo($"SubnetHelper开始监听网络变化，当前网卡数量: {_cachedNetworkInterfaces.Count}");
                // NetworkChange events are static, so this instance stays referenced by them until
                // StopMonitoring removes the handlers.
                NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
                NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
                _isMonitoring = true;
            }
        }

        /// <summary>
        /// 停止监听网络变化
        /// </summary>
        public void StopMonitoring()
        {
            if (!_isMonitoring)
            {
                return;
            }

            lock (_networkChangeLock)
            {
                if (!_isMonitoring)
                {
                    return;
                }

                // Handlers are removed before the debouncer is disposed; the cached snapshot is
                // kept until the next StartMonitoring overwrites it.
                NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
                NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
                _actionDebouncer?.Dispose();
                _actionDebouncer = null;
                _isMonitoring = false;
                NLogHelper.LogInfo("SubnetHelper停止监听网络变化");
            }
        }

        /// <summary>
        /// 网络可用性变化事件处理
        /// </summary>
        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            NLogHelper.LogInfo($"SubnetHelper检测到网络可用性变化，网络可用: {e.IsAvailable}");
            lock (_networkChangeLock)
            {
                // Both handlers pass the same callback to the debouncer under the lock; after
                // StopMonitoring the debouncer is null and the event is ignored.
                _actionDebouncer?.Debounce(CheckSubnetChangeDebounced, null, false);
            }
        }

        /// <summary>
        /// 网络地址变化事件处理
        /// </summary>
        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            lock (_networkChangeLock)
            {
                _actionDebouncer?.Debounce(CheckSubnetChangeDebounced, null, false);
            }
        }

        /// <summary>
        /// 防抖后检查网段变化
        /// </summary>
        private void CheckSubnetChangeDebounced(object state, Action completeAction)
        {
            try
            {
                // The interface scan runs outside the lock, which is then held only for the
                // compare and the cache swap.
                var currentInterfaces = GetNetworkInterfaceInfo();
                NLogHelper.LogDebug($"SubnetHelper检测到网络变化，当前网卡数量: {currentInterfaces.Count}");

                bool subnetChanged;
                bool interfaceCountChanged;
                List<(IPAddress ip, IPAddress subnetMask)> cachedInterfaces;
                lock (_networkChangeLock)
                {
                    cachedInterfaces = _cachedNetworkInterfaces;
                    subnetChanged = HasSubnetChanged(currentInterfaces, cachedInterfaces);
                    // Counts (ip, mask) entries, not interfaces: adding a second address in an
                    // existing subnet changes only this and raises OnNetworkInterfaceChanged
                    // alone, while a new interface on a new subnet raises both events.
                    interfaceCountChanged = currentInterfaces.Count != cachedInterfaces.Count;

                    // If only an address within the same subnet changes and the entry count stays,
                    // the old snapshot is kept.
                    if (subnetChanged || interfaceCountChanged)
                    {
                        // 更新缓存的网卡信息
                        _cachedNetworkInterfaces = currentInterfaces;
                    }
                }

                // 在锁外触发事件，避免死锁
                if (subnetChanged)
                {
                    NLogHelper.LogInfo("SubnetHelper检测到网段变化，触发OnSubnetChanged事件");
                    OnSubnetChanged?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    NLogHelper.LogDebug("SubnetHelper检测到网络变化，但网段未变化");
                }

                if (interfaceCountChanged)
                {
                    NLogHelper.LogInfo($"SubnetHelper检测到网卡数量变化（{cachedInterfaces.Count} -> {currentInterfaces.Count}），触发OnNetworkInterfaceChanged事件");
                    OnNetworkInterfaceChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("SubnetHelper检查网段变化失败", ex);
            }
            finally
            {
                // Invoked on every path, including after an exception, whenever the caller
                // supplied it.
                completeAction?.Invoke();
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // StopMonitoring disposes the debouncer only while monitoring; this second call covers
            // an instance that was never started, whose field-initialized debouncer would
            // otherwise stay undisposed.
            StopMonitoring();
            _actionDebouncer?.Dispose();
        }
    }
}
