/*
 * Carries a change-password request for one user; the constructor fills all three values, and
 * Newtonsoft writes the old password under the JSON key "password" next to "username" and
 * "newPassword".
 */
using Newtonsoft.Json;
namespace brireria.Core.Device.Model.Auth
{
    public class ChangePwdReqData
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string OldPassword { get; set; }

        [JsonProperty("newPassword")]
        public string NewPassword { get; set; }

        public ChangePwdReqData(string username, string oldPassword, string newPassword)
        {
            Username = username;
            OldPassword = oldPassword;
            NewPassword = newPassword;
        }
    }
}
