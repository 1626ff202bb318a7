/*
 * Handles one-time setup of the playlist editor, the language refresh of border selections, the
 * adding of dragged media to the current scene page, and the editor's reaction to publish tasks.
 * OnLoaded runs the deferred setup first, then loads the media library and hooks the task
 * manager's TaskStatusChanged event, which OnUnLoad unhooks again. Publish status arrives by two
 * routes, a message-center message and that event, and both recompute the running flag from every
 * task whose name equals the playlist name. _lastPosition and _offset are shared by
 * UpdateLastPosition and OnAddMediaToScreenAction, so containers added one after another cascade
 * across the program area.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using Base.MessageCenter;
using Config;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.ProgramCheck;
using Brireria.Core.TaskCenter;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.Base.Utils.Models.Enum;
using Brireria.UI.Program.DataAccess;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.ViewModel.BottomTab;
using Point = System.Windows.Point;

namespace Brireria.UI.Program.ViewModel
{
    public partial class PlayListEditViewModel : UiDeviceSelectedViewModel
    {
        #region 初始化
        private void EnsureDeferredViewModelInitialization()
        {
            // The flag is set before any work, so a second OnLoaded skips everything; if a later
            // step throws, the setup is not tried again.
            if (_deferredVmInitCompleted) return;
            _deferredVmInitCompleted = true;

            NLogHelper.LogInfo(LogModuleType.PlayLIst, "[PerfTiming] PlayListEditVM deferred init begin");

            // The border lists are filled here, before LangChanged is subscribed, because
            // LangChanged reads BorderTypes and BorderStyles.
            BorderTypes = MemberValue.GetBorderType();
            BorderStyles = MemberValue.GetColorBorderStyles();
            PatternStyles = MemberValue.PatternBorderStyles;

            CommonAppConfig.AppLanguageChanged += LangChanged;
            WidContainerSettingControlViewModel = new WidContainerSettingControlViewModel();

            MessageCenter.Instance.Subscribe("Program_PublishBtnIsEnableMessage", OnPublishBtnIsEnableAction);
            MessageCenter.Instance.Subscribe("Program_BatchPublishBtnIsEnableMessage", OnBatchPublishBtnIsEnableAction);
            ProgramCheckManager.GetInstance().SetProgramCheckAction(OnProgramCheckDeleteAction);
            MessageCenter.Instance.Subscribe("DeviceReadProgram", OnDeviceReadProgram);

            // Statuses change on the publish queue's worker thread; the handler starts a UI timer.
            MessageCenter.Instance.Subscribe("TaskCenter_TaskStatusChanged", OnTaskCenter_TaskStatusChanged, false, DispatcherPriority.DataBind, MessageDispatchMode.UiThreadAsync);
            // The handlers below use the default dispatch; only the status message above asks for
            // async delivery on the UI thread.
            MessageCenter.Instance.Subscribe("TaskCenter_TaskGroupProgressChanged", OnTaskCenter_TaskGroupProgressChanged);
            MessageCenter.Instance.Subscribe("TaskCenterRetryMessage", OnTaskCenter_RetryMessageChanged);
            MessageCenter.Instance.Subscribe("AddMediaToScreenMessage", OnAddMediaToScreenAction);
            MessageCenter.Instance.Subscribe("ProgramRealTimeCheckMessage", OnProgramRealTimeCheckAction);
            MessageCenter.Instance.Subscribe("Program_MediaImported", OnProgramMediaImportedAction);
            MessageCenter.Instance.Subscribe("DeviceScreenResolutionChanged", OnDeviceScreenResolutionChanged);

            // 设置埋点加载上下文
            ProgramEditTrackingHelper.SetProgramContext(
                () => PlayListModel?.Name ?? string.Empty,
                () => SelectedSceneListItem?.Page?.Name ?? string.Empty
            );

            // 设置 AI 创作埋点加载上下文
            AiCreationTrackingHelper.SetProgramContext(() => PlayListModel?.Name ?? string.Empty);
            NLogHelper.LogInfo(LogModuleType.PlayLIst, "[PerfTiming] PlayListEditVM deferred init end");
        }
        #endregion

        #region 语言
        private void LangChanged(object sender, Config.LanguageType e)
        {
            try
            {
                NLogHelper.LogDebug(LogModuleType.MultiLanguage, $"Init LangChanged {e}");

                // A copy of the list is handed to MemberValue to refresh, so the bound collection
                // instance itself is not replaced.
                var borderTypesSave = BorderTypes.Select(m => m).ToList();
                MemberValue.UpdateMember (borderTypesSave);
                var borderTypeSelectedSave = BorderTypeSelected;
                // Setting null through the property and then restoring the backing field directly
                // makes bound selectors drop and re-read the selection after the item texts
                // change, without running the setter again for the restored value.
                BorderTypeSelected = null;
                _borderTypeSelected = borderTypeSelectedSave;
                this.RaisePropertyChanged("BorderTypeSelected");

                var borderStylesSave = BorderStyles.Select(m => m).ToList();
                MemberValue.UpdateColorBorderStyles(borderStylesSave);
                var borderStylesSelectedSave = BorderStylesSelected;
                BorderStylesSelected = null;
                _borderStylesSelected = borderStylesSelectedSave;
                this.RaisePropertyChanged("BorderStylesSelected");


                // These texts are raised again so that bindings read them in the new language.
                RaisePropertyChanged("PublishRunningText");


                RaisePropertyChanged("ImportFailMessage");
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so the steps after the failing one are
                // skipped for this language switch.
                NLogHelper.LogError(LogModuleType.MultiLanguage, "多语言异常", ex);
            }
        }

        #endregion

        #region 添加素材
        private void OnAddMediaToScreenAction(object sender, MessageEventArgs e)
        {
            // Pages hold at most 20 containers; when no scene is selected the null-conditional
            // comparison is false and the method goes on.
            if (SelectedSceneListItem?.Page.WidgetContainers.Count >= 20)
            {
                ResultBox.Instance.ShowResult(string.Format(ResourceDictionaryManager.GetResource("Program_MaxWindowCount"), 20), ResultType.Warn, 3);
                return;
            }
            WidgetData widgetData = null;
            if (playListModel == null)
            {
                return;
            }
            // Default widget size is half the program, after truncation to int: a 1920x1080
            // program gives 960x540.
            var widgetSize = ((int)playListModel.Width / 2, (int)playListModel.Height / 2);
            var isRatio11 = false;
            // Only these two payload shapes create a widget; any other payload leaves widgetData
            // null and the method returns below.
            if (e.Data is WidgetMediaStore widget)
            {
                widgetData = WidgetDataManager.Instance.CreateWidgetData(new DragWidgetItem<WidgetMediaStore>(WidgetTabType.Media, widget));
            }
            else if (e.Data is DragWidgetItem<DragItemData> dragWidget)
            {
                if (dragWidget.ItemData != null)
                {
                    // Analog clock widgets keep the size computed for their media type and are
                    // placed at (0, 0) instead of at the cascade position.
                    isRatio11 = dragWidget.ItemData.MediaType == MediaTypeEnum.ANALOG_CLOCK;
                    // The media type decides the size here, replacing the half-program default;
                    // the height part is also passed to CreateWidgetData.
                    widgetSize = WidgetDataManager.Instance.GetWidgetWidthAndHeight(dragWidget.ItemData.MediaType, (int)playListModel.Width, (int)playListModel.Height);
                    widgetData = WidgetDataManager.Instance.CreateWidgetData(dragWidget, (int)Math.Min(playListModel.Width, playListModel.Height), ProgramType, widgetSize.Item2);
                }
            }

            if (widgetData == null) return;

            // The widget is looked up again by its Uuid, and that looked-up instance is the one
            // laid out and attached below.
            var newWidget = WidgetDataManager.Instance.GetWidgetData(widgetData.Uuid.ToString());
            if (newWidget == null) return;
            // The widget fills its container from the container's top-left corner, so its own
            // offset is always 0,0.
            newWidget.Layout = new Layout()
            {
                width = $"{widgetSize.Item1}",
                height = $"{widgetSize.Item2}",
                x = "0",
                y = "0"
            };
            // Display ratio and aspect lock are adjusted before the widget is added to the
            // container and previewed.
            NormalizeAspectRatioForJtMedia(newWidget);

            if (SelectedSceneListItem != null && playListModel != null)
            {
                var maxZOrder = 0;
                // New containers go one above the highest ZOrder on the page, e.g. existing 0 and
                // 3 give 4; an empty page starts at 0.
                if (SelectedSceneListItem.Page.WidgetContainers.Count != 0)
                {
                    maxZOrder = SelectedSceneListItem.Page.WidgetContainers.Max(x => x.ZOrder) + 1;
                }

                var newPosition = CalculateNewPosition(playListModel.Width, playListModel.Height, _lastPosition, _offset);

                // The container is always half the program, rounded: 1920x1080 gives 960 by 540,
                // at the cascaded point.
                ContainerSelected = new WidgetContainerData()
                {
                    Layout = new Layout()
                    {
                        width = $"{Math.Round(playListModel.Width / 2.0) }",
                        height = $"{Math.Round(playListModel.Height / 2.0)}",
                        x = $"{newPosition.X}",
                        y = $"{newPosition.Y}"
                    },
                    ZOrder = maxZOrder
                };

                // The cascade point is kept even when the analog clock layout below overrides it,
                // so the next container still steps on from it.
                _lastPosition = newPosition;
                if (isRatio11)
                {
                    ContainerSelected.Layout = new Layout()
                    {
                        width = $"{widgetSize.Item1}",
                        height = $"{widgetSize.Item2}",
                        x = "0",
                        y = "0"
                    };
                }

                // Order matters: the container is put on the page and given a preview before the
                // widget is added and previewed inside it, and the data is saved only after both.
                SelectedSceneListItem.Page.WidgetContainers.Add(ContainerSelected);

                AddWidgetContainerPreview(ContainerSelected);

                ContainerSelected.Contents.Widgets.Add(newWidget);
                AddWidgetPreview(ContainerSelected.WinId, newWidget);
                SetJtProgramWidgetDuration();
                SaveData();
                //添加窗口后需要设置一下zorder属性
                qt.PreviewManager.Instance.GetContainerPreview(ContainerSelected.Uuid.ToString())?.SetWidgetZ(ContainerSelected.ZOrder);
                ProgramRealTimeCheck();
                RaisePropertyChanged("ClearIsEnabled");
            }
        }

        /// <summary>
        /// Melnotix 节目中，动态媒体仅作为窗口内容使用，不创建节目背景，也不强制裁剪窗口内媒体的宽高比。
        /// 因此仅在 Melnotix 节目中修正动态媒体的镶边属性，不影响普通节目中 1-SATA 的原有裁剪行为。
        /// </summary>
        private void NormalizeAspectRatioForJtMedia(WidgetData widgetData)
        {
            // 普通节目保持原有宽高比行为
            if (!ProgramType.IsJtProgram())
            {
                // Type strings that do not parse as MediaTypeEnum leave the widget unchanged.
                if (Enum.TryParse<MediaTypeEnum>(widgetData.Type, out var mediaType))
                {
                    // 图片、视频、网页按宽高比锁定状态设置显示比例,否则不改变
                    if (mediaType == MediaTypeEnum.PICTURE ||
                        mediaType == MediaTypeEnum.VIDEO ||
                        mediaType == MediaTypeEnum.HTML)
                    {
                        // A widget with no Border or no AspectRatio counts as unlocked and gets
                        // "FULL".
                        var isLocked = widgetData.Border?.AspectRatio?.IsLocked ?? false;
                        widgetData.DisplayRatio = isLocked ? "ORIGINAL_SIZE" : "FULL";
                    }
                }
                return;
            }

            // 非动态媒体不处理
            if (!Enum.TryParse<MediaTypeEnum>(widgetData.Type, out var jtMediaType) ||
                (jtMediaType != MediaTypeEnum.PICTURE &&
                 jtMediaType != MediaTypeEnum.VIDEO &&
                 jtMediaType != MediaTypeEnum.HTML))
            {
                return;
            }

            // Without an AspectRatio object only DisplayRatio is changed.
            if (widgetData.Border?.AspectRatio != null)
            {
                //Melnotix 客户端的 1-SATA “按宽高比保持”按钮应当禁用
                widgetData.Border.AspectRatio.IsLocked = false;
            }

            //Melnotix 节目都使用填充
            widgetData.DisplayRatio = "FULL";
        }

        /// <summary>
        /// Sets the cascade start one offset before the quarter point, so the first
        /// CalculateNewPosition call lands exactly on (W/4, H/4) and centres a half-size container.
        /// </summary>
        private void UpdateLastPosition()
        {
            if (PlayListModel == null)
            {
                return;
            }
            double width = PlayListModel.Width * 0.1f;
            double height = PlayListModel.Height * 0.1f;

            // The offset is 10% of the shorter side: 1920x1080 gives min(192, 108) = 108, so
            // _lastPosition becomes (372, 162) and the first container lands at (480, 270).
            _offset = (int)Math.Min(width, height);

            _lastPosition = new Point(PlayListModel.Width / 4d - _offset, PlayListModel.Height / 4d - _offset);
        }


        /// <summary>
        /// Returns the next top-left point for a container half the size of the area, stepping
        /// diagonally by offset from lastPosition and wrapping at the right and bottom edges.
        /// </summary>
        private static Point CalculateNewPosition(double containerWidth, double containerHeight,
            Point lastPosition, float offset, int maxTryCount = 100)
        {
            double itemWidth = containerWidth / 2;
            double itemHeight = containerHeight / 2;

            bool IsOutOfBounds(Point pos) =>
                pos.X < 0 || pos.Y < 0 ||
                pos.X + itemWidth > containerWidth ||
                pos.Y + itemHeight > containerHeight;


            int loopCou = 0;
            Point newPosition;
            do
            {
                // From (480, 270) with offset 108 in 1920x1080 this gives (588, 378), then (696,
                // 486); from (696, 486) it gives (804, 594), whose bottom edge 1134 passes 1080,
                // so Y wraps to 0 and the result is (804, 0).
                newPosition = new Point(
                    lastPosition.X + offset,
                    lastPosition.Y + offset
                );

                if (newPosition.X + itemWidth > containerWidth)
                {
                    // Wrapping at the right edge restarts at X 0 and moves one extra offset down.
                    newPosition = new Point(0, newPosition.Y + offset);
                }

                if (newPosition.Y + itemHeight > containerHeight)
                {
                    newPosition = new Point(newPosition.X, 0);
                }

                loopCou++;
                // lastPosition and offset do not change between passes, so each pass computes the
                // same point, and a point still out of bounds ends in the fallback (0, 0) once the
                // counter passes maxTryCount.
                if (loopCou > maxTryCount)
                {
                    return new Point(0, 0);
                }
            } while (IsOutOfBounds(newPosition));

            return newPosition;
        }
        #endregion

        #region 任务
        private void OnTaskCenter_RetryMessageChanged(object sender, MessageEventArgs message)
        {
            // The sticky error flag is cleared on retry, so the next status change shows only the
            // outcome of the new run.
            IsExsitPublishError = false;
        }
        private void OnTaskCenter_TaskGroupProgressChanged(object sender, MessageEventArgs message)
        {
            if (message.Data is TaskGroupProgressInfo progress)
            {
                // Progress is matched to this editor by task name equal to the playlist name.
                if (PlayListModel?.Name == progress.TaskName)
                {
                    // 更新总进度和计数
                    PublishProgress = progress.TotalProgress;
                    TaskCount = progress.TaskCount;

                    // 注意：需要计算已完成数量
                    if (progress.TotalProgress >= FullProgressPercent)
                    {
                        CompletedCount = progress.TaskCount;
                    }
                    else
                    {
                        CompletedCount = progress.CompletedCount;
                    }

                    RaisePropertyChanged("TaskProgressText");
                    RaisePropertyChanged("PublishRunningText");
                    NLogHelper.LogInfo(LogModuleType.Main, $"任务组总进度更新：{progress.TaskName}，总进度：{progress.TotalProgress}%，任务数：{progress.TaskCount}，已完成：{CompletedCount}");

                }
            }
        }
        private void OnTaskCenter_TaskStatusChanged(object sender, MessageEventArgs message)
        {
            if (message.Data is TaskMetadata tasks)
            {
                if (PlayListModel?.Name != tasks.TaskName) return;

                // The error flag stays set after a task of this playlist fails; in this file only
                // the retry message clears it.
                if (tasks.TaskStatus == CustomTaskStatus.TaskCompletedWithErrors)
                {
                    IsExsitPublishError = true;
                }

                var allTasks = PublichTaskManager.GetInstance().GetAllTasks();

                // Running means any task with this playlist's name that is neither completed nor
                // completed with errors.
                IsShowTaskRunning = allTasks.Any(t => t.TaskName == PlayListModel?.Name &&
                                                      t.TaskStatus != CustomTaskStatus.TaskCompletedWithErrors &&
                                                      t.TaskStatus != CustomTaskStatus.Completed);
                if (IsShowTaskRunning)
                {
                    IsShowTaskError = false;
                    IsShowTaskSuccess = false;
                    IsShowSenceToolBar = false;
                    // Returning here leaves both publish buttons in their current state while
                    // tasks still run.
                    return;
                }
                else
                {
                    // An error from any task of the run takes precedence over success once nothing
                    // is running.
                    if (IsExsitPublishError)
                    {
                        IsShowTaskError = true;
                        IsShowTaskRunning = false;
                        IsShowTaskSuccess = false;
                        IsShowSenceToolBar = false;
                    }
                    else
                    {

                        // 当显示成功界面时，启动n秒倒计时

                        IsShowTaskSuccess = true;
                        IsShowTaskRunning = false;
                        IsShowTaskError = false;
                        IsShowSenceToolBar = false;
                        // Success shows its panel and starts the countdown that later brings the
                        // scene toolbar back.
                        StartCountdown();
                    }
                }

                // task过多的时候主线程会跑不过，所有暂时打开
                IsPublishButtonEnabled = true;
                IsBatchPublishButtonEnabled = true;
            }
        }
        private void StartCountdown()
        {
            // Stopping the old timer first keeps repeated success messages from stacking several
            // timers.
            StopAndDisposeTimer(); // 先停止并释放旧定时器
            Countdown = 5; // 设置倒计时为n秒
            NLogHelper.LogDebug(LogModuleType.Main, "计时器：开始启动倒计时流程");

            // The timer binds to the dispatcher of the calling thread; the status message is
            // delivered on the UI thread, so ticks run there.
            _timer = new DispatcherTimer(DispatcherPriority.Render, Dispatcher.CurrentDispatcher);
            _timer.Interval = TimeSpan.FromSeconds(1); // 每1秒触发一次
            _timer.Tick += Timer_Tick;

            // 提取并设置前后字符串
            var localizedString = GetLocalizedCountdownString();
            // The localized text is split around its number so the view can show the text before
            // it, the live count and the text after it.
            var result = ExtractNumberAndSurroundingStrings(localizedString);
            BeforeCountdown = result.BeforeNumber;
            AfterCountdown = result.AfterNumber;
            NLogHelper.LogDebug(LogModuleType.Main, $"计时器：提取倒计时字符串结果 - 数字前: '{result.BeforeNumber}', 数字后: '{result.AfterNumber}'");

            // With Countdown 5, ticks one to five count down to 0 and the sixth tick stops the
            // timer, so the toolbar returns about six seconds after the start.
            _timer.Start();
            NLogHelper.LogDebug(LogModuleType.Main, $"计时器：已成功启动，开始倒计时，初始值：{Countdown}");
        }

        private void StopAndDisposeTimer()
        {
            if (_timer != null)
            {
                NLogHelper.LogDebug(LogModuleType.Main, $"计时器：StopAndDisposeTimer 被调用，当前倒计时值: {Countdown}");
                _timer.Stop();
                // Unhooking the tick handler and nulling the field lets the Timer_Tick guard and
                // the next StartCountdown see that no timer is active.
                _timer.Tick -= Timer_Tick; // 取消事件订阅，防止内存泄漏和后续触发
                _timer = null; // 彻底释放资源，设置为 null
                NLogHelper.LogDebug(LogModuleType.Main, "计时器：已释放定时器资源，设置为 null");
            }
            else
            {
                NLogHelper.LogDebug(LogModuleType.Main, "计时器：StopAndDisposeTimer 被调用，但定时器为 null，无需处理");
            }
        }


        private void Timer_Tick(object sender, EventArgs e)
        {
            DateTime tickStartTime = DateTime.Now; // 记录Tick开始时间
            NLogHelper.LogDebug(LogModuleType.Main, $"计时器：Tick 事件触发，当前倒计时值: {Countdown}，时间戳: {tickStartTime:HH:mm:ss.ffff}");

            // Drops a tick already queued after the timer was stopped or replaced.
            if (_timer == null || !_timer.IsEnabled)
            {
                return; // 如果定时器无效，直接退出，防止后续逻辑或不必要的日志
            }

            // 从资源获取原始字符串
            string localizedString = GetLocalizedCountdownString();

            // 提取
            var result = ExtractNumberAndSurroundingStrings(localizedString);

            if (Countdown > 0)
            {
                Countdown--;

                BeforeCountdown = result.BeforeNumber;
                AfterCountdown = result.AfterNumber;

                double tickDurationMs = (DateTime.Now - tickStartTime).TotalMilliseconds;
                NLogHelper.LogDebug(LogModuleType.Main, $"计时器：倒计时减 1，当前值: {Countdown}，更新显示 - BeforeCountdown: '{BeforeCountdown}', AfterCountdown: '{AfterCountdown}'，Tick执行耗时: {tickDurationMs:F2}ms");
            }
            else
            {
                double tickDurationMs = (DateTime.Now - tickStartTime).TotalMilliseconds;
                NLogHelper.LogDebug(LogModuleType.Main, $"计时器：倒计时已归零，准备停止定时器并恢复工具栏显示，Tick执行耗时: {tickDurationMs:F2}ms");

                StopAndDisposeTimer(); // 使用统一的停止和释放方法
                // Hiding the success panel and showing the scene toolbar ends the success state
                // begun by OnTaskCenter_TaskStatusChanged.
                IsShowTaskSuccess = false;
                IsShowSenceToolBar = true;

                NLogHelper.LogDebug(LogModuleType.Main, "计时器：已恢复工具栏显示，倒计时流程完成");
            }
        }

        /// <summary>
        /// Raised by the task manager event hooked in OnLoaded; unlike the message handler, it
        /// never shows the error or success panels.
        /// </summary>
        private void OnTaskStatusChanged(object sender, TaskStatusChangedEventArgs e)
        {
            // 更新任务运行状态可见性
            UpdateTaskRunningVisibility();
        }

        private void UpdateTaskRunningVisibility()
        {
            var allTasks = PublichTaskManager.GetInstance().GetAllTasks();


            // Uses the same running rule as the message handler, but also disables both publish
            // buttons while any matching task runs.
            IsShowTaskRunning = allTasks.Any(t => t.TaskName == PlayListModel?.Name &&
                                                  t.TaskStatus != CustomTaskStatus.TaskCompletedWithErrors &&
                                                  t.TaskStatus != CustomTaskStatus.Completed);
            if (IsShowTaskRunning)
            {
                IsShowTaskError = false;
                IsShowTaskSuccess = false;
                IsShowSenceToolBar = false;
                IsPublishButtonEnabled = false;
                IsBatchPublishButtonEnabled = false;
            }
            else
            {
                IsShowTaskError = false;
                IsShowTaskSuccess = false;
                IsShowSenceToolBar = false;
                // The toolbar ends up shown whenever no matching task is running.
                IsShowSenceToolBar = true;

                // task过多的时候主线程会跑不过，所有暂时打开
                IsPublishButtonEnabled = true;
                IsBatchPublishButtonEnabled = true;
            }
        }
        #endregion

        #region Override
        public override void OnLoaded()
        {
            // Deferred setup runs before the base class and before the task event is hooked, so
            // lists and subscriptions exist first.
            EnsureDeferredViewModelInitialization();
            base.OnLoaded();
            // The editor's media list shows the library as it is now; the text editor is hosted by the page.
            FileItems = MediaStoreManager.GetInstance().GetAllWidgetMediaStores(Enum.GetValues<MediaStoreType>().ToList());
            // The text editor control is created once and kept across later loads.
            TextEdit ??= new View.TextEditControl();

            // Removing before adding keeps exactly one subscription when OnLoaded runs more than
            // once.
            PublichTaskManager.GetInstance().TaskStatusChanged -= OnTaskStatusChanged;
            PublichTaskManager.GetInstance().TaskStatusChanged += OnTaskStatusChanged;

            NLogHelper.LogInfo(LogModuleType.PlayLIst, $"[PerfTiming] PlayListEditVM.OnLoaded hash={GetHashCode()} sn={DeviceModel?.Sn ?? "-"}");
        }


        public override async void OnUnLoad()
        {
            // 清除埋点加载上下文
            ProgramEditTrackingHelper.ClearProgramContext();
            // 清除 AI 创作埋点加载上下文
            AiCreationTrackingHelper.ClearProgramContext();

            // Tracking contexts are cleared before base unload and before the awaited screenshot,
            // so tracking no longer reads this playlist while unloading.
            base.OnUnLoad();

            PublichTaskManager.GetInstance().TaskStatusChanged -= OnTaskStatusChanged;

            //为防止ai代理窗口还在开启状态时， 退出时需要把窗口关闭释放内存
            if (aiAgentWindow != null)
            {
                // An open AI agent window is closed here so it does not outlive the editor.
                aiAgentWindow.Close();
            }

            // The screenshot is awaited last, so the unload log line is written only after it
            // finishes.
            await OnScreenShot();
            NLogHelper.LogInfo(LogModuleType.PlayLIst, $"[PerfTiming] PlayListEditVM.OnUnLoad hash={GetHashCode()} sn={DeviceModel?.Sn ?? "-"}");
        }

        #endregion
    }
}
