/*
 * Converts a slice of an array, chosen by offset and count, between byte, sbyte and lowercase
 * hex-string forms; a count of 0 means through the end of the array. The three array converters
 * return null for a null or empty input, and also when the slice is out of range, which they log
 * through NLogHelper. BytesToHexString returns an empty string for empty input but lets range
 * errors reach the caller. MiscHelper.CheckSum relies on BytesToSBytes.
 */
using Brireria.Base.Log;

using System.Text;

namespace Brireria.Base.Utils.Helper;

public static partial class XBitConverter
{
    private const string LogTag = "XBitConverter";

    #region 字节转换

    /// <summary>
    /// 字节集转有符号字节集（-128 ~ 127）
    /// </summary>
    /// <param name="buffer">待转换字节集</param>
    /// <param name="offset">起始位置（默认：0）</param>
    /// <param name="count">读取字节数（默认：0 表示全部）</param>
    /// <returns>有符号字节集，转换失败返回 null</returns>
    public static sbyte[]? BytesToSBytes(byte[] buffer, int offset = 0, int count = 0)
    {
        try
        {
            if (buffer == null || buffer.Length == 0)
                return null;

            // count 0 takes the rest: a 10-byte buffer with offset 4 gives 6 bytes. A count that
            // runs past the end throws IndexOutOfRangeException, which is caught below.
            if (count == 0)
            {
                count = buffer.Length - offset;
            }

            sbyte[] sbytes = new sbyte[count];
            for (int i = 0; i < count; i++)
            {
                // The unchecked cast keeps the bits: 200 becomes -56, and 127 stays 127.
                sbytes[i] = (sbyte)buffer[i + offset];
            }
            return sbytes;
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("bytes_to_sbytes", ex);
        }
        return null;
    }

    /// <summary>
    /// 字节集转无符号字节集（0 ~ 255）
    /// </summary>
    /// <param name="buffer">待转换字节集</param>
    /// <param name="offset">起始位置（默认：0）</param>
    /// <param name="count">读取字节数（默认：0 表示全部）</param>
    /// <returns>无符号字节集，转换失败返回 null</returns>
    public static byte[]? BytesToUBytes(byte[] buffer, int offset = 0, int count = 0)
    {
        try
        {
            if (buffer == null || buffer.Length == 0)
                return null;

            if (count == 0)
            {
                count = buffer.Length - offset;
            }

            byte[] result = new byte[count];
            // Array.Copy throws ArgumentException when offset plus count passes the end, and that
            // is caught below.
            Array.Copy(buffer, offset, result, 0, count);
            return result;
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("bytes_to_ubytes", ex);
        }
        return null;
    }

    /// <summary>
    /// 有符号字节集转字节集
    /// </summary>
    /// <param name="sbytes">有符号字节集</param>
    /// <param name="offset">起始位置（默认：0）</param>
    /// <param name="count">读取字节数（默认：0 表示全部）</param>
    /// <returns>字节集，转换失败返回 null</returns>
    public static byte[]? SBytesToBytes(sbyte[] sbytes, int offset = 0, int count = 0)
    {
        try
        {
            if (sbytes == null || sbytes.Length == 0)
                return null;

            if (count == 0)
            {
                count = sbytes.Length - offset;
            }

            byte[] buffer = new byte[count];
            for (int i = 0; i < count; i++)
            {
                // The cast keeps the bits: -1 becomes 255, and -128 becomes 128.
                buffer[i] = (byte)sbytes[i + offset];
            }
            return buffer;
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("sbytes_to_bytes", ex);
        }
        return null;
    }

    /// <summary>
    /// 将字节集转换为 16 进制字符串
    /// </summary>
    /// <param name="buffer">字节集</param>
    /// <param name="offset">起始位置（默认：0）</param>
    /// <param name="count">字节数（默认：0 表示全部）</param>
    /// <returns>16 进制字符串</returns>
    public static string BytesToHexString(byte[] buffer, int offset = 0, int count = 0)
    {
        if (buffer == null || buffer.Length == 0)
            return string.Empty;

        // With no try here, an offset or explicit count past the end throws to the caller.
        if (count == 0)
        {
            count = buffer.Length - offset;
        }

        StringBuilder sbString = new StringBuilder();
        for (int i = 0; i < count; i++)
        {
            // x2 gives two lowercase hex digits per byte, e.g. {0x0A, 0xFF} gives 0aff.
            sbString.Append(buffer[offset + i].ToString("x2"));
        }
        return sbString.ToString();
    }

    #endregion

}
