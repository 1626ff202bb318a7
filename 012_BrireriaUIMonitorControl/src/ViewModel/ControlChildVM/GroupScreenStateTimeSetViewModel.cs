using System;
using System.Linq;
using brireria.Core.Device.Control.ScreenStatus.Model;
using Brireria.UI.MonitorControl.DataConvert;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    /// <summary>
    /// The timed screen state list for a group: the edited list goes to ConfirmAction (null when it
    /// is empty, which means manual screen state), which sends it to every device of the group.
    /// </summary>
    public class GroupScreenStateTimeSetViewModel : ScreenStateTimeSetVM
    {
        public Action<ScreenStatusSolution> ConfirmAction { get; set; }

        public override void ConfirmOpration(object obj)
        {
            if (HasSameTime())
            {
                return;
            }
            var hasData = DataList != null && DataList.Any();
            ConfirmAction?.Invoke(hasData ? ScreenStatusConvert.UIToScreen(DataList) : null);
            CloseAction?.Invoke(hasData);
        }
    }
}
