/*
 * Singleton access to stored device capabilities; AddOrUpdate looks the row up by Sn and either
 * updates it or inserts a new one.
 */
using Brireria.Base.DB.DAL.DapperData;
using brireria.Core.Device.DAL.DBModel;

namespace brireria.Core.Device.DAL.DbAccess
{
    public class DeviceCapabilitiesDBAccess : DataAccessBase<DeviceCapabilitiesEntity>
    {
        private static readonly object _syncRoot = new object();
        private static DeviceCapabilitiesDBAccess _deviceModelDBAccess;
        public static DeviceCapabilitiesDBAccess Instance
        {
            get
            {
                // Double-checked lock: the outer check skips locking once the instance exists, and
                // the inner one stops two threads that both saw null from building two instances.
                if (_deviceModelDBAccess == null)
                {
                    lock (_syncRoot)
                    {
                        if (_deviceModelDBAccess == null)
                        {
                            _deviceModelDBAccess = new DeviceCapabilitiesDBAccess();
                        }
                    }
                }
                return _deviceModelDBAccess;
            }
        }
        private DeviceCapabilitiesDBAccess() : base()
        {
            
        }

        public bool AddOrUpdate(DeviceCapabilitiesEntity deviceCapabilitiesEntity)
        {
            var entity = SelectByPrimaryKey(deviceCapabilitiesEntity.Sn);
            if (entity != null)
            {
                // Carries the stored CreatedTime onto the incoming entity so the update keeps the
                // original value instead of whatever the caller set.
                deviceCapabilitiesEntity.CreatedTime = entity.CreatedTime;
                return Update(deviceCapabilitiesEntity);
            }
            else
            {
                return Insert(deviceCapabilitiesEntity) != null;
            }
        }
    }
}
