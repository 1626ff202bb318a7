/*
 * Links a device to one program: rows are keyed by serial number and hold the program id and a
 * numeric program type.
 */
using Brireria.Base.DB.DAL.DBModels;
using System.ComponentModel.DataAnnotations;

namespace Brireria.Core.Device.DAL.DBModel
{
    public class DeviceRelatedProgramsEntity : DBBaseEntity
    {
        [Key]
        public string Sn { get; set; }

        public string ProgramId { get; set; }

        public int ProgramType { get; set; }
    }
}
