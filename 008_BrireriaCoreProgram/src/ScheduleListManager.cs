using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Core.Program.Convert;
using Brireria.Core.Program.Model.Data;

namespace Brireria.Core.Program
{
	/// <summary>
	/// Facade for schedules (table Schedule) and for resolving a schedule into its programs.
	/// </summary>
	public class ScheduleListManager : Brireria.Base.Utils.Models.NormalSingleton<ScheduleListManager>
	{
		private readonly DbAccess.DataAccess.ScheduleDataAccess dataAccess = new();

		public bool AddScheduleData(ScheduleData data) => dataAccess.Insert(ConvertScheduleData.ToScheduleEntity(data)) != null;

		public bool ModifyScheduleData(ScheduleData data) => dataAccess.Update(ConvertScheduleData.ToScheduleEntity(data));

		public bool DeleteScheduleData(string uuid) => dataAccess.Delete(r => r.Uuid == uuid);

		public List<ScheduleData> QueryScheduleLists()
		{
			return dataAccess.Entities == null ? [] : [.. dataAccess.Entities.Select(ConvertScheduleData.ToScheduleData)];
		}

		public ScheduleData? QueryScheduleLists(string uuid)
		{
			var entity = dataAccess.Select(r => r.Uuid == uuid).FirstOrDefault();
			return entity == null ? null : ConvertScheduleData.ToScheduleData(entity);
		}

		/// <summary>
		/// The programs a schedule plays, each once, in the order of its entries: the entry's own
		/// PlayListModel when it carries one, else the stored program. Fails when an entry names a
		/// program that does not exist or when there is none.
		/// </summary>
		public bool GetPlaylistByScheduleModel(ScheduleData scheduleData, DeviceModel deviceModel, out List<PlayListData> playlists)
		{
			playlists = [];
			foreach (var relation in scheduleData?.RelationList ?? [])
			{
				if (string.IsNullOrEmpty(relation?.PlaylistUuid) || playlists.Any(p => p.Uuid == relation.PlaylistUuid))
				{
					continue;
				}
				var playList = relation.PlayListModel ?? Brireria.Base.Utils.Models.NormalSingleton<PlayListManager>.Instance.QueryPlayList(relation.PlaylistUuid);
				if (playList == null)
				{
					NLogHelper.LogError(LogModuleType.TaskCenter, $"GetPlaylistByScheduleModel: program {relation.PlaylistUuid} of schedule {scheduleData.Name} not found, device {deviceModel?.Sn}");
					return false;
				}
				playList.Id = playlists.Count + 1;
				playlists.Add(playList);
			}
			return playlists.Count > 0;
		}
	}

	/// <summary>
	/// Facade for the entries of schedules (table Schedule2Playlist).
	/// </summary>
	public class Schedule2PlaylistManager : Brireria.Base.Utils.Models.NormalSingleton<Schedule2PlaylistManager>
	{
		private readonly DbAccess.DataAccess.Schedule2PlaylistDataAccess dataAccess = new();

		public bool AddData(Schedule2Playlist data) => dataAccess.Insert(ConvertSchedule2PlaylistData.ToEntity(data)) != null;

		public bool ModifyData(Schedule2Playlist data) => dataAccess.Update(ConvertSchedule2PlaylistData.ToEntity(data));

		public bool DeleteData(string uuid) => dataAccess.Delete(r => r.Uuid == uuid);

		public List<Schedule2Playlist> QueryScheduleRelations() => Query(r => true);

		public Schedule2Playlist? QueryScheduleRelation(string uuid) => Query(r => r.Uuid == uuid).FirstOrDefault();

		public List<Schedule2Playlist> QueryScheduleRelations(string playlistUuid, string scheduleUuid) =>
			Query(r => r.PlaylistUuid == playlistUuid && r.ScheduleUuid == scheduleUuid);

		public List<Schedule2Playlist> QueryScheduleRelationsByScheduleUuid(string scheduleUuid) => Query(r => r.ScheduleUuid == scheduleUuid);

		public bool DeleteScheduleRelationsByScheduleUuid(string scheduleUuid) => dataAccess.Delete(r => r.ScheduleUuid == scheduleUuid);

		public bool DeleteScheduleRelationsByScheduleUuid(string scheduleUuid, string playlistUuid) =>
			dataAccess.Delete(r => r.ScheduleUuid == scheduleUuid && r.PlaylistUuid == playlistUuid);

		/// <summary>
		/// Renames the entries of a program after the program was renamed.
		/// </summary>
		public bool UpdateScheduleNamesByPlaylistUuid(string playlistUuid, string newName)
		{
			var entities = dataAccess.Select(r => r.PlaylistUuid == playlistUuid);
			entities.ForEach(e => e.ConstraintName = newName);
			return entities.Count == 0 || dataAccess.UpdateList(entities);
		}

		private List<Schedule2Playlist> Query(System.Linq.Expressions.Expression<Func<Models.Entity.Schedule2PlaylistEntity, bool>> predicate) =>
			[.. dataAccess.Select(predicate).Select(ConvertSchedule2PlaylistData.ToData)];
	}
}
