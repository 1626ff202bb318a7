/*
 * Decodes three flag bytes into text display options, treating any non-zero byte as true.
 */
using System;
using Brireria.Base.Log;

namespace Brireria.Core.Device.Model.JTTraffic
{
    [Serializable]
    public class TextBoxInfo
    {
        public bool IsTextAntiAliasing { get; set; }
        public bool IsTextAdaptation { get; set; }
        public bool IsStreamingPlayback { get; set; }
        public static TextBoxInfo? ByteArrayToObject(byte[] bytes)
        {
            // Null or fewer than three bytes logs an error and returns null; bytes after the third
            // are not read.
            if (bytes == null || bytes.Length < 3)
            {
                NLogHelper.LogError("字节数组长度小于3，无法转换为TextBoxInfo对象");
                return null;
            }

            var textBoxInfo = new TextBoxInfo
            {
                IsTextAntiAliasing = bytes[0] != 0,
                IsTextAdaptation = bytes[1] != 0,
                IsStreamingPlayback = bytes[2] != 0,
            };

            return textBoxInfo;
        }
    }
}
