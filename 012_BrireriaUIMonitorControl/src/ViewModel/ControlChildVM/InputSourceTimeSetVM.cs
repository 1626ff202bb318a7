/*
 * Schedules switches between video input sources by time of day, loading the current schedule from
 * VideoSourceService and sending edits back. LoadData must run first: it stores the protocol
 * version and source list, rebuilds HDMIList, then fetches either the V1 HDMI config (merged with
 * the switch policy when that has conditions) or the V2 video policy, and ImputSourceConvert turns
 * the result into DataList. ConfirmOpration validates the times, then sends the V2 policy or the
 * V1 config, where a V1 save from another adjust mode takes two SetHDMIConfig calls. Replies
 * arrive through callbacks: failures show an error result box, and success raises
 * OnCloseWindowAction (and OnV1PolicySaved for V1).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using brireria.Core.Device.Control.VideoSource.Model;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.DataConvert;
using Brireria.UI.MonitorControl.Models;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{

    public class InputSourceTimeSetVM: TimeSetViewModelBase<BlackScreenInfo>
    {
        /// <summary>
        /// AdjustMode value that the V1 save path treats as timing mode; when the loaded config
        /// already has it, one SetHDMIConfig call is enough.
        /// </summary>
        private const int TimingAdjustMode = 2;

        /// <summary>
        /// V1 config as last loaded, assigned only when the V1 load succeeds; UIToScreen uses it as
        /// the base for the V1 save payload.
        /// </summary>
        private VideoSourceConfigData _tempData;
        private ObservableCollection<InputSourceModel> _sourceList;
        /// <summary>
        /// Chooses the V1 or V2 branch both when loading and when saving.
        /// </summary>
        public InputSourceVersion _version;

        /// <summary>
        /// One entry per input source, rebuilt by each LoadData and passed to ScreenToUI so rows
        /// can refer to the sources.
        /// </summary>
        private ObservableCollection<InputTimeTempData> _hdmiList=new ObservableCollection<InputTimeTempData>();

        public ObservableCollection<InputTimeTempData> HDMIList
        {
            get { return _hdmiList; }
            set { SetProperty(ref _hdmiList, value); }
        }
        /// <summary>
        /// 定时设置保存成功后调用，参数表示列表是否非空
        /// </summary>
        public Action<bool> OnCloseWindowAction { get; set; }

        /// <summary>
        /// v1 成功调用 SetHDMIConfig 后调用，参数为保存数据的快照，供父窗口更新 tempData
        /// </summary>
        public Action<VideoSourceConfigData> OnV1PolicySaved { get; set; }
        /// <summary>
        /// HDMIList is built before the fetch because both load paths pass it to ScreenToUI.
        /// Exceptions thrown here are logged and not rethrown, so the list simply stays as it was.
        /// </summary>
        public void LoadData(InputSourceVersion version, ObservableCollection<InputSourceModel> sourceList)
        {
            try
            {
                _version = version;
                _sourceList = sourceList;
                ConvertTempData();
                if(version==InputSourceVersion.V1)
                    LoadSourceInfoV1();
                else
                    LoadSourceInfo();
            }
            catch (System.Exception ex)
            {
                NLogHelper.LogError("加载视频源列表失败" + ex.Message);

            }
        }

        /// <summary>
        /// Clearing first keeps repeated LoadData calls from adding duplicates; each entry copies
        /// the source's index, name and checked state.
        /// </summary>
        private void ConvertTempData()
        {
            HDMIList.Clear();
            for(int i=0;i<_sourceList.Count;i++)
            {
                var temp=new InputTimeTempData();
                temp.index=_sourceList[i].Index;
                temp.InputName=_sourceList[i].SourceName;
                temp.IsSelected=_sourceList[i].IsChecked;
                HDMIList.Add(temp);
            }
        }
        /// <summary>
        /// A successful reply with null Data is treated as an empty VideoConditions, so the list
        /// shows empty instead of an error.
        /// </summary>
        void LoadSourceInfo()
        {
           VideoSourceService.Instance.GetVideoPolicy(result =>
            {
                if (result != null && result.IsSuccess)
                {
                    UpdateListV2(true,result.Data??new VideoConditions());
                }
                else
                {
                   UpdateListV2(false,null);
                }

            });           
        }

        /// <summary>
        /// The policy is only requested after the HDMI config loads. A failed policy call or one
        /// with no conditions is not an error: the HDMI config is shown alone, and the merged data
        /// is used only when the policy has at least one condition.
        /// </summary>
        void LoadSourceInfoV1()
        {
            VideoSourceService.Instance.GetHDMIConfig(result =>
             {
                 if (result != null && result.IsSuccess && result.Data != null)
                 {
                     var hdmi = result.Data;
                     VideoSourceService.Instance.GetVideoPolicy(policyResult =>
                     {
                         if (policyResult != null && policyResult.IsSuccess
                             && policyResult.Data != null
                             && policyResult.Data.conditions != null
                             && policyResult.Data.conditions.Count > 0)
                         {
                             var merged = ImputSourceConvert.MergeV1HdmiWithSwitchPolicy(hdmi, policyResult.Data);
                             UpdateListV1(true, merged);
                         }
                         else
                         {
                             UpdateListV1(true, hdmi);
                         }
                     });
                 }
                 else
                 {
                     UpdateListV1(false, null);
                 }
             });
        }

        /// <summary>
        /// V1 rows are assigned as converted, without the sorting and renumbering the V2 path
        /// applies.
        /// </summary>
        private void UpdateListV1(bool isSuccess, VideoSourceConfigData data)
        {
            if (isSuccess)
            {
                _tempData = data;
                // The first row is preselected whenever the list is non-empty.
                DataList = ImputSourceConvert.ScreenToUI(data,HDMIList.ToList());
                if (DataList?.Count > 0)
                    DataSelectedItem = DataList[0];
            }
            else
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_GetInfoFail"), ResultType.Error);
            }
        }

        /// <summary>
        /// V2 rows go through UpdateListInfo, so they are ordered by SetTime and numbered from 1.
        /// </summary>
        private void UpdateListV2(bool isSuccess, VideoConditions data)
        {
            if (isSuccess)
            {
              
                UpdateListInfo(ImputSourceConvert.ScreenToUI(data, HDMIList.ToList()));
                if (DataList?.Count > 0)
                    DataSelectedItem = DataList[0];
            }
            else
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_GetInfoFail"), ResultType.Error);
            }
        }

        /// <summary>
        /// 下发输入源定时策略 v2
        /// </summary>
        void SendScreenAdjustInfo()
        {
            // The close callback receives whether any rows remain, so the caller can tell a
            // cleared schedule from a filled one.
            var data = ImputSourceConvert.UIToScreen(DataList);
            VideoSourceService.Instance.SetVideoPolicy(data, result =>
            {
                if (result != null && result.IsSuccess)
                {
                    NLogHelper.LogInfo("SendScreenAdjustInfo successful");
                    OnCloseWindowAction?.Invoke(DataList.Count > 0);
                }
                else
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_TimeSetFail"), ResultType.Error);
                }
            });
        }

        /// <summary>
        /// 下发输入源定时策略 v1
        /// </summary>
        void SendScreenAdjustInfoV1()
        {
            // Example: the loaded config has AdjustMode 1. A copy with AdjustMode 2 and the
            // conditions is sent first; on success a second payload with AdjustMode 1 and no
            // conditions is sent; only then does the parent get a snapshot with AdjustMode 1 and
            // copied conditions.
            var data = ImputSourceConvert.UIToScreen(DataList, _tempData);
            int originalAdjustMode = data.AdjustMode;

            // Runs only after the last write in either path succeeds; the parent snapshot is
            // passed before the window-close callback.
            void NotifySaved(VideoSourceConfigData snapshotForParent)
            {
                NLogHelper.LogInfo("SendScreenAdjustInfoV1 successful");
                OnV1PolicySaved?.Invoke(snapshotForParent);
                OnCloseWindowAction?.Invoke(DataList.Count > 0);
            }

            // 1) 当前已是定时模式，直接保存
            if (originalAdjustMode == TimingAdjustMode)
            {
                VideoSourceService.Instance.SetHDMIConfig(data, result =>
                {
                    if (result != null && result.IsSuccess)
                    {
                        NotifySaved(BuildV1ParentSnapshot(data, originalAdjustMode));
                        return;
                    }
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_TimeSetFail"), ResultType.Error);
                });
                return;
            }

            // 2) 先以定时模式保存策略，成功后再恢复原模式
            var dataForPolicyApply = CloneV1PayloadWithAdjustMode(data, TimingAdjustMode);
            VideoSourceService.Instance.SetHDMIConfig(dataForPolicyApply, result =>
            {
                if (result == null || !result.IsSuccess)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_TimeSetFail"), ResultType.Error);
                    return;
                }
                NLogHelper.LogInfo("SendScreenAdjustInfoV1: policy applied in timing mode, restoring previous videoMode");
                var restoredConfig = BuildV1RestoreOriginalModePayload(data, originalAdjustMode);
                VideoSourceService.Instance.SetHDMIConfig(restoredConfig, restoreResult =>
                {
                    if (restoreResult == null || !restoreResult.IsSuccess)
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_TimeSetFail"), ResultType.Error);
                        return;
                    }
                    NLogHelper.LogInfo("SendScreenAdjustInfoV1: previous videoMode restored");
                    NotifySaved(BuildV1ParentSnapshot(data, originalAdjustMode));
                });
            });
        }

        /// <summary>
        /// The Condition list is new but holds the same Condition objects, so only the list itself
        /// is independent of the source.
        /// </summary>
        internal static VideoSourceConfigData CloneV1PayloadWithAdjustMode(VideoSourceConfigData source, int adjustMode)
        {
            return new VideoSourceConfigData
            {
                Type = source.Type,
                Source = source.Source,
                AdjustMode = adjustMode,
                VideoSource = source.VideoSource,
                IsScale = source.IsScale,
                OffsetX = source.OffsetX,
                OffsetY = source.OffsetY,
                Conditions = source.Conditions != null
                    ? new List<Condition>(source.Conditions)
                    : new List<Condition>()
            };
        }

        /// <summary>
        /// Carries the original mode with an empty Condition list, so this second write sends only
        /// the mode and display fields.
        /// </summary>
        private static VideoSourceConfigData BuildV1RestoreOriginalModePayload(VideoSourceConfigData source, int originalAdjustMode)
        {
            return new VideoSourceConfigData
            {
                Type = source.Type,
                Source = source.Source,
                AdjustMode = originalAdjustMode,
                VideoSource = source.VideoSource,
                IsScale = source.IsScale,
                OffsetX = source.OffsetX,
                OffsetY = source.OffsetY,
                Conditions = new List<Condition>()
            };
        }

        /// <summary>
        /// Conditions are copied one by one so the parent's stored data shares no Condition objects
        /// with the payload that was sent.
        /// </summary>
        private static VideoSourceConfigData BuildV1ParentSnapshot(VideoSourceConfigData source, int originalAdjustMode)
        {
            return new VideoSourceConfigData
            {
                Type = source.Type,
                Source = source.Source,
                AdjustMode = originalAdjustMode,
                VideoSource = source.VideoSource,
                IsScale = source.IsScale,
                OffsetX = source.OffsetX,
                OffsetY = source.OffsetY,
                Conditions = CloneV1ConditionsDeep(source.Conditions)
            };
        }

        /// <summary>
        /// Null or empty input yields a new empty list; otherwise the five fields of each condition
        /// are copied into a new Condition.
        /// </summary>
        private static List<Condition> CloneV1ConditionsDeep(List<Condition> list)
        {
            if (list == null || list.Count == 0)
                return new List<Condition>();

            var result = new List<Condition>(list.Count);
            foreach (var c in list)
            {
                result.Add(new Condition
                {
                    Cron = c.Cron,
                    Enable = c.Enable,
                    Source = c.Source,
                    StartTime = c.StartTime,
                    EndTime = c.EndTime
                });
            }

            return result;
        }

        private void UpdateListInfo(ObservableCollection<BlackScreenInfo> timeInfoList)
        {
            DataList = SortList(timeInfoList);
        }

        /// <summary>
        /// Orders by SetTime into a new collection and renumbers Index from 1, writing to the
        /// existing item objects. Example: rows at 08:00 and 06:30 become 06:30 with Index 1 and
        /// 08:00 with Index 2.
        /// </summary>
        private ObservableCollection<BlackScreenInfo> SortList(ObservableCollection<BlackScreenInfo> timeInfoList)
        {
            timeInfoList = new ObservableCollection<BlackScreenInfo>(timeInfoList.OrderBy(x=>x.SetTime));
            for(int i=0;i<timeInfoList.Count;i++)
            {
                timeInfoList[i].Index=i+1;
            }
            return timeInfoList;
        }

        /// <summary>
        /// 验证时辰是否正确
        /// </summary>
        /// <returns></returns>
        private bool VaildTime()
        {
            // An empty schedule passes, so it can be sent to clear the device.
            if(DataList==null||DataList.Count==0)
                return true;
            // Collects distinct times and sorts them so only neighbours need comparing.
            List<TimeSpan> listInt = new List<TimeSpan>();
            for (int i = 0; i < DataList?.Count; i++)
            {
                if (!listInt.Contains(DataList[i].SetTime))
                    listInt.Add(DataList[i].SetTime);
            }
            listInt.Sort();
            for (int i = 0; i < listInt.Count; i++)
            {
                if (i == listInt.Count - 1)
                    break;
                // Neighbouring distinct times less than a minute apart fail, for example 08:00:00
                // and 08:00:30.
                if (listInt[i + 1] - listInt[i] < TimeSpan.FromMinutes(1))
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource(RuleExsitResourceName), ResultType.Error);
                    return false;
                }
            }
            // Exact duplicates are caught here: 08:00, 08:00 and 09:00 give two distinct times for
            // three rows.
            if(listInt.Count!= DataList.Count)
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource(RuleExsitResourceName), ResultType.Error);
                return false;          
            }
            return true;
        }


        /// <summary>
        /// A new row starts at the time from GetAddTime with the first source selected, so HDMIList
        /// must not be empty; start and end dates are both today, joined by ～ for display.
        /// </summary>
        public override BlackScreenInfo GetInitItem()
        {
            var item = new BlackScreenInfo
            {
                SetTime = GetAddTime(),
                ShowIcon = false,
                SelectedHDMI=HDMIList[0],
                RepeatType = RepeatEnum.NoRepeat,
                StartDate = DateTime.Now.ToString(DateTimeFormat),
                EndDate = DateTime.Now.ToString(DateTimeFormat)
            };
            item.EffectDateStr = item.StartDate + "～" + item.EndDate;
            item.IsUsed = true;
            return item;
        }

        /// <summary>
        /// Nothing is sent when validation fails; VaildTime has already shown the error.
        /// </summary>
        public override void ConfirmOpration(object obj)
        {
             if(VaildTime())
            {
                if (_version == InputSourceVersion.V1)
                    SendScreenAdjustInfoV1();
                else
                    SendScreenAdjustInfo();
            }
        }
    }
}
