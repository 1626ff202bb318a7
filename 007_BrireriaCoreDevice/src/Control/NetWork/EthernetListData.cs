/*
 * Wraps the ethernet configuration list exchanged under the JSON key "ethernets".
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace brireria.Core.Device.Control.NetWork;

[DataContract]
public class EthernetListData
{
    [JsonProperty("ethernets")]
    public List<EthernetConfiguration> EthernetList
    {
        get { return _ethernetList; }
        set { _ethernetList = value; }
    }

    /// <summary>
    /// The empty-list initializer is overwritten by the only constructor, so a null argument leaves
    /// EthernetList null.
    /// </summary>
    private List<EthernetConfiguration> _ethernetList = new List<EthernetConfiguration>();

    public EthernetListData(List<EthernetConfiguration> ethernets)
    {
        EthernetList = ethernets;
    }
}
