using System;
using System.ComponentModel;
using Brireria.UI.Schedule.View;

namespace Brireria.UI.Schedule.ViewModel
{
    /// <summary>
    /// View model of the schedule page: the shared editor it shows, which gets the login callback used
    /// when the terminal is not logged in.
    /// </summary>
    public class SchedulePageViewModel : INotifyPropertyChanged
    {
        private ScheduleEdit _scheduleEditControl = ScheduleEdit.Instance;

        public event PropertyChangedEventHandler? PropertyChanged;

        public ScheduleEdit ScheduleEditControl
        {
            get => _scheduleEditControl;
            set
            {
                _scheduleEditControl = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ScheduleEditControl)));
            }
        }

        public void SetAction(Action showLogin)
        {
            _scheduleEditControl.ViewModel.ShowLogin = showLogin;
        }
    }
}
