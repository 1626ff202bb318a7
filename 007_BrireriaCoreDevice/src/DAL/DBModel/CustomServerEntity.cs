/*
 * Record of a server address with its creation time and NTPServiceType, optionally tied to a
 * device through DeviceSN, keyed by an int Id that neither constructor sets.
 */
using Brireria.Base.DB.DAL.DBModels;
using Newtonsoft.Json;
using Brireria.Core.Device.Model.Device;
using System;
using System.ComponentModel.DataAnnotations;

namespace brireria.Core.Device.DAL.DBModel
{
    public class CustomServerEntity : DBBaseEntity
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// Only this property gets a lowercase JSON name; the other properties serialize under
        /// their C# names.
        /// </summary>
        [JsonProperty("address")]
        public string Address { get; set; }
        public DateTime CreatedTime { get; set; }
        public NTPServiceType ServiceType { get; set; }
        public string? DeviceSN { get; set; }

        public CustomServerEntity() { }
        public CustomServerEntity(string address, DateTime time, string? deviceSn = null, NTPServiceType serviceType = NTPServiceType.Service)
        {
            this.Address = address;
            this.CreatedTime = time;
            this.ServiceType = serviceType;
            this.DeviceSN = deviceSn;
        }
    }

}
