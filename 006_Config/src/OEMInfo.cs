using Newtonsoft.Json;

namespace Config
{
    /// <summary>
    /// /config/OEM.json 这里的信息 OEM版本才需要
    /// 根据参数 --oem true
    /// </summary>
    public class OEMInfo
    {
        /// <summary>
        /// 是不是当前是 OEM版本
        /// </summary>
        [JsonProperty("IsOEM")]
        public bool IsOEM { get; set; }


        /// <summary>
        /// 是否关闭CTM版本应用商店
        /// </summary>
        [JsonProperty("IsCloseAPPStore")]
        public bool IsCloseAPPStore { get; set; }

        /// <summary>
        /// 数据存储文件夹
        /// </summary>
        [JsonProperty("DataFolderName")]
        public string DataFolderName { get; set; }

    }
}
