using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Brireria.Core.Program.Models.JsonModel
{
    /// <summary>
    /// play_solution.json: the play areas of the terminal's screen.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class PlaysolutionData
    {
        public string Version { get; set; }

        public Source Source { get; set; }

        public string Name { get; set; }

        public Guid Uuid { get; set; }

        public int[] Target { get; set; }

        public string PickType { get; set; }

        public int ItemCount { get; set; }

        public List<DesPlaySolution> Items { get; set; } = new();
    }

    /// <summary>
    /// Who made a file: platform 2, type 1 for this program.
    /// </summary>
    public class Source
    {
        public int platform { get; set; }

        public int type { get; set; }
    }

    /// <summary>
    /// A page thumbnail sent with the plan.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Thumbnail
    {
        public string FileName { get; set; }

        public string Md5 { get; set; }
    }
}
