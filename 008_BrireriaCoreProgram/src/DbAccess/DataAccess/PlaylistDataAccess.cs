/*
 * Reads and updates the Playlist table through SQL passed to the inherited query helpers. One
 * query lists playlist metadata for a program type, newest update first. The other methods fill in
 * total durations: count rows still at -1, fetch a batch of their JSON, then write each computed
 * value back, with PlaylistDurationBackfillRow carrying the fetched columns.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using System.Linq;
using Brireria.Base.DB.DAL.DapperData;
using Brireria.Base.Log;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Entity;

namespace Brireria.Core.Program.DbAccess.DataAccess
{
    /// <summary>
    /// 播单数据访问层 - 1:1直接映射数据库表
    /// </summary>
    public class PlaylistDataAccess : DataAccessBase<PlaylistEntity>
    {
        public PlaylistDataAccess()
        {
        }


        /// <summary>
        /// Aliases map columns onto differently named PlayListData properties, and the enum is cast
        /// to int to match the stored value.
        /// </summary>
        public List<PlayListData> QueryPlayListMetaList(ProgramType programType)
        {
            var sw = Stopwatch.StartNew();
            var rows = QueryBySql<PlayListData>(
                @"
SELECT
    Uuid,
    Name,
    PickPolicy,
    Width,
    Height,
    Thumbpath,
    Desc,
    RisplayScreen,
    Series,
    Equipment,
    ProgramType,
    TotalDuration AS TotalDurationFromDb,
    UpdateTime AS DesktopUpdatetime,
    CreatedTime AS DesktopCreatetime
FROM Playlist
WHERE ProgramType = @ProgramType
ORDER BY UpdateTime DESC;",
                new { ProgramType = (int)programType }).ToList();
            // Stopped only after ToList, so the logged time covers reading every row.
            sw.Stop();
            NLogHelper.LogInfo(LogModuleType.Program, $"[PerfTiming][DB] QueryPlayListMetaList end programType={(int)programType} rows={rows.Count} elapsedMs={sw.ElapsedMilliseconds}");
            return rows;
        }

        /// <summary>
        /// 策略 A：待回算总时长任务的播单数（TotalDuration = -1）。
        /// </summary>
        public int CountPendingTotalDurationBackfill()
        {
            // FirstOrDefault gives 0 if the query returns no row.
            return QueryBySql<int>(
                "SELECT COUNT(1) FROM Playlist WHERE TotalDuration = -1;",
                null).FirstOrDefault();
        }

        /// <summary>
        /// 分批取待回算的播单（只含 JSON 与类型，用于离线累加，避免后台逐次 <c>GetByFilter</c> 重复拼装）。
        /// </summary>
        public List<PlaylistDurationBackfillRow> FetchPendingTotalDurationBatch(int limit)
        {
            // Rows stay at -1 until UpdateTotalDuration writes them, so a caller that skips a row
            // gets it again in a later batch; without ORDER BY, which pending rows come first is
            // not fixed.
            return QueryBySql<PlaylistDurationBackfillRow>(
                @"
SELECT Uuid, PlaylistJson, ProgramType
FROM Playlist
WHERE TotalDuration = -1
LIMIT @Limit;",
                new { Limit = limit }).ToList();
        }

        /// <summary>
        /// 仅当该播单在库中仍为 -1 时写入计算结果（与启动扫描、后台回算协同，避免重复正确覆盖）。
        /// </summary>
        public int UpdateTotalDuration(string uuid, long totalDurationMs)
        {
            // Because of the -1 guard, a second write for the same Uuid changes nothing once a
            // duration is stored.
            return ExecuteWriteSql(
                @"
UPDATE Playlist
SET TotalDuration = @TotalDuration
WHERE Uuid = @Uuid AND TotalDuration = -1;",
                new
                {
                    TotalDuration = totalDurationMs,
                    Uuid = uuid
                });
        }

    }

    public sealed class PlaylistDurationBackfillRow
    {
        /// <summary>
        /// Defaults to empty so it is non-null even before mapping.
        /// </summary>
        public string Uuid { get; set; } = string.Empty;

        public string? PlaylistJson { get; set; }

        public ProgramType ProgramType { get; set; }
    }
}
