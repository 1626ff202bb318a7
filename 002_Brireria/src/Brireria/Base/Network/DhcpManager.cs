/*
 * Polls the machine's network interfaces on a timer and keeps at most one DHCP server, started on
 * an IPv4 address of an Ethernet interface that is up and has no real gateway. StartTracking runs
 * CheckNetworkChanges at once and then every 2 seconds. While no server is held, each pass tries
 * to start one; once no Ethernet interface is up, the held server is stopped and dropped.
 * StopTracking disposes the timer and stops any server.
 */
using Brireria.Base.Log;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace Brireria.Base.Network
{
    public class DhcpManager
    {
        private Timer _timer;
        private Dhcp.DhcpServer _dhcpServerManager;
        public void StartTracking()
        {
            // 每2秒检查一次网络配置
            _timer = new Timer(CheckNetworkChanges, null, 0, 2000);
        }

        public void StopTracking()
        {
            _timer?.Dispose();
            _dhcpServerManager?.Stop();
        }

        private void CheckNetworkChanges(object state)
        {
            PrintCurrentNetworkInfo();
        }

        private void PrintCurrentNetworkInfo()
        {
            bool isup = false;

            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet &&
                   nic.OperationalStatus == OperationalStatus.Up)
                {
                    // Once a server is held, a pass only checks that some Ethernet interface is
                    // still up, not that it is the one the server was started on.
                    if (_dhcpServerManager == null)
                        GetFirstIPv4Address(nic);
                    isup = true;
                }
            }

            // Example: when the only Ethernet link goes down, isup stays false and the server is
            // stopped and cleared, so the first pass after the link returns starts a new one.
            if (!isup && _dhcpServerManager != null)
            {
                _dhcpServerManager.Stop();
                NLogHelper.LogInfo(LogModuleType.Device, $"dhcp stop {_dhcpServerManager.Ip}");
                _dhcpServerManager = null;
            }
        }
        private void GetFirstIPv4Address(NetworkInterface ni)
        {
            var ipProps = ni.GetIPProperties();
            if (ipProps.UnicastAddresses == null)
                return;
            foreach (var unicast in ipProps.UnicastAddresses)
            {
                if (unicast.Address.AddressFamily == AddressFamily.InterNetwork &&
                unicast.Address.ToString() != "127.0.0.1" && ipProps.GatewayAddresses != null)
                {
                    bool hasgateway = false;
                    foreach (var gateway in ipProps.GatewayAddresses)
                    {
                        if (gateway.Address.ToString() != "0.0.0.0")
                        {
                            hasgateway = true;
                            break;
                        }
                    }

                    if (!hasgateway)
                    {
                        NLogHelper.LogInfo(LogModuleType.Device, $"dhcp start {unicast.Address}");
                        // Gatewayless IPv4 addresses are tried in turn until one server starts
                        // and is kept in _dhcpServerManager.
                        Dhcp.DhcpServer dhcpServer = new Dhcp.DhcpServer() { Ip = unicast.Address, NetworkInterface = ni };
                        try
                        {
                            dhcpServer.Start();
                            _dhcpServerManager = dhcpServer;
                            NLogHelper.LogInfo(LogModuleType.Device, $"dhcp start end {unicast.Address}");
                            return;
                        }
                        catch (Exception ex)
                        {
                            // A failed start is logged and leaves the field null, so the next
                            // timer pass tries again if no later address on this interface
                            // succeeds.
                            NLogHelper.LogError(LogModuleType.Device, $"dhcp Exception {unicast.Address}", ex);
                            _dhcpServerManager = null;
                        }
                    }
                }
            }
        }
    }
}
