/*
 * Generic request envelope: ReqData carries the typed payload, Source is fixed to the Nova
 * platform and computer terminal, and TaskArray holds TaskItem entries that serialize under
 * lowercase JSON keys.
 */
using Newtonsoft.Json;
using brireria.Core.Device.Control.NetWork;
using static brireria.Core.Device.Control.CommonModel.CommonEnum;
using System.Collections.Generic;

namespace brireria.Core.Device.Model.Protocol;

/// <summary>
/// 节目请求参数
/// </summary>
public class RequestParam<T>
{
    /// <summary>
    /// 请求参数
    /// </summary>
    public T ReqData { get; set; }

    /// <summary>
    /// 来源
    /// </summary>
    [JsonProperty("source")]
    public Source Source { get; } = new Source(PlatFormType.Nova_PlatForm, PlatForm.ComputerTerminal);

    public RequestParam(T data=default)
    {
        // ReqData may stay at default(T) when no data is given.
        ReqData = data;
        // TaskArray always starts as an empty list, so callers can Add tasks without a null check.
        TaskArray = new List<TaskItem>();
    }

    /// <summary>
    /// 数据
    /// </summary>
    [JsonProperty("taskArray")]
    public List<TaskItem> TaskArray { get; set; }

    /// <summary>
    /// 任务项
    /// </summary>
    public class TaskItem
    {
        public TaskItem()
        {
            // An empty object serializes as {} rather than null when no data is supplied.
            Data = new object();
        }

        public TaskItem(string type, byte action, object data)
        {
            Type = type;
            Action = action;
            Data = data;
        }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("action")]
        public byte Action { get; set; }

        /// <summary>
        /// State goes out on the wire under the JSON key status, not state.
        /// </summary>
        [JsonProperty("status")]
        public byte State { get; set; }

        /// <summary>
        /// 错误码
        /// </summary>
        [JsonProperty("errorCode")]
        public short ErrorCode { get; set; }

        [JsonProperty("data")]
        public object Data { get; set; }
    }

    public class Error
    {
        [JsonProperty("errorCode")]
        public short Type { get; set; }

        [JsonProperty("errorDiscription")]
        public string ErrorDiscription { get; set; }
    }
}
