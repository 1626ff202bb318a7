/*
 * Looks up a preset resolution label for an exact width, height and frame rate, returning the
 * first entry's ResolutionStr that matches all three and is non-empty, or null otherwise.
 */
using System.Collections.Generic;

namespace Brireria.UI.MonitorControl.Models
{
    public static class InsideSourcePresetResolutionMatch
    {
        public static string? FindMatchingPresetResolutionStr(
            IReadOnlyList<SorResolutions>? list,
            int width,
            int height,
            int frameRateHz)
        {
            if (list == null || list.Count == 0)
            {
                return null;
            }
            // Example: for an entry 1920x1080 with rates 30 and 60, a query at 60 Hz returns its
            // label and a query at 50 Hz skips it. A null or empty list returns null at once.
            for (int i = 0; i < list.Count; i++)
            {
                var r = list[i];
                if (r.Width != width || r.Height != height)
                {
                    continue;
                }
                if (r.RefreshRates == null || !r.RefreshRates.Contains(frameRateHz))
                {
                    continue;
                }
                if (string.IsNullOrEmpty(r.ResolutionStr))
                {
                    continue;
                }
                return r.ResolutionStr;
            }
            return null;
        }
    }
}
