/*
 * Presents a shared GPU texture handle by opening it as a D3D9 texture on one adapter after
 * another, and hands the first device, texture and surface that work to the host.
 * PresentSharedTexture first validates the request and skips a repeat of the last bound handle at
 * the same pixel size. It then creates the Direct3D9Ex instance if needed, initializes the adapter
 * catalog, gets the ordinal order from GpuAdapterCatalogV2 and tries each ordinal in turn. On
 * success it stores the handle, pixel size and ordinal, which feed the duplicate check and the
 * next order. On failure or an exception it notifies the host and returns Failed.
 */
using System;
using System.Collections.Generic;
using Brireria.Base.Log;
using Brireria.UI.Program.qt;
using Vortice.Direct3D9;

namespace Brireria.UI.Program.Helper;

internal sealed class GpuSharedTexturePresenterV2
{
    /// <summary>
    /// The HRESULT E_FAIL, returned for rejected requests and failed binds.
    /// </summary>
    private const int E_FAIL = unchecked((int)0x80004005);

    private readonly IGpuTextureBindHost _host;
    private IDirect3D9Ex? _d3d9;
    /// <summary>
    /// Last bound handle and pixel size. Only RecordBindSuccess sets them and nothing here clears
    /// them, so the same handle at the same size keeps being skipped until one of them changes.
    /// </summary>
    private nint _lastBoundHandle;
    private int _lastBoundPixelWidth;
    private int _lastBoundPixelHeight;

    public GpuSharedTexturePresenterV2(IGpuTextureBindHost host)
    {
        _host = host;
    }

    public GpuPresentResult PresentSharedTexture(GpuPresentRequest request)
    {
        if (!ValidatePresentRequest(request, out var invalid))
            return invalid;

        if (TrySkipDuplicateBind(request, out var duplicate))
            return duplicate;

        // Validation and the duplicate check run before this try, so an exception in their size
        // lookup goes to the caller instead of producing a Failed result.
        try
        {
            NLogHelper.LogInfo(
                LogModuleType.Qt,
                $"[RenderDiag] gpu.v2.present.begin phase={request.Phase} handle=0x{request.SharedHandle.ToInt64():X}");

            EnsureAdapterCatalogReady();
            var (pixelWidth, pixelHeight) = ResolveBindPixelSize(request);
            var ordinals = BuildAdapterBindOrder(request.SharedHandle);

            if (TryBindOnAdapterOrder(request.SharedHandle, pixelWidth, pixelHeight, ordinals, request.Phase, out var boundOrdinal))
                return RecordBindSuccess(request, (pixelWidth, pixelHeight), boundOrdinal);

            return RecordBindFailure(request, (pixelWidth, pixelHeight));
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.Render, "[GpuSharedTexturePresenterV2] PresentSharedTexture异常", ex);
            _host.NotifyBindFailed();
            return new GpuPresentResult(GpuPresentOutcome.Failed, -1, 0, 0, ex.HResult);
        }
    }

    private static bool ValidatePresentRequest(GpuPresentRequest request, out GpuPresentResult invalid)
    {
        // A zero handle gives InvalidHandle. An empty window id or a non-positive layout gives
        // Failed. Both report ordinal -1 and size 0x0.
        if (request.SharedHandle == nint.Zero)
        {
            invalid = new GpuPresentResult(GpuPresentOutcome.InvalidHandle, -1, 0, 0, E_FAIL);
            return false;
        }

        if (string.IsNullOrWhiteSpace(request.WindowId) ||
            request.LayoutWidth <= 0 ||
            request.LayoutHeight <= 0)
        {
            invalid = new GpuPresentResult(GpuPresentOutcome.Failed, -1, 0, 0, E_FAIL);
            return false;
        }

        invalid = default;
        return true;
    }

    private bool TrySkipDuplicateBind(GpuPresentRequest request, out GpuPresentResult duplicate)
    {
        // The pixel size comes from the visual and the layout, the same way ResolveBindPixelSize
        // gets it, so the comparison matches what a bind would use. The ordinal reported is the
        // host's last successful one.
        var rs = RenderControlBase.GetRenderSize(request.Visual, request.LayoutWidth, request.LayoutHeight);
        if (_lastBoundHandle == request.SharedHandle &&
            _lastBoundPixelWidth == rs.PixelWidth &&
            _lastBoundPixelHeight == rs.PixelHeight &&
            _lastBoundHandle != nint.Zero)
        {
            NLogHelper.LogInfo(
                LogModuleType.Qt,
                $"[RenderDiag] gpu.v2.present.skip duplicate handle=0x{request.SharedHandle.ToInt64():X} pixel={rs.PixelWidth}x{rs.PixelHeight}");
            duplicate = new GpuPresentResult(
                GpuPresentOutcome.SkippedDuplicate,
                _host.LastSuccessfulAdapterOrdinal,
                rs.PixelWidth,
                rs.PixelHeight);
            return true;
        }

        duplicate = default;
        return false;
    }

    private void EnsureAdapterCatalogReady()
    {
        // Creation is retried on each present while the field is still null. The first presenter
        // to reach InitializeOnce fixes the catalog for all presenters.
        _d3d9 ??= D3D9.Direct3DCreate9Ex();
        if (_d3d9 != null)
            GpuAdapterCatalogV2.InitializeOnce(_d3d9);
    }

    private static (int PixelWidth, int PixelHeight) ResolveBindPixelSize(GpuPresentRequest request)
    {
        var rs = RenderControlBase.GetRenderSize(request.Visual, request.LayoutWidth, request.LayoutHeight);
        return (rs.PixelWidth, rs.PixelHeight);
    }

    private IReadOnlyList<int> BuildAdapterBindOrder(nint sharedHandle)
    {
        // The preferred ordinal comes from the host, so it carries over between presenters that
        // share a host.
        return GpuAdapterCatalogV2.BuildOrdinalOrder(sharedHandle, _host.LastSuccessfulAdapterOrdinal);
    }

    private bool TryBindOnAdapterOrder(
        nint sharedHandle,
        int width,
        int height,
        IReadOnlyList<int> ordinals,
        string phase,
        out int boundOrdinal)
    {
        boundOrdinal = -1;
        if (ordinals.Count == 0)
            return false;

        // Attempts are collected and logged together once, after the first success or after every
        // ordinal has failed.
        var attempts = new List<AdapterBindAttemptResult>();

        foreach (var ordinal in ordinals)
        {
            var attempt = TryBindOnSingleAdapter(sharedHandle, width, height, ordinal);
            attempts.Add(attempt.Attempt);

            if (!attempt.Success)
                continue;

            // Stops at the first success; ordinals later in the order are not tried.
            boundOrdinal = attempt.SelectedAdapterOrdinal;
            LogBindAttempts(phase, sharedHandle, width, height, attempts, true, boundOrdinal, attempt.SelectedAdapterName);
            return true;
        }

        LogBindAttempts(phase, sharedHandle, width, height, attempts, false, -1, string.Empty);
        return false;
    }

    private BindAcrossAdaptersResult TryBindOnSingleAdapter(nint sharedHandle, int width, int height, int ordinal)
    {
        // Used as the adapter name if the identifier lookup fails; that exception is swallowed.
        var adapterName = $"adapter-{ordinal}";
        IDirect3DDevice9Ex? device = null;
        IDirect3DTexture9? texture = null;
        IDirect3DSurface9? surface = null;
        var ownsDevice = false;
        // While this stays true, the finally block disposes whatever was created, including on the
        // null-device and null-texture returns. The device is disposed only when this method
        // created it.
        var releaseOnException = true;

        try
        {
            if (_d3d9 != null)
            {
                try
                {
                    adapterName = _d3d9.GetAdapterIdentifier(ordinal).Description;
                }
                catch
                {
                }
            }

            device = CreateDeviceOnAdapter(ordinal, out ownsDevice);
            if (device == null)
            {
                return FailedResult(ordinal, adapterName, deviceCreated: false,
                    AdapterBindFailureReason.DeviceCreateReturnedNull, "device null");
            }

            // CreateTexture takes the handle by ref, so a copy is passed. A non-zero shared handle
            // makes D3D9Ex open the existing shared resource instead of allocating a new one.
            var handle = sharedHandle;
            texture = device.CreateTexture(
                width,
                height,
                1,
                Usage.RenderTarget,
                Format.A8R8G8B8,
                Pool.Default,
                ref handle);

            // Level 0 is the only level, because the texture is created with one mip level.
            surface = texture?.GetSurfaceLevel(0);
            if (texture == null || surface == null)
            {
                return FailedResult(ordinal, adapterName, deviceCreated: true,
                    AdapterBindFailureReason.TextureOrSurfaceNull, "texture null");
            }

            // The host takes ownership here. Clearing the flag and the locals keeps the finally
            // block from disposing objects that have been handed over.
            _host.CommitSharedTextureBind(device, texture, surface, ordinal, adapterName);
            releaseOnException = false;
            ownsDevice = false;
            device = null;
            texture = null;
            surface = null;
            return new BindAcrossAdaptersResult(
                true,
                ordinal,
                adapterName,
                new AdapterBindAttemptResult(ordinal, adapterName, true, true, 0,
                    AdapterBindFailureReason.None, string.Empty));
        }
        catch (Exception ex)
        {
            // device != null records whether device creation succeeded before the exception.
            return FailedResult(
                ordinal,
                adapterName,
                device != null,
                AdapterBindFailureReason.Exception,
                ex.Message,
                ex.HResult);
        }
        finally
        {
            if (releaseOnException)
            {
                surface?.Dispose();
                texture?.Dispose();
                if (ownsDevice)
                    device?.Dispose();
            }
        }
    }

    /// <summary>
    /// The outer result carries ordinal -1 and an empty name, while the attempt record keeps the
    /// tried ordinal and name for logging. hr defaults to E_FAIL.
    /// </summary>
    private static BindAcrossAdaptersResult FailedResult(
        int ordinal,
        string adapterName,
        bool deviceCreated,
        AdapterBindFailureReason reason,
        string detail,
        int hr = unchecked((int)0x80004005))
    {
        return new BindAcrossAdaptersResult(
            false,
            -1,
            string.Empty,
            new AdapterBindAttemptResult(
                ordinal,
                adapterName,
                deviceCreated,
                false,
                hr,
                reason,
                detail));
    }

    private IDirect3DDevice9Ex? CreateDeviceOnAdapter(int ordinal, out bool ownsDevice)
    {
        // ownsDevice is false on every null return and stays true only when CreateDeviceEx returns
        // without throwing.
        ownsDevice = false;

        if (_d3d9 == null)
            return null;

        // No device is created without a window from the host.
        var deviceWindow = _host.ResolveDeviceWindowHandle();
        if (deviceWindow == nint.Zero)
            return null;

        // A windowed 1x1 back buffer with an unknown format, which takes the display format in
        // windowed mode. The device is only used to open the shared texture, so the back buffer is
        // kept minimal.
        var pp = new PresentParameters
        {
            Windowed = true,
            SwapEffect = SwapEffect.Discard,
            DeviceWindowHandle = deviceWindow,
            PresentationInterval = PresentInterval.Default,
            BackBufferFormat = Format.Unknown,
            BackBufferWidth = 1,
            BackBufferHeight = 1,
            BackBufferCount = 1
        };

        // Multithreaded allows calls from more than one thread. FpuPreserve stops D3D9 from
        // changing the FPU precision mode.
        const CreateFlags flags =
            CreateFlags.HardwareVertexProcessing |
            CreateFlags.FpuPreserve |
            CreateFlags.Multithreaded;

        try
        {
            // Set before the call so ownership is claimed on success; the catch resets it if
            // creation throws.
            ownsDevice = true;
            return _d3d9.CreateDeviceEx(ordinal, DeviceType.Hardware, deviceWindow, flags, pp);
        }
        catch
        {
            ownsDevice = false;
            return null;
        }
    }

    private static void LogBindAttempts(
        string phase,
        nint handle,
        int width,
        int height,
        IReadOnlyList<AdapterBindAttemptResult> attempts,
        bool success,
        int selectedOrdinal,
        string selectedName)
    {
        // One line per attempt, in the order tried, followed by one summary line.
        foreach (var attempt in attempts)
        {
            NLogHelper.LogInfo(
                LogModuleType.Qt,
                $"[RenderDiag] gpu.v2.bind.attempt phase={phase} handle=0x{handle.ToInt64():X} bindPixelSize={width}x{height} " +
                $"adapter={attempt.AdapterOrdinal} \"{attempt.AdapterName}\" deviceCreated={attempt.DeviceCreated} " +
                $"bindSuccess={attempt.BindSucceeded} hr=0x{attempt.HResult:X8} failureReason={attempt.FailureReason}");
        }

        NLogHelper.LogInfo(
            LogModuleType.Qt,
            $"[RenderDiag] gpu.v2.bind.summary phase={phase} success={success} selectedAdapter={selectedOrdinal} \"{selectedName}\" attempts={attempts.Count}");
    }

    private GpuPresentResult RecordBindSuccess(
        GpuPresentRequest request,
        (int PixelWidth, int PixelHeight) pixel,
        int boundOrdinal)
    {
        // Stored for the duplicate check on the next present and for the adapter order of the next
        // bind.
        _lastBoundHandle = request.SharedHandle;
        _lastBoundPixelWidth = pixel.PixelWidth;
        _lastBoundPixelHeight = pixel.PixelHeight;
        _host.LastSuccessfulAdapterOrdinal = boundOrdinal;

        NLogHelper.LogInfo(
            LogModuleType.Qt,
            $"[RenderDiag] gpu.v2.present.ok phase={request.Phase} handle=0x{request.SharedHandle.ToInt64():X} " +
            $"pixel={pixel.PixelWidth}x{pixel.PixelHeight} adapter={boundOrdinal}");

        return new GpuPresentResult(
            GpuPresentOutcome.Success,
            boundOrdinal,
            pixel.PixelWidth,
            pixel.PixelHeight);
    }

    private GpuPresentResult RecordBindFailure(GpuPresentRequest request, (int PixelWidth, int PixelHeight) pixel)
    {
        NLogHelper.LogError(
            LogModuleType.Qt,
            $"[RenderDiag] gpu.v2.present.fail phase={request.Phase} handle=0x{request.SharedHandle.ToInt64():X} " +
            $"pixel={pixel.PixelWidth}x{pixel.PixelHeight}",
            new InvalidOperationException("V2 共享纹理绑定失败"));

        // The host is told about the failure, and Failed is returned with the attempted pixel size
        // and E_FAIL.
        _host.NotifyBindFailed();
        return new GpuPresentResult(GpuPresentOutcome.Failed, -1, pixel.PixelWidth, pixel.PixelHeight, E_FAIL);
    }
}
