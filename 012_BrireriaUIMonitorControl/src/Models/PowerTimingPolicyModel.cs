/*
 * Bindable model of one power timing policy. It holds start and end times as both TimeSpan and
 * text, an enable flag for each, the power entry it targets, a repeat mode with display text,
 * validity dates, and week and month day selections. Setting BeginTime or EndTime rewrites the
 * matching text property. Setting RepeatType rebuilds RepeatWay from the current week or month
 * selection. Because RepeatWay is rebuilt only when RepeatType is set, WeekSelect and MonthSelect
 * must be filled first for the text to match them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.Model;
using Brireria.UI.MonitorControl.DataConvert;

namespace Brireria.UI.MonitorControl.Models
{
    /// <summary>
    /// 时间实体数据
    /// </summary>
    public class PowerTimingPolicyModel : ViewModelBase, ICloneable
    {
        /// <summary>
        /// Initializer order matters. StartTime and CloseTime are copied, then overwritten by the
        /// BeginTime and EndTime setters, so the copy ends up with the string forms of the
        /// TimeSpans. RepeatType runs SetRepeatStr against the constructor's fresh selections, but
        /// RepeatWay is copied right after and replaces that text. WeekSelect and MonthSelect are
        /// cloned last rather than shared.
        /// </summary>
        public object Clone()
        {
            return new PowerTimingPolicyModel
            {
                Index = this.Index,
                IsChecked = this.IsChecked,
                StartTime = this.StartTime,
                BeginTime = this.BeginTime,
                IsEnableBeginTime = this.IsEnableBeginTime,
                CloseTime = this.CloseTime,
                EndTime = this.EndTime,
                IsEnableEndTime = this.IsEnableEndTime,
                CommandTypeIndex = this.CommandTypeIndex,
                ShowIcon = this.ShowIcon,
                PowerName = this.PowerName,
                PowerType = this.PowerType,
                RepeatType = this.RepeatType,
                RepeatWay = this.RepeatWay,
                IsUsed = this.IsUsed,
                Flag = this.Flag,
                EffectDate = this.EffectDate,
                StartDate = this.StartDate,
                EndDate = this.EndDate,
                IsPermanent = this.IsPermanent,
                WeekSelect = (CommonDate.WeekSelect)this.WeekSelect.Clone(),
                MonthSelect = (CommonDate.MonthSelect)this.MonthSelect.Clone()
            };
        }

        private int _index;
        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                SetProperty(ref _index, value);
            }
        }

        private bool _isChecked;
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                SetProperty(ref _isChecked, value);
            }
        }

        /// <summary>
        /// Text form of BeginTime. It starts null and is kept in step only when BeginTime is
        /// assigned; setting it directly does not change BeginTime.
        /// </summary>
        private string _startTime;
        public string StartTime
        {
            get { return _startTime; }
            set { SetProperty(ref _startTime, value); }
        }


        private TimeSpan _begin;
        public TimeSpan BeginTime
        {
            get { return _begin; }
            set { 
                // After the TimeSpan is stored, StartTime gets its constant-format text; for
                // example, 7 hours 5 minutes gives "07:05:00".
                SetProperty(ref _begin, value);
                StartTime = value.ToString();
            }
        }

        private bool _isEnableBeginTime;
        public bool IsEnableBeginTime
        {
            get { return _isEnableBeginTime; }
            set { SetProperty(ref _isEnableBeginTime, value); }
        }

        private string _closeTime;
        public string CloseTime
        {
            get { return _closeTime; }
            set { SetProperty(ref _closeTime, value); }
        }

        private TimeSpan _end;
        public TimeSpan EndTime
        {
            get { return _end; }
            set {
                // Same pairing as BeginTime: EndTime drives CloseTime, but not the other way
                // round.
                SetProperty(ref _end, value);
                CloseTime = value.ToString();
            }
        }

        private bool _isEnableEndTime;
        public bool IsEnableEndTime
        {
            get { return _isEnableEndTime; }
            set { SetProperty(ref _isEnableEndTime, value); }
        }

        /// <summary>
        /// 记录的是，设备（型号中的某个电源控制项）行数。从0开始。
        /// </summary>
        private int _commandTypeIndex;
        public int CommandTypeIndex
        {
            get
            {
                return _commandTypeIndex;
            }
            set
            {
                SetProperty(ref _commandTypeIndex, value);
            }
        }

        private bool _showIcon;
        public bool ShowIcon
        {
            get
            {
                return _showIcon;
            }
            set
            {
                SetProperty(ref _showIcon, value);
            }
        }

        private string _powerName;
        public string PowerName
        {
            get
            {
                return _powerName;
            }
            set
            {
                SetProperty(ref _powerName, value);
            }
        }

        private int _powerType;
        public int PowerType
        {
            get
            {
                return _powerType;
            }
            set
            {
                SetProperty(ref _powerType, value);
            }
        }

        private RepeatEnum _repeatType;
        public RepeatEnum RepeatType
        {
            get
            {
                return _repeatType;
            }
            set
            {
                SetProperty(ref _repeatType, value);
                // Runs after the field is stored, because SetRepeatStr reads _repeatType together
                // with the current week and month selections.
                SetRepeatStr();
            }
        }

        private string _repeatWay;
        /// <summary>
        /// 使用界面显示（周几/每月几号）
        /// </summary>
        public string RepeatWay
        {
            get
            {
                return _repeatWay;
            }
            set
            {
                SetProperty(ref _repeatWay, value);
            }
        }

        /// <summary>
        /// Nothing in this class sets it, so a new policy starts with IsUsed false.
        /// </summary>
        private bool _isUsed;
        /// <summary>
        /// 标记这个时间实体是否启用
        /// </summary>
        public bool IsUsed
        {
            get { return _isUsed; }
            set { SetProperty(ref _isUsed, value); }
        }

        /// <summary>
        /// 选择日/周/月模式下的标志
        /// 是否有效，[Y,startDate,endDate,*]
        /// 是否永久有效，Y/N
        /// </summary>
        private string _flag;
        public string Flag
        {
            get { return _flag; }
            set { SetProperty(ref _flag, value); }
        }

        /// <summary>
        /// 选择日/周/月模式下的有效日期
        /// n记录为“无”，d记录天数，m记录月份
        /// </summary>
        private string? _effectDate;
        public string EffectDate
        {
            get { return _effectDate; }
            set { SetProperty(ref _effectDate, value); }
        }
        private string? _startDate;
        /// <summary>
        /// 开始日期
        /// </summary>
        public string StartDate
        {
            get { return _startDate; }
            set { SetProperty(ref _startDate, value); }
        }
        private string? _endDate;
        /// <summary>
        /// 结束日期
        /// </summary>
        public string EndDate
        {
            get { return _endDate; }
            set { SetProperty(ref _endDate, value); }
        }
        private bool isPermanent;
        /// <summary>
        /// 是否永久有效
        /// </summary>
        public bool IsPermanent 
        { 
            get { return isPermanent; } 
            set { SetProperty(ref isPermanent, value); }
        }

        /// <summary>
        /// Creates fresh week and month selections, so SetWeekStr, SetMonthStr and Clone find
        /// non-null selections unless a caller later assigns null. String fields start null and
        /// IsUsed starts false.
        /// </summary>
        public PowerTimingPolicyModel()
        {
            WeekSelect = new CommonDate.WeekSelect();
            MonthSelect = new CommonDate.MonthSelect();


        }

        /// <summary>
        /// 记录重复模式被选中的情况，与重复模式下面 TimeComboBoxConverter 对应
        /// </summary>
        private CommonDate.WeekSelect _weekSelect;
        public CommonDate.WeekSelect WeekSelect
        {
            get
            {
                return _weekSelect;
            }
            set
            {
                // Replacing the selection does not call SetRepeatStr, so RepeatWay keeps its old
                // text until RepeatType is set again.
                SetProperty(ref _weekSelect, value);
            }
        }

        /// <summary>
        /// 记录重复模式被选中的情况，与重复模式下面 TimeComboBoxConverter 对应
        /// </summary>
        private CommonDate.MonthSelect _monthSelect;
        public CommonDate.MonthSelect MonthSelect
        {
            get
            {
                return _monthSelect;
            }
            set
            {
                SetProperty(ref _monthSelect, value);
            }
        }
        /// <summary>
        /// 设置重复模式下的子项内容，决定显示文本
        /// </summary>
        private void SetRepeatStr()
        {
            string strTemp;

            // The base text comes from RepeatConvert for the current mode. Weekly and monthly
            // modes append the selected days in brackets, while no-repeat, daily and any other
            // value use the base text alone. Example: weekly with Monday and Friday checked gives
            // the weekly text, then "(", the week label, the localized Monday and Friday names
            // joined by a comma, and ")".
            strTemp = RepeatConvert.GetRepeatStr(_repeatType);
            //"无", "每日", "每周", "每月"
            switch (_repeatType)
            {
                case RepeatEnum.NoRepeat:           //"无"
                case RepeatEnum.RepeatEveryDay:     //"每日"
                    {
                        this.RepeatWay = strTemp;
                        break;
                    }

                case RepeatEnum.RepeatEveryWeek:     //"每周"
                    {
                        this.RepeatWay = strTemp + SetWeekStr();
                        break;
                    }

                case RepeatEnum.RepeatEveryMonth:     //"每月"
                    {
                        this.RepeatWay = strTemp + SetMonthStr();
                        break;
                    }

                default:
                    {
                        this.RepeatWay = strTemp;
                        break;
                    }
            }
        }

        /// <summary>
        /// 记录选中了"每周"中的哪几天
        /// </summary>
        /// <returns>显示相应提示</returns>
        private string SetWeekStr()
        {
            // Days are appended in Monday-to-Sunday order, each followed by a comma, and TrimEnd
            // then drops the trailing commas.
            string strTemp = "";
            //一、二、三、四、五、六、日
            strTemp += _weekSelect.IsCheckedMon ? ResourceDictionaryManager.GetResource("Control_Monday") + "," : "";
            strTemp += _weekSelect.IsCheckedTue ? ResourceDictionaryManager.GetResource("Control_Tuesday") + "," : "";
            strTemp += _weekSelect.IsCheckedWed ? ResourceDictionaryManager.GetResource("Control_Wednesday") + "," : "";
            strTemp += _weekSelect.IsCheckedThu ? ResourceDictionaryManager.GetResource("Control_Thursday") + "," : "";
            strTemp += _weekSelect.IsCheckedFri ? ResourceDictionaryManager.GetResource("Control_Friday") + "," : "";
            strTemp += _weekSelect.IsCheckedSat ? ResourceDictionaryManager.GetResource("Control_Saturday") + "," : "";
            strTemp += _weekSelect.IsCheckedSun ? ResourceDictionaryManager.GetResource("Control_Sunday") + "," : "";

            strTemp = strTemp.TrimEnd(',');
            // With no day checked the result is empty, so RepeatWay shows only the weekly base
            // text with no brackets.
            if (strTemp == string.Empty)
                return strTemp;

            // The week label is joined directly to the day list with no separator.
            return "(" + ResourceDictionaryManager.GetResource("Control_Week") + strTemp + ")";
        }

        /// <summary>
        /// 记录选中了"每月"中的哪几天，_monthSelect.IsNo*Selected
        /// </summary>
        /// <returns>显示相应提示</returns>
        private string SetMonthStr()
        {
            List<string> strList = new List<string>();
            // Days are read by reflection from properties named IsNo1Selected through
            // IsNo31Selected on the selection's runtime type. A day whose property is missing or
            // returns null is skipped.
            Type t = _monthSelect.GetType();
            for (int i = 1; i <= 31; i++)
            {
                PropertyInfo pInfo = t.GetProperty($"IsNo{i}Selected");
                object objValue = pInfo?.GetValue(_monthSelect);

                // objValue is also null when the property is missing, so that case is skipped here
                // too. A found value is unboxed as bool.
                if (pInfo != null && objValue != null && (bool)objValue == true)
                {
                    strList.Add($"{i}");
                }
            }
            if (!strList.Any())
            {
                return string.Empty;
            }
            // Example: days 1, 15 and 31 selected gives "(1,15,31)". With no day selected an empty
            // string is returned, leaving only the monthly base text.
            return $"({string.Join(",", strList)})";
        }

    }
}
