/*
 * Translates between a device's auto-splice settings and the values held by a settings form.
 * ResolveSpliceWidthLimits and NormalizeSpliceMode turn missing or out-of-range device values into
 * usable defaults. IsDirty compares a form snapshot, AutoSpliceUiState, with the last device
 * reading, and BuildSetRequest turns the same snapshot into a request object. Two request shapes
 * exist: a legacy one driven by an on/off flag, and a newer one driven by a numeric splice mode,
 * where only mode 1 takes its geometry from the form.
 */
using brireria.Core.Device.Control.PlayControl.Model;

namespace Brireria.Bll.Device.Control;

public static class AutoSpliceConfigHelper
{
    public const int DefaultMinSpliceWidth = 1024;
    public const int DefaultMaxSpliceWidth = 4096;

    /// <summary>
    /// Each bound falls back to its default on its own when it is absent or not positive, so a
    /// device reporting only MaxWidth 2048 gives (1024, 2048). If the resolved minimum is above the
    /// maximum, for example 5000 against a defaulted 4096, both bounds revert to the default pair.
    /// </summary>
    public static (int min, int max) ResolveSpliceWidthLimits(AutoSpliceManageInfo? info)
    {
        var config = info?.Info?.SpliceHdmiConfig?.AutospliceHdmiConfig;
        var minW = config != null && config.MinWidth > 0 ? config.MinWidth : DefaultMinSpliceWidth;
        var maxW = config != null && config.MaxWidth > 0 ? config.MaxWidth : DefaultMaxSpliceWidth;
        if (minW > maxW)
        {
            Brireria.Base.Log.NLogHelper.LogInfo($"Invalid splice width limits min={minW}, max={maxW}, fallback to {DefaultMinSpliceWidth}-{DefaultMaxSpliceWidth}");
            return (DefaultMinSpliceWidth, DefaultMaxSpliceWidth);
        }
        return (minW, maxW);
    }

    /// <summary>
    /// A device counts as legacy when nothing was read from it or when it reports no SpliceMode at
    /// all.
    /// </summary>
    public static bool IsLegacyProtocol(AutoSpliceManageInfo? info) => info is null || info.SpliceMode is null;

    /// <summary>
    /// Null info fails the property pattern, so it never counts as a slave.
    /// </summary>
    public static bool IsSlaveDevice(AutoSpliceManageInfo? info)
        => info is { IsMasterDevice: false };

    /// <summary>
    /// Only 0, 1 and 2 pass through. Any other value is logged and becomes 0, which the log calls
    /// Close, and null becomes 0 without a log entry.
    /// </summary>
    public static int NormalizeSpliceMode(int? spliceMode)
    {
        if (spliceMode is 0 or 1 or 2)
            return spliceMode.Value;

        if (spliceMode.HasValue)
            Brireria.Base.Log.NLogHelper.LogInfo($"Invalid spliceMode={spliceMode}, fallback to Close");

        return 0;
    }

    /// <summary>
    /// A missing baseline always counts as changed. In the newer protocol the normalized mode is
    /// compared first, and geometry is compared only while mode 1 is selected, so edits made under
    /// other modes never make the form dirty.
    /// </summary>
    public static bool IsDirty(AutoSpliceManageInfo? baseline, AutoSpliceUiState ui)
    {
        if (baseline is null)
            return true;

        if (ui.IsLegacy)
        {
            if (baseline.Enable != ui.Enable)
                return true;
            if (!ui.Enable)
                return false;
            // A baseline length of 0 is never a difference. Otherwise, with mode 0, Amount 3 and
            // ScreenWidth 1920, the form's length is 5760 and is compared with the stored value.
            var totalLengthChanged = baseline.Info.TotalLength != 0
                && baseline.Info.TotalLength != ComputeTotalLength(ui);
            return baseline.Info.Direction != ui.Direction
                || baseline.Info.Mode != ui.Mode
                || totalLengthChanged;
        }

        var baselineMode = NormalizeSpliceMode(baseline.SpliceMode);
        if (ui.SelectedSpliceMode != baselineMode)
            return true;

        if (ui.SelectedSpliceMode != 1)
            return false;

        var totalLength = ComputeTotalLength(ui);
        return baseline.Info.Direction != ui.Direction
            || baseline.Info.Mode != ui.Mode
            || baseline.Info.TotalLength != totalLength;
    }

    /// <summary>
    /// Legacy requests carry Enable and the form geometry and leave SpliceMode unset. Newer
    /// requests derive Enable from a non-zero mode, and for modes other than 1 they reuse the
    /// baseline geometry, or an empty parameter object when there is no baseline.
    /// </summary>
    public static AutoSpliceManageInfo BuildSetRequest(AutoSpliceManageInfo? baseline, AutoSpliceUiState ui)
    {
        var request = new AutoSpliceManageInfo();
        if (ui.IsLegacy)
        {
            request.Enable = ui.Enable;
            request.Info = BuildInfoFromUi(ui);
            return request;
        }

        request.SpliceMode = ui.SelectedSpliceMode;
        request.Enable = ui.SelectedSpliceMode != 0;
        request.Info = ui.SelectedSpliceMode == 1
            ? BuildInfoFromUi(ui)
            : CloneInfo(baseline?.Info);
        return request;
    }

    /// <summary>
    /// Mode 0 multiplies per-screen width by screen count, for example 1920 × 2 = 3840; any other
    /// mode uses Width as entered.
    /// </summary>
    private static int ComputeTotalLength(AutoSpliceUiState ui)
        => ui.Mode == 0 ? ui.ScreenWidth * ui.Amount : ui.Width;

    private static AutoSpliceParam BuildInfoFromUi(AutoSpliceUiState ui)
        => new()
        {
            Direction = ui.Direction,
            Mode = ui.Mode,
            TotalLength = ComputeTotalLength(ui)
        };

    /// <summary>
    /// Copies the three scalar fields and assigns SpliceHdmiConfig as it stands.
    /// </summary>
    private static AutoSpliceParam CloneInfo(AutoSpliceParam? source)
    {
        if (source is null)
            return new AutoSpliceParam();
        return new AutoSpliceParam
        {
            Direction = source.Direction,
            Mode = source.Mode,
            TotalLength = source.TotalLength,
            SpliceHdmiConfig = source.SpliceHdmiConfig
        };
    }
}

/// <summary>
/// Immutable snapshot of the splice form that is read by IsDirty and BuildSetRequest. IsLegacy
/// decides whether Enable or SelectedSpliceMode drives them.
/// </summary>
public sealed class AutoSpliceUiState
{
    public bool IsLegacy { get; init; }

    public bool Enable { get; init; }

    public int SelectedSpliceMode { get; init; }

    public int Direction { get; init; }

    public int Mode { get; init; }

    public int Amount { get; init; }

    public int Width { get; init; }

    public int ScreenWidth { get; init; }

    public int MaxAmount { get; init; }

    /// <summary>
    /// The screen width bounds start at the helper's 1024–4096 defaults; none of the helper's
    /// methods read them or MaxAmount.
    /// </summary>
    public int MinScreenWidth { get; init; } = AutoSpliceConfigHelper.DefaultMinSpliceWidth;

    public int MaxScreenWidth { get; init; } = AutoSpliceConfigHelper.DefaultMaxSpliceWidth;
}
