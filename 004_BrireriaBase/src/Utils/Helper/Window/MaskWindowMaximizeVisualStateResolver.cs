/*
 * Maps a window's maximized flag to the button name, image resource key and tooltip to show on its
 * maximize button.
 */
using System.Runtime.CompilerServices;

namespace Brireria.Base.Utils.Helper.Window;

public readonly record struct MaskWindowMaximizeVisualState(
    string ButtonName,
    string ResourceKey,
    string ToolTip);

public static class MaskWindowMaximizeVisualStateResolver
{
    public const string MaximizeButtonName = "MaximizeButton";
    public const string MaximizeResourceKey = "MainMaxDrawingImage";
    public const string RestoreResourceKey = "MainRestoreDrawingImage";
    public const string MaximizeToolTip = "Maximize";
    public const string RestoreToolTip = "Restore";

    public static MaskWindowMaximizeVisualState Resolve(bool isMaximized)
    {
        // A normal window offers Maximize; a maximized one keeps the same button but shows the
        // Restore image and tooltip.
        if (!isMaximized)
            return new MaskWindowMaximizeVisualState(MaximizeButtonName, MaximizeResourceKey, MaximizeToolTip);

        return new MaskWindowMaximizeVisualState(MaximizeButtonName, RestoreResourceKey, RestoreToolTip);
    }
}
