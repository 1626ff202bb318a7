/*
 * Holds which days a schedule repeats on as arrays of flags, each exposed through its own bool
 * property for binding. DaySelect owns the array, raises a change notification only when a flag
 * really changes, and clones by copying the flags into a fresh instance of the same subclass.
 * WeekSelect uses seven slots starting on Sunday; MonthSelect uses 31 slots for days 1 to 31.
 * Nothing here stops a month selection from including a day that a given month lacks, such as the
 * 31st in a 30-day month.
 */
using System;
using System.Runtime.CompilerServices;
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Common.Model
{
    /// <summary>
    /// 定时计划的重复日期选择：每周的哪几天、每月的哪几号。
    /// </summary>
    public static class CommonDate
    {
        /// <summary>
        /// 按序号记录选中日期的重复日期选择
        /// </summary>
        public abstract class DaySelect<T> : ViewModelBase, ICloneable where T : DaySelect<T>, new()
        {
            /// <summary>
            /// One flag per slot; the subclass constructor fixes the length, so an index outside 0
            /// to count-1 throws.
            /// </summary>
            protected readonly bool[] _days;

            protected DaySelect(int count)
            {
                _days = new bool[count];
            }

            /// <summary>
            /// CallerMemberName supplies the calling property's name, so each property setter
            /// raises PropertyChanged for itself. Assigning the value a slot already holds raises
            /// nothing.
            /// </summary>
            protected void Set(int index, bool value, [CallerMemberName] string propertyName = null)
            {
                if (_days[index] == value)
                {
                    return;
                }

                _days[index] = value;
                RaisePropertyChanged(propertyName);
            }

            /// <summary>
            /// The constraint T : DaySelect&lt;T&gt;, new() lets Clone create the real subclass,
            /// whose constructor sizes the array to match. Clone can then fill that array directly.
            /// The clone gets its own array, so ticking a day on the copy leaves the original
            /// untouched.
            /// </summary>
            public object Clone()
            {
                var copy = new T();
                Array.Copy(_days, copy._days, _days.Length);
                return copy;
            }
        }

        /// <summary>
        /// 每周重复时选中的星期（周日到周六）
        /// </summary>
        public class WeekSelect : DaySelect<WeekSelect>
        {
            /// <summary>
            /// Slot 0 is Sunday through slot 6 Saturday, the same numbering as System.DayOfWeek.
            /// </summary>
            public WeekSelect() : base(7)
            {
            }

            public bool IsCheckedSun { get => _days[0]; set => Set(0, value); }

            public bool IsCheckedMon { get => _days[1]; set => Set(1, value); }

            public bool IsCheckedTue { get => _days[2]; set => Set(2, value); }

            public bool IsCheckedWed { get => _days[3]; set => Set(3, value); }

            public bool IsCheckedThu { get => _days[4]; set => Set(4, value); }

            public bool IsCheckedFri { get => _days[5]; set => Set(5, value); }

            public bool IsCheckedSat { get => _days[6]; set => Set(6, value); }
        }

        /// <summary>
        /// 每月重复时选中的日期（1 号到 31 号）
        /// </summary>
        public class MonthSelect : DaySelect<MonthSelect>
        {
            /// <summary>
            /// A day's slot is its number minus one: IsNo15Selected reads _days[14].
            /// </summary>
            public MonthSelect() : base(31)
            {
            }

            public bool IsNo1Selected { get => _days[0]; set => Set(0, value); }

            public bool IsNo2Selected { get => _days[1]; set => Set(1, value); }

            public bool IsNo3Selected { get => _days[2]; set => Set(2, value); }

            public bool IsNo4Selected { get => _days[3]; set => Set(3, value); }

            public bool IsNo5Selected { get => _days[4]; set => Set(4, value); }

            public bool IsNo6Selected { get => _days[5]; set => Set(5, value); }

            public bool IsNo7Selected { get => _days[6]; set => Set(6, value); }

            public bool IsNo8Selected { get => _days[7]; set => Set(7, value); }

            public bool IsNo9Selected { get => _days[8]; set => Set(8, value); }

            public bool IsNo10Selected { get => _days[9]; set => Set(9, value); }

            public bool IsNo11Selected { get => _days[10]; set => Set(10, value); }

            public bool IsNo12Selected { get => _days[11]; set => Set(11, value); }

            public bool IsNo13Selected { get => _days[12]; set => Set(12, value); }

            public bool IsNo14Selected { get => _days[13]; set => Set(13, value); }

            public bool IsNo15Selected { get => _days[14]; set => Set(14, value); }

            public bool IsNo16Selected { get => _days[15]; set => Set(15, value); }

            public bool IsNo17Selected { get => _days[16]; set => Set(16, value); }

            public bool IsNo18Selected { get => _days[17]; set => Set(17, value); }

            public bool IsNo19Selected { get => _days[18]; set => Set(18, value); }

            public bool IsNo20Selected { get => _days[19]; set => Set(19, value); }

            public bool IsNo21Selected { get => _days[20]; set => Set(20, value); }

            public bool IsNo22Selected { get => _days[21]; set => Set(21, value); }

            public bool IsNo23Selected { get => _days[22]; set => Set(22, value); }

            public bool IsNo24Selected { get => _days[23]; set => Set(23, value); }

            public bool IsNo25Selected { get => _days[24]; set => Set(24, value); }

            public bool IsNo26Selected { get => _days[25]; set => Set(25, value); }

            public bool IsNo27Selected { get => _days[26]; set => Set(26, value); }

            public bool IsNo28Selected { get => _days[27]; set => Set(27, value); }

            public bool IsNo29Selected { get => _days[28]; set => Set(28, value); }

            public bool IsNo30Selected { get => _days[29]; set => Set(29, value); }

            public bool IsNo31Selected { get => _days[30]; set => Set(30, value); }
        }
    }
}
