/*
 * Holds an authorization state as read from or written to JSON: a status code, licence text and an
 * overdue flag. Each setter goes through ViewModelBase's SetProperty helper rather than assigning
 * the field directly. The JSON keys are the camel-case forms of the property names.
 */
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;
using System.Runtime.Serialization;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    [DataContract]
    public class AuthorizationManageInfo : ViewModelBase
    {
        private int _statusCode;
        private string _licenceInfo;
        private bool _overDue;

        [JsonProperty("statusCode")]
        public int StatusCode
        {
            get => _statusCode;
            set => SetProperty(ref _statusCode, value);
        }

        [JsonProperty("licenceInfo")]
        public string LicenceInfo
        {
            get => _licenceInfo;
            set => SetProperty(ref _licenceInfo, value);
        }

        [JsonProperty("overDue")]
        public bool OverDue
        {
            get => _overDue;
            set => SetProperty(ref _overDue, value);
        }
    }
}
