using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Brireria.Core.Program.Models.JsonModel
{
    /// <summary>
    /// schedule_constraint.json: the time windows of a schedule.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ScheduleConstraints
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public List<Constraints> Constraints { get; set; } = new();
    }

    /// <summary>
    /// A time window: dates as "yyyy-MM-ddTHH:mm:ssZ+08:00", Quartz-style cron lines for the days
    /// and times, and its priority. isNotForever false means the dates do not limit it.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Constraints
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public List<string> Cron { get; set; } = new();

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public int? Priority { get; set; }

        public bool? isAllDay { get; set; }

        public bool? isNotForever { get; set; } = false;
    }
}
