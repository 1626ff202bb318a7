using Brireria.Base.Utils.Helper;

namespace Brireria.Core.CommonConfig.App.Rsm.Language
{
    /// <summary>
    /// Main-window strings, read from the current language dictionary (UI.Resource/Language), so
    /// they follow a language switch.
    /// </summary>
    public static class Main
    {
        public static string Main_Logs => ResourceDictionaryManager.GetResource("Main_Logs");
    }
}
