/*
 * Describes auto-splice parameters as three nested JSON objects: AutoSpliceParam carries
 * direction, mode and total length plus a SpliceHdmiConfig, which only wraps an
 * AutospliceHdmiConfig holding cell count and width limits. Every property keeps a private backing
 * field and assigns through the inherited SetProperty. No constructor creates the nested objects,
 * so a consumer has to null-check the whole chain, from SpliceHdmiConfig down to MaxNum, MinWidth
 * and MaxWidth.
 */
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;

namespace brireria.Core.Device.Control.PlayControl.Model
{
    /// <summary>
    /// 自动拼接参数
    /// </summary>
    public class AutoSpliceParam : ViewModelBase
    {
        /// <summary>
        /// Direction and Mode are stored as raw ints, not an enum, so the 1/2 codes pass through
        /// JSON unchanged and an unlisted value such as 3 is kept as is.
        /// </summary>
        private int _direction;
        /// <summary>
        /// 拼接方向，1：水平   2：垂直
        /// </summary>
        [JsonProperty("direction")]
        public int Direction
        {
            get => _direction;
            set => SetProperty(ref _direction, value);
        }

        private int _mode;
        /// <summary>
        /// 拼接模式，1：1拖2   2：2拖2
        /// </summary>
        [JsonProperty("mode")]
        public int Mode
        {
            get => _mode;
            set => SetProperty(ref _mode, value);
        }

        private int _totalLength;
        /// <summary>
        /// 总长度
        /// </summary>
        [JsonProperty("totalLength")]
        public int TotalLength
        {
            get => _totalLength;
            set => SetProperty(ref _totalLength, value);
        }

        /// <summary>
        /// Starts null and is only filled by assignment or by a matching "spliceHdmiConfig" key, so
        /// readers must handle its absence.
        /// </summary>
        private SpliceHdmiConfig? _spliceHdmiConfig;
        /// <summary>
        /// 拼接HDMI配置
        /// </summary>
        [JsonProperty("spliceHdmiConfig")]
        public SpliceHdmiConfig? SpliceHdmiConfig
        {
            get => _spliceHdmiConfig;
            set => SetProperty(ref _spliceHdmiConfig, value);
        }
    }

    /// <summary>
    /// 拼接HDMI配置
    /// </summary>
    public class SpliceHdmiConfig : ViewModelBase
    {
        /// <summary>
        /// This class adds one level of nesting only; its single member is null until the
        /// "autospliceHdmiConfig" key or an assignment supplies it.
        /// </summary>
        private AutospliceHdmiConfig? _autospliceHdmiConfig;
        [JsonProperty("autospliceHdmiConfig")]
        public AutospliceHdmiConfig? AutospliceHdmiConfig
        {
            get => _autospliceHdmiConfig;
            set => SetProperty(ref _autospliceHdmiConfig, value);
        }
    }

    /// <summary>
    /// 自动拼接HDMI配置
    /// </summary>
    public class AutospliceHdmiConfig : ViewModelBase
    {
        /// <summary>
        /// The setters accept any int; nothing here enforces MinWidth not exceeding MaxWidth or a
        /// positive MaxNum.
        /// </summary>
        private int _maxNum;
        /// <summary>
        /// 单元格最大数量
        /// </summary>
        [JsonProperty("maxNum")]
        public int MaxNum 
        {
            get => _maxNum;
            set => SetProperty(ref _maxNum, value);
        }

        private int _minWidth;
        /// <summary>
        /// 单元格最小宽度
        /// </summary>
        [JsonProperty("minWidth")]
        public int MinWidth 
        {
            get => _minWidth; 
            
            set => SetProperty(ref _minWidth, value);
        }

        private int _maxWidth;
        /// <summary>
        /// 单元格最大宽度
        /// </summary>
        [JsonProperty("maxWidth")]
        public int MaxWidth
        {
            get => _maxWidth;
            set => SetProperty(ref _maxWidth, value);
        }
    }
}
