/*
 * Dialog for switching inputs on a timer. Its view model closes it through Confirm, which runs
 * ConfirmAction first only when the view model reports that there is data.
 */
using System;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    /// <summary>
    /// 定时切换输入源弹窗
    /// </summary>
    public partial class InputSourceTimeSetView : MaskDialogWindow
    {
        public Action ConfirmAction { get; set; }

        public InputSourceTimeSetView()
        {
            InitializeComponent();
            var vm = new InputSourceTimeSetVM();
            vm.OnCloseWindowAction = Confirm;
            DataContext = vm;
        }

        /// <summary>
        /// When isAnyData is false, the window closes without calling ConfirmAction; a null
        /// ConfirmAction is skipped.
        /// </summary>
        public void Confirm(bool isAnyData)
        {
            if (isAnyData)
            {
                ConfirmAction?.Invoke();
            }
            Close();
        }
    }
}
