/*
 * Collects the machine's MAC addresses, IPv4 addresses and operating system description for
 * tracking, gathering them once and serving later reads from static fields. On first use, each
 * public getter sees _cacheInitialized unset and runs InitializeCache, which fills every cached
 * field under a lock with a double-checked flag. If gathering throws, the flag stays false and the
 * next getter call retries; until then the getters return an empty list or string. ClearCache
 * resets everything so the next getter gathers afresh.
 */
using System.Net;
using System.Net.Sockets;
using Brireria.Base.Log;

namespace Brireria.Base.TrackingPoint.Helper;

/// <summary>
/// 系统信息获取辅助类
/// 用于获取 MAC地址、操作系统信息、IP地址等系统级信息
/// </summary>
public static class SystemInfoHelper
{
    // 缓存系统信息，避免重复获取
    private static readonly object _cacheLock = new object();
    /// <summary>
    /// Set to true only after all four cached values are assigned, so getters treat it as the
    /// signal that the fields are filled.
    /// </summary>
    private static bool _cacheInitialized = false;
    private static List<string> _cachedMacAddresses = null;
    private static string _cachedFirstMacAddress = null;
    private static List<string> _cachedIpAddresses = null;
    private static string _cachedOsInfo = null;

    /// <summary>
    /// 初始化缓存（线程安全）
    /// </summary>
    private static void InitializeCache()
    {
        if (_cacheInitialized) return;

        lock (_cacheLock)
        {
            // Checked again inside the lock because another thread may have finished
            // initialization while this one waited.
            if (_cacheInitialized) return;

            try
            {
                _cachedMacAddresses = GetMacAddressesInternal();
                // The first MAC belongs to the first interface that passed the filters, in the
                // order the OS lists them; if none passed, this is an empty string.
                _cachedFirstMacAddress = _cachedMacAddresses.Count > 0 ? _cachedMacAddresses[0] : string.Empty;
                _cachedIpAddresses = GetIpAddressesInternal();
                _cachedOsInfo = GetOperatingSystemInternal();
                // Set last, so an exception in any earlier step leaves the cache marked
                // uninitialized.
                _cacheInitialized = true;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.TrackingPoint, "初始化系统信息缓存失败", ex);
            }
        }
    }

    /// <summary>
    /// 清除缓存（可选，用于测试或强制刷新）
    /// </summary>
    public static void ClearCache()
    {
        lock (_cacheLock)
        {
            _cachedMacAddresses = null;
            _cachedFirstMacAddress = null;
            _cachedIpAddresses = null;
            _cachedOsInfo = null;
            _cacheInitialized = false;
        }
    }

    #region MAC地址

    /// <summary>
    /// 获取MAC地址列表（所有物理网卡的MAC地址）
    /// 使用缓存 + 提前过滤
    /// </summary>
    public static List<string> GetMacAddresses()
    {
        if (!_cacheInitialized)
        {
            InitializeCache();
        }
        // Returns the cached list instance itself, so every caller receives the same object.
        return _cachedMacAddresses ?? new List<string>();
    }

    /// <summary>
    /// 获取MAC地址列表（内部实现，由缓存层调用）
    /// 只遍历一次网卡列表
    /// </summary>
    private static List<string> GetMacAddressesInternal()
    {
        var macAddresses = new List<string>();

        try
        {
            // Drops interfaces that are down, whose description contains "Virtual" in any letter
            // case, or that have no hardware address.
            var networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                // ⭐ 提前过滤：只获取可用的物理网卡，过滤掉虚拟接口
                .Where(nic =>
                    nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && // 只获取可用的网卡
                    !nic.Description.Contains("Virtual", StringComparison.OrdinalIgnoreCase) && // 过滤虚拟网卡
                    !string.IsNullOrEmpty(nic.GetPhysicalAddress().ToString()));                // 只包含有物理地址的

            foreach (var nic in networkInterfaces)
            {
                var macAddress = nic.GetPhysicalAddress();
                // An address rendered as twelve zeros is also skipped.
                if (macAddress != null && macAddress.ToString() != "000000000000")
                {
                    // PhysicalAddress.ToString already gives unseparated hex such as
                    // "001A2B3C4D5E", which passes through unchanged.
                    var formattedMac = FormatMacAddress(macAddress.ToString());
                    if (!string.IsNullOrEmpty(formattedMac))
                    {
                        macAddresses.Add(formattedMac);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.TrackingPoint, "获取MAC地址失败", ex);
        }

        return macAddresses;
    }
    /// <summary>
    /// 获取第一个MAC地址（如果存在）
    /// 使用缓存
    /// </summary>
    public static string GetFirstMacAddress()
    {
        if (!_cacheInitialized)
        {
            InitializeCache();
        }
        return _cachedFirstMacAddress ?? string.Empty;
    }

    #endregion

    #region IP地址

    /// <summary>
    /// 获取IP地址列表（所有可用的IPv4地址）
    /// 使用缓存 + 提前过滤
    /// </summary>
    public static List<string> GetIpAddresses()
    {
        if (!_cacheInitialized)
        {
            InitializeCache();
        }
        return _cachedIpAddresses ?? new List<string>();
    }

    /// <summary>
    /// 获取IP地址列表（内部实现，由缓存层调用）
    /// 只遍历一次网卡列表
    /// </summary>
    private static List<string> GetIpAddressesInternal()
    {
        var ipAddresses = new List<string>();

        try
        {
            // Keeps interfaces that are up and not of loopback type. Within them, only IPv4
            // unicast addresses that are not loopback are added, so one interface may add several
            // addresses and IPv6 ones are ignored.
            var networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                // ⭐ 提前过滤：只获取可用的网卡，过滤掉回环接口
                .Where(nic =>
                    nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && // 只获取可用的网卡
                    nic.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback); // 排除回环接口

            foreach (var nic in networkInterfaces)
            {
                var ipProps = nic.GetIPProperties();
                if (ipProps?.UnicastAddresses != null)
                {
                    foreach (var ipInfo in ipProps.UnicastAddresses)
                    {
                        if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (!IPAddress.IsLoopback(ipInfo.Address))
                            {
                                ipAddresses.Add(ipInfo.Address.ToString());
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.TrackingPoint, "获取IP地址失败", ex);
        }

        return ipAddresses;
    }

    #endregion

    #region 操作系统

    /// <summary>
    /// 获取操作系统信息
    /// 使用缓存（避免重复调用 RuntimeInformation）
    /// </summary>
    public static string GetOperatingSystem()
    {
        if (!_cacheInitialized)
        {
            InitializeCache();
        }
        return _cachedOsInfo ?? string.Empty;
    }

    /// <summary>
    /// 获取操作系统信息（内部实现，由缓存层调用）
    /// </summary>
    private static string GetOperatingSystemInternal()
    {
        // If reading OSDescription throws, the Environment.OSVersion text is returned instead.
        try
        {
            // .NET6+ 使用 RuntimeInformation.OSDescription
            return System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        }
        catch
        {
            // 备选方案：使用 Environment.OSVersion
            return Environment.OSVersion.ToString();
        }
    }

    #endregion

    #region 工具方法

    /// <summary>
    /// 格式化MAC地址（去除横线、冒号分隔符）
    /// </summary>
    private static string FormatMacAddress(string macAddress)
    {
        // Input shorter than twelve characters is rejected before separators are removed. After
        // removing '-' and ':', exactly twelve must remain, so "00-1A-2B-3C-4D-5E" becomes
        // "001A2B3C4D5E", while a sixteen-digit address returns empty.
        if (string.IsNullOrEmpty(macAddress) || macAddress.Length < 12)
        {
            return string.Empty;
        }

        // 移除分隔符（横线、冒号）
        var formatted = macAddress.Replace("-", "").Replace(":", "");

        // 验证格式（应该是12个字符）
        if (formatted.Length != 12)
        {
            return string.Empty;
        }

        return formatted;
    }

    #endregion
}
