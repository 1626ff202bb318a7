using Newtonsoft.Json;

namespace Brireria.Core.Program.Models.JsonModel.USBProgram
{
    /// <summary>
    /// USB节目信息类
    /// 用于存储USB节目的完整信息，包括节目名称、播放状态、导入状态、缩略图、标识符、版本、大小等属性
    /// </summary>
    public class ProgramInfo
    {
        /// <summary>
        /// 节目名称
        /// USB节目的显示名称
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// 节目URL
        /// 播放的USB节目文件地址
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// 是否播放
        /// 控制USB节目是否正在播放
        /// </summary>
        [JsonProperty("isPlay")]
        public bool IsPlay { get; set; }

        /// <summary>
        /// 是否导入
        /// 标记USB节目是否已导入
        /// </summary>
        [JsonProperty("isImport")]
        public bool IsImport { get; set; }

        /// <summary>
        /// 缩略图名称
        /// USB节目缩略图的文件名
        /// </summary>
        [JsonProperty("thumbnailName")]
        public string ThumbnailName { get; set; }

        /// <summary>
        /// 标识符
        /// USB节目的唯一标识符
        /// </summary>
        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        /// <summary>
        /// 版本
        /// USB节目的版本号
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// 大小
        /// USB节目文件的大小
        /// </summary>
        [JsonProperty("size")]
        public long Size { get; set; }

        /// <summary>
        /// 是否覆盖
        /// 指示此USB节目是否为覆盖式USB节目
        /// </summary>
        [JsonProperty("isOverride")]
        public bool IsOverride { get; set; }
    }
}
