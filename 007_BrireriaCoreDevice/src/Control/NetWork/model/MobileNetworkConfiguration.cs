/*
 * Newtonsoft.Json shapes for a device's mobile network. MobileNetworkConfiguration nests a
 * BasicConfiguration of switches and signal level with an AdvancedConfiguration of network type
 * and APN. Separate payloads cover the APN list, flight mode, logs, hardware and connection state,
 * module details, SIM mode, device key, network checks, NTP and a Wi-Fi config path. Behaviour
 * lies only in ApnInfo.UpdataApnInfo, which merges another entry into this one, in
 * SimSwitch.IsEntitySim, and in defaults set by initializers and constructors. Classes marked
 * DataContract are opt-in for Newtonsoft.Json, so a property added there is left out of the JSON
 * unless it gets JsonProperty or DataMember.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Device.Control.NetWork.model
{
    /// <summary>
    /// 高级项配置
    /// </summary>
    [DataContract]
    public class AdvancedConfiguration
    {
        private MobileNetworkType _networkType;

        /// <summary>
        /// 网络类型
        /// </summary>
        [JsonProperty("networkType")]
        public MobileNetworkType NetworkType
        {
            get { return _networkType; }
            set
            {
                _networkType = value;
            }
        }

        /// <summary>
        /// Starts as an APN with an empty provider name, so Apn is not null on a new instance; JSON
        /// carrying "APN": null still sets it to null.
        /// </summary>
        private APN _apn = new APN("");

        /// <summary>
        /// APN
        /// </summary>
        [JsonProperty("APN")]
        public APN Apn
        {
            get => _apn;
            set
            {
                _apn = value;
            }
        }

    }

    /// <summary>
    /// Has no parameterless constructor, so Newtonsoft.Json builds it through the providerName
    /// constructor, matching the JSON key providerName to that parameter.
    /// </summary>
    public class APN
    {
        /// <summary>
        /// APN 的 providername
        /// </summary>
        [JsonProperty("providerName")]
        public string ProviderName { get; set; }

        public APN(string providerName)
        {
            ProviderName = providerName;
        }


    }
    /// <summary>
    /// Top-level wrapper whose "APNs" array holds the ApnInfo entries.
    /// </summary>
    [DataContract]
    public class APNs
    {
        [JsonProperty("APNs")]
        public List<ApnInfo> ApnList { get; set; }
    }

    /// <summary>
    /// One access point entry; every field except the three booleans is a string as received, so
    /// Port and MmsPort stay text and are not parsed in this class.
    /// </summary>
    [DataContract]
    public class ApnInfo
    {
        [JsonProperty("isNeedUpdate")]
        public bool IsNeedUpdate { get; set; }
        /// <summary>
        /// 索引
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty("name")]
        public string CarrierName { get; set; }

        /// <summary>
        /// 接入点名称
        /// </summary>
        [JsonProperty("apn")]
        public string Apn { get; set; }


        /// <summary>
        /// 代理
        /// </summary>
        [JsonProperty("proxy")]
        public string Proxy { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        [JsonProperty("port")]
        public string Port { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        [JsonProperty("user")]
        public string User { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// 服务器
        /// </summary>
        [JsonProperty("server")]
        public string Server { get; set; }

        /// <summary>
        /// mmsc
        /// </summary>
        [JsonProperty("mmsc")]
        public string Mmsc { get; set; }

        /// <summary>
        /// mmsproxy
        /// </summary>
        [JsonProperty("mmsproxy")]
        public string Mmsproxy { get; set; }

        /// <summary>
        /// mmsport
        /// </summary>
        [JsonProperty("mmsport")]
        public string MmsPort { get; set; }

        /// <summary>
        /// MCC
        /// </summary>
        [JsonProperty("mcc")]
        public string Mcc { get; set; }

        /// <summary>
        /// MNC
        /// </summary>
        [JsonProperty("mnc")]
        public string Mnc { get; set; }
        /// <summary>
        /// authtype
        /// </summary>
        [JsonProperty("authtype")]
        public string Authtype { get; set; }
        /// <summary>
        /// type
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
        /// <summary>
        /// protocol
        /// </summary>
        [JsonProperty("protocol")]
        public string Protocol { get; set; }
        /// <summary>
        /// roamingProtocol
        /// </summary>
        [JsonProperty("roamingProtocol")]
        public string ApnroamingProtocol { get; set; }
        /// <summary>
        /// isUserDefined
        /// </summary>
        [JsonProperty("isUserDefined")]
        public bool IsUserDefined { get; set; }

        /// <summary>
        /// isUsed
        /// </summary>
        [JsonProperty("isUsed")]
        public bool IsUsed { get; set; }

        /// <summary>
        /// 比较 APN 信息是否有修改
        /// </summary>
        /// <param name="apnInfo">APN 信息</param>
        /// <returns>返回true表示有改变</returns>
        public bool UpdataApnInfo(ApnInfo apnInfo)
        {
            // Copies each differing field from apnInfo into this entry and returns whether any
            // differed, checking every field rather than stopping at the first change. Sixteen
            // fields take part; Id, IsNeedUpdate, IsUserDefined and IsUsed are neither compared
            // nor copied. String comparison is ordinal by value, so null and an empty string count
            // as different. Example: if only Port differs, "80" here and "8080" in apnInfo, Port
            // becomes "8080" and the result is true; a second call with the same apnInfo returns
            // false. A null apnInfo throws NullReferenceException at the first comparison.
            var isChanged = false;
            if (apnInfo.CarrierName != this.CarrierName)
            {
                this.CarrierName = apnInfo.CarrierName;
                isChanged = true;
            }

            if (apnInfo.Apn != this.Apn)
            {
                this.Apn = apnInfo.Apn;
                isChanged = true;
            }

            if (apnInfo.Proxy != this.Proxy)
            {
                this.Proxy = apnInfo.Proxy;
                isChanged = true;
            }

            if (apnInfo.Port != this.Port)
            {
                this.Port = apnInfo.Port;
                isChanged = true;
            }

            if (apnInfo.User != this.User)
            {
                this.User = apnInfo.User;
                isChanged = true;
            }

            if (apnInfo.Password != this.Password)
            {
                this.Password = apnInfo.Password;
                isChanged = true;
            }

            if (apnInfo.Server != this.Server)
            {
                this.Server = apnInfo.Server;
                isChanged = true;
            }

            if (apnInfo.Mmsc != this.Mmsc)
            {
                this.Mmsc = apnInfo.Mmsc;
                isChanged = true;
            }

            if (apnInfo.Mmsproxy != this.Mmsproxy)
            {
                this.Mmsproxy = apnInfo.Mmsproxy;
                isChanged = true;
            }

            if (apnInfo.MmsPort != this.MmsPort)
            {
                this.MmsPort = apnInfo.MmsPort;
                isChanged = true;
            }

            if (apnInfo.Mcc != this.Mcc)
            {
                this.Mcc = apnInfo.Mcc;
                isChanged = true;
            }

            if (apnInfo.Mnc != this.Mnc)
            {
                this.Mnc = apnInfo.Mnc;
                isChanged = true;
            }

            if (apnInfo.Authtype != this.Authtype)
            {
                this.Authtype = apnInfo.Authtype;
                isChanged = true;
            }

            if (apnInfo.Type != this.Type)
            {
                this.Type = apnInfo.Type;
                isChanged = true;
            }

            if (apnInfo.Protocol != this.Protocol)
            {
                this.Protocol = apnInfo.Protocol;
                isChanged = true;
            }

            if (apnInfo.ApnroamingProtocol != this.ApnroamingProtocol)
            {
                this.ApnroamingProtocol = apnInfo.ApnroamingProtocol;
                isChanged = true;
            }

            return isChanged;
        }
    }

    /// <summary>
    /// 基础配置
    /// </summary>
    [DataContract]
    public class BasicConfiguration
    {
        /// <summary>
        /// Sets the three switches; SingleLevel is not a parameter and stays 0 until assigned or
        /// deserialized.
        /// </summary>
        public BasicConfiguration(bool mobleDataEnable, bool dataRoaming, bool enable4G)
        {
            MobleDataEnable = mobleDataEnable;
            DataRoamingEnable = dataRoaming;
            Enable4G = enable4G;
        }

        /// <summary>
        /// 移动数据使能开关，网络异常的时候，自动切回 SIM 卡 APN

        /// </summary>
        [JsonProperty("mobileData")]
        public bool MobleDataEnable { get; set; }

        /// <summary>
        /// 数据漫游
        /// </summary>
        [JsonProperty("dataRoaming")]
        public bool DataRoamingEnable { get; set; }

        /// <summary>
        /// 使能4G
        /// </summary>
        [JsonProperty("enable4G")]
        public bool Enable4G { get; set; }


        /// <summary>
        /// 拨号成功后的信号强度
        /// </summary>
        [JsonProperty("level")]
        public int SingleLevel { get; set; }

    }

    /// <summary>
    /// 4G网络配置
    /// </summary>
    [DataContract]
    public class MobileNetworkConfiguration
    {
        /// <summary>
        /// 基础配置

        /// </summary>
        [JsonProperty("basicConfigs")]
        public BasicConfiguration BasicConfiguration { get; set; }

        /// <summary>
        /// 高级配置
        /// </summary>
        [JsonProperty("advanced")]
        public AdvancedConfiguration AdvancedConfiguration { get; set; }
    }

    /// <summary>
    /// 这个兼容播控端的代码，只做成功与否判空
    /// </summary>
    [DataContract]
    public class MobileNetworkConfigurationCompatible
    {
          [JsonProperty("errorDiscription")]
        public string ErrorDiscription { get; set; }
    }
    [DataContract]
    /// <summary>
    /// 飞行模式
    /// </summary>
    public class FlightMode
    {
        /// <summary>
        /// 飞行模式
        /// </summary>
        [JsonProperty("enable")]
        public bool FlightModeEnable { get; set; }
    }


    [DataContract]
    public class MobileNetworkLog
    {
      /// <summary>
        /// 日志文件路径
        /// </summary>
        [JsonProperty("path")]
        public string LogPath { get; set; }
    }

    /// <summary>
    /// 硬件状态

    /// </summary>
    [DataContract]
    public class HardwareState
    {
        /// <summary>
        /// State maps to the JSON key "enable", not "state".
        /// </summary>
        [JsonProperty("enable")]
        public bool State { get; set; }
    }

    /// <summary>
    /// 4G网络连接状态

    /// </summary>
    [DataContract]
    public class MobileNetStatus
    {
        /// <summary>
        /// Both values are raw integers from the JSON; nothing here maps them to named states.
        /// </summary>
        [JsonProperty("mobileNetState")]
        public int State { get; set; }

        [JsonProperty("netType")]
        public int NetType { get; set; }
    }
    [DataContract]
    public class ModuleInfo
    {
        [JsonProperty("imei")]
        public string IMEI { get; set; }

        /// <summary>
        /// ModuleType holds the "model" string while the integer "moduleType" key goes to
        /// ModuleTypeCode; the names cross over, so go by the JSON keys when editing.
        /// </summary>
        [JsonProperty("model")]
        public string ModuleType { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("isSupportSoftSim")]
        public bool IsSupportSoftSim { get; set; }
        [JsonProperty("moduleType")]
        public int ModuleTypeCode { get; set; }
    }

    [DataContract]
    public class SimSwitch
    {
        [JsonProperty("simMode")]
        public int SimMode { get; set; }

        /// <summary>
        /// Derived and not serialized: true only when SimMode is 2, so SimMode 0 or 1 gives false;
        /// JsonIgnore keeps it out of the JSON in both directions.
        /// </summary>
        [JsonIgnore]
        public bool IsEntitySim => SimMode == 2;
    }

   
    [DataContract]
    public class DeviceKeyInfo
    {
     
        /// <summary>
        /// 是否有删除权限
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }
        [JsonProperty("deviceKey")]
        public string DeviceKey { get; set; }
    }

    public class NetworkCheckInfo
    {
        [JsonProperty("type")]
        public int Type { get; set; }
        [JsonProperty("address")]
        public string Address { get; set; }

        /// <summary>
        /// Initializers give 5 pings and a 5-second timeout; Newtonsoft.Json keeps these when the
        /// JSON omits the keys, and an explicit value replaces them.
        /// </summary>
        [JsonProperty("pingCount")]
        public int PingCount { get; set; } = 5;

        [JsonProperty("pingTimeoutSeconds")]
        public int PingTimeoutSeconds { get; set; } = 5;
    }
    
    public class NetworkCheckInfoResponse
    {
        [JsonProperty("stateCode")]
        public int StateCode { get; set; }
    }

    public class NetworkConfig
    {
        /// <summary>
        /// Without JsonProperty the JSON keys are the lowercase property names themselves; address
        /// is required, so object initializers must set it.
        /// </summary>
        public int type { get; set; }
        public bool enable { get; set; }
        public required string address { get; set; }
    }

    public class NetworkDetection
    {
        /// <summary>
        /// A new instance is enabled with an empty, non-null networkConfigs list.
        /// </summary>
        public NetworkDetection()
        {
            enable = true;
            networkConfigs=new List<NetworkConfig>();
        }
        public bool enable { get; set; }
        public  List<NetworkConfig> networkConfigs { get; set; }
    }

    public class NTPServiceInfo:ViewModelBase
    {
        private bool _enable;

        /// <summary>
        /// 服务器开关状态
        /// </summary>
        [JsonProperty("enable")]
        public bool Enable
        {
            get { return _enable; }
            set
            {
                // Routed through the inherited SetProperty, as in GPSLocationInfo.Enable.
                SetProperty(ref _enable, value, true);
            }
        }
    }

    [DataContract]
    public class WifiConfigPathData
    {
        /// <summary>
        /// DataMember and JsonProperty both name the member "value", so DataContract-based and
        /// Newtonsoft.Json serialization use the same key; it starts as an empty string, not null.
        /// </summary>
        [DataMember(Name = "value")]
        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;
    }
}
