/*
 * A page that only builds its XAML content and is marked with InjectViewModel for
 * GroupMonitorHomeSettingDetailsViewModel.
 */
using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.Group;
using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.Group
{
    [InjectViewModel(typeof(GroupMonitorHomeSettingDetailsViewModel))]
    public partial class GroupMonitorHomeSettingDetailsView : LifecyclePage
    {
        public GroupMonitorHomeSettingDetailsView()
        {
            this.InitializeComponent();
        }
    }
}
