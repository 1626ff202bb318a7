/*
 * Single flag for the device's system power state, false by default.
 */
using Newtonsoft.Json;
namespace brireria.Core.Device.Model.Device
{
    public class DeviceState
    {
        [JsonProperty("SystemPower")]
        public bool SystemPower { get; set; }
    }
}
