using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    /// <summary>
    /// 电源定时策略弹窗
    /// </summary>
    public partial class PowerTimeSetView : MaskDialogWindow
    {
        public PowerTimeSetView()
        {
            InitializeComponent();
            var vm = new PowerTimeSetVM(this);
            DataContext = vm;
            // The repeat editor's own week/month defaults go to the repeat model the dialog reads.
            RepeatView.BrightTimeSetAddVM = vm.RepeatUCViewMode;
        }
    }
}
