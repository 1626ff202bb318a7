/*
 * Assembles the desktopInfo sent with upgrade requests from CommonAppConfig, the shared
 * DesktopHostEnvironmentCache and the current cloud language tag, then logs the fields it filled.
 * The two public entry points differ only in the scene label that appears in that log line.
 */
using System;
using Config;
using Brireria.Base.Log;
using Brireria.Base.Utils;
using Brireria.Base.Utils.Helper;

namespace Config.Upgrade;

/// <summary>
/// 构建上报所需的`desktopInfo`；
/// 所有调用点（设备固件升级、上位机自升级）须共用本类，保证显式上报一致；
/// `cloudUsername` 来自当前账户；
/// 本类不填充通道 / 设备型号。
/// </summary>
public static class DesktopUpgradeInfoBuilder
{
    public static DesktopUpgradeInfo BuildForDeviceFirmwareDetect()
    {
        return Build("设备固件检测");
    }

    public static DesktopUpgradeInfo BuildForDesktopSelfUpdate()
    {
        return Build("上位机自升级");
    }

    /// <summary>
    /// 依据 `IsReleaseVersion` 判定上报 Beta=0（release）/ Beta=1（beta）。
    /// </summary>
    private static Int32 ResolveBeta()
    {
        return CommonAppConfig.IsReleaseVersion ? 0 : 1;
    }

    private static DesktopUpgradeInfo Build(String scene)
    {
        // OS type, version, version code and region come from the shared cache instance rather
        // than being queried here.
        DesktopHostEnvironmentCache host = DesktopHostEnvironmentCache.Instance;
        // Logged in but with a null CloudUserInfo yields null, and the next line turns that into
        // an empty string. Not logged in gives an empty string directly, so CloudUsername is never
        // null.
        String? userName = CommonAppConfig.IsCloudUserLogined
            ? CommonAppConfig.CloudUserInfo?.Username
            : String.Empty;

        String cloudUsernameValue = userName ?? String.Empty;
        DesktopUpgradeInfo d = new DesktopUpgradeInfo
        {
            Beta = ResolveBeta(),
            SoftwareVersion = CommonAppConfig.VersionName,
            SoftwareVersionCode = CommonAppConfig.VersionCode,

            OsType = host.OsType,
            OsVersion = host.OsVersion,
            OsVersionCode = host.OsVersionCode,

            SoftwareLanguage = LanguageHelper.GetCurrentCloudLanguageTag(),
            OsRegionCode = host.OsRegionCode,

            CloudUsername = cloudUsernameValue

            //ChannelId / DeviceModel 不在此填充
        };

        // The scene text appears only in this log entry and does not change any field of the
        // returned object.
        NLogHelper.LogInfo(LogModuleType.Upgrade,
            $"[{scene}] 构建 desktopInfo 版本={d.SoftwareVersion} " +
            $"softwareVersionCode={d.SoftwareVersionCode} osVersionCode={d.OsVersionCode} " +
            $"区域={d.OsRegionCode} beta={d.Beta} 已登录={CommonAppConfig.IsCloudUserLogined} cloudUsername={cloudUsernameValue}");
        return d;
    }
}
