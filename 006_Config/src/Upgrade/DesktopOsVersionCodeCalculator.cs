/*
 * Packs the Windows major, minor and build numbers into one long code and a dotted string; 10, 0,
 * 19041 gives 1000019041 and "10.0.19041".
 */
namespace Config.Upgrade
{
    /// <summary>将 Windows OSVersion 转换为 Native 提交使用的 osVersionCode。</summary>
    public static class DesktopOsVersionCodeCalculator
    {
        public static long Calculate(int major, int minor, int build)
        {
            return major * 100000000L + minor * 1000000L + build;
        }

        public static string FormatOsVersion(int major, int minor, int build)
        {
            return $"{major}.{minor}.{build}";
        }
    }
}
