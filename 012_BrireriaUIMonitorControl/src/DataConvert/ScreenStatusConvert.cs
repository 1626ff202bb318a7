/*
 * Maps the timed screen-state plan both ways, handing the cron, dates and enable flag to
 * ScheduledRestartConvert and handling only the screen state here. On reading, the device
 * conditions become restart conditions, then rows, and row i takes its state from condition i's
 * first argument. On writing, the rows become restart conditions first, and condition i is paired
 * with row i's BlackScreenType. Both directions pair by index, so they need the restart converter
 * to give one entry per input, in the same order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Control.Reboot.Model;
using brireria.Core.Device.Control.ScreenStatus.Model;
using Brireria.UI.MonitorControl.Models;
using BrightCondition = brireria.Core.Device.Control.Brightness.Model.Condition;
using RebootCondition = brireria.Core.Device.Control.Reboot.Model.Condition;

namespace Brireria.UI.MonitorControl.DataConvert
{
    /// <summary>
    /// Converts the timed screen state plan between the device model (ScreenStatusSolution: timing
    /// conditions whose cron, dates and enable flag are read like a restart schedule, and whose
    /// first argument is the screen state, BlackScreen 0 or NomalScreen 1) and the editable
    /// BlackScreenInfo rows.
    /// </summary>
    internal static class ScreenStatusConvert
    {
        /// <summary>
        /// core -> ui
        /// </summary>
        internal static ObservableCollection<BlackScreenInfo> ScreenToUI(ScreenStatusSolution? solution)
        {
            // Conditions without a cron are dropped first, so rows line up with this filtered
            // list, not with solution.Conditions. A null solution or a null list gives no rows.
            var conditions = solution?.Conditions?.Where(x => x?.Cron is { Count: > 0 }).ToList() ?? new List<BrightCondition>();
            var rebootData = new RebootData
            {
                Conditions = conditions.Select(x => new RebootCondition
                {
                    Cron = x.Cron,
                    Enable = x.IsConditionEnable,
                    StartTime = x.StartTime,
                    EndTime = x.EndTime
                }).ToList()
            };
            var list = ScheduledRestartConvert.ScreenToUI(rebootData);
            for (int i = 0; i < list.Count; i++)
            {
                // Only a first argument equal to NomalScreen gives a normal row. Missing arguments
                // or any other value (0, 2, -1) read back as BlackScreen.
                var args = conditions[i].Args;
                list[i].SetBlackScreenType(args is { Count: > 0 } && (int)args[0] == (int)BlackScreen.NomalScreen
                    ? BlackScreen.NomalScreen
                    : BlackScreen.BlackScreen);
            }
            return list;
        }

        /// <summary>
        /// ui -> core
        /// </summary>
        internal static ScreenStatusSolution UIToScreen(ObservableCollection<BlackScreenInfo> items)
        {
            // The restart converter builds the cron, dates and enable flag; items[i] below assumes
            // its Conditions follow the rows one to one.
            var rebootData = ScheduledRestartConvert.UIToScreen(items);
            var solution = new ScreenStatusSolution();
            for (int i = 0; i < rebootData.Conditions.Count; i++)
            {
                var condition = rebootData.Conditions[i];
                // Each condition is written as TYPE_TIMING with one argument, the state number
                // (BlackScreen gives [0]). This is the form ScreenToUI reads back.
                solution.Conditions.Add(new BrightCondition
                {
                    ConditionType = ConditionType.TYPE_TIMING,
                    Cron = condition.Cron,
                    Args = new List<float> { (int)items[i].BlackScreenType },
                    StartTime = condition.StartTime,
                    EndTime = condition.EndTime,
                    IsConditionEnable = condition.Enable
                });
            }
            return solution;
        }
    }
}
