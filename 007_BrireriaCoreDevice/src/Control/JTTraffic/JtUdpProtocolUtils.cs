/*
 * Sends diagnostics on and off commands straight to a terminal's traffic UDP port and waits for a
 * reply. Each call builds a byte packet and sends it once on a fresh connected socket. It reports
 * true only when a non-empty datagram arrives within the timeout.
 */
using System.Net;
using System.Net.Sockets;
using Brireria.Base.Log;

namespace Brireria.Core.Device.Control.JTTraffic
{
    /// <summary>
    /// 不经网关、直接发给终端交通协议 UDP 端口的检修命令（与网关透传时的指令字节相同）
    /// </summary>
    internal static class JtUdpProtocolUtils
    {
        /// <summary>
        /// 等终端应答的时长；没有应答即视为直连不可用，由调用方回退到网关
        /// </summary>
        private const int ReplyTimeoutMs = 2000;

        private const byte DIAGNOSTICS_OPEN = 34;
        private const byte DIAGNOSTICS_CLOSE = 35;

        /// <summary>
        /// 让终端把日志发往 serverIp:serverPort；地址无效、发送失败或终端没有应答时为 false
        /// </summary>
        public static bool SendStartLogSocketCommandDirectUdp(string deviceIp, int trafficPort, string serverIp, int serverPort)
        {
            // Only IPv4 is accepted, because the packet has room for exactly four address bytes.
            if (!IPAddress.TryParse(serverIp, out var server) || server.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }
            byte[] ip = server.GetAddressBytes();
            // The packet is the opcode, then four address bytes, then the port low byte first.
            // Example: port 5000 (0x1388) is sent as 0x88 followed by 0x13.
            return Send(deviceIp, trafficPort, [DIAGNOSTICS_OPEN, ip[0], ip[1], ip[2], ip[3], (byte)(serverPort & 0xFF), (byte)((serverPort >> 8) & 0xFF)]);
        }

        /// <summary>
        /// 让终端停止发送日志；终端没有应答时为 false
        /// </summary>
        public static bool SendStopLogSocketCommandDirectUdp(string deviceIp, int trafficPort)
        {
            return Send(deviceIp, trafficPort, [DIAGNOSTICS_CLOSE]);
        }

        /// <summary>
        /// True only when the terminal answers: a datagram that left is not yet an accepted command.
        /// </summary>
        private static bool Send(string deviceIp, int trafficPort, byte[] data)
        {
            if (!IPAddress.TryParse(deviceIp, out var device))
            {
                return false;
            }
            try
            {
                using var udpClient = new UdpClient(device.AddressFamily);
                udpClient.Client.ReceiveTimeout = ReplyTimeoutMs;
                // Connect fixes the peer, so Send needs no endpoint and Receive accepts datagrams
                // only from that terminal endpoint.
                udpClient.Connect(device, trafficPort);
                udpClient.Send(data, data.Length);
                var from = new IPEndPoint(IPAddress.Any, 0);
                // Receive waits up to ReplyTimeoutMs. A timeout raises SocketException, which is
                // caught below and returns false, and an empty datagram also counts as no answer.
                return udpClient.Receive(ref from).Length > 0;
            }
            catch (SocketException ex)
            {
                NLogHelper.LogWarn($"直接UDP发送检修命令失败 {deviceIp}: {ex.Message}");
                return false;
            }
        }
    }
}
