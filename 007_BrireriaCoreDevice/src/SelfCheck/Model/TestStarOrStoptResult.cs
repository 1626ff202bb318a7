using Newtonsoft.Json;

namespace Brireria.Core.Device.SelfCheck.Model
{
    /// <summary>
    /// 自检开始和停止结果
    /// </summary>
    public class TestStarOrStoptResult
    {
        /// <summary>
        /// 返回码
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        [JsonProperty("des")]
        public string Des { get; set; }


        /// <summary>
        /// 返回警告信息
        /// </summary>
        [JsonProperty("msg")]
        public string Msg { get; set; }

    }


}
