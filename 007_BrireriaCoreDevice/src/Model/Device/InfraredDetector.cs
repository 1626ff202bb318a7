/*
 * Two independent flags, general support and product support, both false unless the payload sets
 * them.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
namespace brireria.Core.Device.Model.Device
{
    [DataContract]
    public class InfraredDetector
    {
        [JsonProperty("IsSupport")]
        public bool IsSupport { get; set; }

        [JsonProperty("IsSupportProduct")]
        public bool IsSupportProduct { get; set; }
    }
}
