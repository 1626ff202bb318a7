/*
 * Holds a cloud user's node, identity, token and permission list as read from JSON. From these it
 * derives whether the token is usable, whether the image-generation permission is present, and an
 * identifier string.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Config.Models
{
    public class CloudUserInfo
    {
        [JsonProperty("nodeName")] public string NodeName { get; set; } = string.Empty;
        [JsonProperty("nodePlatformUrl")] public string NodePlatformUrl { get; set; } = string.Empty;
        [JsonProperty("nodeHost")] public string NodeHost { get; set; } = string.Empty;

        [JsonProperty("username")] public string Username { get; set; } = string.Empty;
        [JsonProperty("name")] public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Numeric ids start at -1, so any the JSON omits stay -1 rather than 0.
        /// </summary>
        [JsonProperty("userType")] public int UserType { get; set; } = -1;
        [JsonProperty("oid")] public int Oid { get; set; } = -1;
        [JsonProperty("wid")] public int Wid { get; set; } = -1;
        [JsonProperty("mobile")] public string Mobile { get; set; } = string.Empty;
        [JsonProperty("email")] public string Email { get; set; } = string.Empty;

        [JsonProperty("userId")] public string UserId { get; set; } = string.Empty;
        [JsonProperty("userToken")] public UserTokenModel UserToken { get; set; } = new();
        [JsonProperty("authList")] public List<string>? AuthList { get; set; }

        public bool IsUserTokenValid => UserToken?.IsTokenValid ?? false;

        /// <summary>
        /// False when AuthList is null; otherwise true only on an exact, case-sensitive match with
        /// "aigc_generateImage".
        /// </summary>
        public bool HaveAigcGenerateImage => AuthList?.Any(a => a == CloudUserAuthNames.AiCreate) ?? false;

        /// <summary>
        /// Example: Username "user", Oid 7, UserId "u1", NodeName "n" gives "user(7_u1)(n)"; a
        /// blank UserId gives "".
        /// </summary>
        public string DistinctId => !string.IsNullOrWhiteSpace(UserId) ? $"{Username}({Oid}_{UserId})({NodeName})" : "";

       
    }
}
