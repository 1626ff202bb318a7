using System;
using System.Windows.Controls;

namespace Brireria.UI.Schedule.View
{
    /// <summary>
    /// The schedule editor, one instance shared by every schedule page; created on first use.
    /// </summary>
    public class ScheduleEdit : UserControl
    {
        private static ScheduleEdit? _instance;

        public static ScheduleEdit Instance => _instance ??= new ScheduleEdit();

        public static bool IsInstanceCreated => _instance != null;

        /// <summary>
        /// Jumps from the schedule back to the program page; the device page sets it on every visit.
        /// </summary>
        public Action? SkipProgramPage { get; set; }
    }
}
