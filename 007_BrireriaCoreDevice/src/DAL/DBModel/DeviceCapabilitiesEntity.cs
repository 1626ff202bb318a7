/*
 * Stores, per device serial Sn, capability and version data as JSON strings, each defaulting to
 * empty rather than null.
 */
using Brireria.Base.DB.DAL.DBModels;
using System.ComponentModel.DataAnnotations;

namespace brireria.Core.Device.DAL.DBModel
{
    public class DeviceCapabilitiesEntity : DBBaseEntity
    {
        [Key]
        public string Sn { get; set; } = string.Empty;
        public string CapabilitiesJson { get; set; } = string.Empty;
        public string VersionJson { get; set; } = string.Empty;
    }
}
