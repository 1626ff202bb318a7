/*
 * Business-layer access to schedule-to-playlist relation records, a singleton that forwards each
 * call to the Schedule2PlaylistManager singleton. The read methods return the manager's results
 * unchanged. The delete methods first reject null or empty keys with false before reaching the
 * manager. ScheduleListService relies on the whole-schedule delete succeeding for a schedule with
 * no relations, because it deletes relations before the schedule itself.
 */
using System.Collections.Generic;
using Brireria.Base.Utils.Models;
using Brireria.Core.Program;
using Brireria.Core.Program.Model.Data;

namespace Brireria.Bll.Schedule
{
    public class Schedule2PlayListService : NormalSingleton<Schedule2PlayListService>
    {
        public List<Schedule2Playlist> GetScheduleRelations()
        {
            // The null-conditional means a missing manager instance yields null instead of
            // throwing, so callers must handle a null list.
            return NormalSingleton<Schedule2PlaylistManager>.Instance?.QueryScheduleRelations();
        }

        public Schedule2Playlist GetScheduleRelationByUuid(string uuid)
        {
            return NormalSingleton<Schedule2PlaylistManager>.Instance?.QueryScheduleRelation(uuid);
        }

        public List<Schedule2Playlist> GetScheduleRelationByForenKey(string playUuid,string scheduleUuid)
        {
            return NormalSingleton<Schedule2PlaylistManager>.Instance?
                .QueryScheduleRelations(playUuid, scheduleUuid);
        }

        public List<Schedule2Playlist> GetScheduleRelationsByScheduleUuid(string scheduleUuid)
        {
            // Unlike the three getters above, this has no null-conditional on Instance, and
            // callers in this document read .Count on the result directly.
            return NormalSingleton<Schedule2PlaylistManager>.Instance.QueryScheduleRelationsByScheduleUuid(scheduleUuid);
        }


        public bool AddScheduleRelation(Schedule2Playlist data)
        {
            return NormalSingleton<Schedule2PlaylistManager>.Instance.AddData(data);
        }

        public bool UpdateScheduleRelation(Schedule2Playlist data)
        {
            return NormalSingleton<Schedule2PlaylistManager>.Instance.ModifyData(data);
        }

        public bool UpdateScheduleNamesByPlaylistUuid(string playlistUuid, string newName)
        {
            return NormalSingleton<Schedule2PlaylistManager>.Instance
                .UpdateScheduleNamesByPlaylistUuid(playlistUuid, newName);
        }

        public bool DeleteScheduleRelation(string uuid)
        {
            // Null or empty keys are reported as failure without querying the manager.
            if (string.IsNullOrEmpty(uuid))
                return false;
            return NormalSingleton<Schedule2PlaylistManager>.Instance.DeleteData(uuid);
        }

        public bool DeleteScheduleAllRelation(string scheduleUuid)
        {
            if (string.IsNullOrEmpty(scheduleUuid))
                return false;

            // A schedule with no relations counts as successfully cleared without calling delete,
            // so deleting an empty schedule does not depend on how the manager reports deleting
            // zero rows.
            if (GetScheduleRelationsByScheduleUuid(scheduleUuid).Count == 0)
                return true;

            return NormalSingleton<Schedule2PlaylistManager>.Instance.DeleteScheduleRelationsByScheduleUuid(scheduleUuid);
        }

        public bool DeleteScheduleRelationByPlayListUuid(string scheduleUuid,string playListUuid)
        {
            // Both keys are required; if either is null or empty the method returns false, so one
            // call cannot delete all of a schedule's relations.
            if (string.IsNullOrEmpty(scheduleUuid) ||
                string.IsNullOrEmpty(playListUuid))
                return false;

            return NormalSingleton<Schedule2PlaylistManager>.Instance
                .DeleteScheduleRelationsByScheduleUuid(scheduleUuid, playListUuid);
        }
    }
}
