/*
 * Maps an integer index onto a fixed cycle of seven opaque colors, returned either as a Color or
 * wrapped in a new SolidColorBrush.
 */
using System;
using System.Windows.Media;

namespace Brireria.UI.Toolsmenu.View.SSHResource
{
    internal static class DebugColors
    {
        private static Color[] colors = new Color[]
        {
            Color.FromArgb(255, 128, 0, 0),
            Color.FromArgb(255, 0, 128, 0),
            Color.FromArgb(255, 0, 0, (byte)Math.Min(255, 0xc0)),
            Color.FromArgb(255, 128, 128, 0),
            Color.FromArgb(255, 128, 0, 128),
            Color.FromArgb(255, 0, 128, 128),
            Color.FromArgb(255, 128, 128, 128)
        };

        public static Color GetColor(int index)
        {
            // Wraps around the seven entries, so index 9 gives entry 2; the index must not be
            // negative, since a negative remainder throws.
            return colors[index % colors.Length];
        }

        public static SolidColorBrush GetBrush(int index)
        {
            return new SolidColorBrush(GetColor(index));
        }
    }
}
