/*
 * Page whose MonitorHomeSettingDetailsViewModel is attached through the InjectViewModel attribute,
 * while the code-behind only loads its XAML.
 */
using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.Home;

namespace Brireria.UI.MonitorControl.View.Home
{
    [InjectViewModel(typeof(MonitorHomeSettingDetailsViewModel))]
    public partial class MonitorHomeSettingDetailsView : LifecyclePage
    {
        public MonitorHomeSettingDetailsView()
        {
            InitializeComponent();
        }
    }
}
