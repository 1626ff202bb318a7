/*
 * Reads whether Windows apps use a light or dark theme and passes theme-change notifications to
 * one stored callback on the UI dispatcher. It subscribes to nothing itself: after StartListening
 * sets the callback, the host must pass each message's lParam to NotifyThemeChangeMessageReceived.
 */
using Microsoft.Win32;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace Brireria.Base.Utils.Helper;
using Config;

public static class SystemThemeHelper
{
    private const string RegistryKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
    private const string RegistryValueName = "AppsUseLightTheme";
    private static Action<AppThemeType>? _callback;
    public static readonly string[] ThemeChangeStrings = { "ImmersiveColorSet", "WindowsThemeElement" };

    public static AppThemeType GetSystemTheme()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath);
            // A value of 0 means dark. Any other integer means light, and a missing key, a missing
            // or non-integer value, or any exception also falls back to light.
            if (key?.GetValue(RegistryValueName) is int val)
                return val == 0 ? AppThemeType.Dark : AppThemeType.Light;
        }
        catch
        {
            // 静默处理异常
        }

        return AppThemeType.Light;
    }

    public static bool IsSystemDarkModeSupported()
    {
        try
        {
            var version = Environment.OSVersion.Version;
            // 明确支持深色模式的Windows版本
            var isSupported = version.Major > 10 || (version.Major == 10 && version.Build >= 17763);
            return isSupported; // 深色模式最早支持于Windows 10 Build 17763
        }
        catch
        {
            return false;
        }
    }

    public static void StartListening(Action<AppThemeType>? callback)
    {
        _callback = callback;
    }

    public static void StopListening()
    {
        _callback = null;
    }


    public static void NotifyThemeChangeMessageReceived(nint lParam)
    {
        if (lParam == IntPtr.Zero || _callback == null)
            return;

        // lParam must point to a null-terminated UTF-16 string. Only names in ThemeChangeStrings,
        // compared ignoring case, trigger a new theme read.
        var lParamStr = Marshal.PtrToStringUni(lParam);
        if (string.IsNullOrEmpty(lParamStr))
            return;

        if (!ThemeChangeStrings.Any(s => string.Equals(lParamStr, s, StringComparison.OrdinalIgnoreCase)))
            return;

        var newTheme = GetSystemTheme();
        Application.Current?.Dispatcher.InvokeAsync(() => { _callback?.Invoke(newTheme); });
    }
}
