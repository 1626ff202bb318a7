/*
 * Holds standalone playback settings whose properties write through the inherited SetProperty,
 * plus a plain Volume type that can be built empty or from a ratio.
 */
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;

namespace brireria.Core.Device.Control.PlayControl.Model
{
    public class StandAlonePlayManageInfo : ViewModelBase
    {
        private bool _enable;
        [JsonProperty("enable")]
        public bool Enable
        {
            get => _enable;
            set => SetProperty(ref _enable, value);
        }

        private long _duration;
        [JsonProperty("duration")]
        public long Duration
        {
            get => _duration;
            set => SetProperty(ref _duration, value);
        }

        /// <summary>
        /// No initializer, so FileMode is null until set or deserialized even though the type is
        /// non-nullable.
        /// </summary>
        private string _fileMode;
        [JsonProperty("fileMode")]
        public string FileMode 
        {
            get => _fileMode;
            set => SetProperty(ref _fileMode, value);
        }

        private int _inAnimation;
        [JsonProperty("inAnimation")]
        public int InAnimation
        {
            get => _inAnimation;
            set => SetProperty(ref _inAnimation, value);
        }
    }

    /// <summary>
    /// 音量
    /// </summary>
    public class Volume
    {
        /// <summary>
        /// 音量比例
        /// </summary>
        [JsonProperty("ratio")]
        public double Ratio { get; set; }

        /// <summary>
        /// The float argument widens to double, so 0.1f is stored as about 0.10000000149, not
        /// exactly 0.1.
        /// </summary>
        public Volume(float radio)
        {
            Ratio = radio;
        }

        /// <summary>
        /// A public parameterless constructor lets Json.NET create Volume and fill Ratio from the
        /// "ratio" key.
        /// </summary>
        public Volume()
        {

        }
    }
}
