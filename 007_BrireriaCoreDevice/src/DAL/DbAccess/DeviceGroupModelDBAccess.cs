/*
 * Singleton access to stored device groups; AddOrUpdate chooses between update and insert by
 * counting stored rows with the same Id.
 */
using Brireria.Base.DB.DAL.DapperData;
using brireria.Core.Device.DAL.DBModel;
using System.Linq.Expressions;

namespace brireria.Core.Device.DAL.DbAccess
{
    public class DeviceGroupModelDBAccess : DataAccessBase<DeviceGroupModelEntity>
    {
        private static readonly object _syncRoot = new object();
        private static DeviceGroupModelDBAccess _deviceGroupModelDBAccess;
        /// <summary>
        /// Created lazily under _syncRoot with the same double-checked pattern, so all callers
        /// share one instance.
        /// </summary>
        public static DeviceGroupModelDBAccess Instance
        {
            get
            {
                if (_deviceGroupModelDBAccess == null)
                {
                    lock (_syncRoot)
                    {
                        if (_deviceGroupModelDBAccess == null)
                        {
                            _deviceGroupModelDBAccess = new DeviceGroupModelDBAccess();
                        }
                    }
                }
                return _deviceGroupModelDBAccess;
            }
        }
        private DeviceGroupModelDBAccess() : base()
        {

        }


        public bool AddOrUpdate(DeviceGroupModelEntity deviceGroupModelEntity)
        {
            // An entity whose Id matches a stored row counts 1 and is updated; a new entity, whose
            // constructor gave it a fresh GUID, counts 0 and is inserted. Insert success is read
            // as a non-null result.
            var exists = this.Count((DeviceGroupModelEntity x) => x.Id == deviceGroupModelEntity.Id);
            if (exists >= 1)
            {
                return Update(deviceGroupModelEntity);
            }
            else
            {
                return Insert(deviceGroupModelEntity) != null;
            }
        }
    }
}
