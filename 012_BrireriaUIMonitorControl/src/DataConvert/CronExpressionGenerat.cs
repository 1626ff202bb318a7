/*
 * Builds and reads the seven-field cron strings "sec min hour day month weekday year" used for
 * brightness schedules. The generator overloads write the fields in that order. The readers split
 * a cron on single spaces through IsCronValid, which yields null for blank input, input without a
 * space, or fewer than six fields, and each classifier then tests particular fields. IsWeekCheck
 * and IsMonthCheck also fill selection arrays, weekdays indexed from Sunday and month days from
 * day 1, which callers copy into checkboxes.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brireria.UI.MonitorControl.DataConvert
{
    /// <summary>
    /// Cron表达式生成器
    /// </summary>
    public class CronExpressionGenerat
    {
        /// <summary>
        /// 生成CorN表达式
        /// </summary>
        /// <param name="time">时间(HH:mm:ss)</param>
        /// <param name="day">每月几号 没选默认*，2~29/周 8-21/AaBbCc 循环周期</param>
        /// <param name="month">每年几月 没选默认*，5~9/AaBcC  循环周期</param>
        /// <param name="weekDays">1-7代表周几</param>
        /// <param name="year">年 没选默认*， 2022/2021-2025/AaBcC  1970-2099  循环周期</param>
        /// <returns></returns>
        public static string GeneratCronExpression(string time, string day = "*", string month = "*", string weekDays = "?", string year = "*")
        {
            // A null or empty time, or one that is not three colon-separated parts within range,
            // falls back to midnight every day. "08:30:05" with default arguments gives "5 30 8 *
            // * ? *". Non-numeric parts make Convert.ToInt32 throw rather than fall back.
            if (string.IsNullOrEmpty(time))
                return "0 0 0 * * ? *";
            var spans = time.Split(':');
            if (spans.Length == 3)
            {
                int hour = Convert.ToInt32(spans[0]);
                int min = Convert.ToInt32(spans[1]);
                int sec = Convert.ToInt32(spans[2]);
                if (hour < 24 && min < 60 && sec < 60)
                {
                    return $"{sec} {min} {hour} {day} {month} {weekDays} {year}";
                }
            }
            return "0 0 0 * * ? *";
        }
        /// <summary>
        /// 生成CorN表达式
        /// </summary>
        /// <param name="time">时间</param>
        /// <param name="day">每月几号 没选默认*，2~29/周 8-21/AaBbCc 循环周期</param>
        /// <param name="month">每年几月 没选默认*，5~9/AaBcC  循环周期</param>
        /// <param name="weekDays">1-7代表周几</param>
        /// <returns></returns>
        public static string GeneratCronExpression(TimeSpan time, string day = "*", string month = "*", string weekDays = "?")
        {
            // Uses the same field order with year fixed to "*". Only the Hours, Minutes and
            // Seconds components are read, so the Days part of a longer TimeSpan is dropped.
            return $"{time.Seconds} {time.Minutes} {time.Hours} {day} {month} {weekDays} *";
        }
        /// <summary>
        /// 获取时间
        /// </summary>
        /// <param name="cron"></param>
        /// <returns></returns>
        public static TimeSpan GetGetTimeSpan(string cron)
        {
            // Reads field 2 as hours, field 1 as minutes and field 0 as seconds, so it needs at
            // least three numeric fields; "5 30 8 ..." gives 08:30:05.
            return new TimeSpan(0, Convert.ToInt32(cron.Split(' ')[2]), Convert.ToInt32(cron.Split(' ')[1]), Convert.ToInt32(cron.Split(' ')[0]));
        }
        /// <summary>
        /// Formats the cron's time as "HH:mm:ss", padding each field to two digits, so "0 5 14 * *
        /// ? *" gives "14:05:00". It returns "" when IsCronValid rejects the cron.
        /// </summary>
        public static string GetTimeString(string cron)
        {
            List<string> retList = new List<string>();
            CronExpressionGenerat.IsCronValid(cron, ref retList);
            if (retList != null)
            {
                if (retList[0].Equals("0"))
                    retList[0] = "00";
                else
                {
                    if (Convert.ToInt32(retList[0]) < 10)
                    {
                        retList[0] = "0" + retList[0];
                    }
                }
                if (retList[1].Equals("0"))
                    retList[1] = "00";
                else
                {
                    if (Convert.ToInt32(retList[1]) < 10)
                    {
                        retList[1] = "0" + retList[1];
                    }
                }
                if (retList[2].Equals("0"))
                    retList[2] = "00";
                else
                {
                    if (Convert.ToInt32(retList[2]) < 10)
                    {
                        retList[2] = "0" + retList[2];
                    }
                }
                return retList[2] + ":" + retList[1] + ":" + retList[0];
            }
            return "";

        }
        /// <summary>
        /// 是否是一次性计划
        /// </summary>
        /// <param name="cron"></param>
        /// <returns></returns>
        public static bool IsOnce(string cron)
        {
            List<string> retList = new List<string>();
            IsCronValid(cron, ref retList);
            // A one-off cron is recognised only by having exactly seven fields and a year other
            // than "*", so a six-field cron never counts as one-off.
            if (retList != null && retList.Count == 7 && retList[6] != "*")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否是每天循环计划
        /// </summary>
        /// <param name="cron"></param>
        /// <returns></returns>
        public static bool IsEveryDay(string cron)
        {
            List<string> retList = new List<string>();
            IsCronValid(cron, ref retList);
            // Both day and month must be "*". Weekly crons have a day of "?" and one-off crons
            // have concrete values, so neither matches.
            if (retList != null && retList[3] == "*" && retList[4] == "*")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否是每周循环
        /// </summary>
        /// <param name="cron"></param>
        /// <param name="weekdays"></param>
        /// <returns></returns>
        public static bool IsWeekCheck(string cron, ref bool[] weekdays)
        {
            // The array is reset even when the method returns false, so callers always get seven
            // entries with index 0 for Sunday.
            weekdays = new bool[7];
            List<string> retList = new List<string>();
            IsCronValid(cron, ref retList);
            // A "*" weekday field marks all days. A range such as "2-4" or "MON-WED" is read by
            // its two bounds.
            if (retList != null && retList[5] != "?")
            {
                if(retList[5]=="*")
                {
                    for(int i=0;i<7;i++)
                    {
                        weekdays[i] = true;
                    }
                }
                else if (retList[5].Contains('-'))
                {
                    var bounds = retList[5].Split('-');
                    int startDay = int.TryParse(bounds[0], out int b1) ? b1 : WeekConvertInt(bounds[0]);
                    int endDay = int.TryParse(bounds[1], out int b2) ? b2 : WeekConvertInt(bounds[1]);
                    // "2-4" sets indices 1 to 3, which are Monday to Wednesday in the numbering
                    // where 1 is Sunday.
                    for (int i = startDay - 1; i < endDay; i++)
                    {
                        weekdays[i] = true;
                    }
                }
                // Runs only for day lists; "*" and ranges are handled above.
                else
                {
                    GetSelectDayOfWeek(retList[5].Split(','), weekdays);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否是每月循环
        /// </summary>
        /// <param name="cron"></param>
        /// <param name="monthdays"></param>
        /// <returns></returns>
        public static bool IsMonthCheck(string cron, ref bool[] monthdays)
        {
            // Always replaced with 31 entries, index 0 for day 1, even when the method returns
            // false.
            monthdays = new bool[31];
            List<string> retList = new List<string>();
            IsCronValid(cron, ref retList);
            // The weekday field is not checked here; the monthly form needs a concrete day field
            // and a month of "*".
            if (retList != null && retList[3] != "*" && retList[3] != "?" && retList[4] == "*")
            {
                // "1,15" sets indices 0 and 14.
                GetSelectValue(retList[3].Split(','), monthdays);
                return true;
            }
            return false;
        }
        private static void IsCronValid(string cron, ref List<string> cronlist)
        {
            // The field count is checked only from below. Six fields (no year) or more pass, so
            // callers that index up to field 5 stay within bounds.
            if (string.IsNullOrEmpty(cron) || !cron.Contains(' '))
            {
                cronlist = null;
                return;
            }
            cronlist = cron.Split(' ').ToList();
            if (cronlist.Count < 6)
            {
                cronlist = null;
                return;
            }
        }
        private static void GetSelectDayOfWeek(string[] tempWeekday, bool[] weekdays)
        {
            int length = tempWeekday.Length;
            try
            {

                for (int i = 0; i < length; i++)
                {
                    // Number n maps to index n-1. The first entry that does not parse, such as
                    // "MON", throws, and the catch then redoes the whole list through name lookup.
                    weekdays[Convert.ToInt32(tempWeekday[i]) - 1] = true;
                }
            }
            catch (Exception ex)
            {
                // The fallback maps names such as "MON", and maps unknown names to Sunday.
                for (int i = 0; i < length; i++)
                {
                    weekdays[WeekConvertInt(tempWeekday[i]) - 1] = true;
                }

                NLogHelper.LogError("GetSelectDayOfWeek", ex);
            }
        }
        private static void GetSelectValue(string[] valueList, bool[] monthdays)
        {
            int length = valueList.Length;
            try
            {
                for (int i = 0; i < length; i++)
                {
                    monthdays[Convert.ToInt32(valueList[i]) - 1] = true;
                }
            }
            catch (Exception ex)
            {
                // Entries before the failing one stay set, the rest of the list is skipped, and
                // the method returns normally.
                NLogHelper.LogError("GetSelectValue", ex);
            }
        }
        private static int WeekConvertInt(string str)
        {
            // Names are compared exactly, so only upper-case three-letter abbreviations match.
            if (str == "SUN")
                return 1;
            if (str == "MON")
                return 2;
            if (str == "TUE")
                return 3;
            if (str == "WED")
                return 4;
            if (str == "THU")
                return 5;
            if (str == "FRI")
                return 6;
            if (str == "SAT")
                return 7;
            return 1;
        }
    }
}
