using System.Windows.Media;
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;
namespace Brireria.Core.Device.WebSocketChannel.Model.Peripheral
{
    /// <summary>
    /// Shares its name with the Network namespace class but lives in Peripheral, so callers must
    /// pick the namespace.
    /// </summary>
    public class WSGpsInfo : WSBaseData
    {

        /// <summary>
        /// 是否安装GPS模块
        /// </summary>
        [JsonProperty("isGPSModuleInstall")]
        public bool IsGpsModuleInstall { get; set; }

        /// <summary>
        /// 0定位中，1异常，2已定位
        /// </summary>
        [JsonProperty("gpsSignalState")]
        public int GpsSignalState { get; set; }
    }
    /// <summary>
    /// LoRa mode and last data time; Mode is compared with LoraMode_Master or LoraMode_Slave.
    /// </summary>
    public class WSLoraState : WSBaseData
    {
        /// <summary>
        /// 主机模式
        /// </summary>
        public const int LoraMode_Master = 1;

        /// <summary>
        /// 从机模式
        /// </summary>
        public const int LoraMode_Slave = 2;

        [JsonProperty("mode")]
        public int Mode { get; set; }

        [JsonProperty("dataTime")]
        public long DataTime { get; set; } = 0;

        /// <summary>
        /// The icon, sync-time text and brush are UI state filled locally and kept off the wire by
        /// JsonIgnore.
        /// </summary>
        [JsonIgnore]
        public ImageSource SyncIcon { get; set; }

        [JsonIgnore]
        public string LastSyncTime { get; set; }

        [JsonIgnore]
        public SolidColorBrush SyncTimeColor { get; set; }
    }

    /// <summary>
    /// 基于DeviceApi.Model.Peripheral.LoRaInfo重写。
    /// 原因：
    /// 1. 该类原先缺少Newtonsoft.Json.JsonPropertyAttribute属性-->Web端获取不到数据
    /// </summary>
    public class WSDeviceLoraInfo
    {
        /// <summary>
        /// Lora地址
        /// <para>从 0 到 255 </para>
        /// </summary>
        public int address { get; set; }

        /// <summary>
        /// Lora信道
        /// <para>取值为【0,1,2,3,4,5,6,7】</para>
        /// </summary>
        public int channel { get; set; }

        /// <summary>
        /// 启用标记
        /// </summary>
        public bool enable { get; set; }

        /// <summary>
        /// 组内分区唯一标识
        /// </summary>
        public string groupId { get; set; }

        /// <summary>
        /// 发送间隔
        /// </summary>
        public int interval { get; set; }

        /// <summary>
        /// 独立/主机/从机
        /// </summary>
        public string mode { get; set; }

        /// <summary>
        /// 调控参数
        /// </summary>
        public Regulation regulation { get; set; }

        /// <summary>
        /// 重试次数
        /// </summary>
        public int retryCount { get; set; } = 0;

        /// <summary>
        /// 信号同步状态
        /// </summary>
        public SyncStatus syncStatus { get; set; }

        /// <summary>
        /// 顺序标识 主机随机生成
        /// </summary>
        public int orderId { get; set; }

    }

    /// <summary>
    /// Flags choosing which values LoRa peers keep in sync.
    /// </summary>
    public class Regulation
    {
        /// <summary>
        /// 亮度同步
        /// </summary>
        public bool brightnessEnable { get; set; }
        /// <summary>
        /// 环境值同步
        /// </summary>
        public bool environmentalMonitoring { get; set; }
        /// <summary>
        /// 时间同步
        /// </summary>
        public bool timeEnable { get; set; }
        /// <summary>
        /// 音量同步
        /// </summary>
        public bool volumeEnable { get; set; }
    }
    /// <summary>
    /// Sync state of the LoRa link, status from -1 to 3.
    /// </summary>
    public class SyncStatus
    {
        /// <summary>
        /// 最后一条消息时间
        /// </summary>
        public long lastMessageTime { get; set; }

        /// <summary>
        /// 状态
        /// -1断开连接
        /// 0等待中
        /// 1准备中
        /// 2已连接
        /// 3错误
        /// </summary>
        public int status { get; set; }
    }
}
