using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brireria.Core.Program.Models.JsonModel.RSS;

/// <summary>
/// Metadata of an RSS widget. No member of it is read by name (the feed address is the widget's
/// DataSource), so the stored fields are kept as they are and written back unchanged.
/// </summary>
public class RssMediaInfo
{
    [JsonExtensionData]
    public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
}
