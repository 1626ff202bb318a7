/*
 * Defines byte offsets for two binary packet layouts and provides helpers for them: a signed-byte
 * checksum, a flag check and packing of a command argument into an int. It also lists local IPv4
 * addresses. CheckSum depends on XBitConverter.BytesToSBytes.
 */
using Brireria.Base.Utils.Helper;

using System.Net;

namespace Brireria.Base.Uitls;

public static class MiscHelper
{
    private const string TAG = "Misc";

    #region 指令参数组

    public const byte RESERVED = 0;
    public const short TYPE = 0;
    /// <summary>
    /// The offsets describe a 24-byte header, and the gaps between them give the field widths: flag
    /// 4, sequence 4, type 2, arg1 2, arg2 4, data length 4, reserved 2, checksum 2. Data starts at
    /// 24.
    /// </summary>
    public const int PACKET_FLAG = 0x4E4F5641;
    public const int PACKET_HEADER_SIZE = 24;
    public const int PACKET_FLAG_OFFSET = 0;
    public const int PACKET_SEQUENCE_OFFSET = 4;
    public const int PACKET_TYPE_OFFSET = 8;
    public const int PACKET_ARG1_OFFSET = 10;
    public const int PACKET_ARG2_OFFSET = 12;
    public const int PACKET_DATA_LEN_OFFSET = 16;
    public const int PACKET_HRESEVD_OFFSET = 20;
    public const int PACKET_HCHECK_SUM_OFFSET = 22;
    public const int PACKET_DATA_OFFSET = 24;
    public const int PACKET_MIN_SIZE = 24;
    public const int DEFAULT_RECV_BUFFER_SIZE = 2048;
    /// <summary>
    /// 10 × 1024 × 1024 = 10,485,760 bytes.
    /// </summary>
    public const int PACKET_DATA_MAX_SIZE = 1024 * 1024 * 10;

    public const short BETA_PACKET_FLAG = 0x4E56;
    public const short BETA_PACKET_HEAD_SIZE = 11;
    public const short BETA_PACKET_OTHER_LENGTH = 31;
    public const int BETA_PACKET_FLAG_OFFSET = 0;
    public const int BETA_PACKET_TOTALLENGTH_OFFSET = 2;
    public const int BETA_PACKET_HEADERLENGTH_OFFSET = 6;
    public const int BETA_PACKET_HEADERTYPE_OFFSET = 8;
    public const int BETA_PACKET_DESTINATION_OFFSET = 9;
    public const int BETA_PACKET_SOURCE_OFFSET = 13;
    public const int BETA_PACKET_TYPE_OFFSET = 17;
    public const int BETA_PACKET_RESERVED_OFFSET = 19;
    public const int BETA_PACKET_SEQUENCE_OFFSET = 20;
    public const int BETA_PACKET_PTYPE_OFFSET = 24;
    public const int BETA_PACKET_WHAT_OFFSET = 25;
    public const int BETA_PACKET_ARG_OFFSET = 27;
    /// <summary>
    /// The body starts at 31, the same value as BETA_PACKET_OTHER_LENGTH.
    /// </summary>
    public const int BETA_PACKET_BODY_OFFSET = 31;
    public const byte BETA_PACKET_TYPE_COMMON = 1;

    #endregion

    #region 校验算法

    public static short CheckSum(byte[] buffer, int offset, int count)
    {
        // Each byte counts as signed, so 0xFF adds -1, and the short sum wraps on overflow: bytes
        // 0xFF and 0x02 sum to 1. A null result from an empty buffer or a bad range gives 0.
        sbyte[]? sl = XBitConverter.BytesToSBytes(buffer, offset, count);
        short ss = 0;
        if (sl != null)
        {
            for (int i = 0; i < count; i++)
            {
                ss += sl[i];
            }
        }
        return ss;
    }

    public static bool IsFlagValid(byte[] data)
    {
        // BitConverter reads the first four bytes in host byte order. Data shorter than four bytes
        // throws ArgumentException.
        if (BitConverter.ToInt32(data, 0) == MiscHelper.PACKET_FLAG)
        {
            return true;
        }

        return false;
    }

    #endregion

    /// <summary>
    /// 枚举本机所有IPv4地址
    /// </summary>
    /// <param name="ipArray">存储IPv4字符串的列表</param>
    /// <returns>本机IPv4地址的数量</returns>
    public static int GetAvaliableIPv4Address(List<string>? ipArray)
    {
        if (ipArray != null)
            ipArray.Clear();

        int nCount = 0;
        try
        {
            // 获取本机所有名称的IP 字符串数组
            IPAddress[] hostAddresses = Dns.GetHostAddresses(Dns.GetHostName());
            if (hostAddresses != null && hostAddresses.Length > 0)
            {
                foreach (IPAddress ip in hostAddresses)
                {
                    // 提取IPv4数组 并加入列表中
                    string ipStr = ip.ToString();
                    string[] values = ipStr.Split('.');
                    // IPv6 strings contain ':' and never split into four numeric parts, so only
                    // IPv4 addresses pass.
                    bool bIP = values.Length == 4 && int.TryParse(values[0], out _) && int.TryParse(values[1], out _) && int.TryParse(values[2], out _) && int.TryParse(values[3], out _);
                    if (bIP)
                    {
                        nCount++;
                        // ipArray may be null, in which case addresses are only counted.
                        ipArray?.Add(ipStr);
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        // Errors from the host lookup are swallowed, and the count reached so far is returned.
        return nCount;
    }

    #region 协议函数

    public static int JointArgument(byte action, byte type, short param)
    {
        // action fills bits 0–7, type bits 8–15 and param bits 16–31. For example, action 1, type
        // 2 and param 3 give 0x00030201.
        int value = ((0xFF & action) << 0) |
                    ((0xFF & type) << 8) |
                    (0xFFFF & param) << 16;
        return value;
    }

    #endregion

}
