/*
 * Decides from three sizes whether a GPU present may go ahead: the current layout in pixels, the
 * last size synced to the native side and the pending size. It holds no state; the caller applies
 * ClearPending.
 */
namespace Brireria.UI.Program.Helper;

/// <summary>V2 尺寸抗抖动决策（单测纯函数）。</summary>
public readonly record struct GpuPreviewSizeGateDecision(bool AllowPresent, bool ClearPending);

public static class GpuPreviewSizeGate
{
    /// <summary>
    /// 布局像素与待同步尺寸一致，或无待同步且与上次同步尺寸一致时，才允许呈现（V2-3）。
    /// </summary>
    public static GpuPreviewSizeGateDecision Evaluate(
        int layoutPixelW,
        int layoutPixelH,
        int lastSyncedW,
        int lastSyncedH,
        int pendingW,
        int pendingH)
    {
        // Example: layout 1280x720 with pending 1280x720 allows the present and clears pending.
        // Layout 1280x720 with pending 1920x1080 defers it.
        if (pendingW > 0 && pendingH > 0 &&
            layoutPixelW == pendingW &&
            layoutPixelH == pendingH)
            return new GpuPreviewSizeGateDecision(true, true);

        if (pendingW == 0 && pendingH == 0 &&
            layoutPixelW == lastSyncedW &&
            layoutPixelH == lastSyncedH)
            return new GpuPreviewSizeGateDecision(true, false);

        return new GpuPreviewSizeGateDecision(false, false);
    }
}
