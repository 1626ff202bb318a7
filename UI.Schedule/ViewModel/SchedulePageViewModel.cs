using System;
using System.ComponentModel;
using Brireria.UI.Schedule.View;

namespace Brireria.UI.Schedule.ViewModel
{
    /// <summary>
    /// View model of the schedule page: the shared editor it shows and the login callback used when
    /// the terminal asks for a login.
    /// </summary>
    public class SchedulePageViewModel : INotifyPropertyChanged
    {
        private ScheduleEdit _scheduleEditControl = ScheduleEdit.Instance;
        private Action? _showLogin;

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
            _showLogin = showLogin;
        }
    }
}
