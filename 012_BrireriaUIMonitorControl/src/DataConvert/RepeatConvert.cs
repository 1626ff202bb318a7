/*
 * Turns a RepeatEnum value into display text by looking up a fixed key for each handled member
 * through ResourceDictionaryManager.
 */
using Brireria.Base.Utils.Helper;
using Brireria.UI.MonitorControl.Models;

namespace Brireria.UI.MonitorControl.DataConvert
{
    internal class RepeatConvert
    {
        internal static string GetRepeatStr(RepeatEnum repeat)
        {
            switch (repeat)
            {
                case RepeatEnum.NoRepeat:
                    return GetResource("Control_NoRepeat");
                case RepeatEnum.RepeatEveryDay:
                    return GetResource("Control_EveryDay");
                case RepeatEnum.RepeatEveryWeek:
                    return GetResource("Control_EveryWeek");
                case RepeatEnum.RepeatEveryMonth:
                    return GetResource("Control_EveryMonth");
                // Any value outside the four handled members, such as an integer cast to
                // RepeatEnum, gives an empty string and no lookup is made.
                default:
                    return string.Empty;
            }
        }

        internal static string GetResource(string key)
        {
            return ResourceDictionaryManager.GetResource(key);
        }
    }
}
