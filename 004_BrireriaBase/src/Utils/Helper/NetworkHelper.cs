/*
 * Queries the host's network state: whether a UDP or TCP port already has a listener, which
 * enabled adapters have an IPv4 address, and the directed broadcast address of a subnet. The port
 * checks read the system's active listener table through IPGlobalProperties and log any port they
 * find taken. The two port checks treat errors in opposite ways. When the query fails, the UDP
 * check reports the port as taken and the TCP check reports it as free.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Brireria.Base.Log;

namespace Brireria.Base.Utils.Helper
{
    public static class NetworkHelper
    {
        /// <summary>
        /// 检查 UDP 端口是否被占用
        /// 通过遍历系统中所有活动的 UDP 监听器来判断端口是否已被绑定
        /// </summary>
        /// <param name="port">要检查的端口号</param>
        /// <returns>true 表示端口已被占用，false 表示端口可用</returns>
        public static bool IsUdpPortInUse(int port)
        {
            // Port 0 asks the system to pick a free port, so it can never clash.
            if (port == 0)
            {
                //0表示随机
                return false;
            }
            // A UDP listener on the port counts whatever address it is bound to.
            try
            {
                //检查是否绑定了ip
                // 获取系统中所有活动的 UDP 端点（监听器）
                // 使用 LINQ 查找是否存在端口匹配的 UDP 监听器
                IPEndPoint? udpListenner = IPGlobalProperties.GetIPGlobalProperties()
                                .GetActiveUdpListeners()
                                .FirstOrDefault(endpoint => endpoint.Port == port);
                if (udpListenner != null)
                {
                    // 记录端口被占用的信息到日志
                    NLogHelper.LogInfo(LogModuleType.NetWork, $"IsUdpPortInUse 端口 {udpListenner.Address}:{port} 已被占用");
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // 记录检查过程中的异常信息
                NLogHelper.LogError(LogModuleType.NetWork, $"IsUdpPortInUse Exception", ex);
            }

            // 默认返回 true（保守策略：出错时认为端口被占用）
            return true;
        }

        /// <summary>
        /// 检查 TCP 端口是否被占用
        /// 通过遍历系统中所有活动的 TCP 监听器，判断端口是否已被绑定到所有接口
        /// 当无法确定端口是否被占用时，选择占用端口，防止被预先被其他程序占用了导致通讯不上
        /// </summary>
        /// <param name="port">要检查的端口号</param>
        /// <returns>true 表示端口已被占用，false 表示端口可用</returns>
        public static bool IsTcpPortInUse(int port)
        {
            if (port == 0)
            {
                //0表示随机
                return false;
            }

            try
            {
                //检查是否绑定了ip
                // 获取系统中所有活动的 TCP 端点（监听器）
                var tcpListenner = IPGlobalProperties.GetIPGlobalProperties()
                                .GetActiveTcpListeners()
                                .FirstOrDefault(endpoint => endpoint.Port == port &&
                                (endpoint.Address.Equals(IPAddress.Any) || endpoint.Address.Equals(IPAddress.IPv6Any)));
                if (tcpListenner != null)
                {
                    // 记录端口被占用的信息到日志
                    NLogHelper.LogInfo($"IsTcpPortInUse 端口 {tcpListenner.Address}:{port} 已被占用（绑定到所有接口）");
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // 记录检查过程中的异常信息
                NLogHelper.LogError($"IsTcpPortInUse Exception: {ex.Message}", ex);
            }

            // 默认返回 false（认为端口可用）
            return false;
        }

        /// <summary>
        /// 已启用的非回环网卡的IPv4地址（键为网卡名）
        /// </summary>
        public static Dictionary<string, UnicastIPAddressInformation> GetNetworkTypeAndIp()
        {
            var result = new Dictionary<string, UnicastIPAddressInformation>();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Adapters that are down or loopback are skipped. For the rest, only the first
                // IPv4 unicast address is kept, and adapters without one are left out.
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                var ipv4 = nic.GetIPProperties().UnicastAddresses
                    .FirstOrDefault(u => u.Address.AddressFamily == AddressFamily.InterNetwork);
                if (ipv4 != null)
                    result[nic.Name] = ipv4;
            }
            return result;
        }

        /// <summary>
        /// 网段的定向广播地址（IP | ~掩码）
        /// </summary>
        public static string GetLiveBroadcastAddress(string ip, string mask)
        {
            var ipBytes = IPAddress.Parse(ip).GetAddressBytes();
            var maskBytes = IPAddress.Parse(mask).GetAddressBytes();
            for (int i = 0; i < ipBytes.Length; i++)
                ipBytes[i] = (byte)(ipBytes[i] | ~maskBytes[i]);
            return new IPAddress(ipBytes).ToString();
        }
    }
}
