namespace Brireria.Core.Program.Models.JsonModel;

/// <summary>
/// Rules shared by the metadata of scrolling widgets.
/// </summary>
public static class AbsWidgetMetadata
{
    /// <summary>
    /// Scroll speed for the preview in pixels per second. A speed given in pixels is kept; a
    /// speed level maps to 40 * (level + 1) pixels, so the default level 3 gives 160 px (the
    /// value RealTimeMediaInfo.SpeedPx starts with). Levels below 1 give 0.
    /// </summary>
    public static int GetPreviewSpeedByPix(bool speedByPixelEnable, int speed)
    {
        if (speedByPixelEnable)
        {
            return speed;
        }
        return speed < 1 ? 0 : 40 * (speed + 1);
    }
}
