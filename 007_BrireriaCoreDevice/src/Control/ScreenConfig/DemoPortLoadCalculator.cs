/*
 * Estimates how heavily each output port is loaded by adding up the pixel areas of the scan boards
 * on that port and dividing by a fixed per-port pixel budget. CalculateFromScreenConfig takes the
 * scan boards of the first screen attribute and passes them to CalculateFromScanInfos. That method
 * drops unconfigured boards, groups the rest by port and builds one PortLoadInfo per port.
 * HasAnyPortOverload reuses that result.
 */
using System.Linq;
using Brireria.Core.Device.Control.ScreenConfig.Model;

namespace Brireria.Core.Device.Control.ScreenConfig
{
    public static class DemoPortLoadCalculator
    {
        public const int MaxPortLoadPixels = 650000;

        private const byte UnconfiguredPortIndex = 254;
        private const byte EmptyPortIndex = 255;

        public static List<PortLoadInfo> CalculateFromScreenConfig(ScreenConfigInfo? screenConfigInfo)
        {
            var scanInfos = screenConfigInfo?.ScreenAttributes?.FirstOrDefault()?.ScanInfos;
            // A null anywhere in the chain, or an empty scan list, gives an empty list rather than
            // null.
            if (scanInfos is { Count: > 0 })
            {
                return CalculateFromScanInfos(scanInfos);
            }

            return new List<PortLoadInfo>();
        }

        public static List<PortLoadInfo> CalculateFromScanInfos(IEnumerable<ScanBoardInfo> scanInfos)
        {
            return scanInfos.Where(IsConfiguredCard)
                .GroupBy(scan => scan.PortIndex)
                .Select(group =>
                {
                    // Casting to long before multiplying keeps a large width times height from
                    // overflowing int. For example, two 512x512 boards on one port give 524288
                    // pixels, which is a load rate of about 0.81.
                    var totalPixels = group.Sum(scan => (long)scan.Width * scan.Height);
                    return new PortLoadInfo
                    {
                        PortIndex = group.Key,
                        LoadRate = (float)(totalPixels / (double)MaxPortLoadPixels)
                    };
                })
                .ToList();
        }

        public static bool HasAnyPortOverload(IEnumerable<ScanBoardInfo> scanInfos)
        {
            // Only a rate strictly above 1 counts as overload, so a port at exactly 650000 pixels
            // passes.
            return CalculateFromScanInfos(scanInfos).Any(info => info.LoadRate > 1f);
        }

        private static bool IsConfiguredCard(ScanBoardInfo scan)
        {
            // Boards with a negative connect or port index, or with port index 254 or 255, count
            // toward no port.
            return scan.ConnectIndex >= 0 &&
                   scan.PortIndex >= 0 &&
                   scan.PortIndex != UnconfiguredPortIndex &&
                   scan.PortIndex != EmptyPortIndex;
        }
    }
}
