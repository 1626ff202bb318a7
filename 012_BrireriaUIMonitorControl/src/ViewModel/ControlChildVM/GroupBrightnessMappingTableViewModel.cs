using System;
using brireria.Core.Device.Control.Brightness.Model;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    /// <summary>
    /// The auto brightness table for a group: nothing is read from a device; the edited table is
    /// handed to ConfirmAction, which sends it to every device of the group.
    /// </summary>
    public class GroupBrightnessMappingTableViewModel : BrightnessMappingTableVM
    {
        public Action<AutoBrightSolution, BrightnessAcquicent> ConfirmAction { get; set; }

        protected override void Confirm()
        {
            if (HasSameEnvironmentBrightness())
            {
                return;
            }
            var solution = BuildSolution();
            ConfirmAction?.Invoke(solution, Acquicent);
            CloseAction?.Invoke(solution.SegmentList.Count > 0);
        }
    }
}
