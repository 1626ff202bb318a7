/*
 * Part of the playlist editor view model: it names, removes and draws layout borders, marks
 * widgets whose media files are missing after a publish check, and loads a playlist into the
 * editor. Loading runs from LoadParams through a debouncer into LoadParamsAsync and then
 * LoadParamsImpl, and may first capture a thumbnail of the scene being left. Each request takes a
 * number from _programLoadSequence, so a request whose number is no longer the latest skips its
 * load. _programSwitchLoadInProgress stays true from the start of a load until the latest one
 * settles at idle time. isLoadRelated and isErrorRelated are false while their work runs.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Brireria.Base.Log;
using Base.MessageCenter;
using Brireria.Base.Utils.Helper;
using BLL.Program;
using Config;
using Brireria.Core.Program.Model.Data;
using GongSolutions.Wpf.DragDrop.Utilities;
using Microsoft.Xaml.Behaviors;
using Brireria.Base.Uitls;
using Brireria.Core.Program.ProgramCheck.Models;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Program.Models;
using Brireria.UI.TaskCenter.ViewModel;
using System.Linq;
using Brireria.UI.Program.View;
using System.Windows.Media.TextFormatting;
using System.Threading;
using GongSolutions.Wpf.DragDrop;
using PlayListData = Brireria.Core.Program.Model.Data.PlayListData;

namespace Brireria.UI.Program.ViewModel
{
    public partial class PlayListEditViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// Shows a modal prompt filled with a default name and returns the text the user confirmed,
        /// or an empty string on cancel.
        /// </summary>
        private static string SetLayoutName()
        {
            // The default name is the localized module word followed by the current local time in
            // yyyyMMddHHmmss form, so two saves in the same second get the same default.
            string name = ResourceDictionaryManager.GetResource("PlayList_Module", "模板") + DateTime.Now.ToString("yyyyMMddHHmmss");
            string resName = string.Empty;
            GeneralPromptBox generalPromptBox = new GeneralPromptBox
            {
                Owner = Application.Current.MainWindow,
                ResizeMode = ResizeMode.CanResize,
                Width = Application.Current.MainWindow.ActualWidth,
                Height = Application.Current.MainWindow.ActualHeight,
            };
            // If the dialog's DataContext is not a GeneralPromptBoxViewModel, no callback is set
            // and the method returns an empty string.
            if (generalPromptBox.DataContext is GeneralPromptBoxViewModel viewMoel)
            {
                viewMoel.Title = ResourceDictionaryManager.GetResource("Text_Savet_Layout", "保存布局");
                viewMoel.SecondTitle = ResourceDictionaryManager.GetResource("PlayList_LayoutName", "布局名称");
                viewMoel.SecondHeadVisibility = true;
                viewMoel.TextBoxText = name;
                viewMoel.CallBack = (GeneralPromptBoxResultType res) =>
                {
                    switch (res)
                    {
                        case GeneralPromptBoxResultType.Confirm:
                            resName = viewMoel.TextBoxText;
                            break;
                        case GeneralPromptBoxResultType.Cancel:
                            resName = string.Empty;
                            break;
                        // Close, Add and any other result leave resName as it is, which is still
                        // empty unless Confirm ran earlier.
                        case GeneralPromptBoxResultType.Close:
                        default:
                        case GeneralPromptBoxResultType.Add:
                            break;

                    }
                };
            }
            // ShowDialog blocks until the window closes, so the callback has already run when
            // resName is returned.
            generalPromptBox.ShowDialog();
            return resName;
        }
        /// <summary>
        /// Removes the first border with this exact name, tells listeners, and rewrites the saved
        /// border file with the remaining list. An empty list, a blank name or no match returns
        /// without touching the file.
        /// </summary>
        public void DeleteFromLayoutBorders(string name)
        {
            if (CustomLayoutBorders.Count == 0)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            bool bIsContains = false;
            LayoutBorderModel item = null;
            for (int i = 0; i < CustomLayoutBorders.Count; i++)
            {
                // string.Equals here is ordinal and case-sensitive, so "A" does not match "a". The
                // loop breaks after the first match, so duplicates with the same name need
                // repeated calls.
                if (CustomLayoutBorders[i].Name.Equals(name))
                {
                    item = CustomLayoutBorders[i];
                    CustomLayoutBorders.RemoveAt(i);
                    bIsContains = true;
                    break;
                }
            }
            if (!bIsContains)
            {
                return;
            }
            // The false argument marks a removal, and the file is then overwritten with the whole
            // remaining collection, not patched.
            AddLayoutBorderAction?.Invoke(item, false);
            File.WriteAllText(CommonFolderHelper.LayoutBorderPath, iJsonConvert.SerializeObject(CustomLayoutBorders));
        }
        public ICommand BorderDrawCommand { get; set; }
        /// <summary>
        /// Adds the selected scene first, so AfterLayoutBorderAction already sees the updated
        /// border list.
        /// </summary>
        public void OnBorderDraw(object obj)
        {
            AddToLayoutBorders(SelectedSceneListItem);
            AfterLayoutBorderAction?.Invoke();
        }
        public void SubscribeEvent()
        {
            // Handlers run on the main thread at DataBind priority, so UpdateContainerErrorData
            // may set UI-bound properties such as ShowPic.
            MessageCenter.Instance.Subscribe("PublishCheckMessage", OnCheckedWidgetContainerAction, false, System.Windows.Threading.DispatcherPriority.DataBind, MessageDispatchMode.MainThread);
        }
        private void OnCheckedWidgetContainerAction(object sender, MessageEventArgs message)
        {
            // Messages whose data is not a collection of page errors are ignored.
            if (message.Data is not ObservableCollection<PageErrorData> errorInfos)
            {
                return;
            }
            foreach (var pageError in errorInfos)
            {
                // Only MediaNotExist errors are handled; other publish error types leave widgets
                // unchanged.
                foreach (var errorInfo in pageError.Errors.Where(x => x.PublishErrorType == PublishErrorType.MediaNotExist))
                {
                    UpdateContainerErrorData(errorInfo);
                }
            }
        }
        /// <summary>
        /// Marks widgets in the selected container whose media is missing and resets the state of
        /// the matching file items. isErrorRelated is false while this runs and true afterwards.
        /// </summary>
        private void UpdateContainerErrorData(ErrorContent errorInfo)
        {
            isErrorRelated = false;
            // Keeps only entries for the selected container; when ContainerSelected is null the
            // comparison with a null Uuid matches no entry.
            using (IEnumerator<SingleErrorData> containerEnumer = errorInfo.ErrorDataLists.Where(y => (Guid)y.WidgetContainerUuid == ContainerSelected?.Uuid).GetEnumerator())
            {
                while (containerEnumer.MoveNext())
                {
                    var widgetErrorInfo = containerEnumer.Current;
                    var widget = ContainerSelected?.Contents.Widgets
                                                    .Where(t => t.Uuid == widgetErrorInfo.WidgetUuid)
                                                    .FirstOrDefault();
                    if (widget != null)
                    {
                        // Swaps the widget preview for the deleted-media image.
                        widget.ShowPic = "/UI.Resource;component/Image/Light/Program/DeleteMedia.png";

                        var fileItem = FileItems.FirstOrDefault(n => n.FilePath == widgetErrorInfo.FilePath);
                        // A file item is reset only if its path still does not exist on disk, so a
                        // file restored since the check keeps its state.
                        if (fileItem != null && !File.Exists(fileItem.FilePath))
                        {
                            fileItem.IsExist = false;
                            fileItem.IsProcessed = false;
                            fileItem.IsLoadcompleted = false;
                            fileItem.IsVisDurationTime = false;
                        }
                    }
                }
            }
            isErrorRelated = true;
        }
        /// <summary>
        /// A request is stale once any later LoadParams call has incremented the shared sequence.
        /// </summary>
        private static bool IsStaleProgramLoad(int requestSequence, int currentSequence)
            => requestSequence != currentSequence;

        /// <summary>缩略图必须截取「离开中」的界面；侧栏选中节目会先写入 _selectSceneIndex，截图目标仍为 index。</summary>
        private SceneData? ResolveThumbnailCaptureScene(int targetIndex, out int captureIndex)
        {
            // With no scenes loaded, captureIndex stays equal to targetIndex and the current
            // selection is returned.
            captureIndex = targetIndex;
            if (PlayListModel?.SceneItems == null || PlayListModel.SceneItems.Count == 0)
            {
                return SelectedSceneListItem;
            }

            // Example with three scenes: targetIndex 2 and _selectSceneIndex 0 give captureIndex
            // 0, so the page being left is captured. targetIndex 1 and _selectSceneIndex 1 fall
            // through to the else branch and capture scene 1.
            if (targetIndex != _selectSceneIndex
              && _selectSceneIndex >= 0
              && _selectSceneIndex < PlayListModel.SceneItems.Count)
            {
                captureIndex = _selectSceneIndex;
            }
            else if (targetIndex >= 0 && targetIndex < PlayListModel.SceneItems.Count)
            {
                captureIndex = targetIndex;
            }

            // If neither index is in range, for example both 5 with three scenes, captureIndex
            // stays 5 and the current selection is returned instead.
            if (captureIndex >= 0 && captureIndex < PlayListModel.SceneItems.Count)
            {
                return PlayListModel.SceneItems[captureIndex];
            }

            return SelectedSceneListItem;
        }

        /// <summary>
        /// leavingPage is logged as true when the target differs from the sidebar selection index.
        /// </summary>
        private void LogThumbnailCaptureResolve(int targetIndex, int captureIndex, SceneData? captureScene)
        {
            NLogHelper.LogInfo(LogModuleType.ProgramPreview,
                $"LoadParamsAsync 缩略图目标解析 targetIndex={targetIndex} _selectSceneIndex={_selectSceneIndex} " +
                $"captureIndex={captureIndex} captureUuid={captureScene?.Uuid} selectedSceneUuid={SelectedSceneListItem?.Uuid} " +
                $"leavingPage={targetIndex != _selectSceneIndex}");
        }

        /// <summary>
        /// Clears _programSwitchLoadInProgress, but only if no newer load has started since this
        /// request completed.
        /// </summary>
        private void ScheduleProgramSwitchLoadSettled(int completedRequestSequence)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                // Without an application dispatcher, the flag is cleared at once, and only if this
                // request is still the latest.
                if (completedRequestSequence == Volatile.Read(ref _programLoadSequence))
                {
                    _programSwitchLoadInProgress = false;
                }

                return;
            }

            // ApplicationIdle runs after pending input, render and binding work, so the flag is
            // cleared only once the UI has settled. The sequence is checked again inside because
            // another load may begin before idle time.
            dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                () =>
                {
                    if (completedRequestSequence != Volatile.Read(ref _programLoadSequence))
                    {
                        return;
                    }

                    _programSwitchLoadInProgress = false;
                    NLogHelper.LogDebug("节目测试：节目切换加载收尾(ApplicationIdle)，允许 SaveData 更新设备关联");
                });
        }

        /// <summary>
        /// Starts a debounced, numbered load of the playlist at index. isLoadRelated goes false
        /// here and becomes true again only when the latest request finishes.
        /// </summary>
        public void LoadParams(PlayListData data, int index, Action action = null, Action sceneDataQtChanged = null)
        {
            isLoadRelated = false;
            HideTextEdit();
            // Invalid input is data null or an index past the last scene. A negative index is not
            // rejected here, and any index passes when the playlist has no scenes.
            if (data == null || (data.SceneItems.Count > 0 && index >= data.SceneItems.Count))
            {
                NLogHelper.LogInfo(LogModuleType.ProgramPerfTiming,
                    $"[PerfTiming] PlayListEditVM LoadParams earlyReturn invalidData index={index} hasData={data != null}");
                NLogHelper.LogInfo(LogModuleType.ProgramPreview, "LoadParams data is null or index is out of range");
                // On invalid input, pending work is dropped, the sequence is advanced so any
                // running load becomes stale, and the editor is cleared. isLoadRelated stays
                // false.
                _loadParamsDebouncer.Clear();
                Interlocked.Increment(ref _programLoadSequence);
                _programSwitchLoadInProgress = false;
                PlayListModel = null;
                return;
            }

            _programSwitchLoadInProgress = true;
            // myLoadSequence is this request's number; later calls raise the counter and make this
            // request stale.
            int myLoadSequence = Interlocked.Increment(ref _programLoadSequence);
            NLogHelper.LogInfo(LogModuleType.ProgramPerfTiming,
                $"[PerfTiming] PlayListEditVM LoadParams begin uuid={data.Uuid} index={index} loadSeq={myLoadSequence}");
            NLogHelper.LogDebug("节目测试：Debounce 开始");
            // The lambda reads the playlist, index and callbacks from the tuple it receives, but
            // always uses the sequence number captured from this call.
            _loadParamsDebouncer.Debounce(async (param, resultCallback) =>
            {
                NLogHelper.LogInfo(LogModuleType.ProgramPerfTiming,
                    $"[PerfTiming] PlayListEditVM LoadParams debouncerInvoke begin loadSeq={myLoadSequence} uuid={param.Item1?.Uuid ?? "-"}");
                try
                {
                    await LoadParamsAsync(param.Item1, param.Item2, myLoadSequence, param.Item3, param.Item4);
                }
                finally
                {
                    // The finally block runs even if the load throws, so the debouncer's result
                    // callback and the settle scheduling are never skipped.
                    resultCallback.Invoke();
                    // An older request finishing after a newer one started does not restore
                    // isLoadRelated.
                    if (myLoadSequence == Volatile.Read(ref _programLoadSequence))
                    {
                        isLoadRelated = true;
                    }

                    ScheduleProgramSwitchLoadSettled(myLoadSequence);
                    NLogHelper.LogInfo(LogModuleType.ProgramPerfTiming,
                        $"[PerfTiming] PlayListEditVM LoadParams end loadSeq={myLoadSequence} uuid={param.Item1?.Uuid ?? "-"}");
                    NLogHelper.LogDebug("节目测试：LoadParamsAsync 完成");
                }
            }, new ValueTuple<PlayListData, int, Action, Action>(data, index, action, sceneDataQtChanged));
            NLogHelper.LogDebug(LogModuleType.ProgramPreview, "节目测试：Debounce 完成");
        }

        /// <summary>保证一定有调用到的Action和lock锁</summary>
        public async Task LoadParamsAsync(PlayListData data, int index, int loadSequence, Action sceneDataChanged = null, Action sceneDataQtChanged = null)
        {
            // Captures a thumbnail of the scene being left under _loadParamsLock when a selection,
            // the screenshot action and a current model are all present, then calls
            // LoadParamsImpl. Without them, the load runs after the lock is released.
            NLogHelper.LogInfo(LogModuleType.ProgramPerfTiming,
                $"[PerfTiming] PlayListEditVM LoadParamsAsync begin loadSeq={loadSequence} uuid={data?.Uuid ?? "-"} index={index}");
            try
            {
                await _loadParamsLock.WaitAsync();
                DateTime now = DateTime.UtcNow;
                if (SelectedSceneListItem != null && ScenePageScreenShotAction != null && PlayListModel != null)
                {
                    // This is resolved before LoadParamsImpl replaces the model, so it still
                    // refers to the old playlist's scenes.
                    var captureScene = ResolveThumbnailCaptureScene(index, out var captureIndex);
                    if (captureScene == null)
                    {
                        NLogHelper.LogInfo(LogModuleType.ProgramPreview,
                            $"LoadParamsAsync 缩略图跳过：无截图目标 targetIndex={index} _selectSceneIndex={_selectSceneIndex} loadSeq={loadSequence}");
                        // Jumping to the label leaves the try block, so the lock is released and
                        // the direct load below still runs.
                        goto ContinueWithoutThumbnail;
                    }

                    // The path is built from the old playlist's Uuid and the captured scene's
                    // Uuid.
                    string thumbnailPath = CommonFolderHelper.GetThumbnailPath($"{captureScene.Uuid}.jpg", PlayListModel.Uuid);
                    // Fast path: if the last capture was under five seconds ago and the file
                    // exists, no new screenshot is taken. Example: loads 3 s apart reuse the file;
                    // loads 6 s apart capture again. This branch does not update _lastInvokeTime.
                    if ((now - _lastInvokeTime).TotalSeconds < 5 && FileHelper.IsExistFile(thumbnailPath))
                    {
                        if (IsStaleProgramLoad(loadSequence, Volatile.Read(ref _programLoadSequence)))
                        {
                            NLogHelper.LogDebug(
                                $"节目测试：LoadParamsImpl 已过期（快路径），跳过 request={loadSequence} current={Volatile.Read(ref _programLoadSequence)}");
                            return;
                        }

                        NLogHelper.LogInfo(LogModuleType.ProgramPreview,
                            $"LoadParamsAsync 分支=缩略图快路径(≤5s且缩略图已存在) Uuid={data?.Uuid} index={index} loadSeq={loadSequence} " +
                            $"传入data分辨率={data?.Width}x{data?.Height}");
                        LoadParamsImpl(data, index, sceneDataChanged, sceneDataQtChanged);
                        return;
                    }

                    // Only the slow path records the capture time, so the five-second window
                    // counts from the last real screenshot.
                    _lastInvokeTime = now;
                    NLogHelper.LogInfo(LogModuleType.ProgramPreview,
                        $"LoadParamsAsync 分支=缩略图慢路径(截图+Delay500ms) Uuid={data?.Uuid} index={index} loadSeq={loadSequence} " +
                        $"传入data分辨率={data?.Width}x{data?.Height} path={thumbnailPath}");
                    NLogHelper.LogInfo(LogModuleType.ProgramPreview, "ScenePageScreenShotAction start:" + thumbnailPath);
                    // 截取当前场景的缩略图
                    ScenePageScreenShotAction(thumbnailPath);
                    // The 500 ms wait holds the lock, so a concurrent load waits for this capture
                    // to finish before it can take its own.
                    await Task.Delay(500);
                    if (IsStaleProgramLoad(loadSequence, Volatile.Read(ref _programLoadSequence)))
                    {
                        NLogHelper.LogDebug(
                            $"节目测试：LoadParamsImpl 已过期（缩略图延迟后），跳过 request={loadSequence} current={Volatile.Read(ref _programLoadSequence)}");
                        return;
                    }

                    // If the playlist was removed from the service during the delay, the load is
                    // abandoned.
                    if (data != null)
                    {
                        var currentPlaylist = global::BLL.Program.PlayListService.Instance.GetPlayListDataByUuid(data.Uuid);
                        if (currentPlaylist == null)
                        {
                            NLogHelper.LogWarn(LogModuleType.ProgramPreview,
                                $"LoadParamsAsync 缩略图慢路径中止：Delay 后 GetPlayListDataByUuid 为 null Uuid={data.Uuid} loadSeq={loadSequence}");
                            return;
                        }
                    }

                    NLogHelper.LogInfo(LogModuleType.ProgramPreview,
                        $"LoadParamsAsync 分支=缩略图慢路径 Delay 后进入 Impl Uuid={data?.Uuid} loadSeq={loadSequence}");
                    LoadParamsImpl(data, index, sceneDataChanged, sceneDataQtChanged);
                    NLogHelper.LogInfo(LogModuleType.ProgramPreview, "ScenePageScreenShotAction task await:" + thumbnailPath);
                    return;
                }
            // The label target for the no-thumbnail case; execution continues after the finally
            // block.
            ContinueWithoutThumbnail:;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so control goes on to the direct load
                // below if this request is still current.
                NLogHelper.LogError(LogModuleType.ProgramPreview, "LoadParamsAsync Exception ", ex);
            }
            finally
            {
                // The lock is released on every path, including the early returns after
                // LoadParamsImpl.
                _loadParamsLock.Release();
            }

            // 如果没有缩略图且未过期，直接执行
            if (!IsStaleProgramLoad(loadSequence, Volatile.Read(ref _programLoadSequence)))
            {
                // This path calls LoadParamsImpl outside the lock, unlike the two thumbnail paths
                // above.
                NLogHelper.LogInfo(LogModuleType.ProgramPreview,
                    $"LoadParamsAsync 分支=无缩略图条件直调Impl Uuid={data?.Uuid} index={index} loadSeq={loadSequence} " +
                    $"传入data分辨率={data?.Width}x{data?.Height}");
                LoadParamsImpl(data, index, sceneDataChanged, sceneDataQtChanged);
            }
            else
            {
                NLogHelper.LogDebug(
                    $"节目测试：LoadParamsImpl 已过期（无缩略图路径），跳过 request={loadSequence} current={Volatile.Read(ref _programLoadSequence)}");
            }
        }
        /// <summary>
        /// Renames the loaded playlist only when the Uuid matches the one in the editor; other
        /// Uuids are ignored.
        /// </summary>
        public void LoadPlayListName(string uuid, string name)
        {
            if (this.PlayListModel != null && this.PlayListModel.Uuid == uuid)
            {
                this.PlayListModel.Name = name;
            }
        }
    }
}
