using Newtonsoft.Json;
using Brireria.Base.Log;
using System.Security.Cryptography;

namespace Brireria.Bll.Model.ArpData;

/// <summary>
/// 设备网络配置信息（新版设备）
/// 对应设置命令0：(WriteProperties)
/// getInterface命令返回的JSON格式
/// </summary>
public class DeviceNetworksInfo
{
    /// <summary>
    /// 设备网络接口列表
    /// </summary>
    [JsonProperty("networks")]
    public List<ArpNetwork> Networks { get; set; }

    /// <summary>
    /// Sent together with IsEnablePasswordCheck, which makes a set command trigger the device's
    /// password check.
    /// </summary>
    [JsonProperty("password")]
    public string Password { get; set; }

    /// <summary>
    /// 设置指令时，触发密码校验
    /// </summary>
    [JsonProperty("isEnablePasswordCheck")]
    public bool IsEnablePasswordCheck { get; set; }
}

/// <summary>
/// 设备网络信息
/// 对应设置命令0：(WriteProperties)
/// </summary>
public class ArpNetwork
{
    /// <summary>
    /// 唯一标识设备网卡，从1开始
    /// </summary>
    [JsonProperty("index")]
    public int Index { get; set; }

    /// <summary>
    /// 接口类型
    /// 0: Ethernet（默认值）, 1: Other, 2: Wi-Fi, 3: Bluetooth, 4: Can, 5: Serial, 6: Cellular, 
    /// 7: Tablet port usb/pc, 8: Host port usb, 9: Loopback, 10: Virtual
    /// </summary>
    [JsonProperty("interfaceType")]
    public int InterfaceType { get; set; }

    /// <summary>
    /// 接口状态
    ///  NetworkAlive = 0
    ///  NetworkREADY = 1
    ///  NetworkUP = 2
    ///  NetworkDISABLED = 3
    ///  NetworkDOWN = 4
    ///  NetworkDORMANT = 5
    /// </summary>
    [JsonProperty("state")]
    public int State { get; set; }

    /// <summary>
    /// MAC地址（必填）
    /// </summary>
    [JsonProperty("mac")]
    public string MAC { get; set; } = "";

    /// <summary>
    /// IP地址（必填）
    /// </summary>
    [JsonProperty("ip")]
    public string Ip { get; set; } = "";

    /// <summary>
    /// 子网掩码（必填）
    /// </summary>
    [JsonProperty("subnetMask")]
    public string SubnetMask { get; set; } = "";

    /// <summary>
    /// 网关（必填）
    /// </summary>
    [JsonProperty("gateway")]
    public string Gateway { get; set; } = "";

    /// <summary>
    /// DHCP开关
    /// 0:关闭 1:打开
    /// </summary>
    [JsonProperty("dhcp")]
    public int Dhcp { get; set; }

    /// <summary>
    /// 网络信息是否已修改
    /// 修改后在网口断开后重连即可应用新的网络信息
    /// </summary>
    [JsonProperty("isNetworkModified")]
    public bool IsNetworkModified { get; set; }
}

/// <summary>
/// 设备返回的错误信息
/// 对应设置命令0：(WriteProperties)返回值|ARP信息错误
/// </summary>
public class ArpErrorInfo
{
    /// <summary>
    /// Interface信息错误码
    /// </summary>
    [JsonProperty("errorCode")]
    public int errorCode { get; set; }

    /// <summary>
    /// 错误描述
    /// </summary>
    [JsonProperty("error")]
    public string Error { get; set; } = string.Empty;
}

/// <summary>
/// 0x84发现设备返回类型
/// </summary>
public class DeviceSearchData
{
    /// <summary>
    /// Starts as an empty list, so a reply that omits searchInfo can still be iterated. An explicit
    /// JSON null still replaces it with null.
    /// </summary>
    [JsonProperty("searchInfo")]
    public List<DeviceSearchResponseData> SearchInfo { get; set; } = new List<DeviceSearchResponseData>();
}

/// <summary>
/// 0x84查询设备数据
/// 同设备返回的DeviceSearchResponseData的3个属性
/// </summary>
public class DeviceSearchDataItem
{
    /// <summary>
    /// 型号ID
    /// 必填，电源为0，视源为非0正整数
    /// </summary>
    [JsonProperty("modelId")]
    public int ModelId { get; set; }
}

/// <summary>
///  0x84回复发现的设备类型
/// </summary>
public class DeviceSearchResponseData
{
    /// <summary>
    /// 厂家
    /// </summary>
    [JsonProperty("manufacturer")]
    public string Manufacturer { get; set; } = "";

    /// <summary>
    /// 型号ID
    /// 电源为0，视源为非0正整数
    /// </summary>
    [JsonProperty("modelId")]
    public int ModelId { get; set; }

    /// <summary>
    /// 型号名
    /// </summary>
    [JsonProperty("modelName")]
    public string ModelName { get; set; } = "";

    /// <summary>
    /// SN码
    /// </summary>
    [JsonProperty("sn")]
    public string SN { get; set; } = "";

    /// <summary>
    /// IP地址
    /// </summary>
    [JsonProperty("ip")]
    public string? Ip { get; set; }

    /// <summary>
    /// 设备名称
    /// </summary>
    [JsonProperty("deviceName")]
    public string DeviceName { get; set; } = "";

    /// <summary>
    /// 设备类型
    /// 0为视源 非0为电源
    /// </summary>
    [JsonProperty("nodeType")]
    public int NodeType { get; set; }

    /// <summary>
    /// 加密方式
    /// </summary>
    [JsonProperty("encryption")]
    public Encryption Encryption { get; set; }

    /// <summary>
    /// 协议列表
    /// </summary>
    [JsonProperty("protocols")]
    public List<Protocol> Protocols { get; set; }

    /// <summary>
    /// 连接数限制
    /// </summary>
    [JsonProperty("connectionLimit")]
    public ConnectionLimit ConnectionLimit { get; set; }
}

/// <summary>
/// 0x84加密方式
/// </summary>
public class Encryption
{
    /// <summary>
    /// Declared as sbyte, so a value outside -128..127 makes deserialization of the whole reply
    /// fail.
    /// </summary>
    [JsonProperty("encryMode")]
    public sbyte EncryMode { get; set; }

    [JsonProperty("encryParameters")]
    public string EncryParameters { get; set; } = "";
}

/// <summary>
/// 0x84协议列表
/// </summary>
public class Protocol
{
    /// <summary>
    /// 帧大小（字节）
    /// 必填，电源为0，视源为"AA,55"等
    /// </summary>
    [JsonProperty("frameSize")]
    public int FrameSize { get; set; }

    /// <summary>
    /// 链路类型
    /// 必填，电源为"none"，视源为"ethernet"等
    /// </summary>
    [JsonProperty("linkType")]
    public string LinkType { get; set; } = "";

    /// <summary>
    /// 协议类型
    /// 必填，电源为"sbnp"，视源为"novasp"等
    /// </summary>
    [JsonProperty("protocolType")]
    public string ProtocolType { get; set; } = "";

    /// <summary>
    /// 协议版本
    /// 必填，如果是蓝牙等没有协议版本，传"1.0.0"
    /// </summary>
    [JsonProperty("protocolVersion")]
    public string ProtocolVersion { get; set; } = "1.0.0";

    /// <summary>
    /// API版本
    /// 必填，如果是不支持api版本号的默认传""
    /// </summary>
    [JsonProperty("apiVersion")]
    public string ApiVersion { get; set; } = "";

    /// <summary>
    /// 端口号
    /// 必填
    /// </summary>
    [JsonProperty("port")]
    public short Port { get; set; } = 5200;
}

/// <summary>
/// 0x84连接数限制
/// </summary>
public class ConnectionLimit
{
    /// <summary>
    /// 当前连接数
    /// 必填
    /// </summary>
    [JsonProperty("connectedNum")]
    public int ConnectedNum { get; set; }

    /// <summary>
    /// 最大连接数, &lt;= 0时表示不限连接数
    /// 必填
    /// </summary>
    [JsonProperty("maxClientsNum")]
    public int MaxConnectionNum { get; set; } = -1;
}

/// <summary>
/// 帧协议相关EL和ED的AES加密实现类
/// 使用固定密钥和IV的AES/CBC/PKCS7Padding算法
/// </summary>
public static class NovaAesEncryption
{
    /// <summary>
    /// Encrypt and Decrypt share this fixed key and IV, so whatever reads these frames must use the
    /// same values. Changing either breaks the exchange with existing frames.
    /// </summary>
    private const string KeyBase64 = "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=";
    /// <summary>
    /// This is decoded once, during type initialization. A malformed string would make every use of
    /// the class throw TypeInitializationException.
    /// </summary>
    private static readonly byte[] Key = Convert.FromBase64String(KeyBase64);
    /// <summary>
    /// The IV is 16 bytes, which is the AES block size that CBC mode requires.
    /// </summary>
    private static readonly byte[] IV = new byte[16];

    /// <summary>
    /// Returns null both for null or empty input and for a failure, so callers cannot tell the two
    /// apart. Output is the input padded up to the next multiple of 16, and an exact multiple gains
    /// a whole padding block: 20 bytes become 32, and 32 become 48.
    /// </summary>
    public static byte[]? Encrypt(byte[] plainData)
    {
        if (plainData == null || plainData.Length == 0)
        {
            return null;
        }

        try
        {
            // A new Aes instance per call means no transform state is shared between concurrent
            // callers.
            using var aes = Aes.Create();
            aes.Key = Key;
            aes.IV = IV;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            using var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            return encryptor.TransformFinalBlock(plainData, 0, plainData.Length);
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("NovaAesEncryption加密失败", ex);
            return null;
        }
    }

    /// <summary>
    /// AES解密
    /// </summary>
    /// <param name="encryptedData">加密后的字节数组</param>
    /// <returns>解密后的字节数组</returns>
    public static byte[]? Decrypt(byte[] encryptedData)
    {
        if (encryptedData == null || encryptedData.Length == 0)
        {
            return null;
        }

        try
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            aes.IV = IV;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            using var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
            // Input whose length is not a multiple of 16, or whose last block has bad PKCS7
            // padding, throws CryptographicException. That exception is logged and turned into
            // null.
            return decryptor.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("NovaAesEncryption解密失败", ex);
            return null;
        }
    }
}

/// <summary>
/// Nova 扩展协议帧（ARP 扩展负载解析后的形式）：帧体携带 TLV 数据
/// </summary>
public class NovaFrame
{
    /// <summary>
    /// 命令码（见 <see cref="NovaCommandCode"/>）
    /// </summary>
    public uint Command { get; set; }

    /// <summary>
    /// Initialized so that Body.TlvData is reachable on a new frame without null checks.
    /// </summary>
    public NovaFrameBody Body { get; set; } = new NovaFrameBody();
}

/// <summary>
/// Nova 扩展协议帧体
/// </summary>
public class NovaFrameBody
{
    public NovaTlvData TlvData { get; set; } = new NovaTlvData();
}

/// <summary>
/// 帧体 TLV 数据：设备返回的错误码与 JSON 用户数据
/// </summary>
public class NovaTlvData
{
    /// <summary>
    /// Kept apart from UserData, and GetUserData never looks at it. Check it before relying on the
    /// payload.
    /// </summary>
    public int ErrorCode { get; set; }

    /// <summary>
    /// Defaults to an empty array, but the setter accepts null, which is why GetUserData guards
    /// against both.
    /// </summary>
    public byte[] UserData { get; set; } = Array.Empty<byte>();

    /// <summary>
    /// 将用户数据按 UTF-8 JSON 反序列化；无数据或格式不符时返回 default
    /// </summary>
    public T? GetUserData<T>()
    {
        if (UserData == null || UserData.Length == 0)
        {
            return default;
        }

        try
        {
            // The bytes are read as UTF-8. A literal JSON null also yields default. Only
            // JsonException is caught, so any other exception reaches the caller.
            return JsonConvert.DeserializeObject<T>(System.Text.Encoding.UTF8.GetString(UserData));
        }
        catch (JsonException ex)
        {
            NLogHelper.LogError("NovaTlvData用户数据解析失败", ex);
            return default;
        }
    }
}
