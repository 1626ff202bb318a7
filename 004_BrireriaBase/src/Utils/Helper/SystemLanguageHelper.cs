/*
 * Reports the system language and, while listening, calls back on the UI dispatcher when Windows
 * locale settings change. Only one callback is held at a time, and StartListening first
 * unsubscribes any earlier one.
 */
using Microsoft.Win32;
using System.Globalization;
using System.Windows;
using Config;

namespace Brireria.Base.Utils.Helper;

public static class SystemLanguageHelper
{
    private static Action<LanguageType?>? _callback;
    private static bool _isListening;

    public static LanguageType? GetSystemLanguage()
    {
        return LocalCurrentLanguageHelper.GetLocalLanguageType();
    }

    public static void StartListening(Action<LanguageType?> callback)
    {
        StopListening(); // Ensure previous subscription is removed
        _callback = callback;
        _isListening = true;
        SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
    }

    public static void StopListening()
    {
        if (_isListening)
        {
            SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
            _isListening = false;
        }

        _callback = null;
    }

    private static void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
    {
        if (e.Category != UserPreferenceCategory.Locale) return;

        // Without this, cached culture data could still reflect the old locale settings.
        CultureInfo.CurrentCulture.ClearCachedData();
        CultureInfo.CurrentUICulture.ClearCachedData();

        LanguageType? newLanguage = GetSystemLanguage();
        // The callback is read when the dispatched work runs, so calling StopListening before then
        // suppresses it. With no current Application, nothing is called.
        Application.Current?.Dispatcher.InvokeAsync(() => { _callback?.Invoke(newLanguage); });
    }
}
