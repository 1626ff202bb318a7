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
        /// 终端交通协议 UDP 端口（DeviceModel.TrafficPort 的默认值）
        /// </summary>
        private const int TrafficPort = 5000;

        private const byte DIAGNOSTICS_OPEN = 34;
        private const byte DIAGNOSTICS_CLOSE = 35;

        /// <summary>
        /// 让终端把日志发往 serverIp:serverPort；地址无效或发送失败时为 false
        /// </summary>
        public static bool SendStartLogSocketCommandDirectUdp(string deviceIp, string serverIp, int serverPort)
        {
            if (!IPAddress.TryParse(serverIp, out var server) || server.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }
            byte[] ip = server.GetAddressBytes();
            return Send(deviceIp, [DIAGNOSTICS_OPEN, ip[0], ip[1], ip[2], ip[3], (byte)(serverPort & 0xFF), (byte)((serverPort >> 8) & 0xFF)]);
        }

        /// <summary>
        /// 让终端停止发送日志
        /// </summary>
        public static bool SendStopLogSocketCommandDirectUdp(string deviceIp)
        {
            return Send(deviceIp, [DIAGNOSTICS_CLOSE]);
        }

        private static bool Send(string deviceIp, byte[] data)
        {
            if (!IPAddress.TryParse(deviceIp, out var device))
            {
                return false;
            }
            try
            {
                using var udpClient = new UdpClient(device.AddressFamily);
                return udpClient.Send(data, data.Length, new IPEndPoint(device, TrafficPort)) == data.Length;
            }
            catch (SocketException ex)
            {
                NLogHelper.LogWarn($"直接UDP发送检修命令失败 {deviceIp}: {ex.Message}");
                return false;
            }
        }
    }
}
