/*
 * Device tab click payload: a page name and an SN string added to the shared base fields.
 */
using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models.Properties
{
    public class DeviceTabClickProperties : BaseTrackingProperties
    {
        [JsonProperty("page_name")]
        public string PageName { get; set; } = string.Empty;

        [JsonProperty("sn_var")]
        public string SnVar { get; set; } = string.Empty;
    }
}
