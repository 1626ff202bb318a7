/*
 * Writes short and int values into a caller's buffer in little-endian order and formats a byte as
 * two lowercase hex digits. It also wraps Newtonsoft JSON serialization and deserialization, and
 * packs three fields into one int.
 */
using Newtonsoft.Json;
using System;
using System.Text;

namespace Brireria.Base.Utils.Helper;

public static partial class XBitConverter
{
    public static char[] hexDigits = {
            '0', '1', '2', '3', '4', '5', '6', '7',
            '8', '9', 'a', 'b', 'c', 'd', 'e', 'f'};

    public static void ShortToBytes(byte[] buffer, int offset, short value)
    {
        // The lowest byte goes first: 0x1234 writes 0x34 then 0x12, so the buffer must hold two
        // bytes from offset.
        buffer[offset] = (byte)(value);
        buffer[offset + 1] = (byte)(value >> 8);
    }

    public static void ByteToBytes(byte[] buffer, int offset, byte value)
    {
        buffer[offset] = value;
    }

    public static void IntToBytes(byte[] buffer, int offset, int value)
    {
        buffer[offset] = (byte)(value);
        buffer[offset + 1] = (byte)(value >> 8);
        buffer[offset + 2] = (byte)(value >> 16);
        buffer[offset + 3] = (byte)(value >> 24);
    }

    /// <summary>
    /// Convert a byte to the correct hexstring representation
    /// </summary>
    public static string ToHexString(byte b)
    {
        var hex = new StringBuilder(2);
        // The high nibble comes before the low one: 0xA5 gives "a5", and leading zeros are kept,
        // so 0x05 gives "05".
        hex.Append(hexDigits[(b & 0xf0) >> 4]);
        hex.Append(hexDigits[b & 0x0f]);
        return hex.ToString();
    }

    /// <summary>
    /// 类的序列化
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="jsonObject"></param>
    /// <returns></returns>
    public static string DataContractJsonSerialize<T>(T jsonObject)
    {
        try

        {

            string s = JsonConvert.SerializeObject(jsonObject);
            byte[] buf = Encoding.UTF8.GetBytes(s);
            return Encoding.UTF8.GetString(buf);

        }

        catch (Exception)

        {
            throw;

        }
    }

    /// <summary>
    /// 类的反序列化
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="json"></param>
    /// <returns></returns>
    public static T? DataContractJsonDeserialize<T>(string json)
    {
        try

        {

            T? obj;

            // Only text that starts with { and ends with } is parsed; arrays, text with
            // surrounding whitespace or other JSON return default.
            if (!json.EndsWith("}") || !json.StartsWith("{"))
            {
                return default;
            }

            byte[] buf = Encoding.UTF8.GetBytes(json);


            // The text is deserialized after a UTF-8 encode and decode round trip, and Newtonsoft
            // errors reach the caller unchanged.
            obj = JsonConvert.DeserializeObject<T?>(Encoding.UTF8.GetString(buf));

            return obj;
        }

        catch (Exception)

        {

            throw;

        }
    }

    /// <summary>
    /// 将参数值param左移16位，type左移8位，action左移0位
    /// </summary>
    /// <param name="param">参数值</param>
    /// <param name="type">类型</param>
    /// <param name="action">动作</param>
    /// <returns></returns>
    public static int JointArgument(short param, byte type, byte action)
    {
        // Bits 0-7 hold action, 8-15 hold type and 16-31 hold param: param 1, type 2 and action 3
        // give 0x00010203.
        return ((0xff & action) | ((0xff & type) << 8) | ((0xffff & param) << 16));
    }
}
