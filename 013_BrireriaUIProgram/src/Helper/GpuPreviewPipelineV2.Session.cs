/*
 * Keeps the native preview window's render size in step with the WPF layout and holds back GPU
 * presents until the layout matches a size the native side was asked to use. The SyncRenderSize
 * methods convert the logical layout to pixels, record it as pending and call setWindowRenderSize;
 * on success the size also becomes the last synced size. OnWindowCreated asks GpuPreviewSizeGate
 * whether the control's current pixel size matches the pending or synced size, and only then calls
 * PresentFromQt. All size fields are read and written under _sizeSyncGate.
 */
using System;
using System.Windows.Media;
using Brireria.Base.Log;
using Brireria.UI.Program.qt;

namespace Brireria.UI.Program.Helper;

public sealed class GpuPreviewSessionV2
{
    private readonly object _sizeSyncGate = new();
    private int _lastSyncedPixelWidth;
    private int _lastSyncedPixelHeight;
    /// <summary>
    /// The pending size stays set after a successful sync. It is cleared only when the gate lets a
    /// matching present through, or by ResetSizeGateForTabReturn.
    /// </summary>
    private int _pendingSyncPixelWidth;
    private int _pendingSyncPixelHeight;
    /// <summary>
    /// Counts sync requests; it is only written into log lines.
    /// </summary>
    private int _layoutEpoch;
    private double _lastSyncLayoutLogicalWidth;
    private double _lastSyncLayoutLogicalHeight;

    /// <summary>TabItem 取消链路后恢复预览时，强制重新 C API 尺寸轮询。</summary>
    public void ResetSizeGateForTabReturn()
    {
        lock (_sizeSyncGate)
        {
            // With everything zeroed, the next sync of any non-zero pixel size differs from the
            // synced size and calls the native side again. ResolveLayoutForGate also falls back to
            // the control's actual size.
            _lastSyncedPixelWidth = 0;
            _lastSyncedPixelHeight = 0;
            _pendingSyncPixelWidth = 0;
            _pendingSyncPixelHeight = 0;
            _lastSyncLayoutLogicalWidth = 0;
            _lastSyncLayoutLogicalHeight = 0;
        }
    }

    public void SyncRenderSizeAfterCreateWindow(
        string windowId,
        Visual? visual,
        double layoutWidth,
        double layoutHeight,
        int renderMode)
    {
        SyncRenderSizeCore(windowId, visual, layoutWidth, layoutHeight, renderMode, "afterCreateWindow");
    }

    public void SyncRenderSizeIfLayoutChanged(
        string windowId,
        Visual? visual,
        double layoutWidth,
        double layoutHeight,
        int renderMode)
    {
        SyncRenderSizeCore(windowId, visual, layoutWidth, layoutHeight, renderMode, "layoutChanged");
    }

    public void SyncRenderSizeForCpuMode(
        string windowId,
        Visual? visual,
        double layoutWidth,
        double layoutHeight)
    {
        // CPU mode always passes render mode 1.
        SyncRenderSizeCore(windowId, visual, layoutWidth, layoutHeight, 1, "cpuFallback");
    }

    /// <summary>创建绑定 / Detach 后的 SetRawTexture 前必须 Sync（V2-3）。</summary>
    public void OnWindowCreated(GpuRenderControlV2 control, nint sharedHandle, string windowId)
    {
        if (control == null)
            return;

        // Fills in the control's window id only when the control has none.
        if (!string.IsNullOrEmpty(windowId) && string.IsNullOrEmpty(control.WindowId))
            control.WindowId = windowId;

        if (sharedHandle == nint.Zero)
            return;

        // Example: after a sync, pending is 1280x720. A present at 1280x720 is allowed and clears
        // pending. A later present at the same size is allowed because pending is 0 and it matches
        // the last synced size.
        var (w, h) = ResolveLayoutForGate(control);
        var rs = RenderControlBase.GetRenderSize(control, w, h);
        bool allowPresent;

        lock (_sizeSyncGate)
        {
            var decision = GpuPreviewSizeGate.Evaluate(
                rs.PixelWidth,
                rs.PixelHeight,
                _lastSyncedPixelWidth,
                _lastSyncedPixelHeight,
                _pendingSyncPixelWidth,
                _pendingSyncPixelHeight);

            if (decision.ClearPending)
            {
                _pendingSyncPixelWidth = 0;
                _pendingSyncPixelHeight = 0;
            }

            allowPresent = decision.AllowPresent;
            if (!allowPresent)
            {
                NLogHelper.LogInfo(
                    LogModuleType.Qt,
                    $"[RenderDiag] gpu.v2.present.defer layout={rs.PixelWidth}x{rs.PixelHeight} " +
                    $"lastSynced={_lastSyncedPixelWidth}x{_lastSyncedPixelHeight} " +
                    $"pending={_pendingSyncPixelWidth}x{_pendingSyncPixelHeight} epoch={_layoutEpoch}");
            }
        }

        // A deferred present is simply dropped; nothing here schedules a retry.
        if (!allowPresent)
            return;

        control.PresentFromQt(sharedHandle, w, h, "windowCreated");
    }

    private (double Width, double Height) ResolveLayoutForGate(GpuRenderControlV2 control)
    {
        // Prefers the logical size from the last sync request, then the control's actual size,
        // then a fixed 800x600.
        if (_lastSyncLayoutLogicalWidth > 0 && _lastSyncLayoutLogicalHeight > 0)
            return (_lastSyncLayoutLogicalWidth, _lastSyncLayoutLogicalHeight);

        if (control.ActualWidth > 0 && control.ActualHeight > 0)
            return (control.ActualWidth, control.ActualHeight);

        return (800, 600);
    }

    private void SyncRenderSizeCore(
        string windowId,
        Visual? visual,
        double layoutWidth,
        double layoutHeight,
        int renderMode,
        string context)
    {
        // Calls with an empty window id or a non-positive layout record nothing and make no native
        // call.
        if (string.IsNullOrWhiteSpace(windowId) || layoutWidth <= 0 || layoutHeight <= 0)
            return;

        var rs = RenderControlBase.GetRenderSize(visual, layoutWidth, layoutHeight);

        lock (_sizeSyncGate)
        {
            // The logical size is stored before the no-change check, so the gate uses the latest
            // layout even when no native call follows.
            _lastSyncLayoutLogicalWidth = layoutWidth;
            _lastSyncLayoutLogicalHeight = layoutHeight;

            // Returns early only when the size is already synced and nothing is pending. While a
            // size is pending, every call resends, even at the same size.
            if (rs.PixelWidth == _lastSyncedPixelWidth &&
                rs.PixelHeight == _lastSyncedPixelHeight &&
                _pendingSyncPixelWidth == 0 &&
                _pendingSyncPixelHeight == 0)
            {
                return;
            }

            _pendingSyncPixelWidth = rs.PixelWidth;
            _pendingSyncPixelHeight = rs.PixelHeight;
            _layoutEpoch++;

            NLogHelper.LogInfo(
                LogModuleType.Qt,
                $"[RenderDiag] gpu.v2.sync.pending pixel={rs.PixelWidth}x{rs.PixelHeight} epoch={_layoutEpoch} context={context}");

            // The native call runs while holding the lock. A non-zero result leaves the pending
            // size set and the synced size unchanged, so the gate still allows a present that
            // matches the pending size.
            var result = RtPreviewDll.setWindowRenderSize(
                windowId,
                rs.LogicalWidth,
                rs.LogicalHeight,
                rs.PixelWidth,
                rs.PixelHeight,
                renderMode);

            if (result != 0)
            {
                NLogHelper.LogError(
                    LogModuleType.Render,
                    $"[RenderDiag] gpu.v2.sync.size fail context={context} result={result}", null);
                return;
            }

            _lastSyncedPixelWidth = rs.PixelWidth;
            _lastSyncedPixelHeight = rs.PixelHeight;

            NLogHelper.LogInfo(
                LogModuleType.Qt,
                $"[RenderDiag] gpu.v2.sync.size ok context={context} logical={rs.LogicalWidth:F0}x{rs.LogicalHeight:F0} " +
                $"pixel={rs.PixelWidth}x{rs.PixelHeight} mode={renderMode}");
        }
    }
}
