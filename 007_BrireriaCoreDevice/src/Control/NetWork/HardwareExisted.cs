/*
 * Carries one existence flag, serialized as "existed", which stays false when built with the empty
 * constructor.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace brireria.Core.Device.Control.NetWork;

[DataContract]
public class HardwareExisted
{
    [JsonProperty("existed")]
    public bool IsExisted { get; set; } 

    public HardwareExisted()
    {
        
    }


}
