using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models.Properties
{
    /// <summary>
    /// 发送媒体类型埋点属性
    /// </summary>
    public class PublishMediaTypeProperties : BaseTrackingProperties
    {
        /// <summary>
        /// 节目名称
        /// </summary>
        [JsonProperty("program_name")]
        public string ProgramName { get; set; } = string.Empty;

        /// <summary>
        /// 值
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;

        /// <summary>
        /// 页面名
        /// </summary>
        [JsonProperty("page_name")]
        public string PageName { get; set; } = string.Empty;

        /// <summary>
        /// 挂件
        /// </summary>
        [JsonProperty("widget_var")]
        public string WidgetVar { get; set; } = string.Empty;

        /// <summary>
        /// 音视图
        /// </summary>
        [JsonProperty("media_var")]
        public string MediaVar { get; set; } = string.Empty;

        /// <summary>
        /// 文字
        /// </summary>
        [JsonProperty("text_var")]
        public string TextVar { get; set; } = string.Empty;

        /// <summary>
        /// 插件
        /// </summary>
        [JsonProperty("plug_var")]
        public string PlugVar { get; set; } = string.Empty;

        /// <summary>
        /// 表格
        /// </summary>
        [JsonProperty("table_var")]
        public string TableVar { get; set; } = string.Empty;

        /// <summary>
        /// 文档
        /// </summary>
        [JsonProperty("doc_var")]
        public string DocVar { get; set; } = string.Empty;
    }
}
