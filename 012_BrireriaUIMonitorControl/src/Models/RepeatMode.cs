/*
 * Holds the repeat settings of a schedule entry: a repeat type index and list, a start, an
 * optional end, an execution time, seven weekday flags and thirty-one day-of-month flags. Every
 * setter calls RaisePropertyChanged and then CallbackAction with this instance, so an owner gets a
 * callback on each assignment, whether or not the value changed. The start setter rejects a start
 * later than a set end, and the end setter rejects an end earlier than the start, each by
 * restoring the prior value. When RepeatTypeIndex is 0 the end is copied from each new start.
 * VaildWeekDay and VaildMonthDay make sure at least one weekday or day flag is set, defaulting to
 * today.
 */
using System;
using System.Collections.Generic;
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.MonitorControl.Models
{
    public class RepeatMode : ViewModelBase
    {
        /// <summary>
        /// Called with this instance after each property change below, and a null value means no
        /// callback runs. Assigning it does not itself trigger a call. With index 0, one start
        /// assignment calls it twice, once from the end setter it invokes and once at its own end.
        /// </summary>
        public Action<RepeatMode> CallbackAction { get; set; }
        private int _repeatTypeIndex;
        /// <summary>
        /// Compared with 0 in the start setter only. Changing the index does not touch the dates,
        /// so the start-end coupling for index 0 applies from the next start assignment.
        /// </summary>
        public int RepeatTypeIndex
        {
            get => _repeatTypeIndex;
            set
            {
                _repeatTypeIndex = value;
                RaisePropertyChanged(nameof(RepeatTypeIndex));
                // The callback runs after the notification, so a handler reading the properties
                // sees the new index.
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// Starts as an empty list; this class never reads its contents.
        /// </summary>
        private List<string> _repeatType = new List<string>();
        /// <summary>
        /// Replacing the list raises the notification and callback; adding to or removing from the
        /// existing list does neither.
        /// </summary>
        public List<string> RepeatType
        {
            get => _repeatType;
            set
            {
                _repeatType = value;
                RaisePropertyChanged(nameof(RepeatType));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// Start value held before the most recent differing start assignment, used to restore the
        /// start when a new one lies after the end.
        /// </summary>
        private DateTime _originalStartDateTime = DateTime.Now;
        /// <summary>
        /// Both start fields begin at the local construction time, so the first differing start
        /// assignment saves that time as the rollback value.
        /// </summary>
        private DateTime _effectiveStartDateTime = DateTime.Now;

        /// <summary>
        /// Setter order matters: save the previous start, store and announce the new one, then
        /// apply the index-0 coupling or the end check, and finally call the callback.
        /// </summary>
        public DateTime EffectiveStartDateTime
        {
            get => _effectiveStartDateTime;
            set
            {
                if (_effectiveStartDateTime != value)
                {
                    // Only a real change overwrites the saved previous start, so assigning the
                    // same value twice keeps the older value available for rollback.
                    _originalStartDateTime = _effectiveStartDateTime;
                }

                // The new start is stored and announced before validation; if it is rolled back,
                // listeners first see the rejected value and then the restored one.
                _effectiveStartDateTime = value;
                RaisePropertyChanged(nameof(EffectiveStartDateTime));
                // With index 0 the end is set equal to the start through the EffectiveEndDateTime
                // setter, which raises its own notification and callback. For example, setting the
                // start to the 5th makes the end the 5th, and the start check in that setter
                // passes because the two are equal.
                if (_repeatTypeIndex == 0)
                {
                    EffectiveEndDateTime = _effectiveStartDateTime;
                }
                else
                {
                    // With an end date set, a start later than the end is rejected by restoring
                    // the previous start; for example start 10th, end 12th, then start set to 15th
                    // keeps the 10th. The restored value is announced again so bindings show it.
                    if (_effectiveEndDateTime.HasValue && _effectiveStartDateTime > _effectiveEndDateTime)
                    {
                        _effectiveStartDateTime = _originalStartDateTime;
                        RaisePropertyChanged(nameof(EffectiveStartDateTime));
                    }
                    else if (EffectiveEndDateTime < EffectiveStartDateTime)
                    {
                        EffectiveEndDateTime = _effectiveStartDateTime;
                    }
                }
                // Called even when the start was just rolled back, so the owner is also told about
                // rejected assignments.
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// Null is accepted without any check against the start.
        /// </summary>
        private DateTime? _effectiveEndDateTime;
        public DateTime? EffectiveEndDateTime
        {
            get => _effectiveEndDateTime;
            set
            {
                // As with the start, only a differing value replaces the saved previous end.
                if (_effectiveEndDateTime != value)
                {
                    _originalEndDateTime = _effectiveEndDateTime;
                }

                // Stored before validation, but unlike the start setter no notification is raised
                // until after the check, so listeners see only the final end.
                _effectiveEndDateTime = value;
                if (_effectiveEndDateTime != null)
                {
                    // An end before the start is rejected by restoring the previous end. For
                    // example, with start 10th and end 12th, setting the end to the 8th saves the
                    // 12th, stores the 8th, sees 10th > 8th and puts back the 12th. If the
                    // previous end was null, the end returns to null.
                    if(_effectiveStartDateTime > _effectiveEndDateTime)
                    {
                        _effectiveEndDateTime = _originalEndDateTime;
                    }
                }
                // Raised after any rollback, so bindings show the restored value rather than the
                // rejected one.
                RaisePropertyChanged(nameof(EffectiveEndDateTime));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// Initialised to the local time at construction, like the start.
        /// </summary>
        private DateTime _executioDateTime = DateTime.Now;
        /// <summary>
        /// Previous end, null when no end had been set before; only the EffectiveEndDateTime setter
        /// reads or writes it.
        /// </summary>
        private DateTime? _originalEndDateTime;

        /// <summary>
        /// The execution time is stored and announced without any check against the start or end.
        /// </summary>
        public DateTime ExecutioDateTime
        {
            get => _executioDateTime;
            set
            {
                _executioDateTime = value;
                RaisePropertyChanged(nameof(ExecutioDateTime));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 周一
        /// </summary>
        private bool _week1;
        /// <summary>
        /// Week1 to Week7 stand for Monday to Sunday, as SetCurrentWeekDay maps them. Each flag is
        /// independent, and setting one clears no other, so several weekdays can be selected at
        /// once.
        /// </summary>
        public bool Week1
        {
            get => _week1;
            set
            {
                // No equality check is made: assigning the current value still raises the
                // notification and calls the callback. The same holds for every week and day flag
                // below.
                _week1 = value;
                RaisePropertyChanged(nameof(Week1));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 周二
        /// </summary>
        private bool _week2;
        public bool Week2
        {
            get => _week2;
            set
            {
                _week2 = value;
                RaisePropertyChanged(nameof(Week2));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 周三
        /// </summary>
        private bool _week3;
        public bool Week3
        {
            get => _week3;
            set
            {
                _week3 = value;
                RaisePropertyChanged(nameof(Week3));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 周四
        /// </summary>
        private bool _week4;
        public bool Week4
        {
            get => _week4;
            set
            {
                _week4 = value;
                RaisePropertyChanged(nameof(Week4));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 周五
        /// </summary>
        private bool _week5;
        public bool Week5
        {
            get => _week5;
            set
            {
                _week5 = value;
                RaisePropertyChanged(nameof(Week5));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 周六
        /// </summary>
        private bool _week6;
        public bool Week6
        {
            get => _week6;
            set
            {
                _week6 = value;
                RaisePropertyChanged(nameof(Week6));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 周日
        /// </summary>
        private bool _week7;
        /// <summary>
        /// Sunday is the seventh flag even though DayOfWeek.Sunday has the value 0, so the flag
        /// number cannot be taken from the enum's integer value.
        /// </summary>
        public bool Week7
        {
            get => _week7;
            set
            {
                _week7 = value;
                RaisePropertyChanged(nameof(Week7));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 1日
        /// </summary>
        private bool _data1;
        /// <summary>
        /// Data1 to Data31 are day-of-month flags, independent of each other and of the weekday
        /// flags. Choosing a day clears no weekday flag, and choosing a weekday clears no day flag.
        /// </summary>
        public bool Data1
        {
            get => _data1;
            set
            {
                _data1 = value;
                RaisePropertyChanged(nameof(Data1));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 2日
        /// </summary>
        private bool _data2;
        public bool Data2
        {
            get => _data2;
            set
            {
                _data2 = value;
                RaisePropertyChanged(nameof(Data2));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 3日
        /// </summary>
        private bool _data3;
        public bool Data3
        {
            get => _data3;
            set
            {
                _data3 = value;
                RaisePropertyChanged(nameof(Data3));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 4日
        /// </summary>
        private bool _data4;
        public bool Data4
        {
            get => _data4;
            set
            {
                _data4 = value;
                RaisePropertyChanged(nameof(Data4));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 5日
        /// </summary>
        private bool _data5;
        public bool Data5
        {
            get => _data5;
            set
            {
                _data5 = value;
                RaisePropertyChanged(nameof(Data5));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 6日
        /// </summary>
        private bool _data6;
        public bool Data6
        {
            get => _data6;
            set
            {
                _data6 = value;
                RaisePropertyChanged(nameof(Data6));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 7日
        /// </summary>
        private bool _data7;
        public bool Data7
        {
            get => _data7;
            set
            {
                _data7 = value;
                RaisePropertyChanged(nameof(Data7));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 8日
        /// </summary>
        private bool _data8;
        public bool Data8
        {
            get => _data8;
            set
            {
                _data8 = value;
                RaisePropertyChanged(nameof(Data8));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 9日
        /// </summary>
        private bool _data9;
        public bool Data9
        {
            get => _data9;
            set
            {
                _data9 = value;
                RaisePropertyChanged(nameof(Data9));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 10日
        /// </summary>
        private bool _data10;
        public bool Data10
        {
            get => _data10;
            set
            {
                _data10 = value;
                RaisePropertyChanged(nameof(Data10));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 11日
        /// </summary>
        private bool _data11;
        public bool Data11
        {
            get => _data11;
            set
            {
                _data11 = value;
                RaisePropertyChanged(nameof(Data11));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 12日
        /// </summary>
        private bool _data12;
        public bool Data12
        {
            get => _data12;
            set
            {
                _data12 = value;
                RaisePropertyChanged(nameof(Data12));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 13日
        /// </summary>
        private bool _data13;
        public bool Data13
        {
            get => _data13;
            set
            {
                _data13 = value;
                RaisePropertyChanged(nameof(Data13));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 14日
        /// </summary>
        private bool _data14;
        public bool Data14
        {
            get => _data14;
            set
            {
                _data14 = value;
                RaisePropertyChanged(nameof(Data14));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 15日
        /// </summary>
        private bool _data15;
        public bool Data15
        {
            get => _data15;
            set
            {
                _data15 = value;
                RaisePropertyChanged(nameof(Data15));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 16日
        /// </summary>
        private bool _data16;
        public bool Data16
        {
            get => _data16;
            set
            {
                _data16 = value;
                RaisePropertyChanged(nameof(Data16));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 17日
        /// </summary>
        private bool _data17;
        public bool Data17
        {
            get => _data17;
            set
            {
                _data17 = value;
                RaisePropertyChanged(nameof(Data17));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 18日
        /// </summary>
        private bool _data18;
        public bool Data18
        {
            get => _data18;
            set
            {
                _data18 = value;
                RaisePropertyChanged(nameof(Data18));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 19日
        /// </summary>
        private bool _data19;
        public bool Data19
        {
            get => _data19;
            set
            {
                _data19 = value;
                RaisePropertyChanged(nameof(Data19));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 20日
        /// </summary>
        private bool _data20;
        public bool Data20
        {
            get => _data20;
            set
            {
                _data20 = value;
                RaisePropertyChanged(nameof(Data20));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 21日
        /// </summary>
        private bool _data21;
        public bool Data21
        {
            get => _data21;
            set
            {
                _data21 = value;
                RaisePropertyChanged(nameof(Data21));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 22日
        /// </summary>
        private bool _data22;
        public bool Data22
        {
            get => _data22;
            set
            {
                _data22 = value;
                RaisePropertyChanged(nameof(Data22));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 23日
        /// </summary>
        private bool _data23;
        public bool Data23
        {
            get => _data23;
            set
            {
                _data23 = value;
                RaisePropertyChanged(nameof(Data23));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 24日
        /// </summary>
        private bool _data24;
        public bool Data24
        {
            get => _data24;
            set
            {
                _data24 = value;
                RaisePropertyChanged(nameof(Data24));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 25日
        /// </summary>
        private bool _data25;
        public bool Data25
        {
            get => _data25;
            set
            {
                _data25 = value;
                RaisePropertyChanged(nameof(Data25));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 26日
        /// </summary>
        private bool _data26;
        public bool Data26
        {
            get => _data26;
            set
            {
                _data26 = value;
                RaisePropertyChanged(nameof(Data26));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 27日
        /// </summary>
        private bool _data27;
        public bool Data27
        {
            get => _data27;
            set
            {
                _data27 = value;
                RaisePropertyChanged(nameof(Data27));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 28日
        /// </summary>
        private bool _data28;
        public bool Data28
        {
            get => _data28;
            set
            {
                _data28 = value;
                RaisePropertyChanged(nameof(Data28));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 29日
        /// </summary>
        private bool _data29;
        /// <summary>
        /// Flags 29 to 31 can be set regardless of month length; nothing in this class checks
        /// whether the chosen day exists in a given month.
        /// </summary>
        public bool Data29
        {
            get => _data29;
            set
            {
                _data29 = value;
                RaisePropertyChanged(nameof(Data29));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 30日
        /// </summary>
        private bool _data30;
        public bool Data30
        {
            get => _data30;
            set
            {
                _data30 = value;
                RaisePropertyChanged(nameof(Data30));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// 31日
        /// </summary>
        private bool _data31;
        /// <summary>
        /// Last day flag; SetCurrentDay sets it only for day 31.
        /// </summary>
        public bool Data31
        {
            get => _data31;
            set
            {
                _data31 = value;
                RaisePropertyChanged(nameof(Data31));
                CallbackAction?.Invoke(this);
            }
        }

        /// <summary>
        /// Ensures at least one weekday is selected. With none set, today's local weekday is turned
        /// on, for example Wednesday sets Week3; with any set, nothing changes. The assignment goes
        /// through the property, so it raises the notification and the callback.
        /// </summary>
        public void VaildWeekDay()
        {
            if (!IsWeekSelect())
            {
                SetCurrentWeekDay(DateTime.Now.DayOfWeek);
            }
        }

        /// <summary>
        /// The same rule applies to the day-of-month flags. With none set, today's local day is
        /// turned on, for example the 31st sets Data31; otherwise nothing changes.
        /// </summary>
        public void VaildMonthDay()
        {
            if (!IsMonthSelect())
            {
                SetCurrentDay(DateTime.Now.Day);
            }
        }

        /// <summary>
        /// True when any of the 31 day flags is set; it reads through the getters, which have no
        /// side effects.
        /// </summary>
        private bool IsMonthSelect()
        {
            if (Data1 || Data2 || Data3 || Data4 || Data5 || Data6 || Data7 || Data8 || Data9 || Data10 || Data11 || Data12 || Data13 || Data14 || Data15 || Data16 || Data17 || Data18 || Data19 || Data20 || Data21 || Data22 || Data23 || Data24 || Data25 || Data26 || Data27 || Data28 || Data29 || Data30 || Data31)
                return true;
            else
                return false;
        }

        /// <summary>
        /// True when any of the seven weekday flags is set.
        /// </summary>
        private bool IsWeekSelect()
        {
            if (Week1 || Week2 || Week3 || Week4 || Week5 || Week6 || Week7)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Maps DayOfWeek to the Monday-first flags. The default branch is reached only by values
        /// outside the seven named days, which DateTime.Now.DayOfWeek never yields.
        /// </summary>
        private void SetCurrentWeekDay(DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    Week1 = true; break;
                case DayOfWeek.Tuesday:
                    Week2 = true; break;
                case DayOfWeek.Wednesday:
                    Week3 = true; break;
                case DayOfWeek.Thursday:
                    Week4 = true; break;
                case DayOfWeek.Friday:
                    Week5 = true; break;
                case DayOfWeek.Saturday:
                    Week6 = true; break;
                case DayOfWeek.Sunday:
                    Week7 = true; break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets exactly one flag for days 1 to 31, and other values fall to the default and change
        /// nothing. From VaildMonthDay the day is always 1 to 31, so one flag is always set there.
        /// </summary>
        private void SetCurrentDay(int day)
        {
            switch (day)
            {
                case 1:
                    Data1 = true; break;
                case 2:
                    Data2 = true; break;
                case 3:
                    Data3 = true; break;
                case 4:
                    Data4 = true; break;
                case 5:
                    Data5 = true; break;
                case 6:
                    Data6 = true; break;
                case 7:
                    Data7 = true; break;
                case 8:
                    Data8 = true; break;
                case 9:
                    Data9 = true; break;
                case 10:
                    Data10 = true; break;
                case 11:
                    Data11 = true; break;
                case 12:
                    Data12 = true; break;
                case 13:
                    Data13 = true; break;
                case 14:
                    Data14 = true; break;
                case 15:
                    Data15 = true; break;
                case 16:
                    Data16 = true; break;
                case 17:
                    Data17 = true; break;
                case 18:
                    Data18 = true; break;
                case 19:
                    Data19 = true; break;
                case 20:
                    Data20 = true; break;
                case 21:
                    Data21 = true; break;
                case 22:
                    Data22 = true; break;
                case 23:
                    Data23 = true; break;
                case 24:
                    Data24 = true; break;
                case 25:
                    Data25 = true; break;
                case 26:
                    Data26 = true; break;
                case 27:
                    Data27 = true; break;
                case 28:
                    Data28 = true; break;
                case 29:
                    Data29 = true; break;
                case 30:
                    Data30 = true; break;
                case 31:
                    Data31 = true; break;
                default:
                    break;
            }
        }


    }
}
