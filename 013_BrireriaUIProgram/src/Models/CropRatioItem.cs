/*
 * One entry of the image-crop ratio picker: the ratio mode, its display name and an optional icon.
 */
using System.Windows.Media;

namespace Brireria.UI.Program.Models
{
    /// <summary>
    /// 图片裁剪的比例选项：比例、显示名、图标。
    /// </summary>
    public class CropRatioItem
    {
        public ImageCropRatioMode Mode { get; set; }

        public string DisplayName { get; set; } = string.Empty;

        public ImageSource? IconSource { get; set; }
    }
}
