// Stand-in for the native GPU preview renderer's control: it takes the frames the preview engine
// hands over (a shared texture handle and its size) and keeps the latest one; it draws nothing itself.
using System.Windows;

namespace Brireria.UI.Program.Helper;

/// <summary>
/// GPU渲染控件 - 接收预览引擎共享纹理的控件（此处为替身，不调用本机渲染）
/// </summary>
public class GpuRenderControlV2 : RenderControlBase
{
    /// <summary>Handle of the last frame handed over; zero when none.</summary>
    public nint SharedHandle { get; private set; }

    /// <summary>Layout size the last frame was presented for.</summary>
    public Size PresentedSize { get; private set; }

    public void PresentFromQt(nint sharedHandle, double width, double height, string context)
    {
        SharedHandle = sharedHandle;
        PresentedSize = new Size(width, height);
        InvalidateVisual();
    }

    protected override void ReleaseResources()
    {
        SharedHandle = nint.Zero;
        PresentedSize = Size.Empty;
    }
}
