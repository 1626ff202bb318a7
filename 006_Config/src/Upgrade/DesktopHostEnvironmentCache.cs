/*
 * Captures the Windows version, region and UI language once and exposes them as an immutable
 * snapshot through Instance. Initialize builds the snapshot under a lock; on any exception it logs
 * the error and installs empty defaults with IsInitialized false. Reading Instance before
 * Initialize also yields those defaults. Each Initialize call replaces the whole object, so code
 * holding an earlier reference keeps the old values.
 */
using System;
using System.Globalization;
using Brireria.Base.Log;

namespace Config.Upgrade
{
    /// <summary>桌面端宿主环境启动缓存。</summary>
    public sealed class DesktopHostEnvironmentCache
    {
        private static readonly object Sync = new();
        private static DesktopHostEnvironmentCache? _instance;

        /// <summary>启动初始化成功后的宿主环境快照。</summary>
        public static DesktopHostEnvironmentCache Instance
        {
            get
            {
                lock (Sync)
                {
                    // When Initialize has not yet run, this stores defaults lazily, and a later
                    // Initialize replaces them.
                    return _instance ??= CreateSafeDefaults();
                }
            }
        }

        public string OsType { get; private init; } = "windows";

        public string OsVersion { get; private init; } = string.Empty;

        public long OsVersionCode { get; private init; }

        public string OsRegionCode { get; private init; } = string.Empty;

        public string OsLanguage { get; private init; } = string.Empty;

        public bool IsInitialized { get; private init; }

        /// <summary>
        /// Private, so instances come only from Initialize or CreateSafeDefaults, which set the
        /// init-only properties.
        /// </summary>
        private DesktopHostEnvironmentCache()
        {
        }

        public static void Initialize()
        {
            lock (Sync)
            {
                try
                {
                    var osVersion = Environment.OSVersion.Version;
                    var regionCode = RegionInfo.CurrentRegion.TwoLetterISORegionName ?? string.Empty;
                    var language = CultureInfo.CurrentUICulture.Name;
                    // For a version of 10.0.19041 this yields 1000019041, and FormatOsVersion
                    // gives "10.0.19041".
                    var osVersionCode = DesktopOsVersionCodeCalculator.Calculate(
                        osVersion.Major,
                        osVersion.Minor,
                        osVersion.Build);

                    _instance = new DesktopHostEnvironmentCache
                    {
                        OsType = "windows",
                        OsVersion = DesktopOsVersionCodeCalculator.FormatOsVersion(
                            osVersion.Major,
                            osVersion.Minor,
                            osVersion.Build),
                        OsVersionCode = osVersionCode,
                        OsRegionCode = regionCode,
                        OsLanguage = language,
                        IsInitialized = true
                    };

                    NLogHelper.LogInfo(
                        LogModuleType.ConfigModule,
                        $"宿主环境缓存初始化完成 osVersion={_instance.OsVersion} " +
                        $"osVersionCode={osVersionCode} 区域={regionCode} 语言={language}");
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.ConfigModule, "宿主环境缓存初始化失败", ex);
                    // The fallback keeps OsType as "windows" and sets IsInitialized to false, so
                    // callers can tell the fields are not real values.
                    _instance = CreateSafeDefaults();
                    NLogHelper.LogInfo(
                        LogModuleType.ConfigModule,
                        "宿主环境缓存已回退为安全默认值");
                }
            }
        }

        private static DesktopHostEnvironmentCache CreateSafeDefaults()
        {
            // 环境信息缺失不影响升级主链路；仅以空字段继续。
            return new DesktopHostEnvironmentCache
            {
                OsType = "windows",
                OsVersion = string.Empty,
                OsVersionCode = 0,
                OsRegionCode = string.Empty,
                OsLanguage = string.Empty,
                IsInitialized = false
            };
        }
    }
}
