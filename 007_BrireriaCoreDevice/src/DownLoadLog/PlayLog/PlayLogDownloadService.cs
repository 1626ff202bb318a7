/*
 * Turns a device's per-day play-log JSON files into a zip of CSV or XLS sheets. Static helpers ask
 * the device gateway for the log directory and the available log names, filter those names to a
 * date range, and build remote paths and local file names. ExecuteExportAsync then downloads each
 * day into a private temp folder, parses its JSON lines into rows, and writes one sheet per day
 * through PlayLogExportWriter. Finally it zips the folder into the target directory. Progress is
 * reported after each finished day, and the temp folder is removed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brireria.Core.Device.Log;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Protocol;
using DeviceControlRepositories = brireria.Core.Device.DeviceControlRepositories;
using Newtonsoft.Json;
using Brireria.Base.Log;

namespace Brireria.Core.Device.DownLoadLog.PlayLog
{
    /// <summary>
    /// 播放日志导出服务 — 下载指定日期范围的 JSON 日志，导出为 CSV 或 XLS 并打包 ZIP。
    /// </summary>
    public class PlayLogDownloadService
    {
        /// <summary>
        /// Base directory returned by PrefetchLogsInRangeAsync for virtual devices in place of a
        /// gateway answer.
        /// </summary>
        private const string DemoPlayLogBaseUrl = "/mnt/sdcard/nova/viplex_terminal/play_log";
        /// <summary>
        /// Timeout handed to the gateway for the log-path request.
        /// </summary>
        public static readonly TimeSpan PrefetchTimeout = TimeSpan.FromSeconds(120);

        /// <summary>
        /// Wraps the callback-based gateway GET in a Task. Continuations run asynchronously, so
        /// code awaiting the result does not run inline inside the gateway callback. If the token
        /// fires first, the task is canceled and the later callback's TrySetResult does nothing; a
        /// token that is already canceled cancels the task at registration.
        /// </summary>
        public static Task<ResultData<PlayLogPathMode>> GetPlayLogPathAsync(
            DeviceModel device,
            CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource<ResultData<PlayLogPathMode>>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The registration is disposed when the task completes, so cancellation while the
            // request is pending cancels the task.
            var registration = cancellationToken.Register(() =>
                tcs.TrySetCanceled(cancellationToken));
            tcs.Task.ContinueWith(_ => registration.Dispose(), TaskScheduler.Default);

            // No cancellation token is passed to the gateway, so a cancel only ends the wait, not
            // the request itself.
            GatewayProtocol.Instance.GetAsync<PlayLogPathMode>(
                result => tcs.TrySetResult(result),
                device,
                "/terminal/core/v1/play/log/path",
                null,
                null,
                PrefetchTimeout);

            return tcs.Task;
        }

        /// <summary>
        /// Resolves which log names fall within the inclusive range and where they live. A canceled
        /// path request yields Failed rather than throwing, and a result code of -1004 yields
        /// Timeout. An unsuccessful answer or null Data yields Failed, and no names in range yields
        /// Empty. A Success result always carries at least one name.
        /// </summary>
        public static async Task<PlayLogPrefetchResult> PrefetchLogsInRangeAsync(
            DeviceModel device,
            DateTime startDate,
            DateTime endDate,
            CancellationToken cancellationToken = default)
        {
            // Virtual devices skip the gateway and get one synthetic name per day. On this path a
            // pending cancel throws instead of returning Failed.
            if (device.DeviceType == brireria.Core.Device.Model.Device.DeviceType.VirtualDevice)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var demoDates = BuildDemoLogDatesInRange(startDate, endDate);
                if (demoDates.Count == 0)
                    return new PlayLogPrefetchResult {Status = PlayLogPrefetchStatus.Empty};

                NLogHelper.LogInfo(
                    $"播放日志：演示模式预检成功，设备SN: {device.Sn}，命中日期数: {demoDates.Count}");

                return new PlayLogPrefetchResult
                {
                    Status = PlayLogPrefetchStatus.Success,
                    DatesInRange = demoDates,
                    BaseUrl = DemoPlayLogBaseUrl
                };
            }

            ResultData<PlayLogPathMode> pathResult;
            try
            {
                pathResult = await GetPlayLogPathAsync(device, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return new PlayLogPrefetchResult {Status = PlayLogPrefetchStatus.Failed};
            }

            if (pathResult.Code == -1004 || pathResult.Code == -1004)
            {
                return new PlayLogPrefetchResult {Status = PlayLogPrefetchStatus.Timeout};
            }

            if (!pathResult.IsSuccess || pathResult.Data == null)
            {
                return new PlayLogPrefetchResult {Status = PlayLogPrefetchStatus.Failed};
            }

            var dates = FilterDatesInRange(pathResult.Data.LogList, startDate, endDate);
            if (dates.Count == 0)
            {
                return new PlayLogPrefetchResult {Status = PlayLogPrefetchStatus.Empty};
            }

            return new PlayLogPrefetchResult
            {
                Status = PlayLogPrefetchStatus.Success,
                DatesInRange = dates,
                BaseUrl = pathResult.Data.Url
            };
        }

        /// <summary>
        /// Produces one yyyy-MM-dd.json name per calendar day, with both ends included and time of
        /// day ignored. A start and end on the same day give one name; an end before the start
        /// gives an empty list.
        /// </summary>
        public static List<string> BuildDemoLogDatesInRange(DateTime startDate, DateTime endDate)
        {
            var result = new List<string>();
            var start = startDate.Date;
            var end = endDate.Date;
            if (end < start)
                return result;

            for (var d = start; d <= end; d = d.AddDays(1))
            {
                result.Add($"{d:yyyy-MM-dd}.json");
            }

            return result;
        }

        /// <summary>
        /// Keeps only entries whose parsed date lies within the inclusive day range and drops
        /// unparseable ones. Kept entries are trimmed, de-duplicated ignoring case and sorted
        /// ignoring case; for zero-padded labels such as yyyy-MM-dd.json, that ordinal sort is
        /// chronological. Null input returns an empty list.
        /// </summary>
        public static List<string> FilterDatesInRange(IEnumerable<string> logList, DateTime startDate, DateTime endDate)
        {
            var result = new List<string>();
            if (logList == null)
                return result;

            var start = startDate.Date;
            var end = endDate.Date;

            foreach (var item in logList)
            {
                if (!TryParseLogDateLabel(item, out var date))
                    continue;

                if (date.Date >= start && date.Date <= end)
                    result.Add(item.Trim());
            }

            return result
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(d => d, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Accepts names with or without a .json suffix in any casing. The current culture is tried
        /// first, then the invariant culture, so a label either one can read is accepted. Null or
        /// blank input returns false with date left at default.
        /// </summary>
        public static bool TryParseLogDateLabel(string logItem, out DateTime date)
        {
            date = default;
            if (string.IsNullOrWhiteSpace(logItem))
                return false;

            var label = logItem.Trim();
            if (label.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                label = label[..^5];

            return DateTime.TryParse(label, CultureInfo.CurrentCulture, DateTimeStyles.None, out date) ||
                   DateTime.TryParse(label, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        /// <summary>
        /// Applies the same suffix stripping as TryParseLogDateLabel without parsing; logItem must
        /// not be null because Trim is called on it.
        /// </summary>
        public static string NormalizeDateLabel(string logItem)
        {
            var label = logItem.Trim();
            if (label.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                label = label[..^5];

            return label;
        }

        /// <summary>
        /// Joins the gateway base directory and a log name into the remote path given to
        /// DownloadLog. Every "/mnt/" substring is removed from the base and trailing slashes are
        /// trimmed; the name loses leading slashes and gains .json if absent. For example,
        /// "/mnt/a/b/" with "x" gives "a/b/x.json", and an empty base gives just "x.json".
        /// </summary>
        public static string BuildRemoteJsonPath(string baseUrl, string logListItem)
        {
            var baseDir = (baseUrl ?? string.Empty)
                .Replace("/mnt/", string.Empty)
                .TrimEnd('/');
            var fileName = logListItem.Trim().TrimStart('/');
            if (!fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                fileName += ".json";

            if (!string.IsNullOrEmpty(baseDir))
                return baseDir + "/" + fileName;

            return fileName;
        }

        /// <summary>
        /// Builds the local file stem for one day. Parseable labels become an unpadded
        /// year-month-day, so month 3, day 7 gives year-3-7; other labels fall back to the name
        /// without .json. Two entries that parse to the same day get the same stem, and therefore
        /// the same temp and export paths.
        /// </summary>
        public static string ToExportDateFileName(string logListItem)
        {
            if (TryParseLogDateLabel(logListItem, out var date))
                return $"{date.Year}-{date.Month}-{date.Day}";
            return NormalizeDateLabel(logListItem);
        }

        /// <summary>
        /// Combines the screen name, a fixed play-log label and the export time as yyyyMMddHHmmss,
        /// ending in .zip; a null name contributes nothing.
        /// </summary>
        public static string BuildZipFileName(string screenName, DateTime exportTime)
        {
            var name = (screenName ?? string.Empty).Trim();
            return $"{name}播放日志{exportTime:yyyyMMddHHmmss}.zip";
        }

        /// <summary>
        /// Returns false on invalid input, a missing log repository or any failed day download, and
        /// in those cases no zip is written. Parse, write and zip errors, and the
        /// OperationCanceledException from the per-day check, propagate to the caller after the
        /// temp folder is removed. On success FileName is set to the zip name used.
        /// </summary>
        public async Task<bool> ExecuteExportAsync(
            DeviceModel device,
            DownLoadLog.DownloadModel downloadModel,
            IReadOnlyList<string> dates,
            string baseUrl,
            CancellationToken cancellationToken,
            Action<int> progressCallback)
        {
            if (dates.Count == 0 || string.IsNullOrWhiteSpace(downloadModel.FileFolder))
            {
                NLogHelper.LogWarn(
                    $"播放日志：导出参数无效，设备SN: {device.Sn}，日期数: {dates.Count}，保存目录: {downloadModel.FileFolder}");
                return false;
            }

            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                NLogHelper.LogWarn($"播放日志：baseUrl为空，设备SN: {device.Sn}");
                return false;
            }

            var deviceRepositories = new DeviceControlRepositories(device);
            var logRepository = deviceRepositories.LogRepository;
            if (logRepository == null)
            {
                NLogHelper.LogWarn($"播放日志：LogRepository为空，设备SN: {device.Sn}");
                return false;
            }

            // A fresh GUID-named folder per run keeps separate exports from sharing files. The
            // whole folder becomes the zip, so only finished sheets may remain in it.
            var tempDir = Path.Combine(Path.GetTempPath(), "PlayLogExport_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);

            try
            {
                var exportFormat = downloadModel.PlayLogExportFormat;
                // Any format other than Csv produces .xls, matching the branch in
                // PlayLogExportWriter.Write.
                var extension = exportFormat == PlayLogExportFormat.Csv ? ".csv" : ".xls";
                var processed = 0;

                NLogHelper.LogInfo(
                    $"播放日志：开始逐日下载，设备SN: {device.Sn}，baseUrl: {baseUrl}，示例远程路径: {BuildRemoteJsonPath(baseUrl, dates[0])}");
                foreach (var logListItem in dates)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var remotePath = BuildRemoteJsonPath(baseUrl, logListItem);
                    var dateFileName = ToExportDateFileName(logListItem);
                    var tempJsonPath = Path.Combine(tempDir, dateFileName + ".json");
                    var exportPath = Path.Combine(tempDir, dateFileName + extension);

                    // DownloadLog reports completion through a callback; this source turns that
                    // callback into an awaitable bool, so days download one after another.
                    // RunContinuationsAsynchronously keeps the rest of the loop from running
                    // inside the repository callback.
                    var downloadTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    logRepository.DownloadLog(
                        tempJsonPath,
                        remotePath,
                        result =>
                        {
                            if (!result.IsSuccess)
                            {
                                NLogHelper.LogWarn(
                                    $"播放日志：DownloadLog失败，设备SN: {device.Sn}，remotePath: {remotePath}，Code: {result.Code}，Message: {result.Message}");
                            }

                            downloadTcs.TrySetResult(result.IsSuccess);
                        },
                        null,
                        cancellationToken);

                    var downloaded = await downloadTcs.Task.ConfigureAwait(false);
                    if (!downloaded)
                    {
                        NLogHelper.LogWarn(
                            $"播放日志：下载json失败，设备SN: {device.Sn}，日志项: {logListItem}，路径: {remotePath}");
                        return false;
                    }

                    var rows = ParseJsonLogFile(tempJsonPath);
                    PlayLogExportWriter.Write(rows, exportPath, exportFormat);
                    // The raw JSON is deleted so that only this day's exported sheet ends up in
                    // the zip.
                    File.Delete(tempJsonPath);

                    processed++;
                    // Per-day progress is scaled to 0–85 and truncated: with 4 dates, the second
                    // finished day gives (int)(2/4.0*85) = 42.
                    var percent = (int)(processed / (double)dates.Count * 85);
                    progressCallback?.Invoke(percent);
                }

                var zipName = string.IsNullOrWhiteSpace(downloadModel.FileName)
                    ? BuildZipFileName(device.AliasName ?? string.Empty, DateTime.Now)
                    : downloadModel.FileName;
                var zipPath = Path.Combine(downloadModel.FileFolder, zipName);
                Directory.CreateDirectory(downloadModel.FileFolder);

                // ZipFile.CreateFromDirectory throws if the destination file exists, so an older
                // zip with the same name is replaced.
                if (File.Exists(zipPath))
                    File.Delete(zipPath);

                // Passing false for includeBaseDirectory puts the day sheets at the root of the
                // zip.
                ZipFile.CreateFromDirectory(tempDir, zipPath, CompressionLevel.Optimal, false);
                progressCallback?.Invoke(100);
                downloadModel.FileName = zipName;

                return true;
            }
            finally
            {
                // Cleanup failures are only logged, so they cannot replace the method's result or
                // an exception that is already propagating.
                try
                {
                    if (Directory.Exists(tempDir))
                        Directory.Delete(tempDir, true);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogDebug("播放日志：清理临时目录失败: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads the file as one JSON object per line. Blank, unparseable and null lines are
        /// skipped without using up a serial number, so serial numbers run 1, 2, 3 over kept rows
        /// only. A missing file gives no rows, which the CSV writer still turns into a header-only
        /// file.
        /// </summary>
        public static List<PlayLogExportRow> ParseJsonLogFile(string filePath)
        {
            var rows = new List<PlayLogExportRow>();
            if (!File.Exists(filePath))
                return rows;

            var serialNumber = 1;
            foreach (var line in File.ReadLines(filePath))
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                PlayLogJsonEntry entry;
                try
                {
                    entry = JsonConvert.DeserializeObject<PlayLogJsonEntry>(line);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogDebug("播放日志：解析行失败: " + ex.Message);
                    continue;
                }

                if (entry == null)
                    continue;

                rows.Add(new PlayLogExportRow
                {
                    SerialNumber = serialNumber.ToString(CultureInfo.InvariantCulture),
                    MediaName = entry.MediaName ?? string.Empty,
                    StartTime = entry.StartTime ?? string.Empty,
                    EndTime = entry.EndTime ?? string.Empty,
                    DurationSeconds = entry.Duration / 1000L
                });
                serialNumber++;
            }

            return rows;
        }
    }

    /// <summary>
    /// Writes one day's rows to a CSV or XLS file at the given path, choosing the writer by format.
    /// </summary>
    internal static class PlayLogExportWriter
    {
        public static void Write(
            IReadOnlyList<PlayLogExportRow> rows,
            string filePath,
            PlayLogExportFormat format)
        {
            if (format == PlayLogExportFormat.Csv)
            {
                WriteCsv(rows, filePath);
                return;
            }

            WriteXls(rows, filePath);
        }

        /// <summary>
        /// Writes the header line, then one line per row. Encoding.UTF8 makes File.WriteAllText
        /// write a byte order mark first. Header texts are not escaped; media names go through
        /// EscapeCsv, and times go through FormatCsvDate.
        /// </summary>
        private static void WriteCsv(IReadOnlyList<PlayLogExportRow> rows, string filePath)
        {
            var header = BuildExportCsvHeader();
            var body = new StringBuilder();
            foreach (var row in rows)
            {
                body.Append(row.SerialNumber).Append(',')
                    .Append(EscapeCsv(row.MediaName)).Append(',')
                    .Append(FormatCsvDate(row.StartTime)).Append(',')
                    .Append(FormatCsvDate(row.EndTime)).Append(',')
                    .Append(row.DurationSeconds).AppendLine();
            }

            File.WriteAllText(filePath, header + Environment.NewLine + body, Encoding.UTF8);
        }

        private static string BuildExportCsvHeader()
        {
            return string.Join(",",
                ResourceDictionaryManager.GetResource("PlayLog_ExportHeader_SerialNumber", "序号"),
                ResourceDictionaryManager.GetResource("PlayLog_ExportHeader_MediaName", "媒体名称"),
                ResourceDictionaryManager.GetResource("PlayLog_ExportHeader_StartTime", "开始时间"),
                ResourceDictionaryManager.GetResource("PlayLog_ExportHeader_EndTime", "结束时间"),
                ResourceDictionaryManager.GetResource("PlayLog_ExportHeader_Duration", "时长(秒)"));
        }

        /// <summary>
        /// Quotes a value that contains a comma or a double quote and doubles each inner quote, so
        /// a"b,c becomes "a""b,c". Other values are returned unchanged.
        /// </summary>
        private static string EscapeCsv(string value)
        {
            if (value.Contains(',') || value.Contains('"'))
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }

            return value;
        }

        /// <summary>
        /// Parses with the current culture and rewrites the value as yyyy-MM-dd|HH:mm:ss.ffff, with
        /// a literal vertical bar between date and time. Values that do not parse are written as
        /// given.
        /// </summary>
        private static string FormatCsvDate(string value)
        {
            if (DateTime.TryParse(value, out var dateTime))
                return dateTime.ToString("yyyy-MM-dd|HH:mm:ss.ffff", CultureInfo.InvariantCulture);
            return value;
        }

        private static void WriteXls(IReadOnlyList<PlayLogExportRow> rows, string filePath)
        {
            Brireria.Base.Utils.Helper.Office.Excel.ExcelHelperByNPOI.ExportXls(
                rows.ToList(),
                filePath,
                string.Empty);
        }
    }

    /// <summary>
    /// Gateway answer to the play-log path request. Url is the base directory later passed through
    /// BuildRemoteJsonPath, and LogList holds the per-day log names that FilterDatesInRange
    /// narrows.
    /// </summary>
    public class PlayLogPathMode
    {
        [JsonProperty("url")] public string Url { get; set; }

        [JsonProperty("logList")] public List<string> LogList { get; set; }
    }

    /// <summary>
    /// One line of a downloaded day file. The JSON keys in and out hold the start and end times;
    /// both stay strings and are reformatted only in CSV output.
    /// </summary>
    public class PlayLogJsonEntry
    {
        [JsonProperty("mediaName")] public string MediaName { get; set; }

        [JsonProperty("in")] public string StartTime { get; set; }

        [JsonProperty("out")] public string EndTime { get; set; }

        [JsonProperty("duration")] public long Duration { get; set; }
    }
}
