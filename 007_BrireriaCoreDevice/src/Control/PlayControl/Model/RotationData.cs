/*
 * Carries the screen rotation angle under the JSON key rotationValue; the setter assigns any
 * integer, with no check that it is a valid angle.
 */
using Newtonsoft.Json;
using NodaTime;

namespace Brireria.Core.Device.Control.PlayControl.Model
{
    public class RotationData
    {
        private int _rotationValue;

        /// <summary>
        /// 画面旋转角度
        /// </summary>
        [JsonProperty("rotationValue")]
        public int RotationValue
        {
            get { return _rotationValue; }
            set
            {
           _rotationValue=value;
            }
        }
    }
}
