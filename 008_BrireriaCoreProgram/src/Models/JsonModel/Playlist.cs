/*
 * JSON shape of a plan: a name, lists of DesUnit references for relations, solutions, playlists,
 * schedule constraints, audio, media and resources, plus thumbnails, a source and an AI watermark
 * setting. Every list starts empty, so a missing key leaves an empty list. Source and AiWaterMark
 * stay null unless the JSON has them.
 */
using Brireria.Core.Program.Models.JsonModel.RichText;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Brireria.Core.Program.Models.JsonModel
{   
    public class Planlist
    {
        [JsonProperty("playRelations")]
        public List<DesUnit> PlayRelations { get; set; } = new List<DesUnit>();

        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("playSolutions")]
        public List<DesUnit> PlaySolutions { get; set; } = new List<DesUnit>();

        [JsonProperty("playlists")]
        public List<DesUnit> Playlists { get; set; } = new List<DesUnit>();

        [JsonProperty("scheduleConstraints")]
        public List<DesUnit> ScheduleConstraints { get; set; } = new List<DesUnit>();

        [JsonProperty("audiolists")]
        public List<DesUnit> Audiolists { get; set; } = new List<DesUnit>();

        [JsonProperty("medialists")]
        public List<DesUnit> MediaLists { get; set; } = new List<DesUnit>();

        [JsonProperty("resources")]
        public List<DesUnit> Resources { get; set; } = new List<DesUnit>();

        [JsonProperty("thumbnails")]
        public List<Thumbnail> Thumbnails { get; set; } = new List<Thumbnail>();

        [JsonProperty("source")]
        public Source Source { get; set; }

        [JsonProperty("aiWaterMark")]
        public AiWaterMarkConfig AiWaterMark { get; set; }
    }

    /// <summary>
    /// Visible defaults to true, so a watermark object without "visible" reads as visible. Position
    /// defaults to 0.
    /// </summary>
    public class AiWaterMarkConfig
    {
        [JsonProperty("visible")]
        public bool Visible { get; set; } = true;

        [JsonProperty("position")]
        public int Position { get; set; }
    }
}
