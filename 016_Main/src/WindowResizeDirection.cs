/*
 * Defines the eight resize edges and corners, valued 1 to 8, with no member equal to 0.
 */
namespace Main
{
    /// <summary>
    /// 窗口调整大小方向
    /// </summary>
    public enum WindowResizeDirection
    {
        Left = 1,
        Right = 2,
        Top = 3,
        TopLeft = 4,
        TopRight = 5,
        Bottom = 6,
        BottomLeft = 7,
        BottomRight = 8,
    }
}
