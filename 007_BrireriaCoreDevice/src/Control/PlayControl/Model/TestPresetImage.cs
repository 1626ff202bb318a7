/*
 * Carries one boolean under the JSON key "value", saying whether the test preset image is enabled;
 * the setter just assigns it.
 */
using Newtonsoft.Json;
using NodaTime;

namespace Brireria.Core.Device.Control.PlayControl.Model
{
    public class TestPresetImage
    {

        private bool _value;

        /// <summary>
        /// 测试预设图片是否启用
        /// </summary>
        [JsonProperty("value")]
        public bool Value
        {
            get { return _value; }
            set
            {
               _value=value;
            }
        }
    }
}
