using Newtonsoft.Json;

namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// 查询等待Aigc状态响应数据
    /// </summary>
    public class QueryWaitAigcStatusResponse:ErrorResponse
    {
        /// <summary>
        /// 是否有待处理的Aigc任务
        /// </summary>
        [JsonProperty("hasQueuedTask")]
        public bool HasQueuedTask { get; set; }
    }
}
