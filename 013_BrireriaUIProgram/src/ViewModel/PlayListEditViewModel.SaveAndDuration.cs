/*
 * Keeps the editor's selected page in sync with the play list model, stores the play list through
 * the play list service, and keeps page play durations current as widgets change. SaveDataCore is
 * the main path: it writes the selected page and container back, may recalculate the page
 * duration, stores the data, updates device program links and then fires the scene-changed
 * callbacks. SelectWidgetChanged builds the property panel for a widget and connects its view
 * model back to SaveData and to duration recalculation. OnWidgetDurationCallback takes durations
 * reported by the preview and recalculates the selected page when the widget is on it. These share
 * playListModel, the selected scene item, containerSelected and several in-progress flags.
 */
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Utils.Models;
using Brireria.Core.Program.Model;
using Brireria.Core.Program.Model.Data;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Brireria.Core.Program;
using Newtonsoft.Json;
using Brireria.Core.Program.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Brireria.UI.Program.ViewModel;
using System.Windows.Threading;
using Brireria.Core.TaskCenter;
using Brireria.UI.TaskCenter;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Program.Helper;


namespace Brireria.UI.Program.ViewModel
{
    public partial class PlayListEditViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// checkCurrentPage writes the selected page and container back into
        /// playListModel.SceneItems, and recalculatePageDuration allows a duration recalculation.
        /// After that the steps always run in this order: normalize repeat counts, store, update
        /// device links, update the protocol, fire callbacks.
        /// </summary>
        private void SaveDataCore(bool checkCurrentPage, bool recalculatePageDuration)
        {
            if (playListModel == null)
                return;

            // && binds tighter than ||, so the flag is false when a custom layout has zero
            // containers or the selected page has any containers, and true otherwise. With no
            // selection both comparisons against null are false, so it becomes true. It is set
            // before the null check below so the indicator still updates when nothing is selected.
            IsShowNoWid = (IsUserCustomerLayout && SelectedSceneListItem?.Page?.WidgetContainers?.Count == 0 ||
                            (SelectedSceneListItem != null && SelectedSceneListItem?.Page?.WidgetContainers?.Count > 0)) ? false : true;

            
            // With no selected page nothing is stored and no callbacks fire.
            if (_selectedSceneListItem == null)
            {
                return;
            }
            if (checkCurrentPage)
            {
                // The page is matched by name, so if two pages share a name the first one in
                // SceneItems is used.
                var item = playListModel.SceneItems.FirstOrDefault(r => r.Page.Name.Equals(_selectedSceneListItem.Page.Name));
                if (item == null)
                {
                    return;
                }
                // The ZOrder values are rewritten from list position before the container is put
                // back, so widgets at indexes 0, 1 and 2 get ZOrder 1, 2 and 3. If Contents is
                // null, the comparison with null is false and the loop is skipped.
                if(containerSelected != null)
                {
                    var index = item.Page.WidgetContainers.IndexOf(containerSelected);
                    if (index != -1)
                    {
                        for (int i = 0; i < item.Page.WidgetContainers[index].Contents?.Widgets.Count; i++)
                        {
                            var widget = item.Page.WidgetContainers[index].Contents.Widgets[i];
                            if (widget != null)
                            {
                                widget.ZOrder = i + 1;
                            }
                        }
                        // The container is replaced at the same index in the selected page,
                        // keeping its position among the other containers.
                        _selectedSceneListItem.Page.WidgetContainers.RemoveAt(index);
                        _selectedSceneListItem.Page.WidgetContainers.Insert(index, containerSelected);
                    }
                }
                {
                    // The selected item replaces the matched item at the same position, so the
                    // page order in the play list stays the same.
                    var index = playListModel.SceneItems.IndexOf(item);
                    if (index >= 0 && index < playListModel.SceneItems.Count)
                    {
                        // Rules is captured before the remove and insert. If they change it, a
                        // non-empty earlier value is put back; an earlier null or empty value is
                        // not restored.
                        var beforeReplaceRules = _selectedSceneListItem.Rules;
                        
                        NLogHelper.LogDebug($"播放时长：SaveData - 保存前 Rules = {beforeReplaceRules}，准备替换 SceneItems[{index}]", nameof(SaveDataCore));
                        
                        playListModel.SceneItems.RemoveAt(index);
                        playListModel.SceneItems.Insert(index, _selectedSceneListItem);
                        
                        if (_selectedSceneListItem.Rules != beforeReplaceRules && !string.IsNullOrEmpty(beforeReplaceRules))
                        {
                            NLogHelper.LogWarn($"播放时长：SaveData - 检测到 Rules 在替换后被覆盖，从 {_selectedSceneListItem.Rules} 恢复为 {beforeReplaceRules}", nameof(SaveDataCore));
                            _selectedSceneListItem.Rules = beforeReplaceRules;
                        }
                        
                        NLogHelper.LogDebug($"播放时长：SaveData - 替换后 Rules = {_selectedSceneListItem.Rules}", nameof(SaveDataCore));
                    }
                }
            }
            
            if (recalculatePageDuration && SelectedSceneListItem != null)
            {
                // These values are taken before recalculation only so the before and after figures
                // can be logged; "TIMES" is only a display default for the log.
                var pageName = SelectedSceneListItem?.Page?.Name ?? "未知页面";
                var pageUuid = SelectedSceneListItem?.Uuid ?? Guid.Empty;
                var currentRules = SelectedSceneListItem?.Rules ?? "TIMES";
                var currentDuration = SelectedSceneListItem?.Duration;
                var currentCalculatedDuration = SelectedSceneListItem?.CalculatedDuration;

                // Recalculation runs only when none of the four in-progress flags is set.
                // Otherwise each set flag is logged and the page keeps its current Duration and
                // CalculatedDuration.
                if (!_isSceneInitializing && !_isRulesChanging && !_isRepeatCountChanging && !_isDurationChanging)
                {
                    NLogHelper.LogInfo($"播放时长：SaveData - 组件变化触发重算 - 页面: {pageName} (UUID: {pageUuid}), 规则: {currentRules}, 当前Duration: {currentDuration}ms, 当前CalculatedDuration: {currentCalculatedDuration}ms");
                    
                    RecalculateSelectedScenePageDurationByCapability();
                    // The play list total is notified after the page changes, so the total display
                    // reflects the new page value.
                    PlayListModel?.NotifyTotalDurationChanged();
                    
                    var newDuration = SelectedSceneListItem?.Duration;
                    var newCalculatedDuration = SelectedSceneListItem?.CalculatedDuration;
                    NLogHelper.LogInfo($"播放时长：SaveData - 组件变化重算完成 - 页面: {pageName} (UUID: {pageUuid}), Duration: {currentDuration}ms -> {newDuration}ms, CalculatedDuration: {currentCalculatedDuration}ms -> {newCalculatedDuration}ms");
                }
                else
                {
                    // Collects every flag that blocked the recalculation, so the summary line
                    // below lists all reasons when more than one is set.
                    var blockingReasons = new List<string>();
                    if (_isSceneInitializing)
                    {
                        blockingReasons.Add("场景正在初始化");
                        NLogHelper.LogInfo($"播放时长：SaveData - 跳过重算 - 页面: {pageName} (UUID: {pageUuid}), 原因: 场景正在初始化（_isSceneInitializing=true），保持页面时长: {currentDuration}ms");
                    }
                    if (_isDurationChanging)
                    {
                        blockingReasons.Add("页面时长正在手动修改");
                        NLogHelper.LogInfo($"播放时长：SaveData - 跳过重算 - 页面: {pageName} (UUID: {pageUuid}), 原因: 页面时长正在手动修改（_isDurationChanging=true），保持用户设置的值: {currentDuration}ms");
                    }
                    if (_isRulesChanging)
                    {
                        blockingReasons.Add("规则正在切换");
                        NLogHelper.LogInfo($"播放时长：SaveData - 跳过重算 - 页面: {pageName} (UUID: {pageUuid}), 原因: 规则正在切换（_isRulesChanging=true），保持用户设置的值: {currentDuration}ms");
                    }
                    if (_isRepeatCountChanging)
                    {
                        blockingReasons.Add("页面次数正在修改");
                        NLogHelper.LogInfo($"播放时长：SaveData - 跳过重算 - 页面: {pageName} (UUID: {pageUuid}), 原因: 页面次数正在修改（_isRepeatCountChanging=true），保持已计算的值: {currentCalculatedDuration}ms");
                    }
                    
                    NLogHelper.LogInfo($"播放时长：SaveData - 跳过重算汇总 - 页面: {pageName} (UUID: {pageUuid}), 跳过原因: {string.Join(", ", blockingReasons)}");
                }
            }

            if (playListModel != null)
            {
                // Runs before UpdatePlayList so the normalized repeat counts are what gets stored.
                Brireria.Core.Program.Utils.NormalizeWidgetRepeatCount(playListModel);
            }
            // A failed store is only logged; device links, protocol update and callbacks still
            // run.
            if (!UpdatePlayList())
            {
                NLogHelper.LogInfo($"实时更新节目数据失败");
            }

            // Same conditions as the block below except for the program-switch flag, so this only
            // logs when a switch load is the one thing holding back the link update.
            if (_programSwitchLoadInProgress && !_suppressDeviceRelatedProgramOnSave && isSelectRelated && isLoadRelated && isErrorRelated && DeviceModel != null)
            {
                NLogHelper.LogDebug(
                    "保存节目跳过关联更新：节目切换加载中（至 ApplicationIdle 后解除）",
                    nameof(SaveDataCore));
            }

            if (!_suppressDeviceRelatedProgramOnSave && isSelectRelated && isLoadRelated && isErrorRelated && DeviceModel != null && !_programSwitchLoadInProgress)
            {
                NLogHelper.LogInfo($"isSelectRelated={isSelectRelated},isLoadRelated={isLoadRelated} ");
                //更新关联节目
                ClearRelatedProgramsAction?.Invoke();
                TopSelectedRelatedProgramAction?.Invoke(playListModel.Uuid);

                NLogHelper.LogDebug($"保存节目更新关联关系Sn{DeviceModel.Sn}, Uuid={playListModel.Uuid}");
                NormalSingleton<global::BLL.Program.PlayListService>.Instance.UpdateDeviceRelatedProgram(
                    DeviceModel.Sn,
                    playListModel.Uuid,
                    0);
            }
            // Runs after the store, then the two scene callbacks fire in a fixed order, plain
            // before Qt. The log lines around the Qt callback record the managed thread id and
            // whether the call is on the WPF dispatcher thread.
            UpdateJtProgramProtocol();
            _sceneDataChanged?.Invoke();
            NLogHelper.LogDebug(
                $"[ImageEditDiag] SaveDataCore invoke sceneQtChanged prog={playListModel.Uuid} " +
                $"tid={System.Environment.CurrentManagedThreadId} ui={(System.Windows.Application.Current?.Dispatcher.CheckAccess() ?? false)}",
                nameof(SaveDataCore));
            _sceneDataQtChanged?.Invoke();
            NLogHelper.LogDebug(
                $"[ImageEditDiag] SaveDataCore sceneQtChanged returned prog={playListModel.Uuid}",
                nameof(SaveDataCore));
        }
        /// <summary>
        /// Copies the stored name, and for JT data the stored JTProgramId, into the model before
        /// writing it back, so the write keeps those stored values. If no stored copy exists the
        /// model's own values are kept. Returns false with no model; otherwise it returns the
        /// service's result.
        /// </summary>
        private bool UpdatePlayList()
        {
            if (playListModel == null)
            {
                return false;
            }

            var playList = NormalSingleton<global::BLL.Program.PlayListService>.Instance.GetPlayListDataByUuid(playListModel.Uuid);
            if (playList != null)
            {
                playListModel.Name = playList.Name;
            }

            if (playListModel is JtPlayListData jtPlay)
            {
                if (playList is JtPlayListData jt)
                {
                    jtPlay.JTProgramId = jt.JTProgramId;
                }
            }

            return NormalSingleton<global::BLL.Program.PlayListService>.Instance.UpdatePlayList(playListModel);
        }

        /// <summary>
        /// Invoked at the end of SelectWidgetChanged with the newly selected widget.
        /// </summary>
        public Action<WidgetData> OnSelectWidgetChanged { get; set; }
        
        private void SelectWidgetChanged(WidgetData widget)
        {
            // A null widget or a widget with no Type clears the property panel and returns before
            // OnSelectWidgetChanged, so subscribers are not told about a cleared selection.
            if (widget == null || widget.Type == null)
            {
                CurrentControl = null;
                return;
            }
            HideTextEdit();
            var preview = PreviewManager.Instance.GetWidgetPreview(widget.Uuid.ToString());
            // The property control comes from a shared manager and may be reused. Its view model
            // is given the device, the current container, the widget and a save callback that
            // calls SaveData(true).
            CurrentControl=RightPropertyControlManager.Instance.GetOrCreatePropertyControl(widget, ProgramRealTimeCheck, ProgramType.IsJtProgram(), SetTextAction);
            if (CurrentControl != null)
            {
                var viewModel = (CurrentControl as FrameworkElement).DataContext as WidgetPropertyBaseViewModel;
                if (viewModel != null)
                {
                    viewModel.OnSetDeviceModel(DeviceModel);
                    viewModel.SelectWidgetContainer = containerSelected;
                    viewModel.SelectWidget = widget;
                    viewModel.ResisterSaveCallBack(()=> 
                    { 
                        SaveData(true);                        
                    });
                    
                    // 播放时长变更回调：当子组件播放时长变更时，重新计算页面播放时长
                    viewModel.OnWidgetDurationChangedCallback = (recalculate) =>
                    {
                        // Runs only when the property view model asks for recalculation and a page
                        // is selected; the old values are kept to detect changes afterwards.
                        if (recalculate && SelectedSceneListItem != null)
                        {
                            var oldDuration = SelectedSceneListItem.Duration;
                            var oldCalculatedDuration = SelectedSceneListItem.CalculatedDuration;
                            var pageName = SelectedSceneListItem.Page?.Name ?? "未知页面";
                            var pageUuid = SelectedSceneListItem.Uuid;
                            var currentRules = SelectedSceneListItem.Rules ?? "TIMES";
                            
                            NLogHelper.LogInfo($"播放时长：组件播放时长变更回调 - 页面: {pageName} (UUID: {pageUuid}), 规则: {currentRules}, 原Duration: {oldDuration}ms, 原CalculatedDuration: {oldCalculatedDuration}ms, 开始重新计算");
                            
                            RecalculateSelectedScenePageDurationByCapability();
                            
                            // 确保 Duration 更新后触发 PropertyChanged，使页面属性区域能够刷新
                            var newDuration = SelectedSceneListItem.Duration;
                            var newCalculatedDuration = SelectedSceneListItem.CalculatedDuration;
                            NLogHelper.LogDebug($"播放时长：组件播放时长变更回调 - 计算完成，Duration: {oldDuration}ms -> {newDuration}ms，CalculatedDuration: {oldCalculatedDuration}ms -> {newCalculatedDuration}ms");
                            
                            // 如果 Duration 发生了变化，确保触发 PropertyChanged
                            if (SelectedSceneListItem.Duration != oldDuration)
                            {
                                // Only a Duration that changed to a non-null value is re-raised; a
                                // Duration that became null is not set again here.
                                if (SelectedSceneListItem.Duration.HasValue)
                                {
                                    NLogHelper.LogDebug($"播放时长：组件播放时长变更回调 - 页面播放时长已更新: {oldDuration}ms -> {newDuration}ms，强制触发 PropertyChanged 事件");
                                    var tempDuration = SelectedSceneListItem.Duration;
                                    // 先设置为 null，再设置为新值，确保 PropertyChanged 被触发
                                    SelectedSceneListItem.Duration = null;
                                    SelectedSceneListItem.Duration = tempDuration;
                                }
                            }
                            // A CalculatedDuration change raises a change for the whole
                            // SelectedSceneListItem property rather than for one field.
                            if (SelectedSceneListItem.CalculatedDuration != oldCalculatedDuration)
                            {
                                NLogHelper.LogDebug($"播放时长：组件播放时长变更回调 - CalculatedDuration 已更新: {oldCalculatedDuration}ms -> {newCalculatedDuration}ms");
                                // 如果 CalculatedDuration 发生了变化，直接触发 PropertyChanged
                                RaisePropertyChanged(nameof(SelectedSceneListItem));
                            }
                            
                            // 确保父节目更新总时长显示
                            PlayListModel?.NotifyTotalDurationChanged();
                            NLogHelper.LogDebug($"播放时长：组件播放时长变更回调 - 已更新节目总时长显示，当前页面播放时长: {newDuration}ms，CalculatedDuration: {newCalculatedDuration}ms");
                        }
                    };
                }
            }
            // The preview is fetched before the property control is built but marked selected only
            // after the view model is wired.
            if (preview != null)
            {
                preview.SetWidgetSelect(true);
            }
            OnSelectWidgetChanged?.Invoke(widget);
            
        }

        
        
        /// <summary>
        /// Handles duration reports from the preview. Each early return skips page recalculation,
        /// and any exception is logged and swallowed so the preview caller never sees it.
        /// </summary>
        public void OnWidgetDurationCallback(Brireria.UI.Program.qt.DurationCallbackData callbackData)
        {
            try
            {
                if (callbackData == null)
                {
                    NLogHelper.LogWarn("播放时长回调：回调数据为空");
                    return;
                }
                if (_deviceModel == null || !_deviceModel.IsSupportPageDuration())
                {
                    // 不按页面时长播放（如标牌器）：播放页可能仍有子组件时长回调，但不写回页面/组件时长
                    NLogHelper.LogDebug($"播放时长回调：设备不支持页面按时长播放，跳过预览对组件与页面时长的回写，callbackId={callbackData.Id}, callbackType={callbackData.Type}, callbackDuration={callbackData.Duration}ms");
                    return;
                }
                // 更新组件的播放时长
                var widgetData = MediaWidgetBase.UpdateWidgetDuration(callbackData);
                // A null result means the widget was not found or not updated, so the page is left
                // unchanged.
                if (widgetData == null)
                {
                    NLogHelper.LogDebug("播放时长回调：未找到或未更新组件，跳过页面时长重新计算");
                    return;
                }

                // 重新计算当前选中页面的播放时长（只计算当前页面，保持编辑态响应及时）
                if (SelectedSceneListItem?.Page == null)
                {
                    NLogHelper.LogDebug("播放时长回调：当前未选中页面，跳过页面时长重新计算");
                    return;
                }

                // 检查组件是否在当前选中的页面中（兼容容器列表和 Page.Widgets，页面缩略图与属性应一致）
                bool foundInContainer = SelectedSceneListItem.Page.WidgetContainers != null &&
                    SelectedSceneListItem.Page.WidgetContainers.Any(container =>
                        container?.Contents?.Widgets != null &&
                        container.Contents.Widgets.Any(w => w.Uuid.ToString() == widgetData.Uuid.ToString()));

                // 旧版本兼容：检查组件是否直接在 Page.Widgets 中
                bool foundInPageWidgets = false;
                // Widgets are compared by the string form of their Uuid, both in containers and
                // directly on the page. A widget in either place counts as on the selected page.
                if (SelectedSceneListItem.Page.Widgets != null && SelectedSceneListItem.Page.Widgets.Count > 0)
                {
                    NLogHelper.LogDebug($"播放时长回调：检测到页面 {SelectedSceneListItem.Page?.Name} 存在直接挂载的媒体（Page.Widgets 数量: {SelectedSceneListItem.Page.Widgets.Count}），这可能是来自旧版本的数据");
                    foundInPageWidgets = SelectedSceneListItem.Page.Widgets.Any(w => w.Uuid.ToString() == widgetData.Uuid.ToString());
                }

                // 兼容：直接修改 SelectedSceneListItem.Page.Widgets 时组件不在容器中，仍需在回调时重新计算并更新属性区
                if (foundInContainer || foundInPageWidgets)
                {
                    // Unlike SaveDataCore, this path checks none of the in-progress flags, so a
                    // preview report recalculates even while the user is editing the duration or
                    // rules.
                    var oldDuration = SelectedSceneListItem.Duration;
                    var oldCalculatedDuration = SelectedSceneListItem.CalculatedDuration;
                    var isJtProgram = ProgramType.IsJtProgram();
                    var pageName = SelectedSceneListItem.Page?.Name ?? "未知页面";
                    var pageUuid = SelectedSceneListItem.Uuid;
                    var currentRules = SelectedSceneListItem.Rules ?? "TIMES";

                    NLogHelper.LogInfo($"播放时长：预览回调 - 页面: {pageName} (UUID: {pageUuid}), 规则: {currentRules}, 原Duration: {oldDuration}ms, 原CalculatedDuration: {oldCalculatedDuration}ms, JT节目: {isJtProgram}");

                    RecalculateSelectedScenePageDurationByCapability();

                    var newDuration = SelectedSceneListItem.Duration;
                    var newCalculatedDuration = SelectedSceneListItem.CalculatedDuration;

                    NLogHelper.LogDebug($"播放时长回调：已重新计算页面 {SelectedSceneListItem.Page?.Name} (UUID: {SelectedSceneListItem.Uuid}) 的播放时长，Duration: {oldDuration}ms -> {newDuration}ms，CalculatedDuration: {oldCalculatedDuration}ms -> {newCalculatedDuration}ms");

                    // 刷新右边属性显示区域：当前选中页面的播放时长和次数显示
                    RaisePropertyChanged(nameof(SelectedSceneListItem));

                    // 确保父节目更新总时长显示
                    PlayListModel?.NotifyTotalDurationChanged();
                }
                else
                {
                    NLogHelper.LogDebug($"播放时长回调：组件 {widgetData.Uuid} 不在当前选中的页面中，跳过页面时长重新计算");
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("播放时长回调：处理失败", ex);
            }
        }

        /// <summary>
        /// Does nothing with no selected page. For JT programs includeMediaOnlyWhenPlayDuration is
        /// true. A device that supports page duration uses RecalculatePageDurationAndOverride;
        /// otherwise, including when DeviceModel is null (null == true is false),
        /// RecalculatePageDurationCalcOnly is used.
        /// </summary>
        private void RecalculateSelectedScenePageDurationByCapability()
        {
            if (SelectedSceneListItem == null)
            {
                return;
            }
            bool includeMediaOnlyWhenPlayDuration = ProgramType.IsJtProgram();
            if (DeviceModel?.IsSupportPageDuration() == true)
            {
                Brireria.Core.Program.Utils.RecalculatePageDurationAndOverride(SelectedSceneListItem, includeMediaOnlyWhenPlayDuration);
            }
            else
            {
                Brireria.Core.Program.Utils.RecalculatePageDurationCalcOnly(SelectedSceneListItem, includeMediaOnlyWhenPlayDuration);
            }
        }
    }
}
