/*
 * Holds an access token with its lifetime, type and scope list, and converts it to and from a
 * string-keyed dictionary. FromJson treats the scope entry separately because it is a list rather
 * than a scalar. The other three fields use the same default-then-convert pattern as the other
 * login models.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// 令牌信息
    /// </summary>
    public class Token
    {
        /// <summary>
        /// 过期时间
        /// </summary>
        [JsonProperty("expiresIn")]
        public int ExpiresIn { get; set; }

        /// <summary>
        /// 权限范围列表
        /// </summary>
        [JsonProperty("scope")]
        public List<string> Scope { get; set; } = new List<string>();

        /// <summary>
        /// 令牌值
        /// </summary>
        [JsonProperty("token")]
        public string TokenValue { get; set; } = string.Empty;

        /// <summary>
        /// 令牌类型
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;

        /// <summary>
        /// 从字典对象创建Token对象
        /// </summary>
        /// <param name="json">JSON字典对象</param>
        /// <returns>Token对象</returns>
        public static Token FromJson(Dictionary<string, object> json)
        {
            var scope = new List<string>();
            if (json.TryGetValue("scope", out var scopeObj))
            {
                // A List<object> or string[] qualifies. A bare string does not, since
                // IEnumerable<char> is not assignable to IEnumerable<object>, so a scalar scope
                // leaves the list empty.
                if (scopeObj is IEnumerable<object> scopeList)
                {
                    // Null entries become empty strings, so ["read", null] yields ["read", ""] and
                    // the entry count is kept.
                    scope = scopeList.Select(s => s?.ToString() ?? string.Empty).ToList();
                }
            }
            
            // TokenValue and Type fall back to empty strings only when the key is missing.
            // ExpiresIn falls back to 0.
            return new Token
            {
                ExpiresIn = System.Convert.ToInt32(json.GetValueOrDefault("expiresIn", 0)),
                Scope = scope,
                TokenValue = json.GetValueOrDefault("token", "").ToString() ?? string.Empty,
                Type = json.GetValueOrDefault("type", "").ToString() ?? string.Empty
            };
        }

        /// <summary>
        /// 转换为字典对象
        /// </summary>
        /// <returns>字典对象</returns>
        public Dictionary<string, object> ToJson()
        {
            // Scope is stored as the same list instance, so changes made through the returned
            // dictionary's list also change this token.
            return new Dictionary<string, object>
            {
                { "expiresIn", ExpiresIn },
                { "scope", Scope },
                { "token", TokenValue },
                { "type", Type }
            };
        }
    }
}
