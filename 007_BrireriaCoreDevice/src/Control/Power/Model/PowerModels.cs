/*
 * Defines the JSON shapes for power control that PowerRepository sends to and reads from the
 * terminal. Each property is mapped with Newtonsoft JsonProperty to a camelCase wire key, so
 * renaming a C# property is harmless but changing a key string breaks the exchange. Relay power,
 * multifunction card power, LCT card configuration and timed policies each have their own types,
 * and the read and set shapes for the same card differ. List properties start as empty lists, so a
 * reply that omits a list leaves it empty rather than null; the Cron lists have no initializer and
 * stay null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.Power.Model
{
    /// <summary>
    /// 电源控制模式
    /// </summary>
    public class PowerMode
    {
        /// <summary>
        /// 1 定时开关机，0 手动
        /// </summary>
        [JsonProperty("mode")]
        public int Mode { get; set; }
    }

    /// <summary>
    /// 继电器电源信息
    /// </summary>
    public class RelayPowerInfo
    {
        /// <summary>
        /// One entry per relay as reported by the terminal; the same wrapper is posted back whole
        /// when labels are changed.
        /// </summary>
        [JsonProperty("relayStatus")]
        public List<RelayPower> RelayStatus { get; set; } = new List<RelayPower>();
    }

    /// <summary>
    /// 单路继电器（名称、开关状态、电源序号）
    /// </summary>
    public class RelayPower
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("powerIndex")]
        public int PowerIndex { get; set; }
    }

    /// <summary>
    /// 继电器定时策略
    /// </summary>
    public class RelayPowerPolicy
    {
        /// <summary>
        /// Wraps the conditions only when reading; setting the policy posts a bare list of
        /// ConditionForRelay instead.
        /// </summary>
        [JsonProperty("conditions")]
        public List<ConditionForRelay> Conditions { get; set; } = new List<ConditionForRelay>();
    }

    /// <summary>
    /// 继电器定时条件
    /// </summary>
    public class ConditionForRelay
    {
        /// <summary>
        /// Each entry is one cron string; left null when not supplied, since this list has no
        /// initializer.
        /// </summary>
        [JsonProperty("cron")]
        public List<string> Cron { get; set; }

        [JsonProperty("powerIndex")]
        public int PowerIndex { get; set; }

        [JsonProperty("action")]
        public int Action { get; set; }

        [JsonProperty("enable")]
        public bool Enable { get; set; }
    }

    /// <summary>
    /// 多功能卡电源上电延时
    /// </summary>
    public class FunctionDelayTime
    {
        [JsonProperty("delayTime")]
        public int DelayTime { get; set; }
    }

    /// <summary>
    /// 多功能卡电源信息
    /// </summary>
    public class FunPowerInfo
    {
        [JsonProperty("funStatusInfos")]
        public List<FunPowerDataForRead> FunStatusInfos { get; set; } = new List<FunPowerDataForRead>();
    }

    /// <summary>
    /// 一张多功能卡（接收卡连接序号、端口序号）及其各路电源
    /// </summary>
    public class FunPowerDataForRead
    {
        [JsonProperty("connectIndex")]
        public int ConnectIndex { get; set; }

        [JsonProperty("portIndex")]
        public int PortIndex { get; set; }

        /// <summary>
        /// The wire key is spelled powesrInfo, matching the property name; both must stay as
        /// written for replies to bind to this list.
        /// </summary>
        [JsonProperty("powesrInfo")]
        public List<OnePower> PowesrInfo { get; set; } = new List<OnePower>();
    }

    /// <summary>
    /// 多功能卡上的一路电源（序号、类型标签、名称、开关状态、动作）
    /// </summary>
    public class OnePower
    {
        [JsonProperty("powerIndex")]
        public int PowerIndex { get; set; }

        /// <summary>
        /// Type is a string label, unlike the integer codes around it.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("state")]
        public int State { get; set; }

        [JsonProperty("action")]
        public int Action { get; set; }

        [JsonProperty("powerName")]
        public string PowerName { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }
    }

    /// <summary>
    /// 设置多功能卡电源开关
    /// </summary>
    public class FunPowerDataForSet
    {
        [JsonProperty("connectIndex")]
        public int ConnectIndex { get; set; }

        [JsonProperty("portIndex")]
        public int PortIndex { get; set; }

        [JsonProperty("powerIndex")]
        public int PowerIndex { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        /// <summary>
        /// Conditions reuses OnePower, so one set request can carry several power entries alongside
        /// the single PowerIndex and Status.
        /// </summary>
        [JsonProperty("conditions")]
        public List<OnePower> Conditions { get; set; } = new List<OnePower>();
    }

    /// <summary>
    /// 设置多功能卡电源名称
    /// </summary>
    public class FunPowerLableSet
    {
        [JsonProperty("powerIndex")]
        public int PowerIndex { get; set; }

        [JsonProperty("powerName")]
        public string PowerName { get; set; }
    }

    /// <summary>
    /// 按电源序号设置一张多功能卡的各路电源
    /// </summary>
    public class FunPowerInfoSet
    {
        [JsonProperty("connectIndex")]
        public int ConnectIndex { get; set; }

        [JsonProperty("portIndex")]
        public int PortIndex { get; set; }

        /// <summary>
        /// Lists the powers to apply to the card named by ConnectIndex and PortIndex;
        /// PowerRepository posts a list of these, one per card.
        /// </summary>
        [JsonProperty("conditions")]
        public List<OnePower> Conditions { get; set; } = new List<OnePower>();
    }

    /// <summary>
    /// LCT 配置的多功能卡：各卡的电源与外接设备
    /// </summary>
    public class FunPowerInfoForLCT
    {
        [JsonProperty("funCardList")]
        public List<FunPowerDataForLCT> FunCardList { get; set; } = new List<FunPowerDataForLCT>();
    }

    /// <summary>
    /// LCT 配置中的一张多功能卡
    /// </summary>
    public class FunPowerDataForLCT
    {
        [JsonProperty("connectIndex")]
        public int ConnectIndex { get; set; }

        [JsonProperty("portIndex")]
        public int PortIndex { get; set; }

        /// <summary>
        /// Per-card delay in the LCT shape, separate from the standalone FunctionDelayTime setting.
        /// </summary>
        [JsonProperty("delayTime")]
        public int DelayTime { get; set; }

        [JsonProperty("powerBeanList")]
        public List<PowerBeanInfo> PowerBeanList { get; set; } = new List<PowerBeanInfo>();

        [JsonProperty("exDeviceBeanList")]
        public List<DeviceBeanInfo> ExDeviceBeanList { get; set; } = new List<DeviceBeanInfo>();
    }

    /// <summary>
    /// LCT 配置中的一路电源
    /// </summary>
    public class PowerBeanInfo
    {
        [JsonProperty("powerIndex")]
        public int PowerIndex { get; set; }

        /// <summary>
        /// PowerType is a string and PowerState an integer, mirroring Type and State in OnePower
        /// under different key names.
        /// </summary>
        [JsonProperty("powerType")]
        public string PowerType { get; set; }

        [JsonProperty("powerState")]
        public int PowerState { get; set; }
    }

    /// <summary>
    /// LCT 配置中的一个外接设备
    /// </summary>
    public class DeviceBeanInfo
    {
        [JsonProperty("deviceIndex")]
        public int DeviceIndex { get; set; }

        /// <summary>
        /// DeviceType is an integer code here, whereas power types are strings.
        /// </summary>
        [JsonProperty("deviceType")]
        public int DeviceType { get; set; }
    }

    /// <summary>
    /// 多功能卡电源定时策略
    /// </summary>
    public class FunPowerPolicy
    {
        [JsonProperty("conditions")]
        public List<FunPowerCondition> Conditions { get; set; } = new List<FunPowerCondition>();
    }

    /// <summary>
    /// 多功能卡电源定时条件
    /// </summary>
    public class FunPowerCondition
    {
        [JsonProperty("cron")]
        public List<string> Cron { get; set; }

        /// <summary>
        /// Same fields and keys as ConditionForRelay, kept as a separate type for the multifunction
        /// card policy.
        /// </summary>
        [JsonProperty("powerIndex")]
        public int PowerIndex { get; set; }

        [JsonProperty("action")]
        public int Action { get; set; }

        [JsonProperty("enable")]
        public bool Enable { get; set; }
    }

    /// <summary>
    /// 电源标签配置策略
    /// </summary>
    public class PowerLabelConfigPolicy
    {
        /// <summary>
        /// Posted whole when setting, unlike the relay and card policies which post a bare list.
        /// </summary>
        [JsonProperty("labelConfigs")]
        public List<PowerLabelCondition> LabelConfigs { get; set; } = new List<PowerLabelCondition>();
    }

    /// <summary>
    /// 按标签控制的定时条件
    /// </summary>
    public class ConditionForFun
    {
        /// <summary>
        /// Like FunPowerCondition but with no powerIndex key, so a condition of this type names no
        /// power by index.
        /// </summary>
        [JsonProperty("cron")]
        public List<string> Cron { get; set; }

        [JsonProperty("action")]
        public int Action { get; set; }

        [JsonProperty("enable")]
        public bool Enable { get; set; }
    }
}
