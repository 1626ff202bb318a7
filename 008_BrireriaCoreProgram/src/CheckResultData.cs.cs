/*
 * Holds one check result for display: an image, tip text, regex text and the brush for the text.
 */
using System.Windows.Media;

namespace Brireria.Core.Program
{
    public class CheckResultData
    {
        public ImageSource IamgePath { get; set; }

        public string? TipsInfo { get; set; }

        public string? RegexInfo { get; set; }
        public SolidColorBrush TextColor { get; set; }
    }
}
