using System;

namespace Base.TimingCalculations
{
    /// <summary>
    /// 视频时序计算（VESA CVT）：由分辨率与帧率求像素时钟（MHz），以及在像素时钟上限与
    /// 像素面积上限（bandWidth，宽×高，0 表示不限）之内可用的最大宽、高与刷新率。
    /// algorithmType 含 "RB"（不区分大小写）时按 CVT 减少消隐计算，否则按 CVT 标准消隐。
    /// </summary>
    public static class TimingCalculationsHelper
    {
        /// <summary>
        /// The resulting pixel clock is rounded down to a multiple of 0.25 MHz.
        /// </summary>
        private const double ClockStep = 0.25;
        private const int CellGran = 8;
        private const int MinVPorch = 3;
        private const int MinVBPorch = 6;
        private const double MinVSyncBp = 550.0;
        private const double RbMinVBlank = 460.0;
        private const int RbHBlank = 160;
        private const int MaxSize = 16384;
        private const int MaxRate = 240;

        /// <summary>
        /// 像素时钟（MHz），参数无效时为 0
        /// </summary>
        public static double GetPixClock(int width, int height, int rate, string algorithmType)
        {
            if (width <= 0 || height <= 0 || rate <= 0)
            {
                return 0;
            }
            // Width is rounded down to whole 8-pixel cells, so 1366 becomes 1360.
            int hPixels = width / CellGran * CellGran;
            int vSync = GetVSyncLines(width, height);
            if (IsReducedBlanking(algorithmType))
            {
                // Line period in µs. Example at 1920x1080, 60 Hz: (16666.7 − 460) / 1080 ≈ 15.006
                // µs.
                double hPeriod = (1000000.0 / rate - RbMinVBlank) / height;
                if (hPeriod <= 0)
                {
                    return 0;
                }
                // In the same example, 460 / 15.006 ≈ 30.65, so 30 + 1 = 31 blanking lines.
                int vbiLines = (int)Math.Floor(RbMinVBlank / hPeriod) + 1;
                // The minimum blanking is 3 + vSync + 6 lines. At 1080p that is 14, so the total
                // is max(31, 14) + 1080 = 1111 lines.
                int totalLines = Math.Max(vbiLines, MinVPorch + vSync + MinVBPorch) + height;
                int totalPixels = hPixels + RbHBlank;
                // Example: 60 × 1111 × 2080 / 10^6 = 138.65, which rounds down to 138.5 MHz.
                return ClockStep * Math.Floor(rate * (double)totalLines * totalPixels / 1000000.0 / ClockStep);
            }
            else
            {
                double hPeriodEst = (1000000.0 / rate - MinVSyncBp) / (height + MinVPorch);
                if (hPeriodEst <= 0)
                {
                    return 0;
                }
                // Blanking duty cycle in percent, never below 20.
                double dutyCycle = Math.Max(20.0, 30.0 - 300.0 * hPeriodEst / 1000.0);
                // Horizontal blanking is rounded down to a multiple of 16 pixels.
                int hBlank = (int)Math.Floor(hPixels * dutyCycle / (100.0 - dutyCycle) / (2 * CellGran)) * 2 * CellGran;
                int totalPixels = hPixels + hBlank;
                // Pixels divided by µs gives MHz directly.
                return ClockStep * Math.Floor(totalPixels / hPeriodEst / ClockStep);
            }
        }

        /// <summary>
        /// 给定高度与帧率时不超限的最大宽度（8 的倍数），没有可用值时为 0
        /// </summary>
        public static int GetMaxHPixs(int height, int rate, int maxPixelClock, int bandWidth, string algorithmType)
        {
            // The search is capped at 16384, and also at bandWidth / height when a band limit is
            // set. It runs in 8-pixel steps.
            int upper = bandWidth > 0 && height > 0 ? Math.Min(MaxSize, bandWidth / height) : MaxSize;
            return FindMax(upper / CellGran, w => GetPixClock(w * CellGran, height, rate, algorithmType) <= maxPixelClock) * CellGran;
        }

        /// <summary>
        /// 给定宽度与帧率时不超限的最大高度，没有可用值时为 0
        /// </summary>
        public static int GetMaxVPixs(int width, int rate, int maxPixelClock, int bandWidth, string algorithmType)
        {
            int upper = bandWidth > 0 && width > 0 ? Math.Min(MaxSize, bandWidth / width) : MaxSize;
            return FindMax(upper, h => GetPixClock(width, h, rate, algorithmType) <= maxPixelClock);
        }

        /// <summary>
        /// 给定宽高时不超过像素时钟上限的最大整数刷新率，没有可用值时为 0
        /// </summary>
        public static int GetMaxVFreq(int width, int height, int maxPixelClock, int bandWidth, string algorithmType)
        {
            if (bandWidth > 0 && (long)width * height > bandWidth)
            {
                return 0;
            }
            // Only integer rates from 1 to 240 are tried.
            return FindMax(MaxRate, r => GetPixClock(width, height, r, algorithmType) <= maxPixelClock);
        }

        private static bool IsReducedBlanking(string algorithmType) =>
            algorithmType != null && algorithmType.IndexOf("RB", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// 按宽高比取场同步行数（CVT 表）
        /// </summary>
        private static int GetVSyncLines(int width, int height)
        {
            // The ratios use integer division, so they must match exactly. For example, 1080 × 16
            // / 9 = 1920 gives 5 lines. Any other shape gets 10.
            if (height * 4 / 3 == width) return 4;
            if (height * 16 / 9 == width) return 5;
            if (height * 16 / 10 == width) return 6;
            if (height * 5 / 4 == width || height * 15 / 9 == width) return 7;
            return 10;
        }

        /// <summary>
        /// 1..upper 中满足条件的最大值（条件随取值单调变差），没有则为 0
        /// </summary>
        private static int FindMax(int upper, Func<int, bool> fits)
        {
            // Binary search that is only correct if fits is true up to some value and false above
            // it. An upper of 0 or less returns 0.
            int lo = 0, hi = upper;
            while (lo < hi)
            {
                // Rounding mid up ensures lo = mid always moves forward, so the loop ends.
                int mid = lo + (hi - lo + 1) / 2;
                if (fits(mid)) lo = mid; else hi = mid - 1;
            }
            return lo;
        }
    }
}
