/*
 * Exposes the UI language as one shared, change-notifying instance, whose value is read from the
 * app config's current language when the instance is built.
 */
using Brireria.Base.Uitls.Models;
using Config;

namespace Main
{
    /// <summary>
    /// 界面当前使用的语言，供界面绑定（{Binding CurrentLang, Source={x:Static main:LangUsedToView.Instance}}）
    /// </summary>
    public class LangUsedToView : ViewModelBase
    {
        public static LangUsedToView Instance { get; } = new LangUsedToView();

        private LanguageType _currentLang = CommonAppConfig.AppCurrentLanguage;

        public LanguageType CurrentLang
        {
            get => _currentLang;
            set => SetProperty(ref _currentLang, value);
        }
    }
}
