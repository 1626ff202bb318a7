namespace Brireria.UI.Common.Component.Buttons
{
    /// <summary>
    /// 图片切换按钮（标题栏的最小化、最大化、关闭等）：通常只设 ToggleImagePath，两种状态显示同一张图。
    /// 主题按类型单独给它样式。
    /// </summary>
    public class ImageToggleButton : TwoImageToggleButton
    {
    }
}
