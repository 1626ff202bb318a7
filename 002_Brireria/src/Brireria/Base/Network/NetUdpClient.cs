/*
 * Sends search packets over UDP and turns replies into callbacks. The injected IUdpPackageConvert
 * builds each request and parses each reply into a string identifier. RequestSearch broadcasts to
 * a port and SearchSingleIPs sends to listed addresses, both through UdpSession. Parsed replies go
 * to the search listener; queue notices go to the second listener.
 */
using Brireria.Base.Log;
using Brireria.Base.Network.Udp;
using System;
using System.Net.Sockets;

namespace Brireria.Base.Network
{
    /// <summary>
    /// 网络UDP客户端
    /// </summary>
    public class NetUdpClient : UdpSession
    {
        IUdpPackageConvert _udpPackageConvert;
        SearchListener _searchListener;
        SearchDatagramQueuedListener _searchDatagramQueuedListener;
        public NetUdpClient(IUdpPackageConvert _udpPackageConvert, int port = 0,
            SearchListener searchListener = null,
            SearchDatagramQueuedListener searchDatagramQueuedListener = null) : base(port)
        {
            this._udpPackageConvert = _udpPackageConvert;
            this._searchListener = searchListener;
            _searchDatagramQueuedListener = searchDatagramQueuedListener;
        }

        public void RequestSearch(int remotePort)
        {
            byte[] data = _udpPackageConvert.OnCreatePackage();
            BroadcastPacket(remotePort, data);
        }

        /// <summary>
        /// An empty list returns before any package is built or sent.
        /// </summary>
        public void SearchSingleIPs(System.Collections.Generic.List<string> ips, int remotePort)
        {
            if (ips.Count == 0)
                return;
            byte[] data = _udpPackageConvert.OnCreatePackage();
            BroadcastPacketToSingleIPs(remotePort, data, ips);
        }
        protected override void OnDataReceived(byte[] buffer, string hostName, int port, DateTime receivedAtUtc)
        {
            // Time the datagram waited between receipt and handling, floored at 0; e.g. received
            // at .000 and handled at .350 gives 350 and triggers the warning below.
            var queueDelayMs = Math.Max(0, (DateTime.UtcNow - receivedAtUtc).TotalMilliseconds);
            if (queueDelayMs >= 200)
            {
                NLogHelper.LogWarn(LogModuleType.Search, $"UDP处理排队延迟: host={hostName}, port={port}, queueDelayMs={queueDelayMs:F0}");
            }

            // Null when no converter is set; a null or empty result is logged as a parse failure
            // and no listener is called.
            var sn = _udpPackageConvert?.OnParsePackage(buffer);
            if (!string.IsNullOrEmpty(sn))
            {
                NLogHelper.LogDebug(LogModuleType.Search, $"搜索回包 {hostName}:{sn} {_searchListener}, queueDelayMs={queueDelayMs:F0}");
                _searchListener?.Invoke(sn, hostName);
            }
            else
            {
                NLogHelper.LogDebug(LogModuleType.Search, $"搜索回包 {hostName}:数据解析异常 {_udpPackageConvert}");
            }
        }

        /// <summary>
        /// The port is not passed on; the listener gets only the identifier, host and receive time.
        /// </summary>
        protected override void OnDatagramQueued(string sn, string hostName, int port, DateTime receivedAtUtc)
        {
            _searchDatagramQueuedListener?.Invoke(sn, hostName, receivedAtUtc);
        }
    }
}
