/*
 * Describes a reboot request or reboot policy as JSON for GatewayProtocol calls. Its default
 * construction means an immediate user restart with no conditions.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using brireria.Core.Device.Control.CommonModel;
using System.Runtime.Serialization;

namespace brireria.Core.Device.Control.Reboot.Model
{
    [DataContract]
    public class RebootData
    {
        public RebootData()
        {
            // Upper-casing the enum names gives REBOOT here and IMMEDIATELY below as the JSON
            // values.
            this.Type = CommonEnum.ModuleType.REBOOT.ToString().ToUpper();
            this.source = new Control.CommonModel.Source() { Type = CommonEnum.PlatFormType.Nova_PlatForm, PlatForm = CommonEnum.PlatForm.ComputerTerminal };
            this.ExecutionType = ExecutionTypeEnum.IMMEDIATELY.ToString().ToUpper();
            this.Reason = "User Restart";
            // Starts empty rather than null, so a default reboot serializes an empty conditions
            // array.
            this.Conditions = new List<Condition>();
        }

        [JsonProperty("type")]
        public readonly string Type;

        [JsonProperty("source")]
        public CommonModel.Source source;

        /// <summary>
        /// 立即执行/定时执行
        /// </summary>
        [JsonProperty("executionType")]
        public string ExecutionType;

        /// <summary>
        /// 重启原因
        /// </summary>
        [JsonProperty("reason")]
        public string Reason;

        [JsonProperty("conditions")]
        public List<Condition> Conditions;
    }

    [DataContract]
    public class Condition
    {
        public Condition()
        {
            // Starts empty so Cron is not null on a freshly built Condition.
            this.Cron = new List<string>();
        }

        [JsonProperty("cron")]
        public List<string> Cron { get; set; }

        [JsonProperty("enable")]
        public bool Enable { get; set; }

        /// <summary>
        /// Serialized under the key IsSelected exactly as written, unlike the camelCase keys around
        /// it.
        /// </summary>
        [JsonProperty("IsSelected")]
        public bool IsSelected { get; set; }

        [JsonProperty("startTime")]
        public string StartTime { get; set; }

        [JsonProperty("endTime")]
        public string EndTime { get; set; }
    }
}
