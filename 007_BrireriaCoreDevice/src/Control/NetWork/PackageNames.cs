/*
 * Carries a list of package names under the JSON key "packageName"; the list starts empty rather
 * than null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace brireria.Core.Device.Control.NetWork;

[DataContract]
public class PackageNames
{
    [JsonProperty("packageName")]
    public List<string> Names
    {
        get { return _names; }
        set { _names = value; }
    }
    private List<string> _names = new List<string>();
}
