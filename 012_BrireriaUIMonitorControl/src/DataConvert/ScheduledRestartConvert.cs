/*
 * Converts scheduled-restart rules between the device model (RebootData, whose conditions carry a
 * cron string and start/end date-time strings) and the UI list of BlackScreenInfo rows. ScreenToUI
 * reads each condition's first cron string, gets the time from CronExpressionGenerat, and
 * classifies the repeat mode through CornAnalysis, which fills the week or month checkboxes via
 * SetSelecteValue. UIToScreen goes the other way: it builds one cron string per row from the
 * repeat mode and the checked days (GetWeekStr, GetMonthStr), and widens dates into full-day start
 * and end times. An end time containing "4016" is the marker for "permanent" in both directions.
 */
using Brireria.Base.Utils.Helper;
using Brireria.UI.MonitorControl.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using brireria.Core.Device.Control.Reboot.Model;
using static Brireria.UI.MonitorControl.DataConvert.CronExpressionGenerat;

namespace Brireria.UI.MonitorControl.DataConvert
{
    /// <summary>
    /// Stateless helper: both conversions build fresh objects on every call.
    /// </summary>
    internal class ScheduledRestartConvert
    {
        /// <summary>
        /// core -> ui
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        internal static ObservableCollection<BlackScreenInfo> ScreenToUI(RebootData? data)
        {
            // A null RebootData, or one without conditions, yields an empty collection rather than
            // null.
            ObservableCollection<BlackScreenInfo> list = new ObservableCollection<BlackScreenInfo>();

            if (data != null)
            {
                if (data.Conditions?.Count > 0)
                {
                    // Each condition needs at least one cron string, because only Cron[0] is read.
                    // Any further cron entries are ignored.
                    for (int i = 0; i < data.Conditions.Count; i++)
                    {
                        BlackScreenInfo bjInfo = new BlackScreenInfo();
                        //数据对接

                        //执行设置
                        bjInfo.IsUsed = data.Conditions[i].Enable;

                        //自动黑屏的执行时间
                        //后端是从0点开始计算的，前端显示的时间是当前的时区，所以需要用0点到12点的时间差来转换时间
                        bjInfo.SetTime = CronExpressionGenerat.GetGetTimeSpan(data.Conditions[i].Cron[0]);

                        //解析cron格式
                        CornAnalysis(data.Conditions[i].Cron[0], bjInfo);

                        //生效日期
                        if (data.Conditions[i].StartTime == null)
                        {
                            // A missing start time defaults to today's local date in yyyy-MM-dd
                            // form.
                            bjInfo.StartDate = DateTime.Now.Date.ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            // Only the date part before the first space is kept, so "yyyy-MM-dd
                            // HH:mm:ss" becomes "yyyy-MM-dd".
                            bjInfo.StartDate = data.Conditions[i].StartTime.Split(' ')[0];
                        }

                        //失效日期
                        if (data.Conditions[i].EndTime == null)
                        {
                            // A missing end time is shown as permanent, using the same fixed
                            // end-date constant as the "4016" case below.
                            bjInfo.IsPermanent = true;
                            bjInfo.EndDate = "4016-06-06";
                        }
                        else if (data.Conditions[i].EndTime.Contains("4016"))
                        {
                            bjInfo.IsPermanent = true;
                            bjInfo.EndDate = "4016-06-06";
                        }
                        else
                        {
                            bjInfo.IsPermanent = false;
                            bjInfo.EndDate = data.Conditions[i].EndTime.Split(' ')[0];
                        }

                        if (bjInfo.IsPermanent)
                        {
                            // Permanent rules show the localized "forever valid" text instead of
                            // an end date.
                            bjInfo.EffectDateStr = bjInfo.StartDate + "～" + ResourceDictionaryManager.GetResource("Control_ForeverValid");//永久有效
                        }
                        else
                        {
                            bjInfo.EffectDateStr = bjInfo.StartDate + "～" + bjInfo.EndDate;
                        }

                        // The row index is 1-based, following the condition order.
                        bjInfo.Index = i + 1 ;
                        list.Add(bjInfo);
                    }
                }
            }

            return list;

        }

        /// <summary>
        /// ui -> core
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        internal static RebootData UIToScreen(ObservableCollection<BlackScreenInfo> items)
        {
            // Each call creates a new RebootData holding one condition per UI row, in row order.
            RebootData endData = new RebootData();

            // The execution type is sent as the enum name in upper case.
            endData.ExecutionType = ExecutionTypeEnum.Def.ToString().ToUpper();
            endData.Conditions = new List<Condition>();
            for (int i = 0; i < items.Count; i++)
            {
                Condition eOneData = new Condition();

                eOneData.Enable = items[i].IsUsed;

                // An empty start date is written back into the UI item itself, so the caller's row
                // is changed as well.
                if (items[i].StartDate == null || items[i].StartDate == "")
                {
                    items[i].StartDate = DateTime.Now.Date.ToString("yyyy-MM-dd");
                }
                // TimeSpan(0,0,0).ToString() gives "00:00:00", so the start time becomes
                // "yyyy-MM-dd 00:00:00".
                eOneData.StartTime = items[i].StartDate + " " + new TimeSpan(0, 0, 0).ToString();


                if (items[i].EndDate == null || items[i].EndDate == "")
                {
                    // An empty end date is replaced with the localized "forever valid" text. The
                    // next line then maps that text to the fixed permanent end time.
                    items[i].EndDate = ResourceDictionaryManager.GetResource("Control_ForeverValid");
                }


                // A dated end is extended to the last second of that day, e.g. "yyyy-MM-dd
                // 23:59:59". Only an exact match with the localized text counts as permanent.
                eOneData.EndTime = items[i].EndDate == ResourceDictionaryManager.GetResource("Control_ForeverValid") ? "4016-06-06 23:59:59" : items[i].EndDate + " 23:59:59";

                // The arguments after the time follow the call order day-of-month, month,
                // day-of-week, year. "?" marks the unused day field. A RepeatType outside these
                // four cases adds no cron string.
                switch (items[i].RepeatType)
                {
                    case RepeatEnum.NoRepeat:
                        // Convert.ToDateTime parses StartDate with the current culture, so
                        // StartDate must be in a format that culture accepts.
                        DateTime dateTime = Convert.ToDateTime(items[i].StartDate);
                        eOneData.Cron.Add(CronExpressionGenerat.GeneratCronExpression(items[i].OpreateTime, dateTime.Day.ToString(), dateTime.Month.ToString(), "?", dateTime.Year.ToString()));
                        break;
                    case RepeatEnum.RepeatEveryDay:
                        eOneData.Cron.Add(CronExpressionGenerat.GeneratCronExpression(items[i].OpreateTime, "*", "*", "?", "*"));
                        break;
                    case RepeatEnum.RepeatEveryWeek:
                        eOneData.Cron.Add(CronExpressionGenerat.GeneratCronExpression(items[i].OpreateTime, "?", "*", GetWeekStr(items[i]), "*"));
                        break;
                    case RepeatEnum.RepeatEveryMonth:
                        eOneData.Cron.Add(CronExpressionGenerat.GeneratCronExpression(items[i].OpreateTime, GetMonthStr(items[i]), "*", "?", "*"));
                        break;

                }
                endData.Conditions.Add(eOneData);
            }

            return endData;
        }

        /// <summary>
        /// Builds the day-of-week list, numbering Sunday as 1 through Saturday as 7. For example,
        /// Mon+Wed+Sat gives "2,4,7".
        /// </summary>
        private static string GetWeekStr(BlackScreenInfo bjInfo)
        {
            string str = "";

            str += bjInfo.WeekSelect.IsCheckedSun ? "1," : "";
            str += bjInfo.WeekSelect.IsCheckedMon ? "2," : "";
            str += bjInfo.WeekSelect.IsCheckedTue ? "3," : "";
            str += bjInfo.WeekSelect.IsCheckedWed ? "4," : "";
            str += bjInfo.WeekSelect.IsCheckedThu ? "5," : "";
            str += bjInfo.WeekSelect.IsCheckedFri ? "6," : "";
            str += bjInfo.WeekSelect.IsCheckedSat ? "7" : "";
            // The trailing comma is removed when Saturday is unchecked but earlier days are
            // checked.
            str = str.TrimEnd(',');

            // If no day is checked, "?" is returned. The week case then has "?" in both day
            // fields.
            if (str == "")
            {
                return "?";
            }

            return str;
        }


        /// <summary>
        /// Builds a comma list of the selected days of the month, 1 to 31. For example, days 1 and
        /// 15 give "1,15", and no selection gives "?".
        /// </summary>
        private static string GetMonthStr(BlackScreenInfo bjInfo)
        {
            string str = "";

            str += bjInfo.MonthSelect.IsNo1Selected ? "1," : "";
            str += bjInfo.MonthSelect.IsNo2Selected ? "2," : "";
            str += bjInfo.MonthSelect.IsNo3Selected ? "3," : "";
            str += bjInfo.MonthSelect.IsNo4Selected ? "4," : "";
            str += bjInfo.MonthSelect.IsNo5Selected ? "5," : "";
            str += bjInfo.MonthSelect.IsNo6Selected ? "6," : "";
            str += bjInfo.MonthSelect.IsNo7Selected ? "7," : "";
            str += bjInfo.MonthSelect.IsNo8Selected ? "8," : "";
            str += bjInfo.MonthSelect.IsNo9Selected ? "9," : "";
            str += bjInfo.MonthSelect.IsNo10Selected ? "10," : "";
            str += bjInfo.MonthSelect.IsNo11Selected ? "11," : "";
            str += bjInfo.MonthSelect.IsNo12Selected ? "12," : "";
            str += bjInfo.MonthSelect.IsNo13Selected ? "13," : "";
            str += bjInfo.MonthSelect.IsNo14Selected ? "14," : "";
            str += bjInfo.MonthSelect.IsNo15Selected ? "15," : "";
            str += bjInfo.MonthSelect.IsNo16Selected ? "16," : "";
            str += bjInfo.MonthSelect.IsNo17Selected ? "17," : "";
            str += bjInfo.MonthSelect.IsNo18Selected ? "18," : "";
            str += bjInfo.MonthSelect.IsNo19Selected ? "19," : "";
            str += bjInfo.MonthSelect.IsNo20Selected ? "20," : "";
            str += bjInfo.MonthSelect.IsNo21Selected ? "21," : "";
            str += bjInfo.MonthSelect.IsNo22Selected ? "22," : "";
            str += bjInfo.MonthSelect.IsNo23Selected ? "23," : "";
            str += bjInfo.MonthSelect.IsNo24Selected ? "24," : "";
            str += bjInfo.MonthSelect.IsNo25Selected ? "25," : "";
            str += bjInfo.MonthSelect.IsNo26Selected ? "26," : "";
            str += bjInfo.MonthSelect.IsNo27Selected ? "27," : "";
            str += bjInfo.MonthSelect.IsNo28Selected ? "28," : "";
            str += bjInfo.MonthSelect.IsNo29Selected ? "29," : "";
            str += bjInfo.MonthSelect.IsNo30Selected ? "30," : "";
            str += bjInfo.MonthSelect.IsNo31Selected ? "31" : "";
            str = str.TrimEnd(',');

            if (str == "")
            {
                return "?";
            }

            return str;
        }

        /// <summary>
        /// conf 解析  corn 解析
        /// </summary>
        private static void CornAnalysis(string corn, BlackScreenInfo blackScreenInfo)
        {
            // The checks run in a fixed order: once, then daily, then weekly, with monthly as the
            // fallback. A cron string that matches none of them is treated as monthly.
            if (CronExpressionGenerat.IsOnce(corn))
            {
                blackScreenInfo.RepeatType = RepeatEnum.NoRepeat;
            }
            else
            {
                if (CronExpressionGenerat.IsEveryDay(corn))
                {
                    blackScreenInfo.RepeatType = RepeatEnum.RepeatEveryDay;
                }
                else
                {
                    // Starts empty. The week or month check replaces it through ref with the flags
                    // it parses.
                    bool[] tempList = new bool[0];
                    if (CronExpressionGenerat.IsWeekCheck(corn, ref tempList))
                    {
                        SetSelecteValue(blackScreenInfo, tempList);
                        blackScreenInfo.RepeatType = RepeatEnum.RepeatEveryWeek;
                    }
                    else
                    {
                        // The return value is ignored. Whatever flags the month check leaves are
                        // applied as is.
                        CronExpressionGenerat.IsMonthCheck(corn, ref tempList);
                        SetSelecteValue(blackScreenInfo, tempList);
                        blackScreenInfo.RepeatType = RepeatEnum.RepeatEveryMonth;

                    }
                }
            }

        }

        /// <summary>
        /// The array length decides the target: 7 flags fill the week checkboxes starting from
        /// Sunday, and 31 flags fill days 1 to 31. Any other length, or null, leaves the item
        /// unchanged.
        /// </summary>
        private static void SetSelecteValue(BlackScreenInfo blackScreenInfo, bool[] tempList)
        {
            if (tempList != null)
            {
                switch (tempList.Length)
                {
                    case 7:
                        blackScreenInfo.WeekSelect.IsCheckedSun = tempList[0];
                        blackScreenInfo.WeekSelect.IsCheckedMon = tempList[1];
                        blackScreenInfo.WeekSelect.IsCheckedTue = tempList[2];
                        blackScreenInfo.WeekSelect.IsCheckedWed = tempList[3];
                        blackScreenInfo.WeekSelect.IsCheckedThu = tempList[4];
                        blackScreenInfo.WeekSelect.IsCheckedFri = tempList[5];
                        blackScreenInfo.WeekSelect.IsCheckedSat = tempList[6];
                        break;
                    case 31:
                        blackScreenInfo.MonthSelect.IsNo1Selected = tempList[0];
                        blackScreenInfo.MonthSelect.IsNo2Selected = tempList[1];
                        blackScreenInfo.MonthSelect.IsNo3Selected = tempList[2];
                        blackScreenInfo.MonthSelect.IsNo4Selected = tempList[3];
                        blackScreenInfo.MonthSelect.IsNo5Selected = tempList[4];
                        blackScreenInfo.MonthSelect.IsNo6Selected = tempList[5];
                        blackScreenInfo.MonthSelect.IsNo7Selected = tempList[6];
                        blackScreenInfo.MonthSelect.IsNo8Selected = tempList[7];
                        blackScreenInfo.MonthSelect.IsNo9Selected = tempList[8];
                        blackScreenInfo.MonthSelect.IsNo10Selected = tempList[9];
                        blackScreenInfo.MonthSelect.IsNo11Selected = tempList[10];
                        blackScreenInfo.MonthSelect.IsNo12Selected = tempList[11];
                        blackScreenInfo.MonthSelect.IsNo13Selected = tempList[12];
                        blackScreenInfo.MonthSelect.IsNo14Selected = tempList[13];
                        blackScreenInfo.MonthSelect.IsNo15Selected = tempList[14];
                        blackScreenInfo.MonthSelect.IsNo16Selected = tempList[15];
                        blackScreenInfo.MonthSelect.IsNo17Selected = tempList[16];
                        blackScreenInfo.MonthSelect.IsNo18Selected = tempList[17];
                        blackScreenInfo.MonthSelect.IsNo19Selected = tempList[18];
                        blackScreenInfo.MonthSelect.IsNo20Selected = tempList[19];
                        blackScreenInfo.MonthSelect.IsNo21Selected = tempList[20];
                        blackScreenInfo.MonthSelect.IsNo22Selected = tempList[21];
                        blackScreenInfo.MonthSelect.IsNo23Selected = tempList[22];
                        blackScreenInfo.MonthSelect.IsNo24Selected = tempList[23];
                        blackScreenInfo.MonthSelect.IsNo25Selected = tempList[24];
                        blackScreenInfo.MonthSelect.IsNo26Selected = tempList[25];
                        blackScreenInfo.MonthSelect.IsNo27Selected = tempList[26];
                        blackScreenInfo.MonthSelect.IsNo28Selected = tempList[27];
                        blackScreenInfo.MonthSelect.IsNo29Selected = tempList[28];
                        blackScreenInfo.MonthSelect.IsNo30Selected = tempList[29];
                        blackScreenInfo.MonthSelect.IsNo31Selected = tempList[30];
                        break;
                }
            }
        }
    }
}
