using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace brireria.Core.Device.Model.Device;

public class DeviceModel : BaseDeviceModel
{
    #region 变量

    /// <summary>
    /// 发现设备命令时间
    /// </summary>
    public DateTime TimeOfDiscovery { get; set; } = DateTime.MinValue;

    /// <summary>
    /// arp刷新时间
    /// </summary>
    public DateTime LastArpTime { get; set; } = DateTime.MinValue;

    /// <summary>
    /// 设备组id
    /// </summary>
    public string DeviceGroupId { get; set; } = DeviceModel.GROUPROOTNODE;

    /// <summary>
    /// ip是否有效
    /// </summary>
    public bool IsIpValid { get; set; } = true;

    #endregion

    #region 设备属性

    /// <summary>
    /// 产品名称（产品型号）
    /// </summary>
    public string ProductName { get; set; }

    /// <summary>
    /// 系统平台
    /// </summary>
    public string Platform { get; set; }

    /// <summary>
    /// 屏体序列号
    /// </summary>
    public string Sn { get; set; }

    /// <summary>
    /// 屏体宽度
    /// </summary>
    public int ScreenWidth { get; set; }

    /// <summary>
    /// 屏体高度
    /// </summary>
    public int ScreenHeight { get; set; }

    /// <summary>
    /// 屏体宽度
    /// </summary>
    public int Width
    {
        // Uses the display width when the screen width is zero or negative. For example,
        // ScreenWidth 0 and DisplayWidth 1920 gives 1920.
        get
        {
            if(ScreenWidth <= 0)
                return DisplayWidth;
            return ScreenWidth;
        }
    }

    /// <summary>
    /// 屏体高度
    /// </summary>
    public int Height
    {
        // Falls back to DisplayHeight when ScreenHeight is zero or negative.
        get
        {
            if (ScreenHeight <= 0)
                return DisplayHeight;
            return ScreenHeight;
        }
    }

    /// <summary>
    /// 设备别名
    /// </summary>
    public string AliasName { get; set; }

    /// <summary>
    /// 设备标识
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Ftp端口
    /// </summary>
    public int FtpPort { get; set; }

    /// <summary>
    /// Tcp端口
    /// </summary>
    public int TcpPort { get; set; }

    /// <summary>
    /// 配置Ftp端口
    /// </summary>
    public int SyssetFtpPort { get; set; }

    /// <summary>
    /// 配置Tcp端口
    /// </summary>
    public int SyssetTcpPort { get; set; }

    /// <summary>
    /// 终端入口端口，如果如果为0，传统；如果为1，80相关http，如果为1，80相关websocket
    /// </summary>
    public int TerminalEntrancePortHttps { get; set; }

    /// <summary>
    /// Port that is compared with TERMINALENTRANCEPORTWEBSOCKET.
    /// </summary>
    public int TerminalEntrancePortWebSocket { get; set; }

    /// <summary>
    ///  机型ID
    /// </summary>
    public int ModelId { get; set; }

    /// <summary>
    ///  私密信息
    /// </summary>
    public bool Privacy { get; set; }

    /// <summary>
    /// IP地址
    /// </summary>
    public string IpAddress { get; set; }

    /// <summary>
    /// token信息
    /// </summary>
    public string Token { get; set; }

    /// <summary>
    /// 密码
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// 设备在发现列表中的序号
    /// </summary>
    public int OrderIndex { get; set; }

    /// <summary>
    /// ip地址是否设置
    /// </summary>
    public bool IsAppointIp { get; set; }

    /// <summary>
    /// 设备UDP发现时建立的时间饮
    /// </summary>
    public DateTime CreatedTime { get; set; }

    /// <summary>
    /// 设备UDP发现时建立的时间饮
    /// </summary>
    public DateTime UpdateTime { get; set; }

    /// <summary>
    /// 使用固件密码是否自动登录
    /// </summary>
    public bool AutoLogin { get; set; }

    /// <summary>
    /// 设备网络传输类型
    /// </summary>
    public DeviceType DeviceType { get; set; }

    /// <summary>
    /// 设备状态
    /// </summary>
    private DeviceStatus _status;
    /// <summary>
    /// Going offline is logged on every set to INVALID, including when the status is already
    /// INVALID.
    /// </summary>
    public DeviceStatus Status
    {
        get => _status;
        set
        {
            if (value == DeviceStatus.INVALID)
            {
                // Sn or AliasName may be null; the string concatenation still works with null.
                NLogHelper.LogDebug("设备离线:" + Sn + " " + AliasName );            
            }
            _status = value;
        }
    }

    /// <summary>
    /// 固件版本
    /// </summary>
    public FirmwareVersionInfo Version { get; set; }


    /// <summary>
    /// 支持功能配置信息
    /// </summary>
    public SupportedFunctionConfig SFConfig { get; set; }

    /// <summary>
    /// Lowercase name kept as is, because serialized names may depend on it.
    /// </summary>
    public string user { get; set; }

    /// <summary>
    /// 登陆app请求连结的标记
    /// </summary>
    public bool IsBizLogicConnected { get; set; }

    /// <summary>
    /// 登陆syset请求连接的标记
    /// </summary>
    public bool IsSyssetConnected { get; set; }

    /// <summary>
    /// 设备连结IP和优先级
    /// </summary>
    public List<DeviceConnectInfo> IpBeans { get; set; }

    /// <summary>
    /// 显示宽度
    /// </summary>
    public int DisplayWidth { get; set; }
    /// <summary>
    /// 显示高度
    /// </summary>
    public int DisplayHeight { get; set; }
    /// <summary>
    /// 最大宽度
    /// </summary>
    public int MaxWidth { get; set; }

    #endregion

    /// <summary>
    /// The signature changes whenever any shown field changes. It uses Width and Height, so a
    /// change only in the fallback display size also changes it.
    /// </summary>
    public static string BuildDeviceTreeDisplaySignature(DeviceModel deviceModel)
    {
        return string.Join("\u001F",
            deviceModel.AliasName ?? string.Empty,
            deviceModel.IpAddress ?? string.Empty,
            deviceModel.ProductName ?? string.Empty,
            deviceModel.Version?.SystemVersionName ?? string.Empty,
            deviceModel.Status.ToString(),
            deviceModel.Width.ToString(),
            deviceModel.Height.ToString());
    }

    /// <summary>
    /// Group id for devices that belong to no group, and the default value of DeviceGroupId.
    /// </summary>
    public const string GROUPROOTNODE = "Root";

    /// <summary>
    /// 终端入口端口值
    /// </summary>
    public const int TERMINALENTRANCEPORTHTTPS = 16674;
    /// <summary>
    /// 终端入口端口值
    /// </summary>
    public const int TERMINALENTRANCEPORTWEBSOCKET = 16675;

    /// <summary>
    /// Defaults to 5000 until it is set from elsewhere.
    /// </summary>
    public int TrafficPort { get; set; } = 5000;
}

/// <summary>
/// One way to reach a device. The lowercase property names are used as they stand.
/// </summary>
public class DeviceConnectInfo
{
    public DeviceConnectType type { get; set; }
    public string ip { get; set; }
    public int priority { get; set; }
}
