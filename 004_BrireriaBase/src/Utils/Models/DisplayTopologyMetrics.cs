/*
 * Unpacks display width, height and bit depth from a pair of Win32 message parameters.
 */
using System;

namespace Brireria.Base.Utils.Models
{
    public readonly record struct DisplayTopologyMetrics(
        int Width,
        int Height,
        int BitsPerPixel)
    {
        public static DisplayTopologyMetrics FromWin32Params(nint wParam, nint lParam)
        {
            // Width is the low 16 bits of wParam and height the high 16 bits. For example, wParam
            // 0x04380780 gives 1920 by 1080.
            int capability = wParam.ToInt32();
            return new DisplayTopologyMetrics(
                capability & 0xFFFF,
                (capability >> 16) & 0xFFFF,
                lParam.ToInt32() & 0xFFFF);
        }
    }
}
