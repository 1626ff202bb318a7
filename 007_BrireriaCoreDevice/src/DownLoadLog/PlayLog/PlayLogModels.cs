/*
 * Holds one exported play-log row, each property carrying a Description attribute with a header
 * key, and the result of a prefetch step: a status, a base URL and the dates in range as strings.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Brireria.Core.Device.DownLoadLog.PlayLog
{
    public class PlayLogExportRow
    {
        /// <summary>
        /// The string fields default to empty rather than null.
        /// </summary>
        [Description("PlayLog_ExportHeader_SerialNumber")]
        public string SerialNumber { get; set; } = string.Empty;

        [Description("PlayLog_ExportHeader_MediaName")]
        public string MediaName { get; set; } = string.Empty;

        [Description("PlayLog_ExportHeader_StartTime")]
        public string StartTime { get; set; } = string.Empty;

        [Description("PlayLog_ExportHeader_EndTime")]
        public string EndTime { get; set; } = string.Empty;

        [Description("PlayLog_ExportHeader_Duration")]
        public long DurationSeconds { get; set; }
    }

    public class PlayLogPrefetchResult
    {
        public PlayLogPrefetchStatus Status { get; set; }

        public string BaseUrl { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<string> DatesInRange { get; set; } = new List<string>();
    }
}
