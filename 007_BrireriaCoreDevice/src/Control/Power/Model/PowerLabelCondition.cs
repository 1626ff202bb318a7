using System.Runtime.Serialization;
using Newtonsoft.Json;
namespace Brireria.Core.Device.Control.Power.Model
{
    /// <summary>
    /// 点亮条件

    /// </summary>
    [DataContract]
    public class PowerLabelCondition
    {
        /// <summary>
        /// 类型日期、电压、无 light/dead
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty ;

        /// <summary>
        /// 是否启用
        /// </summary>
        [JsonProperty("enable")] 
        public bool Enable { get; set; } = true;

        /// <summary>
        /// 判断条件

        /// </summary>
        [JsonProperty("conditions")]
        public List<ConditionForFun> Conditions { get; set; } = new ();

      
    }

   
} 
