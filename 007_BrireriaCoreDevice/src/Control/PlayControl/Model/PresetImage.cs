/*
 * Plain settings for a preset image: an enable switch, its full path and name, and its width and
 * height, each under a camelCase JSON key. The setters only assign, with no change notification
 * and no range or null checks, unlike StartingUpLogoManageInfo, whose setters go through
 * SetProperty.
 */
using NodaTime;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.PlayControl.Model
{
    public class PresetImage
    {
        private bool _imageEnable;

        /// <summary>
        /// 是否启用预设图片
        /// </summary>
        [JsonProperty("imageEnable")]
        public bool ImageEnable
        {
            get { return _imageEnable; }
            set
            {
                _imageEnable = value;
            }
        }


        private string? _imagePath;

        /// <summary>
        /// 图片的最完整路径

        /// </summary>
        [JsonProperty("imagePath")]
        public string? ImagePath
        {
            get { return _imagePath; }
            set
            {
               _imagePath = value;
            }
        }


        private string? _imageName;

        /// <summary>
        /// 图片的名称

        /// </summary>
        [JsonProperty("imageName")]
        public string? ImageName
        {
            get { return _imageName; }
            set
            {
                _imageName = value;
            }
        }

        /// <summary>
        /// Width and height are long values; nothing here ties them to the file at ImagePath, so
        /// they hold whatever was last assigned or deserialized.
        /// </summary>
        private long _imageWidth;

        /// <summary>
        /// 图片的宽度

        /// </summary>
        [JsonProperty("imageWidth")]
        public long ImageWidth
        {
            get { return _imageWidth; }
            set
            {
               _imageWidth = value;
            }
        }



        private long _imageHeight;
        /// <summary>
        /// 图片的高度

        /// </summary>
        [JsonProperty("imageHeight")]
        public long ImageHeight
        {
            get { return _imageHeight; }
            set
            {
              _imageHeight = value;
            }
        }

    }
}
