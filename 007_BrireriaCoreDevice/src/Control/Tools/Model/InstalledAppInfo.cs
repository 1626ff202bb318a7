/*
 * Extends the software version record with an app type and wraps a list of these under "appInfos".
 * The list starts empty, so a payload without that key still leaves a usable list after
 * deserialization.
 */
using Newtonsoft.Json;
using brireria.Core.Device.Control.NetWork;

namespace Brireria.Core.Device.Control.Tools.Model
{
    public class InstalledAppInfo : SoftwareVersionInfo
    {
        [JsonProperty("appType")]
        public int AppType { get; set; }
    }

    public class InstalledAppInfoList
    {
        [JsonProperty("appInfos")]
        public List<InstalledAppInfo> AppInfos { get; set; } = new List<InstalledAppInfo>();
    }
}
