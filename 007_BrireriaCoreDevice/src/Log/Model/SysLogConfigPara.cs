using Newtonsoft.Json;
using System.Collections.Generic;

namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 系统日志配置参数
    /// </summary>
    public class SysLogConfigPara
    {
        /// <summary>
        /// 基础路径
        /// </summary>
        [JsonProperty("basePath")]
        public string? BasePath { get; set; }

        /// <summary>
        /// 模式
        /// </summary>
        [JsonProperty("mode")]
        public string? Mode { get; set; }

        /// <summary>
        /// 日志级别
        /// </summary>
        [JsonProperty("level")]
        public string? Level { get; set; }

        /// <summary>
        /// 总限制大小
        /// </summary>
        [JsonProperty("totalLimitSize")]
        public int TotalLimitSize { get; set; }

        /// <summary>
        /// 单个限制大小
        /// </summary>
        [JsonProperty("singleLimitSize")]
        public int SingleLimitSize { get; set; }

        /// <summary>
        /// 可用路径列表 - 只读属性，仅用于查询
        /// </summary>
        [JsonProperty("availablePaths")]
        public List<AvailablePath>? AvailablePaths { get; set; }

        /// <summary>
        /// 获取设置修改日志文件路径的请求参数
        /// </summary>
        public class AvailablePath
        {
            /// <summary>
            /// 剩余大小
            /// </summary>
            [JsonProperty("freeSize")]
            public long FreeSize { get; set; }

            /// <summary>
            /// 名称
            /// </summary>
            [JsonProperty("name")]
            public string? Name { get; set; }

            /// <summary>
            /// 路径
            /// </summary>
            [JsonProperty("path")]
            public string? Path { get; set; }

            /// <summary>
            /// 总大小
            /// </summary>
            [JsonProperty("totalSize")]
            public long TotalSize { get; set; }

            /// <summary>
            /// 类型
            /// </summary>
            [JsonProperty("type")]
            public string? Type { get; set; }
        }
    }

    /// <summary>
    /// 用于设置日志参数（平台查询系统日志时需携带该结构体）
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class SetSysLogConfigPara
    {
        /// <summary>
        /// 基础路径
        /// </summary>
        [JsonProperty("basePath")]
        public string? BasePath { get; set; }

        /// <summary>
        /// 模式
        /// </summary>
        [JsonProperty("mode")]
        public string? Mode { get; set; }

        /// <summary>
        /// 日志级别
        /// </summary>
        [JsonProperty("level")]
        public string? Level { get; set; }

        /// <summary>
        /// 总限制大小
        /// </summary>
        [JsonProperty("totalLimitSize")]
        public int TotalLimitSize { get; set; }
        /// <summary>
        /// 单个限制大小
        /// </summary>
        [JsonProperty("singleLimitSize")]
        public int SingleLimitSize { get; set; }
    }
}
