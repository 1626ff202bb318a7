using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Brireria.Core.Device.Model.Device;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    /// <summary>
    /// Input options for applying time settings to a device; the enum-typed members serialize as
    /// names rather than numbers.
    /// </summary>
    public class TimeConfigOptions
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public TimeSyncType CorrectTimeType { get; set; }

        /// <summary>
        /// 是否打开NTP
        /// </summary>
        public bool NtpEnable { get; set; }

        /// <summary>
        /// ntp server地址
        /// </summary>
        public string NtpServer { get; set; }

        /// <summary>
        /// NTP服务的设备SN
        /// </summary>
        public string NtpDeviceSN { get; set; }

        /// <summary>
        /// 是否使用本机NTP服务
        /// </summary>
        public bool NtpLocal { get; set; }

        /// <summary>
        /// 是否打开GPS
        /// </summary>
        public bool GpsEnable { get; set; }

        /// <summary>
        /// 是否打开Lora
        /// </summary>
        public bool LoraEnable { get; set; }

        /// <summary>
        /// mode
        /// 0：单机模式(独立设备)
        /// 1：分机模式(发送校时指令)
        /// 2：主机模式(接收校时指令)
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ModeType LoraMode { get; set; }

        /// <summary>
        /// Channel 23 and address 1 match the RFManageInfo defaults.
        /// </summary>
        public int LoraChannel { get; set; } = 23;

        public int LoraAddress { get; set; } = 1;

        /// <summary>
        /// Time sync over LoRa is on by default.
        /// </summary>
        public bool LoraTimeEnable { get; set; } = true;

        /// <summary>
        /// 同步组
        /// </summary>
        public string LoraGroupId { get; set; }

        public bool NtpServerEnable { get; set; }
        /// <summary>
        /// Same default port as NtpServerConfig; change both together.
        /// </summary>
        public int NtpServerPort { get; set; } = 16672;

        /// <summary>
        /// 需要设置的UTC时间
        /// </summary>
        public long? UtcTimeMillis { get; set; }

        /// <summary>
        /// 需要设置的时区
        /// </summary>
        public string TimeZoneId { get; set; }

        /// <summary>
        /// 需要设置的GMT信息
        /// </summary>
        public string TimeZoneGmt { get; set; }

        /// <summary>
        /// 需要设置的lora参数
        /// </summary>
        public RFManageInfo RfManageInfo { get; set; }

        /// <summary>
        /// 是否在设置Lora前先关闭Lora
        /// </summary>
        public bool CloseLoraFirst { get; set; } = false;

        /// <summary>
        /// 是否先读取已有配置再刷新设置
        /// </summary>
        public bool UseReadAndSetConfig { get; set; } = false;

        /// <summary>
        /// NTP服务使能
        /// </summary>
        public bool? NtpServiceEnable { get; set; }

        /// <summary>
        /// 是否需要刷新基本设置
        /// </summary>
        public bool BaseDeviceConfigChanged { get; set; }

        /// <summary>
        /// 是否需要刷新lora设置（param或channel不一致时为TRUE）
        /// </summary>
        public bool ApplyLora { get; set; }

        /// <summary>
        /// 表明仅设置Lora从机参数时的开启状态
        /// </summary>
        public bool SetLoraSlaveOnly { get; set; }

        /// <summary>
        /// 是否在设校时方式前设置时区
        /// </summary>
        public bool SetZoneAfter { get; set; } = true;
    }
}
