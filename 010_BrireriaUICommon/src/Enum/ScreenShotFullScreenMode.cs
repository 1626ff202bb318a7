/*
 * Picks live monitoring or a frozen frame for the full-screen screenshot window.
 */
namespace Brireria.UI.Common.Enum
{
    /// <summary>
    /// 全屏截图窗口的模式：实时监看，或冻结一帧后可缩放、保存。
    /// </summary>
    public enum ScreenShotFullScreenMode
    {
        Monitoring,
        FrameCapture
    }
}
