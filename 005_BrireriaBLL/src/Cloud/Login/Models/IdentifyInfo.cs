/*
 * Carries a user's identity fields (country code, email, mobile phone, name) and converts them
 * both ways between typed properties and a string-keyed dictionary. The dictionary uses the same
 * camelCase keys as the JSON attributes, so FromJson reads back what ToJson writes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// 身份信息
    /// </summary>
    public class IdentifyInfo
    {
        /// <summary>
        /// 国家代码
        /// </summary>
        [JsonProperty("countryCode")]
        public string CountryCode { get; set; } = string.Empty;

        /// <summary>
        /// 邮箱
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; } = string.Empty;

        /// <summary>
        /// 手机号
        /// </summary>
        [JsonProperty("mobilePhone")]
        public string MobilePhone { get; set; } = string.Empty;

        /// <summary>
        /// 姓名
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 从字典对象创建IdentifyInfo对象
        /// </summary>
        /// <param name="json">JSON字典对象</param>
        /// <returns>IdentifyInfo对象</returns>
        public static IdentifyInfo FromJson(Dictionary<string, object> json)
        {
            // A missing key falls back to an empty string, but a key present with a null value
            // makes ToString throw, and a null json argument throws as well. Non-string values
            // become their ToString text, so a country code stored as the number 86 becomes "86".
            return new IdentifyInfo
            {
                CountryCode = json.GetValueOrDefault("countryCode", "").ToString() ?? string.Empty,
                Email = json.GetValueOrDefault("email", "").ToString() ?? string.Empty,
                MobilePhone = json.GetValueOrDefault("mobilePhone", "").ToString() ?? string.Empty,
                Name = json.GetValueOrDefault("name", "").ToString() ?? string.Empty
            };
        }

        /// <summary>
        /// 转换为字典对象
        /// </summary>
        /// <returns>字典对象</returns>
        public Dictionary<string, object> ToJson()
        {
            // Keys match the JsonProperty names and FromJson's lookups, so passing this dictionary
            // to FromJson restores the same four strings.
            return new Dictionary<string, object>
            {
                { "countryCode", CountryCode },
                { "email", Email },
                { "mobilePhone", MobilePhone },
                { "name", Name }
            };
        }
    }
}
