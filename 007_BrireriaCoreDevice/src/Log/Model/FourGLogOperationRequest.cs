using Newtonsoft.Json;

namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 4G日志操作请求模型
    /// </summary>
    public class FourGLogOperationRequest
    {
        /// <summary>
        /// 操作类型：
        /// 1: 拷贝日志到目录 (queueOperationState)
        /// 2: 清除4G日志记录 (clear4GOperationState)
        /// 3: 上报云端日志实况 (reportOperationState)
        /// 4: 开始实况记录 (realtimeStart)
        /// 5: 停止实况记录 (realtimeStop)
        /// 6: 下载实况日志记录 (downloadRealtime)
        /// </summary>
        [JsonProperty("operationType")]
        public int OperationType { get; set; }

        /// <summary>
        /// 实况时长（秒），仅 OperationType=4 时需要
        /// </summary>
        [JsonProperty("recordTime")]
        public int? RecordTime { get; set; }
    }
}
