using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using brireria.Core.Device.Control.Reboot.Model;
using brireria.Core.Device.Control.VideoSource.Model;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using RebootCondition = brireria.Core.Device.Control.Reboot.Model.Condition;
using VideoCondition = brireria.Core.Device.Control.VideoSource.Model.Condition;

namespace Brireria.UI.MonitorControl.DataConvert
{
    /// <summary>
    /// Converts the timed input source plan between the device models (V1: the HDMI config with
    /// its conditions; V2: the switch policy) and the editable BlackScreenInfo rows. A condition's
    /// cron, dates and enable flag are read like a restart schedule; its Source is the index of the
    /// input the row switches to.
    /// </summary>
    internal static class ImputSourceConvert
    {
        /// <summary>
        /// AdjustMode of a timing plan (InputSourceType.Automatic).
        /// </summary>
        private const int TimingAdjustMode = (int)InputSourceType.Automatic;

        /// <summary>
        /// A V1 HDMI config whose own condition list is empty takes the conditions of the switch
        /// policy; the result is then a new object. Otherwise the config is returned unchanged.
        /// </summary>
        internal static VideoSourceConfigData MergeV1HdmiWithSwitchPolicy(VideoSourceConfigData hdmi, VideoConditions policy)
        {
            if (hdmi == null || policy?.conditions == null || policy.conditions.Count == 0 || hdmi.Conditions is { Count: > 0 })
            {
                return hdmi;
            }
            return CopyWithConditions(hdmi, policy.conditions.ToList());
        }

        /// <summary>
        /// core (V1) -> ui
        /// </summary>
        internal static ObservableCollection<BlackScreenInfo> ScreenToUI(VideoSourceConfigData data, List<InputTimeTempData> hdmiList)
        {
            return ToUI(data?.Conditions, hdmiList);
        }

        /// <summary>
        /// core (V2) -> ui
        /// </summary>
        internal static ObservableCollection<BlackScreenInfo> ScreenToUI(VideoConditions data, List<InputTimeTempData> hdmiList)
        {
            return ToUI(data?.conditions, hdmiList);
        }

        /// <summary>
        /// ui -> core (V2): a timing plan with one condition per row.
        /// </summary>
        internal static VideoConditions UIToScreen(ObservableCollection<BlackScreenInfo> items)
        {
            return new VideoConditions
            {
                AdjustMode = TimingAdjustMode,
                conditions = ToConditions(items)
            };
        }

        /// <summary>
        /// ui -> core (V1): the last loaded config (its mode, source and scaling kept) with the
        /// rows as its conditions.
        /// </summary>
        internal static VideoSourceConfigData UIToScreen(ObservableCollection<BlackScreenInfo> items, VideoSourceConfigData tempData)
        {
            var source = tempData ?? new VideoSourceConfigData();
            return CopyWithConditions(source, ToConditions(items));
        }

        private static ObservableCollection<BlackScreenInfo> ToUI(List<VideoCondition>? conditions, List<InputTimeTempData> hdmiList)
        {
            var valid = conditions?.Where(x => x?.Cron is { Count: > 0 }).ToList() ?? new List<VideoCondition>();
            var rebootData = new RebootData
            {
                Conditions = valid.Select(x => new RebootCondition
                {
                    Cron = x.Cron,
                    Enable = x.Enable,
                    StartTime = x.StartTime,
                    EndTime = x.EndTime
                }).ToList()
            };
            var list = ScheduledRestartConvert.ScreenToUI(rebootData);
            for (int i = 0; i < list.Count; i++)
            {
                list[i].SelectedHDMI = hdmiList?.FirstOrDefault(x => x.index == valid[i].Source) ?? hdmiList?.FirstOrDefault();
            }
            return list;
        }

        private static List<VideoCondition> ToConditions(ObservableCollection<BlackScreenInfo> items)
        {
            var rebootData = ScheduledRestartConvert.UIToScreen(items ?? new ObservableCollection<BlackScreenInfo>());
            var conditions = new List<VideoCondition>();
            for (int i = 0; i < rebootData.Conditions.Count; i++)
            {
                var condition = rebootData.Conditions[i];
                conditions.Add(new VideoCondition
                {
                    Cron = condition.Cron,
                    Enable = condition.Enable,
                    StartTime = condition.StartTime,
                    EndTime = condition.EndTime,
                    Source = items[i].SelectedHDMI?.index ?? 0
                });
            }
            return conditions;
        }

        private static VideoSourceConfigData CopyWithConditions(VideoSourceConfigData source, List<VideoCondition> conditions)
        {
            var copy = InputSourceTimeSetVM.CloneV1PayloadWithAdjustMode(source, source.AdjustMode);
            copy.Conditions = conditions;
            return copy;
        }
    }
}
