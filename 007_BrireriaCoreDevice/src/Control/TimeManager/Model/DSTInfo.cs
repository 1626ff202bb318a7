/*
 * Holds daylight-saving settings as JSON: whether daylight time is used, and its offset value as a
 * long.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    [DataContract]
    public class DSTInfo
    {
        [JsonProperty("isUseDayLightTime")]
        public bool IsUseDayLightTime { get; set; }
        [JsonProperty("timeOffsetValue")]
        public long TimeOffsetValue { get; set; }
    }
}
