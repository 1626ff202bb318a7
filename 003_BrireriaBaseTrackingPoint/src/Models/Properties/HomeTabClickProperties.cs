/*
 * Base tracking fields plus a single value string that defaults to empty.
 */
using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models.Properties
{
    public class HomeTabClickProperties : BaseTrackingProperties
    {
        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;
    }
}
