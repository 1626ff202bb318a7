/*
 * Attribute-mapped counterpart of the screen info containers: the JSON keys "aliasName" and
 * "registerAddress" and the five address keys match those field names, so both shapes read the
 * same payload. Each property only wraps its private field.
 */
using Newtonsoft.Json;

namespace brireria.Core.Device.Model.Auth
{
    public class ScreenUserInfo
    {
        private string _aliasName;
        private UserRegisterAddress _userRegisterAddress;

        [JsonProperty("aliasName")]
        public string AliasName
        {
            get => _aliasName;
            set => _aliasName = value;
        }

        [JsonProperty("registerAddress")]
        public UserRegisterAddress UserRegisterAddress
        {
            get => _userRegisterAddress;
            set => _userRegisterAddress = value;
        }

        public ScreenUserInfo(string aliasName, UserRegisterAddress rAddress)
        {
            _aliasName = aliasName;
            _userRegisterAddress = rAddress;
        }

        /// <summary>
        /// Newtonsoft uses this parameterless constructor when deserializing, so a payload without
        /// "aliasName" yields "default-screen", and one without "registerAddress" leaves the
        /// address null.
        /// </summary>
        public ScreenUserInfo() : this("default-screen", null)
        {
        }
    }

    /// <summary>
    /// Every part is optional and stays null until set; nothing checks that the parts agree with
    /// each other.
    /// </summary>
    public class UserRegisterAddress
    {
        private string _country;
        private string _province;
        private string _city;
        private string _county;
        private string _address;

        [JsonProperty("country")]
        public string Country
        {
            get => _country;
            set => _country = value;
        }

        [JsonProperty("province")]
        public string Province
        {
            get => _province;
            set => _province = value;
        }

        [JsonProperty("city")]
        public string City
        {
            get => _city;
            set => _city = value;
        }

        [JsonProperty("county")]
        public string County
        {
            get => _county;
            set => _county = value;
        }

        [JsonProperty("address")]
        public string Address
        {
            get => _address;
            set => _address = value;
        }
    }
}
