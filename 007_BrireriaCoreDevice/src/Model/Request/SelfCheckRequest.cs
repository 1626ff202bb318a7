using Newtonsoft.Json;

namespace Brireria.Core.Device.Model.Request
{
    /// <summary>
    /// 开始自检：请求来源与报告语言
    /// </summary>
    public class CheckParams
    {
        /// <summary>
        /// This is the only constructor. Newtonsoft deserializes by matching the parameter names
        /// source and language.
        /// </summary>
        public CheckParams(int source, int language)
        {
            Source = source;
            Language = language;
        }

        [JsonProperty("source")]
        public int Source { get; set; }

        [JsonProperty("language")]
        public int Language { get; set; }
    }

    /// <summary>
    /// 停止自检：请求来源
    /// </summary>
    public class StopRequest
    {
        /// <summary>
        /// This is the only constructor; the parameter name source matches the JSON key.
        /// </summary>
        public StopRequest(int source)
        {
            Source = source;
        }

        [JsonProperty("source")]
        public int Source { get; set; }
    }
}
