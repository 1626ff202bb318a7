using Newtonsoft.Json;

namespace Brireria.Core.Program.Models.JsonModel.USBProgram
{
    /// <summary>
    /// USB节目认证用户信息类
    /// 用于存储USB节目的认证用户信息，包括用户名、密码和标识符等认证数据
    /// </summary>
    public class AuthenticUserInfo
    {
        /// <summary>
        /// 用户名
        /// 用于USB节目认证的用户名
        /// </summary>
        [JsonProperty("username")]
        public string UserName { get; set; }

        /// <summary>
        /// 密码
        /// 用于USB节目认证的密码
        /// </summary>
        [JsonProperty("password")]
        public string PassWord { get; set; }

        /// <summary>
        /// 标识符
        /// 用于USB节目认证的唯一标识符
        /// </summary>
        [JsonProperty("identifier")]
        public string Identifier { get; set; }
    }
}
