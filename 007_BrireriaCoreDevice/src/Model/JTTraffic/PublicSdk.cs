/*
 * Parses a fixed-layout byte record into a role number, an IPv4 address and a port.
 */
using System;
using Brireria.Base.Log;

namespace Brireria.Core.Device.Model.JTTraffic
{
    public class PublicSdk
    {
        /// <summary>
        /// 是否为客户端（1：服务端，2：客户端，3：预留，4：预留）
        /// </summary>
        public int IsClient { get; set; } = 0;
        public string IP { get; set; } = string.Empty;
        public int Port { get; set; } = 0;



        public static PublicSdk? ByteArrayToObject(byte[] bytes)
        {
            // Null or fewer than 9 bytes logs an error and returns null.
            if (bytes == null || bytes.Length < 9)
            {
                NLogHelper.LogError("字节数组长度小于4，无法转换为PublicSDK对象");
                return null;
            }

            // Bytes 4 down to 1 give the address octets in that order, so bytes 1 to 4 = 1, 0,
            // 168, 192 give 192.168.0.1. On little-endian machines bytes 5 and 6 = 0x50, 0x1F give
            // port 8016.
            var publicSdk = new PublicSdk
            {
                // 字节0
                IsClient = (int)bytes[0],
                IP = $"{bytes[4]}.{bytes[3]}.{bytes[2]}.{bytes[1]}",
                // 字节5-6（低字节在前）
                Port = BitConverter.ToUInt16(new byte[] { bytes[5], bytes[6] }, 0),
            };

            return publicSdk;
        }
    }
}
