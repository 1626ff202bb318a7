using Newtonsoft.Json;
using System.Collections.Generic;

namespace brireria.Core.Device.Control.PlayControl.Model
{
    /// <summary>
    /// 接收卡获取信息
    /// </summary>
    public class ReceiveCardGetInfo
    {
        /// <summary>
        /// Starts as an empty list, so a request built without ports sends an empty array instead
        /// of null.
        /// </summary>
        [JsonProperty("receiveCardList")]
        public List<ReceiveCardRegionModel> ReceiveCardList { get; set; } = new List<ReceiveCardRegionModel>();
    }

    /// <summary>
    /// 接收卡区间信息
    /// </summary>
    public class ReceiveCardRegionModel
    {
        /// <summary>
        /// 指定的接口索引号
        /// 有效值范围：[11, 22]
        ///  </summary>
        [JsonProperty("portIndex")]
        public int PortIndex { get; set; }

        /// <summary>
        /// 被连接的接口索引号
        /// 有效值范围：[11, 22]
        /// </summary>
        [JsonProperty("connectedIndex")]
        public int ConnectedIndex { get; set; }
    }

    /// <summary>
    /// 接收卡返回
    /// </summary>
    public class ReceiveCardReturnInfo
    {
        /// <summary>
        /// No initializer: null after deserializing a reply without receiveCardList, unlike
        /// ReceiveCardGetInfo, so check before iterating.
        /// </summary>
        [JsonProperty("receiveCardList")]
        public List<ReceiveCard> ReceiveCardList { get; set; }
    }

    /// <summary>
    /// CPU使用率
    /// </summary>
    public class CPUUsage
    {
        /// <summary>
        /// Stored as an int, so a fractional usage in the JSON will not deserialize into it.
        /// </summary>
        [JsonProperty("value")]
        public int Value { get; set; }
    }

    /// <summary>
    /// 环境亮度
    /// </summary>
    public class EnvironmentBrightness
    {
        /// <summary>
        /// Same single "value" shape as CPUUsage; the two types are told apart only by which
        /// request they answer.
        /// </summary>
        [JsonProperty("value")]
        public int Value { get; set; }
    }

    /// <summary>
    /// 单个接收卡信息
    /// </summary>
    public class ReceiveCard
    {
        /// <summary>
        /// 所属机型id，与当前设备id一致
        /// </summary>
        [JsonProperty("modelId")]
        public int ModelId { get; set; }

        /// <summary>
        /// 接收卡型号
        /// </summary>
        [JsonProperty("receiveCardModel")]
        public string? ReceiveCardModel { get; set; }

        /// <summary>
        /// 指定的接口索引号
        /// 有效值范围：[11, 22]
        /// </summary>
        [JsonProperty("portIndex")]
        public int PortIndex { get; set; }

        /// <summary>
        /// 被连接的接口索引号
        /// 有效值范围：[11, 22]
        /// </summary>
        [JsonProperty("connectedIndex")]
        public int ConnectedIndex { get; set; }

        /// <summary>
        /// 获取 FPGA 版本信息的硬件版本
        /// </summary>
        [JsonProperty("fpgaHardwareVersionInfo")]
        public string? FpgaHardwareVersionInfo { get; set; }

        /// <summary>
        /// 获取 FPGA 版本信息的固件版本
        /// </summary>
        [JsonProperty("fpgaVersion")]
        public string? FpgaVersion { get; set; }

        /// <summary>
        /// 获取 MCU 版本信息的硬件版本
        /// </summary>
        [JsonProperty("mcuHardwareVersionInfo")]
        public string? McuHardwareVersionInfo { get; set; }

        /// <summary>
        /// 获取 MCU 版本信息的固件版本
        /// </summary>
        [JsonProperty("mcuVersion")]
        public string? McuVersion { get; set; }

        /// <summary>
        /// 获取版本信息的备注版本
        /// </summary>
        [JsonProperty("remarksVersionInfo")]
        public string? RemarksVersionInfo { get; set; }
    }
}
