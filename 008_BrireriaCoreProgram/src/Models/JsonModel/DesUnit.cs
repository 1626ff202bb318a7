/*
 * JSON description of one downloadable unit, with JsonIgnore keeping the runtime-only fields at
 * the end out of the JSON.
 */
using Newtonsoft.Json;
using System;

namespace Brireria.Core.Program.Models.JsonModel
{
    public class DesUnit
    {
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("md5")]
        public string Md5 { get; set; }

        /// <summary>
        /// Joins the MD5 with the file's extension. For example, Md5 "abc" with FileName "clip.mp4"
        /// gives "abc.mp4", and a name without an extension gives just the MD5. As a public getter,
        /// it is also written out as "Md5Suffixes".
        /// </summary>
        public string Md5Suffixes => this.Md5 + System.IO.Path.GetExtension(this.FileName);

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("size")]
        public long? Size { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonIgnore]
        public DesUnitType DesType { get; set; }

        [JsonIgnore]
        public string Protocol { get; set; }

        [JsonIgnore]
        public bool AiGenerated { get; set; }

        [JsonIgnore]
        public string ProgramName { get; set; } = string.Empty;
    }
}
