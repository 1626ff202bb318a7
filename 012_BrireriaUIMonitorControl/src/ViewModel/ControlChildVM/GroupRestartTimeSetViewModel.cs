using System;
using brireria.Core.Device.Control.Reboot.Model;
using Brireria.UI.MonitorControl.DataConvert;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    /// <summary>
    /// The scheduled restart list for a group: the edited list goes to ConfirmAction, which sends it
    /// to every device of the group.
    /// </summary>
    public class GroupRestartTimeSetViewModel : RestartTimeSetVM
    {
        public Action<RebootData> ConfirmAction { get; set; }

        public override void ConfirmOpration(object obj)
        {
            if (HasSameTime())
            {
                return;
            }
            ConfirmAction?.Invoke(ScheduledRestartConvert.UIToScreen(DataList));
        }
    }
}
