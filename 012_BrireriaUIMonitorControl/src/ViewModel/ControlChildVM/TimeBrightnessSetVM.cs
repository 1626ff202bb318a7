/*
 * Edits a list of timed brightness levels and sends it to the device through BrightnessService.
 * LoadData fetches the current times-brightness solution, and IsConfirmEnable stays false until
 * the reply has been applied to DataList via BrightConvert. ConfirmOpration rejects rows with
 * duplicate times, or else disables confirm, sends the converted list and re-enables confirm once
 * the reply arrives. On success ClosedAction receives whether the list has any rows. A successful
 * fetch with no data and a failed fetch show different messages.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Model.Protocol;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.DataConvert;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    public class TimeBrightnessSetVM : TimeSetViewModelBase<IntelligentBrightnessAdjustInfo>
    {
        private string _starTime = "28800";
        public Action<bool> ClosedAction { get; set; }
        /// <summary>
        /// The setter raises change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public string StarTime
        {
            get
            {
                return _starTime;
            }
            set
            {
                _starTime = value;
                RaisePropertyChanged("StarTime");
            }
        }

        private double _brightnessValue = 50;
        /// <summary>
        /// Getter and setter both truncate toward zero through an int cast, so assigning 72.9
        /// stores and returns 72.
        /// </summary>
        public double BrightnessValue
        {
            get
            {
                return (int)_brightnessValue;
            }
            set
            {
                _brightnessValue = (int)value;
                RaisePropertyChanged("BrightnessValue");
            }
        }

        private bool _isConfirmEnable = true;
        public bool IsConfirmEnable
        {
            get => _isConfirmEnable;
            set => SetProperty(ref _isConfirmEnable, value);
        }

        public void LoadData()
        {
            try
            {
                LoadBrightnessAdjustInfo();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("加载自动亮度列表失败" + ex.Message);
            }
        }

        private void LoadBrightnessAdjustInfo()
        {
            IsConfirmEnable = false; // 禁用Confirm按钮
            BrightnessService.Instance.GetTimesAdjustSolution((result) =>
            {
                // Confirm is re-enabled only after UpdateBrightList has run, so it stays off for
                // the whole fetch and result handling.
                UpdateBrightList(result.IsSuccess, result.Data);
                IsConfirmEnable = true; // 获取完成后重新启用Confirm按钮
            });
        }
        /// <summary>
        /// There are three outcomes. If data is present it is converted and the first row selected.
        /// A success with no data replaces DataList with an empty collection and shows
        /// Control_TimesBrightFail, and a failure shows Control_GetInfoFail and leaves DataList
        /// unchanged.
        /// </summary>
        private void UpdateBrightList(bool isSuccess, TimesBrightSolution brightSolution)
        {
            if (isSuccess && brightSolution != null)
            {
                DataList = BrightConvert.TimesBrightnessToUI(brightSolution);
                if (DataList?.Count > 0)
                {
                    // UpdateListInfo runs before the first row is selected. A converted list with
                    // no rows gets neither step and no message.
                    UpdateListInfo();
                    DataSelectedItem = DataList[0];
                    return;
                }
            }
            else
            {
                if (isSuccess)
                {
                    DataList = new System.Collections.ObjectModel.ObservableCollection<IntelligentBrightnessAdjustInfo>();
                    ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Control_TimesBrightFail"), ResultType.fail);
                }
                else
                {
                    ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Control_GetInfoFail"), ResultType.fail);
                }
            }
        }

        private void SendBrightnessAdjustInfo()
        {
            IsConfirmEnable = false; // 禁用Confirm按钮，防止重复点击
            // The entire DataList is converted and sent in one request.
            var solution = BrightConvert.UIToTimesBrightness(DataList);
            BrightnessService.Instance.SetTimesAdjustSolution(solution, (result) =>
            {
                if (result != null && result.IsSuccess)
                {
                    NLogHelper.LogInfo("下发定时亮度列表成功");
                    ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Control_TimeSetSuccess"), ResultType.Correct);
                    // The view is closed only on success, and the flag is true when at least one
                    // row was sent, false for an empty list.
                    ClosedAction?.Invoke(DataList.Any());
                }
                else if (result != null && result.Code == 37)
                {
                     ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Lora_SyncTip"), ResultType.fail);
                     NLogHelper.LogError($"定时亮度下发失败: Lora_SyncTip (0x25)");
                }
                else
                {
                    ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Control_TimeSetFail"), ResultType.fail);
                }
                // Reached on every branch, so confirm is usable again after success and after
                // either kind of failure.
                IsConfirmEnable = true; // 操作完成后重新启用Confirm按钮
            });
        }
        /// <summary>
        /// Default row is 50% brightness, shown as "50%", as a one-off at GetAddTime() running from
        /// today to today.
        /// </summary>
        public override IntelligentBrightnessAdjustInfo GetInitItem()
        {
 
            var resBright = new IntelligentBrightnessAdjustInfo()
            {
                SetTime = GetAddTime(),
                ShowIcon = false,
                BrightValue = 50,
                TimedBrightStr = "50%",
                RepeatType = RepeatEnum.NoRepeat,
                StartDate = DateTime.Now.ToString(DateTimeFormat),
                EndDate = DateTime.Now.ToString(DateTimeFormat)
            };

            resBright.EffectDateStr = resBright.StartDate + "～" + resBright.EndDate;
            resBright.IsUsed = true;
            return resBright;
        }
        /// <summary>
        /// A duplicate aborts before IsConfirmEnable is cleared, so confirm stays usable while the
        /// list is corrected.
        /// </summary>
        public override void ConfirmOpration(object obj)
        {
            if (IsExsitSameTime())
            {
                return;
            }

            SendBrightnessAdjustInfo();
        }

        /// <summary>
        /// True means a duplicate SetTime was found and the rule message shown; null or empty lists
        /// return false, which lets an empty list be sent.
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
