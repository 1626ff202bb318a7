/*
 * Bindable settings for the boot logo image: an enable switch, the folder path and file name kept
 * apart, and the image height and width. Every setter passes its backing field to the inherited
 * SetProperty with true as the last argument, so changes follow one path whichever property is
 * set.
 */
using Newtonsoft.Json;
using NodaTime;
using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Device.Control.PlayControl.Model
{      
    public class StartingUpLogoManageInfo:ViewModelBase
    {
        private bool _enable;
        /// <summary>
        /// 开机LOGO图片开关
        /// </summary>
        [JsonProperty("enable")]
        public bool Enable
        {
            get { return _enable; }
            set
            {
                    SetProperty(ref _enable, value, true);
            }
        }

        /// <summary>
        /// ImagePath excludes the file name, so the full file location is ImagePath joined with
        /// ImageName; PresetImage.ImagePath, by contrast, holds the complete path.
        /// </summary>
        private string? _imagePath;
        /// <summary>
        /// 图片保存路径（不带名称）
        /// </summary>
        [JsonProperty("imagePath")]
        public string? ImagePath
        {
            get { return _imagePath; }
            set
            {
                      SetProperty(ref _imagePath, value, true);
            }
        }
        private string? _imageName;
        /// <summary>
        /// 图片名称
        /// </summary>
        [JsonProperty("imageName")]
        public string? ImageName
        {
            get { return _imageName; }
            set
            {
                SetProperty(ref _imageName, value, true);
            }
        }

        /// <summary>
        /// The JSON keys here are resolutionHeight and resolutionWidth, not the imageHeight and
        /// imageWidth used by PresetImage.
        /// </summary>
        private long _resolutionHeight;
        /// <summary>
        /// 图片的高
        /// </summary>
        [JsonProperty("resolutionHeight")]
        public long ResolutionHeight
        {
            get { return _resolutionHeight; }
            set
            {
                SetProperty(ref _resolutionHeight, value, true);
            }
        }

        private long _resolutionWidth;

        /// <summary>
        /// 图片的宽
        /// </summary>
        [JsonProperty("resolutionWidth")]
        public long ResolutionWidth
        {
            get { return _resolutionWidth; }
            set
            {
              SetProperty(ref _resolutionWidth, value, true);
            }
        }

    }
}
