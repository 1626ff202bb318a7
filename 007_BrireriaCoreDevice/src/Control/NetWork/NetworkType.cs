/*
 * Holds one integer network type, serialized under the key "networkTYpe" with that exact casing;
 * it defaults to 0.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace brireria.Core.Device.Control.NetWork;

[DataContract]
public class NetworkType
{
    private int type;

    [JsonProperty("networkTYpe")]
    public int Type
    {
        get { return type; }
        set { type = value; }
    }
    


}
