using Newtonsoft.Json;

namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// 登录请求参数
    /// </summary>
    public class LoginRequest
    {
        /// <summary>
        /// 场景ID
        /// </summary>
        [JsonProperty("sceneId")]
        public string SceneId { get; set; }

        /// <summary>
        /// 验证令牌
        /// </summary>
        [JsonProperty("captchaVerifyParam")]
        public string CaptchaVerifyParam { get; set; }

        /// <summary>
        /// 账户（邮箱/手机号/OID）
        /// </summary>
        [JsonProperty("identify")]
        public string Username { get; set; } = string.Empty;

        /// <summary>
        /// 密码
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// OAuth配置（默认 handy）
        /// </summary>
        [JsonProperty("oauthConfiguration")]
        public string OauthConfiguration { get; set; } = "handy";
    }
}
