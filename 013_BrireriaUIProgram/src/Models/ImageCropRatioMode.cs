namespace Brireria.UI.Program.Models
{
    /// <summary>
    /// Values are explicit, so reordering members keeps their numbers.
    /// </summary>
    public enum ImageCropRatioMode
    {
        Original = 0,
        Free = 1,
        Ratio1_1 = 2,
        Ratio3_4 = 3,
        Ratio4_3 = 4,
        Ratio9_16 = 5,
        Ratio16_9 = 6
    }
}

namespace Brireria.UI.Program.Models
{
    public static class ImageCropRatioModeExtensions
    {
        /// <summary>
        /// Width / height of a fixed-ratio mode (3:4 gives 0.75); Original and Free have no fixed
        /// ratio and give null.
        /// </summary>
        public static double? GetAspectRatio(this ImageCropRatioMode mode)
        {
            return mode switch
            {
                ImageCropRatioMode.Ratio1_1 => 1.0,
                ImageCropRatioMode.Ratio3_4 => 3.0 / 4.0,
                ImageCropRatioMode.Ratio4_3 => 4.0 / 3.0,
                ImageCropRatioMode.Ratio9_16 => 9.0 / 16.0,
                ImageCropRatioMode.Ratio16_9 => 16.0 / 9.0,
                _ => null
            };
        }
    }
}
