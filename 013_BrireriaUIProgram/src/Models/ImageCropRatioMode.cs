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
