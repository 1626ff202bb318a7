using Newtonsoft.Json;

namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 日志查询响应模型
    /// </summary>
    public class AlertRecordQueryResponse
    {
        /// <summary>
        /// 当前页码
        /// </summary>
        [JsonProperty("currentPage")]
        public int CurrentPage { get; set; }

        /// <summary>
        /// 总页数
        /// </summary>
        [JsonProperty("totalPages")]
        public int TotalPages { get; set; }

        /// <summary>
        /// 总记录数
        /// </summary>
        [JsonProperty("totalCount")]
        public long TotalCount { get; set; }

        /// <summary>
        /// 每页数量
        /// </summary>
        [JsonProperty("pageSize")]
        public int PageSize { get; set; }

        /// <summary>
        /// 日志列表
        /// </summary>
        [JsonProperty("records")]
        public List<AlertRecordItem> Records { get; set; } = new();
    }
}
