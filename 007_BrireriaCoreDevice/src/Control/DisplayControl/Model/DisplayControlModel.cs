/*
 * Defines the payloads for display control as classes nested inside DisplayControlModel and
 * serialized by Newtonsoft.Json under the camelCase names in the JsonProperty attributes.
 * ControlMode is both read from and written to the device. SolidColorTest, GradientTest and
 * GridTest are posted to start the matching test pattern. The initializer values are what gets
 * sent when a caller leaves a property untouched, so changing one changes what the device
 * receives.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using static Brireria.Core.Device.Control.DisplayControl.Model.DisplayControlModel;

namespace Brireria.Core.Device.Control.DisplayControl.Model
{
    public class DisplayControlModel
    {
        /// <summary>
        /// With DataContract, Newtonsoft serializes only opted-in members; every property here
        /// carries JsonProperty, which counts as opting in, so all of them are sent.
        /// </summary>
        [DataContract]
        public class ControlMode
        {
            // 0:正常图片显示 1:纯色图片显示 2:图片灰度 3:关闭屏幕 4:测试模式 
            [JsonProperty("state")]
            public int State { get; set; }
        }

        [DataContract]
        public class SolidColorTest
        {
            [JsonProperty("color")]
            public int Color { get; set; }

            [JsonProperty("grayscale")]
            public int Grayscale { get; set; } = 255;

            [JsonProperty("auto")]
            public bool Auto { get; set; } = false;

            /// <summary>
            /// With no initializer this sends 0 unless set, unlike GridTest.AutoSpeed, which
            /// defaults to 80.
            /// </summary>
            [JsonProperty("autoSpeed")]
            public int AutoSpeed { get; set; }
        }

        [DataContract]
        public class GradientTest
        {
            [JsonProperty("color")]
            public int Color { get; set; }

            /// <summary>
            /// Defaults to 256 levels at speed 100 when the caller sets only the colour.
            /// </summary>
            [JsonProperty("level")]
            public int Level { get; set; } = 256;

            [JsonProperty("speed")]
            public int Speed { get; set; } = 100;

            [JsonProperty("type")]
            public int Type { get; set; } = 0;

            [JsonProperty("moveEnable")]
            public bool MoveEnable { get; set; } = false;

            [JsonProperty("moveDirection")]
            public int MoveDirection { get; set; } = 0;

            /// <summary>
            /// With no initializer this sends 0, the same value the neighbouring fields set
            /// explicitly.
            /// </summary>
            [JsonProperty("gradientOrientation")]
            public int GradientOrientation { get; set; }  //渐变方向

            [JsonProperty("gradientDirection")]
            public int GradientDirection { get; set; } = 0; //移动方向


        }

        [DataContract]
        public class GridTest
        {
            /// <summary>
            /// 0xFF000000 (4278190080) is larger than int.MaxValue, so unchecked keeps the bits and
            /// stores -16777216; the JSON carries that signed number.
            /// </summary>
            [JsonProperty("bgColor")]
            public int BgColor { get; set; } = unchecked((int)0xFF000000);/*    背景色，ARGB。比如0x000000*/

            [JsonProperty("lineWidth")]
            public int LineWidth { get; set; } = 1;/* 网格线宽度，*/

            [JsonProperty("lineInterval")]
            public int LineInterval { get; set; } = 10;/*网格线间隔，10代表10个像素*/

            /// <summary>
            /// The same unchecked reinterpretation turns 0xFFFFFFFF into -1.
            /// </summary>
            [JsonProperty("fgColor")]
            public int FgColor { get; set; } = unchecked((int)0xFFFFFFFF);/*前景色，ARGB。比如0xffffff*/

            /// <summary>
            /// The property name is lower-case, but the JSON key comes from the attribute, so
            /// renaming the property would not change the payload.
            /// </summary>
            [JsonProperty("isMultiple")]
            public bool isMultiple { get; set; } = true;// 是否是复杂模式，boolean

            [JsonProperty("multiple")]
            public int Multiple { get; set; }/*复杂模式程度，1-10,1：无颜色叠加，直接变颜色。10：10个点一个颜色变化*/

            /// <summary>
            /// Array.Empty makes the default serialize as an empty array instead of null.
            /// </summary>
            [JsonProperty("mixtureModColors")]
            public int[] MixtureModColors { get; set; } = Array.Empty<int>();/*数组传参时，复杂模式颜色渐变时，每次变化的上限。*/

            /// <summary>
            /// The JSON key is spelled isRuning, and the device side must use that same key.
            /// </summary>
            [JsonProperty("isRuning")]
            public bool IsRuning { get; set; } = true;/*true为启用自动化范围0-255的颜色值按顺序变化。*/

            [JsonProperty("grayscale")]
            public int Grayscale { get; set; } = 255;/*灰度值设置，0-255*/

            [JsonProperty("autoSpeed")]
            public int AutoSpeed { get; set; } = 80;/*自动变化速度，正向调节。20-200*/
        }
    }
}
