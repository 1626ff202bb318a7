/*
 * Stores custom server entries, matched by the pair of address and service type, through a
 * singleton whose private constructor leaves Instance as the only way to get an object.
 * AddOrUpdate counts matching rows to pick update or insert and logs the start and the outcome.
 * DeleteServices removes rows matching the same pair.
 */
using System.Linq.Expressions;
using Brireria.Base.DB.DAL.DapperData;
using Brireria.Base.Log;
using brireria.Core.Device.DAL.DBModel;

namespace Brireria.Core.Device.DAL.DbAccess
{
    public class TimeManagerDBAccess
          : DataAccessBase<CustomServerEntity>
    {
        private static readonly object _syncRoot = new object();

        private TimeManagerDBAccess() { }
        private static TimeManagerDBAccess _deviceModelDBAccess;
        public static TimeManagerDBAccess Instance
        {
            get
            {
                if (_deviceModelDBAccess == null)
                {
                    lock (_syncRoot)
                    {
                        if (_deviceModelDBAccess == null)
                            _deviceModelDBAccess = new TimeManagerDBAccess();
                    }
                }
                return _deviceModelDBAccess;
            }
        } /// <summary>
          /// 数据插入
          /// </summary>
          /// <param name="customServerEntity"></param>
          /// <returns></returns>
        public bool AddOrUpdate(CustomServerEntity customServerEntity)
        {
            // The match ignores DeviceSN: an entry with the same Address and ServiceType as a
            // stored one but a different DeviceSN takes the update path, not insert.
            bool isExistingRecord = Count(x => (x.Address == customServerEntity.Address && x.ServiceType == customServerEntity.ServiceType)) >= 1;
            string operation = isExistingRecord ? "Update" : "Insert";

            NLogHelper.LogInfo(LogModuleType.CustomServer, $"CustomServer AddOrUpdate Start Operation={operation}, Address={customServerEntity.Address}, DeviceSN={customServerEntity.DeviceSN}, ServiceType={customServerEntity.ServiceType}");

            if (isExistingRecord)
            {
                bool updated = Update(customServerEntity);
                NLogHelper.LogInfo(LogModuleType.CustomServer, $"CustomServer AddOrUpdate End Operation=Update, Success={updated}, Address={customServerEntity.Address}, ServiceType={customServerEntity.ServiceType}");
                return updated;
            }

            // Insert success is judged by a non-null return value.
            bool inserted = Insert(customServerEntity) != null;
            NLogHelper.LogInfo(LogModuleType.CustomServer, $"CustomServer AddOrUpdate End Operation=Insert, Success={inserted}, Address={customServerEntity.Address}, ServiceType={customServerEntity.ServiceType}");
            return inserted;
        }
        public bool DeleteServices(CustomServerEntity customServerEntity)
        {
            // Uses the same Address and ServiceType pair as AddOrUpdate, so every matching row is
            // deleted whatever its DeviceSN.
            return this.Delete(x => x.Address == customServerEntity.Address && x.ServiceType == customServerEntity.ServiceType);
        }
    }
}
