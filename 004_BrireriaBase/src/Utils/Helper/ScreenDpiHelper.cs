/*
 * Reads the horizontal DPI of the desktop through a Graphics object for the null window handle.
 * Values below 96 are reported as 96, and 96 is also returned when the query fails.
 */
using System.Drawing;
using Brireria.Base.Log;

namespace Brireria.Base.Utils.Helper;

public static class ScreenDpiHelper
{
    public static double GetDpi()
    {
        try
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                var dpi = graphics.DpiX > 96 ? graphics.DpiX : 96;
                NLogHelper.LogInfo($"当前dpi为{dpi}");
                return dpi;
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("dpi获取失败", ex);
            return 96f;
        }
    }
}
