/*
 * Builds and checks framed UDP discovery packets made of a 24-byte header and an optional payload.
 * OnCreatePackage writes the header fields and two checksums around a copied payload.
 * OnParsePackage checks flag, header checksum, exact length, data checksum, type and arg1 in turn,
 * and returns the payload as UTF-8 text, or an empty string at the first failure.
 */
using System;
using System.Text;
using Brireria.Base.Network;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Uitls;

namespace brireria.Core.Device.Discovery
{
    /// <summary>
    /// UDP包转换器实现
    /// </summary>
    public class UdpPackageConvert : IUdpPackageConvert
    {
        /// <summary>
        /// Type value written at PACKET_TYPE_OFFSET and required there when parsing.
        /// </summary>
        private readonly ushort MATCHING_CODE = 0x8855;
        /// <summary>
        /// OnCreatePackage sends this in arg1, but OnParsePackage accepts only WHAT_SEARCH_INFO, so
        /// a packet built here is rejected by the parser.
        /// </summary>
        private readonly ushort WHAT_SEARCH_ALL = 0x81;
        private readonly ushort WHAT_SEARCH_INFO = 0x01;
        private const int PACKET_DATA_OFFSET = 24;
        private const int PACKET_HEADER_SIZE = 24;
        private const int PACKET_FLAG = 0x4E4F5641;
        private const int PACKET_SEQUENCE_OFFSET = 4;
        private const int PACKET_TYPE_OFFSET = 8;
        private const int PACKET_ARG1_OFFSET = 10;
        private const int PACKET_ARG2_OFFSET = 12;
        private const int PACKET_DATA_LEN_OFFSET = 16;
        private const int PACKET_HRESEVD_OFFSET = 20;
        private const int PACKET_HCHECK_SUM_OFFSET = 22;

        /// <summary>
        /// 计算校验和
        /// </summary>
        private short CheckSum(byte[] buffer, int offset, int count)
        {
            // Sums the bytes as signed values into a short, which wraps on overflow; for example
            // bytes 0xFF and 0x02 give -1 + 2 = 1.
            var tempBytes = XBitConverter.BytesToSBytes(buffer, offset, count);
            short checkSumValue = 0;
            if (tempBytes != null)
            {
                for (int i = 0; i < count; i++)
                {
                    checkSumValue += tempBytes[i];
                }
            }
            return checkSumValue;
        }

        /// <summary>
        /// 创建UDP包
        /// </summary>
        public byte[] OnCreatePackage(byte[] buffer = null, int offset = 0, int count = 0)
        {
            byte[] packageBytes;
            if (buffer != null)
            {
                // The payload is copied to start at byte 24, leaving the header area zeroed for
                // the writes below.
                packageBytes = new byte[count + PACKET_DATA_OFFSET];
                Array.Copy(buffer, offset, packageBytes, PACKET_DATA_OFFSET, count);
            }
            else
            {
                packageBytes = new byte[PACKET_DATA_OFFSET];
            }

            // 设置包头
            XBitConverter.IntToBytes(packageBytes, 0, PACKET_FLAG);
            // Header layout: flag at 0, sequence -1 at 4, type at 8, arg1 at 10, a 4-byte arg2 at
            // 12–15, data length at 16, data checksum at 20, header checksum at 22.
            XBitConverter.IntToBytes(packageBytes, PACKET_SEQUENCE_OFFSET, -1);
            XBitConverter.ShortToBytes(packageBytes, PACKET_TYPE_OFFSET, (short)MATCHING_CODE);
            XBitConverter.ShortToBytes(packageBytes, PACKET_ARG1_OFFSET, (short)WHAT_SEARCH_ALL);
            XBitConverter.IntToBytes(packageBytes, PACKET_ARG2_OFFSET, 1);
            XBitConverter.IntToBytes(packageBytes, PACKET_DATA_LEN_OFFSET, count);

            // 设置数据校验
            if (count > 0)
            {
                // The data checksum must be written before the header checksum, because the header
                // checksum covers bytes 0–21 and so includes this field at 20.
                short dataCheckSum = CheckSum(packageBytes, PACKET_DATA_OFFSET, count);
                XBitConverter.ShortToBytes(packageBytes, PACKET_HRESEVD_OFFSET, dataCheckSum);
            }

            // 设置头部校验
            short headerCheckSum = CheckSum(packageBytes, 0, PACKET_HCHECK_SUM_OFFSET);
            XBitConverter.ShortToBytes(packageBytes, PACKET_HCHECK_SUM_OFFSET, headerCheckSum);

            return packageBytes;
        }

        /// <summary>
        /// 解析UDP包
        /// </summary>
        public string OnParsePackage(byte[] buffer)
        {
            if (!MiscHelper.IsFlagValid(buffer))
            {
                return "";
            }

            int packageLen = buffer.Length;
            
            // 校验包头
            short headerChecksum = BitConverter.ToInt16(buffer, PACKET_HCHECK_SUM_OFFSET);
            // The stored header checksum is compared with one recomputed over the same 22 bytes it
            // covers.
            short calculatedChecksum = MiscHelper.CheckSum(buffer, 0, PACKET_HCHECK_SUM_OFFSET);

            if (headerChecksum != calculatedChecksum)
            {
                return "";
            }

            // 解析数据长度
            int dataLen = BitConverter.ToInt32(buffer, PACKET_DATA_LEN_OFFSET);
            // The declared length must match exactly: for dataLen 10 the buffer must be 34 bytes;
            // zero or negative lengths, and so header-only packets, are rejected.
            if (dataLen <= 0 || dataLen + PACKET_HEADER_SIZE != packageLen)
            {
                return "";
            }

            short dataReserved = BitConverter.ToInt16(buffer, PACKET_HRESEVD_OFFSET);

            // 计算数据校验和
            calculatedChecksum = MiscHelper.CheckSum(buffer, PACKET_HEADER_SIZE, dataLen);
            if (dataReserved != calculatedChecksum)
            {
                return "";
            }

            // 判断匹配码和对应的数据
            if ((ushort)BitConverter.ToInt16(buffer, 8) != MATCHING_CODE)
            {
                return "";
            }

            // Like the type check at offset 8 above, this reads arg1 at offset 10 and compares it
            // with its named value.
            if ((ushort)BitConverter.ToInt16(buffer, 10) != WHAT_SEARCH_INFO)
            {
                return "";
            }

            // 判定成功 - 返回数据
            return Encoding.UTF8.GetString(buffer, PACKET_HEADER_SIZE, dataLen);
        }
    }
}
