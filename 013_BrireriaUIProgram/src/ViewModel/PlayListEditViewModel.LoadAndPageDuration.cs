/*
 * Loads a playlist into the editor view model and reacts when the user edits the selected scene's
 * duration, repeat count or play rule. LoadParamsImpl resets the editor on null input. Otherwise
 * it prefers the stored playlist with the same Uuid, initializes the scene at the given index
 * while _isSceneInitializing is set, rebuilds the page tree, and recalculates only the calculated
 * duration. The property-changed handler saves through SaveData and then calls
 * NotifyTotalDurationChanged, setting a per-property flag around its work. For JT programs, a
 * duration edit is first pushed to every widget and to its preview.
 */
using BLL.Program;
using Config;
using Brireria.Base.Log;
using Brireria.Base.Utils.Models;
using Brireria.Core.Program.Model.Data;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Program.qt;
using System;
using System.ComponentModel;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Program.ViewModel.BottomTab;
using PlayListData = Brireria.Core.Program.Model.Data.PlayListData;

namespace Brireria.UI.Program.ViewModel
{
    public partial class PlayListEditViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// Brackets its work with [PerfTiming] begin/end logs, and the outer finally runs on every
        /// exit. Steps run in order: header visibility, model selection, callback capture, scene
        /// init, page tree, duration and thumbnail check, then protocol and button refresh.
        /// </summary>
        public void LoadParamsImpl(PlayListData? data, int index, System.Action? sceneDataChanged = null, Action? sceneDataQtChanged = null)
        {
            // Stays "ok" unless the null branch changes it to "dataNull"; the finally block logs
            // it.
            string outcome = "ok";
            string planUuidLog = data?.Uuid ?? "-";
            NLogHelper.LogInfo(LogModuleType.Common, $"[PerfTiming] PlayListEditVM LoadParamsImpl begin uuid={planUuidLog} index={index}");
            try
            {
                // Clears the model, selection, tabs, previews and page tree. The early return
                // still reaches the finally, so OnInitPreviewAction(false) fires even though true
                // was never sent on this path.
                if (data == null)
                {
                    outcome = "dataNull";
                    PlayListModel = null;
                    SelectedSceneListItem = null;
                    ContainerSelected = null;
                    // 重置 TAB 索引
                    SelectedTabIndex = 0;
                    SelectedPropertySettingIndex = 0;
                    PreviewManager.Instance.DisposeAll();
                    IsUserCustomerLayout = false;
                    WidContainerSettingControlViewModel?.UpdatePages(null);
                    return;
                }

                // 根据当前标签设置对应的标题栏显示
                if (SelectedTabIndex == 9) // 布局标签
                {
                    MediumHeaderVisibility = false;
                    LayoutHeaderVisibility = true;
                }
                else if (SelectedTabIndex == 0) // 媒体标签（排期页面）
                {
                    MediumHeaderVisibility = true;
                    LayoutHeaderVisibility = false;
                }
                else // 其他标签
                {
                    MediumHeaderVisibility = false;
                    LayoutHeaderVisibility = false;
                }

                // Stored before the model is loaded so the scene index is set before InitSceneData
                // runs.
                _selectSceneIndex = index;

                // 添加调试日志：打印分辨率
                NLogHelper.LogDebug(LogModuleType.ProgramEditMessage, $"分辨率闪烁: LoadParamsImpl 加载节目，playListData={(data != null ? $"{data.Uuid}({data.Width}x{data.Height})" : "null")}，DeviceModel={(DeviceModel != null ? $"{DeviceModel.Sn}({DeviceModel.Width}x{DeviceModel.Height})" : "null")}");
                PlayListModel = data;
                ProgramType = PlayListModel.ProgramType;
                // 库中已有该节目时以库数据为准，仅记录与传入对象的分辨率差异
                var dbPlayListCommit = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(PlayListModel.Uuid);
                if (dbPlayListCommit != null)
                {
                    // A tolerance of 0.01 treats 1920 and 1920.005 as equal. Only the log level
                    // depends on this check, because the stored copy replaces the passed object
                    // either way.
                    if (Math.Abs(dbPlayListCommit.Width - data.Width) > 0.01
                        || Math.Abs(dbPlayListCommit.Height - data.Height) > 0.01)
                    {
                        NLogHelper.LogWarn(LogModuleType.ProgramEditMessage,
                            $"LoadParamsImpl 合并库数据后分辨率与传入 data 不一致 Uuid={data.Uuid} 传入data={data.Width}x{data.Height} 库latest={dbPlayListCommit.Width}x{dbPlayListCommit.Height}（若先合并后保存，可能为旧库覆盖新分辨率）");
                    }
                    else
                    {
                        NLogHelper.LogDebug(LogModuleType.ProgramEditMessage,
                            $"LoadParamsImpl 合并库数据分辨率与传入 data 一致 Uuid={data.Uuid} {data.Width}x{data.Height}");
                    }

                    // From here on, the caller's object is no longer the model. ProgramType is
                    // read again because the stored copy may carry a different type.
                    PlayListModel = dbPlayListCommit;
                    ProgramType = PlayListModel.ProgramType;
                }
                else
                {
                    // The passed object stays as PlayListModel when nothing is stored under its
                    // Uuid.
                    NLogHelper.LogInfo(LogModuleType.ProgramEditMessage,
                        "LoadParamsImpl GetPlayListDataByUuid 返回 null，不合并库数据 Uuid=" + data?.Uuid);
                }

                NLogHelper.LogInfo(LogModuleType.ProgramEditMessage, $"LoadParamsImpl 合并后 PlayListModel 分辨率={PlayListModel.Width}x{PlayListModel.Height} 设备={(DeviceModel != null ? $"{DeviceModel.Width}x{DeviceModel.Height}" : "null")}");
                // Callbacks are only overwritten when supplied, so a later call passing null keeps
                // the earlier ones.
                if (sceneDataChanged != null)
                {
                    _sceneDataChanged = sceneDataChanged;
                }
                if (sceneDataQtChanged != null)
                {
                    _sceneDataQtChanged = sceneDataQtChanged;
                }
                // 如果PlayListModel为空或index无效，使用null
                SceneData? scData = null;
                // An index at or beyond the scene count yields a null scene. For example, with 3
                // scenes, index 3 gives null and InitSceneData receives null.
                if (playListModel != null && index < playListModel.SceneItems.Count)
                {
                    scData = playListModel.SceneItems[index];
                }
                OnInitPreviewAction?.Invoke(true);
                // The flag is true only while InitSceneData runs, and the inner finally clears it
                // even if initialization throws.
                _isSceneInitializing = true;
                try
                {
                    InitSceneData(scData);
                }
                finally
                {
                    _isSceneInitializing = false;
                }
                // 更新页面目录（树形结构）
                WidContainerSettingControlViewModel?.UpdatePages(PlayListModel);
                // 设置序列相关页属性时：定位到该场景（新建文件夹或序列时可能尚无场景，scData为null）
                if (scData != null && WidContainerSettingControlViewModel != null)
                {
                    // Runs after UpdatePages so the page being selected already exists in the
                    // rebuilt tree.
                    WidContainerSettingControlViewModel.SetSelectedPage(scData.Uuid);
                }

                // Checked after InitSceneData, which may leave no scene selected.
                if (SelectedSceneListItem != null)
                {
                    var pageName = SelectedSceneListItem!.Page?.Name ?? "未知页面";
                    var pageUuid = SelectedSceneListItem!.Uuid;
                    var currentDuration = SelectedSceneListItem!.Duration;
                    var currentCalculatedDuration = SelectedSceneListItem!.CalculatedDuration;

                    NLogHelper.LogInfo(LogModuleType.ProgramEditMessage,
                        $"播放时长：初始化场景 - 页面: {pageName} (UUID: {pageUuid}), 当前Duration: {currentDuration}ms, 当前CalculatedDuration: {currentCalculatedDuration}ms");

                    // 载入时只更新计算出来的播放时长，绝不修改场景 Duration
                    Core.Program.Utils.RecalculatePageDurationCalcOnly(SelectedSceneListItem!, ProgramType.IsJtProgram());

                    // 确保 SelectedSceneListItem 的 Thumbnail 保持为 {Uuid}.jpg
                    var currentThumbnail = SelectedSceneListItem!.Thumbnail;
                    // The expected name comes from the scene's own Uuid, so a scene with Uuid X
                    // expects "X.jpg".
                    var defaultThumbnail = $"{SelectedSceneListItem!.Uuid}.jpg";
                    if (currentThumbnail != defaultThumbnail)
                    {
                        // 先恢复为 {Uuid}.jpg（不复用共享缩略图）
                        SelectedSceneListItem!.Thumbnail = $"{SelectedSceneListItem!.Uuid}.jpg";
                        // The path is rebuilt from the restored name and the playlist Uuid so that
                        // name and path stay consistent.
                        SelectedSceneListItem!.Thumbpath = CommonFolderHelper.GetThumbnailPath(SelectedSceneListItem!.Thumbnail, PlayListModel.Uuid);
                    }
                }

                UpdateJtProgramProtocol();

                // 更新试播按钮可见性，根据试播状态刷新
                UpdateTaskRunningVisibility();

                IsUserCustomerLayout = false;
                // Raised explicitly because the model has been replaced and ClearIsEnabled depends
                // on it.
                RaisePropertyChanged(nameof(ClearIsEnabled));
            }
            finally
            {
                // Sent on every exit, including the null branch and exceptions, so the preview
                // side is always told that loading ended.
                OnInitPreviewAction?.Invoke(false);
                // Prefers the model's Uuid, which may be the stored copy's, then the passed data,
                // then "-".
                var planUuidLogEnd = PlayListModel?.Uuid ?? data?.Uuid ?? "-";
                NLogHelper.LogInfo(LogModuleType.Common, $"[PerfTiming] PlayListEditVM LoadParamsImpl end outcome={outcome} uuid={planUuidLogEnd} index={index}");
            }
        }

        /// <summary>
        /// Invoked with true just before scene initialization and with false when LoadParamsImpl
        /// finishes.
        /// </summary>
        public Action<bool>? OnInitPreviewAction { get; set; }

        /// <summary>
        /// addPreview defaults to true, which is the value LoadParamsImpl relies on.
        /// </summary>
        private void InitSceneData(SceneData? scData, bool addPreview = true)
        {
            InitSceneDataImpl(scData, addPreview);
        }

        /// <summary>
        /// Handles Duration, RepeatCount and Rules changes on the selected scene; other properties
        /// are ignored. Every exception is caught and logged, so a failed save never propagates to
        /// the caller.
        /// </summary>
        private void SelectedSceneListItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(SelectedSceneListItem.Duration):
                        // A Duration change raised while this case is already running returns at
                        // once, so the save and the refresh happen once per outer change.
                        if (_isDurationChanging) return;
                        _isDurationChanging = true;
                        try
                        {
                            var userSetDuration = SelectedSceneListItem?.Duration;
                            var pageName = SelectedSceneListItem?.Page?.Name ?? "未知页面";
                            var pageUuid = SelectedSceneListItem?.Uuid ?? Guid.Empty;
                            var rules = SelectedSceneListItem?.Rules ?? "TIMES";
                            var currentCalculatedDuration = SelectedSceneListItem?.CalculatedDuration;

                            NLogHelper.LogInfo(LogModuleType.ProgramEditMessage,
                                $"播放时长：用户手动修改Duration - 页面: {pageName} (UUID: {pageUuid}), " +
                                $"规则: {rules}, 新Duration: {userSetDuration}ms, CalculatedDuration: {currentCalculatedDuration}ms");

                            // Widget durations are updated before SaveData so the saved page
                            // already holds them.
                            SetJtProgramWidgetDuration();
                            SaveData(true, false);
                            RaisePropertyChanged(nameof(SelectedSceneListItem));
                            // Called after saving so the displayed total reflects the new page
                            // duration.
                            PlayListModel?.NotifyTotalDurationChanged();

                            NLogHelper.LogInfo(LogModuleType.ProgramEditMessage,
                                $"播放时长：用户手动修改Duration完成 - 页面: {pageName} (UUID: {pageUuid}), Duration已保存: {userSetDuration}ms");
                        }
                        finally
                        {
                            _isDurationChanging = false;
                        }
                        break;

                    case nameof(SelectedSceneListItem.RepeatCount):
                        // 用户手动修改页面次数：Duration 和 CalculatedDuration 保持不变
                        if (SelectedSceneListItem != null)
                        {
                            var repeatCount = SelectedSceneListItem.RepeatCount;

                            NLogHelper.LogInfo(LogModuleType.ProgramEditMessage,
                                $"播放时长：页面次数变更 - 页面 {SelectedSceneListItem.Page?.Name} (UUID: {SelectedSceneListItem.Uuid}) " +
                                $"页面次数已修改为: {repeatCount}，保持 CalculatedDuration 不变（不重新计算）");

                            // The flag is true only around the save and refresh, and it is cleared
                            // even if SaveData throws.
                            _isRepeatCountChanging = true;
                            try
                            {
                                // 直接保存和刷新
                                SaveData(true, false);
                                RaisePropertyChanged(nameof(SelectedSceneListItem));
                            }
                            finally
                            {
                                _isRepeatCountChanging = false;
                            }

                            PlayListModel?.NotifyTotalDurationChanged();
                        }
                        break;

                    case nameof(SelectedSceneListItem.Rules):
                        if (SelectedSceneListItem != null)
                        {
                            var currentRule = SelectedSceneListItem.Rules;
                            // Used only in the log line below.
                            var oldRules = e.PropertyName == nameof(SelectedSceneListItem.Rules) && sender is SceneData oldSD ? oldSD.Rules : null;

                            // 如果用户选择按时长播放，但设备不支持单页面时长，需要转换为支持的播放模式
                            if (!string.IsNullOrWhiteSpace(currentRule) && currentRule.ToUpper() == "DURATION")
                            {
                                // The rule is written back to the scene only when conversion
                                // changes it; otherwise the user's choice stays.
                                var convertedRule = Core.Program.Utils.ConvertRuleForDevice(currentRule, IsSupportPageDuration);
                                if (convertedRule != currentRule)
                                {
                                    NLogHelper.LogDebug(LogModuleType.ProgramEditMessage,
                                        $"播放规则：用户选择按时长播放，根据IsSupportPageDuration({IsSupportPageDuration})转换规则: {currentRule} -> {convertedRule}");
                                    currentRule = convertedRule;
                                    SelectedSceneListItem.Rules = convertedRule;
                                }
                            }

                            // 当用户切换页面播放方式时，不需要重新计算播放时长，使用用户已经设置的值
                            NLogHelper.LogDebug(LogModuleType.ProgramEditMessage,
                                $"播放时长：页面 {SelectedSceneListItem.Page?.Name} (UUID: {SelectedSceneListItem.Uuid}) 规则已切换: {oldRules} -> {currentRule}，保持用户已设置的值（不重新计算）");

                            _isRulesChanging = true;
                            try
                            {
                                NLogHelper.LogDebug(LogModuleType.ProgramEditMessage,
                                    $"播放时长：保存前检查 - SelectedSceneListItem.Rules = {SelectedSceneListItem.Rules}");

                                // 直接保存和刷新
                                SaveData(true, false);

                                NLogHelper.LogDebug(LogModuleType.ProgramEditMessage,
                                    $"播放时长：保存后检查 - SelectedSceneListItem.Rules = {SelectedSceneListItem.Rules}");

                                // 确保 Rules 不被覆盖：如果 Rules 值不对，强制恢复
                                if (SelectedSceneListItem.Rules != currentRule && !string.IsNullOrEmpty(currentRule))
                                {
                                    NLogHelper.LogWarn(LogModuleType.ProgramEditMessage,
                                        $"播放时长：检测到 Rules 被错误覆盖，从 {SelectedSceneListItem.Rules} 恢复为 {currentRule}");
                                    SelectedSceneListItem.Rules = currentRule;
                                }
                            }
                            finally
                            {
                                _isRulesChanging = false;
                            }

                            PlayListModel?.NotifyTotalDurationChanged();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.ProgramEditMessage, "SelectedSceneListItemPropertyChanged", ex);
            }
        }

        private void SetJtProgramWidgetDuration()
        {
            // Does nothing unless a playlist is loaded, it is a JT program and a scene is
            // selected.
            if (playListModel != null && playListModel.ProgramType.IsJtProgram() && SelectedSceneListItem != null)
            {
                for (int i = 0; i < SelectedSceneListItem.Page.WidgetContainers.Count; i++)
                {
                    foreach (var widgetData in SelectedSceneListItem.Page.WidgetContainers[i].Contents.Widgets)
                    {
                        // A scene without a Duration falls back to 10000 ms for every widget on
                        // the page.
                        widgetData.Duration = SelectedSceneListItem.Duration ?? 10000;
                        // Previews are looked up by the widget Uuid string. A widget without a
                        // preview still gets its data duration, but nothing is pushed to a
                        // preview.
                        var widgetPreviewBase = PreviewManager.Instance.GetWidgetPreview(widgetData.Uuid.ToString());

                        if (widgetPreviewBase != null)
                        {
                            SetJtTextDuration(widgetData, widgetPreviewBase, SelectedSceneListItem.Duration ?? 10000);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Only the preview receives the 600000 ms override; the widget data keeps the duration set
        /// in SetJtProgramWidgetDuration. Non-rich-text widgets, or rich text without enabled
        /// audio, get the passed duration.
        /// </summary>
        private void SetJtTextDuration(WidgetData widget, WidgetPreviewBase widgetPreviewBase, long duration)
        {
            if (widget.Type == Brireria.Core.Program.Models.Enums.MediaTypeEnum.RICH_TEXT.ToString())
            {
                //检查是否有音频 AudioAttribute
                var media = widget.GetMetadata<Brireria.Core.Program.Models.JsonModel.RichText.RichTextInfo>();
                // Missing metadata or disabled audio falls through to the normal duration below.
                if (media != null)
                {
                    if (media.Content.AudioAttribute != null && media.Content.AudioAttribute.Enable)
                    {
                        //如果开启了音频，强制设置播放时长600s，其实无意义，播放+暂停都是操控
                        widgetPreviewBase.SetWidgetDuration(600000);
                        return;
                    }
                }
            }
            widgetPreviewBase.SetWidgetDuration(duration);
        }


    }
}
