/*
 * Stores one device group with its Pid, Name, Level, Expand flag, order and GroupType.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Brireria.Base.DB.DAL.DBModels;
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.DAL.DBModel
{
    public class DeviceGroupModelEntity : DBBaseEntity
    {
        public DeviceGroupModelEntity()
        {
            // No initializer sets Id, so this check always passes and each new instance gets a
            // fresh GUID string; assigning Id later replaces it.
            if (string.IsNullOrEmpty(this.Id))
            {
                this.Id = Guid.NewGuid().ToString();
            }

        }
        [Key]
        public string Id { get; set; }
        public string Pid { get; set; }
        public string Name { get; set; }
        public int Level { get; set; } = 0;
        public bool Expand { get; set; } = false;
        public int OrderIndex { get; set; } = 0;
        public GroupType GroupType { get; set; }
    }
}
