/*
 * Plain field-only containers for a screen's alias and its registration address, which is split
 * into country, province, city, county and street address. The constructor only stores both
 * references, so a null address stays null.
 */
namespace brireria.Core.Device.Model.Auth
{
    public class RegisterAddress
    {
        public string country;
        public string province;
        public string city;
        public string county;
        public string address;
    }

    public class ScreenInfo
    {
        public string aliasName;
        public RegisterAddress registerAddress;

        public ScreenInfo(string aliasName, RegisterAddress rAddress)
        {
            this.aliasName = aliasName;
            this.registerAddress = rAddress;
        }
    }
}
