using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using brireria.Core.Device.Control.Reboot.Model;
using Brireria.Core.Device.Control.Power.Model;
using Brireria.UI.MonitorControl.Models;
using RebootCondition = brireria.Core.Device.Control.Reboot.Model.Condition;

namespace Brireria.UI.MonitorControl.DataConvert
{
    /// <summary>
    /// Converts the power label policy between the device model (PowerLabelConfigPolicy: per power
    /// label, timing conditions holding a cron and an action) and the PowerLabelPolicyModel entries
    /// of the power-on page. A row's time and repeat are read and written like a restart schedule.
    /// The conditions have no date fields, so only a one-off row keeps its date (inside the cron);
    /// a repeating row reads back as valid from today for ever. The page sets power-on times: rows
    /// are written with the power-on action, and only power-on conditions are read back as rows.
    /// </summary>
    internal static class PowerConvert
    {
        /// <summary>
        /// Action of a power-on condition; the power page also shows a channel as on when its
        /// action is 0.
        /// </summary>
        private const int PowerOnAction = 0;

        /// <summary>
        /// core -> ui
        /// </summary>
        internal static List<PowerLabelPolicyModel> AnalysPowerLabelConfig(List<PowerLabelCondition>? labelConfigs)
        {
            var list = new List<PowerLabelPolicyModel>();
            foreach (var label in labelConfigs ?? new List<PowerLabelCondition>())
            {
                if (label == null)
                {
                    continue;
                }

                var conditions = label.Conditions?
                    .Where(x => x?.Cron is { Count: > 0 } && x.Action == PowerOnAction)
                    .ToList() ?? new List<ConditionForFun>();
                var rows = ScheduledRestartConvert.ScreenToUI(new RebootData
                {
                    Conditions = conditions.Select(x =>
                    {
                        var onceDate = GetOnceDate(x.Cron[0]);
                        return new RebootCondition
                        {
                            Cron = x.Cron,
                            Enable = x.Enable,
                            StartTime = onceDate == null ? null : onceDate + " 00:00:00",
                            EndTime = onceDate == null ? null : onceDate + " 23:59:59"
                        };
                    }).ToList()
                });

                var model = new PowerLabelPolicyModel { Type = label.Type, Enable = label.Enable };
                foreach (var row in rows)
                {
                    model.PowerTimingPolicyList.Add(new PowerTimingPolicyModel
                    {
                        Index = row.Index,
                        BeginTime = row.SetTime,
                        IsUsed = row.IsUsed,
                        PowerName = label.Type,
                        StartDate = row.StartDate,
                        EndDate = row.EndDate,
                        IsPermanent = row.IsPermanent,
                        EffectDate = row.EffectDateStr,
                        WeekSelect = row.WeekSelect,
                        MonthSelect = row.MonthSelect,
                        // Set after the selections, so the repeat text lists the chosen days.
                        RepeatType = row.RepeatType
                    });
                }
                list.Add(model);
            }
            return list;
        }

        /// <summary>
        /// ui -> core
        /// </summary>
        internal static PowerLabelConfigPolicy ConvertPowerLabel(ObservableCollection<PowerLabelPolicyModel> powerLabelPolicyList)
        {
            var policy = new PowerLabelConfigPolicy();
            foreach (var label in powerLabelPolicyList)
            {
                var rows = new ObservableCollection<BlackScreenInfo>(label.PowerTimingPolicyList.Select(x => new BlackScreenInfo
                {
                    SetTime = x.BeginTime,
                    IsUsed = x.IsUsed,
                    StartDate = x.StartDate,
                    EndDate = x.IsPermanent ? string.Empty : x.EndDate,
                    WeekSelect = x.WeekSelect,
                    MonthSelect = x.MonthSelect,
                    RepeatType = x.RepeatType
                }));
                var rebootData = ScheduledRestartConvert.UIToScreen(rows);
                policy.LabelConfigs.Add(new PowerLabelCondition
                {
                    Type = label.Type,
                    Enable = label.Enable,
                    Conditions = rebootData.Conditions.Select(c => new ConditionForFun
                    {
                        Cron = c.Cron,
                        Action = PowerOnAction,
                        Enable = c.Enable
                    }).ToList()
                });
            }
            return policy;
        }

        /// <summary>
        /// The date a one-off cron ("sec min hour day month ? year") runs on, as yyyy-MM-dd; null
        /// for a repeating cron.
        /// </summary>
        private static string? GetOnceDate(string cron)
        {
            if (!CronExpressionGenerat.IsOnce(cron))
            {
                return null;
            }
            var fields = cron.Split(' ');
            if (int.TryParse(fields[3], out var day) && int.TryParse(fields[4], out var month) && int.TryParse(fields[6], out var year))
            {
                return $"{year:D4}-{month:D2}-{day:D2}";
            }
            return null;
        }
    }
}
