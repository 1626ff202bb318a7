/*
 * Wraps one integer transmit-power value for the access point, serialized by Json.NET under the
 * key "value", for the power get and set calls.
 */
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

#nullable enable
namespace brireria.Core.Device.Control.NetWork
{
    /// <summary>
    /// AP发射功率
    /// </summary>
    public class ApPowerInfo
    {
        public ApPowerInfo(int apPower)
        {
            this.value = apPower;
        }

        [JsonProperty("value")]
        public int value { get; set; }
    }
}
