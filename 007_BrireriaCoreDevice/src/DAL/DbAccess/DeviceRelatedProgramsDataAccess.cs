/*
 * Reads and writes the program link stored for each device, through a lazily created shared
 * instance. AddOrUpdateDeviceRelatedProgram counts rows with the entity's Sn, updating when any
 * exist and inserting otherwise. QueryDeviceRelatedProgram returns the first row for a serial
 * number, or null.
 */
using System.Linq;
using Brireria.Core.Device.DAL.DBModel;
using Brireria.Base.DB.DAL.DapperData;
using Brireria.Base.Log;

namespace Brireria.Core.Device.DAL.DbAccess
{
    public class DeviceRelatedProgramsDataAccess
         : DataAccessBase<DeviceRelatedProgramsEntity>
    {
        private static readonly object _syncRoot = new object();
        private static DeviceRelatedProgramsDataAccess _deviceRelatedProgramsDataAccess;
        public static DeviceRelatedProgramsDataAccess Instance
        {
            get
            {
                if (_deviceRelatedProgramsDataAccess == null)
                {
                    lock (_syncRoot)
                    {
                        if (_deviceRelatedProgramsDataAccess == null)
                            _deviceRelatedProgramsDataAccess = new DeviceRelatedProgramsDataAccess();
                    }
                }
                return _deviceRelatedProgramsDataAccess;
            }
        }

        /// <summary>
        /// data must not be null, since its Sn is read straight away; an empty or null Sn is
        /// counted like any other value.
        /// </summary>
        public bool AddOrUpdateDeviceRelatedProgram(DeviceRelatedProgramsEntity data)
        {
            var count = Count(x => x.Sn == data.Sn);
            if (count >= 1)
            {
                NLogHelper.LogDebug("设备关联Count>1,执行更新");
                return Update(data);
            }
            else
            {
                NLogHelper.LogDebug("设备关联Count == 0,执行插入");
                return Insert(data) != null;
            }
        }

        public DeviceRelatedProgramsEntity QueryDeviceRelatedProgram(string sn)
        {
            var result = Select(x => x.Sn == sn);
            // The null-conditional covers a null Select result as well as an empty one; both give
            // null.
            return result?.FirstOrDefault();
        }
    }
}
