/*
 * Models an account's status (an integer lock type and a validity flag) with dictionary
 * conversions that mirror its JSON property names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// 状态信息
    /// </summary>
    public class StatusInfo
    {
        /// <summary>
        /// 锁定类型
        /// </summary>
        [JsonProperty("lockType")]
        public int LockType { get; set; }

        /// <summary>
        /// 是否有效
        /// </summary>
        [JsonProperty("valid")]
        public bool Valid { get; set; }

        /// <summary>
        /// 从字典对象创建StatusInfo对象
        /// </summary>
        /// <param name="json">JSON字典对象</param>
        /// <returns>StatusInfo对象</returns>
        public static StatusInfo FromJson(Dictionary<string, object> json)
        {
            // Absent keys give lockType 0 and valid false. Values go through Convert, so a boxed
            // long such as 3L becomes 3 and the string "false" becomes false, while a number
            // beyond int range throws OverflowException.
            return new StatusInfo
            {
                LockType = System.Convert.ToInt32(json.GetValueOrDefault("lockType", 0)),
                Valid = System.Convert.ToBoolean(json.GetValueOrDefault("valid", false))
            };
        }

        /// <summary>
        /// 转换为字典对象
        /// </summary>
        /// <returns>字典对象</returns>
        public Dictionary<string, object> ToJson()
        {
            // Uses the same keys FromJson reads, so the two methods round-trip.
            return new Dictionary<string, object>
            {
                { "lockType", LockType },
                { "valid", Valid }
            };
        }
    }
}
