/*
 * Lets the user edit a list of scheduled restart times and push it to the device. LoadData asks
 * RebootService for the current reboot solution, and its callback converts the reply through
 * ScheduledRestartConvert into DataList and selects the first row, or shows a fetch-failure
 * message. ConfirmOpration first rejects the list if two rows share the same SetTime. Otherwise it
 * converts all of DataList back and sends it with SetRebootSolution, whose callback logs, reports
 * a tracking event and shows the outcome. GetInitItem supplies the defaults for a new row.
 */
using Brireria.Base.Log;
using Brireria.Bll.Device.Control;
using brireria.Core.Device.Model.Protocol;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.DataConvert;
using Brireria.UI.MonitorControl.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    public class RestartTimeSetVM : TimeSetViewModelBase<BlackScreenInfo>
    {
        /// <summary>
        /// Default row is a one-off (NoRepeat) restart at GetAddTime(), with start and end date
        /// both set to today, so its effective range covers a single day.
        /// </summary>
        public override BlackScreenInfo GetInitItem()
        {
            var resScreen = new BlackScreenInfo()
            {
                SetTime = GetAddTime(),
                ShowIcon = false,
                RepeatType = RepeatEnum.NoRepeat,
                StartDate = DateTime.Now.ToString(DateTimeFormat),
                EndDate = DateTime.Now.ToString(DateTimeFormat)
            };

            // Joins the two dates with a full-width tilde; for a new row both halves are today's
            // date formatted with DateTimeFormat.
            resScreen.EffectDateStr = resScreen.StartDate + "～" + resScreen.EndDate;
            resScreen.IsUsed = true;
            return resScreen;
        }
        public override void ConfirmOpration(object obj)
        {
            // IsExsitSameTime has already shown the error when it returns true, so this only stops
            // the send without reporting anything further.
            if (IsExsitSameTime())
            {
                return;
            }

            SendScreenAdjustInfo();
        }

        public void LoadData()
        {
            // Exceptions that escape LoadRestartInfo are logged and not rethrown, so a failed load
            // leaves DataList as it was.
            try
            {
                LoadRestartInfo();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("加载重启列表失败" + ex.Message);
            }
        }

        private void LoadRestartInfo()
        {
            NLogHelper.LogInfo("RestartTimeSetVM.LoadRestartInfo begin");
            RebootService.Instance.GetRebootSolution(result =>
            {
                // A reply counts as usable only when it exists, reports success and carries data;
                // anything else, including a null result, takes the failure path below.
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    NLogHelper.LogInfo($"RestartTimeSetVM.LoadRestartInfo success, data={Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(result.Data)}");
                    UpdateList(true, result.Data);
                    return;
                }

                // The null-conditional accesses keep this log line from throwing when result
                // itself is null.
                NLogHelper.LogWarn((string)$"RestartTimeSetVM.LoadRestartInfo failed, code={result?.Code}, message={result?.Message}");
                UpdateList(false, null);
            });
        }

        /// <summary>
        /// On success the converted list replaces DataList and its first row is selected, and an
        /// empty list leaves the selection untouched. On failure only a message is shown and
        /// DataList keeps its old contents.
        /// </summary>
        private void UpdateList(bool isSuccess, brireria.Core.Device.Control.Reboot.Model.RebootData data)
        {
            if (isSuccess)
            {
                DataList = ScheduledRestartConvert.ScreenToUI(data);
                if (DataList?.Count > 0)
                {
                    DataSelectedItem = DataList[0];
                }
            }
            else
            {
                ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Control_GetInfoFail"), ResultType.fail);
            }

        }
        private void SendScreenAdjustInfo()
        {

            // The entire DataList is converted into one solution and sent in a single request, not
            // just the edited row.
            var solution = ScheduledRestartConvert.UIToScreen(DataList);
            NLogHelper.LogInfo($"RestartTimeSetVM.SendScreenAdjustInfo request, data={Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(solution)}");
            RebootService.Instance.SetRebootSolution(solution, result =>
            {
                var deviceModel = PlayControlService.Instance.DeviceModel;
                bool isSuccess = result != null && result.IsSuccess;

                // Tracking is reported on both success and failure. The detail text falls back
                // from OriginalMessage to Message to an empty string, so a null result still
                // yields a non-null value.
                Brireria.UI.MonitorControl.Helper.MonitorControlTrackingUtil.TrackDeviceAction(
                    Brireria.Base.TrackingPoint.Models.Enums.TerminalControlOperationType.ScheduledReboot,
                    deviceModel,
                    isSuccess,
                    "",
                    result?.OriginalMessage ?? result?.Message ?? string.Empty);

                if (isSuccess)
                {
                    NLogHelper.LogInfo($"RestartTimeSetVM.SendScreenAdjustInfo success, response={Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(result.Data)}");
                    ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Control_TimeSetSuccess"), ResultType.Correct);
                }
                else
                {
                    NLogHelper.LogWarn((string)$"RestartTimeSetVM.SendScreenAdjustInfo failed, code={result?.Code}, message={result?.Message}");
                    ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Control_TimeSetFail"), ResultType.fail);
                }
            });
        }

        /// <summary>
        /// Returns true and shows the RuleExsitResourceName message when two rows share a SetTime,
        /// and a null or empty list counts as no duplicates. Distinct times are gathered in a list,
        /// so a count mismatch means a repeat: rows at 08:00, 08:00 and 12:00 give 2 distinct times
        /// against 3 rows.
        /// </summary>
        private bool IsExsitSameTime()
        {
            if (DataList == null || DataList.Count == 0)
            {
                return false;
            }

            List<TimeSpan> timeList = new List<TimeSpan>();
            for (int i = 0; i < DataList?.Count; i++)
            {
                if (!timeList.Contains(DataList[i].SetTime))
                {
                    timeList.Add(DataList[i].SetTime);
                }
            }

            if (timeList.Count != DataList.Count)
            {
                ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(RuleExsitResourceName), ResultType.fail);
                return true;
            }
            return false;
        }
    }
}
