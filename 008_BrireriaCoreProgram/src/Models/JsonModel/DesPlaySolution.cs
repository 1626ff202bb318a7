/*
 * Plain JSON shape of a play solution: an id, a name, a nested Layout for position and size, a
 * stacking order and a background colour string. Layout stays null when the JSON omits it.
 */
using Newtonsoft.Json;

namespace Brireria.Core.Program.Models.JsonModel
{
    public class DesPlaySolution
    {
        [JsonProperty("id")]
        public int Id { set; get; }

        [JsonProperty("name")]
        public string Name { set; get; }

        [JsonProperty("layout")]
        public Layout Layout { set; get; }

        [JsonProperty("zOrder")]
        public int ZOrder { set; get; }

        /// <summary>
        /// 区域的背景色
        /// </summary>
        [JsonProperty("backgroundColor")]
        public string BackgroundColor { set; get; }
    }
}
