/*
 * Pairs a group Id with an OrderIndex; the two-argument constructor fills both, while the
 * parameterless one leaves Id null and OrderIndex at 0.
 */
using System.ComponentModel.DataAnnotations;
using Brireria.Base.DB.DAL.DBModels;
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.DAL.DBModel
{
    public class DeviceGroupIndexEntity : DBBaseEntity
    {
        public DeviceGroupIndexEntity() { }
        public DeviceGroupIndexEntity(string id, int orderIndex)
        {
            this.Id = id;
            this.OrderIndex = orderIndex;
        }

        [Key]
        public string? Id { get; set; }
        public int OrderIndex { get; set; } = 0;
    }
}
