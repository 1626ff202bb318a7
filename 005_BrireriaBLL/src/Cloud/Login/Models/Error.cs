/*
 * Holds an error payload read from JSON with Newtonsoft.Json: a numeric code, a message, and a
 * keyed map of detail entries. Each detail carries its own string code, message, target and
 * argument list. The computed ErrorDetails property gives callers one detail without knowing the
 * map's keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// 错误信息
    /// </summary>
    public class Error
    {
        /// <summary>
        /// 错误码
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }
        
        /// <summary>
        /// 错误详情
        /// </summary>
        [JsonProperty("details")]
        public Dictionary<string, ErrorDetails> Details { get; set; }
        
        /// <summary>
        /// 错误消息
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
        
        /// <summary>
        /// 获取首个错误详情
        /// </summary>
        public ErrorDetails ErrorDetails
        {
            get
            {
                // Returns null both when the map was absent from the JSON and when it arrived
                // empty, so callers need only one null check.
                if (Details == null || Details.Count == 0)
                    return null;
                var values = Details.Values;
                // With several entries, which detail comes back depends on the dictionary's
                // enumeration order; nothing sorts the keys.
                return values == null ? null : values.FirstOrDefault();
            }
        }
    }

    /// <summary>
    /// 错误详情
    /// </summary>
    public class ErrorDetails
    {
        /// <summary>
        /// 参数
        /// </summary>
        [JsonProperty("args")]
        public List<object> Args { get; set; } = new List<object>();
        
        /// <summary>
        /// 错误码
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }
        
        /// <summary>
        /// 错误消息
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
        
        /// <summary>
        /// 目标
        /// </summary>
        [JsonProperty("target")]
        public string Target { get; set; }
    }
}
