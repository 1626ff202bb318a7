/*
 * Holds the settings a play-log export was checked with as plain properties; the string and list
 * properties start non-null, so callers can read them before they are filled.
 */
using System;
using System.Collections.Generic;
using Brireria.Core.Device.DownLoadLog.PlayLog;

namespace Brireria.UI.Toolsmenu.ViewModel
{
    /// <summary>
    /// 播放日志导出参数快照：预检通过后由 PlayLogExportViewModel 填好，调用方据此创建下载任务。
    /// </summary>
    public class PlayLogExportResult
    {
        public string SaveFolder { get; set; } = string.Empty;
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public PlayLogExportFormat ExportFormat { get; set; }
        public List<string> DatesInRange { get; set; } = new List<string>();
        public string BaseUrl { get; set; } = string.Empty;
    }
}
