using Newtonsoft.Json;

namespace brireria.Core.Device.Control.PlayControl.Model
{
    /// <summary>
    /// 渲染模式
    /// </summary>
    public class RenderMode
    {
        /// <summary>
        /// 是否支持AFBC压缩
        /// </summary>
        [JsonProperty("isSupportAFBC")]
        public bool IsSupportAFBC { get; set; }

        /// <summary>
        /// 当前渲染类型
        /// </summary>
        [JsonProperty("renderType")]
        public RenderType RenderType { get; set; }
    }

    /// <summary>
    /// 渲染模式数据
    /// </summary>
    public class RenderModeData
    {
        /// <summary>
        /// 渲染类型
        /// </summary>
        [JsonProperty("switchRenderType")]
        public RenderType RenderType { get; set; }
    }

    /// <summary>
    /// 是否设置AFBC
    /// </summary>
    public class SetAfbcData
    {
        /// <summary>
        /// 是否开启AFBC压缩
        /// </summary>
        [JsonProperty("isOpenAFBC")]
        public bool IsOpenAFBC { get; set; }
    }

    /// <summary>
    /// 操作AFBC结果
    /// </summary>
    public class OperateAfbcResult
    {
        /// <summary>
        /// 是否已开启AFBC压缩
        /// </summary>
        [JsonProperty("value")]
        public bool Value { get; set; }
    }
}
