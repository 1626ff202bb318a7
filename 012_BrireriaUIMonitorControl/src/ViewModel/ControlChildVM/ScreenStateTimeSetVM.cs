/*
 * Edits the list of timed screen-state entries and sends it to the device through
 * ScreenStatusService. LoadData fetches the current timing solution, converts it with
 * ScreenStatusConvert into DataList, selects the first row and calls UpdateListInfo, and a failed
 * fetch shows an error. ConfirmOpration sends the list and invokes CloseAction(true) when the list
 * is empty or all its times are distinct; duplicate times show an error and keep the view open.
 * Unlike the other two view models, IsExsitSameTime here returns true when there are no
 * duplicates.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using brireria.Core.Device.Model.Protocol;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.DataConvert;
using Brireria.UI.MonitorControl.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    public class ScreenStateTimeSetVM : TimeSetViewModelBase<BlackScreenInfo>
    {
        /// <summary>
        /// Invoked with true right after a send has been started from ConfirmOpration, before the
        /// device reply arrives.
        /// </summary>
        public Action<bool> CloseAction;
        private ICommand _timeChangeCommand;
        /// <summary>
        /// Built once on first read and cached in _timeChangeCommand, and its CanExecute always
        /// returns true.
        /// </summary>
        public ICommand TimeChangeCommand => _timeChangeCommand ?? (_timeChangeCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(TimeChange, t => true));
        public ScreenStateTimeSetVM()
        {
        }
        public void LoadData()
        {
            try
            {
                LoadScreenAdjustInfo();
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so DataList keeps its previous contents.
                NLogHelper.LogError("加载定时屏幕列表失败" + ex.Message);
            }
        }

        private void LoadScreenAdjustInfo()
        {
            ScreenStatusService.Instance.GetTimingScreenState(result =>
            {
                // A reply is applied only when it exists, reports success and carries data; a null
                // result also goes to the failure branch.
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    UpdateScreenList(true, result.Data);
                    return;
                }

                UpdateScreenList(false, null);
            });
        }

        private void UpdateScreenList(bool isSuccess, brireria.Core.Device.Control.ScreenStatus.Model.ScreenStatusSolution screenSolution)
        {
            if (isSuccess)
            {
                // DataList is replaced even when the converted list is empty. Selection and
                // UpdateListInfo only happen when at least one row came back.
                DataList = ScreenStatusConvert.ScreenToUI(screenSolution);
                if (DataList?.Count > 0)
                {
                    DataSelectedItem = DataList[0];
                    UpdateListInfo();
                }
            }
            else
            {
                ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Control_GetInfoFail"), ResultType.fail);
            }

        }

        private void SendScreenAdjustInfo()
        {
            // The whole list goes out as one solution, and the outcome is reported only through
            // ResultBox.
            var solution = ScreenStatusConvert.UIToScreen(DataList);
            ScreenStatusService.Instance.SetTimingScreenState(solution, result =>
            {
                if (result != null && result.IsSuccess)
                {
                    ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Control_TimeSetSuccess"), ResultType.Correct);
                }
                else
                {
                    ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Control_TimeSetFail"), ResultType.fail);
                }
            });
        }


        /// <summary>
        /// Shows the rule message when the given TimeSpan is already used by any row other than the
        /// selected one. Non-TimeSpan arguments are ignored, and nothing is returned to the caller.
        /// </summary>
        private void TimeSame(object obj)
        {
            if (obj is TimeSpan)
            {
                var timeSpanValue = (TimeSpan)obj;
                var isExsit = false;
                foreach (var item in DataList)
                {
                    if (item == DataSelectedItem)
                    {
                        continue;
                    }

                    if (item.SetTime == timeSpanValue)
                    {
                        isExsit = true;
                        break;
                    }
                }

                if (isExsit)
                {
                    ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(RuleExsitResourceName), ResultType.fail);
                }
            }
            
        }

        private void TimeChange(object obj)
        {

        }

        /// <summary>
        /// Same defaults as a restart row (one-off at GetAddTime(), today to today), plus the
        /// NomalScreen type set through SetBlackScreenType.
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

            resScreen.EffectDateStr = resScreen.StartDate + "～" + resScreen.EndDate;
            resScreen.IsUsed = true;
            resScreen.SetBlackScreenType(BlackScreen.NomalScreen);
            return resScreen;
        }
        /// <summary>
        /// Both checks are independent rather than if/else. An empty list is still sent as an empty
        /// solution and closes the view, and a non-empty list is sent only when IsExsitSameTime
        /// confirms distinct times. A null DataList matches neither condition, so nothing happens.
        /// </summary>
        public override void ConfirmOpration(object obj)
        {
            if (DataList?.Count == 0)
            {
                SendScreenAdjustInfo();
                CloseAction?.Invoke(true);
            }

            if (DataList?.Count > 0 && IsExsitSameTime())
            {
                SendScreenAdjustInfo();
                CloseAction?.Invoke(true);
            }

        }

        /// <summary>
        /// True means every SetTime is distinct and the list may be sent, and false means a
        /// duplicate was found and the rule message was shown. Null or empty lists also return
        /// false, which is why ConfirmOpration handles the empty case on its own.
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
                return false;
            }
            return true;
        }
    }
}
