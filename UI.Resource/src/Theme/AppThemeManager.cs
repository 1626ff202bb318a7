using System;
using System.Windows;
using Brireria.Base.Utils.Helper;
using Config;

namespace Brireria.UI.Resource.Theme
{
    /// <summary>
    /// 主题切换：把应用资源里的主题字典换成 /UI.Resource;component/Theme/{Light|Dark}.xaml
    /// </summary>
    public static class AppThemeManager
    {
        private const string ThemeFolderUri = "pack://application:,,,/UI.Resource;component/Theme/";

        public static void ChangeTheme(AppThemeType themeType)
        {
            // FollowSystem is not a dictionary of its own; it stands for the system's current choice.
            if (themeType == AppThemeType.FollowSystem)
            {
                themeType = SystemThemeHelper.GetSystemTheme();
            }

            var theme = new ResourceDictionary
            {
                Source = new Uri($"{ThemeFolderUri}{themeType}.xaml")
            };

            var merged = Application.Current.Resources.MergedDictionaries;
            for (int i = merged.Count - 1; i >= 0; i--)
            {
                if (merged[i].Source?.OriginalString.StartsWith(ThemeFolderUri, StringComparison.OrdinalIgnoreCase) == true)
                {
                    merged.RemoveAt(i);
                }
            }
            // Inserted first so a language dictionary added later is still searched before it.
            merged.Insert(0, theme);
        }
    }
}
