namespace Config.Upgrade
{
    public static class DesktopUpgradeConstants
    {
        /// <summary>
        /// Lower-case OS type value.
        /// </summary>
        public const string WindowsOsType = "windows";
    }
}
