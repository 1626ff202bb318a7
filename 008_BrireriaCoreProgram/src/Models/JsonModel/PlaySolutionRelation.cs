/*
 * Maps playSolutionRelation.json through Newtonsoft, with camel-case JSON names on every class.
 * The nesting runs solution, then task (Relation), then schedule constraint (ConstraintsRelation),
 * then playlists (PlaylistRelation), so a playlist plays under the constraint and task that
 * enclose it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Brireria.Core.Program.Models.JsonModel
{
    /// <summary>
    /// playSolutionRelation.json: which playlists play in which play-solution task under which
    /// schedule constraint.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class PlaySolutionRelation
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string PlaySolutionSource { get; set; }

        /// <summary>
        /// An array with no default, so it stays null when the JSON has no "relations".
        /// </summary>
        public Relation[] Relations { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Relation
    {
        public int TaskId { get; set; }

        public string PlaySolutionSource { get; set; }

        public ConstraintsRelation[] ScheduleConstraints { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ConstraintsRelation
    {
        public int ConstraintId { get; set; }

        public string ConstraintSource { get; set; }

        /// <summary>
        /// Starts empty, so a constraint read without "playlistRelations" gives an empty list, not
        /// null.
        /// </summary>
        public List<PlaylistRelation> PlaylistRelations { get; set; } = new();
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class PlaylistRelation
    {
        public int PlaylistId { get; set; }

        public string PlaylistSource { get; set; }
    }
}
