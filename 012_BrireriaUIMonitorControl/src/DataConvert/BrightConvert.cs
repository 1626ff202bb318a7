/*
 * Converts timed brightness schedules between the device model and the rows the UI binds to.
 * TimesBrightnessToUI reads each condition's first cron string. It gets the time of day through
 * CronExpressionGenerat, and the repeat mode and day checkboxes through CornAnalysis and
 * SetSelecteValue. UIToTimesBrightness goes the other way, building one cron per row from
 * RepeatType and the week or month checkboxes via GetWeekStr and GetMonthStr. For a valid
 * BeginTime, each cron shape written for a RepeatType is the shape CornAnalysis classifies back as
 * that RepeatType, so changing one side needs the matching change on the other.
 */
using Brireria.UI.MonitorControl.Models;
using System.Collections.ObjectModel;
using System;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Control.Brightness.Model;
using System.Collections.Generic;

namespace Brireria.UI.MonitorControl.DataConvert
{
    /// <summary>
    /// Holds no state; both conversions are static and build new objects on each call.
    /// </summary>
    class BrightConvert
    {
        #region 参数转换
        /// <summary>
        /// Returns an empty collection when floatBright is null; otherwise it returns one row per
        /// condition, in order. Only Cron[0] of each condition is read, so every condition needs at
        /// least one cron entry, and StartTime and EndTime must be non-null.
        /// </summary>
        internal static ObservableCollection<IntelligentBrightnessAdjustInfo> TimesBrightnessToUI(TimesBrightSolution floatBright)
        {
            var retResult = new ObservableCollection<IntelligentBrightnessAdjustInfo>();
            if (floatBright != null)
            {
                for (int i = 0; i < floatBright.Conditions.Count; i++)
                {
                    IntelligentBrightnessAdjustInfo tempJustInfo = new IntelligentBrightnessAdjustInfo();
                    tempJustInfo.BrightValue = floatBright.Conditions[i].ScreenBrightness;
                    // Cron fields 2, 1 and 0 become hours, minutes and seconds, so "0 30 8 * * ?
                    // *" gives a SetTime of 08:30:00.
                    tempJustInfo.SetTime = CronExpressionGenerat.GetGetTimeSpan(floatBright.Conditions[i].Cron[0]);
                    // Sets RepeatType and, for weekly or monthly crons, fills the matching
                    // checkboxes on the row.
                    CornAnalysis(floatBright.Conditions[i].Cron[0], tempJustInfo);//解析定时表达式
                    tempJustInfo.IsUsed = floatBright.Conditions[i].Enable;
                    // Keeps the text before the first space, which is the date part of the "<date>
                    // 00:00:00" form that UIToTimesBrightness writes.
                    tempJustInfo.StartDate = floatBright.Conditions[i].StartTime.Split(' ')[0];
                    // Any end time containing "4016" is treated as permanent, whatever the rest of
                    // the string says. The row's EndDate is then normalised to "4016-06-06", so
                    // saving the row again yields "4016-06-06 23:59:59".
                    if (floatBright.Conditions[i].EndTime.Contains("4016"))
                    {
                        tempJustInfo.IsPermanent = true;
                        tempJustInfo.EndDate = "4016-06-06";
                    }
                    else
                    {
                        tempJustInfo.IsPermanent = false;
                        tempJustInfo.EndDate = floatBright.Conditions[i].EndTime.Split(' ')[0];
                    }
                    if (tempJustInfo.IsPermanent)
                    {
                        // Permanent rows show the localized forever-valid text instead of the
                        // sentinel date.
                        tempJustInfo.EffectDateStr = tempJustInfo.StartDate + "～" + ResourceDictionaryManager.GetResource("Control_ForeverValid");
                    }
                    else
                    {
                        tempJustInfo.EffectDateStr = tempJustInfo.StartDate + "～" + tempJustInfo.EndDate;
                    }
                    // Index is the 1-based display order of the row, not an id taken from the
                    // model.
                    tempJustInfo.Index = i + 1;
                    retResult.Add(tempJustInfo);
                }
            }

            return retResult;
        }


        /// <summary>
        /// Builds one TimeCondition per row, in row order, and writes defaults back into the rows
        /// it reads. A blank StartDate becomes today and a blank EndDate becomes the localized
        /// forever-valid text, so the bound rows show these values after saving. brightparam itself
        /// must not be null.
        /// </summary>
        internal static TimesBrightSolution UIToTimesBrightness(ObservableCollection<IntelligentBrightnessAdjustInfo> brightparam)
        {
            TimesBrightSolution brightInfo = new TimesBrightSolution();
            for (int i = 0; i < brightparam.Count; i++)
            {
                TimeCondition temp = new TimeCondition()
                {
                    Cron = new List<string>(),
                };
                if (brightparam[i].StartDate == null || brightparam[i].StartDate == "")
                {
                    // Today's date in "yyyy-MM-dd" form, matching the format StartDate otherwise
                    // carries and that Convert.ToDateTime parses in the NoRepeat branch.
                    brightparam[i].StartDate = DateTime.Now.Date.ToString("yyyy-MM-dd");
                }
                // A zero TimeSpan formats as "00:00:00", so start times always read "<date>
                // 00:00:00", the start of that day.
                temp.StartTime = brightparam[i].StartDate + " " + new TimeSpan(0, 0, 0).ToString();
                if (brightparam[i].EndDate == null || brightparam[i].EndDate == "")
                {
                    brightparam[i].EndDate = ResourceDictionaryManager.GetResource("Control_ForeverValid");
                }
                // Both forms of a permanent row end up as "4016-06-06 23:59:59". The forever text
                // maps to it directly, and the "4016-06-06" EndDate set on loading gets the same "
                // 23:59:59" suffix appended. Any other date runs to the end of that day.
                temp.EndTime = brightparam[i].EndDate == ResourceDictionaryManager.GetResource("Control_ForeverValid") ? "4016-06-06 23:59:59" : brightparam[i].EndDate + " 23:59:59";
                // A RepeatType outside these four cases adds no cron, and Cron stays empty.
                switch (brightparam[i].RepeatType)
                {
                    case RepeatEnum.NoRepeat:
                        // A one-off run pins day, month and year from StartDate. For example, day
                        // 5 of month 3 with BeginTime "08:00:00" gives "0 0 8 5 3 ? <year>", which
                        // IsOnce recognises by its non-"*" year.
                        DateTime dt = Convert.ToDateTime(brightparam[i].StartDate);
                        temp.Cron.Add(CronExpressionGenerat.GeneratCronExpression(brightparam[i].BeginTime, dt.Day.ToString(), dt.Month.ToString(), year: dt.Year.ToString()));
                        break;
                    case RepeatEnum.RepeatEveryDay:
                        // Daily crons keep day and month as "*", the shape IsEveryDay checks for.
                        temp.Cron.Add(CronExpressionGenerat.GeneratCronExpression(brightparam[i].BeginTime));
                        break;
                    case RepeatEnum.RepeatEveryWeek:
                        // Day is set to "?", so IsEveryDay, which needs a day of "*", does not
                        // match weekly crons when they are read back.
                        temp.Cron.Add(CronExpressionGenerat.GeneratCronExpression(brightparam[i].BeginTime, day: "?", weekDays: GetWeekStr(brightparam[i])));
                        break;
                    case RepeatEnum.RepeatEveryMonth:
                        // Weekday stays "?", so IsWeekCheck rejects the cron and CornAnalysis
                        // falls through to the monthly branch.
                        temp.Cron.Add(CronExpressionGenerat.GeneratCronExpression(brightparam[i].BeginTime, day: GetMonthStr(brightparam[i])));
                        break;
                }
                temp.Enable = brightparam[i].IsUsed;
                temp.ScreenBrightness = (float)brightparam[i].BrightValue;
                brightInfo.Conditions.Add(temp);
            }

            return brightInfo;
        }
        #endregion

        #region 内部方法
        /// <summary>
        /// Builds the cron weekday field with Sunday as 1 through Saturday as 7, the numbering
        /// IsWeekCheck reads back. Monday and Wednesday give "2,4,", which becomes "2,4" after
        /// TrimEnd; with nothing checked the result is "?". Saturday is appended without a comma,
        /// and TrimEnd removes the trailing comma in every other case.
        /// </summary>
        private static string GetWeekStr(IntelligentBrightnessAdjustInfo bjInfo)
        {
            string weekDays = "";
            weekDays += (bjInfo.WeekSelect.IsCheckedSun) ? "1," : "";
            weekDays += (bjInfo.WeekSelect.IsCheckedMon) ? "2," : "";
            weekDays += (bjInfo.WeekSelect.IsCheckedTue) ? "3," : "";
            weekDays += (bjInfo.WeekSelect.IsCheckedWed) ? "4," : "";
            weekDays += (bjInfo.WeekSelect.IsCheckedThu) ? "5," : "";
            weekDays += (bjInfo.WeekSelect.IsCheckedFri) ? "6," : "";
            weekDays += (bjInfo.WeekSelect.IsCheckedSat) ? "7" : "";
            weekDays = weekDays.TrimEnd(',');
            if (weekDays == "")
                return "?";
            return weekDays;
        }
        /// <summary>
        /// Lists the checked days of the month in ascending order, comma-separated; days 1 and 15
        /// give "1,15", and nothing checked gives "?". GetSelectValue later maps each number n back
        /// to checkbox n.
        /// </summary>
        private static string GetMonthStr(IntelligentBrightnessAdjustInfo bjInfo)
        {
            string monthdays = "";
            monthdays += (bjInfo.MonthSelect.IsNo1Selected) ? "1," : "";
            monthdays += (bjInfo.MonthSelect.IsNo2Selected) ? "2," : "";
            monthdays += (bjInfo.MonthSelect.IsNo3Selected) ? "3," : "";
            monthdays += (bjInfo.MonthSelect.IsNo4Selected) ? "4," : "";
            monthdays += (bjInfo.MonthSelect.IsNo5Selected) ? "5," : "";
            monthdays += (bjInfo.MonthSelect.IsNo6Selected) ? "6," : "";
            monthdays += (bjInfo.MonthSelect.IsNo7Selected) ? "7," : "";
            monthdays += (bjInfo.MonthSelect.IsNo8Selected) ? "8," : "";
            monthdays += (bjInfo.MonthSelect.IsNo9Selected) ? "9," : "";
            monthdays += (bjInfo.MonthSelect.IsNo10Selected) ? "10," : "";
            monthdays += (bjInfo.MonthSelect.IsNo11Selected) ? "11," : "";
            monthdays += (bjInfo.MonthSelect.IsNo12Selected) ? "12," : "";
            monthdays += (bjInfo.MonthSelect.IsNo13Selected) ? "13," : "";
            monthdays += (bjInfo.MonthSelect.IsNo14Selected) ? "14," : "";
            monthdays += (bjInfo.MonthSelect.IsNo15Selected) ? "15," : "";
            monthdays += (bjInfo.MonthSelect.IsNo16Selected) ? "16," : "";
            monthdays += (bjInfo.MonthSelect.IsNo17Selected) ? "17," : "";
            monthdays += (bjInfo.MonthSelect.IsNo18Selected) ? "18," : "";
            monthdays += (bjInfo.MonthSelect.IsNo19Selected) ? "19," : "";
            monthdays += (bjInfo.MonthSelect.IsNo20Selected) ? "20," : "";
            monthdays += (bjInfo.MonthSelect.IsNo21Selected) ? "21," : "";
            monthdays += (bjInfo.MonthSelect.IsNo22Selected) ? "22," : "";
            monthdays += (bjInfo.MonthSelect.IsNo23Selected) ? "23," : "";
            monthdays += (bjInfo.MonthSelect.IsNo24Selected) ? "24," : "";
            monthdays += (bjInfo.MonthSelect.IsNo25Selected) ? "25," : "";
            monthdays += (bjInfo.MonthSelect.IsNo26Selected) ? "26," : "";
            monthdays += (bjInfo.MonthSelect.IsNo27Selected) ? "27," : "";
            monthdays += (bjInfo.MonthSelect.IsNo28Selected) ? "28," : "";
            monthdays += (bjInfo.MonthSelect.IsNo29Selected) ? "29," : "";
            monthdays += (bjInfo.MonthSelect.IsNo30Selected) ? "30," : "";
            monthdays += (bjInfo.MonthSelect.IsNo31Selected) ? "31" : "";
            monthdays = monthdays.TrimEnd(',');
            if (monthdays == "")
                return "?";
            return monthdays;
        }

        /// <summary>
        /// Cron表达式解析
        /// </summary>
        /// <param name="corn">cron表达式</param>
        /// <param name="tempJustInfo">转化结果数据</param>
        private static void CornAnalysis(string corn, IntelligentBrightnessAdjustInfo tempJustInfo)
        {
            // The tests run from most to least specific. A one-off cron fails both the daily and
            // the weekly tests, so without this first check it would land in the monthly fallback.
            if (CronExpressionGenerat.IsOnce(corn))
            {
                tempJustInfo.RepeatType = RepeatEnum.NoRepeat;
                return;
            }
            if (CronExpressionGenerat.IsEveryDay(corn))
            {
                tempJustInfo.RepeatType = RepeatEnum.RepeatEveryDay;
                return;
            }
            // Placeholder only; IsWeekCheck replaces it with a fresh seven-element array.
            bool[] tempList = new bool[] { };
            if (CronExpressionGenerat.IsWeekCheck(corn, ref tempList))
            {
                SetSelecteValue(tempJustInfo, tempList);
                tempJustInfo.RepeatType = RepeatEnum.RepeatEveryWeek;
                return;
            }
            else
            {
                // The return value is ignored. When the cron is not a monthly day list, tempList
                // is still a new all-false 31-element array, so every month checkbox is cleared
                // and the row is marked monthly.
                CronExpressionGenerat.IsMonthCheck(corn, ref tempList);
                SetSelecteValue(tempJustInfo, tempList);
                tempJustInfo.RepeatType = RepeatEnum.RepeatEveryMonth;
                return;
            }
        }
        /// <summary>
        /// 设置周期类型
        /// </summary>
        /// <param name="tempJustInfo">界面数据</param>
        /// <param name="tempList">日期选择列表</param>
        private static void SetSelecteValue(IntelligentBrightnessAdjustInfo tempJustInfo, bool[] tempList)
        {
            // The array length decides which selector is filled: 7 for weekdays and 31 for month
            // days, while any other length changes nothing. Index 0 maps to Sunday or to day 1.
            if (tempList != null)
            {
                switch (tempList.Length)
                {
                    case 7://周类型
                        tempJustInfo.WeekSelect.IsCheckedSun = tempList[0];
                        tempJustInfo.WeekSelect.IsCheckedMon = tempList[1];
                        tempJustInfo.WeekSelect.IsCheckedTue = tempList[2];
                        tempJustInfo.WeekSelect.IsCheckedWed = tempList[3];
                        tempJustInfo.WeekSelect.IsCheckedThu = tempList[4];
                        tempJustInfo.WeekSelect.IsCheckedFri = tempList[5];
                        tempJustInfo.WeekSelect.IsCheckedSat = tempList[6];
                        break;
                    case 31://月类型
                        tempJustInfo.MonthSelect.IsNo1Selected = tempList[0];
                        tempJustInfo.MonthSelect.IsNo2Selected = tempList[1];
                        tempJustInfo.MonthSelect.IsNo3Selected = tempList[2];
                        tempJustInfo.MonthSelect.IsNo4Selected = tempList[3];
                        tempJustInfo.MonthSelect.IsNo5Selected = tempList[4];
                        tempJustInfo.MonthSelect.IsNo6Selected = tempList[5];
                        tempJustInfo.MonthSelect.IsNo7Selected = tempList[6];
                        tempJustInfo.MonthSelect.IsNo8Selected = tempList[7];
                        tempJustInfo.MonthSelect.IsNo9Selected = tempList[8];
                        tempJustInfo.MonthSelect.IsNo10Selected = tempList[9];
                        tempJustInfo.MonthSelect.IsNo11Selected = tempList[10];
                        tempJustInfo.MonthSelect.IsNo12Selected = tempList[11];
                        tempJustInfo.MonthSelect.IsNo13Selected = tempList[12];
                        tempJustInfo.MonthSelect.IsNo14Selected = tempList[13];
                        tempJustInfo.MonthSelect.IsNo15Selected = tempList[14];
                        tempJustInfo.MonthSelect.IsNo16Selected = tempList[15];
                        tempJustInfo.MonthSelect.IsNo17Selected = tempList[16];
                        tempJustInfo.MonthSelect.IsNo18Selected = tempList[17];
                        tempJustInfo.MonthSelect.IsNo19Selected = tempList[18];
                        tempJustInfo.MonthSelect.IsNo20Selected = tempList[19];
                        tempJustInfo.MonthSelect.IsNo21Selected = tempList[20];
                        tempJustInfo.MonthSelect.IsNo22Selected = tempList[21];
                        tempJustInfo.MonthSelect.IsNo23Selected = tempList[22];
                        tempJustInfo.MonthSelect.IsNo24Selected = tempList[23];
                        tempJustInfo.MonthSelect.IsNo25Selected = tempList[24];
                        tempJustInfo.MonthSelect.IsNo26Selected = tempList[25];
                        tempJustInfo.MonthSelect.IsNo27Selected = tempList[26];
                        tempJustInfo.MonthSelect.IsNo28Selected = tempList[27];
                        tempJustInfo.MonthSelect.IsNo29Selected = tempList[28];
                        tempJustInfo.MonthSelect.IsNo30Selected = tempList[29];
                        tempJustInfo.MonthSelect.IsNo31Selected = tempList[30];
                        break;
                }
            }
        }
        #endregion
    }
}
