/*
 * Configures the device's own NTP service: it stays off unless set, and its port is 16672 unless
 * JSON or a caller gives another.
 */
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    public class NtpServerConfig
    {
        [JsonProperty("enable")]
        public bool Enable { get; set; }

        [JsonProperty("port")]
        public int Port { get; set; } = 16672;
    }
}
