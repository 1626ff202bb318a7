/*
 * Lets a detail view attach its view model from named parameters, returning success.
 */
namespace Brireria.UI.MonitorControl.ViewModel.Home
{
    public interface ISettingDetailControlView
    {
        bool AttachViewModel(Dictionary<string, object> parameter);
    }
}
