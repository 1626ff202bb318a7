/*
 * Business-layer operations on schedules: listing, loading one schedule with its playlist
 * relations, counting linked playlists, and adding, renaming-checking, copying and deleting
 * schedules. Schedule records come from ScheduleListManager and relations from
 * Schedule2PlaylistManager, reached directly or through Schedule2PlayListService. Playlists are
 * resolved through PlayListManager. Deletion and copying touch relations and the schedule record
 * in a fixed order, so a failure part-way leaves the steps already done in place.
 */
using Brireria.Core.Program;
using Brireria.Core.Program.Model.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brireria.Base.Utils.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Log;

namespace Brireria.Bll.Schedule
{
    public class ScheduleListService : NormalSingleton<ScheduleListService>
    {
        /// <summary>
        /// 获取日程列表
        /// </summary>
        /// <returns></returns>
        public List<ScheduleData> GetScheduleDatas()
        {
            return NormalSingleton<ScheduleListManager>.Instance?.QueryScheduleLists();
        }

        /// <summary>
        /// 获取日程
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public ScheduleData GetScheduleDataByUuid(string uuid)
        {
            // Returns null when the manager is missing or the schedule is not found; in both cases
            // no relations are loaded and null is returned.
            var scheduleData = NormalSingleton<ScheduleListManager>.Instance?.QueryScheduleLists(uuid);
            if(scheduleData != null)
            {
                var relationDataList = new ObservableCollection<Schedule2Playlist>(
                       NormalSingleton<Schedule2PlaylistManager>.Instance
                       .QueryScheduleRelationsByScheduleUuid(uuid));
                if (relationDataList.Any())
                {
                    // Distinct keeps each playlist from being queried more than once when several
                    // relations point to the same playlist, and also keeps ToDictionary from
                    // meeting a duplicate key.
                    var playUuids = relationDataList
                        .Select(r => r.PlaylistUuid)
                        .Where(k => !string.IsNullOrEmpty(k))
                        .Distinct()
                        .ToList();

                    // Playlists the manager cannot find are dropped here, so their relations keep
                    // whatever PlayListModel they already had instead of receiving null.
                    var playListMap = playUuids
                        .Select(guid => new
                        {
                            Guid = guid,
                            Model = NormalSingleton<PlayListManager>.Instance.QueryPlayList(guid)
                        })
                        .Where(x => x.Model != null)
                        .ToDictionary(x => x.Guid, x => x.Model);

                    foreach (var relationData in relationDataList)
                    {
                        if (!string.IsNullOrEmpty(relationData.PlaylistUuid)
                            && playListMap.TryGetValue(relationData.PlaylistUuid, out var playListData))
                        {
                            relationData.PlayListModel = playListData;
                        }
                    }
                }
                // Even with no relations the schedule gets a fresh empty collection, so
                // RelationList is always set on a returned schedule.
                scheduleData.RelationList = new ObservableCollection<Schedule2Playlist>(relationDataList);
            }
            return scheduleData;
        }

        /// <summary>
        /// 获取播放列表关联数量
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public int GetPlayListCountByUuid(string uuid)
        {
            // Returns 0 both when the schedule does not exist and when it has no relations.
            var scheduleData = NormalSingleton<ScheduleListManager>.Instance?.QueryScheduleLists(uuid);
            if (scheduleData != null)
            {
                var relationDataList = new ObservableCollection<Schedule2Playlist>(
                       NormalSingleton<Schedule2PlaylistManager>.Instance
                       .QueryScheduleRelationsByScheduleUuid(uuid));
                if (relationDataList.Any())
                {
                    var playUuids = relationDataList
                        .Select(r => r.PlaylistUuid)
                        .Where(b => !string.IsNullOrEmpty(b))
                        .Distinct()
                        .ToList();
                    // Counts distinct non-empty playlist keys, not relations: relations pointing
                    // to A, A, B and an empty key give 2.
                    return playUuids.Count;
                }
            }
            return 0;
        }

        /// <summary>
        /// 添加日程
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool AddScheduleData(ScheduleData data)
        {
            return NormalSingleton<ScheduleListManager>.Instance.AddScheduleData(data);
        }

        /// <summary>
        /// 修改日程
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool UpdateScheduleData(ScheduleData data)
        {
            return NormalSingleton<ScheduleListManager>.Instance.
                ModifyScheduleData(data);
        }

        /// <summary>
        /// 检查日程名称是否存在
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool CheckScheduleNameIsExists(string name)
        {
            // If the list cannot be loaded, the name is treated as unused. The comparison is exact
            // and case-sensitive.
            var datas = GetScheduleDatas();
            if (datas == null)
                return false;
            return datas.Any(x => x.Name == name);
        }

        /// <summary>
        /// 删除日程
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public bool DeleteScheduleData(string uuid)
        {
            // Relations are removed before the schedule record. If relation removal fails, the
            // method logs, returns false and leaves the schedule in place.
            if (string.IsNullOrEmpty(uuid))
                return false;
            var result = NormalSingleton<Schedule2PlayListService>.Instance.
                DeleteScheduleAllRelation(uuid);
            if (!result)
            {
                NLogHelper.LogError(LogModuleType.Error, "DeleteScheduleAllRelation Failed");
                return false;
            }
            return NormalSingleton<ScheduleListManager>.Instance.
                DeleteScheduleData(uuid);
        }

        /// <summary>
        /// 创建默认日程
        /// </summary>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="scheduleData"></param>
        /// <returns></returns>
        public bool CreateDefaultScheduleData(int Width, int Height, out ScheduleData scheduleData)
        {
            // The name is the localized resource text followed by a 14-digit local timestamp to
            // the second, so two defaults created in the same second get the same name.
            var name = ResourceDictionaryManager.GetResource("Schedule_New") + DateTime.Now.ToString("yyyyMMddHHmmss");
            scheduleData = new()
            {
                Name = name,
                Width = Width,
                Height = Height,
                Uuid = Guid.NewGuid().ToString(),
            };
            return AddScheduleData(scheduleData);
        }

        /// <summary>
        /// 检查日程是否为空
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public bool CheckScheduleIsNull(string uuid)
        {
            if (string.IsNullOrEmpty(uuid))
                return true;
            return NormalSingleton<Schedule2PlayListService>.Instance
                .GetScheduleRelationsByScheduleUuid(uuid).Count == 0;
        }

        /// <summary>
        /// 复制日程
        /// </summary>
        /// <param name="scheduleData"></param>
        /// <returns></returns>
        public bool CopyScheduleData(ref ScheduleData scheduleData)
        {
            // The source key is saved before it is overwritten, because the relation lookup below
            // must still use the old schedule's key.
            var ScheduleUuid = scheduleData.Uuid;
            scheduleData.Uuid = Guid.NewGuid().ToString();
            scheduleData.DesktopCreateTime = DateTime.Now;

            var relations = NormalSingleton<Schedule2PlayListService>.Instance
                .GetScheduleRelationsByScheduleUuid(ScheduleUuid);

            // Each loaded relation object is reused with a new key and the new schedule's key,
            // then added as a new record. Relations are added before the schedule itself, so a
            // failed schedule add leaves these relations stored.
            foreach (var relation in relations)
            {
                relation.Uuid = Guid.NewGuid().ToString();
                relation.ScheduleUuid = scheduleData.Uuid;
                NormalSingleton<Schedule2PlayListService>.Instance
                    .AddScheduleRelation(relation);
            }

            // Because scheduleData is passed by ref and changed in place, the caller sees the new
            // key and creation time whether or not the add succeeds.
            return AddScheduleData(scheduleData);
        }


        /// <summary>
        /// 从关系表中获取播放列表
        /// </summary>
        /// <param name="scheduleModel"></param>
        /// <param name="deviceModel"></param>
        /// <param name="playListDataList"></param>
        public bool GetPlaylistByScheduleModel(ScheduleData scheduleModel, brireria.Core.Device.Model.Device.DeviceModel deviceModel, out List<PlayListData> playListDataList)
        {
            return NormalSingleton<ScheduleListManager>.Instance.GetPlaylistByScheduleModel(scheduleModel, deviceModel, out playListDataList);
        }
    }
}
