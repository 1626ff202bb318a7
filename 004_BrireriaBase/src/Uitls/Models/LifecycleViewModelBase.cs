/*
 * Gives view models a load and unload lifecycle that forwards application language and theme
 * changes to handlers registered by subclasses. OnLoaded marks the model loaded and attaches to
 * the static change events on CommonAppConfig. OnUnLoad detaches them but keeps the registered
 * handlers for the next load. The last language and theme seen are remembered, so handlers run
 * only when the value really differs. That includes a change made while the model was unloaded,
 * which is caught up on the next OnLoaded.
 */
using System;
using System.Collections.Generic;
using Config;

namespace Brireria.Base.Uitls.Models
{
    /// <summary>
    /// 简化窗口页生命周期管理的ViewModel基类
    /// 统一处理OnLoaded/OnUnLoad和语言变化事件订阅,避免子类重复代码
    /// </summary>
    public class LifecycleViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Handlers live here across loads; nothing in the unload path clears them.
        /// </summary>
        private readonly List<EventHandler<LanguageType>> _languageChangedHandlers = new List<EventHandler<LanguageType>>();

        private readonly List<EventHandler<AppThemeType>> _themeChangedHandlers = new List<EventHandler<AppThemeType>>();

        private LanguageType? _currentLanguage;

        private AppThemeType? _currentTheme;

        public bool IsLoaded { get; set; }

        /// <summary>
        /// 页面加载完成后调用,自动订阅语言变化事件
        /// </summary>
        public virtual void OnLoaded()
        {
            IsLoaded = true;
            SubscribeAppConfigEvents();
        }

        /// <summary>
        /// 页面卸载时调用,自动取消语言变化事件订阅
        /// </summary>
        public virtual void OnUnLoad()
        {
            UnsubscribeAppConfigEvents();
            IsLoaded = false;
        }

        /// <summary>
        /// 注册语言变化处理器
        /// </summary>
        protected void RegisterLanguageChangedHandler(EventHandler<LanguageType> handler)
        {
            // Removing first makes registration idempotent. Registering the same delegate twice
            // leaves one entry, so it runs once per change.
            _languageChangedHandlers.Remove(handler);
            _languageChangedHandlers.Add(handler);
        }

        /// <summary>
        /// 注册主题变化处理器
        /// </summary>
        protected void RegisterThemeChangedHandler(EventHandler<AppThemeType> handler)
        {
            _themeChangedHandlers.Remove(handler);
            _themeChangedHandlers.Add(handler);
        }

        /// <summary>
        /// 订阅语言和主题变化事件
        /// </summary>
        private void SubscribeAppConfigEvents()
        {
            // Removing before adding keeps a single subscription when OnLoaded runs twice with no
            // OnUnLoad in between. Because the event is static, a subscription keeps this object
            // reachable until it is removed.
            CommonAppConfig.AppLanguageChanged -= OnAppLanguageChanged;
            CommonAppConfig.AppLanguageChanged += OnAppLanguageChanged;
            LanguageType currentLanguage = CommonAppConfig.AppCurrentLanguage;
            // On the first load nothing is remembered yet, so handlers do not run. If the model
            // was unloaded under one language and reloaded under another, handlers run once here.
            if (_currentLanguage.HasValue && _currentLanguage.Value != currentLanguage)
            {
                NotifyLanguageChanged(currentLanguage);
            }
            _currentLanguage = currentLanguage;

            CommonAppConfig.AppThemeTypeChanged -= OnAppThemeChanged;
            CommonAppConfig.AppThemeTypeChanged += OnAppThemeChanged;
            AppThemeType currentTheme = CommonAppConfig.AppCurrentThemeType;
            if (_currentTheme.HasValue && _currentTheme.Value != currentTheme)
            {
                NotifyThemeChanged(currentTheme);
            }

            _currentTheme = currentTheme;
        }

        /// <summary>
        /// 取消订阅语言和主题变化事件
        /// </summary>
        private void UnsubscribeAppConfigEvents()
        {
            CommonAppConfig.AppLanguageChanged -= OnAppLanguageChanged;
            CommonAppConfig.AppThemeTypeChanged -= OnAppThemeChanged;
        }

        /// <summary>
        /// 语言变化事件处理
        /// </summary>
        private void OnAppLanguageChanged(object sender, LanguageType language)
        {
            if (_currentLanguage.HasValue && _currentLanguage.Value == language)
            {
                return;
            }

            // Handlers run before the remembered value is updated, so during their call
            // _currentLanguage still holds the old language.
            NotifyLanguageChanged(language);
            _currentLanguage = language;
        }

        private void NotifyLanguageChanged(LanguageType language)
        {
            // Handlers run in registration order. If one throws, the rest are skipped and the
            // caller does not update the remembered value. A handler that registers another
            // handler during the loop modifies the list and makes the enumeration throw.
            foreach (EventHandler<LanguageType> handler in _languageChangedHandlers)
            {
                handler(this, language);
            }
        }

        /// <summary>
        /// 主题变化事件处理
        /// </summary>
        private void OnAppThemeChanged(object sender, AppThemeType theme)
        {
            if (_currentTheme.HasValue && _currentTheme.Value == theme)
            {
                return;
            }

            NotifyThemeChanged(theme);
            _currentTheme = theme;
        }

        private void NotifyThemeChanged(AppThemeType theme)
        {
            foreach (EventHandler<AppThemeType> handler in _themeChangedHandlers)
            {
                handler(this, theme);
            }
        }
    }
}
