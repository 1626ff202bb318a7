using System;
using System.Linq;
using brireria.Core.Device.Control.Brightness.Model;
using Brireria.UI.MonitorControl.DataConvert;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    /// <summary>
    /// The timed brightness list for a group: the edited list goes to ConfirmAction (null when it
    /// is empty, which means manual brightness), which sends it to every device of the group.
    /// </summary>
    public class GroupTimeBrightnessSetViewModel : TimeBrightnessSetVM
    {
        public Action<bool> CloseAction { get; set; }

        public Action<TimesBrightSolution> ConfirmAction { get; set; }

        public override void ConfirmOpration(object obj)
        {
            if (HasSameTime())
            {
                return;
            }
            var hasData = DataList != null && DataList.Any();
            ConfirmAction?.Invoke(hasData ? BrightConvert.UIToTimesBrightness(DataList) : null);
            CloseAction?.Invoke(hasData);
        }
    }
}
