/*
 * Names the four corner positions for a watermark, ordered clockwise from top-left.
 */
namespace Brireria.Core.Program.Watermark {
    /// <summary>水印落点位置。</summary>
    public enum WatermarkPosition {
        TopLeft,
        TopRight,
        BottomRight,
        BottomLeft
    }
}
