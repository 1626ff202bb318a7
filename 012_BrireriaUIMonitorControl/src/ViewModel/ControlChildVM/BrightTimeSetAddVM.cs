using Brireria.Base.Uitls.Models;
using Brireria.UI.MonitorControl.Models;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    /// <summary>
    /// View model of the repeat editor (BrightTimeSetAddView) embedded in the timing dialogs: the
    /// repeat type, week days, month days and dates of one entry.
    /// </summary>
    public class BrightTimeSetAddVM : ViewModelBase
    {
        private RepeatMode _repeatModeInfo = new RepeatMode();
        public RepeatMode RepeatModeInfo
        {
            get { return _repeatModeInfo; }
            set { SetProperty(ref _repeatModeInfo, value); }
        }
    }
}
