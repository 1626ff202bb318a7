/*
 * Fixed strings for online terminal software detection: a default operating system name, a version
 * prefix and a package type value.
 */
namespace Brireria.Core.Device.Control.Upgrade.Online
{
    public static class TerminalSoftwareDetectConstants
    {
        public const string DefaultOperatingSystem = "Android";
        public const string VersionPrefix = "V";
        public const string SystemUpgradePackageType = "3";
    }
}
