using Brireria.Core.Program.Models;

namespace Brireria.Core.Program
{
    /// <summary>
    /// Singleton facade over the schedule table. It converts between the InsertPlay2Schedule model
    /// and its entity in both directions.
    /// </summary>
    public class InsertPlay2ScheduleManager : Brireria.Base.Utils.Models.NormalSingleton<InsertPlay2ScheduleManager>
    {
        /// <summary>
        /// A single access instance is created per singleton and shared by every call.
        /// </summary>
        private readonly DbAccess.DataAccess.InsertPlay2ScheduleAccess _InsertPlay2ScheduleAccess = new();

        /// <summary>
        /// 添加插播计划
        /// </summary>
        /// <param name="data"> 插播计划数据</param>
        /// <returns>true 成功  false 失败</returns>
        public bool AddInsertPlay2Schedule(InsertPlay2Schedule data) => _InsertPlay2ScheduleAccess.Insert(data.ToInsertPlay2ScheduleEntity()) != null;


        /// <summary>
        /// 通过UUID删除插播计划
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns>true 成功  false 失败</returns>
        public bool DeleteInsertPlay2Schedule(string uuid) => _InsertPlay2ScheduleAccess.Delete(r => r.InsertPlayUuid == uuid);


        /// <summary>
        /// 更新插播计划数据
        /// </summary>
        /// <param name="data"> 插播计划数据</param>
        /// <returns>true 成功  false 失败</returns>
        public bool ModifyInsertPlay2Schedule(InsertPlay2Schedule data)
        {
            // The boolean result of the entity update is passed straight back to the caller.
            return _InsertPlay2ScheduleAccess.Update(data.ToInsertPlay2ScheduleEntity());
        }

        /// <summary>
        /// 获得插播计划列表
        /// </summary>
        /// <returns></returns>
        public List<InsertPlay2Schedule> QueryInsertPlay2Schedules()
        {
            // If Entities is null, an empty list is returned. ToList loads every row before the
            // conversion runs.
            return _InsertPlay2ScheduleAccess.Entities == null ? [] : [.. _InsertPlay2ScheduleAccess.Entities.ToList().Select(r => r.ToInsertPlay2Schedule())];
        }

        /// <summary>
        /// 通过UUID获得插播计划
        /// </summary>
        /// <param name="uuid"> 插播计划uuid</param>
        /// <returns>playlistData 成功  null 失败</returns>
        public InsertPlay2Schedule? QueryInsertPlay2Schedule(string uuid)
        {
            // If several rows share the uuid, the first row returned is used. If no row matches,
            // null is returned.
            var entity = _InsertPlay2ScheduleAccess.Select(r => r.InsertPlayUuid == uuid).FirstOrDefault();
            if (entity == null)
                return null;

            return entity.ToInsertPlay2Schedule();
        }

        /// <summary>
        /// 是否存在
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns> true存在  false不存在  </returns>
        public bool IsExist(string uuid) => _InsertPlay2ScheduleAccess.Count(r => r.InsertPlayUuid == uuid) > 0;
    }
}
