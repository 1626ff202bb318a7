/*
 * Holds a table widget's position, size and table contents for JSON, read and written under the
 * lower-case names given by JsonProperty. JtTableInfo starts as a new instance, so it is not null
 * after construction.
 */
using Brireria.Base.Uitls.Models;
using Newtonsoft.Json;
using System;

namespace Brireria.Core.Program.Models.JsonModel.Table
{
    [Serializable]
    public class JtTable : ViewModelBase
    {
        /// <summary>
        /// X位置
        /// </summary>
        [JsonProperty("x")]
        public int X { get; set; }

        /// <summary>
        /// Y位置
        /// </summary>
        [JsonProperty("y")]
        public int Y { get; set; }

        /// <summary>
        /// 宽
        /// </summary>
        [JsonProperty("width")]
        public int Width { get; set; }

        /// <summary>
        /// 高
        /// </summary>
        [JsonProperty("height")]
        public int Height { get; set; }

        /// <summary>
        /// 表格数据
        /// </summary>
        [JsonProperty("formInfo")]
        public JtTableInfo JtTableInfo { get; set; } = new();
    }
}
