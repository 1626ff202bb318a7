/*
 * Models a user's login-protection settings (a backup flag, a numeric mode and an on/off status).
 * It maps them to and from a string-keyed dictionary that uses the same keys as the JSON
 * attributes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// 登录保护
    /// </summary>
    public class LoginProtect
    {
        /// <summary>
        /// 启用备份
        /// </summary>
        [JsonProperty("enableBackup")]
        public bool EnableBackup { get; set; }

        /// <summary>
        /// 登录保护模式
        /// </summary>
        [JsonProperty("mode")]
        public int Mode { get; set; }

        /// <summary>
        /// 开关（控制登录保护是否启用的开关字段）
        /// </summary>
        [JsonProperty("status")]
        public bool Status { get; set; }

        /// <summary>
        /// 从字典对象创建LoginProtect对象
        /// </summary>
        /// <param name="json">JSON字典对象</param>
        /// <returns>LoginProtect对象</returns>
        public static LoginProtect FromJson(Dictionary<string, object> json)
        {
            // Missing keys default to false and 0. Present values go through Convert, so the
            // strings "true" or "2" are parsed, a null value yields false or 0, and text that does
            // not parse throws FormatException.
            return new LoginProtect
            {
                EnableBackup = System.Convert.ToBoolean(json.GetValueOrDefault("enableBackup", false)),
                Mode = System.Convert.ToInt32(json.GetValueOrDefault("mode", 0)),
                Status = System.Convert.ToBoolean(json.GetValueOrDefault("status", false))
            };
        }

        /// <summary>
        /// 转换为字典对象
        /// </summary>
        /// <returns>字典对象</returns>
        public Dictionary<string, object> ToJson()
        {
            // Values are boxed under the keys FromJson reads, so a round trip keeps all three
            // settings.
            return new Dictionary<string, object>
            {
                { "enableBackup", EnableBackup },
                { "mode", Mode },
                { "status", Status }
            };
        }
    }
}
