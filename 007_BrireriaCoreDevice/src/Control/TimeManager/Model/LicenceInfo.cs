/*
 * Wraps one licence string for JSON exchange. Its key is the all-lower-case "licenceinfo", not the
 * camel-case "licenceInfo" that AuthorizationManageInfo uses, so the two do not map onto each
 * other.
 */
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;
using System.Runtime.Serialization;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    /// <summary>
    /// LoRa申请的license
    /// </summary>
    [DataContract]
    public class LicenceInfo : ViewModelBase
    {
        private string _licenceinfo;

        [JsonProperty("licenceinfo")]
        public string Licenceinfo
        {
            get => _licenceinfo;
            set => SetProperty(ref _licenceinfo, value);
        }
    }
}
