using Newtonsoft.Json;

namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 服务状态集合
    /// </summary>
    public class ServiceStatusObj
    {
        /// <summary>
        /// 服务状态集合列表
        /// </summary>
        [JsonProperty("serviceStatus")]
        public List<ServiceStatus>? ServiceStatuss { get; set; }

        /// <summary>
        /// 服务状态类
        /// </summary>
        public class ServiceStatus
        {
            //0-退出, 1-运行, 2-启动中
            /// <summary>
            /// 状态
            /// </summary>
            [JsonProperty("state")]
            public int State { get; set; }
            /// <summary>
            /// 类型
            /// </summary>
            [JsonProperty("type")]
            public string? Type { get; set; }
            /// <summary>
            /// 是否自动启动
            /// </summary>
            [JsonProperty("persisted")]
            public bool Persisted { get; set; }
        }
    }

    /// <summary>
    /// 获取服务状态数据
    /// </summary>
    public class GetServiceStatusData
    {
        /// <summary>
        /// 数据列表
        /// </summary>
        public List<string>? value;
    }
}
