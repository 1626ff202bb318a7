/*
 * Maps device groups between the view model and the database entity by copying the same nine
 * fields in each direction. It also stores a device's capability and version objects as JSON text
 * on one entity keyed by serial number. A field added to either group type must be added to both
 * mappings, or it is dropped on the round trip.
 */
using System.Collections.Generic;
using System.Linq;
using brireria.Core.Device.DAL.DBModel;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Utils.Helper;

namespace brireria.Core.Device.Util
{
    /// <summary>
    /// 设备分组模型与数据库实体之间的转换
    /// </summary>
    public static class DeviceGroupModelConvert
    {
        public static DeviceGroupModel DeviceGroupModelByDB(DeviceGroupModelEntity entity)
        {
            return new DeviceGroupModel
            {
                Id = entity.Id,
                Pid = entity.Pid,
                Name = entity.Name,
                Level = entity.Level,
                Expand = entity.Expand,
                OrderIndex = entity.OrderIndex,
                GroupType = entity.GroupType,
                CreatedTime = entity.CreatedTime,
                UpdateTime = entity.UpdateTime
            };
        }

        public static DeviceGroupModelEntity DeviceGroupModelToDB(DeviceGroupModel model)
        {
            return new DeviceGroupModelEntity
            {
                Id = model.Id,
                Pid = model.Pid,
                Name = model.Name,
                Level = model.Level,
                Expand = model.Expand,
                OrderIndex = model.OrderIndex,
                GroupType = model.GroupType,
                CreatedTime = model.CreatedTime,
                UpdateTime = model.UpdateTime
            };
        }

        public static List<DeviceGroupModelEntity> DeviceGroupModelToDB(IEnumerable<DeviceGroupModel> models)
        {
            // Converts eagerly with ToList, so each model is mapped once here. A null sequence
            // makes Select throw ArgumentNullException, and a null element fails when its fields
            // are read.
            return models.Select(DeviceGroupModelToDB).ToList();
        }
    }

    /// <summary>
    /// 设备能力（版本信息、支持功能配置）以 JSON 存入数据库
    /// </summary>
    public static class DeviceCapabilitiesModelConvert
    {
        public static DeviceCapabilitiesEntity ToDbEntity(string sn, FirmwareVersionInfo version, SupportedFunctionConfig sfConfig)
        {
            // A null version or config is not serialized; its column gets string.Empty instead, so
            // readers must treat that value as absent rather than parse it as JSON.
            return new DeviceCapabilitiesEntity
            {
                Sn = sn,
                CapabilitiesJson = sfConfig == null ? string.Empty : iJsonConvert.SerializeObject(sfConfig),
                VersionJson = version == null ? string.Empty : iJsonConvert.SerializeObject(version)
            };
        }
    }
}
