/*
 * Defines the internal request and response payloads of the login exchange and two small failure
 * payloads. None carries serializer attributes, so the lowercase member names are the JSON keys
 * exactly as written.
 */
using brireria.Core.Device.Model.Publish;

namespace brireria.Core.Device.Model.Auth
{
    internal class LoginRequestData
    {
        public string sn { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string clientId { get; set; }
        public string clientName { get; set; }
        public int loginType { get; set; }

        public Source source { get; set; }

        /// <summary>
        /// clientId and clientName are optional and default to null; loginType and source must
        /// always be passed.
        /// </summary>
        public LoginRequestData(string sn, string username, string password, int loginType, Source source, string clientId = null, string clientName = null)
        {
            this.sn = sn;
            this.username = username;
            this.password = password;
            this.clientId = clientId;
            this.clientName = clientName;
            this.loginType = loginType;
            this.source = source;
        }
    }

    internal class LoginResponseData
    {
        public string sn { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public bool validition { get; set; }
        public bool logined { get; set; }
        /// <summary>
        /// A public field rather than a property; Newtonsoft still reads and writes it under the
        /// key "loginedUsernames".
        /// </summary>
        public string[] loginedUsernames;
        public string encrypt { get; set; }
        public string token { get; set; }
    }

    internal class ExplosionProofLoginData
    {
        public int mRemainTime { get; set; }
        /// <summary>
        /// The key keeps the spelling "errorDiscription", so a payload must use that exact name.
        /// </summary>
        public string errorDiscription { get; set; }
    }

    internal class PasswordFailData
    {
        public string encrypt { get; set; }
    }
}
