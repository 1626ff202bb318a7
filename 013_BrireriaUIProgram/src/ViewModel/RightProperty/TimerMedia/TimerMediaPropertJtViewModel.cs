using Brireria.UI.Program.qt;

namespace Brireria.UI.Program.ViewModel.RightProperty.TimerMedia
{
    /// <summary>
    /// The timer property view model.
    /// </summary>
    public class TimerMediaPropertJtViewModel : TimerMediaPropertBaseViewModel
    {
        public TimerMediaPropertJtViewModel()
        {
            IsJt = true;
        }
    }
}
