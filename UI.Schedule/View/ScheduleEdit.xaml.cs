using System;
using System.Windows.Controls;
using Brireria.UI.Schedule.ViewModel;

namespace Brireria.UI.Schedule.View
{
    /// <summary>
    /// The schedule editor, one instance shared by every schedule page; created on first use.
    /// </summary>
    public partial class ScheduleEdit : UserControl
    {
        private static ScheduleEdit? _instance;

        public static ScheduleEdit Instance => _instance ??= new ScheduleEdit();

        public static bool IsInstanceCreated => _instance != null;

        public ScheduleEdit()
        {
            InitializeComponent();
            DataContext = ViewModel;
        }

        public ScheduleEditViewModel ViewModel { get; } = new();

        /// <summary>
        /// Jumps from the schedule back to the program page; the device page sets it on every visit.
        /// </summary>
        public Action? SkipProgramPage
        {
            get => ViewModel.SkipProgramPage;
            set => ViewModel.SkipProgramPage = value;
        }
    }
}
