/*
 * Holds the playlist editor's bindable state and the handlers that keep it in step with
 * message-center notifications, device program imports and the page settings panel. Assigning
 * PlayListModel is the main entry point: it clears the aspect-ratio lock on every widget
 * container, rewrites the display ratio of picture, video and GIF widgets, re-attaches import-task
 * tracking, and recomputes the super-wide flag and container screen size. Page-panel callbacks,
 * drag-and-drop changes and rule conversions all act on SelectedSceneListItem and then call
 * SaveData(true), so the selected scene is the shared state most of this code depends on. Layout
 * presets come from two sources: seven built-in splits, and custom splits kept as a JSON list at
 * CommonFolderHelper.LayoutBorderPath, which is rewritten in full whenever one is added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Threading.Tasks;
using Base.MessageCenter;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Config;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.ProgramImport;
using Brireria.Core.ProgramImport.Model;
using Brireria.Core.TaskCenter;
using Brireria.Base.Log;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Program.Converters;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.View.BottomTab;
using Brireria.UI.Program.ViewModel.BottomTab;
using Point = System.Windows.Point;
using PlayListData = Brireria.Core.Program.Model.Data.PlayListData;

namespace Brireria.UI.Program.ViewModel
{
    public partial class PlayListEditViewModel : UiDeviceSelectedViewModel
    {
        ~PlayListEditViewModel()
        {
            // Detaches every handler this view model registered on the publish task manager and
            // the message center, using the same message keys, so the singletons stop calling into
            // this instance once it is finalized.
            PublichTaskManager.GetInstance().TaskStatusChanged -= OnTaskStatusChanged;
            MessageCenter.Instance.Unsubscribe("Program_PublishBtnIsEnableMessage", OnPublishBtnIsEnableAction);
            MessageCenter.Instance.Unsubscribe("Program_BatchPublishBtnIsEnableMessage", OnBatchPublishBtnIsEnableAction);
            MessageCenter.Instance.Unsubscribe("DeviceReadProgram", OnDeviceReadProgram);
            MessageCenter.Instance.Unsubscribe("TaskCenter_TaskStatusChanged", OnTaskCenter_TaskStatusChanged);
            MessageCenter.Instance.Unsubscribe("TaskCenter_TaskGroupProgressChanged",
                OnTaskCenter_TaskGroupProgressChanged);
            MessageCenter.Instance.Unsubscribe("TaskCenterRetryMessage", OnTaskCenter_RetryMessageChanged);
            MessageCenter.Instance.Unsubscribe("DeviceScreenResolutionChanged", OnDeviceScreenResolutionChanged);
            MessageCenter.Instance.Unsubscribe("Program_MediaImported", OnProgramMediaImportedAction);
           
        }

        private void OnProgramMediaImportedAction(object sender, MessageEventArgs message)
        {
            // Only a positive count records an import; zero, negative or non-integer payloads are
            // ignored.
            if (message.Data is int and > 0)
            {
                TrackMediaEdit(MediaTypeManagerOperationType.ImportMedia);
            }
        }
        
        private void OnDeviceReadProgram(object sender, MessageEventArgs message)
        {
            if (message.Data is PlayListData playListModel)
            {
                // Tracking runs before the assignment. Assigning PlayListModel then runs the full
                // setter: normalization, import-task lookup and screen-size updates.
                TrackProgramManagement(ProgramManagementOperationType.EditProgram, playListModel.Name, true);
                this.PlayListModel = playListModel;
            }
        }

        private void OnPublishBtnIsEnableAction(object sender, MessageEventArgs message)
        {
            if (message.Data is bool isEnalba)
            {
                // While a task is shown as running, incoming enable/disable messages are dropped,
                // so a message cannot re-enable publishing during a run.
                if (IsShowTaskRunning == false)
                {
                    IsPublishButtonEnabled = isEnalba;
                }
            }
        }

        private void OnBatchPublishBtnIsEnableAction(object sender, MessageEventArgs message)
        {
            if (message.Data is bool isEnalba)
            {
                // Uses the same running-task gate as the single publish button.
                if (IsShowTaskRunning == false)
                {
                    IsBatchPublishButtonEnabled = isEnalba;
                }
            }
        }

        #region 素材拖拽

        public MediumDragHandler MediumDragHandler
        {
            get => _mediumDragHandler;
            set
            {
                _mediumDragHandler = value;
                RaisePropertyChanged(nameof(MediumDragHandler));
            }
        }

        #endregion

        #region 素材拖拽添加

        public MediumDropHandler MediumDropHandler
        {
            get => mediumDropHandler;
            set
            {
                mediumDropHandler = value;
                RaisePropertyChanged(nameof(MediumDropHandler));
            }
        }

        /// <summary>
        /// Renumbers the audio first so that the save that follows writes the new order.
        /// </summary>
        private void DeviceDropHandler_DataChanged(object sender, EventArgs e)
        {
            UpdateIndex();
            SaveData(true);
        }

        /// <summary>
        /// Renumbers the selected page's background audio list from 1 in list order, e.g. after a
        /// drop the three items become 1, 2, 3. With no selected scene or no audio list, nothing
        /// changes.
        /// </summary>
        private void UpdateIndex()
        {
            AudioListData audioListData = SelectedSceneListItem?.Page.Border.AudioListData;
            if (audioListData == null)
            {
                return;
            }

            int index = 1;
            foreach (AudioDetail audio in audioListData.audioList)
            {
                audio.Index = index++;
            }
        }

        #endregion
        
        #region 监听鼠标，是否在选中其他控件
        /// <summary>
        /// Plain auto-property with no change notification, so bindings are not refreshed when it
        /// changes.
        /// </summary>
        public int MouseSeletedCount { get; set; } = 0;

        #endregion

        #region 超大宽节目窗口

        public bool IsSuperWideProgram
        {
            get => _isSuperWideProgram;
            set
            {
                _isSuperWideProgram = value;
                RaisePropertyChanged(nameof(IsSuperWideProgram));
            }
        }

        #endregion

        #region 设备是否支持按页持续播放时长(IsSupportPageDuration)

        /// <summary>
        /// 设备是否支持按页持续播放时长(IsSupportPageDuration)
        /// </summary>
        public bool IsSupportPageDuration
        {
            get => _isSupportPageDuration;
            set
            {
                // All the work runs only on a real change, and with no selected scene only the
                // flag and its notification change.
                if (_isSupportPageDuration != value)
                {
                    var oldValue = _isSupportPageDuration;
                    _isSupportPageDuration = value;
                    
                    // 只有在值真正改变时才处理
                    if (SelectedSceneListItem != null)
                    {
                        // The conversion applies to the selected scene only; other scenes in the
                        // playlist keep their rules here.
                        string currentRule = SelectedSceneListItem.Rules;
                        
                        // 如果设备不再支持按时长播放，需要重置规则
                        if (!value && Core.Program.Utils.IsDurationRule(currentRule))
                        {
                            // 将时长转换为播放次数
                            long durationMs = SelectedSceneListItem.Duration ?? 0;
                            // Converts a total duration into a repeat count by ceiling division,
                            // e.g. Duration 10000 ms with CalculatedDuration 3000 ms gives (10000
                            // + 2999) / 3000 = 4 plays. If either value is missing or not
                            // positive, the count stays 1.
                            long intervalMs = SelectedSceneListItem.CalculatedDuration ?? 0;
                            long calculatedRepeatCount = 1;
                            
                            if (durationMs > 0 && intervalMs > 0)
                            {
                                calculatedRepeatCount = (durationMs + intervalMs - 1) / intervalMs;
                                // Keeps the repeat count at least 1 so the page still plays.
                                if (calculatedRepeatCount <= 0)
                                {
                                    calculatedRepeatCount = 1;
                                }
                            }
                            
                            NLogHelper.LogInfo(LogModuleType.ProgramEdit,
                                $"播放规则：设备不支持按时长播放(IsSupportPageDuration=false)，页面 {SelectedSceneListItem.Page?.Name} (UUID: {SelectedSceneListItem.Uuid}) 从 DURATION 切回 TIMES，" +
                                $"RepeatCount={SelectedSceneListItem.RepeatCount} -> {calculatedRepeatCount}，Duration={durationMs}ms，CalculatedDuration={intervalMs}ms");
                            
                            // 设置标志位，防止 SelectedSceneListItemOnPropertyChanged 中的规则转换逻辑覆盖我们的设置
                            _isRulesChanging = true;
                            // The finally block clears the flag even if SaveData throws, so later
                            // rule edits are not suppressed permanently.
                            try
                            {
                                SelectedSceneListItem.RepeatCount = calculatedRepeatCount;
                                SelectedSceneListItem.Rules = "TIMES";
                                SaveData(true);
                            }
                            finally
                            {
                                _isRulesChanging = false;
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(currentRule))
                        {
                            // 按设备是否支持按页时长转换规则
                            string convertedRule = Core.Program.Utils.ConvertRuleForDevice(currentRule, value);
                            // Saves only when the conversion actually changed the rule string, so
                            // toggling support on a rule that needs no conversion writes nothing.
                            if (currentRule != convertedRule)
                            {
                                NLogHelper.LogInfo(LogModuleType.ProgramEdit,
                                    $"播放规则：IsSupportPageDuration从 {oldValue} 变为 {value}，页面 {SelectedSceneListItem.Page?.Name} (UUID: {SelectedSceneListItem.Uuid}) 规则已转换: {currentRule} -> {convertedRule}");
                                SelectedSceneListItem.Rules = convertedRule;
                                SaveData(true);
                            }
                        }
                    }
                    
                    // Notification is raised after the rule has been converted and saved, so
                    // listeners see the final rule.
                    RaisePropertyChanged(nameof(IsSupportPageDuration));
                }
            }
        }

        #endregion

        #region 基本属性

        public Core.Program.Model.Data.PlayListData PlayListModel
        {
            get => playListModel;
            set
            {
                if (playListModel != value)
                {
                    // Normalization runs before the field is set and before notification, so
                    // bindings first see the incoming program with its ratios already rewritten.
                    NormalizeAspectRatioForLegacyPrograms(value);
                    playListModel = value;
                    RaisePropertyChanged(nameof(PlayListModel));
                    // The import-task refresh, super-wide check and screen-size update depend on
                    // the new model, so they follow the assignment.
                    UpdateImportTask();
                    CheckIsSuperWideProgram(DeviceModel);
                    UpdateContainerSelectedScreenSize();
                }

                // This and the drag-handler sync run on every assignment, including a
                // re-assignment of the same reference, so callers can reassign to refresh them.
                UpdateLastPosition();

                if (MediumDragHandler != null)
                {
                    // A null model gives the drag handler a 0×0 size and the default program type.
                    MediumDragHandler.ProgramWidth = (int)(PlayListModel?.Width ?? 0);
                    MediumDragHandler.ProgramHeight = (int)(PlayListModel?.Height ?? 0);
                    MediumDragHandler.ProgramType = PlayListModel?.ProgramType ?? default;
                }
            }
        }

        /// <summary>
        /// Rewrites a loaded program in place for older data. Every container's aspect lock is
        /// cleared. For picture, video and GIF widgets, a blank or FULL display ratio becomes
        /// "FULL" and unlocked, ORIGINAL_SIZE in any letter case becomes "ORIGINAL_SIZE" and
        /// locked, and any other ratio is left as is.
        /// </summary>
        private static void NormalizeAspectRatioForLegacyPrograms(Core.Program.Model.Data.PlayListData playListData)
        {
            if (playListData?.SceneItems == null)
            {
                return;
            }

            foreach (Core.Program.Model.Data.SceneData scene in playListData.SceneItems)
            {
                System.Collections.ObjectModel.ObservableCollection<Core.Program.Model.Data.WidgetContainerData> containers = scene?.Page?.WidgetContainers;
                if (containers == null)
                {
                    continue;
                }

                foreach (Core.Program.Model.Data.WidgetContainerData container in containers)
                {
                    if (container?.Border?.AspectRatio != null)
                    {
                        container.Border.AspectRatio.IsLocked = false;
                    }

                    System.Collections.ObjectModel.ObservableCollection<Core.Program.Model.Data.WidgetData> widgets = container?.Contents?.Widgets;
                    if (widgets == null)
                    {
                        continue;
                    }

                    foreach (Core.Program.Model.Data.WidgetData widget in widgets)
                    {
                        // Enum.TryParse here is case-sensitive and returns false for a null type,
                        // so such widgets are skipped.
                        if (Enum.TryParse(widget?.Type, out Core.Program.Models.Enums.MediaTypeEnum mediaType) &&
                            (mediaType == Core.Program.Models.Enums.MediaTypeEnum.PICTURE ||
                             mediaType == Core.Program.Models.Enums.MediaTypeEnum.VIDEO ||
                             mediaType == Core.Program.Models.Enums.MediaTypeEnum.GIF) &&
                            widget.Border?.AspectRatio != null)
                        {
                            // 对历史 DisplayRatio 做兼容。
                            // ORIGINAL_SIZE：按原始宽高展示；
                            // FULL / 空值：按空间铺满展示；
                            // 其他比例保持不变。
                            if (string.IsNullOrWhiteSpace(widget.DisplayRatio))
                            {
                                widget.Border.AspectRatio.IsLocked = false;
                                widget.DisplayRatio = "FULL";
                            }
                            else if (string.Equals(widget.DisplayRatio, "ORIGINAL_SIZE", StringComparison.OrdinalIgnoreCase))
                            {
                                widget.Border.AspectRatio.IsLocked = true;
                                widget.DisplayRatio = "ORIGINAL_SIZE";
                            }
                            else if (string.Equals(widget.DisplayRatio, "FULL", StringComparison.OrdinalIgnoreCase))
                            {
                                widget.Border.AspectRatio.IsLocked = false;
                                widget.DisplayRatio = "FULL";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leaves IsSuperWideProgram unchanged when either the device or the program is null.
        /// </summary>
        private void CheckIsSuperWideProgram(DeviceModel deviceModel)
        {
            if (deviceModel != null && PlayListModel != null)
            {
                // A program counts as super-wide only when it is wider than the device's MaxWidth
                // and the device does not report protocol debugging support; e.g. width 4000 on a
                // device with MaxWidth 3840 and no debugging support gives true.
                IsSuperWideProgram =
                    !deviceModel.GetIsSupportProtocolDebugging() && PlayListModel.Width > deviceModel.MaxWidth;
            }
        }

        #endregion

        #region 导入任务

        public bool Importing
        {
            get => _importing;
            set
            {
                _importing = value;
                RaisePropertyChanged(nameof(Importing));
            }
        }

        #endregion

        #region 导入来自设备节目的任务

        /// <summary>
        /// Re-attaches import tracking for the current program. The handler is taken off the
        /// previous task first, so switching programs does not leave the old task calling in.
        /// </summary>
        private void UpdateImportTask()
        {
            if (ImportTask != null)
            {
                NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.RemoveTaskEventHandler(ImportTask.TaskId,
                    OnTaskChangedHandler);
            }

            var task = NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.FindTask(PlayListModel?.Uuid);

            // A task that has already succeeded is finished here: it is removed from the manager,
            // the success message is shown, and nothing is subscribed.
            if (task != null && task.Status == ProgramImportFromDeviceTaskStatus.ImportSuccess)
            {
                ImportTask = null;
                NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.RemoveTask(task);
                ResultBox.Instance.ShowResult(
                    string.Format(ResourceDictionaryManager.GetResource("Program_Import_Success"),
                        PlayListModel?.Name ?? ""),
                    ResultType.Success);
                Importing = false;
            }
            else
            {
                ImportTask = task;
                if (task != null)
                {
                    // Removes the handler before adding it, so calling this repeatedly for the
                    // same task keeps a single subscription.
                    NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.RemoveTaskEventHandler(task.TaskId,
                        OnTaskChangedHandler);
                    NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.AddTaskEventHandler(task.TaskId,
                        OnTaskChangedHandler);
                }

                // In this branch a found task has not succeeded, so Importing ends up true exactly
                // when a task exists.
                Importing = task != null && task.Status != ProgramImportFromDeviceTaskStatus.ImportSuccess;
            }
        }

        /// <summary>
        /// Raised by the import task manager. Only the success and failure statuses are handled;
        /// all other statuses leave the editor state unchanged.
        /// </summary>
        private void OnTaskChangedHandler(object sender, ProgramImportFromDeviceTask e)
        {
            if (e.Status == ProgramImportFromDeviceTaskStatus.ImportSuccess)
            {
                ImportTask = null;
                NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.RemoveTask(e);
                ResultBox.Instance.ShowResult(
                    string.Format(ResourceDictionaryManager.GetResource("Program_Import_Success"),
                        PlayListModel?.Name ?? ""),
                    ResultType.Success);
                Importing = false;
                // Reloads the editor only if the finished task belongs to the program still open;
                // otherwise only the message and flags change.
                if (PlayListModel?.Uuid == e.ProgramListData?.Uuid)
                {
                    LoadParams(PlayListModel, 0, null, InitQtAction);
                }
            }
            else if (e.Status == ProgramImportFromDeviceTaskStatus.ImportFailed)
            {
                // The failed task may be the same instance already held, in which case SetProperty
                // reports no change. The explicit notification below still refreshes the message
                // for the new FailCode.
                ImportTask = e;
                RaisePropertyChanged(nameof(ImportFailMessage));
            }
        }

        public ProgramImportFromDeviceTask ImportTask
        {
            get => _importTask;
            set
            {
                // ImportFailMessage is derived from the task, so it is re-announced whenever the
                // task reference changes.
                if (SetProperty(ref _importTask, value))
                {
                    RaisePropertyChanged(nameof(ImportFailMessage));
                }
            }
        }

        /// <summary>
        /// Derived each time it is read; with no task, the converter receives a null code.
        /// </summary>
        public string ImportFailMessage => ImportTaskFailCodeToStringConverter.GetLocalizedMessage(ImportTask?.FailCode);

        #endregion

        #region 右侧面板相关

        public Core.Program.Model.Data.WidgetContainerData ContainerSelected
        {
            get => containerSelected;
            set
            {
                containerSelected = value;
                RaisePropertyChanged(nameof(ContainerSelected));
                // The border refresh runs on every assignment, even when the same container is set
                // again.
                RefreshBorder();
            }
        }

        public Core.Program.Model.Data.SceneData SelectedSceneListItem
        {
            get => _selectedSceneListItem;
            set
            {
                SetProperty(ref _selectedSceneListItem, value);
            }
        }

        public WidContainerSettingControlViewModel WidContainerSettingControlViewModel
        {
            get => _widContainerSettingControlViewModel;
            set
            {
                // Callbacks are wired only for a new, non-null panel view model. Setting the same
                // instance again does not wire them twice.
                if (SetProperty(ref _widContainerSettingControlViewModel, value) && value != null)
                {
                    SetupWidContainerSettingControlViewModel(value);
                }
            }
        }

        private void SetupWidContainerSettingControlViewModel(WidContainerSettingControlViewModel vm)
        {
            // Selecting a page switches the editor to it (OnPageSelected and the panel's other
            // page callbacks); the assignments below take over the ones both set.
            InitializePageSettingCallbacks(vm);
            // These getters are read lazily, so the panel always sees the current program and
            // device rather than the ones present at setup time.
            vm.GetPlayListModelAction = () => PlayListModel;
            vm.GetDeviceModelAction = () => DeviceModel;
            vm.OnPageChangedAction = HandlePageChanged;
            vm.OnPageAddedAction = HandlePageAdded;
            vm.OnPageDeletedAction = HandlePageDeleted;
            vm.OnPageCopiedAction = HandlePageCopied;
            vm.UpdateDeviceRelatedProgramsAction = UpdateDeviceRelatedPrograms;
            // After a reorder, the program is rebuilt, audio is renumbered and its content status
            // refreshed, and the result is saved, in that order, so the save sees the final state.
            vm.OnPageOrderChangedAction = () =>
            {
                UpdateProgram();
                UpdateIndex();
                UpdateAllAudiosContentStatus();
                SaveData(true);
            };
            vm.OnPlayListModelUpdatedAction = (playList) =>
            {
                // Goes through the PlayListModel setter, so the reloaded program is normalized and
                // import tracking refreshed before it is saved.
                PlayListModel = playList;
                SaveData(true);
            };

        }

        /// <summary>
        /// Copies the panel's page fields onto the selected scene's page. It needs a selected
        /// scene, and it does not save; saving is left to the caller.
        /// </summary>
        private void HandlePageChanged(PageInfo pageInfo)
        {
            SelectedSceneListItem.Page.Name = pageInfo.Name;
            SelectedSceneListItem.Page.BackgroundColor = pageInfo.ColorA;
            SelectedSceneListItem.Page.BackgroundColorB = pageInfo.ColorB;
            SelectedSceneListItem.Page.Image = pageInfo.MediumPath;
            SelectedSceneListItem.Page.BackgroundTransparent = pageInfo.BackgroundTransparent;
            SelectedSceneListItem.Page.IsEarlyWarningMode = pageInfo.IsEarlyWarningMode;
            SelectedSceneListItem.Page.AllowPublicPlayer = pageInfo.AllowPublicPlayer;
            SelectedSceneListItem.Page.AllowAudioStateChangeOnSwitch = pageInfo.AllowAudioStateChangeOnSwitch;
        }

        private void HandlePageAdded(Guid copyFromPage, int pageIndex)
        {
            // The page panel has stored the new page through the service and handed the editor the
            // reloaded program, so the page is already in PlayListModel.
            RaisePropertyChanged(nameof(PlayListModel));
            RaisePropertyChanged(nameof(SelectedSceneListItem));
            SaveData(true);
            TrackMediaEdit(MediaTypeManagerOperationType.AddPage);
        }

        /// <summary>
        /// The scene is removed only when the looked-up index lies below the scene count.
        /// Notifications and the save run either way.
        /// </summary>
        private void HandlePageDeleted(Guid uuid)
        {
            int index = GetSelectSceneIndex(uuid);

            if (index < PlayListModel.SceneItems.Count)
            {
                PlayListModel.SceneItems.RemoveAt(index);
            }

            RaisePropertyChanged(nameof(PlayListModel));
            RaisePropertyChanged(nameof(SelectedSceneListItem));
            SaveData(true);
            TrackMediaEdit(MediaTypeManagerOperationType.DeletePage);
        }

        private void HandlePageCopied(Guid uuid)
        {
            int index = GetSelectSceneIndex(uuid);
            
            // The id is the copy the service stored, already in the reloaded PlayListModel. An id
            // that is not found saves nothing.
            if (index >= 0 && index < PlayListModel.SceneItems.Count)
            {
                RaisePropertyChanged(nameof(PlayListModel));
                RaisePropertyChanged(nameof(SelectedSceneListItem));
                SaveData(true);
                TrackMediaEdit(MediaTypeManagerOperationType.CopyPage);
            }
        }

        /// <summary>
        /// SelectWidgetChanged runs only when the selection actually changes; setting the same
        /// widget again does nothing.
        /// </summary>
        public WidgetData SelectedWidgetItem
        {
            get => _selectedWidget;
            set
            {
                if (_selectedWidget != value && SetProperty(ref _selectedWidget, value))
                {
                    SelectWidgetChanged(_selectedWidget);
                }
            }
        }

        #endregion

        #region 没节目内容信息提示

        public bool IsUserCustomerLayout
        {
            get => _isUserCustomerLayout;
            set
            {
                // Precedence makes the expression (value && count == 0) || count > 0 ? false :
                // true. Tracing it: containers present gives false; zero containers gives false
                // when value is true and true when value is false; no selected scene, page or
                // container list gives true.
                _isUserCustomerLayout = value;
                // 既没有节目，也没有布局，才显示
                IsShowNoWid = value && SelectedSceneListItem?.Page?.WidgetContainers?.Count == 0 ||
                              SelectedSceneListItem?.Page?.WidgetContainers?.Count > 0 ? false : true;
                RaisePropertyChanged(nameof(IsUserCustomerLayout));
            }
        }

        public bool IsShowNoWid
        {
            get => _isShowNoWid;
            set
            {
                _isShowNoWid = value;
                RaisePropertyChanged(nameof(IsShowNoWid));
            }
        }

        #endregion

        #region 素材

        /// <summary>
        /// These panel properties notify on every set, including a set to the same value, so bound
        /// views update each time.
        /// </summary>
        public UserControl CurrentControl
        {
            get => _currentControl;
            set
            {
                _currentControl = value;
                RaisePropertyChanged(nameof(CurrentControl));
            }
        }

        public bool MediumVisibility
        {
            get => _mediumVisibility;
            set
            {
                _mediumVisibility = value;
                RaisePropertyChanged(nameof(MediumVisibility));
            }
        }

        public bool MediumImportVisibility
        {
            get => _mediumImportVisibility;
            set
            {
                _mediumImportVisibility = value;
                RaisePropertyChanged(nameof(MediumImportVisibility));
            }
        }
        
        public bool NoFindMediumVisibility
        {
            get => _noFindMediumVisibility;
            set
            {
                _noFindMediumVisibility = value;
                RaisePropertyChanged(nameof(NoFindMediumVisibility));
            }
        }

        public bool CanvasPanelVisibility
        {
            get => _canvasPanelVisibility;
            set
            {
                _canvasPanelVisibility = value;
                RaisePropertyChanged(nameof(CanvasPanelVisibility));
            }
        }

        public bool LayoutHeaderVisibility
        {
            get => _layoutHeaderVisibility;
            set
            {
                _layoutHeaderVisibility = value;
                RaisePropertyChanged(nameof(LayoutHeaderVisibility));
            }
        }

        public bool MediumHeaderVisibility
        {
            get => _mediumHeaderVisibility;
            set
            {
                _mediumHeaderVisibility = value;
                RaisePropertyChanged(nameof(MediumHeaderVisibility));
            }
        }

        #endregion

        #region 布局边框

        /// <summary>
        /// Replacing the collection notifies bindings; adding items to it relies on the
        /// collection's own change events.
        /// </summary>
        public ObservableCollection<LayoutBorderModel> CustomLayoutBorders
        {
            get => customLayoutBorders;
            set
            {
                customLayoutBorders = value;
                RaisePropertyChanged(nameof(CustomLayoutBorders));
            }
        }

        /// <summary>
        /// Called once for each custom layout with true, both when layouts are loaded from disk and
        /// when one is added.
        /// </summary>
        public Action<LayoutBorderModel, bool> AddLayoutBorderAction { get; set; }

        public Action AfterLayoutBorderAction { get; set; }

        public Action InitQtAction { get; set; }

        /// <summary>
        /// 初始化7个默认布局
        /// </summary>
        private void InitDefalutLayoutBorder()
        {
            // Cleared first so that calling this more than once does not duplicate the presets.
            DefautLayoutBorders.Clear();
            // The first preset has no regions.
            DefautLayoutBorders.Add(new LayoutBorderModel()
            {
                LayoutBorders = new List<UI.Program.Models.LayoutBorder>()
            });

            // Positions and sizes are percentages of the program area: two columns of 50%.
            DefautLayoutBorders.Add(new LayoutBorderModel()
            {
                LayoutBorders = new List<UI.Program.Models.LayoutBorder>()
                {
                    new() { PercentX = 0, PercentY = 0, PercentHeight = 100, PercentWidth = 50 },
                    new() { PercentX = 50, PercentY = 0, PercentHeight = 100, PercentWidth = 50 },
                }
            });

            DefautLayoutBorders.Add(new LayoutBorderModel()
            {
                LayoutBorders = new List<UI.Program.Models.LayoutBorder>()
                {
                    new() { PercentX = 0, PercentY = 0, PercentHeight = 50, PercentWidth = 100 },
                    new() { PercentX = 0, PercentY = 50, PercentHeight = 50, PercentWidth = 100 },
                }
            });

            // Thirds are stored to two decimals, so the last column starts at 66.67 and ends at
            // 100.00, while the first two end at 33.33 and 66.66.
            DefautLayoutBorders.Add(new LayoutBorderModel()
            {
                LayoutBorders = new List<UI.Program.Models.LayoutBorder>()
                {
                    new() { PercentX = 0, PercentY = 0, PercentHeight = 100, PercentWidth = 33.33 },
                    new() { PercentX = 33.33, PercentY = 0, PercentHeight = 100, PercentWidth = 33.33 },
                    new() { PercentX = 66.67, PercentY = 0, PercentHeight = 100, PercentWidth = 33.33 }
                }
            });

            DefautLayoutBorders.Add(new LayoutBorderModel()
            {
                LayoutBorders = new List<UI.Program.Models.LayoutBorder>()
                {
                    new() { PercentX = 0, PercentY = 0, PercentHeight = 33.33, PercentWidth = 100 },
                    new() { PercentX = 0, PercentY = 33.33, PercentHeight = 33.33, PercentWidth = 100 },
                    new() { PercentX = 0, PercentY = 66.67, PercentHeight = 33.33, PercentWidth = 100 }
                }
            });

            // A wide centre column: 25% + 50% + 25%.
            DefautLayoutBorders.Add(new LayoutBorderModel()
            {
                LayoutBorders = new List<UI.Program.Models.LayoutBorder>()
                {
                    new() { PercentX = 0, PercentY = 0, PercentHeight = 100, PercentWidth = 25 },
                    new() { PercentX = 25, PercentY = 0, PercentHeight = 100, PercentWidth = 50 },
                    new() { PercentX = 75, PercentY = 0, PercentHeight = 100, PercentWidth = 25 },
                }
            });

            // A 2×2 grid of quarters.
            DefautLayoutBorders.Add(new LayoutBorderModel()
            {
                LayoutBorders = new List<UI.Program.Models.LayoutBorder>()
                {
                    new() { PercentX = 0, PercentY = 0, PercentHeight = 50, PercentWidth = 50 },
                    new() { PercentX = 50, PercentY = 0, PercentHeight = 50, PercentWidth = 50 },
                    new() { PercentX = 0, PercentY = 50, PercentHeight = 50, PercentWidth = 50 },
                    new() { PercentX = 50, PercentY = 50, PercentHeight = 50, PercentWidth = 50 },
                }
            });
        }

        /// <summary>
        /// 初始化自定义的布局
        /// </summary>
        public void InitCustomLayoutBorder()
        {
            // The collection is replaced synchronously, so any earlier custom layouts disappear at
            // once, even if the file is missing or empty.
            CustomLayoutBorders = new ObservableCollection<LayoutBorderModel>();
            var filePath = CommonFolderHelper.LayoutBorderPath;
            if (!File.Exists(filePath))
            {
                return;
            }

            TaskAsyncHelper.Run(() =>
                {
                    // The file is read and parsed inside the background delegate. A blank file
                    // yields null, and the continuation then adds nothing.
                    var content = File.ReadAllText(filePath);
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        return null;
                    }

                    return iJsonConvert.DeserializeObject<List<LayoutBorderModel>>(content);
                },
                (list) =>
                {
                    if (list != null)
                    {
                        // Entries are added to the bound collection first, then announced to
                        // AddLayoutBorderAction one by one in file order.
                        CustomLayoutBorders.TryAddAll(list);
                        foreach (var borderModel in list)
                        {
                            AddLayoutBorderAction?.Invoke(borderModel, true);
                        }
                    }
                });
        }

        /// <summary>
        /// 添加到自定义布局
        /// </summary>         
        public void AddToLayoutBorders(SceneData data)
        {
            // Needs an open program and a page with at least one container; otherwise nothing is
            // saved.
            if (PlayListModel == null || data?.Page.WidgetContainers is not { Count: > 0 })
            {
                return;
            }

            // A blank name from SetLayoutName cancels the save.
            string name = SetLayoutName();
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            double width = PlayListModel.Width;
            double height = PlayListModel.Height;
            // Each container becomes a percentage rectangle so the layout can be applied to
            // programs of any size.
            var body = data.Page.WidgetContainers.Select(item =>
            {
                // 旧的数据宽高都是存的像素比,所以需要做兼容
                if (item.Layout.width.Contains("%"))
                {
                    return new LayoutBorder()
                    {
                        PercentWidth = item.Layout.widthNum,
                        PercentHeight = item.Layout.heightNum,
                        PercentX = item.Layout.xNum,
                        PercentY = item.Layout.yNum
                    };
                }
                else
                {
                    // Pixel values are scaled to the program size, e.g. width 960 of 1920 becomes
                    // 50 and y 270 of 1080 becomes 25.
                    return new LayoutBorder()
                    {
                        PercentWidth = item.Layout.widthNum / width * 100,
                        PercentHeight = item.Layout.heightNum / height * 100,
                        PercentX = item.Layout.xNum / width * 100,
                        PercentY = item.Layout.yNum / height * 100
                    };
                }
            }).ToList();

            LayoutBorderModel layout = new LayoutBorderModel() { Name = name, LayoutBorders = body };
            CustomLayoutBorders.Add(layout);
            AddLayoutBorderAction?.Invoke(layout, true);
            // Writes the whole custom list, including the new entry, overwriting the file, so the
            // file always mirrors CustomLayoutBorders.
            File.WriteAllText(CommonFolderHelper.LayoutBorderPath, iJsonConvert.SerializeObject(CustomLayoutBorders));
        }

        #endregion
    }
}
