/*
 * Decodes a four-byte record into a flag, a 16-bit time threshold and a program number.
 */
using System;
using Brireria.Base.Log;

namespace Brireria.Core.Device.Model.JTTraffic
{
    public class VirtualConnection
    {
        public bool IsVirtualConnection { get; set; } = false;
        public int TimeThreshold { get; set; } = 0;
        public int PlayProgramNumber { get; set; } = 0;


        public static VirtualConnection? ByteArrayToObject(byte[] bytes)
        {
            // Null or fewer than four bytes logs an error and returns null.
            if (bytes == null || bytes.Length < 4)
            {
                NLogHelper.LogError("字节数组长度小于4，无法转换为VirtualConnection对象");
                return null;
            }

            // TimeThreshold is read as a signed 16-bit value in machine byte order. On
            // little-endian hosts, 0x2C, 0x01 gives 300 and 0xFF, 0xFF gives -1. PlayProgramNumber
            // is byte 3 alone, from 0 to 255.
            var VirtualConnection = new VirtualConnection
            {
                IsVirtualConnection = bytes[0] != 0,
                TimeThreshold = BitConverter.ToInt16(new byte[] { bytes[1], bytes[2] }, 0),
                PlayProgramNumber = (int)bytes[3],
            };

            return VirtualConnection;
        }
    }
}
