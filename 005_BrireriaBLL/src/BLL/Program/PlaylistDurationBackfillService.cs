/*
 * Fills in the stored total duration of playlists that still hold the -1 placeholder, working
 * through the rows in batches and computing each duration from the playlist JSON. Run keeps
 * fetching pending rows until none are left or a whole batch fails to update any row. It writes a
 * done flag to the shared preference file only after a final count finds nothing pending.
 * ShouldStartBackfillWithoutDbCount reads that flag, and NeedBackfill counts pending rows in the
 * database. TryComputeDurationMs and ComputeDurationMs can also be called on their own to work out
 * a duration.
 */
using System;
using System.Diagnostics;
using Brireria.Base.Log;
using Brireria.Base.Utils;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Convert;
using Brireria.Core.Program.DbAccess.DataAccess;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Entity;

namespace BLL.Program
{
    /// <summary>
    /// 启动后搬到后台的存量回填：清 "-1"，按真实公式计算时长。
    /// </summary>
    public sealed class PlaylistDurationBackfillService
    {
        /// <summary>
        /// The most rows fetched and processed in each loop of Run.
        /// </summary>
        public const int BatchSize = 50;

        private static PlaylistDurationBackfillService? _instance;

        /// <summary>
        /// Created lazily on first access and kept for the life of the process.
        /// </summary>
        public static PlaylistDurationBackfillService Instance =>
            _instance ?? (_instance = new PlaylistDurationBackfillService());

        private readonly PlaylistDataAccess _dataAccess = new PlaylistDataAccess();

        private PlaylistDurationBackfillService()
        {
        }

        /// <summary>
        /// Runs a count query over the database, unlike ShouldStartBackfillWithoutDbCount, which
        /// reads only the preference file.
        /// </summary>
        public bool NeedBackfill()
        {
            var count = _dataAccess.CountPendingTotalDurationBackfill();
            return count > 0;
        }

        /// <summary>
        /// 内部无 SharePreference「已完成」标记时，须进入 Run 走分批清 -1，不可先做全表 COUNT。
        /// </summary>
        public bool ShouldStartBackfillWithoutDbCount()
        {
            var sp = SharePreference.GetInstance("EvtavoSharePreference.json");
            // Only whether the key exists matters here, not its value, so once Run has written the
            // flag this returns false.
            return !sp.TryGetValue("PlaylistTotalDurationBackfillDone", out _);
        }

        /// <summary>
        /// Returns true only when no pending rows are left and the done flag has been written. A
        /// stall, rows left over, or an exception all return false and leave the flag unset, so a
        /// later start tries again.
        /// </summary>
        public bool Run()
        {
            var sw = Stopwatch.StartNew();
            var batchCount = 0;
            var totalUpdated = 0;
            var totalSkipped = 0;

            try
            {
                while (true)
                {
                    // Each loop fetches the rows that are still pending, so rows updated in
                    // earlier batches do not come back.
                    var rows = _dataAccess.FetchPendingTotalDurationBatch(BatchSize);
                    if (rows.Count == 0)
                    {
                        break;
                    }

                    batchCount++;
                    var batchSw = Stopwatch.StartNew();
                    var updated = 0;
                    var skipped = 0;
                    foreach (var row in rows)
                    {
                        long durationMs;
                        // A row whose duration cannot be computed keeps -1 and stays pending, so
                        // it can turn up again in a later batch.
                        if (!TryComputeDurationMs(row.PlaylistJson, row.ProgramType, out durationMs))
                        {
                            // 无法计算时长：保持 -1
                            skipped++;
                            totalSkipped++;
                            NLogHelper.LogWarn(LogModuleType.FlowOn,
                                $"Playlist duration backfill: skip uuid={row.Uuid}, keep TotalDuration=-1");
                            continue;
                        }

                        // Only rows the database reports as changed count as updated, and that
                        // count is what the stall check below relies on.
                        var affected = _dataAccess.UpdateTotalDuration(row.Uuid, durationMs);
                        if (affected > 0)
                        {
                            updated++;
                            totalUpdated++;
                        }
                    }

                    // 批次全部已处理（无论更新还是跳过）
                    NLogHelper.LogInfo(LogModuleType.Performance,
                        $"[PerfTiming][Backfill] batch={batchCount} rows={rows.Count} updated={updated} skipped={skipped} elapsedMs={batchSw.ElapsedMilliseconds} totalUpdated={totalUpdated}");
                    // For example, a batch of 50 rows that all fail to compute gives updated=0.
                    // The next fetch could return those same rows, so the loop ends here.
                    if (updated == 0)
                    {
                        // 这一批没有去掉任何 -1，停止以避免死循环
                        NLogHelper.LogError(LogModuleType.FlowOn,
                            $"Playlist duration backfill stalled: batch={batchCount} had {rows.Count} pending rows but none updated");
                        return false;
                    }
                }

                // 收尾检查 + 标记
                var remaining = _dataAccess.CountPendingTotalDurationBackfill();
                // Rows can still be pending after the loop has ended, for example skipped rows
                // that were not fetched again, so the done flag is held back.
                if (remaining > 0)
                {
                    NLogHelper.LogWarn(LogModuleType.FlowOn,
                        $"Playlist duration backfill incomplete: pending rows remain, updated={totalUpdated} skipped={totalSkipped}");
                    return false;
                }

                // The flag is set only at this point, after the final count found no pending rows.
                var sp = SharePreference.GetInstance("EvtavoSharePreference.json");
                sp.SetValue("PlaylistTotalDurationBackfillDone", "1");
                NLogHelper.LogInfo(LogModuleType.Performance,
                    $"[PerfTiming][Backfill] complete elapsedMs={sw.ElapsedMilliseconds} totalUpdated={totalUpdated} skipped={totalSkipped}");
                return true;
            }
            catch (Exception ex)
            {
                // Any exception ends the whole run and leaves the remaining rows pending.
                NLogHelper.LogError(LogModuleType.FlowOn, "Playlist duration backfill failed", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns false only when the conversion throws. Empty JSON is treated as a valid playlist
        /// that lasts zero milliseconds.
        /// </summary>
        public static bool TryComputeDurationMs(string? playlistJson, ProgramType programType, out long durationMs)
        {
            durationMs = 0;
            // An empty or whitespace playlist returns true with 0, so Run writes 0 for such rows
            // instead of leaving -1.
            if (string.IsNullOrWhiteSpace(playlistJson))
            {
                return true;
            }

            try
            {
                // A temporary entity is built only so the JSON can go through the normal
                // converter. Its Uuid and TotalDuration are never saved.
                var entity = new PlaylistEntity
                {
                    Uuid = Guid.NewGuid().ToString(),
                    PlaylistJson = playlistJson,
                    ProgramType = programType,
                    TotalDuration = -1,
                };
                var playListData = ConvertPlayListData.ToPlayListData(entity);
                durationMs = Brireria.Core.Program.Utils.GetTotalDurationByPlayListData(playListData, false);
                return true;
            }
            catch (Exception ex)
            {
                NLogHelper.LogWarn(LogModuleType.FlowOn,
                    $"Playlist duration backfill: compute failed programType={(int)programType}. {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns 0 both for an empty playlist and when the calculation fails, so callers that
        /// need to tell the two apart should use TryComputeDurationMs.
        /// </summary>
        public static long ComputeDurationMs(string? playlistJson, ProgramType programType)
        {
            long duration;
            return TryComputeDurationMs(playlistJson, programType, out duration) ? duration : 0;
        }
    }
}
