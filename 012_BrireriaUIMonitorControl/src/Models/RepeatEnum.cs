/*
 * Schedule repeat modes: none, daily, weekly, monthly, or limited to within seven days, numbered 0
 * to 4.
 */
namespace Brireria.UI.MonitorControl.Models
{
    public enum RepeatEnum
    {
        //
        // 不重复
        NoRepeat = 0,
        //
        // 每天重复
        RepeatEveryDay = 1,
        //
        // 每周重复
        RepeatEveryWeek = 2,
        //
        // 每月重复
        RepeatEveryMonth = 3,
        //
        // 限定日期7天之内
        RepeatLimit7Days = 4
    }
}
