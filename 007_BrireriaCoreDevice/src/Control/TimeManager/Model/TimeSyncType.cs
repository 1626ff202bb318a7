/*
 * Clock synchronisation source, serialized to JSON by member name such as "NTP".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TimeSyncType
    {
        Manual,//手动同步
        NTP,//NTP同步
        Lora,//无线射频同步
        GPS//GPS同步
    }
}
