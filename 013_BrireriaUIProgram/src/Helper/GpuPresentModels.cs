using System;
using System.Windows.Media;

namespace Brireria.UI.Program.Helper;

/// <summary>
/// A single GPU presentation request for a window.
/// </summary>
/// <param name="WindowId">
/// Identifier of the originating window.
/// </param>
/// <param name="SharedHandle">
/// Native handle of the shared back buffer to present into.
/// </param>
/// <param name="LayoutWidth">
/// Device-independent pixel width of the visual at the moment of
/// dispatch.
/// </param>
/// <param name="LayoutHeight">
/// Device-independent pixel height of the visual at the moment of
/// dispatch.
/// </param>
/// <param name="Visual">
/// WPF visual to present.
/// </param>
/// <param name="Phase">
/// Diagnostic phase tag for the request.
/// </param>
public readonly record struct GpuPresentRequest(
    string WindowId,
    IntPtr SharedHandle,
    double LayoutWidth,
    double LayoutHeight,
    System.Windows.Media.Visual? Visual,
    string Phase);

/// <summary>
/// Result of processing a <see cref="GpuPresentRequest"/>.
/// </summary>
/// <param name="Outcome">Outcome classification. See
/// <see cref="GpuPresentOutcome"/>.</param>
/// <param name="BoundAdapterOrdinal">Ordinal of the adapter that was
/// bound.</param>
/// <param name="PixelWidth">
/// Device-pixel width of the presented frame.
/// </param>
/// <param name="PixelHeight">Device-pixel height — same semantics as
/// <paramref name="PixelWidth"/>.</param>
/// <param name="HResult">Win32/COM HRESULT; 0 (S_OK) when not given.</param>
public readonly record struct GpuPresentResult(
    GpuPresentOutcome Outcome,
    int BoundAdapterOrdinal,
    int PixelWidth,
    int PixelHeight,
    int HResult = 0);

/// <summary>
/// Outcome of a single adapter bind attempt.
/// </summary>
/// <param name="AdapterOrdinal">Zero-based adapter ordinal.</param>
/// <param name="AdapterName">Adapter name.</param>
/// <param name="DeviceCreated">
/// True when a device was created on this adapter.
/// </param>
/// <param name="BindSucceeded">
/// True when binding on this adapter succeeded.
/// </param>
/// <param name="HResult">
/// Win32/COM HRESULT of the attempt.
/// </param>
/// <param name="FailureReason">
/// Classification of the failure (<see cref="AdapterBindFailureReason"/>).
/// </param>
/// <param name="FailureDetail">
/// Free-form diagnostic text.
/// </param>
public readonly record struct AdapterBindAttemptResult(
    int AdapterOrdinal,
    string AdapterName,
    bool DeviceCreated,
    bool BindSucceeded,
    int HResult,
    AdapterBindFailureReason FailureReason,
    string FailureDetail);

/// <summary>
/// Result of binding across the available adapters.
/// </summary>
/// <param name="Success">True when an adapter was bound.</param>
/// <param name="SelectedAdapterOrdinal">Ordinal of the selected adapter.</param>
/// <param name="SelectedAdapterName">Name of the selected adapter.</param>
/// <param name="Attempt">The bind attempt that produced this result.</param>
public readonly record struct BindAcrossAdaptersResult(
    bool Success,
    int SelectedAdapterOrdinal,
    string SelectedAdapterName,
    AdapterBindAttemptResult Attempt);
