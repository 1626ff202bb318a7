/*
 * Plain data holders for a device program's details, with no logic of their own. The nested
 * programFiles groups a planlist string and four lists of file entries, each pairing a file name
 * with an md5 string. Nearly every field is nullable, so readers must handle absent parts.
 */
using System.Collections.Generic;

namespace Brireria.Bll.Model.Program
{
    public class DeviceProgramDetailedInfo
    {
        public string name { get; set; }
        public string? thumbnailUrl { get; set; }
        public int? statusCode { get; set; }
        public string? identifier { get; set; }
        public int source { get; set; }
        /// <summary>
        /// This is only a flag; nothing in these classes checks any md5 value against a file.
        /// </summary>
        public bool isSupportMd5Checkout { get; set; }
        public string type { get; set; }
        public string showId { get; set; }
        public string id { get; set; }
        public string? param { get; set; }
        public string? mediaPath { get; set; }
        public string? programPath { get; set; }
        /// <summary>
        /// Null when no file set is attached, and each list inside can also be null on its own, so
        /// check both levels before iterating.
        /// </summary>
        public programFiles? programFiles { get; set; }
    }

    public class programFiles
    {
        public string? planlist { get; set; }
        public List<playRelations>? playRelations { get; set; }
        public List<playSolutions>? playSolutions { get; set; }
        public List<playlists>? playlists { get; set; }
        public List<scheduleConstraints>? scheduleConstraints { get; set; }
    }

    /// <summary>
    /// The four entry classes below have the same shape (fileName plus md5) but are separate types,
    /// so a value of one can't be assigned to a list of another.
    /// </summary>
    public class playRelations
    {
        public string? fileName { get; set; }
        public string? md5 { get; set; }
    }

    public class playSolutions
    {
        public string? fileName { get; set; }
        public string? md5 { get; set; }
    }

    public class playlists
    {
        public string? fileName { get; set; }
        public string? md5 { get; set; }
    }

    public class scheduleConstraints
    {
        public string? fileName { get; set; }
        public string? md5 { get; set; }
    }
}
